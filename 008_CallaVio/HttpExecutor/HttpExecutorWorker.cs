using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyneRex.EventArguments.TrafficMonitor;
using Global;
using Global.Browser;
using HttpExecutor;
using NLog;

namespace CommonTypes.HttpExecutor
{
    /// <summary>
    /// 工作进程的服务：在自己的任务上用 ResourceExecutorZennoLib 执行下载，并把结果交给 Host 的 SetResult
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false)]
    public class HttpExecutorWorker : IHttpExecutorWorker
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        private readonly uint _workerId;
        private readonly Func<IHttpExecutorHost> _host;
        private int _downloadCounter;

        public HttpExecutorWorker(uint workerId, Func<IHttpExecutorHost> host)
        {
            _workerId = workerId;
            _host = host;
            TrafficNotifier.Instance.RequestNotify += (sender, e) => Notify(sender, host => host.OnRequestNotify(e));
            TrafficNotifier.Instance.ResponseNotify += (sender, e) => Notify(sender, host => host.OnResponseNotify(e));
        }

        public uint DownloadDirectly(ParseData data, Guid guid, bool needThread, bool needDoEvents, object checkFunc, bool useLegacyMultipartHandler)
        {
            var downloadId = (uint)Interlocked.Increment(ref _downloadCounter);
            Task.Run(() =>
            {
                ResourceExecutorZennoLib.Instance.DownloadDirectly(data, out var result, out var bytes, out var respCode, out var timeoutExpired,
                    out var cookie, out var error, needThread, needDoEvents, null, useLegacyMultipartHandler);
                try
                {
                    _host().SetResult(guid, result, bytes, respCode, timeoutExpired, cookie, error, cookie == null ? null : Encoding.UTF8.GetBytes(cookie));
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"HttpExecutorWorker {_workerId}: SetResult {guid}");
                }
            });
            return downloadId;
        }

        /// <summary>
        /// 内存占用超过设置的上限（MB）时要求重启
        /// </summary>
        public (uint, bool) GetStatus()
        {
            long limitMb = GlobalSettings.Settings.ReadSetting<int>("ZennoPoster", "Http", "WorkerMemoryLimitMb", 1024, false);
            using (var process = Process.GetCurrentProcess())
            {
                return (_workerId, process.PrivateMemorySize64 > limitMb * 1024 * 1024);
            }
        }

        public void IsAlive()
        {
        }

        public void EnablePool(int threadId)
        {
            _log.Trace($"HttpExecutorWorker {_workerId}: pool enabled for thread {threadId}");
        }

        public void ClosePool(int threadId)
        {
            HttpConnectionPoolChilkat.Instance.CloseConnectionsForCurrentThread(threadId);
        }

        private void Notify(object sender, Action<IHttpExecutorHost> notify)
        {
            if (sender is ParseData data && data.NotifyTraffic)
            {
                try
                {
                    notify(_host());
                }
                catch (Exception ex)
                {
                    _log.Debug(ex, $"HttpExecutorWorker {_workerId}: traffic notification");
                }
            }
        }
    }
}
