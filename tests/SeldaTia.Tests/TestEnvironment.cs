using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using SeldaTia;
using Xunit;

namespace SeldaTia.Tests
{
    /// <summary>
    /// Settings live in the registry, and Logging, Service and Database keep static state: the
    /// tests run one at a time (xunit.runner.json), each setting what it relies on.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SeldaTia.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Starts the web-service stand-in on a free loopback port, with an account for this
        /// computer's access code, and points the program at it.
        /// </summary>
        public static FusionServer.FusionServer StartServer(string dataFolder, SyncType syncType)
        {
            Settings.Setup();
            File.WriteAllText(Path.Combine(dataFolder, "account.json"), JsonConvert.SerializeObject(new FusionServer.Account
            {
                AccessCode = Settings.AccessCode,
                CompanyName = "Example Trading Ltd",
                SyncTypeID = (int)syncType,
                SyncType = syncType.ToString(),
                LatestVersion = "9.0.0.0",
                UserMessage = "",
            }));
            int port = FreePort();
            Environment.SetEnvironmentVariable("SELDATIA_SERVER", "http://127.0.0.1:" + port);
            Settings.SyncTypeID = (int)syncType;
            Settings.AutomaticFusionPdfExport = false;
            return new FusionServer.FusionServer(port, dataFolder);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Points the program at a loopback port where nothing listens, with no sync type, as on a
        /// computer not yet linked.
        /// </summary>
        public static void NoServer()
        {
            Environment.SetEnvironmentVariable("SELDATIA_SERVER", "http://127.0.0.1:9");
            Settings.SyncTypeID = 0;
            Settings.AutomaticFusionPdfExport = false;
        }

        /// <summary>
        /// Waits up to 20 seconds, handling this thread's window messages meanwhile.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        public static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true)[0];
        }
    }

    /// <summary>
    /// The main window as Program creates and shows it; disposing exits it as the Exit menu does
    /// and stops the service as Program does.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        public readonly frmMain Form;

        public MainWindow(bool showWindow)
        {
            // Service.Start, which follows the account refresh, corrects this: so the service is
            // known to have started before it is stopped.
            Settings.ScheduleMinutes = 0;
            Form = new frmMain(showWindow);
            Program.frmMain = Form;
            Form.Hide();
            Form.Show();
        }

        public void Dispose()
        {
            Form.allowExit = true;
            Form.Close();
            TestEnvironment.WaitFor(() => Settings.ScheduleMinutes == Settings.ScheduleMinutesDefault);
            Service.Stop();
            Program.frmMain = null;
        }
    }

    /// <summary>
    /// Tests against the web-service stand-in, with its data folder and a local folder of their own.
    /// </summary>
    public abstract class WebServiceTests : IDisposable
    {
        protected readonly string data = TestEnvironment.NewFolder();
        protected readonly string local = TestEnvironment.NewFolder();
        protected FusionServer.FusionServer server;

        public void Dispose()
        {
            server.Dispose();
        }

        protected void startServer(SyncType syncType)
        {
            server = TestEnvironment.StartServer(data, syncType);
        }

        /// <summary>
        /// The Import and Export folders and their backups, under the local folder.
        /// </summary>
        protected void useLocalFolders()
        {
            Settings.ImportFolder = Path.Combine(local, "Import");
            Settings.ImportBakFolder = Path.Combine(local, "Import", "Bak");
            Settings.ExportFolder = Path.Combine(local, "Export");
            Settings.ExportBakFolder = Path.Combine(local, "Export", "Bak");
            Directory.CreateDirectory(Settings.ImportBakFolder);
            Directory.CreateDirectory(Settings.ExportBakFolder);
        }

        protected string dataFile(params string[] parts)
        {
            string path = Path.Combine(data, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
    }
}
