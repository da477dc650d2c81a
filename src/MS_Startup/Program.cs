using System;
using System.Windows.Forms;

namespace MS_Startup
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {

            Application.EnableVisualStyles();
            // These two calls must run before any form is created, so they come before fmnStartup
            // is constructed.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new fmnStartup());
        }
    }
}
