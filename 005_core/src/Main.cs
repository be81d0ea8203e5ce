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
        public static readonly ResourceExecutorZennoLib Instance = new ResourceExecutorZennoLib();

        public void DownloadDirectly(ParseData data, out string result, out byte[] bytes, out int respCode, out bool timeoutExpired, out string cookie, out string error, bool needThread = false, bool needDoEvents = false, Func<bool> checkFunc = null, bool useLegacyMultipartHandler = true)
        {
            ResourceExecutorZennoLib.ResourceExecutorZL.DownloadDirectly(data, out result, out bytes, out respCode, out timeoutExpired, out cookie, out error, needThread, needDoEvents, checkFunc, useLegacyMultipartHandler);
        }

        public sealed partial class ResourceExecutorZL
        {
            public delegate void AsyncMethodCaller();

            public delegate void AsyncMethodCallerThread(bool needDoEvents, DownloadCheck checkFunc);

            public delegate bool DownloadCheck();

            private static readonly Logger NormalLog = LogManager.GetCurrentClassLogger();

            private static readonly HttpLogger HttpLog = new HttpLogger();

            private static readonly bool GlobalSaveLog;

            private bool _isError;

            private ParseData _data;

            private byte[] _resultBytes;

            public string TmpResultPath;

            private byte[] _resultCookie;

            private static readonly FileHelper _fileHelper = new FileHelper();

            private bool done;

            private DateTime _start;

            internal bool useLegacyMultipart;

            private static volatile int _instanceCounter;

            private static bool bAwaytoAbort;

            private int _responseCode;

            private string _resultHeader;

            private string _resultString;

            private string _resultPath;

            private string _resultError;

            private readonly List<string> ckStr;

            private static readonly Regex regexOne = new Regex(StringResolver.GetString(-1651904404));

            private static readonly Regex regexTwo = new Regex(StringResolver.GetString(-1651904439));

            private static readonly Regex regexThree = new Regex(StringResolver.GetString(-1651904469));

            private static readonly Regex regexFour = new Regex(StringResolver.GetString(-1651904511));

            private static readonly Regex regexFive = new Regex(StringResolver.GetString(-1651903533));

            private static readonly Regex regexSix = new Regex(StringResolver.GetString(-1651903567));

            static ResourceExecutorZL()
            {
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
                    bAwaytoAbort = GlobalSettings.Settings.ReadSetting<bool>(StringResolver.GetString(-1651903454), StringResolver.GetString(-1651903472), StringResolver.GetString(-1651903459), true, false);
                }
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                });
            }

            public ResourceExecutorZL()
            {
                this.cookieDelimiter = StringResolver.GetString(-1651903590);
                this.useLegacyMultipart = true;
                this.ckStr = new List<string>();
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

            public string ResultCookie
            {
                get
                {
                    string text = null;
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (string text2 in this.ckStr)
                    {
                        text = text2;
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append(StringResolver.GetString(-1651903610));
                        }
                        stringBuilder.Append(text);
                    }
                    return stringBuilder.ToString();
                }
            }

            protected void OnRequestTraffic(RequestNotifyEventArgs args, ParseData data)
            {
                TrafficNotifier trafficNotifier = TrafficNotifier.ge;
                RequestNotifyEventArgs requestArgs = args;
                ParseData parseData = data;
                trafficNotifier.gq(requestArgs, parseData);
            }

            protected void OnResponseTraffic(ResponseNotifyEventArgs args, ParseData data)
            {
                TrafficNotifier trafficNotifier = TrafficNotifier.ge;
                ResponseNotifyEventArgs responseArgs = args;
                ParseData parseData = data;
                trafficNotifier.gr(responseArgs, parseData);
            }

            public static void DownloadDirectly(ParseData data, out string result, out byte[] bytes, out int respCode, out bool timeoutExpired, out string cookie, out string error, bool needThread = false, bool needDoEvents = false, Func<bool> fCheckFunc = null, bool useLegacyMultipartHandler = true)
            {
                ResourceExecutorZennoLib.ResourceExecutorZL resourceExecutorZL = null;
                ResourceExecutorZennoLib.ResourceExecutorZL.DownloadCheck downloadCheck = null;
                if (fCheckFunc != null)
                {
                    downloadCheck = new ResourceExecutorZennoLib.ResourceExecutorZL.DownloadCheck(fCheckFunc.Invoke);
                }
                try
                {
                    timeoutExpired = false;
                    ResourceExecutorZennoLib.ResourceExecutorZL resourceExecutorZL2 = new ResourceExecutorZennoLib.ResourceExecutorZL();
                    resourceExecutorZL2.Data = data;
                    resourceExecutorZL2.useLegacyMultipart = useLegacyMultipartHandler;
                    resourceExecutorZL = resourceExecutorZL2;
                    if (needThread)
                    {
                        ResourceExecutorZennoLib.ResourceExecutorZL.AsyncMethodCallerThread asyncMethodCallerThread = new ResourceExecutorZennoLib.ResourceExecutorZL.AsyncMethodCallerThread(resourceExecutorZL.ExecuteThread);
                        IAsyncResult asyncResult = asyncMethodCallerThread.BeginInvoke(needDoEvents, downloadCheck, null, null);
                        while (!asyncResult.IsCompleted)
                        {
                            Thread.Sleep(50);
                            timeoutExpired = resourceExecutorZL.Data.IsAborted;
                            if (timeoutExpired)
                            {
                                break;
                            }
                        }
                        if (!timeoutExpired)
                        {
                            asyncMethodCallerThread.EndInvoke(asyncResult);
                        }
                    }
                    else
                    {
                        resourceExecutorZL.Execute();
                        timeoutExpired = resourceExecutorZL.Data.IsAborted;
                    }
                    if (!resourceExecutorZL.IsError && (!string.IsNullOrEmpty(resourceExecutorZL.ResultHeader) || !string.IsNullOrEmpty(resourceExecutorZL.ResultString) || !string.IsNullOrEmpty(resourceExecutorZL.ResultPath)))
                    {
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
                        if (data.NeedReturnResultBytes)
                        {
                            switch (resourceExecutorZL.Data.Responce)
                            {
                                case ParseData.EnumResponceType.RESPONSE_GENERALBYTES:
                                case ParseData.EnumResponceType.RESPONSE_BYPATH:
                                    resourceExecutorZL.ResultBytes = Enumerable.ToArray<byte>(resourceExecutorZL.GetResultCookieBytes());
                                    break;
                                case ParseData.EnumResponceType.RESPONSE_LETTERANDBYTES:
                                    resourceExecutorZL.ResultBytes = Enumerable.ToArray<byte>(Enumerable.Concat<byte>(Enumerable.Concat<byte>(resourceExecutorZL.GetResultCookieBytes(), Encoding.ASCII.GetBytes(StringResolver.GetString(-1651903209))), resourceExecutorZL.ResultBytes));
                                    break;
                            }
                        }
                        bytes = resourceExecutorZL.ResultBytes;
                        respCode = resourceExecutorZL.ResponseCode;
                        cookie = (data.NeedReturnResultCookie ? resourceExecutorZL.ResultCookie : null);
                    }
                    else
                    {
                        result = string.Empty;
                        bytes = null;
                        respCode = 0;
                        cookie = string.Empty;
                    }
                    error = resourceExecutorZL.ResultError;
                }
                catch (Exception ex)
                {
                    timeoutExpired = (data == null || data.IsAborted);
                    result = string.Empty;
                    bytes = null;
                    respCode = 0;
                    cookie = string.Empty;
                    error = ex.Message;
                }
            }

            public void ExecuteThread(bool needDoEvents = false, ResourceExecutorZennoLib.ResourceExecutorZL.DownloadCheck checkFunc = null)
            {
                this.done = false;
                new Thread(new ThreadStart(this.Execute)).Start();
                int num = needDoEvents ? 50 : 15;
                while (!this.done)
                {
                    Thread.Sleep(num);
                    if (checkFunc != null && checkFunc())
                    {
                        break;
                    }
                }
            }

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

            public void Execute(int countOfTry)
            {
                for (int i = 0; i < countOfTry; i++)
                {
                    this.Execute();
                }
            }

            private string FixName(string s)
            {
                return s.Replace(StringResolver.GetString(-1651900497), string.Empty).Replace(StringResolver.GetString(-1651904119), string.Empty).Replace(StringResolver.GetString(-1651903704), string.Empty).Replace(StringResolver.GetString(-1651900521), string.Empty).Replace(StringResolver.GetString(-1651900513), string.Empty).Replace(StringResolver.GetString(-1651900537), string.Empty).Replace(StringResolver.GetString(-1651900529), string.Empty).Replace(StringResolver.GetString(-1651902985), string.Empty).Replace(StringResolver.GetString(-1651900553), string.Empty).Replace(StringResolver.GetString(-1651903193), string.Empty).Replace(StringResolver.GetString(-1651903209), string.Empty).Replace(StringResolver.GetString(-1651903185), string.Empty);
            }

            private string GetPathFromHeader()
            {
                string defaultFolderForDownloads = this.GetDefaultFolderForDownloads();
                string text = string.Empty;
                string text2 = string.Empty;
                bool flag = false;
                if (!string.IsNullOrEmpty(this.ResultHeader))
                {
                    string text3 = this.ResultHeader.ToLowerInvariant();
                    if (text3.Contains(StringResolver.GetString(-1651900545)))
                    {
                        Regex regex = new Regex(StringResolver.GetString(-1651900587));
                        Match match = regex.Match(text3);
                        if (match.Success)
                        {
                            text = this.FixName(match.Value);
                            text = defaultFolderForDownloads + text;
                            flag = true;
                        }
                    }
                    else if (text3.Contains(StringResolver.GetString(-1651900679)))
                    {
                        Regex regex2 = new Regex(StringResolver.GetString(-1651900690));
                        MatchCollection matchCollection = regex2.Matches(text3);
                        if (matchCollection.Count > 0)
                        {
                            Match match2 = matchCollection[matchCollection.Count - 1];
                            if (match2.Success)
                            {
                                string[] array = match2.Value.Trim().Split(new string[] { StringResolver.GetString(-1651904119) }, StringSplitOptions.RemoveEmptyEntries);
                                if (array.Length == 2 && FileExtensions.Extensions.ContainsKey(array[0]))
                                {
                                    Tuple<string, string> tuple = FileExtensions.Extensions[array[0]].Find((Tuple<string, string> m) => m.Item1.Equals(array[1]));
                                    if (tuple != null)
                                    {
                                        text2 = tuple.Item2;
                                    }
                                }
                            }
                        }
                    }
                }
                return this.CreateFullPath(flag, text2, text, defaultFolderForDownloads, false);
            }

            private string GetPathFromUrl()
            {
                string defaultFolderForDownloads = this.GetDefaultFolderForDownloads();
                return this.CreateFullPath(false, StringResolver.GetString(-1651900759), string.Empty, defaultFolderForDownloads, true);
            }

            private string GetDefaultFolderForDownloads()
            {
                string text = Path.GetTempPath();
                if (!string.IsNullOrEmpty(this.Data.DownloadsPath))
                {
                    text = this.Data.DownloadsPath;
                }
                if (!text.EndsWith(StringResolver.GetString(-1651900497)))
                {
                    text += StringResolver.GetString(-1651900497);
                }
                if (!Directory.Exists(text))
                {
                    Directory.CreateDirectory(text);
                }
                return text;
            }

            private string CreateFullPath(bool bIsFromHeaderWasExt, string ext, string filePath, string Folder, bool needForce = false)
            {
                if (!bIsFromHeaderWasExt)
                {
                    Uri uri = new Uri(this.Data.TargetAddress);
                    string text = Enumerable.LastOrDefault<string>(uri.Segments);
                    string text2 = text;
                    if (string.IsNullOrEmpty(text) || text == StringResolver.GetString(-1651904119))
                    {
                        text2 = this.Data.TargetAddress;
                    }
                    text2 = this.FixName(HttpUtility.UrlDecode(text2));
                    if (text == StringResolver.GetString(-1651904119))
                    {
                        text2 = text2.Replace(StringResolver.GetString(-1651900775), string.Empty);
                    }
                    if (!text2.Contains(StringResolver.GetString(-1651900775)) || needForce)
                    {
                        text2 += ext;
                    }
                    filePath = Folder + text2;
                    if (filePath.Length >= 260)
                    {
                        text2 = text2.Substring(filePath.Length - 259);
                        filePath = Folder + text2;
                    }
                }
                return ResourceExecutorZennoLib.ResourceExecutorZL._fileHelper.CreatePath(filePath, Folder, StringResolver.GetString(-1651900799), 255);
            }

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

    public interface IResourceExecutor
    {
        void DownloadDirectly(ParseData data, out string result, out byte[] bytes, out int respCode, out bool timeoutExpired, out string cookie, out string error, bool needThread = false, bool needDoEvents = false, Func<bool> checkFunc = null, bool useLegacyMultipartHandler = true);
    }
}
