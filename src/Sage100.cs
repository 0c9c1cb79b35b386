/*
 * Runs one sync session: it opens a web site session and, for each gzipped JSON batch of requests
 * it receives, decodes the requests and carries each one out. Most requests are late-bound calls
 * on COM objects; the rest are setting or file-time lookups. The replies are gzipped as JSON and
 * handed to the next loop test. A shared dictionary of stored variables is filled at start and by
 * requests that name a store key. It supplies the objects and arguments that later requests refer
 * to, and its COM objects are released when the run ends. Run drives the loop, processRequest
 * prepares arguments and handles loops and storing, and processCall performs one call and checks
 * its return value.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using Newtonsoft.Json;
using static WebSite.Sage100.SageCommon;

namespace SeldaTia
{
    public static class Sage100
    {
        /// <summary>
        /// Named values shared by every request in a run. Keys come from the start-up entries and
        /// from request store names. Requests reach the values through their obj name or through
        /// "STORED:key" arguments.
        /// </summary>
        private static Dictionary<string, object> storedVariables;
        /// <summary>
        /// Set by Run and disposed when its using block ends.
        /// </summary>
        private static WebSite site;

        /// <summary>
        /// IgnoreCase lets request names match member names in any letter case.
        /// </summary>
        private const BindingFlags m_flgMethod = BindingFlags.IgnoreCase | BindingFlags.Static |
            BindingFlags.Public | BindingFlags.InvokeMethod;
        private const BindingFlags m_flgGetProperty = BindingFlags.IgnoreCase | BindingFlags.Static |
            BindingFlags.Public | BindingFlags.GetProperty;
        private const BindingFlags m_flgSetProperty = BindingFlags.IgnoreCase | BindingFlags.Static |
            BindingFlags.Public | BindingFlags.SetProperty;

        /// <summary>
        /// True only when the SELDATIA environment variable equals DEBUG in any case. In that mode
        /// each request and reply batch is also written to disk.
        /// </summary>
        private static bool debugLogging = "DEBUG".Equals(Environment.GetEnvironmentVariable("SELDATIA"),
            StringComparison.InvariantCultureIgnoreCase);

        public static void Run()
        {
            // A fresh dictionary per run, so nothing stored in an earlier run can be reached.
            storedVariables = new Dictionary<string, object>();
            try
            {
                storedVariables["SageFolder"] = Settings.SageFolder;
                // With throwOnError set, an unregistered ProgID throws here, before the site is
                // opened. The finally block still runs over whatever has been stored.
                storedVariables["ProvideX"] = Activator.CreateInstance(Type.GetTypeFromProgID("ProvideX.Script", true));
                string debugDir = null;
                if (debugLogging)
                {
                    debugDir = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        @"Northwind Labs\Fusion\Debug");
                    if (!Directory.Exists(debugDir))
                    {
                        Directory.CreateDirectory(debugDir);
                    }
                }
                // Disposing the site after the loop ends the session even when a batch throws.
                using (site = new WebSite(Settings.AccessCode))
                {
                    site.BeginUploadAsync();
                    if (!string.IsNullOrEmpty(site.UserMessage)) Logging.EntryAndStatus(site.UserMessage);

                    byte[] gzippedReply = null;
                    MemoryStream responseStr = new MemoryStream();
                    // The previous pass's gzipped reply is passed in, and it is null on the first
                    // pass. The body then reads the batch from responseStr.
                    while (site.IsNewFileToProcess(gzippedReply, responseStr))
                    {
                        // Rewinds the stream so decompression starts at the first byte.
                        responseStr.Position = 0;
                        string replyJson;
                        // leaveOpen is true, so disposing the gzip reader leaves responseStr open;
                        // it is closed and replaced explicitly further down.
                        using (GZipStream gzipStream = new GZipStream(responseStr, CompressionMode.Decompress, true))
                        using (StreamReader reader = new StreamReader(gzipStream))
                        {
                            string json = reader.ReadToEnd();

                            SageRequests requests = JsonConvert.DeserializeObject<SageRequests>(json);

                            if (debugLogging)
                            {
                                // Files are named like 001.<fileid>_rq.json; a name that resolves
                                // outside debugDir yields null and nothing is written.
                                string debugFile = debugFilePath(debugDir, @"001." + requests.fileid + @"_rq.json");
                                if (debugFile != null) File.WriteAllText(debugFile, json);
                            }

                            SageReplies replies = new SageReplies();
                            replies.fileid = requests.fileid;
                            replies.replies = new List<SageReply>();
                            SageReply lastReply = null;
                            foreach (SageRequest request in requests.requests)
                            {
                                // Skips requests after a failure in the same section and
                                // subsection. Example: if request A in section S fails, a later
                                // request B in S is skipped. A request in section T runs, because
                                // lastReply stays A until a request runs. When the failed reply
                                // has null section and subSection, every remaining request is
                                // skipped.
                                if (lastReply == null || lastReply.exception == null ||
                                    lastReply.section != null && lastReply.section != request.section ||
                                    lastReply.subSection != null && lastReply.subSection != request.subSection)
                                {
                                    IEnumerable<SageReply> resps = processRequest(request);
                                    replies.replies.AddRange(resps);
                                    // processRequest adds at least one reply on every path, so
                                    // Last always has an element.
                                    lastReply = resps.Last();
                                }
                            }

                            replyJson = JsonConvert.SerializeObject(replies);

                            if (debugLogging)
                            {
                                string debugFile = debugFilePath(debugDir, @"001." + replies.fileid + @"_rs.json");
                                if (debugFile != null) File.WriteAllText(debugFile, replyJson);
                            }
                        }
                        using (MemoryStream gzippedStream = new MemoryStream())
                        {
                            // The inner usings must close before ToArray so the gzip footer is
                            // flushed. ToArray still works on the closed MemoryStream.
                            using (GZipStream gzipStream = new GZipStream(gzippedStream, CompressionMode.Compress))
                            using (StreamWriter writer = new StreamWriter(gzipStream))
                            {
                                writer.Write(replyJson);
                            }

                            gzippedReply = gzippedStream.ToArray();
                        }
                        // Replaced with an empty stream so the next batch is not appended after
                        // this one's bytes.
                        responseStr.Close();
                        responseStr = new MemoryStream();

                        Settings.LastSync = DateTime.Now;
                        Settings.SyncStatus = "Success";

                        if (!string.IsNullOrEmpty(site.UserMessage)) Logging.EntryAndStatus(site.UserMessage);
                    }
                }
            }
            finally
            {
                // Runs even when the loop throws. Each stored value that is a COM object is
                // released, in reverse enumeration order, and then the dictionary is emptied.
                foreach (var storedVariable in storedVariables.Reverse())
                {
                    object storedObj = storedVariable.Value;

                    if (storedObj != null && storedObj.GetType().IsCOMObject)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(storedObj);
                    }
                }
                storedVariables.Clear();
            }
        }

        /// <summary>
        /// Returns the resolved path, or null when fileName leads outside debugDir. The trailing
        /// separator stops a sibling such as C:\X\Debug2 from passing the prefix test for
        /// C:\X\Debug.
        /// </summary>
        private static string debugFilePath(string debugDir, string fileName)
        {
            string baseDir = Path.GetFullPath(debugDir).TrimEnd(Path.DirectorySeparatorChar) +
                Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) return null;
            return fullPath;
        }

        /// <summary>
        /// Marks every parameter as by-reference, so a late-bound COM call writes changed argument
        /// values back into the args array.
        /// </summary>
        public static System.Reflection.ParameterModifier GetParameterModifier(int parameterCount, bool initialValue)
        {
            System.Reflection.ParameterModifier pm = new System.Reflection.ParameterModifier(parameterCount);
            for (int i = 0; i < parameterCount; i++)
                pm[i] = initialValue;
            return pm;
        }

        /// <summary>
        /// Returns one reply for a plain request, or one per pass for a looped request. Failures
        /// are captured in reply.exception rather than thrown.
        /// </summary>
        private static IEnumerable<SageReply> processRequest(SageRequest request)
        {
            List<SageReply> replies = new List<SageReply>();

            SageReply reply = new SageReply();
            reply.section = request.section;
            reply.id = request.id;
            reply.typ = request.typ;
            reply.obj = request.obj;
            reply.name = request.name;
            reply.inputArgs = request.args;
            reply.recordId = request.recordId;
            reply.cmdid = request.cmdid;
            try
            {
                object m_object = null;

                // An obj name missing from storedVariables throws KeyNotFoundException, which the
                // catch below records on the reply.
                if (!string.IsNullOrEmpty(request.obj)) m_object = storedVariables[request.obj];

                object[] m_args = null;
                if (request.args != null)
                {
                    m_args = new object[request.args.Length];

                    for (int i = 0; i < m_args.Length; i++)
                    {
                        m_args[i] = request.args[i];
                        if (m_args[i] != null)
                        {
                            // Prefixed strings are converted: "STORED:key" becomes the stored
                            // value, and "INT:42" becomes 42. DOUBLE: and DECIMAL: parse with the
                            // current culture. An unknown key or a failed parse leaves the
                            // original string as the argument.
                            if (m_args[i] is string && ((string)m_args[i]).StartsWith("STORED:"))
                            {
                                string storedKey = ((string)m_args[i]).Substring("STORED:".Length);

                                if (storedVariables.ContainsKey(storedKey))
                                {
                                    m_args[i] = storedVariables[storedKey];
                                }
                            }
                            else if (m_args[i] is string && ((string)m_args[i]).StartsWith("INT:"))
                            {
                                int intValue;
                                if (int.TryParse(((string)m_args[i]).Substring("INT:".Length), out intValue))
                                {
                                    m_args[i] = intValue;
                                }
                            }
                            else if (m_args[i] is string && ((string)m_args[i]).StartsWith("DOUBLE:"))
                            {
                                double dblValue;
                                if (double.TryParse(((string)m_args[i]).Substring("DOUBLE:".Length), out dblValue))
                                {
                                    m_args[i] = dblValue;
                                }
                            }
                            else if (m_args[i] is string && ((string)m_args[i]).StartsWith("DECIMAL:"))
                            {
                                decimal decValue;
                                if (decimal.TryParse(((string)m_args[i]).Substring("DECIMAL:".Length), out decValue))
                                {
                                    m_args[i] = decValue;
                                }
                            }
                        }
                    }
                }

                // A request loops only when loopTest, nameNext and nameTest are all set; otherwise
                // it makes a single call.
                if (string.IsNullOrEmpty(request.loopTest) || string.IsNullOrEmpty(request.nameNext) ||
                    string.IsNullOrEmpty(request.nameTest))
                {
                    reply.result = processCall(reply, request.obj, m_object, m_args, request.name, request.typ,
                        request.success, request.failure);

                    if (request.typ == SageRequestTypes.Dispose) m_object = null;
                    replies.Add(reply);
                }
                else
                {
                    // Each pass calls the main member and records a reply with loopCounter 1, 2, 3
                    // and so on. It then calls nameNext and tests nameTest with no arguments, and
                    // repeats while the test result's string equals loopTest.
                    int loopCounter = 1;

                    do
                    {
                        reply.result = processCall(reply, request.obj, m_object, m_args, request.name, request.typ,
                            request.success, request.failure);

                        // Repeats the success check on the raw result for each pass.
                        if (!string.IsNullOrEmpty(request.success) && reply.result != null &&
                            reply.result.ToString() != request.success)
                        {
                            reply.exception = string.Format("Incorrect return value: {0}, should be {1}.\r\n{2}",
                                reply.result.ToString(), request.success, reply.ToString());
                        }

                        reply.loopCounter = loopCounter++;

                        replies.Add(reply);
                        // A fresh reply holds the nameNext and nameTest calls, so their return
                        // arguments and errors do not alter the reply just recorded.
                        reply = new SageReply();
                        reply.section = request.section;
                        reply.id = request.id;
                        reply.typ = request.typ;
                        reply.obj = request.obj;
                        reply.name = request.name;
                        reply.inputArgs = request.args;
                        reply.recordId = request.recordId;
                        reply.cmdid = request.cmdid;

                        processCall(reply, request.obj, m_object, null, request.nameNext, request.typNext, null,
                            null);
                    } while (processCall(reply, request.obj, m_object, null, request.nameTest, request.typTest,
                                 null, null).ToString() == request.loopTest);
                    // The reply made for the next pass is not added, so the last one added is stored
                    // and gets the error message below.
                    reply = replies.Last();
                }

                // For by-reference calls the first returned argument, already turned into a
                // string, is stored; otherwise the call result is stored. A looped request stores
                // the result of its last recorded pass.
                if (!string.IsNullOrEmpty(request.store))
                {
                    if (request.typ == SageRequestTypes.InvokeMethodByRef && reply.returnArgs != null &&
                        reply.returnArgs.Length > 0)
                    {
                        storedVariables[request.store] = reply.returnArgs[0];
                    }
                    else
                    {
                        storedVariables[request.store] = reply.result;
                    }
                }

                // After a call on any object other than the one stored as ProvideX, the object's
                // sLastErrorMsg property is read into the reply. Dispose, GetSetting and
                // GetFileInfo requests are excluded from this read.
                if (request.obj != "ProvideX" && request.typ != SageRequestTypes.Dispose &&
                    request.typ != SageRequestTypes.GetSetting && request.typ != SageRequestTypes.GetFileInfo)
                {
                    reply.lastErrorMsg = (string)m_object.GetType()
                        .InvokeMember("sLastErrorMsg", m_flgGetProperty, null, m_object, null);
                }
            }
            catch (Exception exc)
            {
                // The list is checked first so the reply is not listed twice when the failure
                // comes after it was added.
                reply.exception = exc.ToString();
                if (!replies.Contains(reply)) replies.Add(reply);
            }

            return replies;
        }

        /// <summary>
        /// Performs one call of the given type and records the arguments' final string values on
        /// the reply. It sets reply.exception when the result breaks the success or failure rule,
        /// and returns the raw result.
        /// </summary>
        private static object processCall(SageReply reply, string obj, object m_object,
            object[] args, string name, SageRequestTypes typ, string success, string failure)
        {
            object result = null;
            switch (typ)
            {
                case SageRequestTypes.InvokeMethodByRef:
                    // Each argument is marked by-reference, so the updated values land in args
                    // before returnArgs is built from them.
                    ParameterModifier[] parameterModifiers = new[] { GetParameterModifier(args.Length, true) };
                    result = m_object.GetType()
                        .InvokeMember(name, m_flgMethod, null, m_object, args, parameterModifiers, null, null);
                    break;
                case SageRequestTypes.InvokeMethod:
                    result = m_object.GetType().InvokeMember(name, m_flgMethod, null, m_object, args);
                    break;
                case SageRequestTypes.GetProperty:
                    result = m_object.GetType().InvokeMember(name, m_flgGetProperty, null, m_object, null);
                    break;
                case SageRequestTypes.SetProperty:
                    result = m_object.GetType().InvokeMember(name, m_flgSetProperty, null, m_object, args);
                    break;
                // Releases the COM object and removes its obj key, so later requests naming it
                // fail on lookup; the result stays null.
                case SageRequestTypes.Dispose:
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_object);
                    m_object = null;
                    storedVariables.Remove(obj);
                    break;
                case SageRequestTypes.GetSetting:
                    result = Settings.getRegValueAsString((string)args[0]);
                    break;
                case SageRequestTypes.GetFileInfo:
                    // Returns the file's last write time in UTC in the universal sortable format,
                    // which ends with Z.
                    result = File.GetLastWriteTimeUtc((string)args[0]).ToString("u");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("typ");
            }

            // Null arguments stay null; every other value is stored by its ToString text.
            if (args != null) reply.returnArgs = args.Select(m => m == null ? null : m.ToString()).ToArray();

            object resultvalue = result;

            // Negative int results are compared by their absolute value. For example, a result of
            // -1 passes a success value of "1", while the message still shows -1.
            if (resultvalue is int && (int)resultvalue < 0)
            {
                resultvalue = Math.Abs((int)resultvalue);
            }

            // A null result never fails the success test.
            if (!string.IsNullOrEmpty(success) && resultvalue != null && resultvalue.ToString() != success)
            {
                reply.exception = string.Format("Incorrect return value: {0}, should be {1}.\r\n{2}",
                    result.ToString(), success, reply.ToString());
            }

            // The failure rule is skipped when failure is "NULL:". Otherwise a result whose text
            // equals failure sets the exception, replacing any message set by the success check.
            if (!string.IsNullOrEmpty(failure) && failure != "NULL:" && resultvalue != null &&
                resultvalue.ToString() == failure)
            {
                reply.exception = string.Format("Incorrect return value: {0}, cannot be {1}.\r\n{2}",
                    result.ToString(), failure, reply.ToString());
            }

            return result;
        }
    }
}
