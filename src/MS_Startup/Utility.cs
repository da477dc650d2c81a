/*
 * Maintenance helpers for the startup program: compacting Access and Jet database files and
 * swapping the compacted copy into place, appending error text to log files, reading and rewriting
 * positional values in the client XML settings, waiting for a shared path and its settings file,
 * finding the Access executable in the registry, and registering an install folder as an Access
 * trusted location. Each compaction method writes to a holding file first and only replaces the
 * original once the engine call has returned. Failures are handled in different ways: some methods
 * log to WriteError and rethrow, some return false, and some swallow the error. getClientSettings
 * writes its results into static fields of the startup form rather than returning them.
 */
using System;
using System.IO;
using System.Xml;
using Melmeza.MiracleService.Encrypt;
using System.Security;
using System.Data;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using MS_Startup.Properties;

namespace MS_Startup
{
    /// <summary>
    /// Stateless: every member is static and all state lives on disk, in the registry or in the
    /// startup form's static fields.
    /// </summary>
    public class Utility
    {
        #region FUNCTIONS:

        /// <summary>
        /// Compact access file by copying the data into a new mdb
        /// </summary>
        /// <param name="sFilePath">file path to the file.</param>
        /// <param name="sErrorFile">error file name</param>
        /// <param name="sDateTime">The date and time now.</param>
        /// <param name="sBackupLocation">The s backup location.</param>
        /// <returns></returns>
        public static bool CompactFile(string sFilePath, string sHoldingFile, string sErrorFile, string sDateTime, string sBackupLocation)
        {
            // Returns true on success; any failure is logged and rethrown wrapped, so callers
            // never see false.
            try
            {
                // The engine call needs a destination that does not exist yet, so a holding file
                // left over from an earlier run is removed first.
                if (File.Exists(sHoldingFile))
                {
                    File.Delete(sHoldingFile);
                }

                // Early-bound DAO engine, declared by the _DBEngine interop interface, unlike the
                // late-bound JRO calls in the other compaction methods.
                Microsoft.Office.Interop.Access.Dao.DBEngine dbe = new Microsoft.Office.Interop.Access.Dao.DBEngine();
                dbe.CompactDatabase(sFilePath, sHoldingFile);
                // The original is deleted only after compaction has returned, so a failed
                // compaction leaves it in place; no backup copy is kept here.
                File.Delete(sFilePath);
                File.Move(sHoldingFile, sFilePath);

                return true;

            }
            catch (Exception ex)
            {
                // The error goes under the Logs folder of the backup location, not beside the
                // database file.
                WriteError(ex.Message, sBackupLocation, sErrorFile);
                throw new Exception("MS_Startup.Utility.CompactFile(): " + ex.Message);
            }
        }

        /// <summary>
        /// Compact access file by copying the data into a new mdb.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="sCurrentDBPath">Current DB path.</param>
        /// <param name="sHoldingFile">The holding file.</param>
        /// <param name="sErrorFile">Error file.</param>
        /// <param name="sDateTime">The date and time now.</param>
        /// <param name="sBackupLocation">The backup location.</param>
        /// <returns></returns>
        public static bool CompactAccessDB(string connectionString, string sCurrentDBPath, string sHoldingFile, string sErrorFile, string sDateTime, string sBackupLocation)
        {
            // connectionString names the source database; the destination connection string is
            // built from sHoldingFile.
            object[] oRepParams;

            //Create JetEngine Object
            object oJetEngine = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));

            //Delete any old copy of reporting.mdb
            if (File.Exists(sHoldingFile))
            {
                File.Delete(sHoldingFile);
            }

            //Set up parameters for CompactDatabase
            oRepParams = new object[] { connectionString, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sHoldingFile + ";Jet OLEDB:Engine Type=5" };

            // Only the engine call is guarded; the directory and move steps below throw to the
            // caller.
            try
            {
                //Call CompactDatabase in Jet
                oJetEngine.GetType().InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, oJetEngine, oRepParams);
            }
            catch (Exception ex)
            {
                // Logged under the Logs folder beside the current database, then false is returned
                // and the original file is left untouched.
                WriteError(ex.Message + " " + ex.InnerException.ToString(), Path.GetDirectoryName(sCurrentDBPath), sErrorFile);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oJetEngine);
                oJetEngine = null;
                return false;
            }

            // Only created after a successful compaction, so a failed run creates no backup
            // folder.
            if (!Directory.Exists(sBackupLocation))
            {
                Directory.CreateDirectory(sBackupLocation);
            }

            //Backup the old ACCDE/MDB file.
            string sTempName = "";
            // The match is a substring test on the whole path, and Replace changes every
            // occurrence of the extension text.
            if (sCurrentDBPath.Contains(".mdb"))
            {
                // sBackupLocation is joined with no separator, so it needs a trailing backslash;
                // for example "D:\bak\" plus data.mdb with stamp S gives "D:\bak\data_S.mdb".
                sTempName = sBackupLocation + Path.GetFileName(sCurrentDBPath).Replace(".mdb", "_" + sDateTime + ".mdb");
            }
            else
            {
                // Built from the full current path, so for an .accde file the renamed copy stays
                // in the same folder as the original, e.g. "D:\app\front.accde" becomes
                // "D:\app\front_S.accde".
                sTempName = sCurrentDBPath.Replace(".accde", "_" + sDateTime + ".accde");
            }

            // The original must be moved out of the way first, because File.Move will not
            // overwrite the destination.
            File.Move(sCurrentDBPath, sTempName);

            //Move the compacted ACCDE/MDB file to the desired place
            File.Move(sHoldingFile, sCurrentDBPath);

            //Release COM Object
            System.Runtime.InteropServices.Marshal.ReleaseComObject(oJetEngine);
            // The COM object is released on both the failure path and this success path.
            oJetEngine = null;

            return true;
        }

        /// <summary>
        /// Compact mo access file.
        /// </summary>
        /// <param name="sServerPath">server path.</param>
        /// <param name="sErrorFile">Error file.</param>
        /// <param name="sDateTime">The date and time now.</param>
        /// <param name="sBackupLocation">The backup location.</param>
        /// <returns></returns>
        public static bool CompactMOFile(string sServerPath, string sErrorFile, string sDateTime, string sBackupLocation)
        {
            // Same flow as CompactAccessDB, but with fixed file names inside sServerPath: mo.mda
            // is the source and mo_compacting.mda is the holding file.
            object[] oRepParams;

            //Create JetEngine Object
            object oJetEngine = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
            // Unlike the other compaction methods, a holding file already present here is not
            // deleted before the engine call.
            string sHoldingFile = sServerPath + "\\mo_compacting.mda";

            //Set up parameters for CompactDatabase
            string sConnect = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sServerPath + "\\" + "mo.mda" + ";";
            // Source and destination are both passed as Jet OLE DB connection strings for the
            // late-bound CompactDatabase call.
            oRepParams = new object[] { sConnect, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sHoldingFile + ";Jet OLEDB:Engine Type=5" };

            try
            {
                //Call CompactDatabase in Jet
                oJetEngine.GetType().InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, oJetEngine, oRepParams);
            }
            catch (Exception ex)
            {
                // Logged under sServerPath\Logs; mo.mda is left untouched when compaction fails.
                WriteError(ex.Message + " " + ex.InnerException.ToString(), sServerPath, sErrorFile);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oJetEngine);
                oJetEngine = null;
                return false;
            }

            if (!Directory.Exists(sBackupLocation))
            {
                Directory.CreateDirectory(sBackupLocation);
            }

            //Backup the old ACCDE/MDB file.
            File.Move(sServerPath + "\\mo.mda", string.Format(sBackupLocation + "\\mo_{0}.mda", sDateTime));

            //Move the compacted ACCDE/MDB file to the desired place
            File.Move(sHoldingFile, sServerPath + "\\mo.mda");

            //Release COM Object
            System.Runtime.InteropServices.Marshal.ReleaseComObject(oJetEngine);
            // With stamp S and backup folder B, the old file is now B\mo_S.mda and the compacted
            // file has become sServerPath\mo.mda.
            oJetEngine = null;


            return true;
        }

        /// <summary>
        /// Writes the error.
        /// </summary>
        /// <param name="errorMsg">The error MSG.</param>
        /// <param name="dir">The dir.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void WriteError(string errorMsg, string dir, string fileName)
        {
            // Any failure while writing is rethrown wrapped, so a caller that is already in a
            // catch block gets a new exception in place of its original one.
            try
            {
                string filePath = "";
                try
                {
                    // The Logs subfolder is created when it is missing, and both branches point
                    // the path into it.
                    if (!Directory.Exists(dir + "\\Logs\\"))
                    {
                        Directory.CreateDirectory(dir + "\\Logs\\");
                        filePath = dir + "\\Logs\\" + fileName;
                    }
                    else
                    {
                        filePath = dir + "\\Logs\\" + fileName;
                    }
                }
                catch
                {
                    // If checking or creating the folder throws, the log goes directly into dir
                    // instead.
                    filePath = dir + "\\" + fileName;
                }

                // Opened in append mode, so each call adds to the end of the file and creates it
                // when absent.
                TextWriter writer = new StreamWriter(filePath, true);
                // WriteLine adds its own line break after the extra "\r\n", so each entry is
                // followed by a blank line.
                writer.WriteLine(errorMsg + "\r\n");

                writer.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("MS_Startup.Utility.WriteError(): " + ex.Message);
            }

        }

        /// <summary>
        /// Gets the login credentials.
        /// </summary>
        /// <param name="sServerPath">The server path.</param>
        /// <param name="sErrorFile">The error file.</param>
        /// <returns></returns>
        public static string getLoginCredentials(string sServerPath, string sErrorFile)
        {
            // Reads the first connectionString element of ms.xml in the server folder; its first
            // two child nodes are taken as the user name and the encrypted password, by position
            // rather than by name.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(string.Format(@"{0}\ms.xml", sServerPath));
                XmlNodeList nlist = doc.GetElementsByTagName("connectionString");
                string userName = nlist[0].ChildNodes.Item(0).InnerText.Trim();
                string passWord = nlist[0].ChildNodes.Item(1).InnerText.Trim();

                // Returns a connection string fragment, e.g. user u and a password that decrypts
                // to p give "UID=u;PWD=p".
                return string.Format("UID={0};PWD={1}", userName, MS_Encrypt.Decrypt(passWord, true));

            }
            catch (Exception)
            {
                // Any failure, whether a missing file, missing nodes or a failed decryption,
                // yields the fragment with both values empty rather than an exception.
                return "UID=;PWD=";
            }
        }

        /// <summary>
        /// Loads msclient.xml from the install folder and copies the first four children of the
        /// first config element into the startup form's static fields; the result is used only
        /// through those fields.
        /// </summary>
        public static bool getClientSettings(string sInstallPath, string sErrorFile)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(string.Format(@"{0}\msclient.xml", sInstallPath));
                XmlNodeList nlist = doc.GetElementsByTagName("config");
                // The child order is fixed: 0 database name, 1 server name, 2 license path, 3
                // user. Reordering the XML would silently swap these values.
                fmnStartup.gsSQLDBName = nlist[0].ChildNodes.Item(0).InnerText.Trim();
                fmnStartup.gsSQLServerName = nlist[0].ChildNodes.Item(1).InnerText.Trim();
                fmnStartup.gsLicensePath = nlist[0].ChildNodes.Item(2).InnerText.Trim();
                fmnStartup.gsUser = nlist[0].ChildNodes.Item(3).InnerText.Trim();

                // Only returns true; failures, including fewer than four children, are rethrown
                // wrapped.
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("MS_Startup.Utility.getClientSettings(): " + ex.Message);
            }

        }

        /// <summary>
        /// Updates the client settings.
        /// </summary>
        /// <param name="sInstallPath">The install path.</param>
        /// <param name="sErrorFile">The error file.</param>
        /// <param name="servername">The servername.</param>
        /// <param name="dbname">The dbname.</param>
        /// <param name="username">The username.</param>
        /// <param name="licensepath">The licensepath.</param>
        public static void updateClientSettings(string sInstallPath, string sErrorFile, string servername, string dbname, string username, string licensepath, bool reattach)
        {
            // Writes the same positional children that getClientSettings reads, plus a fifth child
            // at index 4 for the reattach flag, so the file must already contain at least five
            // children under config.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(string.Format(@"{0}\msclient.xml", sInstallPath));
                XmlNodeList nlist = doc.GetElementsByTagName("config");
                nlist[0].ChildNodes.Item(0).InnerText = dbname;
                nlist[0].ChildNodes.Item(1).InnerText = servername;
                nlist[0].ChildNodes.Item(2).InnerText = licensepath;
                nlist[0].ChildNodes.Item(3).InnerText = username;
                // The flag is stored as the text "1" or "0".
                nlist[0].ChildNodes.Item(4).InnerText = reattach ? "1" : "0";

                // Saves the whole document back over the same file, which keeps any other content
                // in it.
                doc.Save(string.Format(@"{0}\msclient.xml", sInstallPath));

            }
            catch (Exception ex)
            {
                throw new Exception("MS_Startup.Utility.updateClientSettings(): " + ex.Message);
            }
        }

        /// <summary>
        /// Determines whether this instance is aws.
        /// </summary>
        /// <param name="sClientAWSPath">Client_AWS path.</param>
        /// <returns>
        ///   <c>true</c> if this instance is aws; otherwise, <c>false</c>.
        /// </returns>
        public static bool isRunningAWS(string sClientAWSPath)
        {
            // The result only says whether the directory exists; an exception gives false as well.
            try
            {
                if (Directory.Exists(sClientAWSPath))
                    return true;
                else
                    return false;
                
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Checks the AWS server path.
        /// </summary>
        /// <param name="sServerAWSPath">The server_AWS path.</param>
        public static void checkAWSServerPath(string sServerAWSPath, string sInstallPath)
        {
            try
            {
                // The batch file is started only when the server path is missing, and nothing
                // waits for it to finish: Close releases the handle without stopping the process,
                // so the path may still be missing when this method returns.
                if (!Directory.Exists(sServerAWSPath))
                {
                    Process oProcess = new Process();

                    oProcess.StartInfo = new ProcessStartInfo(sInstallPath + "\\mount-sharedms.bat");
                    oProcess.Start();
                    oProcess.Close();
                    oProcess.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("MS_Startup.Utility.checkAWSServerPath(): " + ex.Message);
            }
        }

        /// <summary>
        /// Checks the msclient.XLM for AWS for existence.
        /// </summary>
        /// <param name="sClientAWSPath">The client_AWS path.</param>
        /// <returns></returns>
        public static bool checkForFile(string sClientAWSPath)
        {
            // True only when msclient.xml exists directly in the given folder.
            try
            {
                if (!File.Exists(sClientAWSPath + "\\msclient.xml"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks to see if the client AWS file exists.
        /// </summary>
        /// <param name="sClientAWSPath">The client_AWS path.</param>
        /// <param name="sInstallPath">The install path.</param>
        public static void checkClientXMLExists(string sClientAWSPath, string sInstallPath)
        {
            try
            {
                // Polls every 5 seconds. After the fourth failed check, about 20 seconds of
                // sleeping, the install copy of msclient.xml is copied into the client path and
                // the loop ends.
                int count = 0;
                while (!checkForFile(sClientAWSPath))
                {
                    Thread.Sleep(5000);
                    count++;
                    // Trace: the check fails, then sleep, count 1; this repeats for counts 2, 3
                    // and 4, and at count 4 the copy is made.
                    if (count == 4)
                    {
                        File.Copy(sInstallPath + "\\msclient.xml", sClientAWSPath + "\\msclient.xml");
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Gets Access path from current user and system registry.
        /// </summary>
        /// <returns></returns>
        public static string getAccessPath()
        {
            // Tries four registry locations in order and stops at the first that yields a path.
            // Returns "" when none has one, and null if any lookup throws, for example when a key
            // has values but no "Path" value.
            try
            {
                string path = "";
                //get 64bit Access path from install
                string Office16Path = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\MSACCESS.EXE";
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(Office16Path))
                {
                    if (registryKey != null)
                    {
                        if (registryKey.ValueCount > 0)
                        {
                            // The App Paths "Path" value holds a folder, so the executable name is
                            // appended, e.g. "C:\Apps\Office16" gives
                            // "C:\Apps\Office16\MSACCESS.exe".
                            path = string.Format("{0}\\MSACCESS.exe", registryKey.GetValue("Path").ToString());
                        }
                    }
                }

                //get 32bit office 16 path from install
                if (string.IsNullOrEmpty(path))
                {
                    Office16Path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MSACCESS.EXE";
                    using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(Office16Path))
                    {
                        if (registryKey != null)
                        {
                            if (registryKey.ValueCount > 0)
                            {
                                path = string.Format("{0}\\MSACCESS.exe", registryKey.GetValue("Path").ToString());
                            }
                        }
                    }
                }

                //get c2r path from local machine registry
                if (string.IsNullOrEmpty(path))
                {
                    Office16Path = @"SOFTWARE\WOW6432Node\Microsoft\Office\16.0\ClickToRunStore\Applications";

                    using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(Office16Path))
                    {
                        if (registryKey != null)
                        {
                            if (registryKey.ValueCount > 0)
                            {
                                // This value is used as stored, with no executable name appended.
                                path = registryKey.GetValue("Access").ToString();
                            }
                        }
                    }
                }

                //get client to run path
                if (string.IsNullOrEmpty(path))
                {
                    // Opens the registry view that matches the operating system's bitness, so a
                    // 32-bit process on 64-bit Windows still reads the 64-bit keys.
                    RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                        Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                    //try to find it first in here
                    var ctrKey = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Microsoft\Windows\CurrentVersion\App Paths\MSACCESS.EXE", false);

                    if (ctrKey != null)
                    {
                        if (ctrKey.ValueCount > 0)
                        {
                            path = string.Format("{0}\\MSACCESS.exe", ctrKey.GetValue("Path").ToString());
                        }
                    }
                }

                return path;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Verifies the trusted location.
        /// </summary>
        /// <param name="sInstallPath">The install path.</param>
        public static void verifyTrustedLocation(string sInstallPath)
        {
            // Per-user version: looks through the Access trusted-location subkeys that carry the
            // marker name and adds a new one only if none already holds sInstallPath. Every error
            // is swallowed.
            try
            {
                int count = 1;
                bool mayAdd = true;

                string keyPath = @"SOFTWARE\Microsoft\Office\16.0\Access\Security\Trusted Locations";
                // CreateSubKey opens the key, or creates it when it is absent, so a missing key
                // means zero existing entries.
                using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    //loop through each melmeza location
                    foreach (string subKeyName in registryKey.GetSubKeyNames())
                    {
                        if (subKeyName.Contains("Melmeza"))
                        {
                            // count starts at 1 and goes up once for each marked subkey seen,
                            // giving the number for the next entry: with two existing marked
                            // subkeys and no match, the new key is MarkerLocation3.
                            count++;
                            using (RegistryKey subKey = registryKey.OpenSubKey(subKeyName))
                            {
                                // Exact, case-sensitive string comparison, so the same folder
                                // written with different case or a trailing backslash counts as
                                // new.
                                if (subKey.GetValue("Path").ToString().Equals(sInstallPath))
                                {
                                    mayAdd = false;
                                    break;
                                }
                            }
                        }
                    }

                    registryKey.Close();
                }

                //write new value if it was not there
                if (mayAdd)
                {
                    keyPath = string.Format(@"SOFTWARE\Microsoft\Office\16.0\Access\Security\Trusted Locations\MelmezaLocation{0}", count);
                    using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(keyPath))
                    {
                        // The value is written as "PATH" but read as "Path"; registry value names
                        // are case-insensitive, so later checks find it.
                        registryKey.SetValue("PATH", sInstallPath);
                        registryKey.Close();
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Verifies the trusted location machine.
        /// </summary>
        /// <param name="sInstallPath">The install path.</param>
        public static void verifyTrustedLocationMachine(string sInstallPath)
        {
            // Same as verifyTrustedLocation, but under HKEY_LOCAL_MACHINE; writing there usually
            // needs administrator rights, and a failure is swallowed silently.
            try
            {
                int count = 1;
                bool mayAdd = true;

                string keyPath = @"SOFTWARE\Microsoft\Office\16.0\Access\Security\Trusted Locations";
                using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    //loop through each melmeza location
                    foreach (string subKeyName in registryKey.GetSubKeyNames())
                    {
                        if (subKeyName.Contains("Melmeza"))
                        {
                            count++;
                            using (RegistryKey subKey = registryKey.OpenSubKey(subKeyName))
                            {
                                if (subKey.GetValue("Path").ToString().Equals(sInstallPath))
                                {
                                    mayAdd = false;
                                    break;
                                }
                            }
                        }
                    }

                    registryKey.Close();
                }

                //write new value if it was not there
                if (mayAdd)
                {
                    keyPath = string.Format(@"SOFTWARE\Microsoft\Office\16.0\Access\Security\Trusted Locations\MelmezaLocation{0}", count);
                    using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(keyPath))
                    {
                        registryKey.SetValue("PATH", sInstallPath);
                        registryKey.Close();
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
