using System;

namespace CyneRex.EventArguments.TrafficMonitor
{
    /// <summary>
    /// A request about to be sent.
    /// </summary>
    [Serializable]
    public class RequestNotifyEventArgs : EventArgs
    {
        public RequestNotifyEventArgs(string url, string method, string headers)
        {
            Url = url;
            Method = method;
            Headers = headers;
        }

        public string Url { get; }

        public string Method { get; }

        public string Headers { get; }
    }

    /// <summary>
    /// A response received.
    /// </summary>
    [Serializable]
    public class ResponseNotifyEventArgs : EventArgs
    {
        public ResponseNotifyEventArgs(string url, int responseCode, string headers)
        {
            Url = url;
            ResponseCode = responseCode;
            Headers = headers;
        }

        public string Url { get; }

        public int ResponseCode { get; }

        public string Headers { get; }
    }
}
