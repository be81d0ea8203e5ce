using System;
using System.Collections.Generic;
using System.Threading;
using CyneRex.InterfacesLibrary.Enums.Http;

namespace Global.Browser
{
    /// <summary>
    /// One HTTP request and how its result is wanted; serializable so that it can be handed to a worker process.
    /// </summary>
    [Serializable]
    public class ParseData
    {
        public enum EnumResponceType
        {
            RESPONSE_HEADERANDBODY = 0,
            RESPONSE_HEADERONLY = 1,
            RESPONSE_BODYONLY = 2,
            /// <summary>The body is saved to a file in DownloadsPath; the result is its path.</summary>
            RESPONSE_FILE = 3,
            /// <summary>The body is saved to a file; the result is the headers and the path.</summary>
            RESPONSE_BYPATH = 4,
            /// <summary>The bytes returned are the response headers.</summary>
            RESPONSE_GENERALBYTES = 5,
            /// <summary>The bytes returned are the response headers, the separator and the body.</summary>
            RESPONSE_LETTERANDBYTES = 6
        }

        public int ThreadId { get; set; } = Thread.CurrentThread.ManagedThreadId;

        public string TargetAddress { get; set; }

        /// <summary>GET or POST</summary>
        public string Method { get; set; } = "GET";

        public string UserAgent { get; set; } = "Mozilla/5.0";

        /// <summary>Request headers, each "Name: value".</summary>
        public List<string> Headers { get; set; } = new List<string>();

        /// <summary>The Cookie header.</summary>
        public string Cookies { get; set; }

        /// <summary>
        /// Body of a POST: form fields "name=value&amp;..."; with a multipart ContentType a value "@path" sends that file.
        /// </summary>
        public string PostData { get; set; }

        public string ContentType { get; set; } = "application/x-www-form-urlencoded";

        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; } = 60000;

        public string ProxyAddress { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyLogin { get; set; }

        public string ProxyPassword { get; set; }

        public bool IsAborted { get; set; }

        public EnumResponceType Responce { get; set; }

        public bool NeedReturnResultBytes { get; set; }

        public bool NeedReturnResultCookie { get; set; }

        public string DownloadsPath { get; set; }

        public HttpClientSettings HttpClientSetting { get; set; }

        /// <summary>Whether the worker that performs the request reports its traffic back.</summary>
        public bool NotifyTraffic { get; set; }

        /// <summary>The cookies of the response, as they came back from the worker.</summary>
        public byte[] ResultCookieBytes { get; set; }

        /// <summary>
        /// Before the trip to a worker process.
        /// </summary>
        public void BeforeTransfer(bool notifyTraffic)
        {
            NotifyTraffic = notifyTraffic;
            ResultCookieBytes = null;
        }

        /// <summary>
        /// After the trip: what came back with the result.
        /// </summary>
        public void AfterTransfer(byte[] cookieBytes)
        {
            ResultCookieBytes = cookieBytes;
        }
    }
}
