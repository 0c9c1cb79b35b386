using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace SeldaTia.Tests
{
    /// <summary>
    /// QuickBooks, Business Central and Sage 100 syncs against the web-service stand-in, run as
    /// the program runs them.
    /// </summary>
    public class DesktopSyncTests : WebServiceTests
    {
        /// <summary>
        /// The QuickBooks sync runs on a pool thread, as the program's timer runs it, while this
        /// thread, which owns the main window, handles the window's calls. Gives the status that
        /// the window shows once it has handled them.
        /// </summary>
        private string runWithMainWindow()
        {
            using (var form = new frmMain(false))
            {
                // Reading Handle creates the window's handle here, so the window belongs to this
                // thread before the pool thread starts calling it.
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                Program.frmMain = form;
                var sync = Task.Run(() => Service.RunNow());
                TestEnvironment.WaitFor(() => sync.IsCompleted);
                // This handles window messages still queued when the sync finished, so lblStatus
                // has taken its last update before it is read.
                Application.DoEvents();
                Program.frmMain = null;
                form.allowExit = true;
                return TestEnvironment.Find<Label>(form, "lblStatus").Text;
            }
        }

        [Fact]
        public void QuickBooksAnswersTheServicesRequests()
        {
            startServer(SyncType.QuickBooks3x);
            string company = Path.Combine(local, "company.qbw");
            // The stub's BeginSession only checks that the file exists, so an empty file is
            // enough.
            File.WriteAllText(company, "");
            Environment.SetEnvironmentVariable("QB_COMPANY_FILE", company);
            // Unlike in the next test, the stored company file is the same file that the stub
            // reports as open.
            Settings.QBCompanyFile = company;
            File.WriteAllText(dataFile("requests", "001.xml"), "<?xml version=\"1.0\"?><?qbxml version=\"13.0\"?><QBXML><QBXMLMsgsRq onError=\"stopOnError\"><CustomerQueryRq requestID=\"7\"/></QBXMLMsgsRq></QBXML>");
            File.WriteAllText(dataFile("requests", "002.xml"), "<?xml version=\"1.0\"?><?qbxml version=\"13.0\"?><QBXML><QBXMLMsgsRq onError=\"stopOnError\"><InvoiceQueryRq requestID=\"8\"/></QBXMLMsgsRq></QBXML>");

            Assert.Equal("Success", runWithMainWindow());
            // The stub answers CustomerQueryRq with requestID 7 by replacing the last two letters
            // with Rs and copying the requestID. XElement writes the empty element with " />".
            Assert.Contains("<CustomerQueryRs requestID=\"7\" statusCode=\"0\" statusSeverity=\"Info\" statusMessage=\"Status OK\" />", File.ReadAllText(dataFile("replies", "001.xml")));
            Assert.Contains("<InvoiceQueryRs requestID=\"8\" statusCode=\"0\"", File.ReadAllText(dataFile("replies", "002.xml")));
            Assert.Equal("Success", Settings.SyncStatus);
        }

        [Fact]
        public void AnotherOpenCompanyFileFailsWhenLockedAndIsTakenWhenTheUserSaysYes()
        {
            startServer(SyncType.QuickBooks3x);
            // missing.qbw is never created, so the stored file differs from the one the stub
            // reports as open.
            string stored = Path.Combine(local, "missing.qbw"), open = Path.Combine(local, "open.qbw");
            File.WriteAllText(open, "");
            Environment.SetEnvironmentVariable("QB_COMPANY_FILE", open);
            Settings.QBCompanyFile = stored;
            Settings.LockCompanyFile = true;
            Settings.NotifyOnError = true;
            Settings.AutomaticFusionPdfExport = true;
            Settings.PdfFolder = local;
            File.WriteAllText(dataFile("pdf", "invoice-17.pdf"), "%PDF-1.4");

            runWithMainWindow();

            Assert.Contains(stored, Settings.SyncStatus);
            Assert.True(File.Exists(Path.Combine(local, "invoice-17.pdf")));
            Assert.Equal(stored, Settings.QBCompanyFile);
            Assert.Contains("\tError: " + Settings.SyncStatus, File.ReadAllText(dataFile("log.txt")));

            Settings.LockCompanyFile = false;
            // The type is fully qualified because System.Threading, which is also imported, has
            // its own Timer. A WinForms timer ticks on this thread's message loop, so it clicks
            // Yes in each frmNewQBFile dialog while runWithMainWindow waits.
            var answer = new System.Windows.Forms.Timer { Interval = 100 };
            answer.Tick += (sender, e) =>
            {
                foreach (var dialog in Application.OpenForms.OfType<frmNewQBFile>().ToList())
                {
                    TestEnvironment.Find<Button>(dialog, "btnYes").PerformClick();
                }
            };
            answer.Start();
            runWithMainWindow();
            answer.Dispose();

            Assert.Equal(open, Settings.QBCompanyFile);
            Assert.Equal("Success", Settings.SyncStatus);
        }

        [Fact]
        public void BusinessCentralSavesTransactionsAndSendsTablesAndChangedRecords()
        {
            startServer(SyncType.BusinessCentral);
            Environment.SetEnvironmentVariable("TRMNO", "01");
            string bc = Path.Combine(local, "BC");
            Directory.CreateDirectory(bc);
            Settings.BCFolder = bc;
            useLocalFolders();
            // Each definition gives a name, a type and a width. The widths sum to 19, so with the
            // deletion flag each record takes 20 bytes.
            string[] gmbil = { "MB C 3", "BIL_ORD C 1", "BILLNO C 6", "BILDATE D 8", "PAID L 1" };
            Dbf.Write(Path.Combine(bc, "GMBIL.DBF"), gmbil,
                new[] { "001", "B", "000123", "20240506", "T" },
                new[] { "001", "B", "000124", "20240507", "F" },
                new[] { "001", "O", "000050", "20240508", "F" });
            // A table in a folder of its own: on Windows SUB\GMBIL.DBF; here, where a backslash
            // separates nothing, one file of that name.
            Dbf.Write(Path.Combine(bc, "SUB\\GMBIL.DBF"), gmbil, new[] { "002", "B", "000001", "20240509", "F" });
            Dbf.Write(Path.Combine(bc, "GMMOB.DBF"), new[] { "SUBNO C 3", "NAME C 20" }, new[] { "001", "Main office" });
            File.WriteAllText(Path.Combine(bc, "SETUP.MEM"), "memory");
            File.WriteAllText(dataFile("outbox", "BIL_001B000123.XML"), "<bill><no>000123</no></bill>");
            File.WriteAllText(dataFile("outbox", "ITM_001B000123.XML"), "<items><item /><item /></items>");
            File.WriteAllText(dataFile("uploadrequest.txt"), "TGMMOB\r\nCGMBIL\r\nCSUB\\GMBIL\r\nMSETUP\r\n");

            Service.RunNow();

            Assert.Equal("Success", Settings.SyncStatus);
            string result = File.ReadAllText(dataFile("received", "GMBIL_001B000123.XML"));
            Assert.Contains("<Status>Success</Status>", result);
            // The count is 2 because the ITM file has two item elements, and the stub counts the
            // children of its second document's root.
            Assert.Contains("Saved transaction: 2 item(s)", result);
            // Only record 1 is written, because it is the only one whose MB, BIL_ORD and BILLNO
            // together read 001B000123. Its 20240506 becomes 05/06/2024.
            Assert.Equal("recno,deleted,mb,bil_ord,billno,bildate,paid\r\n1,F,\"001\",\"B\",\"000123\",05/06/2024,T\r\n",
                File.ReadAllText(dataFile("received", "GMBIL_001B000123.CSV")));
            Assert.Contains("1,F,\"001\",\"Main office\"", File.ReadAllText(dataFile("received", "GMMOB.CSV")));
            Assert.Equal("memory", File.ReadAllText(dataFile("received", "SETUP.TXT")));
            // The stub's GetLastBillno takes the ordinally highest BILLNO for each MB and BIL_ORD:
            // 000124 of 000123 and 000124 for B, and 000050 for O.
            Assert.Contains("\"001\",\"B\",\"000124\"\r\n\"001\",\"O\",\"000050\"", File.ReadAllText(dataFile("received", "LastBillno.CSV")));
            // The file holds the header plus all three records.
            Assert.Equal(4, File.ReadAllLines(dataFile("received", "GMBIL.CSV")).Length);
            // The line is checked from its end, so only the columns from recno onwards are fixed
            // here.
            Assert.EndsWith(",1,F,\"002\",\"B\",\"000001\",05/09/2024,F", File.ReadAllLines(dataFile("received", "SUB_GMBIL.CSV"))[1]);

            // Records are marked changed at the service's time plus two seconds.
            Thread.Sleep(3000);
            // Removing the received folder leaves only the second run's files to read.
            Directory.Delete(Path.GetDirectoryName(dataFile("received", "x")), true);
            // Only record 2 changes: PAID goes from F to T.
            Dbf.Write(Path.Combine(bc, "GMBIL.DBF"), gmbil,
                new[] { "001", "B", "000123", "20240506", "T" },
                new[] { "001", "B", "000124", "20240507", "T" },
                new[] { "001", "O", "000050", "20240508", "F" });
            // The first download moved the outbox files into outbox/sent, so they are not sent
            // again.
            Service.RunNow();

            string[] changed = File.ReadAllLines(dataFile("received", "GMBIL.CSV"));
            // The file holds the header and the one changed record, number 2.
            Assert.Equal(2, changed.Length);
            Assert.EndsWith(",2,F,\"001\",\"B\",\"000124\",05/07/2024,T", changed[1]);
        }

        [Fact]
        public void Sage100NeedsAValidHomeFolder()
        {
            startServer(SyncType.Sage100);
            Settings.SageFolder = "";
            Service.RunNow();
            Assert.Equal("Now click on [File / Settings] and specify the path to the Sage 100 Home directory.", Settings.SyncStatus);

            // An existing folder that is not a Sage 100 Home folder gives the invalid-folder
            // status instead.
            Settings.SageFolder = local;
            Service.RunNow();
            Assert.Equal("The Sage 100 Home folder is invalid.", Settings.SyncStatus);
        }
    }

    /// <summary>
    /// Writes dBASE tables: fields as "NAME TYPE LENGTH", records as their values.
    /// </summary>
    internal static class Dbf
    {
        public static void Write(string path, string[] fields, params string[][] records)
        {
            string[][] definitions = fields.Select(f => f.Split(' ')).ToArray();
            int[] lengths = definitions.Select(d => int.Parse(d[2])).ToArray();
            var header = new byte[32];
            header[0] = 0x03;
            BitConverter.GetBytes(records.Length).CopyTo(header, 4);
            // The header length counts the 32-byte header, one 32-byte descriptor per field and
            // the 0x0D ending byte, so five fields give 193.
            BitConverter.GetBytes((short)(32 + 32 * fields.Length + 1)).CopyTo(header, 8);
            BitConverter.GetBytes((short)(1 + lengths.Sum())).CopyTo(header, 10);
            var bytes = new List<byte>(header);
            foreach (string[] definition in definitions)
            {
                var descriptor = new byte[32];
                // A name fills descriptor bytes 0 to 10, and the zero bytes after a shorter name
                // are trimmed by the reader.
                Encoding.ASCII.GetBytes(definition[0]).CopyTo(descriptor, 0);
                descriptor[11] = (byte)definition[1][0];
                // The width is stored in one byte, so byte.Parse throws on widths over 255.
                descriptor[16] = byte.Parse(definition[2]);
                bytes.AddRange(descriptor);
            }
            bytes.Add(0x0D);
            foreach (string[] record in records)
            {
                // A space marks the record as not deleted, since the reader treats only '*' as
                // deleted.
                bytes.Add((byte)' ');
                for (int i = 0; i < lengths.Length; i++)
                {
                    bytes.AddRange(Encoding.ASCII.GetBytes(record[i].PadRight(lengths[i])));
                }
            }
            bytes.Add(0x1A);
            File.WriteAllBytes(path, bytes.ToArray());
        }
    }
}
