using System;
using CyneRex.EventArguments.TrafficMonitor;
using Global.Browser;

namespace HttpExecutor
{
    /// <summary>
    /// Tells its subscribers of each request sent and each response received (the sender is the request's ParseData).
    /// </summary>
    public sealed class TrafficNotifier
    {
        public static readonly TrafficNotifier Instance = new TrafficNotifier();

        public event EventHandler<RequestNotifyEventArgs> RequestNotify;

        public event EventHandler<ResponseNotifyEventArgs> ResponseNotify;

        public void NotifyRequest(RequestNotifyEventArgs requestArgs, ParseData parseData)
        {
            RequestNotify?.Invoke(parseData, requestArgs);
        }

        public void NotifyResponse(ResponseNotifyEventArgs responseArgs, ParseData parseData)
        {
            ResponseNotify?.Invoke(parseData, responseArgs);
        }
    }
}
