// Stand-in for the maker's encryption assembly (Melmeza.MiracleService.Encrypt), which can't be had:
// TripleDES (ECB, PKCS7) with a fixed key, the key hashed with MD5 when bUseHashing is true, Base64 text out.
// Deterministic, since the database compares the stored encrypted password with "=".
using System;
using System.Security.Cryptography;
using System.Text;

namespace Melmeza.MiracleService.Encrypt
{
    public class MS_Encrypt
    {
        private const string sKey = "MS_Startup stand-in key!";

        public static string Encrypt(string sText, bool bUseHashing)
        {
            byte[] aData = Encoding.UTF8.GetBytes(sText);
            using (ICryptoTransform oTransform = getTripleDES(bUseHashing).CreateEncryptor())
            {
                return Convert.ToBase64String(oTransform.TransformFinalBlock(aData, 0, aData.Length));
            }
        }

        public static string Decrypt(string sCipherText, bool bUseHashing)
        {
            byte[] aData = Convert.FromBase64String(sCipherText);
            using (ICryptoTransform oTransform = getTripleDES(bUseHashing).CreateDecryptor())
            {
                return Encoding.UTF8.GetString(oTransform.TransformFinalBlock(aData, 0, aData.Length));
            }
        }

        private static TripleDES getTripleDES(bool bUseHashing)
        {
            byte[] aKey = Encoding.UTF8.GetBytes(sKey);
            TripleDES oTripleDES = TripleDES.Create();
            oTripleDES.Key = bUseHashing ? MD5.Create().ComputeHash(aKey) : aKey;
            oTripleDES.Mode = CipherMode.ECB;
            oTripleDES.Padding = PaddingMode.PKCS7;
            return oTripleDES;
        }
    }
}
