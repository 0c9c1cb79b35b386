/*
 * Checks Settings.Setup and the access code, concurrent settings access, and Logging's file
 * rotation and pruning. The Setup tests clear or set the stored code first, so each starts from a
 * known state. useNewLogFiles points LogFile and LogFile2 at a fresh folder, so the log tests are
 * independent of the shared log. ReadShared reads the log while Logging may still have it open.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SeldaTia.Tests
{
    public class SettingsAndLogTests
    {
        [Fact]
        public void SetupMakesAnAccessCodeWhenNoneIsStoredAndResetsTheSyncType()
        {
            // With both the plain and the encrypted code empty, Setup has to generate a new code.
            Settings.AccessCodeEnc = "";
            Settings.AccessCode = "";
            Settings.SyncTypeID = (int)SyncType.ASCII;

            Settings.Setup();

            // The new code is eight dash-separated groups of four uppercase hex digits.
            Assert.Matches(new Regex("^[0-9A-F]{4}(-[0-9A-F]{4}){7}$"), Settings.AccessCode);
            // Setup also resets the sync type to zero in this case.
            Assert.Equal(0, Settings.SyncTypeID);
        }

        [Fact]
        public void SetupReadsTheAccessCodeFromTheEncryptedValue()
        {
            const string code = "0123-4567-89AB-CDEF-0123-4567-89AB-CDEF";
            Settings.AccessCode = "";
            Settings.AccessCodeEnc = Encryption.Encrypt(code);
            Settings.SyncTypeID = (int)SyncType.ASCII;

            Settings.Setup();

            Assert.Equal(code, Settings.AccessCode);
            // The decrypted code is not written back in plain text.
            Assert.Equal("", Settings.getRegValueAsString("AccessCode"));
            Assert.Equal((int)SyncType.ASCII, Settings.SyncTypeID);
            // Cleared so that this encrypted code does not carry over into later tests.
            Settings.AccessCodeEnc = "";
        }

        [Fact]
        public void WritesFromTheSyncDoNotDisturbReadsFromTheWindow()
        {
            var stored = new DateTime(2024, 5, 6, 10, 20, 30);
            Settings.LastSync = stored;
            Exception thrown = null;
            var sync = new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < 500; i++)
                    {
                        Settings.SyncStatus = "Step " + i;
                        Settings.CompanyName = "Company " + i;
                    }
                }
                catch (Exception e)
                {
                    thrown = e;
                }
            });
            int wrongReads = 0;
            sync.Start();
            while (sync.IsAlive)
            {
                // Any read that differs from the stored value counts as a read disturbed by the
                // writes.
                if (Settings.LastSync != stored)
                {
                    wrongReads++;
                }
            }

            Assert.Null(thrown);
            Assert.Equal(0, wrongReads);
        }

        private static void useNewLogFiles()
        {
            string folder = TestEnvironment.NewFolder();
            Settings.LogFile = Path.Combine(folder, "SeldaTia.log");
            Settings.LogFile2 = Path.Combine(folder, "SeldaTia2.log");
        }

        [Fact]
        public void StartMovesALogPast512KiBAside()
        {
            useNewLogFiles();
            // One byte past LogFileSize, so the log is just over the limit when Init runs.
            File.WriteAllText(Settings.LogFile, new string('x', Settings.LogFileSize + 1));

            Logging.Init();
            Logging.Entry("after the start");

            // Init moves the whole oversized file intact to LogFile2 and starts a new log.
            Assert.Equal(Settings.LogFileSize + 1, new FileInfo(Settings.LogFile2).Length);
            Assert.EndsWith("after the start", TestEnvironment.ReadShared(Settings.LogFile).TrimEnd());
        }

        [Fact]
        public void PruneLogKeepsTheNewestHalfMebibyteFromALineStart()
        {
            useNewLogFiles();
            Logging.Init();
            Logging.Entry("before the entries");
            // A separate append stream that shares the file, so it does not clash with Logging's
            // own handle.
            using (var writer = new StreamWriter(new FileStream(Settings.LogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
            {
                for (int i = 0; i < 30000; i++)
                {
                    // Each line is 43 characters plus its newline, so the 30000 lines add well
                    // over a megabyte.
                    writer.WriteLine("entry {0:D6} {1}", i, new string('.', 30));
                }
            }

            Logging.PruneLog();
            // Pruning keeps at least 500000 bytes but no more than LogFileSize.
            Assert.InRange(new FileInfo(Settings.LogFile).Length, 500000, Settings.LogFileSize);
            Logging.Entry("after pruning");

            string[] lines = TestEnvironment.ReadShared(Settings.LogFile).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            // A complete entry in the first line shows that the cut was moved forward to the start
            // of a line.
            Assert.Matches("^entry [0-9]{6} \\.{30}$", lines[0]);
            // The text ends with a newline, so the last element of the split is empty. The third
            // element from the end is the newest entry, and the second from the end is the entry
            // written after pruning.
            Assert.Equal("entry 029999 " + new string('.', 30), lines[lines.Length - 3]);
            Assert.EndsWith("after pruning", lines[lines.Length - 2]);
        }

        [Fact]
        public void TheLogKeepsWorkingWhenPruningFails()
        {
            useNewLogFiles();
            Logging.Init();
            // The log is now over a mebibyte, so PruneLog has something to cut.
            File.AppendAllText(Settings.LogFile, new string('x', 1048577));

            // Another reader holds the log open, so pruning can't open it for itself.
            using (new FileStream(Settings.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Assert.Throws<IOException>(() => Logging.PruneLog());
            }
            // Entries are still appended after the IOException.
            Logging.Entry("after the failed pruning");

            Assert.EndsWith("after the failed pruning", TestEnvironment.ReadShared(Settings.LogFile).TrimEnd());
        }
    }
}
