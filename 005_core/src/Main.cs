/*
 * Performs one HTTP download described by a ParseData and turns the outcome into a single result
 * string, optional bytes, a response code, cookies and an error text. The outer singleton only
 * forwards to the static ResourceExecutorZL.DownloadDirectly, which creates a fresh executor per
 * call, stores the request data on it and runs Execute either on the calling thread or through a
 * polling wrapper on another thread. The executor fields are filled during execution and read back
 * afterwards to build the out values. Helper methods derive a local file name for downloaded
 * content from a response header or from the target URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Global;
using Global.Browser;
using Global.FileSystem;
using NLog;
using CyneRex.EventArguments.TrafficMonitor;

namespace HttpExecutor
{
    public sealed partial class ResourceExecutorZennoLib : IResourceExecutor
    {
        /// <summary>
        /// Shared stateless entry point; each call still builds its own ResourceExecutorZL, so
        /// calls do not share per-request state through this instance.
        /// </summary>
        public static readonly ResourceExecutorZennoLib Instance = new ResourceExecutorZennoLib();

        /// <summary>
        /// Passes every argument unchanged to the nested static DownloadDirectly, including the
        /// defaults for threading, check function and multipart handling.
        /// </summary>
        public void DownloadDirectly(ParseData data, out string result, out byte[] bytes, out int respCode, out bool timeoutExpired, out string cookie, out string error, bool needThread = false, bool needDoEvents = false, Func<bool> checkFunc = null, bool useLegacyMultipartHandler = true)
        {
            ResourceExecutorZL.DownloadDirectly(data, out result, out bytes, out respCode, out timeoutExpired, out cookie, out error, needThread, needDoEvents, checkFunc, useLegacyMultipartHandler);
        }

        public sealed partial class ResourceExecutorZL
        {
            public delegate void AsyncMethodCaller();

            /// <summary>
            /// Matches the ExecuteThread signature so DownloadDirectly can start it with
            /// BeginInvoke and poll the returned IAsyncResult.
            /// </summary>
            public delegate void AsyncMethodCallerThread(bool needDoEvents, DownloadCheck checkFunc);

            /// <summary>
            /// Wraps the caller's Func&lt;bool&gt;; a true result makes ExecuteThread stop waiting
            /// early.
            /// </summary>
            public delegate bool DownloadCheck();

            private static readonly Logger NormalLog = LogManager.GetCurrentClassLogger();

            private static readonly HttpLogger HttpLog = new HttpLogger();

            /// <summary>
            /// Set once in the static constructor and shared by every instance.
            /// </summary>
            private static readonly bool GlobalSaveLog;

            private bool _isError;

            private ParseData _data;

            private byte[] _resultBytes;

            public string TmpResultPath;

            /// <summary>
            /// Despite its name, DownloadDirectly copies this buffer into ResultBytes for the
            /// byte-returning response types.
            /// </summary>
            private byte[] _resultCookie;

            private static readonly FileHelper _fileHelper = new FileHelper();

            /// <summary>
            /// Reset by ExecuteThread before the worker starts; ExecuteThread waits until it turns
            /// true.
            /// </summary>
            private bool done;

            private DateTime _start;

            internal bool useLegacyMultipart;

            private static volatile int _instanceCounter;

            /// <summary>
            /// Loaded once from settings in the static constructor; stays false when no settings
            /// object exists.
            /// </summary>
            private static bool abortOnTimeout;

            private int _responseCode;

            private string _resultHeader;

            private string _resultString;

            private string _resultPath;

            private string _resultError;

            /// <summary>
            /// Collected per instance and joined on demand by ResultCookie.
            /// </summary>
            private readonly List<string> cookies;

            /// <summary>
            /// Patterns are resolved and compiled once when the type is first used, then shared by
            /// all instances.
            /// </summary>
            private static readonly Regex contentTypeCharsetRegex = new Regex(StringResolver.GetString(-1651904404));

            private static readonly Regex metaCharsetRegex = new Regex(StringResolver.GetString(-1651904439));

            private static readonly Regex headerLineRegex = new Regex(StringResolver.GetString(-1651904469));

            private static readonly Regex statusLineRegex = new Regex(StringResolver.GetString(-1651904511));

            private static readonly Regex setCookieRegex = new Regex(StringResolver.GetString(-1651903533));

            private static readonly Regex urlRootRegex = new Regex(StringResolver.GetString(-1651903567));

            static ResourceExecutorZL()
            {
                // With a settings object the flag comes from ReadSetting; without one it falls
                // back to true.
                if (GlobalSettings.Settings != null)
                {
                    GlobalSaveLog = GlobalSettings.Settings.ReadSetting<bool>(StringResolver.GetString(-1651903454), StringResolver.GetString(-1651903582), StringResolver.GetString(-1651903576), false, false);
                }
                else
                {
                    GlobalSaveLog = true;
                }
                if (GlobalSettings.Settings != null)
                {
                    abortOnTimeout = GlobalSettings.Settings.ReadSetting<bool>(StringResolver.GetString(-1651903454), StringResolver.GetString(-1651903472), StringResolver.GetString(-1651903459), true, false);
                }
                // Replaces the process-wide ServicePointManager callback, so it affects every
                // ServicePointManager-based request in the AppDomain, not only those made here; a
                // certificate is accepted only when the validation reported no policy errors.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                });
            }

            public ResourceExecutorZL()
            {
                // Resolved once per instance at construction; ResultCookie itself joins with a
                // separately resolved string.
                this.cookieDelimiter = StringResolver.GetString(-1651903590);
                this.useLegacyMultipart = true;
                this.cookies = new List<string>();
            }

            public bool IsError
            {
                get
                {
                    return this._isError;
                }
                private set
                {
                    this._isError = value;
                }
            }

            public ParseData Data
            {
                get
                {
                    return this._data;
                }
                set
                {
                    this._data = value;
                }
            }

            public byte[] ResultBytes
            {
                get
                {
                    return this._resultBytes;
                }
                private set
                {
                    this._resultBytes = value;
                }
            }

            /// <summary>
            /// Exposes the raw buffer reference; DownloadDirectly copies it with ToArray before
            /// using it as the returned bytes.
            /// </summary>
            private byte[] GetResultCookieBytes()
            {
                return this._resultCookie;
            }

            private void SetResultCookieBytes(byte[] value)
            {
                this._resultCookie = value;
            }

            public int ResponseCode
            {
                get
                {
                    return this._responseCode;
                }
                set
                {
                    this._responseCode = value;
                }
            }

            public string ResultHeader
            {
                get
                {
                    return this._resultHeader;
                }
                set
                {
                    this._resultHeader = value;
                }
            }

            public string ResultString
            {
                get
                {
                    return this._resultString;
                }
                set
                {
                    this._resultString = value;
                }
            }

            public string ResultPath
            {
                get
                {
                    return this._resultPath;
                }
                set
                {
                    this._resultPath = value;
                }
            }

            public string ResultError
            {
                get
                {
                    return this._resultError;
                }
                set
                {
                    this._resultError = value;
                }
            }

            /// <summary>
            /// Rebuilt on every read by joining the collected cookies with a resolved separator,
            /// which is placed only between entries; an empty list yields an empty string.
            /// </summary>
            public string ResultCookie
            {
                get
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (string cookie in this.cookies)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append(StringResolver.GetString(-1651903610));
                        }
                        stringBuilder.Append(cookie);
                    }
                    return stringBuilder.ToString();
                }
            }

            /// <summary>
            /// Both traffic hooks forward to the shared TrafficNotifier singleton together with the
            /// request data.
            /// </summary>
            protected void OnRequestTraffic(RequestNotifyEventArgs args, ParseData data)
            {
                TrafficNotifier.Instance.NotifyRequest(args, data);
            }

            protected void OnResponseTraffic(ResponseNotifyEventArgs args, ParseData data)
            {
                TrafficNotifier.Instance.NotifyResponse(args, data);
            }

            /// <summary>
            /// Builds the out values from one fresh executor. Every path assigns every out
            /// parameter, and any exception thrown inside the try is turned into empty results with
            /// the exception message as error.
            /// </summary>
            public static void DownloadDirectly(ParseData data, out string result, out byte[] bytes, out int respCode, out bool timeoutExpired, out string cookie, out string error, bool needThread = false, bool needDoEvents = false, Func<bool> fCheckFunc = null, bool useLegacyMultipartHandler = true)
            {
                ResourceExecutorZL resourceExecutorZL = null;
                DownloadCheck downloadCheck = null;
                if (fCheckFunc != null)
                {
                    // Adapts the Func<bool> to the DownloadCheck delegate type that ExecuteThread
                    // expects; it stays null when no check was given.
                    downloadCheck = new DownloadCheck(fCheckFunc.Invoke);
                }
                try
                {
                    timeoutExpired = false;
                    resourceExecutorZL = new ResourceExecutorZL();
                    resourceExecutorZL.Data = data;
                    // Must be set before execution starts, since the executor reads this flag
                    // while building the request.
                    resourceExecutorZL.useLegacyMultipart = useLegacyMultipartHandler;
                    if (needThread)
                    {
                        AsyncMethodCallerThread asyncMethodCallerThread = new AsyncMethodCallerThread(resourceExecutorZL.ExecuteThread);
                        // Runs ExecuteThread asynchronously through the delegate, so the calling
                        // thread can keep watching the abort flag while the download proceeds.
                        IAsyncResult asyncResult = asyncMethodCallerThread.BeginInvoke(needDoEvents, downloadCheck, null, null);
                        while (!asyncResult.IsCompleted)
                        {
                            // Polls every 50 ms; once Data.IsAborted turns true the loop exits
                            // without waiting for the worker to finish.
                            Thread.Sleep(50);
                            timeoutExpired = resourceExecutorZL.Data.IsAborted;
                            if (timeoutExpired)
                            {
                                break;
                            }
                        }
                        // EndInvoke is skipped after an abort so the caller is not blocked;
                        // results are then read from whatever the executor holds at that moment.
                        if (!timeoutExpired)
                        {
                            asyncMethodCallerThread.EndInvoke(asyncResult);
                        }
                    }
                    else
                    {
                        // Synchronous path: the abort flag is sampled only once, after Execute
                        // returns.
                        resourceExecutorZL.Execute();
                        timeoutExpired = resourceExecutorZL.Data.IsAborted;
                    }
                    // Results count only when there is no error and at least one of header, body
                    // text or file path is non-empty; otherwise the else branch returns empty
                    // values and a code of 0.
                    if (!resourceExecutorZL.IsError && (!string.IsNullOrEmpty(resourceExecutorZL.ResultHeader) || !string.IsNullOrEmpty(resourceExecutorZL.ResultString) || !string.IsNullOrEmpty(resourceExecutorZL.ResultPath)))
                    {
                        // Chooses how to combine the parts: RESPONSE_FILE returns just the path,
                        // RESPONSE_BYPATH returns header, separator and path, and any other type
                        // returns the body text, prefixed by header and separator only when a
                        // header exists.
                        switch (resourceExecutorZL.Data.Responce)
                        {
                            case ParseData.EnumResponceType.RESPONSE_FILE:
                                result = resourceExecutorZL.ResultPath;
                                break;
                            case ParseData.EnumResponceType.RESPONSE_BYPATH:
                                result = resourceExecutorZL.ResultHeader + StringResolver.GetString(-1651903209) + resourceExecutorZL.ResultPath;
                                break;
                            default:
                                result = (string.IsNullOrEmpty(resourceExecutorZL.ResultHeader) ? resourceExecutorZL.ResultString : (resourceExecutorZL.ResultHeader + StringResolver.GetString(-1651903209) + resourceExecutorZL.ResultString));
                                break;
                        }
                        // Only reached on the success path; response types other than the three
                        // listed keep ResultBytes as the executor left it.
                        if (data.NeedReturnResultBytes)
                        {
                            switch (resourceExecutorZL.Data.Responce)
                            {
                                case ParseData.EnumResponceType.RESPONSE_GENERALBYTES:
                                case ParseData.EnumResponceType.RESPONSE_BYPATH:
                                    // Returns a copy of the buffer stored through
                                    // SetResultCookieBytes in place of the existing result bytes.
                                    resourceExecutorZL.ResultBytes = resourceExecutorZL.GetResultCookieBytes().ToArray();
                                    break;
                                case ParseData.EnumResponceType.RESPONSE_LETTERANDBYTES:
                                    // Concatenation order is stored buffer, then the ASCII-encoded
                                    // separator, then the existing result bytes, copied into a new
                                    // array.
                                    resourceExecutorZL.ResultBytes = resourceExecutorZL.GetResultCookieBytes().Concat(Encoding.ASCII.GetBytes(StringResolver.GetString(-1651903209))).Concat(resourceExecutorZL.ResultBytes).ToArray();
                                    break;
                            }
                        }
                        bytes = resourceExecutorZL.ResultBytes;
                        respCode = resourceExecutorZL.ResponseCode;
                        // On success the cookie is null unless requested; on the empty and failure
                        // paths it is string.Empty instead.
                        cookie = (data.NeedReturnResultCookie ? resourceExecutorZL.ResultCookie : null);
                    }
                    else
                    {
                        result = string.Empty;
                        bytes = null;
                        respCode = 0;
                        cookie = string.Empty;
                    }
                    // The error text is passed back even on the success path, so a non-empty error
                    // can accompany a result.
                    error = resourceExecutorZL.ResultError;
                }
                catch (Exception ex)
                {
                    // A null data argument is reported as an expired timeout as well as an aborted
                    // request.
                    timeoutExpired = (data == null || data.IsAborted);
                    result = string.Empty;
                    bytes = null;
                    respCode = 0;
                    cookie = string.Empty;
                    error = ex.Message;
                }
            }

            /// <summary>
            /// Starts Execute on a new dedicated thread and blocks until the done field becomes
            /// true or checkFunc returns true. The loop sleeps 50 ms with needDoEvents and 15 ms
            /// without; breaking out early does not stop the worker thread.
            /// </summary>
            public void ExecuteThread(bool needDoEvents = false, DownloadCheck checkFunc = null)
            {
                this.done = false;
                new Thread(new ThreadStart(this.Execute)).Start();
                int interval = needDoEvents ? 50 : 15;
                while (!this.done)
                {
                    Thread.Sleep(interval);
                    if (checkFunc != null && checkFunc())
                    {
                        break;
                    }
                }
            }

            /// <summary>
            /// Joins the messages of the whole InnerException chain: for one inner exception the
            /// result is the outer message, a line break, the resolved separator line, then the
            /// inner message.
            /// </summary>
            private string GetFullMessage(Exception ex)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(ex.Message);
                while (ex.InnerException != null)
                {
                    stringBuilder.AppendLine();
                    ex = ex.InnerException;
                    stringBuilder.AppendLine(StringResolver.GetString(-1651902257));
                    stringBuilder.Append(ex.Message);
                }
                return stringBuilder.ToString();
            }

            /// <summary>
            /// Runs the parameterless Execute countOfTry times in sequence without checking results
            /// between runs; zero or a negative count runs nothing.
            /// </summary>
            public void Execute(int countOfTry)
            {
                for (int i = 0; i < countOfTry; i++)
                {
                    this.Execute();
                }
            }

            /// <summary>
            /// Deletes every occurrence of twelve resolved strings, one after another, from the
            /// given name; the order of the calls does not matter because each replacement only
            /// removes text.
            /// </summary>
            private string FixName(string s)
            {
                return s.Replace(StringResolver.GetString(-1651900497), string.Empty).Replace(StringResolver.GetString(-1651904119), string.Empty).Replace(StringResolver.GetString(-1651903704), string.Empty).Replace(StringResolver.GetString(-1651900521), string.Empty).Replace(StringResolver.GetString(-1651900513), string.Empty).Replace(StringResolver.GetString(-1651900537), string.Empty).Replace(StringResolver.GetString(-1651900529), string.Empty).Replace(StringResolver.GetString(-1651902985), string.Empty).Replace(StringResolver.GetString(-1651900553), string.Empty).Replace(StringResolver.GetString(-1651903193), string.Empty).Replace(StringResolver.GetString(-1651903209), string.Empty).Replace(StringResolver.GetString(-1651903185), string.Empty);
            }

            /// <summary>
            /// Prefers a file name taken from the header; if none is found it may still take an
            /// extension from a MIME-type match and then falls back to the URL-based name in
            /// CreateFullPath.
            /// </summary>
            private string GetPathFromHeader()
            {
                string defaultFolderForDownloads = this.GetDefaultFolderForDownloads();
                string filePath = string.Empty;
                string ext = string.Empty;
                bool nameFromHeader = false;
                if (!string.IsNullOrEmpty(this.ResultHeader))
                {
                    // Matching runs on a lower-cased copy, so a name taken from the header ends up
                    // lower-case as well.
                    string header = this.ResultHeader.ToLowerInvariant();
                    if (header.Contains(StringResolver.GetString(-1651900545)))
                    {
                        Regex regex = new Regex(StringResolver.GetString(-1651900587));
                        Match match = regex.Match(header);
                        if (match.Success)
                        {
                            // The match value is cleaned with FixName and put under the downloads
                            // folder; nameFromHeader makes CreateFullPath keep this path instead
                            // of building one from the URL.
                            filePath = this.FixName(match.Value);
                            filePath = defaultFolderForDownloads + filePath;
                            nameFromHeader = true;
                        }
                    }
                    else if (header.Contains(StringResolver.GetString(-1651900679)))
                    {
                        Regex regex2 = new Regex(StringResolver.GetString(-1651900690));
                        MatchCollection matchCollection = regex2.Matches(header);
                        if (matchCollection.Count > 0)
                        {
                            // Only the last match in the header is used when several are present.
                            Match match2 = matchCollection[matchCollection.Count - 1];
                            if (match2.Success)
                            {
                                string[] mimeType = match2.Value.Trim().Split(new string[] { StringResolver.GetString(-1651904119) }, StringSplitOptions.RemoveEmptyEntries);
                                // The match must split into exactly two parts: the first selects
                                // the list in FileExtensions.Extensions and the second must equal
                                // a tuple's Item1 for its Item2 to become the extension; otherwise
                                // the extension stays empty.
                                if (mimeType.Length == 2 && FileExtensions.Extensions.ContainsKey(mimeType[0]))
                                {
                                    Tuple<string, string> tuple = FileExtensions.Extensions[mimeType[0]].Find((Tuple<string, string> m) => m.Item1.Equals(mimeType[1]));
                                    if (tuple != null)
                                    {
                                        ext = tuple.Item2;
                                    }
                                }
                            }
                        }
                    }
                }
                return this.CreateFullPath(nameFromHeader, ext, filePath, defaultFolderForDownloads, false);
            }

            /// <summary>
            /// Always builds the name from the URL and forces the resolved extension onto it, even
            /// if the name already contains a dot-like marker.
            /// </summary>
            private string GetPathFromUrl()
            {
                string defaultFolderForDownloads = this.GetDefaultFolderForDownloads();
                return this.CreateFullPath(false, StringResolver.GetString(-1651900759), string.Empty, defaultFolderForDownloads, true);
            }

            /// <summary>
            /// Uses the system temp path unless the request supplies DownloadsPath, guarantees the
            /// resolved trailing separator, and creates the folder if missing, so later code can
            /// append a file name directly.
            /// </summary>
            private string GetDefaultFolderForDownloads()
            {
                string folder = Path.GetTempPath();
                if (!string.IsNullOrEmpty(this.Data.DownloadsPath))
                {
                    folder = this.Data.DownloadsPath;
                }
                if (!folder.EndsWith(StringResolver.GetString(-1651900497)))
                {
                    folder += StringResolver.GetString(-1651900497);
                }
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return folder;
            }

            /// <summary>
            /// With nameFromHeader the given filePath is passed through unchanged; otherwise a name
            /// is derived from the target URL. Either way the final path comes from
            /// FileHelper.CreatePath.
            /// </summary>
            private string CreateFullPath(bool nameFromHeader, string ext, string filePath, string folder, bool needForce = false)
            {
                if (!nameFromHeader)
                {
                    // A TargetAddress that is not a valid absolute URI makes the Uri constructor
                    // throw, which DownloadDirectly turns into an error result.
                    Uri uri = new Uri(this.Data.TargetAddress);
                    string lastSegment = uri.Segments.LastOrDefault();
                    string fileName = lastSegment;
                    // An empty last segment, or one equal to the resolved marker, makes the whole
                    // target address the name source, which FixName then strips.
                    if (string.IsNullOrEmpty(lastSegment) || lastSegment == StringResolver.GetString(-1651904119))
                    {
                        fileName = this.Data.TargetAddress;
                    }
                    fileName = this.FixName(HttpUtility.UrlDecode(fileName));
                    if (lastSegment == StringResolver.GetString(-1651904119))
                    {
                        fileName = fileName.Replace(StringResolver.GetString(-1651900775), string.Empty);
                    }
                    // The extension is appended only when the name lacks the resolved marker,
                    // unless needForce asks for it regardless.
                    if (!fileName.Contains(StringResolver.GetString(-1651900775)) || needForce)
                    {
                        fileName += ext;
                    }
                    filePath = folder + fileName;
                    // Long paths are cut from the front of the file name so the end is kept: for a
                    // 300-character path, Substring(41) drops 41 leading characters of the name
                    // and the new path is 259 characters long.
                    if (filePath.Length >= 260)
                    {
                        fileName = fileName.Substring(filePath.Length - 259);
                        filePath = folder + fileName;
                    }
                }
                return _fileHelper.CreatePath(filePath, folder, StringResolver.GetString(-1651900799), 255);
            }

            /// <summary>
            /// Applies five fixed replacements in order; null, empty or whitespace-only input is
            /// returned unchanged.
            /// </summary>
            private static string FixNameSearcher(string f)
            {
                if (!string.IsNullOrWhiteSpace(f))
                {
                    f = f.Replace(StringResolver.GetString(-1651900788), StringResolver.GetString(-1651900808)).Replace(StringResolver.GetString(-1651900832), StringResolver.GetString(-1651900845)).Replace(StringResolver.GetString(-1651900837), StringResolver.GetString(-1651902985)).Replace(StringResolver.GetString(-1651900858), StringResolver.GetString(-1651900537)).Replace(StringResolver.GetString(-1651900877), StringResolver.GetString(-1651900529));
                }
                return f;
            }

            private readonly string cookieDelimiter;
        }
    }

    /// <summary>
    /// Contract for the single-call download used by ResourceExecutorZennoLib; implementations
    /// return every result through out parameters.
    /// </summary>
    public interface IResourceExecutor
    {
        void DownloadDirectly(ParseData data, out string result, out byte[] bytes, out int respCode, out bool timeoutExpired, out string cookie, out string error, bool needThread = false, bool needDoEvents = false, Func<bool> checkFunc = null, bool useLegacyMultipartHandler = true);
    }
}
