/*
 * Synchronizes a VFP business database with a web site in both directions, with all file work
 * going through fixed folders from Settings. The constructor points the current directory at the
 * BC folder, creates the shared site and initializes the VFP component. DownloadFiles takes
 * transaction files from the site, groups them by transaction id, saves each group through VFP and
 * uploads an XML result plus a CSV of the saved records. UploadFiles reads the site's upload
 * request into the list fields and exports tables, queries and mem files to CSV files in the
 * import folder. It uses the SQLite BCRECS table so that changed-only exports carry just the rows
 * whose hash moved after the last sync, then uploads the batch and rotates backups.
 */
namespace SeldaTia
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;

    using Community.CsharpSqlite.SQLiteClient;

    using fusionvfpdll;

    using Microsoft.VisualBasic.FileIO;

    /// <summary>
    /// Dispose must run when a sync ends, since it is the only place the VFP component is told to
    /// close its open files.
    /// </summary>
    public class BusinessCentral : IDisposable
    {
        /// <summary>
        /// Static, so each new instance replaces the site used by every instance; DownloadFiles and
        /// UploadFiles always talk to the most recently constructed one.
        /// </summary>
        private static WebSite site = null;

        /// <summary>
        /// VFP calls report problems through GetLastError instead of exceptions, so nearly every
        /// call below is followed by reading and logging that text.
        /// </summary>
        private FusionVFPClass vfp;

        /// <summary>
        /// Tables whose full contents are exported; filled from "T" lines of the upload request.
        /// </summary>
        private List<string> uploadAllTables = new List<string>();

        /// <summary>
        /// Tables exported with changed rows only; filled from "C" lines.
        /// </summary>
        private List<string> uploadChangedTables = new List<string>();

        /// <summary>
        /// Entries from "Q" lines, each of the form name, tab, VFP query.
        /// </summary>
        private List<string> uploadAllQueries = new List<string>();

        /// <summary>
        /// Entries from "q" lines, same name-tab-query form, exported with changed rows only.
        /// </summary>
        private List<string> uploadChangedQueries = new List<string>();

        /// <summary>
        /// Mem file names from "M" lines, each exported as a .TXT file.
        /// </summary>
        private List<string> uploadMemFiles = new List<string>();

        /// <summary>
        /// Lower bound for changed-row exports; left at MinValue when no "D" line arrives, so every
        /// tracked record counts as changed.
        /// </summary>
        private DateTime lastSyncDateTime = DateTime.MinValue;

        /// <summary>
        /// Timestamp written to BCRECS.LastModified for new or changed rows; if no "N" line arrives
        /// it keeps the local time taken when the object was built.
        /// </summary>
        private DateTime serverNow = DateTime.Now;

        /// <summary>
        /// True when the SELDATIA environment variable equals DEBUG in any letter case; turns on
        /// extra logging and keeps temporary CSV files.
        /// </summary>
        private static bool debug = "DEBUG".Equals(Environment.GetEnvironmentVariable("SELDATIA"), StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Sum of the record counts of all requested tables, used as the denominator of the
        /// progress bar.
        /// </summary>
        private int totalRecCount;

        /// <summary>
        /// One SHA1 instance reused to hash every exported CSV line.
        /// </summary>
        private System.Security.Cryptography.SHA1Managed sha1 = new System.Security.Cryptography.SHA1Managed();

        /// <summary>
        /// The current directory must be set first because later code uses relative names: the .DBF
        /// existence checks, the temporary transaction files handed to VFP and the mem file temp
        /// file.
        /// </summary>
        public BusinessCentral()
        {
            // It's too dangerous to assume the dll path will always be the current folder
            // So, we change the current folder to the dll folder.
            Environment.CurrentDirectory = Settings.BCFolder;

            site = new WebSite(Settings.AccessCode);

            site.BeginUploadAsync();

            // Shows the bar at 0 of 10 while VFP starts up.
            frmMain.updateProgressBar(0, 10);

            this.vfp = new FusionVFPClass();
            this.vfp.InitSetup();

            // BusinessCentral shouldn't be stuck worrying about presentation other than to update the progress bar.
            string error = (string)this.vfp.GetLastError();
            // The exception carries no message; the VFP error text is only written to the log.
            if (!string.IsNullOrEmpty(error))
            {
                Logging.Entry(error);
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Whole download pass: set up VFP, fetch files, save each transaction, upload the results,
        /// then back up both folders.
        /// </summary>
        public void DownloadFiles()
        {
            frmMain.updateProgressBar(2, 3);

            // Setup is repeated and checked the same way as in the constructor, so a failure here
            // stops the download before any file is touched.
            this.vfp.InitSetup();
            string error = (string)this.vfp.GetLastError();
            if (!string.IsNullOrEmpty(error))
            {
                Logging.Entry(error);
                throw new InvalidOperationException();
            }

            string exportFolder = Settings.ExportFolder;

            // Start with clean folder
            string[] filepath = Directory.GetFiles(exportFolder);
            // The export folder is emptied first so files from an earlier run are not saved again
            // with this batch.
            foreach (string file in filepath)
            {
                File.Delete(file);
            }

            IEnumerable<string> files = site.DownloadFiles(exportFolder);
            List<string> business_sales = new List<string>();
            List<string> record_filenames = new List<string>();
            // Null tells uploadAllQuery not to count records or move the progress bar for these
            // per-transaction exports.
            int? curRecCount = null;
            List<string> files_in_current_trans = new List<string>();
            string oldtrans = null;
            // The transaction id is the second underscore-separated part of the name, e.g.
            // BIL_11111.XML gives 11111; a name with no underscore throws
            // IndexOutOfRangeException. Files are grouped by comparing each id with the previous
            // one, so all files of one transaction must arrive next to each other, and a group is
            // processed only when the id changes.
            foreach (string filename in files)
            {
                // Process BIL & QCT file pairs, such as:  QCT_11111.XML,QCT_Details_11111.XML
                string trans = Path.GetFileNameWithoutExtension(filename).Split('_')[1];
                if (trans != oldtrans)
                {
                    business_sales.Add(trans);
                    if (oldtrans != null)
                    {
                        this.processTransaction(oldtrans, files_in_current_trans, ref curRecCount, record_filenames);
                    }

                    oldtrans = trans;
                    files_in_current_trans.Clear();
                }

                files_in_current_trans.Add(filename);
            }

            // The final group has no following id to trigger it, so it is processed here.
            if (oldtrans != null)
            {
                this.processTransaction(oldtrans, files_in_current_trans, ref curRecCount, record_filenames);
            }

            // Export files are backed up first, then the results written to the import folder are
            // uploaded, and only then are the import files moved into their backup group.
            backupFiles(exportFolder, Settings.ExportBakFolder);

            site.UploadFiles(record_filenames.ToArray());

            backupFiles(Settings.ImportFolder, Settings.ImportBakFolder);

            Logging.Entry((string)this.vfp.GetMessages());
        }

        /// <summary>
        /// Copies one transaction's header and item files to two fixed temporary names in the BC
        /// folder and saves them through VFP. It writes a GMBIL_&lt;trans&gt;.XML result and, when
        /// VFP reports no error, a CSV of the saved GMBIL records. Both files are appended to
        /// uploadFilenames for the caller to upload.
        /// </summary>
        private void processTransaction(string trans, List<string> files, ref int? curRecCount, List<string> uploadFilenames)
        {
            Logging.Entry("Exporting:" + trans);

            // VFP is given only the bare file names, which resolve against the current directory
            // that the constructor set to this same folder.
            string emFirstFile = Path.Combine(Settings.BCFolder, "E0309B7B.TMP");
            string emSecondFile = Path.Combine(Settings.BCFolder, "E0309B7I.TMP");
            // File.Copy below does not overwrite, so any leftover temporary file must be removed
            // before copying.
            if (File.Exists(emFirstFile))
            {
                File.Delete(emFirstFile);
            }

            if (File.Exists(emSecondFile))
            {
                File.Delete(emSecondFile);
            }

            // Defaults to BIL; one QCT file in the group switches the save to SaveCount.
            string firstFnPrefix = "BIL";
            foreach (string filename in files)
            {
                // The first three characters of the name pick the role; a name shorter than three
                // characters throws ArgumentOutOfRangeException.
                string shortFn = Path.GetFileNameWithoutExtension(filename).Substring(0,3);
                if (shortFn == "QCT")
                {
                    firstFnPrefix = shortFn;
                }

                // Header files (BIL, QCT) go to the first temporary file and item files (ITM, QCI)
                // to the second. Any other prefix throws and aborts the whole download. A second
                // file of the same role in one group also throws, because its destination already
                // exists.
                if (shortFn == "BIL" || shortFn == "QCT")
                {
                    File.Copy(Path.Combine(Settings.ExportFolder, filename), emFirstFile);
                }
                else if (shortFn == "ITM" || shortFn == "QCI")
                {
                    File.Copy(Path.Combine(Settings.ExportFolder, filename), emSecondFile);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }

            if (firstFnPrefix == "BIL")
            {
                this.vfp.SaveTrans("E0309B7B.TMP", "E0309B7I.TMP");
            }
            else
            {
                this.vfp.SaveCount("E0309B7B.TMP", "E0309B7I.TMP");
            }

            // VFP errors do not stop processing; they are logged and then reported as Fail in the
            // result XML.
            string errors = (string)this.vfp.GetLastError();
            if (!string.IsNullOrEmpty(errors))
            {
                Logging.Entry(errors);
            }

            string messages = (string)this.vfp.GetMessages();
            Logging.Entry(messages);
            // Removing the temporary files here lets the next transaction's File.Copy succeed.
            if (File.Exists(emFirstFile))
            {
                File.Delete(emFirstFile);
            }

            if (File.Exists(emSecondFile))
            {
                File.Delete(emSecondFile);
            }

            // Define the result message for saving business sale transaction
            string newFileName = Path.Combine(Settings.ImportFolder, "GMBIL_" + trans + ".XML");
            // For transaction 11111 with no error this writes GMBIL_11111.XML containing result
            // with SaleID 11111, Status Success, an empty Error and the VFP messages.
            using (XmlWriter writer = XmlWriter.Create(newFileName))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("result");

                // Processed transaction ID
                writer.WriteStartElement("SaleID");
                writer.WriteString(trans);
                writer.WriteEndElement();

                // BusinessCentral transaction status
                writer.WriteStartElement("Status");
                writer.WriteString(string.IsNullOrEmpty(errors) ? "Success" : "Fail");
                writer.WriteEndElement();

                // Error message
                writer.WriteStartElement("Error");
                writer.WriteString(errors);
                writer.WriteEndElement();

                writer.WriteStartElement("Message");
                writer.WriteString(messages);
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
            }

            // Append the business sale details if the BC process is successful
            if (string.IsNullOrEmpty(errors))
            {
                // Exports the GMBIL rows whose combined MB, BIL_ORD and BILLNO fields equal the
                // transaction id. Single quotes are stripped because the id sits inside a quoted
                // VFP string literal.
                this.uploadAllQuery("GMBIL_" + trans, "select recno() as recno, deleted() as deleted, * from GMBIL where MB+BIL_ORD+BILLNO = '" + trans.Replace("'", string.Empty) + "' into cursor vfptmp", ref curRecCount, uploadFilenames);
            }

            // The result XML is listed after the CSV, and it is listed even when the save failed.
            uploadFilenames.Add(newFileName);
        }

        /// <summary>
        /// Reads the site's upload request one line at a time; the first character selects the
        /// meaning and the rest of the line is the value. Since the prefixes are distinct
        /// characters, each line matches at most one branch.
        /// </summary>
        private void processUploadRequest()
        {
            this.uploadAllTables.Clear();
            this.uploadMemFiles.Clear();

            StringReader sr = new StringReader(site.GetUploadRequest());
            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                {
                    break;
                }

                // D is the date used to select all records with recent changes
                if (line.StartsWith("D"))
                {
                    // With AssumeUniversal, text that names no time zone is read as UTC; a failed
                    // parse sets the field to DateTime.MinValue, so every stored record then looks
                    // recent.
                    DateTime.TryParse(line.Substring(1), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out this.lastSyncDateTime);

                    // DateTime values get encoded to and from UTC on their trip to the Cloud
                    // We save our DateTime in SQLite using .Kind = Local, so we convert to local time
                    // and increment by 1 second. That avoids downloading records we just uploaded.
                    this.lastSyncDateTime = this.lastSyncDateTime.ToLocalTime().AddSeconds(1);
                    if (debug)
                    {
                        Logging.Entry(string.Format("All records since {0}", this.lastSyncDateTime));
                    }
                }

                // N is the server time in UTC when this session began; records changed during
                // this session are marked with this value.
                if (line.StartsWith("N"))
                {
                    // A failed parse sets serverNow to DateTime.MinValue, which would then be
                    // written as the stamp for changed records.
                    DateTime.TryParse(line.Substring(1), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out this.serverNow);

                    // DateTime values get encoded to and from UTC on their trip to the Cloud
                    // We save our DateTime in SQLite using .Kind = Local, so we convert to local time
                    // and increment by 2 seconds.
                    this.serverNow = this.serverNow.ToLocalTime().AddSeconds(2);
                    if (debug)
                    {
                        Logging.Entry(string.Format("Current server time is {0}", this.serverNow));
                    }
                }

                // T is the list of tables to return all records for this sync
                if (line.StartsWith("T"))
                {
                    // Substring(1) drops the prefix letter; the same holds for the branches below.
                    this.uploadAllTables.Add(line.Substring(1));
                }

                // C is the list of tables to return changed records for
                if (line.StartsWith("C"))
                {
                    this.uploadChangedTables.Add(line.Substring(1));
                }

                // M is the list of MemFiles to send back.
                if (line.StartsWith("M"))
                {
                    this.uploadMemFiles.Add(line.Substring(1));
                }

                // Q is the list of queries to send back with all their records.
                if (line.StartsWith("Q"))
                {
                    this.uploadAllQueries.Add(line.Substring(1));
                }

                // q is the list of queries to send back with changed records only.
                if (line.StartsWith("q"))
                {
                    this.uploadChangedQueries.Add(line.Substring(1));
                }
            }
        }

        /// <summary>
        /// Upload all tables.
        /// </summary>
        public void UploadFiles()
        {
            // Fills the list fields and sync times, so it must run before anything below reads
            // them.
            this.processUploadRequest();

            // We send files in one batch, at the end, so the server gets a complete picture of the desktop's inventory
            List<string> filenames = new List<string>();

            // Tables get a running count so they drive the progress bar, while queries get null
            // and leave it alone.
            int? curRecCount = 0;
            int? queryRecCount = null;
            this.totalRecCount = 0;
            // The first two loops only total record counts for progress. A table is counted only
            // if its .DBF exists in the current directory, but it is still exported later either
            // way.
            foreach (string table in this.uploadAllTables)
            {
                if (File.Exists(Path.ChangeExtension(table, ".DBF")))
                {
                    object reccount = this.vfp.GetReccount(table);
                    string result = (string)this.vfp.GetLastError();
                    if (!string.IsNullOrEmpty(result))
                    {
                        Logging.Entry(result);
                    }

                    this.totalRecCount += (int)reccount;
                }
            }

            foreach (string table in this.uploadChangedTables)
            {
                if (File.Exists(Path.ChangeExtension(table, ".DBF")))
                {
                    object reccount = this.vfp.GetReccount(table);
                    string result = (string)this.vfp.GetLastError();
                    if (!string.IsNullOrEmpty(result))
                    {
                        Logging.Entry(result);
                    }

                    this.totalRecCount += (int)reccount;
                }
            }

            // Resets the bar to 0 of the new total before any export starts.
            frmMain.updateProgressBar(curRecCount.Value, this.totalRecCount);

            // Mem files are exported first, then full tables, then changed tables, then queries,
            // and finally LastBillno, which reads the GMMOB CSV exported earlier in this same
            // pass.
            foreach (string memFile in this.uploadMemFiles)
            {
                this.uploadMemFile(memFile, filenames);
            }

            foreach (string table in this.uploadAllTables)
            {
                this.uploadAllTable(table, ref curRecCount, filenames);
            }

            foreach (string table in this.uploadChangedTables)
            {
                this.uploadChangedTable(table, ref curRecCount, filenames);
            }

            // Query results should be uploaded last in case they depend upon the desktop having
            // uploaded all the desktop's data first.
            foreach (string query in this.uploadAllQueries)
            {
                this.uploadAllQuery(query, ref queryRecCount, filenames);
            }

            foreach (string query in this.uploadChangedQueries)
            {
                this.uploadChangedQuery(query, ref queryRecCount, filenames);
            }

            // Runs only after every export, because it looks for GMMOB among the files already
            // collected.
            this.uploadAllLastBillno(ref queryRecCount, filenames);

            // All files go up in one call; the backup that follows moves these uploaded files out
            // of the import folder.
            site.UploadFiles(filenames.ToArray());

            // Create backup copy of existing files, move existing files to backup
            backupFiles(Settings.ImportFolder, Settings.ImportBakFolder);

            Logging.Entry((string)this.vfp.GetMessages());
            // Leaves the bar at half after the upload.
            frmMain.updateProgressBar(1, 2);
        }

        /// <summary>
        /// Builds LastBillno.CSV from the GMMOB export: for each subno in it, plus the fixed subno
        /// 999, it asks VFP for the last bill number of kinds B and O. If no GMMOB file was
        /// exported in this pass, nothing is written. The last GMMOB entry in the list wins.
        /// </summary>
        private void uploadAllLastBillno(ref int? curRecCount, List<string> filenames)
        {
            string gmmobFilename = null;
            foreach (string filename in filenames)
            {
                if (Path.GetFileNameWithoutExtension(filename) == "GMMOB")
                {
                    gmmobFilename = filename;
                }
            }

            if (gmmobFilename == null)
            {
                return;
            }

            using (FileStream stream = new FileStream(gmmobFilename, FileMode.Open))
            {
                // The GMMOB CSV must have a subno column, because each row's subno is read by name
                // below.
                DataTable gmmob = this.csvToTable(stream);

                StringBuilder sb = new StringBuilder();
                sb.Append("subno,bilord,billno\r\n");
                foreach (DataRow row in gmmob.Rows)
                {
                    string subno = ((string)row["subno"]).TrimEnd();
                    // Format arguments are swapped so subno comes first: a row with subno "01 " is
                    // trimmed to 01 and yields the line "01","B","<last bill number>" followed by
                    // the matching "O" line.
                    sb.AppendFormat("\"{1}\",\"B\",\"{0}\"\r\n", this.vfp.GetLastBillno(subno, "B"), subno);
                    sb.AppendFormat("\"{1}\",\"O\",\"{0}\"\r\n", this.vfp.GetLastBillno(subno, "O"), subno);
                }

                sb.AppendFormat("\"999\",\"B\",\"{0}\"\r\n", this.vfp.GetLastBillno("999", "B"));
                sb.AppendFormat("\"999\",\"O\",\"{0}\"\r\n", this.vfp.GetLastBillno("999", "O"));
                string csvFilename = Path.Combine(Settings.ImportFolder, "LastBillno.CSV");
                if (File.Exists(csvFilename))
                {
                    File.Delete(csvFilename);
                }

                File.WriteAllText(csvFilename, sb.ToString());
                // The file is added to the same batch, so it is uploaded together with the tables.
                filenames.Add(csvFilename);
            }
        }

        // Sends the entire content of a table
        private void uploadAllTable(string table, ref int? curRecCount, List<string> filenames)
        {
            // Selects every record, including deleted ones, with the record number and deleted
            // flag as the first two columns, into the vfptmp cursor that uploadAllQuery copies
            // from.
            this.uploadAllQuery(table, string.Format("select recno() as recno, deleted() as deleted, * from {0} into cursor vfptmp", table), ref curRecCount, filenames);
        }

        /// <summary>
        /// Splits an entry such as NAME&lt;tab&gt;select ... into cursor vfptmp into the CSV name
        /// and the query; an entry with no tab throws IndexOutOfRangeException.
        /// </summary>
        private void uploadAllQuery(string tablequery, ref int? curRecCount, List<string> filenames)
        {
            string[] values = tablequery.Split('\t');
            this.uploadAllQuery(values[0], values[1], ref curRecCount, filenames);
        }

        /// <summary>
        /// Runs the query into the vfptmp cursor and copies that cursor to &lt;table&gt;.CSV in the
        /// import folder, with backslashes replaced by underscores, e.g. DATA\GMMOB becomes
        /// DATA_GMMOB.CSV. Any VFP error is logged and the method returns without listing the file,
        /// so that table or query is left out of the upload.
        /// </summary>
        private void uploadAllQuery(string table, string query, ref int? curRecCount, List<string> filenames)
        {
            if (debug)
            {
                Logging.Entry(string.Format("uploadAllQuery  {0}  {1}  {2}", table, query, this.lastSyncDateTime));
            }

            // This check only logs; the query still runs, and the copy below reads whatever the
            // vfptmp cursor holds.
            if (!query.ToUpperInvariant().Contains("VFPTMP"))
            {
                Logging.Entry(string.Format("uploadAllQuery Query is wrong!  {0}  {1}", table, query));
            }

            this.vfp.RunCommand(query);

            string error = (string)this.vfp.GetLastError();
            if (!string.IsNullOrEmpty(error))
            {
                Logging.Entry("Error occured during uploadAllQuery: " + query);
                Logging.Entry(error);
                return;
            }

            // The CSV file must not be a temporary name because it is uploaded to the cloud server later.
            string csvFilename = Path.Combine(Settings.ImportFolder, table.Replace("\\", "_") + ".CSV");
            this.vfp.CopyAliasToCsv("vfptmp", csvFilename);

            error = (string)this.vfp.GetLastError();
            if (!string.IsNullOrEmpty(error))
            {
                Logging.Entry("Error occured during uploadAllQuery: " + query);
                Logging.Entry(error);
                return;
            }

            // Progress adds the table's full record count, not the exported row count, so it
            // matches how totalRecCount was summed.
            if (curRecCount != null)
            {
                int tableRecCount = (int)this.vfp.GetReccount(table);
                error = (string)this.vfp.GetLastError();
                if (!string.IsNullOrEmpty(error))
                {
                    Logging.Entry("Error occured during uploadAllQuery: " + query);
                    Logging.Entry(error);
                    return;
                }

                curRecCount += tableRecCount;
                frmMain.updateProgressBar(curRecCount.Value, this.totalRecCount);
            }

            filenames.Add(csvFilename); // Later we will upload the files
        }

        // Saves all changed records in the table to an CSV datafile
        private void uploadChangedTable(string table, ref int? curRecCount, List<string> filenames)
        {
            // Same full select as uploadAllTable; the filtering to changed rows happens in
            // uploadChangedQuery, not in VFP.
            this.uploadChangedQuery(table, string.Format("select recno() as recno, deleted() as deleted, * from {0} into cursor vfptmp", table), ref curRecCount, filenames);
        }

        /// <summary>
        /// Same name-tab-query split as the uploadAllQuery overload.
        /// </summary>
        private void uploadChangedQuery(string tablequery, ref int? curRecCount, List<string> filenames)
        {
            string[] values = tablequery.Split('\t');
            this.uploadChangedQuery(values[0], values[1], ref curRecCount, filenames);
        }

        /// <summary>
        /// Exports the query to a temporary CSV, then rewrites it row by row. Each row is hashed
        /// and tracked in BCRECS under table plus zero-padded record number. A new or changed hash
        /// stamps the record with serverNow. Only rows whose stored stamp is later than
        /// lastSyncDateTime are written, each with that stamp added as a leading lastmodified
        /// column.
        /// </summary>
        private void uploadChangedQuery(string table, string query, ref int? curRecCount, List<string> filenames)
        {
            // One connection per call, used for every per-row lookup and update, and disposed when
            // the call ends.
            using (SqliteConnection conn = Database.GetConnection())
            {
                if (debug)
                {
                    Logging.Entry(string.Format("uploadChangedQuery  {0}  {1}  {2}", table, query, this.lastSyncDateTime));
                }

                if (!query.ToUpperInvariant().Contains("VFPTMP"))
                {
                    Logging.Entry(string.Format("uploadChangedQuery Query is wrong!  {0}  {1}", table, query));
                }

                this.vfp.RunCommand(query);

                string error = (string)this.vfp.GetLastError();
                if (!string.IsNullOrEmpty(error))
                {
                    Logging.Entry("Error occured during uploadChangedQuery: " + query);
                    Logging.Entry(error);
                    return;
                }

                // A temporary file is used because the final CSV needs an extra leading column and
                // only some of the rows.
                string tempCsvPath = Path.GetTempFileName();
                this.vfp.CopyAliasToCsv("vfptmp", tempCsvPath);

                error = (string)this.vfp.GetLastError();
                if (!string.IsNullOrEmpty(error))
                {
                    Logging.Entry("Error occured during uploadChangedQuery: " + query);
                    Logging.Entry(error);
                    // On a copy error the temporary file is removed here, since the finally block
                    // below is not reached from this return.
                    File.Delete(tempCsvPath);
                    return;
                }

                try
                {
                    string csvFilePath = Path.Combine(Settings.ImportFolder, table.Replace("\\", "_") + ".CSV");
                    // Overwrites any earlier CSV of the same name and writes it as UTF-8.
                    using (StreamWriter outfile = new StreamWriter(csvFilePath, false, Encoding.UTF8))
                    {
                        using (StreamReader instream = new StreamReader(tempCsvPath))
                        {
                            string headerline = instream.ReadLine();

                            // Prepend header with LASTMODIFIED
                            outfile.WriteLine("lastmodified," + headerline);
                            // Counts data rows from 1 so each can be checked against its VFP
                            // record number.
                            int recno = 0;
                            while (!instream.EndOfStream)
                            {
                                recno++;
                                // Counts every row read, whether or not it is written; when the
                                // counter is null, the lifted += keeps it null.
                                curRecCount += 1;
                                string line = instream.ReadLine();

                                // Calculate the SHA1 hash
                                byte[] data = Encoding.UTF8.GetBytes(line);
                                // The hash covers the whole line, including the deleted flag, so
                                // deleting or restoring a record also counts as a change.
                                string hash = Convert.ToBase64String(this.sha1.ComputeHash(data));

                                // The first column is recno() from the query, so rows must come in
                                // record order 1, 2, 3 and so on; any gap throws, which aborts the
                                // export of this table before its file is listed.
                                int fileRecno = int.Parse(line.Split(',')[0]); // 1-based because VFP recno() starts at 1
                                if (recno != fileRecno)
                                {
                                    throw new InvalidDataException();
                                }

                                // Ten-digit padding, e.g. table GMMOB and record 42 give the id
                                // GMMOB0000000042.
                                string id = table + recno.ToString("D10");

                                IDbCommand command = conn.CreateCommand();
                                command.CommandText = "select HASH from BCRECS where id = @id";
                                command.Parameters.Add(new SqliteParameter { ParameterName = "@id", Value = id });
                                string oldHash = null;
                                // Any lookup failure leaves oldHash null, so the row is handled as
                                // new.
                                try
                                {
                                    oldHash = (string)command.ExecuteScalar();
                                }
                                catch (Exception)
                                {
                                }
                                
                                // A row seen for the first time is stored with its hash and
                                // stamped with serverNow.
                                if (oldHash == null)
                                {
                                    command.Dispose();
                                    command = conn.CreateCommand();
                                    command.CommandText = "insert into BCRECS (id,BCTABLE,RECNO,HASH,LastModified) values (@id,@BCTABLE,@RECNO,@HASH,@now)";
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@id", Value = id });
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@BCTABLE", Value = table });
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@RECNO", Value = recno });
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@HASH", Value = hash });
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@now", Value = this.serverNow });
                                    command.ExecuteNonQuery();
                                }
                                else if (hash != oldHash)
                                {
                                    command.Dispose();
                                    command = conn.CreateCommand();
                                    command.CommandText = "update BCRECS set LastModified = @now, HASH = @HASH where id = @id";
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@id", Value = id });
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@HASH", Value = hash });
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@now", Value = this.serverNow });
                                    command.ExecuteNonQuery();
                                }

                                command.Dispose();
                                command = conn.CreateCommand();
                                // The stamp is read back so unchanged rows are judged by their
                                // older stored time.
                                command.CommandText = "select LastModified from BCRECS where id = @id";
                                command.Parameters.Add(new SqliteParameter { ParameterName = "@id", Value = id });
                                try
                                {
                                    DateTime? resultDate = (DateTime?)command.ExecuteScalar();
                                    // The comparison is strict, so a row stamped exactly at
                                    // lastSyncDateTime is skipped.
                                    if (resultDate != null && resultDate > this.lastSyncDateTime)
                                    {
                                        // The "s" format writes yyyy-MM-ddTHH:mm:ss in quotes
                                        // ahead of the original fields, matching the lastmodified
                                        // header.
                                        line = "\"" + resultDate.Value.ToString("s") + "\"" + "," + line;
                                        outfile.WriteLine(line);
                                    }
                                }
                                catch (FormatException ex)
                                {
                                    // A stored value that cannot be read as a date is reset to
                                    // serverNow; that row is not written in this pass.
                                    Logging.Entry(string.Format("Error \"{0}\" on record {1}, repairing.", ex.Message, id));

                                    // Something is wrong with this local database entry, reset it to the server time
                                    command.Dispose();
                                    command = conn.CreateCommand();
                                    command.CommandText = "update BCRECS set LastModified = @now where id = @id";
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@id", Value = id });
                                    command.Parameters.Add(new SqliteParameter { ParameterName = "@now", Value = this.serverNow });
                                    command.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    Logging.Entry(ex.ToString());
                                }
                                command.Dispose();

                                // Refreshes the bar every 1000 rows, e.g. at 1000 and 2000, to
                                // limit UI updates.
                                if (curRecCount != null && curRecCount % 1000 == 0)
                                {
                                    frmMain.updateProgressBar(curRecCount.Value, this.totalRecCount);
                                }
                            }

                            if (curRecCount != null)
                            {
                                frmMain.updateProgressBar(curRecCount.Value, this.totalRecCount);
                            }
                        }
                    }

                    filenames.Add(csvFilePath);
                }
                finally
                {
                    // The temporary file is removed even after an exception, except in debug mode,
                    // where it is kept for inspection and its name is logged.
                    if (debug)
                    {
                        Logging.Entry(string.Format("Temp file {0} was not deleted.", tempCsvPath));
                    }
                    else
                    {
                        File.Delete(tempCsvPath);
                    }
                }
            }
        }

        /// <summary>
        /// VFP writes the mem file's contents to a fixed temporary file in the current directory,
        /// which is then moved to &lt;memFile&gt;.TXT in the import folder. The temporary file is
        /// deleted first so stale output from an earlier run cannot be moved in its place.
        /// </summary>
        private void uploadMemFile(string memFile, List<string> filenames)
        {
            if (File.Exists("BB594D5F.TMP"))
            {
                File.Delete("BB594D5F.TMP");
            }

            this.vfp.ReadMemFileToFile(memFile);
            string error = (string)this.vfp.GetLastError();
            if (!string.IsNullOrEmpty(error))
            {
                Logging.Entry("Error occured during uploadMemFile: " + memFile);
                Logging.Entry(error);
                return;
            }

            string memFileFullPath = Path.Combine(Settings.ImportFolder, memFile + ".TXT");
            // File.Move does not overwrite, so an existing target is deleted first.
            if (File.Exists(memFileFullPath))
            {
                File.Delete(memFileFullPath);
            }

            File.Move("BB594D5F.TMP", memFileFullPath);
            filenames.Add(memFileFullPath); // Later we will upload the files
        }

        // Backup all files at one time, keeping up to 25 numbered backup groups.
        private static void backupFiles(string mainFolder, string backupFolder)
        {
            // First, delete 25th backup group so later we can rename 24 to 25 etc
            string[] filepath = Directory.GetFiles(backupFolder, Service.NumBackups.ToString("D3") + ".*");
            // Clears the oldest group, numbered NumBackups in three digits, so that the group
            // below it can move up.
            foreach (string file in filepath)
            {
                File.Delete(file);
            }

            // Then, increment rename NNN.* values
            for (int i = Service.NumBackups - 1; i > 0; i--)
            {
                // Works from the highest number down so that each group moves into a number that
                // was just freed. For example, 001.GMMOB.CSV becomes 002.GMMOB.CSV: the name
                // without its last extension is 001.GMMOB, whose own extension .GMMOB is then
                // joined to .CSV.
                filepath = Directory.GetFiles(backupFolder, i.ToString("D3") + ".*");

                foreach (string file in filepath)
                {
                    string dest = Path.Combine(backupFolder, (i + 1).ToString("D3") + Path.GetExtension(Path.GetFileNameWithoutExtension(file)) + Path.GetExtension(file));
                    if (File.Exists(dest))
                    {
                        File.Delete(dest);
                    }

                    File.Move(file, dest);
                }
            }

            // Now apply backup number to new files
            filepath = Directory.GetFiles(mainFolder);
            // Group 001 was renamed to 002 above, so these moves into 001.<name> do not collide.
            foreach (string file in filepath)
            {
                File.Move(file, Path.Combine(backupFolder, "001." + Path.GetFileName(file)));
            }
        }

        /// <summary>
        /// Only closes VFP's files; the component itself and the SHA1 instance are not released
        /// here.
        /// </summary>
        public void Dispose()
        {
            // First call `CLOSE ALL` in VFP before destroying object (assure file on disk gets flushed/closed)
            // Otherwise, we leave a lock file which prevents next run from executing back-to-back sync runs!
            if (this.vfp != null)
            {
                // A constructor failure after the component was created still leaves vfp set, so
                // this call also runs in that case.
                this.vfp.RunCommand("close all");
            }
        }

        /// <summary>
        /// Reads a Windows-1252 CSV into an all-string DataTable whose columns come from the header
        /// row. Extra fields in a row are dropped, and missing trailing fields stay DBNull.
        /// </summary>
        private DataTable csvToTable(Stream stream)
        {
            DataTable csvData = new DataTable();
            using (TextFieldParser csvReader = new TextFieldParser(stream, Encoding.GetEncoding(1252)))
            {
                csvReader.TextFieldType = FieldType.Delimited;
                csvReader.SetDelimiters(new string[] { "," });

                // Read column names from CSV header
                string[] colFields = csvReader.ReadFields();
                foreach (string column in colFields)
                {
                    csvData.Columns.Add(column);
                }

                // Read remaining data rows from CSV
                while (!csvReader.EndOfData)
                {
                    string[] fieldData = csvReader.ReadFields();

                    // Ignore additional columns not in the header
                    int minCols = Math.Min(colFields.Length, fieldData.Length);
                    DataRow row = csvData.NewRow();
                    for (int i = 0; i < minCols; i++)
                    {
                        row[i] = fieldData[i];
                    }

                    csvData.Rows.Add(row);
                }
            }
            return csvData;
        }
    }
}
