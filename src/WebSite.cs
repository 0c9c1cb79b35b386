using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;

namespace SeldaTia
{
    public class WebSite : IDisposable
    {
        private object lockObj = new object();
     
        private ManualResetEvent completeEvent = new ManualResetEvent(false);
        private System.Net.WebClient web = new WebClient();

        public WebSite(string fusionAccessKey)
        {
            // Required prior to .Net 4.7
            // https://docs.microsoft.com/en-us/dotnet/framework/network-programming/tls
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            if (Settings.ProxyEnabled)
            {
                web.Proxy = new WebProxy(Settings.ProxyServer, Settings.ProxyPort);
            }

            this.fusionAccessKey = fusionAccessKey;
            // Minutes to add to local time to get UTC, so the sign is inverted. For example, UTC-5
            // gives 300 and UTC+2 gives -120.
            var timeZoneOffset = -(int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;

            const string baseSite1 = "https://www3.fusionservice.example";
            const string baseSite2 = "https://www1.fusionservice.example";
            const string baseSite3 = "https://fusionservice.example";
            // SELDATIA_SERVER, when set, is the one site to log in at.
            string server = Environment.GetEnvironmentVariable("SELDATIA_SERVER");

            baseURL = null;

            // Each base site is tried in turn. TryLogin leaves baseURL null on any failure, and
            // that is what moves the attempt on to the next site.
            try
            {
                TryLogin(server ?? baseSite1, timeZoneOffset);
            }
            catch (Exception exc)
            {
                // On error, try the second URL for SSL troubleshooting purposes
                baseURL = null;
                Logging.Entry(exc.ToString());
            }

            if (baseURL == null && server == null)
            {
                try
                {
                    TryLogin(baseSite2, timeZoneOffset);
                }
                catch (Exception exc)
                {
                    // On error, try the third URL for SSL troubleshooting purposes
                    baseURL = null;
                    Logging.Entry(exc.ToString());
                }
            }

            if (baseURL == null && server == null)
            {
                try
                {
                    TryLogin(baseSite3, timeZoneOffset);
                }
                catch (Exception exc)
                {
                    // Fall out after third attempt
                    baseURL = null;
                    Logging.Entry(exc.ToString());
                }
            }

            if (baseURL == null)
            {
                throw new WebSiteException("Unable to connect to the server!");
            }
        }

        private bool TryLogin(string baseSite, int timeZoneOffset)
        {
            try
            {
                // Add an additional static request ahead of time that can throw an application-level
                // error that works with all versions going forward. Do not do anything else with
                // this request -- just make it and check the message.

                // We don't know what version of ASP we have until we request this, so we have to wait
                string staticRequest = web.DownloadString(baseSite + "/CFusion/GetAppVersion?fusionAccessKey=" + HttpUtility.UrlEncode(fusionAccessKey));
                
                try
                {
                    // Will throw exception if unexpected response
                    WebSiteAppVersion response = JsonConvert.DeserializeObject<WebSiteAppVersion>(staticRequest);
                    AppVersion = response.AppVersion;
                    // The parts are joined with no separators added, so AppVersion must supply its
                    // own path slashes.
                    baseURL = baseSite + response.AppVersion + "CFusion/";
                }
                catch (JsonReaderException jsonException)
                {
                    // An HTML error page is reported by its title text when it has one, or by the
                    // JSON parser message otherwise.
                    var titleTagMatch = System.Text.RegularExpressions.Regex.Match(staticRequest, @"\<TITLE\>(.*)\<\/TITLE\>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (titleTagMatch.Success)
                        throw new WebSiteException(titleTagMatch.Groups[1].Value, jsonException);
                    else
                        throw new WebSiteException(jsonException.Message, jsonException);
                }

                string login = web.DownloadString(baseURL + "Login?" +
                   "fusionAccessKey=" + HttpUtility.UrlEncode(fusionAccessKey) +
                   "&version=" + Program.GetVersion() +
                   "&timeZoneOffset=" + timeZoneOffset);

                try
                {
                    WebSiteInternal response = JsonConvert.DeserializeObject<WebSiteInternal>(login);
                    // sessionID is set only on "Success". IsValid and Close rely on it being null
                    // otherwise.
                    if (response.status == "Success")
                    {
                        sessionID = response.sessionID;
                        UserMessage = response.userMessage;
                    }
                    else
                    {
                        throw new WebSiteException(response.message);
                    }

                    // Runs after login because it needs sessionID. If it throws, TryLogin does not
                    // return true, and the constructor tries the next site.
                    setDateTimeFormats();
                }
                catch (JsonReaderException jsonException)
                {
                    var titleTagMatch = System.Text.RegularExpressions.Regex.Match(login, @"\<TITLE\>(.*)\<\/TITLE\>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (titleTagMatch.Success)
                        throw new WebSiteException(titleTagMatch.Groups[1].Value, jsonException);
                    else
                        throw new WebSiteException(jsonException.Message, jsonException);

                }

                return true;
            }
            catch (WebException webException)
            {
                Logging.Entry(webException.ToString());
            }

            // Reached only after a WebException. Clearing baseURL signals the constructor to try
            // the next site.
            baseURL = null;
            return false;
        }

        private string fusionAccessKey;

        public string AppVersion;
        public string baseURL;
        private string sessionID;

        public void Close()
        {
            if (sessionID != null)
            {
                try
                {
                    web.DownloadString(baseURL + "Logout?sessionID=" + HttpUtility.UrlEncode(sessionID));
                }
                catch (WebException)
                {
                }
                catch (NotSupportedException)
                {
                }

                sessionID = null;
            }
        }

        /// <summary>
        /// The finalizer also logs out, so a session is released even if Dispose is never called.
        /// Close clears sessionID, so a second logout is not sent.
        /// </summary>
        ~WebSite()
        {
            Close();
        }

        void IDisposable.Dispose()
        {
            Close();
        }

        private byte[] responseRaw;
        private WebSiteInternal responseObj;
        private Exception exception;
        public string UserMessage;

        private class WebSiteInternal
        {
            // This class is used to populate JSON when returning from a web method
            public string status;
            public string message;
            public string userMessage;
            public string sessionID;
            public string data;
            public string name;
        }

        private class WebSiteInternalLicense
        {
            // This class is used to populate JSON when returning from a web method
            public string status;
            public string message;
            public string sessionID;
            public Dictionary<string, string> data;
        }

        public class WebSiteInternalLogs
        {
            // This class is used to populate JSON when returning from a GetLogEntries trigger
            public string status;
            public string message;
            public List<LogEntry> data;
            public bool more;
        }

        private class WebSiteAppVersion
        {
            // This class is used to populate JSON when returning from GetAppVersion
            public string AppVersion;
        }

        public class WebSiteException : Exception
        {
            public WebSiteException(string message) : base(message)
            {
            }

            public WebSiteException(string message, Exception ex) : base(message, ex)
            {
            }
        }

        private void setDateTimeFormats()
        {
            string cultureName = System.Globalization.CultureInfo.CurrentCulture.Name;

            System.Globalization.DateTimeFormatInfo DateTimeInfo = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            string dateFormat = DateTimeInfo.ShortDatePattern;
            string timeFormat = DateTimeInfo.ShortTimePattern;

            System.Globalization.NumberFormatInfo NumberInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            string digitGroupChar = NumberInfo.NumberGroupSeparator;
            string decimalChar = NumberInfo.NumberDecimalSeparator;

            web.DownloadString(baseURL + "SetDateTimeFormats?" +
                "sessionID=" + HttpUtility.UrlEncode(sessionID) +
                "&dateFormat=" + HttpUtility.UrlEncode(dateFormat) +
                "&timeFormat=" + HttpUtility.UrlEncode(timeFormat) +
                "&cultureName=" + HttpUtility.UrlEncode(cultureName) +
                "&decimalChar=" + HttpUtility.UrlEncode(decimalChar) +
                "&digitGroupChar=" + HttpUtility.UrlEncode(digitGroupChar));
        }

        public string GetCompanyName()
        {
            // This method queries the name of the company for use in the tray icon

            var response = JsonConvert.DeserializeObject<WebSiteInternal>(
                web.DownloadString(baseURL + "GetCompanyName?sessionID=" + HttpUtility.UrlEncode(sessionID)));

            if (response.status == "Success")
                return response.data;
            else
                throw new WebSiteException(response.message);
        }

        public string GetLatestFusionVersion()
        {
            var response = JsonConvert.DeserializeObject<WebSiteInternal>(
                web.DownloadString(baseURL + "GetLatestFusionVersion?sessionID=" + HttpUtility.UrlEncode(sessionID)));

            if (response.status == "Success")
                return response.data;
            else
                throw new WebSiteException(response.message);
        }

        public Dictionary<string, string> GetLicense()
        {
            var response = JsonConvert.DeserializeObject<WebSiteInternalLicense>(
                web.DownloadString(baseURL + "GetLicense?sessionID=" + HttpUtility.UrlEncode(sessionID)));

            if (response.status == "Success")
                return response.data;
            else
                throw new WebSiteException(response.message);
        }

        public string GetSyncType(out int syncTypeID)
        {
            // Should always return a value
            var response = JsonConvert.DeserializeObject<WebSiteInternal>(
                web.DownloadString(baseURL + "GetSyncType?sessionID=" + HttpUtility.UrlEncode(sessionID)));

            if (response.status == "Success")
            {
                // If data is not an integer, syncTypeID is left at 0.
                int.TryParse(response.data, out syncTypeID);
                return response.name;
            }
            else
                throw new WebSiteException(response.message);
        }

        /// <summary>
        /// Sent to the server by name through ToString, so renaming a member changes the value
        /// sent.
        /// </summary>
        public enum Severity
        {
            Debug = 0,
            Information = 1,
            Warning = 2,
            Error = 3,
        }

        public void ErrorOccured(string message, string details, Severity severity)
        {
            // This method calls the remote ErrorOccured method to log an error that occured in SeldaTia
            var response = JsonConvert.DeserializeObject<WebSiteInternal>(
                web.DownloadString(baseURL + "ErrorOccured?sessionID=" + HttpUtility.UrlEncode(sessionID) +
                "&severity=" + HttpUtility.UrlEncode(severity.ToString()) +
                "&message=" + HttpUtility.UrlEncode(message) +
                "&details=" + HttpUtility.UrlEncode(details)));

            if (response.status != "Success")
            {
                throw new WebSiteException(response.message);
            }
        }

        public void UploadFiles(string[] filenames)
        {
            lock (lockObj)
            {
                // First we need to pack up the files into a zip file, so that we can keep the
                // data safe on the server intact as zip files with multiple files, instead of
                // having a progressive data stream that could fail

                var tempFilename = Path.GetTempFileName();

                try
                {
                    try
                    {
                        if (File.Exists(tempFilename))
                        {
                            File.Delete(tempFilename);
                        }

                        // Add the files to the zip file
                        using (var zip = ZipFile.Create(tempFilename))
                        {
                            zip.BeginUpdate();

                            foreach (var filename in filenames)
                            {
                                zip.Add(filename);
                            }

                            zip.CommitUpdate();
                        }

                        byte[] all = File.ReadAllBytes(tempFilename);
                        // Number of fragments, rounded up. For example, with a fragment size of
                        // 1000, a 2500-byte zip gives 3 fragments, and the last one holds 500
                        // bytes. The decimal cast keeps the integer division from truncating to 2.
                        int count = (int)Math.Ceiling((decimal)all.Length / Settings.SplitFragmentSize);

                        for (int i = 0; i < count; i++)
                        {
                            // Each fragment is posted on a new WebClient instance, through the
                            // same proxy.
                            web.Dispose();
                            web = new WebClient() { Proxy = web.Proxy };

                            exception = null;

                            // Every fragment is full-size except the last, which holds only the
                            // remaining bytes: 2500 - 2*1000 = 500 in the example above.
                            byte[] fragment = new byte[Math.Min(Settings.SplitFragmentSize, all.Length - (i * Settings.SplitFragmentSize))];
                            Buffer.BlockCopy(all, i * Settings.SplitFragmentSize, fragment, 0, fragment.Length);

                            Logging.Entry(string.Format("Upload has begun: ({0}/{1})", i + 1, count));

                            // The first fragment carries the total fragment count, fragment size
                            // and total size so the server can rebuild the zip. Later fragments
                            // send only their 1-based index, so fragments must go out in order.
                            if (i == 0)
                            {
                                responseRaw = web.UploadData(new Uri(baseURL + string.Format("UploadFilesFirst?sessionID={0}&currentFragment={1}&totalFragments={2}&fragmentSize={3}&totalSize={4}",
                                    HttpUtility.UrlEncode(sessionID), i + 1, count, Settings.SplitFragmentSize, all.Length)), "POST", fragment);
                            }
                            else
                            {
                                responseRaw = web.UploadData(new Uri(baseURL + string.Format("UploadFilesNext?sessionID={0}&currentFragment={1}",
                                HttpUtility.UrlEncode(sessionID), i + 1)), "POST", fragment);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        responseRaw = null;
                        exception = exc;
                        throw;
                    }

                    string responseString = null;
                    responseObj = null;

                    if (responseRaw != null)
                    {
                        if (responseRaw.Length > 0)
                        {
                            responseString = web.Encoding.GetString(responseRaw);

                            responseObj = JsonConvert.DeserializeObject<WebSiteInternal>(responseString);

                            if (exception != null)
                                throw exception;

                            if (responseObj.status != "Success")
                            {
                                Logging.Entry(responseObj.message);
                                throw new WebSiteException(responseObj.message);
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Ignore unauthorized access errors
                    Logging.Entry(ex.ToString());
                    // The finally block still removes the temp zip on this path.
                    return;
                }
                finally
                {
                    if (File.Exists(tempFilename))
                    {
                        File.Delete(tempFilename);
                    }
                }
            }
        }

        private void web_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            try
            {
                responseRaw = e.Result;
            }
            catch (Exception ex)
            {
                responseObj = null;
                exception = ex;
            }

            completeEvent.Set();
        }

        public IEnumerable<string> DownloadFiles(string folder)
        {
            // The lock here prevents us from trying to download more than one zip at once
            lock (lockObj)
            {
                // First we need to daownload the files into a zip file, so that we can get the
                // entire stream of data as a zip file instead of doing a binary stream in an unsafe manner
                // Also save the path here for later unzipping and saving
                string zipFilename = Path.GetTempFileName();

                if (File.Exists(zipFilename))
                {
                    File.Delete(zipFilename);
                }

                completeEvent.Reset();

                web.DownloadFileCompleted += new AsyncCompletedEventHandler(web_DownloadFileCompleted);
                web.DownloadFileAsync(new Uri(baseURL + "DownloadFiles?sessionID=" + HttpUtility.UrlEncode(sessionID)), zipFilename);

                // Blocks until web_DownloadFileCompleted or Abort sets the event.
                completeEvent.WaitOne();
                web.DownloadFileCompleted -= new AsyncCompletedEventHandler(web_DownloadFileCompleted);

                ZipFile zip;

                try
                {
                    zip = new ZipFile(zipFilename);
                }
                catch (ZipException)
                {
                    Logging.Entry("Exception in file: " + zipFilename);

                    var fi = new FileInfo(zipFilename);
                    // Small files that fail to open as zips are read as text, so a server error
                    // page or JSON message can be logged. The original ZipException is then
                    // rethrown.
                    if (fi.Length < 10000)
                    {
                        string text = File.ReadAllText(zipFilename);
                        if (text.StartsWith("{"))
                        {
                            // It's a JSON response
                            Logging.Entry("The response was JSON: " + text);
                        }
                        else if (text.TrimStart().StartsWith("<"))
                        {
                            int index = text.IndexOf("<div>");
                            if (index >= 0)
                            {
                                text = text.Substring(index);
                                int endIndex = text.IndexOf("</div>");
                                if (endIndex > 0)
                                {
                                    // The 6 added characters keep the closing "</div>" tag in the
                                    // logged text.
                                    text = text.Substring(0, endIndex + 6);
                                    Logging.Entry("The response was HTML: " + text);
                                }
                            }
                        }
                    }

                    throw;
                }

                foreach (ZipEntry entry in zip)
                {
                    // Append mode adds to an existing file of the same name rather than replacing
                    // it, unlike DownloadPdfFiles, which deletes and recreates.
                    using (FileStream stream = new FileStream(GetEntryPath(folder, entry.Name), FileMode.Append, FileAccess.Write, FileShare.None))
                    {
                        using (Stream inputStream = zip.GetInputStream(entry))
                        {
                            byte[] buffer = new byte[4096];
                            int numRead = 0;
                            do
                            {
                                numRead = inputStream.Read(buffer, 0, buffer.Length);
                                if (numRead > 0)
                                {
                                    stream.Write(buffer, 0, numRead);
                                }
                            } while (numRead > 0);
                        }
                    }

                    // This is an iterator, so nothing runs until the caller enumerates it, and
                    // lockObj stays held across each yield until enumeration finishes or is
                    // disposed.
                    yield return entry.Name;
                }
                zip.Close();

                try
                {
                    if (File.Exists(zipFilename))
                    {
                        File.Delete(zipFilename);
                    }
                }
                catch (IOException)
                {
                    // This can throw an exception if the file is in use.  Ignore the failure since we have copied the files.
                }
            }
        }

        private void web_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            completeEvent.Set();
        }

        private static string GetEntryPath(string folder, string entryName)
        {
            string targetPath = Path.Combine(folder, entryName);
            // An empty or null folder means the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            // Rejects any entry whose full path falls outside the target folder, such as names
            // containing "..". The trailing separator stops "C:\out" from matching "C:\outer\x".
            if (!Path.GetFullPath(targetPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new WebSiteException("Invalid file name in downloaded archive: " + entryName);
            return targetPath;
        }

        public bool IsNewFileToProcess(byte[] upload, Stream download)
        {
            // The lock here prevents us from trying to process more than one file at once
            lock (lockObj)
            {
                exception = null;

                try
                {
                    // A null or empty upload skips the fragment upload and only asks the server
                    // via ProcessFile.
                    if (upload != null && upload.Length > 0)
                    {
                        int count = (int)Math.Ceiling((decimal)upload.Length / Settings.SplitFragmentSize);
                        for (int i = 0; i < count; i++)
                        {
                            web.Dispose();
                            web = new WebClient() { Proxy = web.Proxy };

                            byte[] fragment = new byte[Math.Min(Settings.SplitFragmentSize, upload.Length - (i * Settings.SplitFragmentSize))];
                            Buffer.BlockCopy(upload, i * Settings.SplitFragmentSize, fragment, 0, fragment.Length);

                            if (i == 0)
                            {
                                responseRaw = web.UploadData(new Uri(baseURL + string.Format("ProcessFileFirst?sessionID={0}&currentFragment={1}&totalFragments={2}&fragmentSize={3}&totalSize={4}",
                                    HttpUtility.UrlEncode(sessionID), i + 1, count, Settings.SplitFragmentSize, upload.Length)), "POST", fragment);
                            }
                            else
                            {
                                responseRaw = web.UploadData(new Uri(baseURL + string.Format("ProcessFileNext?sessionID={0}&currentFragment={1}",
                                HttpUtility.UrlEncode(sessionID), i + 1)), "POST", fragment);
                            }
                        }
                    }
                    else
                    {
                        responseRaw = web.DownloadData(new Uri(baseURL + "ProcessFile?sessionID=" + HttpUtility.UrlEncode(sessionID)));
                    }
                }
                catch (Exception exc)
                {
                    responseRaw = null;
                    exception = exc;
                }

                if (exception != null)
                    throw exception;

                // A reply starting with '{' is a JSON status message, and an empty one is unknown.
                // Anything else is treated as file content and copied to the download stream.
                if (responseRaw.Length == 0 || responseRaw[0] == '{')
                {
                    // This is a JSON response
                    var checkResponse = System.Text.Encoding.UTF8.GetString(responseRaw);
                    string pattern = @"\""status\""\:\""([^\""]+)\""";
                    var match = System.Text.RegularExpressions.Regex.Match(checkResponse, pattern);
                    if (match.Success)
                    {
                        var status = match.Groups[1].Value;
                        // "Partial Data" counts as success: no file is returned, but no error is
                        // raised either.
                        if (status == "Success" || status == "Partial Data")
                            return false;

                        // Grab additional message
                        string bad_pattern = @"\""message\""\:\""([^\""]+)\""";
                        var badmatch = System.Text.RegularExpressions.Regex.Match(checkResponse, bad_pattern);
                        if (badmatch.Success)
                            throw new WebSiteException(badmatch.Groups[1].Value);
                            
                        // Exception with no message?
                        throw new WebSiteException("An unknown error occured while processing the ProcessFile request!");
                    }
                    else
                        throw new InvalidDataException("The reponse to the ProcessFile Query was unknown!");
                }
                else
                {
                    download.Write(responseRaw, 0, responseRaw.Length);
                    return true;
                }
            }
        }

        public IEnumerable<string> DownloadPdfFiles(string folder)
        {
            // The lock here prevents us from trying to download more than one zip at once
            lock (lockObj)
            {
                // First we need to download the files into a zip file, so that we can get the
                // entire stream of data as a zip file instead of doing a binary stream in an unsafe manner
                // Also save the path here for later unzipping and saving
                string zipFilename = Path.GetTempFileName();

                try
                {
                    if (File.Exists(zipFilename))
                    {
                        File.Delete(zipFilename);
                    }

                    completeEvent.Reset();

                    web.DownloadFileCompleted += new AsyncCompletedEventHandler(web_DownloadFileCompleted);
                    web.DownloadFileAsync(new Uri(baseURL + "DownloadPdfFiles?sessionID=" + HttpUtility.UrlEncode(sessionID)), zipFilename);

                    completeEvent.WaitOne();
                    web.DownloadFileCompleted -= new AsyncCompletedEventHandler(web_DownloadFileCompleted);

                    using (var zip = new ZipFile(zipFilename))
                    {
                        foreach (ZipEntry entry in zip)
                        {
                            string targetFile = GetEntryPath(folder, entry.Name);

                            // Ensure we can get the file without an exception
                            if (File.Exists(targetFile))
                            {
                                File.Delete(targetFile);
                            }

                            using (FileStream stream = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                using (Stream inputStream = zip.GetInputStream(entry))
                                {
                                    byte[] buffer = new byte[4096];
                                    int numRead = 0;
                                    do
                                    {
                                        numRead = inputStream.Read(buffer, 0, buffer.Length);
                                        if (numRead > 0)
                                        {
                                            stream.Write(buffer, 0, numRead);
                                        }
                                    } while (numRead > 0);
                                }
                            }

                            // Update LOCAL file's date and time to match the REMOTE file's date and time, so the app can check them later
                            if (entry.DateTime > new DateTime(2000, 1, 1))
                            {
                                // We have a date line, so set it
                                File.SetLastWriteTime(targetFile, entry.DateTime);
                            }

                            yield return entry.Name;
                        }
                    }
                }
                finally
                {
                    try
                    {
                        // Cleanup
                        if (File.Exists(zipFilename))
                        {
                            File.Delete(zipFilename);
                        }
                    }
                    catch (IOException)
                    {
                        // This can throw an exception if the file is in use.  Ignore the failure since we have copied the files.
                    }
                }
            }
        }

        public string GetUploadRequest()
        {
            return web.DownloadString(baseURL + "GetUploadRequest?sessionID=" + HttpUtility.UrlEncode(sessionID));
        }

        public WebSiteInternalLogs GetLogEntries(DateTime fromDateTime)
        {
            // This method queries the most recent log entries
            var remoteResponse = web.DownloadString(baseURL + "GetLogEntries?sessionID=" + HttpUtility.UrlEncode(sessionID) +
                   "&fromDateTime=" + HttpUtility.UrlEncode(fromDateTime.ToString("o")));

            try
            {
                var response = JsonConvert.DeserializeObject<WebSiteInternalLogs>(remoteResponse);

                if (response.status == "Success")
                    return response;
                else
                    throw new WebSiteException(response.message);
            }
            catch (JsonReaderException jsonException)
            {
                var titleTagMatch = System.Text.RegularExpressions.Regex.Match(remoteResponse, @"\<TITLE\>(.*)\<\/TITLE\>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (titleTagMatch.Success)
                    throw new WebSiteException(titleTagMatch.Groups[1].Value, jsonException);
                else
                    throw new WebSiteException(jsonException.Message, jsonException);

            }
        }

        /// <summary>
        /// Releases a thread blocked in WaitOne in DownloadFiles or DownloadPdfFiles. The status
        /// set here is not read by those download paths.
        /// </summary>
        public void Abort()
        {
            // The other thread is stuck waiting for an event, so just trigger it
            responseObj = new WebSiteInternal() { status = "Failed", message = "Aborted" };
            completeEvent.Set();
        }

        public bool IsValid
        {
            get
            {
                return sessionID != null;
            }
        }

        // Prevent multiple uploads from the same source since we might have our background thread and we abort it therefore we would have no lock
        private static object uploadLock = new object();

        public void BeginUploadAsync()
        {
            // Don't try to upload again if we are already doing so in the calling thread
            if (!Monitor.TryEnter(uploadLock))
            {
                return;
            }

            try
            {
                string tempFile = Settings.LogFile;

                // Don't upload if the upload is not yet created
                if (!File.Exists(tempFile))
                {
                    return;
                }

                byte[] upload_data;

                // First we need to open in a streaming mode so that the file isn't freaked out
                // because it is written to elsewhere.
                {
                    // ReadWrite sharing lets the logger keep the file open and writing while it is
                    // read here.
                    using (var stream = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var destStream = new MemoryStream())
                        {
                            // leaveOpen keeps destStream usable after the gzip stream is disposed.
                            // Disposing first writes the gzip footer, so ToArray must come after
                            // this block.
                            using (var gzipper = new System.IO.Compression.GZipStream(destStream, System.IO.Compression.CompressionMode.Compress, true))
                            {
                                stream.CopyTo(gzipper);
                            }

                            upload_data = destStream.ToArray();
                        }
                    }
                }

                // Now upload it
                WebClient clientForLog = new WebClient() { Proxy = web.Proxy };
                // The call returns before the upload finishes; the client is disposed when it does.
                clientForLog.UploadDataCompleted += (sender, e) => clientForLog.Dispose();
                clientForLog.UploadDataAsync(new Uri(baseURL + "UploadLog?sessionID=" + HttpUtility.UrlEncode(sessionID)), "POST", upload_data);
            }
            finally
            {
                Monitor.Exit(uploadLock);
            }
        }
    }
}
