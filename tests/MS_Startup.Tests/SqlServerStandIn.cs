/*
 * Test fixture that starts three python3 SQL server processes on free loopback ports, each seeded
 * from its own scripts, and kills them on Dispose. Through IClassFixture, xUnit creates one
 * instance per test class, so the servers start once per class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace MS_Startup.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/sqlserver) on free ports: a GoldMine 11 SP3 database, an older one, and one
    /// whose vuLoginInfo can't be read (it lacks its columns).
    /// </summary>
    public class SqlServerStandIn : IDisposable
    {
        public const string sCredentials = "UID=msuser;PWD=Ms-Sql#2026";
        /// <summary>
        /// Walks up the parent folders from the test binaries to the first folder that contains a
        /// stubs folder.
        /// </summary>
        public static readonly string sRepository = findRepository(AppDomain.CurrentDomain.BaseDirectory);
        public readonly string sServer, sOlderServer, sFailingServer;
        private readonly Process oServer, oOlderServer, oFailingServer;

        public SqlServerStandIn()
        {
            oServer = start("goldmine.sql goldmine11sp3.sql", out sServer);
            oOlderServer = start("goldmine.sql", out sOlderServer);
            // The third server's seed creates vuLoginInfo with only a Login column. It is written
            // to the temp folder on each run.
            string sSeed = Path.Combine(Path.GetTempPath(), "vuLoginInfoWithoutColumns.sql");
            File.WriteAllText(sSeed, "CREATE TABLE vuLoginInfo (Login TEXT);");
            oFailingServer = start("goldmine.sql " + sSeed, out sFailingServer);
        }

        private static string findRepository(string sFolder)
        {
            return Directory.Exists(Path.Combine(sFolder, "stubs")) ? sFolder : findRepository(Path.GetDirectoryName(sFolder));
        }

        private static Process start(string sSeeds, out string sServer)
        {
            // Port 0 lets the OS pick a free port. The port is read and then released so the
            // server can bind it.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int iPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();

            string sFolder = Path.Combine(sRepository, "stubs", "sqlserver");
            Process oProcess = Process.Start(new ProcessStartInfo("python3", string.Format("sqlserver.py {0} msuser Ms-Sql#2026 {1}", iPort, sSeeds)) { WorkingDirectory = sFolder, UseShellExecute = false });
            // Waits up to 10 seconds for the port to accept a TCP connection before returning the
            // address.
            UtilityTests.waitFor(() => { try { new TcpClient("127.0.0.1", iPort).Close(); return true; } catch (SocketException) { return false; } }, 10);
            sServer = "127.0.0.1," + iPort;
            return oProcess;
        }

        public void Dispose()
        {
            oServer.Kill();
            oOlderServer.Kill();
            oFailingServer.Kill();
        }
    }
}
