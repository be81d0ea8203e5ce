using System;
using System.ServiceModel;
using Global.Browser;

namespace CommonTypes.HttpExecutor
{
    /// <summary>
    /// ResourceExecutor 的 WCF 契约：工作进程回调（ConnectToWorker、SetResult、流量通知），
    /// 以及进程内调用者使用的方法（没有 OperationContract）
    /// </summary>
    [ServiceContract]
    public interface IHttpExecutorHost
    {
        void DownloadDirectly(ParseData data, out string result, out byte[] bytes, out int respCode,
            out bool timeoutExpired, out string cookie, out string error, bool needThread = false,
            bool needDoEvents = false, Func<bool> checkFunc = null, bool useLegacyMultipartHandler = true);

        void EnablePool();

        void ClosePool();

        /// <summary>
        /// 工作进程启动后回传自己的 WCF 地址
        /// </summary>
        [OperationContract]
        void ConnectToWorker(string address);

        [OperationContract]
        void IsAlive();

        /// <summary>
        /// 工作进程回传下载结果
        /// </summary>
        [OperationContract]
        void SetResult(Guid guid, string result, byte[] bytes, int respCode, bool timeoutExpired, string cookie, string error, byte[] cookieBytes);

        [OperationContract]
        void OnRequestNotify(CyneRex.EventArguments.TrafficMonitor.RequestNotifyEventArgs e);

        [OperationContract]
        void OnResponseNotify(CyneRex.EventArguments.TrafficMonitor.ResponseNotifyEventArgs e);
    }

    /// <summary>
    /// 工作进程 HttpExecutor.exe 的 WCF 契约
    /// </summary>
    [ServiceContract]
    public interface IHttpExecutorWorker
    {
        /// <summary>
        /// 开始下载，结果通过 IHttpExecutorHost.SetResult(guid, ...) 回传
        /// </summary>
        /// <returns>下载编号</returns>
        [OperationContract]
        uint DownloadDirectly(ParseData data, Guid guid, bool needThread, bool needDoEvents, object checkFunc, bool useLegacyMultipartHandler);

        /// <summary>
        /// (工作进程编号, 是否需要重启)
        /// </summary>
        [OperationContract]
        (uint, bool) GetStatus();

        [OperationContract]
        void IsAlive();

        [OperationContract]
        void EnablePool(int threadId);

        [OperationContract]
        void ClosePool(int threadId);
    }

    /// <summary>
    /// 工作进程的状态
    /// </summary>
    public enum WorkerState
    {
        Starting,
        Active,
        ShuttingDown,
        Dead
    }
}
