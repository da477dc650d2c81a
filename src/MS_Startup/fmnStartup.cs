/*
 * Login dialog that reads saved connection settings into its text boxes, checks the typed login
 * against the database, then saves the settings, compacts files and opens the front end in Access.
 * Load picks the settings folder (the AWS client folder when it exists, otherwise the install
 * folder) and fills the fields from the static gs* values that Utility.getClientSettings sets. The
 * login click runs DB.checkValidLogin, Utility.updateClientSettings, compaction, trusted-location
 * registration and Process.Start in that order, and stops at the first error or empty result.
 * Errors pass through showError, which writes them to the error file and shows a message box.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace MS_Startup
{
    public partial class fmnStartup : Form
    {
        /// <summary>
        /// Set by Utility.getClientSettings during Load. btnLogin_Click compares them with the
        /// edited fields to decide whether to reattach.
        /// </summary>
        public static string gsSQLDBName, gsSQLServerName, gsLicensePath, gsUser;

        private string sInstallPath = Application.StartupPath;
        private string sErrorFile = "MS_Startup_Error.txt";
        private string sClientAWSPath = @"C:\Client_AWS";
        private string sServerAWSPath = @"C:\Server_AWS";
        /// <summary>
        /// Set in Load and reused by btnLogin_Click, so settings are written back to the folder
        /// they were read from.
        /// </summary>
        private string sSettingsPath;

        public fmnStartup()
        {
            InitializeComponent();
        }

        private void fmnStartup_Load(object sender, EventArgs e)
        {
            try
            {
                sSettingsPath = sInstallPath;
                // When the client folder exists, settings come from it, but only after the server
                // folder and the client XML have been checked.
                if (Utility.isRunningAWS(sClientAWSPath))
                {
                    sSettingsPath = sClientAWSPath;
                    Utility.checkAWSServerPath(sServerAWSPath, sInstallPath);
                    Utility.checkClientXMLExists(sClientAWSPath, sInstallPath);
                }

                Utility.getClientSettings(sSettingsPath, sErrorFile);
                txtLogin.Text = gsUser;
                txtSQLServer.Text = gsSQLServerName;
                txtDatabase.Text = gsSQLDBName;
                txtLicensePath.Text = gsLicensePath;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                string sResult = DB.checkValidLogin(txtLogin.Text, txtPassword.Text, txtSQLServer.Text, txtDatabase.Text, Utility.getLoginCredentials(txtLicensePath.Text, sErrorFile));
                // A result that starts with "Error" is a failure message from the check. An empty
                // string means the credentials matched no permitted user.
                if (sResult.StartsWith("Error"))
                {
                    showError(sResult);
                    return;
                }
                if (sResult.Equals(""))
                {
                    MessageBox.Show("The login or password is wrong.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // the front end re-attaches its tables when the server or database changed
                bool bReattach = !txtSQLServer.Text.Equals(gsSQLServerName) || !txtDatabase.Text.Equals(gsSQLDBName);
                Utility.updateClientSettings(sSettingsPath, sErrorFile, txtSQLServer.Text, txtDatabase.Text, txtLogin.Text, txtLicensePath.Text, bReattach);

                // Both compactions share this one timestamp.
                string sDateTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                string sFrontEnd = sInstallPath + "\\ms.accde";
                try
                {
                    Utility.CompactFile(sFrontEnd, sInstallPath + "\\ms_compacting.accde", sErrorFile, sDateTime, sInstallPath);
                }
                catch (Exception ex)
                {
                    Utility.WriteError(ex.Message, sInstallPath, sErrorFile);
                }
                // The result has the form "login|||x|||flag|||credentials", and index 2 is the
                // site-admin flag. For example, "MASTER|||1|||1|||..." gives "1".
                if (sResult.Split(new string[] { "|||" }, StringSplitOptions.None)[2].Equals("1"))    // site admin
                {
                    try
                    {
                        Utility.CompactMOFile(txtLicensePath.Text, sErrorFile, sDateTime, txtLicensePath.Text + "\\Backup");
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteError(ex.Message, sInstallPath, sErrorFile);
                    }
                }

                Utility.verifyTrustedLocation(sInstallPath);
                Utility.verifyTrustedLocationMachine(sInstallPath);

                string sAccessPath = Utility.getAccessPath();
                if (string.IsNullOrEmpty(sAccessPath))
                {
                    showError("Microsoft Access was not found");
                    return;
                }
                // The whole login result is passed, quoted, after /cmd, and the form then closes.
                Process.Start(sAccessPath, string.Format("\"{0}\" /cmd \"{1}\"", sFrontEnd, sResult));
                Close();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void showError(string sMessage)
        {
            Utility.WriteError(sMessage, sInstallPath, sErrorFile);
            MessageBox.Show(sMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
