/*
 * Runs the scheduled sync. A thread-pool timer calls run, which takes LockObj without waiting and,
 * depending on Settings.SyncTypeID, drives one of four flows: the QuickBooks request loop in
 * runQB, the Sage100 runner, the BusinessCentral runner, or an upload-then-download pass over the
 * import and export folders through a WebSite session. Afterwards it copies the site's log entries
 * into the local log and closes the site. The static site, rp, ticket and timer fields are shared
 * by these paths and guarded by LockObj, which Start, Stop and Restart also take. Uploaded files
 * are moved into a backup folder that keeps numbered, rotating copies.
 */
using Interop.QBXMLRP2;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace SeldaTia
{
    public class Service
    {
        /// <summary>
        /// The one WebSite session shared by runQB, setupSite, the upload and download helpers and
        /// the log copy in run. It stays non-null from its creation until run or runQB closes it,
        /// or Stop aborts it.
        /// </summary>
        private static WebSite site = null;

        /// <summary>
        /// Taken by run with TryEnter for a whole pass, so a timer tick that arrives during a pass
        /// is dropped rather than queued. Start, Stop, Restart, connectToQuickBooks and
        /// disconnectFromQuickBooks also lock it. Monitors are reentrant, so the connect and
        /// disconnect calls made while run already holds the lock do not block.
        /// </summary>
        private static object LockObj = new object();

        /// <summary>
        /// A System.Threading.Timer, so RunNow(object) runs on thread-pool threads, not on the UI
        /// thread.
        /// </summary>
        private static Timer timer = null;

        /// <summary>
        /// Schedules the first pass 500 ms after the call, then one pass every ScheduleMinutes.
        /// </summary>
        public static void Start()
        {
            lock (LockObj)
            {
                // A stored interval outside 30–1440 minutes is replaced with 60 and written back
                // to the registry. For example, a value of 10 becomes 60 before the timer is
                // built.
                if (Settings.ScheduleMinutes < Settings.ScheduleMinutesMin || Settings.ScheduleMinutes > Settings.ScheduleMinutesMax)
                {
                    Settings.ScheduleMinutes = Settings.ScheduleMinutesDefault;
                }
                // The period is in milliseconds: a 90-minute schedule gives 90 * 60 * 1000 =
                // 5,400,000.
                timer = new Timer(RunNow, null, 500, Settings.ScheduleMinutes * 60 * 1000);
            }
        }

        /// <summary>
        /// Blocks until any running pass releases LockObj, then releases QuickBooks, the site and
        /// the timer, and sets each field to null.
        /// </summary>
        public static void Stop()
        {
            lock (LockObj)
            {
                // The QuickBooks session is ended and the connection closed before the site is
                // aborted and the timer disposed.
                if (rp != null)
                {
                    // Failures are swallowed so that an already broken COM connection does not
                    // prevent the site and the timer from being released below.
                    try { rp.EndSession(ticket); } catch (Exception) { /* NOOP */ }
                    try { rp.CloseConnection(); } catch (Exception) { /* NOOP */ }
                    ticket = null;
                    rp = null;
                }
                if (site != null)
                {
                    site.Abort();
                    site = null;
                }
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;                    
                }
            }
        }

        /// <summary>
        /// This overload matches the TimerCallback signature, so it can be passed to a Timer; the
        /// argument is ignored.
        /// </summary>
        public static void Restart(Object unused)
        {
            Restart();
        }

        /// <summary>
        /// Replaces the current schedule with one that uses the current ScheduleMinutes, after the
        /// same range check as Start.
        /// </summary>
        public static void Restart()
        {
            lock (LockObj)
            {
                if (Settings.ScheduleMinutes < Settings.ScheduleMinutesMin || Settings.ScheduleMinutes > Settings.ScheduleMinutesMax)
                {
                    Settings.ScheduleMinutes = Settings.ScheduleMinutesDefault;
                }
                // Unlike Start, the first run waits a full interval. The previous timer is
                // disposed, so the old schedule stops firing.
                if (timer != null)
                {
                    timer.Dispose();
                }
                // With the default of 60 minutes, both the due time and the period are 3,600,000
                // ms.
                timer = new Timer(RunNow, null, Settings.ScheduleMinutes * 60 * 1000, Settings.ScheduleMinutes * 60 * 1000);
            }
        }

        /// <summary>
        /// The denominator that runQB passes to updateProgressBar. The numerator starts at 0 and
        /// grows by one before the start, one before connecting, and one for each request file.
        /// </summary>
        private const int maxProgress = 6;
        /// <summary>
        /// The QuickBooks request processor COM object. It is non-null only between a successful
        /// connectToQuickBooks and the next disconnect or Stop.
        /// </summary>
        private static RequestProcessor2Class rp = null;
        /// <summary>
        /// The session ticket from BeginSession. ProcessRequest, GetCurrentCompanyFileName and
        /// EndSession all need it.
        /// </summary>
        private static string ticket = null;

        /// <summary>
        /// Drops any earlier connection, then opens a local desktop connection and begins a session
        /// on the stored company file. If that fails with a COM error, it begins a session with no
        /// file name instead. Unless LockCompanyFile is set, it then asks the user through
        /// frmNewQBFile whether to switch to the reported file. Any failure closes the connection,
        /// sets rp to null and rethrows to runQB.
        /// </summary>
        private static void connectToQuickBooks()
        {            
            lock (LockObj)
            {
                disconnectFromQuickBooks();
                rp = new RequestProcessor2Class();
                rp.OpenConnection2("", "SeldaTia", QBXMLRPConnectionType.localQBD);
                try
                {
                    Logging.Entry(string.Format("QBXMLRP version: {0}.{1}.  Conn Type: {2}", rp.MajorVersion, rp.MinorVersion, rp.ConnectionType, rp.ReleaseNumber));
                    try
                    {
                        // On success the stored path is overwritten with the name QuickBooks
                        // reports, so later runs ask for that exact file.
                        ticket = rp.BeginSession(Settings.QBCompanyFile, QBFileMode.qbFileOpenDoNotCare);
                        Settings.QBCompanyFile = rp.GetCurrentCompanyFileName(ticket);
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        // The retry passes null instead of the stored path. The file name this
                        // session reports is then compared with the stored one.
                        ticket = rp.BeginSession(null, QBFileMode.qbFileOpenDoNotCare);
                        string newQBFilename = rp.GetCurrentCompanyFileName(ticket);
                        // When the file is locked in settings, or the names already match, the
                        // bare throw rethrows the original COMException to the outer catch below.
                        if (!Settings.LockCompanyFile && Settings.QBCompanyFile != newQBFilename)
                        {
                            // ShowDialog is modal, so the sync thread waits here until the user
                            // answers. Only DialogResult.Yes keeps the new file; any other answer
                            // fails the sync.
                            var t = new frmNewQBFile(Settings.QBCompanyFile, newQBFilename, Settings.CompanyName, null);
                            t.ShowDialog();
                            if (t.ReturnValue == DialogResult.Yes)
                            {
                                Settings.QBCompanyFile = newQBFilename;
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                    Logging.Entry(string.Format("QB file: {0}", rp.GetCurrentCompanyFileName(ticket)));
                }
                catch (Exception)
                {
                    // Closing here keeps a failed connect from leaving an open connection behind
                    // in rp.
                    rp.CloseConnection();
                    rp = null; // release the COM object
                    throw;
                }
            }
        }

        /// <summary>
        /// Ends the session only if one was begun, then closes the connection. Errors from either
        /// call are ignored, so rp and ticket are both set to null whenever rp was set.
        /// </summary>
        private static void disconnectFromQuickBooks()
        {
            lock (LockObj)
            {
                if (rp != null)
                {
                    if (ticket != null)
                    {
                        try { rp.EndSession(ticket); } catch (Exception) { /* NOOP */ }
                        ticket = null;
                    }
                    try { rp.CloseConnection(); } catch (Exception) { /* NOOP */ }
                    rp = null; // release the COM object                    
                }
            }
        }

        /// <summary>
        /// The timer callback form. The argument is unused and the call is the same as RunNow().
        /// </summary>
        public static void RunNow(object unused)
        {
            run();
        }

        /// <summary>
        /// The direct form, which performs the same pass as a timer tick.
        /// </summary>
        public static void RunNow()
        {
            run();
        }

        /// <summary>
        /// One full sync pass. If another pass or a Start, Stop or Restart call holds LockObj, the
        /// pass is skipped without a log entry. Any exception from the branches is logged here
        /// rather than thrown to the timer.
        /// </summary>
        private static void run()
        {
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal; // Keep the UI very responsive
            if (Monitor.TryEnter(Service.LockObj)) // Don't allow this to run multiple times at once                           
            {
                try
                {
                    // The UTC start time of the pass. Only site log entries newer than this are
                    // copied into the local log afterwards.
                    DateTime lastHandled = DateTime.Now.ToUniversalTime();
                    // SyncTypeID reads as 0 when unset, and CheckForDefaults resets it to 0 with a
                    // new access code. Zero skips every branch but still allows the PDF export and
                    // the log copy below.
                    if (Settings.SyncTypeID > 0)
                    {
                        if (Settings.SyncTypeID == (int)SyncType.QuickBooks3x)
                        {
                            runQB();
                        }
                        else if (Settings.SyncTypeID == (int)SyncType.Sage100)
                        {
                            // The prerequisites are checked in order. A failed check only sets a
                            // status message, and the pass continues to the PDF export.
                            if (String.IsNullOrEmpty(Settings.SageFolder))
                            {
                                Logging.EntryAndStatus("Now click on [File / Settings] and specify the path to the Sage 100 Home directory.");
                            }
                            else if (!File.Exists(Path.Combine(Settings.SageFolder, @"Pvxwin32.DLL")))
                            {
                                Logging.EntryAndStatus("The Sage 100 Home folder is invalid.");
                            }
                            else
                            {
                                try
                                {
                                    Logging.EntryAndStatus("Processing ...");
                                    Sage100.Run();
                                }
                                finally
                                {
                                    // In a finally block, so this call is made even when
                                    // Sage100.Run throws on its way to the outer catch.
                                    frmMain.updateProgressBar(-1, -1);
                                }
                            }
                        }
                        else if (Settings.SyncTypeID == (int)SyncType.BusinessCentral)
                        {
                            if (String.IsNullOrEmpty(Settings.BCFolder))
                            {
                                Logging.EntryAndStatus("Now click on [File / Settings] and specify the path to Solid Business Central.");
                            }
                            else if (!File.Exists(Path.Combine(Settings.BCFolder, @"GMBIL.DBF")))
                            {
                                Logging.EntryAndStatus("Business Central folder is invalid.");
                            }
                            else if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("TRMNO")))
                            {
                                Logging.EntryAndStatus("TRMNO environment variable is not found.");
                            }
                            else
                            {
                                try
                                {
                                    // The download runs before the upload. LastSync and SyncStatus
                                    // are set only when both return without throwing, and bc is
                                    // disposed either way.
                                    using (var bc = new BusinessCentral())
                                    {
                                        Logging.EntryAndStatus("Processing file ...");
                                        bc.DownloadFiles();
                                        bc.UploadFiles();
                                        Settings.LastSync = DateTime.Now;
                                        Settings.SyncStatus = "Success";
                                    }
                                }
                                finally
                                {
                                    frmMain.updateProgressBar(-1, -1);
                                }
                            }
                        }
                        else
                        {
                            // Every other sync type, including OutlookCalendar, uses this folder
                            // flow. A leftover site is closed first so that setupSite opens a
                            // fresh one.
                            if (site != null)
                            {
                                site.Close();
                                site = null;
                            }
                            frmMain.updateProgressBar(-2, -2);
                            Logging.EntryAndStatus("Processing file ...");

                            string[] filenames;
                            try
                            {
                                // Only the top level is listed, and the * pattern includes marker
                                // files such as COMPLETE, which are then uploaded and moved to
                                // backup with the rest.
                                filenames = Directory.GetFiles(Settings.ImportFolder, "*", SearchOption.TopDirectoryOnly);
                            }
                            catch (DirectoryNotFoundException e)
                            {
                                Logging.Entry(e.ToString());
                                Logging.EntryAndStatus("Unable to access Import directory.  Please to to Settings and make sure the Import folder is correct, and make sure the folder exists.");
                                // The return still runs the finally block below, so the lock is
                                // released. It also skips the download, the PDF export and the log
                                // copy for this pass.
                                return;
                            }

                            if (filenames.Length > 0)
                            {
                                // For OutlookCalendar, an import needs a COMPLETE file in the
                                // import folder. The other folder types upload whenever any file
                                // is present.
                                if (Settings.SyncTypeID == (int)SyncType.OutlookCalendar && !File.Exists(Path.Combine(Settings.ImportFolder, "COMPLETE")))
                                {
                                    Logging.EntryAndStatus("COMPLETE flag doesn't exist.  Cannot import now.");
                                }
                                else
                                {
                                    uploadFiles(filenames);
                                }
                            }
                            else
                            {
                                Logging.EntryAndStatus("No files to upload.");
                            }

                            // The export is held back only when EXPORT exists in the export folder
                            // without COMPLETE. Without an EXPORT file, downloadFiles runs as
                            // usual.
                            if (Settings.SyncTypeID == (int)SyncType.OutlookCalendar && File.Exists(Path.Combine(Settings.ExportFolder, "EXPORT")) && !File.Exists(Path.Combine(Settings.ExportFolder, "COMPLETE")))
                            {
                                Logging.EntryAndStatus("COMPLETE flag doesn't exist.  Cannot export now.");
                            }
                            else
                            {
                                downloadFiles();
                            }
                            frmMain.updateProgressBar(-1, -1);
                        }
                    }

                    // Independent of SyncTypeID, so PDFs are fetched even when no sync type is
                    // set.
                    if (Settings.AutomaticFusionPdfExport)
                    {
                        downloadPdfFiles();
                    }

                    // Update log
                    if (site != null && site.IsValid)
                    {
                        // Pages through GetLogEntries until the site reports no more. Before each
                        // request, lastHandled moves to the newest EntryTime seen. For example,
                        // with a start time of 10:00:00 and a page with entries at 10:00:05 and
                        // 10:00:09 and more set, the next request asks from 10:00:09.
                        bool more = true;
                        while (more)
                        {
                            // Round off the time so the website can parse it
                            lastHandled = new DateTime(lastHandled.Year, lastHandled.Month, lastHandled.Day, lastHandled.Hour, lastHandled.Minute, lastHandled.Second, lastHandled.Millisecond,
                                                System.Globalization.CultureInfo.CurrentCulture.Calendar, DateTimeKind.Utc);
                            WebSite.WebSiteInternalLogs logs = site.GetLogEntries(lastHandled);
                            foreach (var logEntry in logs.data)
                            {
                                if (logEntry.EntryTime > lastHandled)
                                {
                                    lastHandled = logEntry.EntryTime;
                                }
                                Logging.CopyEntry(logEntry.EntryTime, logEntry.Message);
                            }
                            more = logs.more;
                        }
                    }
                    // The site is closed at the end of each pass that reaches this point, so every
                    // pass opens its own session.
                    if (site != null)
                    {
                        site.Close();
                        site = null;
                    }
                }
                catch (Exception e)
                {
                    // The full exception goes to the log, while the status line shows only a short
                    // notice.
                    Logging.Entry(e.ToString());
                    Logging.EntryAndStatus("An error has occurred.  Check Log file!");
                }
                finally
                {
                    // Released before the progress-bar call, and on every path out of the try,
                    // including the early return.
                    Monitor.Exit(Service.LockObj);                    
                    frmMain.updateProgressBar(-1, -1);
                }
            }
        }

        /// <summary>
        /// setupSite leaves site null when it fails, and then nothing is downloaded. TryEnter on
        /// the site object is a second guard, so this step is skipped when another thread holds the
        /// site.
        /// </summary>
        private static void downloadPdfFiles()
        {
            setupSite();
            if (site != null && Monitor.TryEnter(site))
            {
                try
                {
                    foreach (var filename in site.DownloadPdfFiles(Settings.PdfFolder))
                    {
                        Logging.Entry(string.Format("Downloaded {0}", filename));
                    }
                    // Set only after the whole enumeration finishes. An exception partway through
                    // leaves LastSync unchanged.
                    Settings.LastSync = DateTime.Now;
                }
                catch (DirectoryNotFoundException e)
                {
                    Logging.Entry(e.ToString());
                    Logging.EntryAndStatus("Unable to access Pdf directory.");
                }
                catch (WebSite.WebSiteException e)
                {
                    Logging.Entry(e.ToString());
                }
                finally
                {
                    Monitor.Exit(site);
                }
            }
        }

        /// <summary>
        /// Runs the QuickBooks exchange. The site hands over gzip-compressed qbXML requests one at
        /// a time; each is run through rp.ProcessRequest, and the gzip-compressed reply is handed
        /// back with the next request call. Every exception ends up in the outer catch, which
        /// records it in SyncStatus, so none of them reaches run.
        /// </summary>
        private static void runQB()
        {
            try
            {
                int progress = 0;
                // Passes 0 of 6 and leaves progress at 1. The call before connecting passes 1, and
                // each request file passes the next number.
                frmMain.updateProgressBar(progress++, maxProgress);
                try
                {
                    // Invoke runs StartSync on the UI thread. Control.Invoke throws
                    // InvalidOperationException when the window has no handle, and that is ignored
                    // so the sync still runs.
                    Program.frmMain.Invoke(new frmMain.StartSyncDelegate(Program.frmMain.StartSync));
                }
                catch (InvalidOperationException)
                {
                }

                // Backup QB XML
                bool debug = ("DEBUG".Equals(Environment.GetEnvironmentVariable("SELDATIA"), StringComparison.InvariantCultureIgnoreCase));
                // Debug output is on only when the SELDATIA environment variable equals DEBUG,
                // ignoring case.
                string debugFolder = null;
                if (debug)
                {
                    debugFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        @"DorleVia\Fusion\Debug");
                    if (!Directory.Exists(debugFolder))
                    {
                        Directory.CreateDirectory(debugFolder);
                    }
                    // Rotates the debug files. The 025 set is deleted, then 024 becomes 025, down
                    // to 001 becoming 002, which leaves the 001 names free for this run.
                    foreach (var f in Directory.GetFiles(debugFolder, NumBackups.ToString("D3") + ".*"))
                    {
                        File.Delete(f);
                    }
                    for (int i = NumBackups - 1; i > 0; i--)
                    {
                        foreach (var f in Directory.GetFiles(debugFolder, i.ToString("D3") + ".*"))
                        {
                            // Keeps the inner extension: 001.3_rq.xml gives 001.3_rq, whose
                            // extension .3_rq is joined with .xml to make 002.3_rq.xml.
                            string newName = Path.Combine(debugFolder, (i + 1).ToString("D3") + Path.GetExtension(Path.GetFileNameWithoutExtension(f)) + Path.GetExtension(f));
                            if (File.Exists(newName))
                            {
                                File.Delete(newName);
                            }
                            File.Move(f, newName);
                        }
                    }
                }

                // The site field is assigned here so that Stop can abort it mid-sync. It is set
                // back to null after the using block ends, and in the catch below when it fails.
                using (site = new WebSite(Settings.AccessCode))
                {
                    // Called right after construction, and before UserMessage is read.
                    site.BeginUploadAsync();
                    try
                    {
                        if (!String.IsNullOrEmpty(site.UserMessage))
                        {
                            Logging.EntryAndStatus(site.UserMessage);
                        }

                        frmMain.updateProgressBar(progress++, maxProgress);
                        connectToQuickBooks();
                        try
                        {
                            string requestXML = null;
                            byte[] response = null;

                            // response is null on the first call. Each later call to
                            // IsNewFileToProcess gets the previous compressed reply and fills ms
                            // with the next compressed request; the loop ends when it returns
                            // false.
                            var ms = new MemoryStream();
                            try
                            {
                                while (site.IsNewFileToProcess(response, ms))
                                {
                                    frmMain.updateProgressBar(progress++, maxProgress);
                                    // ms has just been written, so it is rewound before it is
                                    // decompressed.
                                    ms.Position = 0;
                                    // Disposing a GZipStream that does not leave its stream open
                                    // also disposes ms. That is why a new MemoryStream is made for
                                    // the next pass of the loop.
                                    using (var gzs = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
                                    {
                                        using (var sr = new StreamReader(gzs))
                                        {
                                            requestXML = sr.ReadToEnd();
                                            if (debug)
                                            {
                                                // progress has already been raised at this point, so
                                                // the first request is written as 001.3_rq.xml (0 at
                                                // start, 1 before connecting, 2 passed here and then
                                                // 3). The matching reply is 001.3_rs.xml.
                                                File.WriteAllText(Path.Combine(debugFolder, "001." + progress.ToString() + "_rq.xml"), requestXML);
                                            }
                                            string responseXML = rp.ProcessRequest(ticket, requestXML);
                                            if (debug)
                                            {
                                                File.WriteAllText(Path.Combine(debugFolder, "001." + progress.ToString() + "_rs.xml"), responseXML);
                                            }
                                            using (var responseMs = new MemoryStream())
                                            {
                                                // The writer and the gzip stream are disposed before
                                                // ToArray, so the gzip trailer is flushed into
                                                // responseMs. MemoryStream.ToArray still works after
                                                // the stream is closed.
                                                using (var gzs2 = new System.IO.Compression.GZipStream(responseMs, System.IO.Compression.CompressionMode.Compress))
                                                {
                                                    using (var sw = new StreamWriter(gzs2))
                                                    {
                                                        sw.Write(responseXML);
                                                    }
                                                }
                                                response = responseMs.ToArray();
                                            }
                                        }
                                    }
                                    ms.Close();
                                    ms = new MemoryStream();
                                }
                            }
                            finally
                            {
                                ms.Close();
                            }
                        }
                        finally
                        {
                            // In a finally block, so the QuickBooks session and connection are
                            // released even when a request fails.
                            disconnectFromQuickBooks();
                        }
                        // Reached only when every request has been processed and the site reports
                        // nothing more.
                        Settings.LastSync = System.DateTime.Now;
                        Settings.SyncStatus = "Success";
                        frmMain.updateProgressBar(-1, -1);
                    }
                    catch (Exception e)
                    {
                        // Reports the failure to the site. If the report itself fails, that error
                        // is dropped so the original exception is the one rethrown.
                        try
                        {
                            site.ErrorOccured(e.Message, e.ToString(), WebSite.Severity.Error);
                        }
                        catch (Exception) { } // have to swallow if serious error occurs.  It gets logged.
                        throw;
                    }
                }
                // The using block has already disposed the site, so only the field is cleared.
                site = null;
                if (Settings.NotifyOnSync && Program.frmMain != null)
                {
                    try
                    {
                        Program.frmMain.Invoke(new frmMain.SystrayPopupDelegate(Program.frmMain.SystrayPopup), 500, "Sync is complete!", ToolTipIcon.Info);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are recorded as SyncStatus together with the time in LastSync, and are
                // not rethrown. That is why run's own catch never sees a QuickBooks error.
                site = null;
                Logging.Entry(e.ToString());
                Settings.LastSync = System.DateTime.Now;
                Settings.SyncStatus = e.Message;
                try
                {
                    frmMain.updateProgressBar(-1, -1);
                    if (Settings.NotifyOnError)
                    {
                        // Shown only when NotifyOnError is set. If the window has no handle, the
                        // InvalidOperationException from Invoke is ignored.
                        Program.frmMain.Invoke(new frmMain.SystrayPopupDelegate(Program.frmMain.SystrayPopup), 500, e.Message, ToolTipIcon.Error);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// The number of rotated copies kept, named 001 through 025. On the next rotation the 025
        /// copy is deleted.
        /// </summary>
        public const int NumBackups = 25;

        /// <summary>
        /// Creates the site only when none exists, so the folder flow reuses one session for both
        /// upload and download. A WebSiteException is swallowed. If the constructor succeeded and
        /// BeginUploadAsync threw, site stays set; if the constructor threw, site stays null.
        /// </summary>
        private static void setupSite()
        {
            try
            {
                if (site == null)
                {
                    site = new WebSite(Settings.AccessCode);
                    site.BeginUploadAsync();
                    if (!String.IsNullOrEmpty(site.UserMessage))
                    {
                        Logging.EntryAndStatus(site.UserMessage);
                    }
                }
            }
            catch (WebSite.WebSiteException)
            {
            }
        }

        /// <summary>
        /// Uploads the files one at a time and moves each one to ImportBakFolder right after it is
        /// sent, so the next pass does not send it again. A WebSiteException stops the remaining
        /// files and is only logged, while files already sent stay in backup.
        /// </summary>
        private static void uploadFiles(string[] filenames)
        {
            setupSite();
            if (site != null && Monitor.TryEnter(site))
            {
                try
                {
                    if (site == null)
                    {
                        site = new WebSite(Settings.AccessCode);
                        site.BeginUploadAsync();
                        if (!String.IsNullOrEmpty(site.UserMessage))
                        {
                            Logging.EntryAndStatus(site.UserMessage);
                        }
                    }
                    var sb = new System.Text.StringBuilder();
                    foreach (var filename in filenames)
                    {
                        Logging.EntryAndStatus(string.Format("Uploading {0} ...", Path.GetFileName(filename)));
                        site.UploadFiles(new string[] { filename });
                        BackupOneFile(filename, Settings.ImportBakFolder);
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(Path.GetFileName(filename));
                    }
                    // Lists the file names separated by commas, for example "Successfully uploaded
                    // a.csv, b.csv".
                    Logging.EntryAndStatus("Successfully uploaded " + sb.ToString());
                    Settings.LastSync = System.DateTime.Now;
                }
                catch (WebSite.WebSiteException e)
                {
                    Logging.Entry(e.ToString());
                }
                finally
                {
                    Monitor.Exit(site);
                }
            }
        }

        /// <summary>
        /// Downloads into ExportFolder while the COMPLETE flag is absent. If the flag was there
        /// beforehand, it is deleted first and recreated only after a successful download. If the
        /// download fails, or the folder is missing, the flag stays deleted.
        /// </summary>
        private static void downloadFiles()
        {
            setupSite();
            if (site != null && Monitor.TryEnter(site))
            {
                try
                {
                    var completeFlag = Path.Combine(Settings.ExportFolder, "COMPLETE");
                    bool recreateFile = false;
                    if (File.Exists(completeFlag))
                    {
                        recreateFile = true;
                        File.Delete(completeFlag);
                        // Checks again because the delete may not have taken effect. If the flag
                        // is still present, nothing is downloaded on this pass.
                        if (File.Exists(completeFlag))
                        {
                            Logging.Entry("Unable to delete complete flag, skipping export.");
                            return;
                        }
                    }

                    try
                    {
                        foreach (var filename in site.DownloadFiles(Settings.ExportFolder))
                        {
                            Logging.Entry(string.Format("Downloaded {0}", filename));
                        }
                    }
                    catch (DirectoryNotFoundException e)
                    {
                        Logging.Entry(e.ToString());
                        Logging.EntryAndStatus("Unable to access Export directory.  Please to to Settings and make sure the Export folder is correct, and make sure the folder exists.");
                        return;
                    }
                    Settings.LastSync = DateTime.Now;
                    Logging.EntryAndStatus(Settings.LastSync + "  Export successful.");

                    // The flag is recreated empty, and only if nothing else has written it during
                    // the download.
                    if (recreateFile && !File.Exists(completeFlag))
                    {
                        File.WriteAllText(completeFlag, "");
                    }
                }
                catch (WebSite.WebSiteException e)
                {
                    Logging.Entry(e.ToString());
                }
                finally
                {
                    Monitor.Exit(site);
                }
            }
        }

        /// <summary>
        /// Moves every file in mainFolder into backupFolder one at a time. Each file goes through
        /// the full rotation and the 10-second limit of BackupOneFile.
        /// </summary>
        public static void BackupAllFiles(string mainFolder, string backupFolder)
        {
            foreach (var filename in Directory.GetFiles(mainFolder))
            {
                BackupOneFile(filename, backupFolder);
            }
        }

        /// <summary>
        /// Runs the backup on a separate thread and waits at most 10,000 ms. If it has not finished
        /// by then, the thread is aborted, and the file may be left in place or only partly
        /// rotated.
        /// </summary>
        public static void BackupOneFile(string filename, string folder)
        {
            Thread newThread = new Thread(delegate ()
            {
                backupOneFileAsync(filename, folder);
            });
            newThread.Start();
            if (!newThread.Join(10000)) // max 10 sec wait
            {
                newThread.Abort();
            }
        }

        /// <summary>
        /// Rotates every name.NNN.ext file in the folder, whatever its base name, then moves the
        /// new file in as 001. For example, orders.003.csv becomes orders.004.csv, and its second
        /// GetFileNameWithoutExtension yields orders. Each backup therefore shifts the copies of
        /// all files, so 25 backups of any files push the oldest out.
        /// </summary>
        private static void backupOneFileAsync(string filename, string folder)
        {
            Logging.Entry("Starting backup: " + filename);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Clears the 025 slot first so that the 024 files can move into it.
            foreach (var f in Directory.GetFiles(folder, "*." + NumBackups.ToString("D3") + ".*"))
            {
                File.Delete(f);
            }
            for (int i = NumBackups - 1; i > 0; i--)
            {
                foreach (var f in Directory.GetFiles(folder, "*." + i.ToString("D3") + ".*"))
                {
                    string newName = Path.Combine(folder, Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(f)) + "." + (i + 1).ToString("D3") + Path.GetExtension(f));
                    try
                    {
                        if (File.Exists(newName))
                        {
                            File.Delete(newName);
                        }
                        File.Move(f, newName);
                    }
                    catch (IOException e)
                    {
                        Logging.Entry(e.ToString());
                    }
                }
            }

            backupOneFileOnly(filename, folder);
        }

        /// <summary>
        /// Moves, rather than copies, the file into the folder as its name plus .001 plus its
        /// extension. A file with no extension gets .DAT, so orders becomes orders.001.DAT. On an
        /// IOException the error is logged and the file stays where it was.
        /// </summary>
        private static void backupOneFileOnly(string filename, string folder)
        {
            string extension = Path.GetExtension(filename);
            if (String.IsNullOrEmpty(extension))
            {
                extension = ".DAT";
            }

            string backupFilename = Path.Combine(folder, Path.GetFileNameWithoutExtension(filename) + "." + 1.ToString("D3") + extension);
            try
            {
                if (File.Exists(backupFilename))
                {
                    File.Delete(backupFilename); // Remove original in case it wasn't 1
                }
                File.Move(filename, backupFilename);
            }
            catch (IOException e)
            {
                Logging.Entry(e.ToString());
            }
        }
    }
}
