/*
 * Tests for Utility's settings file, credentials, error log, AWS folder checks, registry lookups
 * and file compaction. It also holds the helpers newFolder and waitFor, which the other test
 * classes use. Each test works in its own GUID-named folder under the temp path, so no test sees
 * another's files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Melmeza.MiracleService.Encrypt;
using Microsoft.Win32;
using MS_Startup;
using Xunit;

// the form's settings are static and the registry is shared: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MS_Startup.Tests
{
    public class UtilityTests
    {
        public static string newFolder()
        {
            // A new GUID folder on each call keeps tests from seeing each other's files.
            string sFolder = Path.Combine(Path.GetTempPath(), "MS_Startup.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        public static bool waitFor(Func<bool> fDone, int iSeconds)
        {
            // Polls every 100 ms, up to iSeconds*10 times (10 seconds gives 100 polls). It then
            // checks once more, so the return value reflects the final state.
            for (int i = 0; i < iSeconds * 10 && !fDone(); i++)
                Thread.Sleep(100);
            return fDone();
        }

        [Fact]
        public void Settings_AreReadIntoTheFormFieldsAndWrittenBack()
        {
            string sFolder = newFolder();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "msclient.xml"), Path.Combine(sFolder, "msclient.xml"));

            // The msclient.xml from the build output sets the database and server and leaves the
            // license path and user empty.
            Assert.True(Utility.getClientSettings(sFolder, "err.txt"));
            Assert.Equal(new[] { "GoldMine", "localhost", "", "" }, new[] { fmnStartup.gsSQLDBName, fmnStartup.gsSQLServerName, fmnStartup.gsLicensePath, fmnStartup.gsUser });

            // Both reattach values are written in turn. Each is checked as 1 or 0 after the
            // elements database, sqlserver, licensepath and user, in that order.
            foreach (bool bReattach in new[] { true, false })
            {
                Utility.updateClientSettings(sFolder, "err.txt", "sqlhost", "GM2", "jsmith", "/srv/ms", bReattach);
                string sXml = File.ReadAllText(Path.Combine(sFolder, "msclient.xml"));
                Assert.Matches("<database>GM2</database>\\s*<sqlserver>sqlhost</sqlserver>\\s*<licensepath>/srv/ms</licensepath>\\s*<user>jsmith</user>\\s*<reattach>" + (bReattach ? "1" : "0") + "</reattach>", sXml);
            }
            Utility.getClientSettings(sFolder, "err.txt");
            Assert.Equal(new[] { "GM2", "sqlhost", "/srv/ms", "jsmith" }, new[] { fmnStartup.gsSQLDBName, fmnStartup.gsSQLServerName, fmnStartup.gsLicensePath, fmnStartup.gsUser });

            // A folder without msclient.xml makes both methods throw a plain Exception whose
            // message starts with the method's full name.
            Exception ex = Assert.Throws<Exception>(() => Utility.getClientSettings(newFolder(), "err.txt"));
            Assert.StartsWith("MS_Startup.Utility.getClientSettings(): ", ex.Message);
            ex = Assert.Throws<Exception>(() => Utility.updateClientSettings(newFolder(), "err.txt", "s", "d", "u", "l", false));
            Assert.StartsWith("MS_Startup.Utility.updateClientSettings(): ", ex.Message);
        }

        [Fact]
        public void LoginCredentials_ComeFromTheServerFoldersMsXmlWithThePasswordDecrypted()
        {
            string sFolder = newFolder();
            // The password is stored encrypted with hashing on. It contains a space and a
            // semicolon to show that it is placed verbatim after PWD=.
            File.WriteAllText(Path.Combine(sFolder, "ms.xml"), "<ms><connectionString><user>gmuser</user><password>" + MS_Encrypt.Encrypt("Pa ss;1", true) + "</password></connectionString></ms>");

            Assert.Equal("UID=gmuser;PWD=Pa ss;1", Utility.getLoginCredentials(sFolder, "err.txt"));
            // A folder without ms.xml still returns the credential string, with both values empty,
            // instead of throwing.
            Assert.Equal("UID=;PWD=", Utility.getLoginCredentials(newFolder(), "err.txt"));
        }

        [Fact]
        public void WriteError_AppendsToTheLogsFolder()
        {
            string sFolder = newFolder();
            Utility.WriteError("first", sFolder, "err.txt");
            Utility.WriteError("second", sFolder, "err.txt");

            // WriteError puts the file under a Logs subfolder and appends one message per line.
            string[] aLines = File.ReadAllText(Path.Combine(sFolder, "Logs", "err.txt")).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "first", "second" }, aLines);
        }

        [Fact]
        public void Aws_ClientFolderIsFoundItsSettingsCopiedAndTheServerFolderMounted()
        {
            string sInstall = newFolder(), sClient = newFolder(), sMissing = Path.Combine(sInstall, "Server_AWS");
            Assert.True(Utility.isRunningAWS(sClient));
            Assert.False(Utility.isRunningAWS(sMissing));

            // no msclient.xml appears in the client folder: after 4 tries the install folder's is copied
            File.WriteAllText(Path.Combine(sInstall, "msclient.xml"), "<msclient />");
            Utility.checkClientXMLExists(sClient, sInstall);
            Assert.Equal("<msclient />", File.ReadAllText(Path.Combine(sClient, "msclient.xml")));

            // the server folder is there: nothing is run; it is missing: the mount script runs, and its absence is an error
            Utility.checkAWSServerPath(sClient, sClient);
            Assert.StartsWith("MS_Startup.Utility.checkAWSServerPath(): ", Assert.Throws<Exception>(() => Utility.checkAWSServerPath(sMissing, sClient)).Message);
            string sScript = Path.Combine(sInstall, "mount-sharedms.bat");
            // A shell script under a .bat name, so it can run here. It creates Server_AWS next to
            // itself, which is sMissing.
            File.WriteAllText(sScript, "#!/bin/sh\nmkdir \"$(dirname \"$0\")/Server_AWS\"\n");
            Process.Start("chmod", "+x " + sScript).WaitForExit();
            Utility.checkAWSServerPath(sMissing, sInstall);
            // The folder is polled rather than checked once, allowing the script to finish after
            // the call returns.
            Assert.True(waitFor(() => Directory.Exists(sMissing), 10));
        }

        [Fact]
        public void Access_IsFoundInEachRegistryPlaceAndTheInstallFolderTrustedOnce()
        {
            // Each row holds an HKLM key, a value name, the value to set and the expected result.
            // App Paths rows store a folder and expect "\MSACCESS.exe" appended, while the
            // ClickToRunStore row stores the full exe path and expects it unchanged.
            string[,] aPlaces = {
                { @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\MSACCESS.EXE", "Path", "/office/a", "/office/a\\MSACCESS.exe" },
                { @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MSACCESS.EXE", "Path", "/office/b", "/office/b\\MSACCESS.exe" },
                { @"SOFTWARE\WOW6432Node\Microsoft\Office\16.0\ClickToRunStore\Applications", "Access", "/office/c/MSACCESS.EXE", "/office/c/MSACCESS.EXE" },
                { @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Microsoft\Windows\CurrentVersion\App Paths\MSACCESS.EXE", "Path", "/office/d", "/office/d\\MSACCESS.exe" } };
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE", false);
            // With no key present, getAccessPath returns an empty string, which the form treats as
            // Access not found.
            Assert.Equal("", Utility.getAccessPath());
            for (int i = 0; i < aPlaces.GetLength(0); i++)
            {
                using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(aPlaces[i, 0]))
                    oKey.SetValue(aPlaces[i, 1], aPlaces[i, 2]);
                Assert.Equal(aPlaces[i, 3], Utility.getAccessPath());
                // Each key is removed before the next row, so each lookup place is found on its
                // own.
                Registry.LocalMachine.DeleteSubKeyTree(aPlaces[i, 0]);
            }

            string sTrusted = @"SOFTWARE\Microsoft\Office\16.0\Access\Security\Trusted Locations";
            foreach (RegistryKey oRoot in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                Action<string> verify = oRoot == Registry.CurrentUser ? (Action<string>)Utility.verifyTrustedLocation : Utility.verifyTrustedLocationMachine;
                Assert.Null(oRoot.OpenSubKey(sTrusted));
                verify("/opt/ms");      // no Trusted Locations key yet (a fresh profile): it is created
                verify("/opt/ms");
                using (RegistryKey oKey = oRoot.OpenSubKey(sTrusted))
                {
                    // Exactly one subkey shows the repeated call did not add a second location.
                    Assert.Single(oKey.GetSubKeyNames());
                    Assert.Equal("/opt/ms", oKey.OpenSubKey("MelmezaLocation1").GetValue("PATH"));
                }
            }
        }

        [Fact]
        public void CompactFile_LogsUnderTheBackupLocationAndRethrowsWhenDaoFails()
        {
            // A holding file left from an earlier compaction must be deleted even when compaction
            // fails.
            string sFolder = newFolder(), sHolding = Path.Combine(sFolder, "ms_compacting.accde");
            File.WriteAllText(sHolding, "left from before");

            // A nonexistent ms.accde makes the DAO step fail. The error is rethrown with the
            // method-name prefix.
            Exception ex = Assert.Throws<Exception>(() => Utility.CompactFile(Path.Combine(sFolder, "ms.accde"), sHolding, "err.txt", "20261211120000", sFolder));
            Assert.StartsWith("MS_Startup.Utility.CompactFile(): ", ex.Message);
            Assert.False(File.Exists(sHolding));
            // The log in the given backup location's Logs folder holds the same message without
            // the prefix.
            Assert.Contains(ex.Message.Substring("MS_Startup.Utility.CompactFile(): ".Length), File.ReadAllText(Path.Combine(sFolder, "Logs", "err.txt")));
        }
    }
}
