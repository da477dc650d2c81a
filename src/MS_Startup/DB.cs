using System;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;

namespace MS_Startup
{
    public class DB
    {
        public static string checkValidLogin(string sLogin, string sPassword, string sServer, string sDatabase, string sLoginCredentials)
        {
            try
            {
                string sEncryptedPassword = Melmeza.MiracleService.Encrypt.MS_Encrypt.Encrypt(sPassword, true);
                int iPermissionID = 1032;		// permission ID for logging into the Map Station

                string sConnection = string.Format("Data Source={0};Persist Security Info=True;DATABASE={1};{2}", sServer, sDatabase, sLoginCredentials);

                SqlConnection con = new SqlConnection(sConnection);

                try
                {
                    con.Open();
                }
                catch (Exception e)
                {
                    // Failures are returned as text starting with "Error:", so callers can tell
                    // them apart from the empty string meaning no match.
                    return "Error: Database connection failed: " + e.Message;
                }

                string sReturn = "";
                SqlCommand cmd = new SqlCommand("", con);
                SqlDataReader dr = null;
                try
                {
                    // See if the login ID has siteadmin priviledges
                    cmd.Parameters.AddWithValue("@Login", sLogin ?? "");
                    cmd.Parameters.AddWithValue("@Password", sEncryptedPassword ?? "");
                    cmd.CommandText = "SELECT LoginID FROM vuLoginInfo WHERE (Login =@Login AND Password = @Password AND IsSysAdmin <>0)";
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        // On success the result is login|||LoginID|||admin flag|||credentials,
                        // e.g. "jdoe|||57|||1|||Integrated Security=SSPI" for a sysadmin; the flag
                        // is 0 for permission-only logins.
                        sReturn = string.Format("{0}|||{1}|||1|||{2}", sLogin, dr["LoginID"].ToString(), sLoginCredentials);
                    }
                    dr.Close();
                }
                catch (SqlException e) when (e.Number == 208)
                // if the database is older than GoldMine version 11, SP3 (mr2), then vuLoginInfo does not exist yet
                {
                    if (sLogin.ToUpper().Equals("SITEADMIN"))
                    {
                        sReturn = string.Format("siteadmin|||0|||1|||{0}", sLoginCredentials);
                    }
                    else
                    {
                        // The login is used as a column name, with ] doubled to keep the bracket
                        // quoting intact. getDataField returns "" on any error, so a missing
                        // column, an empty table or a NULL first value all count as no match.
                        if (!getDataField(cmd, string.Format("SELECT TOP 1 {0} FROM tblSecurityUsers", "[" + sLogin.Replace("]", "]]") + "]")).Equals(""))
                        // Since security is from an older database, no logins will be matched to a loginID and therefore no permissions can be given.
                        // Therefore, we just test to see if any username exists in the tblSecurityUsers table
                        {
                            sReturn = string.Format("{0}|||0|||0|||{1}", sLogin, sLoginCredentials);
                        }
                    }

                    if (!sLogin.Equals(sPassword))
                    {
                        return "";
                    }

                    return sReturn;
                }

                if (sReturn.Equals(""))
                {
                    // On one exists, then see if the login ID has Map Station Permission
                    cmd.CommandText = string.Format("SELECT LoginID FROM vuLoginPermissionInfo WHERE (Login =@Login AND Password = @Password AND PermissionID ={0})", iPermissionID);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        sReturn = string.Format("{0}|||{1}|||0|||{2}", sLogin, dr["LoginID"].ToString(), sLoginCredentials);
                    }
                    dr.Close();
                }

                return sReturn;		// return an empty string if no one matched the name and password, a | separated string if successful
            }
            catch (Exception e)
            {
                return "Error: " + e.Message;
            }
        }

        public static string getDataField(SqlCommand cmd, string sqlText)
        {
            string sResult = "";
            try
            {
                SqlDataReader dr = getDataReader(cmd, sqlText);
                dr.Read();
                // HasRows is checked after Read, so a query that returns no rows yields "".
                if (dr.HasRows)
                {
                    sResult = dr.GetValue(0).ToString();
                }
                dr.Close();
                return sResult;
            }
            catch (Exception)
            {
                return "";
            }

        }
        public static SqlDataReader getDataReader(SqlCommand cmd, string sqlText)
        {
            try
            {
                cmd.CommandText = sqlText;
                return cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                // Every failure surfaces as a plain Exception with this prefix, so SqlException
                // filters in callers will not match it.
                throw new Exception("db.getDataReader(): " + e.Message);
            }
        }
    }
}
