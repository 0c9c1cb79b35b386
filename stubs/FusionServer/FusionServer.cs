// Stand-in for the Fusion web service, which can't be reached here: a small HTTP server on
// 127.0.0.1 that answers the calls the program's WebSite class makes, keeping its account, files
// and log in a data folder (see the README for the layout). Its licence call always refuses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace FusionServer
{
    public class Account
    {
        public string AccessCode;
        public string CompanyName;
        public int SyncTypeID;
        public string SyncType;
        public string LatestVersion;
        public string UserMessage;
    }

    public class FusionServer : IDisposable
    {
        private class Session
        {
            public NameValueCollection DateTimeFormats;
            public MemoryStream Fragments;
            public int NextFragment;
            public int TotalFragments;
            public long TotalSize;
            public string LastRequest;
        }

        private const int LogEntriesPerCall = 50;

        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFolder;
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private DateTime lastUpload = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public FusionServer(int port, string dataFolder)
        {
            this.dataFolder = dataFolder;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new FusionServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Fusion web service stand-in on http://127.0.0.1:{0}/ with data in {1}", args[0], args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private string dataPath(params string[] parts)
        {
            string path = Path.Combine(new[] { dataFolder }.Concat(parts).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        private string[] filesIn(string folder)
        {
            string path = Path.Combine(dataFolder, folder);
            Directory.CreateDirectory(path);
            return Directory.GetFiles(path).OrderBy(file => file, StringComparer.Ordinal).ToArray();
        }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] reply;
                try
                {
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    reply = handle(context.Request.Url.AbsolutePath.Substring("/CFusion/".Length), context.Request.QueryString, body.ToArray());
                }
                catch (Exception e)
                {
                    reply = json(new { status = "Failed", message = e.Message });
                }
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        private static byte[] json(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
        }

        private static byte[] success(string data = null)
        {
            return json(new { status = "Success", data });
        }

        private byte[] handle(string call, NameValueCollection query, byte[] body)
        {
            var account = JsonConvert.DeserializeObject<Account>(File.ReadAllText(dataPath("account.json")));
            if (call == "GetAppVersion")
            {
                return json(new { AppVersion = "/" });
            }
            if (call == "Login")
            {
                if (query["fusionAccessKey"] != account.AccessCode)
                {
                    return json(new { status = "Failed", message = "The access code is not linked to a company." });
                }
                string sessionID = Guid.NewGuid().ToString("N");
                sessions[sessionID] = new Session();
                return json(new { status = "Success", sessionID, userMessage = account.UserMessage });
            }
            Session session;
            if (query["sessionID"] == null || !sessions.TryGetValue(query["sessionID"], out session))
            {
                return json(new { status = "Failed", message = "The session has expired." });
            }
            switch (call)
            {
                case "Logout":
                    sessions.Remove(query["sessionID"]);
                    return success();
                case "SetDateTimeFormats":
                    session.DateTimeFormats = query;
                    return success();
                case "GetCompanyName":
                    return success(account.CompanyName);
                case "GetLatestFusionVersion":
                    return success(account.LatestVersion);
                case "GetSyncType":
                    return json(new { status = "Success", data = account.SyncTypeID.ToString(), name = account.SyncType });
                case "GetLicense":
                    return json(new { status = "Failed", message = "The licence server is not reachable: no licence is granted." });
                case "ErrorOccured":
                    log(query["severity"] + ": " + query["message"]);
                    return success();
                case "GetLogEntries":
                    return logEntries(DateTime.Parse(query["fromDateTime"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime());
                case "UploadFilesFirst":
                case "UploadFilesNext":
                    byte[] zip = receiveFragment(session, query, body, call == "UploadFilesFirst");
                    if (zip != null)
                    {
                        saveFiles(zip);
                    }
                    return success();
                case "DownloadFiles":
                    return zipFolder("outbox", true);
                case "DownloadPdfFiles":
                    return zipFolder("pdf", false);
                case "ProcessFile":
                    return nextRequest(session);
                case "ProcessFileFirst":
                case "ProcessFileNext":
                    byte[] reply = receiveFragment(session, query, body, call == "ProcessFileFirst");
                    if (reply == null)
                    {
                        return json(new { status = "Partial Data" });
                    }
                    File.WriteAllBytes(dataPath("replies", session.LastRequest), gunzip(reply));
                    log("Received the reply to " + session.LastRequest);
                    return nextRequest(session);
                case "GetUploadRequest":
                    string requestFile = dataPath("uploadrequest.txt");
                    var lines = new[] { "D" + lastUpload.ToString("o"), "N" + DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) }
                        .Concat(File.Exists(requestFile) ? File.ReadAllLines(requestFile) : new string[0]);
                    return Encoding.UTF8.GetBytes(string.Join("\r\n", lines) + "\r\n");
                case "UploadLog":
                    File.WriteAllBytes(dataPath("clientlog.txt"), gunzip(body));
                    log("Received the client log");
                    return success();
                default:
                    throw new NotSupportedException("Unknown call: " + call);
            }
        }

        /// <summary>
        /// Fragments arrive in order; the whole is returned after the last, else null.
        /// </summary>
        private static byte[] receiveFragment(Session session, NameValueCollection query, byte[] body, bool first)
        {
            if (first)
            {
                session.Fragments = new MemoryStream();
                session.NextFragment = 1;
                session.TotalFragments = int.Parse(query["totalFragments"]);
                session.TotalSize = long.Parse(query["totalSize"]);
            }
            if (session.Fragments == null || int.Parse(query["currentFragment"]) != session.NextFragment)
            {
                throw new InvalidDataException("Fragment " + query["currentFragment"] + " is out of order.");
            }
            session.Fragments.Write(body, 0, body.Length);
            if (session.NextFragment++ < session.TotalFragments)
            {
                return null;
            }
            byte[] all = session.Fragments.ToArray();
            session.Fragments = null;
            if (all.Length != session.TotalSize)
            {
                throw new InvalidDataException(string.Format("{0} bytes arrived of {1}.", all.Length, session.TotalSize));
            }
            return all;
        }

        private void saveFiles(byte[] zip)
        {
            using (var archive = new ZipArchive(new MemoryStream(zip)))
            {
                foreach (var entry in archive.Entries)
                {
                    string name = Path.GetFileName(entry.FullName);
                    using (var source = entry.Open())
                    using (var target = File.Create(dataPath("received", name)))
                    {
                        source.CopyTo(target);
                    }
                    log("Received file " + name);
                }
            }
            lastUpload = DateTime.UtcNow;
        }

        private byte[] zipFolder(string folder, bool moveToSent)
        {
            string[] files = filesIn(folder);
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string file in files)
                {
                    var entry = archive.CreateEntry(Path.GetFileName(file));
                    entry.LastWriteTime = File.GetLastWriteTime(file);
                    byte[] content = File.ReadAllBytes(file);
                    using (var target = entry.Open())
                    {
                        target.Write(content, 0, content.Length);
                    }
                }
            }
            foreach (string file in moveToSent ? files : new string[0])
            {
                string sent = dataPath(folder, "sent", Path.GetFileName(file));
                File.Delete(sent);
                File.Move(file, sent);
            }
            return zip.ToArray();
        }

        /// <summary>
        /// The first request, by name, that has no reply yet, gzip-compressed.
        /// </summary>
        private byte[] nextRequest(Session session)
        {
            string next = filesIn("requests")
                .Select(Path.GetFileName)
                .FirstOrDefault(name => !File.Exists(dataPath("replies", name)));
            session.LastRequest = next;
            if (next == null)
            {
                return success();
            }
            var gzipped = new MemoryStream();
            using (var gzip = new GZipStream(gzipped, CompressionMode.Compress))
            {
                byte[] request = File.ReadAllBytes(dataPath("requests", next));
                gzip.Write(request, 0, request.Length);
            }
            return gzipped.ToArray();
        }

        private static byte[] gunzip(byte[] data)
        {
            var plain = new MemoryStream();
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                gzip.CopyTo(plain);
            }
            return plain.ToArray();
        }

        /// <summary>
        /// The service's log, log.txt: a line an entry, its UTC time to the millisecond, a tab
        /// and the message.
        /// </summary>
        private void log(string message)
        {
            DateTime now = DateTime.UtcNow;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
            File.AppendAllText(dataPath("log.txt"), now.ToString("o") + "\t" + message.Replace("\r", " ").Replace("\n", " ") + "\n");
        }

        private byte[] logEntries(DateTime from)
        {
            string logFile = dataPath("log.txt");
            var entries = (File.Exists(logFile) ? File.ReadAllLines(logFile) : new string[0])
                .Select(line => line.Split(new[] { '\t' }, 2))
                .Select(parts => new { EntryTime = DateTime.Parse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind), Message = parts[1] })
                .Where(entry => entry.EntryTime > from)
                .ToList();
            return json(new { status = "Success", data = entries.Take(LogEntriesPerCall), more = entries.Count > LogEntriesPerCall });
        }
    }
}
