/*
 * Runs whole syncs through Service.RunNow against a local FusionServer and checks what lands in
 * its data folder, in the local Import, Export and Pdf folders, in the log and in
 * Settings.SyncStatus. xUnit runs the constructor before every test, and WebServiceTests.Dispose
 * stops the server after it. localFile builds paths under the per-test local folder. The inherited
 * dataFile builds paths under the server's data folder and creates their parent folder. Settings
 * are static registry state, so the proxy and PDF tests switch those settings off again before
 * they end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SeldaTia.Tests
{
    /// <summary>
    /// File syncs, PDF export, the service's log and the account, against the web-service
    /// stand-in, run as the program runs them.
    /// </summary>
    public class FileSyncTests : WebServiceTests
    {
        public FileSyncTests()
        {
            // Writes account.json holding this computer's access code for the ASCII sync type and
            // points SELDATIA_SERVER at a free loopback port. It must come first, because it also
            // resets SyncTypeID and turns the PDF export off.
            startServer(SyncType.ASCII);
            useLocalFolders();
            // Only the PDF test turns the export on, so for every other test this folder stays
            // empty.
            Settings.PdfFolder = Path.Combine(local, "Pdf");
            Directory.CreateDirectory(Settings.PdfFolder);
        }

        /// <summary>
        /// Unlike dataFile, this creates no folder. Import and Export already exist because
        /// useLocalFolders created their Bak subfolders, and Directory.CreateDirectory creates the
        /// parents too.
        /// </summary>
        private string localFile(params string[] parts)
        {
            return Path.Combine(local, Path.Combine(parts));
        }

        [Fact]
        public void FilesGoUpToTheServiceIntoBackupsAndComeDownIntoExport()
        {
            File.WriteAllText(localFile("Import", "invoices.csv"), "1,2");
            File.WriteAllText(localFile("Import", "notes.txt"), "note");
            // The two Import files travel up to the server's received folder, and the outbox file
            // travels down to Export.
            File.WriteAllText(dataFile("outbox", "orders.csv"), "3,4");

            // The asserts below read the results straight away, so they rely on the sync having
            // finished when RunNow returns.
            Service.RunNow();

            Assert.Equal("1,2", File.ReadAllText(dataFile("received", "invoices.csv")));
            Assert.Equal("note", File.ReadAllText(dataFile("received", "notes.txt")));
            // GetFiles does not search subfolders, so the backups in Import\Bak do not count
            // against this check.
            Assert.Empty(Directory.GetFiles(Settings.ImportFolder));
            // Each backup shifts the numbered backups already there up by one.
            string[] backups = Directory.GetFiles(Settings.ImportBakFolder).Select(Path.GetFileName).OrderBy(name => name).ToArray();
            // Names sort with invoices before notes. Whichever file is backed up first gets .001
            // and is shifted to .002 by the second backup, so each name may carry either number.
            Assert.Matches("^invoices\\.00[12]\\.csv$", backups[0]);
            Assert.Matches("^notes\\.00[12]\\.txt$", backups[1]);
            // Exactly one .001 name shows that the shift runs across all the backups, not once for
            // each file name.
            Assert.Single(backups, name => name.Contains(".001."));
            Assert.Equal("3,4", File.ReadAllText(localFile("Export", "orders.csv")));
            // On the server, a file that has been sent is moved into outbox/sent.
            Assert.True(File.Exists(dataFile("outbox", "sent", "orders.csv")));
            // EndsWith is used because the status may carry text from earlier steps of the run.
            Assert.EndsWith("Export successful.", Settings.SyncStatus);
        }

        [Fact]
        public void AFileThatCanNotBeSentStaysInImportForTheNextSync()
        {
            // Another program still holds the file open for itself.
            File.WriteAllText(localFile("Import", "invoices.csv"), "1,2");
            // With FileShare.None, the sync cannot open the file while this stream is open.
            using (new FileStream(localFile("Import", "invoices.csv"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Service.RunNow();
            }

            // The whole run reports this single error status, and the file stays in Import
            // untouched.
            Assert.Equal("An error has occurred.  Check Log file!", Settings.SyncStatus);
            Assert.True(File.Exists(localFile("Import", "invoices.csv")));
            Assert.False(File.Exists(dataFile("received", "invoices.csv")));

            // The next sync sends it.
            Service.RunNow();
            // The stream was disposed when the using block ended, so this run can read the file.
            Assert.Equal("1,2", File.ReadAllText(dataFile("received", "invoices.csv")));
        }

        [Fact]
        public void EveryCallGoesThroughTheProxy()
        {
            // StartServer put the server's address into this variable, so its port is the one to
            // forward to.
            int serverPort = new Uri(Environment.GetEnvironmentVariable("SELDATIA_SERVER")).Port;
            using (var proxy = new HttpListener())
            {
                // The service's name is known only to the proxy, which passes each call on.
                int proxyPort = TestEnvironment.FreePort();
                // The wildcard host makes the listener accept requests on any local interface.
                proxy.Prefixes.Add("http://*:" + proxyPort + "/");
                proxy.Start();
                // A background thread does not keep the test process alive. The loop ends when the
                // listener is disposed.
                new Thread(() => passOn(proxy, serverPort)) { IsBackground = true }.Start();
                // The host name here cannot be resolved, so a call can reach the server only by
                // way of the proxy settings below.
                Environment.SetEnvironmentVariable("SELDATIA_SERVER", "http://fusion.invalid:" + proxyPort);
                Settings.ProxyEnabled = true;
                Settings.ProxyServer = "127.0.0.1";
                Settings.ProxyPort = proxyPort;
                // This entry gets uploaded at login, which shows that the log upload also takes
                // the proxied path.
                Logging.Entry("an entry before the proxied login");
                File.WriteAllText(localFile("Import", "invoices.csv"), "1,2");
                File.WriteAllText(dataFile("outbox", "orders.csv"), "3,4");

                Service.RunNow();
                // Switched off before the asserts, so that a failing assert does not leave the
                // proxy on for later tests.
                Settings.ProxyEnabled = false;

                Assert.Equal("1,2", File.ReadAllText(dataFile("received", "invoices.csv")));
                Assert.Equal("3,4", File.ReadAllText(localFile("Export", "orders.csv")));
                // WaitFor polls for up to 20 seconds, because the uploaded log may appear after
                // RunNow returns.
                TestEnvironment.WaitFor(() => File.Exists(dataFile("clientlog.txt"))
                    && File.ReadAllText(dataFile("clientlog.txt")).Contains("an entry before the proxied login"));
            }
        }

        /// <summary>
        /// Forwards each request the listener accepts to the server on loopback, with the same path
        /// and query. Only the reply body is copied back, not its status or headers.
        /// </summary>
        private static void passOn(HttpListener proxy, int serverPort)
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = proxy.GetContext();
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    // Setting Proxy to null makes the forward go straight to loopback, so it does
                    // not loop back into a proxy.
                    using (var client = new WebClient { Proxy = null })
                    {
                        string url = "http://127.0.0.1:" + serverPort + context.Request.Url.PathAndQuery;
                        // A POST is forwarded with its body. Every other method is forwarded as a
                        // plain GET download.
                        byte[] reply = context.Request.HttpMethod == "POST" ? client.UploadData(url, "POST", body.ToArray()) : client.DownloadData(url);
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                    }
                    // Closing the response sends it and frees the listener for the next call.
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The proxy is closed at the test's end.
            }
        }

        [Fact]
        public void AMissingImportFolderIsReportedInTheStatus()
        {
            // This folder is never created, so the sync cannot open it.
            Settings.ImportFolder = localFile("missing");

            Service.RunNow();

            Assert.StartsWith("Unable to access Import directory.", Settings.SyncStatus);
        }

        [Fact]
        public void OutlookCalendarMovesFilesOnlyWithTheCompleteFlags()
        {
            // Only the local sync type changes. The server account written in the constructor
            // still says ASCII.
            Settings.SyncTypeID = (int)SyncType.OutlookCalendar;
            File.WriteAllText(localFile("Import", "calendar.ics"), "event");
            // The EXPORT file is present, but there is no COMPLETE flag in either folder yet.
            File.WriteAllText(localFile("Export", "EXPORT"), "");
            File.WriteAllText(dataFile("outbox", "appointments.csv"), "5");

            Service.RunNow();

            Assert.Equal("COMPLETE flag doesn't exist.  Cannot export now.", Settings.SyncStatus);
            Assert.True(File.Exists(localFile("Import", "calendar.ics")));
            // dataFile creates only the parent folder, so the received folder would exist only if
            // the server had received something.
            Assert.False(Directory.Exists(dataFile("received")));
            Assert.False(File.Exists(localFile("Export", "appointments.csv")));

            // With both flags present, the next run moves the files in both directions.
            File.WriteAllText(localFile("Import", "COMPLETE"), "");
            File.WriteAllText(localFile("Export", "COMPLETE"), "");
            Service.RunNow();

            Assert.True(File.Exists(dataFile("received", "calendar.ics")));
            Assert.True(File.Exists(localFile("Export", "appointments.csv")));
            // The Export flag is left in place after the download.
            Assert.True(File.Exists(localFile("Export", "COMPLETE")));
        }

        [Fact]
        public void PdfsLandInThePdfFolderWithTheServicesFileTimes()
        {
            // With no sync type set, the PDF export still runs on its own.
            Settings.SyncTypeID = 0;
            Settings.AutomaticFusionPdfExport = true;
            // A fixed time with whole seconds lets the time copied onto the local file be compared
            // exactly.
            var time = new DateTime(2024, 5, 6, 10, 20, 30);
            File.WriteAllText(dataFile("pdf", "invoice-17.pdf"), "%PDF-1.4");
            File.SetLastWriteTime(dataFile("pdf", "invoice-17.pdf"), time);

            Service.RunNow();

            Assert.Equal("%PDF-1.4", File.ReadAllText(localFile("Pdf", "invoice-17.pdf")));
            // The local copy keeps the service's last-write time rather than the time it was
            // downloaded.
            Assert.Equal(time, File.GetLastWriteTime(localFile("Pdf", "invoice-17.pdf")));
            Settings.AutomaticFusionPdfExport = false;
        }

        [Fact]
        public void TheServicesLogEntriesAreCopiedIntoTheLocalLog()
        {
            File.WriteAllText(localFile("Import", "copied.csv"), "1");

            Service.RunNow();

            // ReadShared opens the log with FileShare.ReadWrite, so the read works while the log
            // is open for writing. The leading space follows the entry's prefix.
            Assert.Contains(" Received file copied.csv", TestEnvironment.ReadShared(Settings.LogFile));
        }

        [Fact]
        public void TheLocalLogIsUploadedAtLogin()
        {
            // Written before the run, so the entry is already in the local log when the login
            // uploads it.
            Logging.Entry("an entry before the login");

            Service.RunNow();

            TestEnvironment.WaitFor(() => File.Exists(dataFile("clientlog.txt"))
                && File.ReadAllText(dataFile("clientlog.txt")).Contains("an entry before the login"));
        }

        [Fact]
        public void TheAccountIsReadFromTheServiceWhenTheWindowStarts()
        {
            // These are cleared so that the values asserted below can only have come from the
            // server's account.
            Settings.CompanyName = "";
            Settings.SyncType = "";
            Settings.SyncTypeID = 0;
            using (var window = new MainWindow(true))
            {
                var license = TestEnvironment.Find<Label>(window.Form, "lblLicense");
                // The licence text appears once the account refresh has finished, so the settings
                // below are checked only after that point.
                TestEnvironment.WaitFor(() => license.Text.Contains("no licence is granted"));
                Assert.Equal("Example Trading Ltd", Settings.CompanyName);
                Assert.Equal("ASCII", Settings.SyncType);
                Assert.Equal((int)SyncType.ASCII, Settings.SyncTypeID);
                Assert.Contains("Version 9.0.0.0 is available.", TestEnvironment.Find<Label>(window.Form, "lblVersion").Text);
            }
        }
    }
}
