/*
 * Appends timestamped lines to a UTF-8 log under local application data and keeps a second file
 * for the rotated-out log. The static constructor runs Init on first use. Init fills in default
 * paths, creates folders, rotates an oversized log and opens one shared append stream. Entry and
 * CopyEntry write through that stream, and PruneLog swaps it out while trimming. Every file
 * operation takes the same lock, so writes and pruning never interleave.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SeldaTia
{
	public class LogEntry
	{
		public DateTime EntryTime;
		public string Message;
	}

	public static class Logging
	{
		static object lockObject = new object();
		static FileStream stream;
		static TextWriter writer;

		/// <summary>
		/// Debug mode applies only when the SELDATIA environment variable equals "DEBUG" in any
		/// case. It raises the prune limits tenfold.
		/// </summary>
		static bool debug = (String.Compare(Environment.GetEnvironmentVariable("SELDATIA"),
			"DEBUG", StringComparison.InvariantCultureIgnoreCase) == 0);
		/// <summary>
		/// In live mode, PruneLog trims a log above 1 MiB down to about its last 512 KiB, and Init
		/// rotates at 512 KiB.
		/// </summary>
		const long logFileMaxSizeLive = 1048576;
		const long logFilePrunedSizeLive = 524288;
		const long logFileMaxSizeDebug = 10485760;
		const long logFilePrunedSizeDebug = 5242880;

		static Logging()
		{
			Init();
		}

		public static void Init()
		{
			lock (lockObject)
			{
				if (String.IsNullOrEmpty(Settings.LogFile))
				{
					Settings.LogFile =
						Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(
							Environment.SpecialFolder.LocalApplicationData),
						"Contoso Works"), "Fusion"), "SeldaTia.log");
				}
				if (String.IsNullOrEmpty(Settings.LogFile2))
				{
					Settings.LogFile2 =
						Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(
							Environment.SpecialFolder.LocalApplicationData),
						"Contoso Works"), "Fusion"), "SeldaTia2.log");
				}
				string logFile = Settings.LogFile;
				// When the configured log does not exist yet, the default path is used and both
				// its folders are created first.
				if (String.IsNullOrEmpty(logFile) || !File.Exists(logFile))
				{
					string folder = Path.Combine(Environment.GetFolderPath(
						Environment.SpecialFolder.LocalApplicationData), "Contoso Works");
					if (!Directory.Exists(folder))
						Directory.CreateDirectory(folder);
					if (!Directory.Exists(folder))
					{
						MessageBox.Show("Base Folder doesn't exist!\r\n\r\n" + folder);
						Application.Exit();
					}

					folder = Path.Combine(folder, "Fusion");
					if (!Directory.Exists(folder))
						Directory.CreateDirectory(folder);

					logFile = Path.Combine(folder, "SeldaTia.log");
				}
				// Move file if it is too large.
				if (File.Exists(logFile))
				{
					FileInfo fi = new FileInfo(logFile);
					// Rotation uses the live size even in debug mode: a 600,000-byte log is moved
					// to the second file, and appending then starts a new one.
					if (fi.Length > logFilePrunedSizeLive)
					{
						// File.Move throws if the target exists, hence the delete.
						if (File.Exists(Settings.LogFile2))
							File.Delete(Settings.LogFile2);
						File.Move(Settings.LogFile, Settings.LogFile2);
					}
				}
				// FileShare.ReadWrite lets other processes read the log while it is being
				// appended.
				stream = new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
				writer = new StreamWriter(stream, Encoding.UTF8);
				writer.WriteLine();
			}
		}


		public static void CopyEntry(DateTime entryTimeUtc, string message)
		{
			lock (lockObject)
			{
				// Null or empty messages write nothing.
				if (!String.IsNullOrEmpty(message))
				{
					// The UTC time is converted to local time and written as a 14-digit stamp with
					// no separators, the same format Entry uses.
					writer.WriteLine("{0:yyyyMMddHHmmss} {1}", entryTimeUtc.ToLocalTime(), message);
					writer.Flush();
				}
			}
		}

		public static void Entry(string message)
		{
			lock (lockObject)
			{
				if (!String.IsNullOrEmpty(message))
				{
					writer.WriteLine("{0:yyyyMMddHHmmss} {1}", DateTime.Now, message);
					writer.Flush();
				}
			}
		}

		public static void EntryAndStatus(string message)
		{
			// The status and form refresh run outside the lock; only the file write is serialized.
			Settings.SyncStatus = message;
			frmMain.UpdateValuesStatic();
			Entry(message);
		}

		public static void PruneLog()
		{
			lock (lockObject)
			{
				long fileMaxSize, filePrunedSize;
				if (debug)
				{
					fileMaxSize = logFileMaxSizeDebug;
					filePrunedSize = logFilePrunedSizeDebug;
				}
				else
				{
					fileMaxSize = logFileMaxSizeLive;
					filePrunedSize = logFilePrunedSizeLive;
				}

				FileInfo fi = new FileInfo(Settings.LogFile);
				if (fi.Length > fileMaxSize)
				{
					// Both handles are closed first because the reread below opens the file with
					// FileShare.None.
					writer.Close();
					stream.Close();

					try
					{
						string tempFile = Path.GetTempFileName();
						using (stream = new FileStream(
							Settings.LogFile, FileMode.Open, FileAccess.Read, FileShare.None))
						{
							// For a live log of 1,100,000 bytes this seeks to 1,100,000 - 524,288
							// = 575,712 and keeps what follows the next line break.
							stream.Position = fi.Length - filePrunedSize;
							using (StreamReader reader = new StreamReader(stream))
							{
								// Throw away the rest of the current line so we don't have
								// a partial entry in the file.
								reader.ReadLine();
								using (StreamWriter writer = new StreamWriter(tempFile))
								{
									writer.Write(reader.ReadToEnd());
								}
							}
						}
						// Delete-then-move is used because File.Move will not overwrite the log.
						File.Delete(Settings.LogFile);
						File.Move(tempFile, Settings.LogFile);
					}
					finally
					{
						// The append stream is reopened, also when pruning fails, so Entry and
						// CopyEntry keep working.
						stream = new FileStream(
							Settings.LogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
						writer = new StreamWriter(stream, Encoding.UTF8);
					}
				}
			}
		}
	}
}
