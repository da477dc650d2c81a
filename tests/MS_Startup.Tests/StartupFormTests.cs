/*
 * End-to-end test that runs the built MS_Startup.exe under mono in a fresh install folder, types a
 * login with xdotool and checks the outcome. Before the run, it points msclient.xml at the
 * SqlServerStandIn server, clears the registry, and seeds an Access path and empty
 * trusted-locations keys. Afterwards, it checks the command line logged by the Access executable
 * under stubs, the saved user, and the trusted install folder in both registry hives.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace MS_Startup.Tests
{
    public class StartupFormTests : IClassFixture<SqlServerStandIn>
    {
        private readonly SqlServerStandIn oSql;

        public StartupFormTests(SqlServerStandIn oSql)
        {
            this.oSql = oSql;
        }

        private static void xdotool(string sArguments)
        {
            // Runs one xdotool command and waits for it to finish, so keystrokes are sent in
            // order.
            Process.Start(new ProcessStartInfo("xdotool", sArguments) { UseShellExecute = false }).WaitForExit();
        }

        [Fact]
        public void Login_AsASeededUser_SavesTheSettingsTrustsTheInstallFolderAndOpensTheFrontEndInAccess()
        {
            // the install folder: the program as built, its msclient.xml pointing at the stand-ins
            string sInstall = UtilityTests.newFolder(), sAccessLog = Path.Combine(sInstall, "msaccess.log");
            foreach (string sFile in new[] { "MS_Startup.exe", "Melmeza.MiracleService.Encrypt.dll", "msclient.xml" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sFile), Path.Combine(sInstall, sFile));
            // Writes an empty user and a license path under stubs/server, with the reattach flag
            // false.
            Utility.updateClientSettings(sInstall, "err.txt", oSql.sServer, "GoldMine", "", Path.Combine(SqlServerStandIn.sRepository, "stubs", "server"), false);

            // what an Office install leaves: Click-to-Run Access (the stand-in) and Access's trusted locations
            string sTrusted = @"SOFTWARE\Microsoft\Office\16.0\Access\Security\Trusted Locations";
            // Removes both SOFTWARE trees so that no earlier test's Access path or trusted
            // location is found.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE", false);
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Office\16.0\ClickToRunStore\Applications"))
                oKey.SetValue("Access", Path.Combine(SqlServerStandIn.sRepository, "stubs", "access", "MSACCESS.exe"));
            Registry.CurrentUser.CreateSubKey(sTrusted).Close();
            Registry.LocalMachine.CreateSubKey(sTrusted).Close();

            ProcessStartInfo oStart = new ProcessStartInfo("mono", "MS_Startup.exe") { WorkingDirectory = sInstall, UseShellExecute = false };
            // Tells the Access executable where to log its arguments.
            oStart.EnvironmentVariables["MSACCESS_LOG"] = sAccessLog;
            using (Process oProgram = Process.Start(oStart))
            {
                // Waits for this process's window titled exactly "MS Startup" and focuses it. The
                // login box has tab index 0, so typing goes there.
                xdotool("search --sync --pid " + oProgram.Id + " --name \"^MS Startup$\" windowfocus");
                xdotool("type --delay 20 JSMITH");
                // Tab moves to the password box, and Return triggers btnLogin through
                // AcceptButton.
                xdotool("key Tab");
                xdotool("type --delay 20 js-pass");
                xdotool("key Return");
                // the form closes after starting Access; a MessageBox would keep it open
                bool bClosed = oProgram.WaitForExit(60000);
                if (!bClosed)
                    oProgram.Kill();
                Assert.True(bClosed, "the login window stayed open");
            }

            Assert.True(UtilityTests.waitFor(() => File.Exists(sAccessLog), 10));
            // The expected arguments show the front end in the install folder and a result whose
            // site-admin flag is 0, so only the front end was compacted.
            Assert.Equal(string.Format("\"{0}\\ms.accde\" \"/cmd\" \"JSMITH|||2|||0|||{1}\"", sInstall, SqlServerStandIn.sCredentials), File.ReadAllText(sAccessLog).Trim());
            Assert.Contains("<user>JSMITH</user>", File.ReadAllText(Path.Combine(sInstall, "msclient.xml")));
            Assert.Equal(sInstall, Registry.CurrentUser.OpenSubKey(sTrusted + @"\MelmezaLocation1").GetValue("PATH"));
            Assert.Equal(sInstall, Registry.LocalMachine.OpenSubKey(sTrusted + @"\MelmezaLocation1").GetValue("PATH"));
        }
    }
}
