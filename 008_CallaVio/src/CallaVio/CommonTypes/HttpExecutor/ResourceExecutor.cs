/*
 * Brokers HTTP downloads between its callers and separate HttpExecutor.exe worker processes over
 * named-pipe WCF. The singleton opens its own service endpoint and launches a worker with that
 * endpoint's address. It marks the worker Active once the worker calls back through
 * ConnectToWorker. Download sends each request to the newest responsive worker under a fresh Guid,
 * then waits on a TaskCompletionSource that the worker completes by calling SetResult. A
 * background watcher loop keeps a live worker available, replaces one that reports it needs a
 * reboot, and kills and removes ShuttingDown or Dead workers once no pending task refers to them.
 * Threads enabled for pooling are remembered so that workers connecting later also receive them.
 */
using Global;
using Global.Browser;
using Global.SettingsManager;
using Global.Utilities;
using Global.WcfHelpers;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneRex.InterfacesLibrary.Enums.Http;
using CyneRex.Platform.Async;
using CyneRex.Platform.Runtime;

namespace CommonTypes.HttpExecutor
{
    /// <summary>
    /// 职责：
    ///  * 监听来自Host进程的WCF请求，调用对应WorkerExecutor进程的WCF接口，执行并返回结果给Host
    ///  * 维护WorkerExecutor进程的启动和重启
    /// WorkerExecutor负责：
    ///  * 监听来自ResourceExecutor进程的WCF请求，执行相应的网络请求
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false)]
    public class ResourceExecutor : IHttpExecutorHost
    {
        #region STATIC

        /// <summary>
        /// Lazy&lt;T&gt; with its default mode runs the constructor only once, even under
        /// concurrent first access. The service behavior above makes this single instance serve
        /// every WCF call concurrently, which is why all shared state below uses concurrent
        /// dictionaries.
        /// </summary>
        private static Lazy<ResourceExecutor> _instance = new Lazy<ResourceExecutor>(() => new ResourceExecutor());

        public static ResourceExecutor Instance => _instance.Value;

        #endregion

        #region CONST 

        /// <summary>
        /// Milliseconds (15 s) that both the watcher loop and each Download allow for obtaining an
        /// active worker before the wait is cancelled.
        /// </summary>
        private const int GettingActiveWatcherTimeout = 15000;

        #endregion

        #region VARIABLES

        NLog.Logger _log = LogManager.GetCurrentClassLogger();

        // 管理 Worker 进程
        private readonly ConcurrentDictionary<uint, WorkerInfo> _workers = new ConcurrentDictionary<uint, WorkerInfo>();

        // 管理 WCF 任务
        private readonly ConcurrentDictionary<Guid, WorkerTask> _awaitableTasks = new ConcurrentDictionary<Guid, WorkerTask>();

        // 维护服务地址
        private string _address;

        // 设置 Threadpool 状态
        private readonly ConcurrentDictionary<int, bool> _threadsAllowedToThreadPool = new ConcurrentDictionary<int, bool>();

        // 服务宿主
        private ServiceHost _host;

        /// <summary>
        /// 双检查锁标志: 0=空闲, 1=工作进程创建中
        /// </summary>
        private int _workerCreationLockFlag = 0;

        /// <summary>
        /// 自增工作进程ID计数器
        /// </summary>
        private uint _workerIdCounter = 0;

        #endregion

        #region CONSTRUCTOR

        private ResourceExecutor()
        {
            Uri[] hostAdresses = new Uri[] { new Uri(string.Format("net.pipe://localhost/{0}_HttpExecutorHost_{1}", Variables.GetProductState(), Process.GetCurrentProcess().Id)) };
            HostInfo hostInfo = new HostInfo()
            {
                HostAdresses = hostAdresses,
                HostType = typeof(ResourceExecutor),
                HostObj = this,
                EndPointAdresses = new string[] { "HttpExecutorHost" },
                EndPointType = typeof(IHttpExecutorHost),
                CloseTimeout = new TimeSpan(0, 20, 0),
                ReceiveTimeout = new TimeSpan(48, 0, 0),
                SendTimeout = new TimeSpan(0, 20, 0),
                OverrideBufferSize = int.MaxValue,
            };

            // The full endpoint address, for example the base URI followed by "/HttpExecutorHost",
            // which StartWorkerAsync passes to each worker so the worker can call ConnectToWorker
            // and SetResult here.
            _address = hostAdresses.First()?.ToString() + "/" + hostInfo.EndPointAdresses.First();
            ServiceHost serviceHost;
            // A failed host creation is only logged. The instance is still constructed and _host
            // stays null.
            if (WcfHelper.CreateHost(out serviceHost, hostInfo))
            {
                _host = serviceHost;
            }
            else
            {
                _log.Fatal("ResourceExecutor: Could not initialize HttpExecutorHost.");
            }

            // Registered last, so _address is already set before the watcher can start a worker
            // that needs it.
            RuntimeContext.GetRequiredService<IBackgroundTaskManager>().Add(WorkerWatcher);
        }

        /// <summary>
        /// 后台任务，定时检查
        /// </summary>
        /// <returns></returns>
        private async ValueTask WorkerWatcher()
        {
            // The loop runs until the runtime token is cancelled. Cancellation during the delay at
            // the bottom throws outside the try block and ends the method.
            while (!RuntimeContext.Current.CancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Each pass gets its own 15-second limit. A timeout or any other failure is
                    // logged at debug level, and the loop tries again after the pause.
                    using var cts = new CancellationTokenSource(GettingActiveWatcherTimeout);
                    await WaitForActiveWorkerAsync(cts.Token);

                    // 处理关闭中的工作进程
                    ProcessShuttingDownWorkers();
                    // Shutting-down workers are handled first because they can turn Dead there.
                    // Kill does not wait for exit, though, so ProcessDeadWorkers may only pick
                    // such a worker up on a later pass, once its process has exited.
                    ProcessDeadWorkers();
                }
                catch (Exception ex)
                {
                    _log.Debug(ex, "ResourceExecutor: Error in WorkerWatcher");
                }

                await Task.Delay(100, RuntimeContext.Current.CancellationToken);
            }
        }

        #endregion

        #region METHODS (worker watcher)

        /// <summary>
        /// 获取所有正常工作的工作进程（按创建降序）
        /// </summary>
        /// <returns></returns>
        private IEnumerable<WorkerInfo> GetActiveWorkers()
        {
            // The query is deferred and re-reads current state on each enumeration. WorkerIds only
            // increase, so descending order makes callers prefer the most recently started worker.
            return _workers.Values
                .Where(w => w.State == WorkerState.Active)
                .OrderByDescending(w => w.WorkerId);
        }

        /// <summary>
        /// 获取一个正常工作的工作进程
        /// </summary>
        /// <returns></returns>
        private WorkerInfo GetActiveWorker()
        {
            return GetActiveWorker(GetActiveWorkers());
        }

        /// <summary>
        /// 遍历所有进程池，获取第一个工作的进程
        /// </summary>
        /// <param name="workers"></param>
        /// <returns></returns>
        private static WorkerInfo GetActiveWorker(IEnumerable<WorkerInfo> workers)
        {
            // Each candidate costs an IsAlive round trip, stopping at the first one that answers.
            // The result is null if none answer or the sequence is empty.
            return workers.FirstOrDefault(w => IsWorkerAlive(w));
        }

        /// <summary>
        /// 重点：
        /// 1. 保证进程池内始终有健康的工作进程
        /// 2. 启动新的工作进程，获取新的 WCF 通道
        /// </summary>
        /// <returns></returns>
        private async Task<WorkerInfo> WaitForActiveWorkerAsync(CancellationToken cancellationToken)
        {
            // workers is the deferred query, so the foreach below re-evaluates it rather than
            // reusing the result of the first scan.
            var workers = GetActiveWorkers();
            var worker = GetActiveWorker(workers);

            // 如果没有可用的 Worker
            if (worker == null)
            {
                // 标记无響應的工作進程為 Dead
                foreach (var deadWorker in workers)
                {
                    // Only workers still marked Active are examined. A worker counts as dead if
                    // its WCF ping fails or its process is gone, and it is then marked Dead and
                    // killed so ProcessDeadWorkers can fail its tasks and drop it.
                    if (!IsWorkerAlive(deadWorker) || IsProcessDead(deadWorker.Process))
                    {
                        _log.Warn($"ResourceExecutor: Worker {deadWorker.WorkerId} is unresponsive or its process is dead, marking as Dead");
                        deadWorker.State = WorkerState.Dead;

                        try
                        {
                            deadWorker.Process?.Kill();
                        }
                        catch (Exception ex)
                        {
                            _log.Debug(ex, $"ResourceExecutor: Error killing worker process {deadWorker.WorkerId}");
                        }
                    }
                }

                // 启动新的工作进程
                worker = await StartWorkerAsync(cancellationToken);
            }
            else if (ShouldWorkerReboot(worker))
            {
                _log.Info($"ResourceExecutor: Worker {worker.WorkerId} requires reboot, starting new worker");
                // The old worker is not killed here. As ShuttingDown it receives no new requests,
                // but its pending tasks can still finish before ProcessShuttingDownWorkers kills
                // it.
                worker.State = WorkerState.ShuttingDown;

                worker = await StartWorkerAsync(cancellationToken);
            }

            return worker;
        }

        /// <summary>
        /// 启动新的工作进程（线程安全，防止重复创建）
        /// </summary>
        /// <returns></returns>
        private async Task<WorkerInfo> StartWorkerAsync(CancellationToken cancellationToken)
        {
            // 如果正在创建，等待它完成
            if (Interlocked.CompareExchange(ref _workerCreationLockFlag, 1, 0) != 0)
            {
                WorkerInfo activeWorker = null;
                while (!cancellationToken.IsCancellationRequested)
                {
                    activeWorker = GetActiveWorker();
                    if (activeWorker != null && activeWorker.State == WorkerState.Active && !IsProcessDead(activeWorker.Process))
                    {
                        return activeWorker;
                    }
                    await Task.Delay(100, cancellationToken);
                }

                return activeWorker;
            }

            try
            {
                // 创建新的工作进程
                var workerId = ++_workerIdCounter;
                var process = new Process();
                process.StartInfo = new ProcessStartInfo(Path.Combine(Application.StartupPath, "HttpExecutor.exe"))
                {
                    WorkingDirectory = Application.StartupPath,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    Arguments = $"--address=\"{_address}\" --pid={Process.GetCurrentProcess().Id} --id={workerId} --settings-path=\"{SettingsLocationManager.Instance.BaseLocation}\""
                };

                var workerInfo = new WorkerInfo
                {
                    WorkerId = workerId,
                    Process = process,
                    State = WorkerState.Starting,
                    StartedAt = DateTime.UtcNow
                };

                // 记录工作进程
                _workers.TryAdd(workerId, workerInfo);
                process.Start();
                _log.Info($"ResourceExecutor: Started worker {workerId}");

                // 等待连接建立
                while (!cancellationToken.IsCancellationRequested)
                {
                    // State turns Active only inside ConnectToWorker. Without that callback, the
                    // wait ends when the process exits or the token fires.
                    if (workerInfo.State == WorkerState.Active || IsProcessDead(workerInfo.Process))
                    {
                        break;
                    }
                    await Task.Delay(100, cancellationToken);
                }

                // 是否启动失败
                if (IsProcessDead(workerInfo.Process))
                {
                    _log.Error($"ResourceExecutor: Worker {workerInfo.WorkerId} died during startup");
                    workerInfo.State = WorkerState.Dead;
                }

                // The returned worker may still be Starting if the token was cancelled between
                // checks. It stays in _workers and can still become Active later.
                return workerInfo;
            }
            finally
            {
                // Runs even when the cancellable delay throws, so the creation flag cannot stay
                // stuck at 1.
                Interlocked.Exchange(ref _workerCreationLockFlag, 0);
            }
        }

        /// <summary>
        /// 进程是否已经被杀
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool IsProcessDead(Process process)
        {
            try
            {
                // HasExited throws when no process was ever started for this object. That case,
                // and any other read failure, is treated as dead.
                return process == null || process.HasExited;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// 检查工作进程是否需要重启（内存占用）
        /// </summary>
        /// <param name="worker"></param>
        /// <returns></returns>
        private bool ShouldWorkerReboot(WorkerInfo worker)
        {
            if (worker?.WcfConnection == null || worker.State != WorkerState.Active)
            {
                return false;
            }

            try
            {
                var status = worker.WcfConnection.Service.GetStatus();
                // The worker's status tuple signals a reboot only when its flag is set and the id
                // it reports matches the id recorded here. A failed call means no reboot.
                return status.Item2 && status.Item1 == worker.WorkerId;
            }
            catch (Exception ex)
            {
                _log.Debug(ex, $"ResourceExecutor: Error checking reboot status for worker {worker.WorkerId}");
            }

            return false;
        }

        /// <summary>
        /// 检查工作进程是否可用
        /// </summary>
        /// <param name="worker"></param>
        /// <returns></returns>
        private static bool IsWorkerAlive(WorkerInfo worker)
        {
            // A worker still Starting has no connection yet, so it is never considered alive.
            if (worker?.WcfConnection == null)
            {
                return false;
            }

            try
            {
                // The call's result is ignored. Any exception, such as a broken channel or a
                // timeout, means not alive.
                worker.WcfConnection.Service.IsAlive();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 处理 Dead 状态的工作进程
        /// </summary>
        private void ProcessDeadWorkers()
        {
            // Only Dead workers whose process has really exited are cleaned up. The snapshot via
            // ToList lets entries be removed during the loop.
            foreach (var worker in _workers.Values.Where(w => w.State == WorkerState.Dead && IsProcessDead(w.Process)).ToList())
            {
                // 立即失效相关任务
                _awaitableTasks
                    .Where(x => x.Value.WorkerId == worker.WorkerId)
                    .ToList()
                    .ForEach(kvp =>
                    {
                        // Unblocks any Download waiting on this worker with an empty result and
                        // the error "worker process died". TrySetResult leaves a task untouched if
                        // SetResult already completed it.
                        kvp.Value.TaskCompletionSource.TrySetResult(("", null, 0, false, "", "worker process died", null));
                        _awaitableTasks.TryRemove(kvp.Key, out _);
                    });

                // 清理 worker 资源
                if (_awaitableTasks.Values.Count(t => t.WorkerId == worker.WorkerId) == 0)
                {
                    // The worker is disposed only after it has been taken out of the dictionary.
                    // Any later SetResult for its Guids finds no entry and is ignored.
                    _workers.TryRemove(worker.WorkerId, out _);
                    worker.WcfConnection?.Dispose();
                    worker.Process?.Dispose();
                    _log.Info($"ResourceExecutor: Removed dead worker {worker.WorkerId} from collection");
                }
            }
        }

        /// <summary>
        /// 处理 ShuttingDown 状态的工作进程
        /// </summary>
        private void ProcessShuttingDownWorkers()
        {
            foreach (var worker in _workers.Values.Where(w => w.State == WorkerState.ShuttingDown).ToList())
            {
                // 检查是否所有任务完成
                if (_awaitableTasks.Values.Count(t => t.WorkerId == worker.WorkerId) == 0)
                {
                    _log.Info($"ResourceExecutor: Worker {worker.WorkerId} has no active tasks, shutting down");
                    worker.State = WorkerState.Dead;

                    try
                    {
                        worker.Process?.Kill();
                    }
                    catch (Exception ex)
                    {
                        _log.Debug(ex, $"ResourceExecutor: Error killing worker process {worker.WorkerId}");
                    }
                }

                // 检查进程是否死亡
                if (IsProcessDead(worker.Process))
                {
                    _log.Warn($"ResourceExecutor: Worker {worker.WorkerId} process died unexpectedly");
                    worker.State = WorkerState.Dead;
                }
            }
        }

        #endregion

        #region METHODS (call of worker)

        /// <summary>
        /// 提供给 Host进程 的 WCF 接口
        /// </summary>
        /// <param name="data"></param>
        /// <param name="result"></param>
        /// <param name="bytes"></param>
        /// <param name="respCode"></param>
        /// <param name="timeoutExpired"></param>
        /// <param name="cookie"></param>
        /// <param name="error"></param>
        /// <param name="needThread"></param>
        /// <param name="needDoEvents"></param>
        /// <param name="checkFunc"></param>
        public void DownloadDirectly(ParseData data, out string result, out byte[] bytes, out int respCode,
            out bool timeoutExpired, out string cookie, out string error, bool needThread = false,
            bool needDoEvents = false, Func<bool> checkFunc = null, bool useLegacyMultipartHandler = true)
        {
            // If the request does not already force a client kind, a global boolean setting
            // chooses one: ForceCustomClient when true, ForceIntegratedClient otherwise.
            var useZennoHandler = GlobalSettings.Settings.ReadSetting<bool>("ZennoPoster", "Http", "ZennoClient", false, false);
            if (data.HttpClientSetting != HttpClientSettings.ForceIntegratedClient && data.HttpClientSetting != HttpClientSettings.ForceCustomClient)
                data.HttpClientSetting = useZennoHandler ? HttpClientSettings.ForceCustomClient : HttpClientSettings.ForceIntegratedClient;

            // In threaded mode, the caller polls the download task instead of blocking on Result,
            // sleeping 15 ms, or 50 ms when DoEvents keeps the caller's message loop running
            // between polls.
            if (needThread)
            {
                var task = Download(data, useLegacyMultipartHandler);
                var timeout = needDoEvents ? 50 : 15;
                while (!task.IsCompleted && !task.IsFaulted)
                {
                    Thread.Sleep(timeout);

                    if (needDoEvents)
                        Application.DoEvents();

                    // A true result from checkFunc stops the waiting early. The download itself
                    // keeps running, and the caller gets the timeout result below.
                    if (checkFunc != null)
                        if (checkFunc())
                            break;
                }
                if (task.IsCompleted)
                {
                    var res = task.Result;
                    result = res.Item1; bytes = res.Item2; respCode = res.Item3; timeoutExpired = res.Item4;
                    cookie = res.Item5; error = res.Item6;
                    return;
                }
                else if (task.IsFaulted)
                    throw task.Exception;
                else
                {
                    // Reached only through the checkFunc break, with timeoutExpired set and error
                    // "timeout".
                    timeoutExpired = true;
                    result = ""; bytes = null; respCode = 0; cookie = null; error = "timeout";
                    return;
                }
            }
            else
            {
                // Blocks the calling thread until the worker reports back or Download returns its
                // error tuple.
                var res = Download(data, useLegacyMultipartHandler).Result;
                result = res.Item1;
                bytes = res.Item2;
                respCode = res.Item3;
                timeoutExpired = res.Item4;
                cookie = res.Item5;
                error = res.Item6;
            }
        }

        /// <summary>
        /// 通过工作进程的 WCF 接口执行下载
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private async Task<(string result, byte[] bytes, int respCode, bool timeoutExpired, string cookie, string error, byte[] cookieBytes)> Download(ParseData data, bool useLegacyMultipartHandler)
        {
            // Failures inside the try block, including a rethrow from the inner catch, come back
            // as an error tuple carrying the exception message rather than as an exception.
            var error = "";

            try
            {
                // 获取活动的工作进程
                using var cts = new CancellationTokenSource(GettingActiveWatcherTimeout);
                var worker = await WaitForActiveWorkerAsync(cts.Token);
                if (worker == null || worker.WcfConnection == null)
                {
                    throw new Exception("No active worker available");
                }

                // The flag tells the request data whether any traffic-monitor handler is
                // subscribed to RequestNotify or ResponseNotify.
                data.BeforeTransfer(RequestNotify != null || ResponseNotify != null);
                var guid = Guid.NewGuid();

                if (_awaitableTasks.ContainsKey(guid))
                {
                    error = "wtf, Guid in ResourceExecutor.Download is not unique";
                    _log.Debug(error);
                    return ("", null, 0, false, "", error, null);
                }

                // The waiter is registered before the remote call because the worker may call
                // SetResult before DownloadDirectly returns here.
                var awaiter = new WorkerTask(worker.WorkerId);
                _awaitableTasks.TryAdd(guid, awaiter);
                try
                {
                    // Up to 5 attempts are made. The worker's return value is kept as DownloadId.
                    awaiter.DownloadId = AttemptMakerHelper.AttemptAction(() => worker.WcfConnection.Service.DownloadDirectly(data, guid, false, false, null, useLegacyMultipartHandler), maxAttempt: 5);
                }
                catch
                {
                    _awaitableTasks.TryRemove(guid, out var _);
                    // If SetResult already completed the task, the result is still used despite
                    // the exception, and execution falls through to the await. Otherwise the error
                    // reaches the outer catch.
                    if (!awaiter.TaskCompletionSource.Task.IsCompleted)
                    {
                        throw;
                    }
                }

                // Completed by SetResult, or by ProcessDeadWorkers if the worker dies.
                // ConfigureAwait(false) keeps the rest of the method off the caller's
                // synchronization context.
                var result = await awaiter.TaskCompletionSource.Task.ConfigureAwait(false);
                _awaitableTasks.TryRemove(guid, out var _);

                // Item7 is the cookieBytes value from the worker.
                data.AfterTransfer(result.Item7);
                return result;
            }
            catch (Exception ex)
            {
                _log.Debug(ex, "ResourceExecutor: Error in Download");
                error = ex.Message;
            }

            return ("", null, 0, false, "", error, null);
        }

        /// <summary>
        /// ResourceExecutorProcess 调用自身 WCF 接口，如果有一个子进程启动，会通过自身 WCF 接口回传自己的 WCF 接口地址，启动 ResourceExecutorWorkerProcess
        /// </summary>
        /// <param name="address"></param>
        public void ConnectToWorker(string address)
        {
            // Called back by a newly started worker with its own endpoint address. The channel
            // here is built with up to 6 connection tries and a 1-minute operation timeout.
            var wcfClient = new ChannelInfo
            {
                EndPointAdress = address,
                ConnectTriesCount = 6,
                ReceiveTimeout = new TimeSpan(0, 20, 0),
                SendTimeout = new TimeSpan(0, 20, 0),
                OperationTimeout = new TimeSpan(0, 1, 0),
                MaxConnections = 1000
            };

            try
            {
                WcfKeeper<IHttpExecutorWorker> workerChannel;
                if (!WcfHelper.CreateChannel(out workerChannel, wcfClient))
                {
                    _log.Fatal("ResourceExecutor: failed to connect to worker");
                    return;
                }

                try
                {
                    // 标记为 Active，告知外部系统它已经可以处理工作了
                    var workerId = workerChannel.Service.GetStatus().Item1;
                    if (_workers.TryGetValue(workerId, out var worker))
                    {
                        // Replays every thread currently enabled through EnablePool, so a worker
                        // that connects later has the same pooling set. Individual failures are
                        // ignored.
                        _threadsAllowedToThreadPool.Keys.ToList().ForEach(x =>
                        {
                            try
                            {
                                workerChannel.Service.EnablePool(x);
                            }
                            catch
                            {
                            }
                        });

                        // The connection is set before the state, so no reader sees an Active
                        // worker without a channel.
                        worker.WcfConnection = workerChannel;
                        worker.State = WorkerState.Active;
                        _log.Info($"ResourceExecutor: Connected to worker {workerId}");
                    }
                    else
                    {
                        // A connection from an unknown worker id is only logged, and its channel
                        // is not kept.
                        _log.Warn($"ResourceExecutor: Received connection from unknown worker {workerId}");
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "ResourceExecutor: Failed to get worker status");
                }
            }
            catch (Exception ex)
            {
                _log.Fatal(ex, "ResourceExecutor: ConnectToWorker");
            }
        }

        public event EventHandler<CyneRex.EventArguments.TrafficMonitor.RequestNotifyEventArgs> RequestNotify;

        public void OnRequestNotify(CyneRex.EventArguments.TrafficMonitor.RequestNotifyEventArgs e)
        {
            RequestNotify?.Invoke(this, e);
        }

        public event EventHandler<CyneRex.EventArguments.TrafficMonitor.ResponseNotifyEventArgs> ResponseNotify;

        public virtual void OnResponseNotify(CyneRex.EventArguments.TrafficMonitor.ResponseNotifyEventArgs e)
        {
            ResponseNotify?.Invoke(this, e);
        }

        /// <summary>
        /// 为调用线程，池化 Worker 进程
        /// </summary>
        public void EnablePool()
        {
            // Keyed by the managed id of the calling thread. The id is remembered for future
            // workers, then pushed to each current Active worker with up to 5 attempts. Failures
            // are logged and skipped.
            var tid = Thread.CurrentThread.ManagedThreadId;
            _threadsAllowedToThreadPool.TryAdd(tid, true);

            foreach (var worker in _workers.Values.Where(w => w.State == WorkerState.Active && w.WcfConnection != null).ToList())
            {
                try
                {
                    AttemptMakerHelper.AttemptAction(
                        () => worker.WcfConnection.Service.EnablePool(tid),
                        maxAttempt: 5);
                }
                catch (Exception ex)
                {
                    _log.Debug(ex, $"ResourceExecutor: Failed to enable pool for worker {worker.WorkerId}");
                }
            }
        }

        /// <summary>
        /// 为调用线程，取消池化 Worker 进程
        /// </summary>
        public void ClosePool()
        {
            // Mirrors EnablePool. Removing the id also stops it from being replayed to workers
            // that connect later.
            var tid = Thread.CurrentThread.ManagedThreadId;
            _threadsAllowedToThreadPool.TryRemove(tid, out _);

            foreach (var worker in _workers.Values.Where(w => w.State == WorkerState.Active && w.WcfConnection != null).ToList())
            {
                try
                {
                    AttemptMakerHelper.AttemptAction(
                        () => worker.WcfConnection.Service.ClosePool(tid),
                        maxAttempt: 5);
                }
                catch (Exception ex)
                {
                    _log.Debug(ex, $"ResourceExecutor: Failed to close pool for worker {worker.WorkerId}");
                }
            }
        }

        public void IsAlive()
        {
            // empty function to know connection status
        }

        /// <summary>
        /// 工作进程完成任务后，会通过 ResourceExecutorProcess 的 WCF 接口回传结果
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="result"></param>
        /// <param name="bytes"></param>
        /// <param name="respCode"></param>
        /// <param name="timeoutExpired"></param>
        /// <param name="cookie"></param>
        /// <param name="error"></param>
        public void SetResult(Guid guid, string result, byte[] bytes, int respCode, bool timeoutExpired, string cookie, string error, byte[] cookieBytes)
        {
            // Unknown Guids are ignored. This happens, for example, after ProcessDeadWorkers or a
            // failed remote call removed the entry.
            if (!_awaitableTasks.TryGetValue(guid, out var task))
            {
                _log.Debug($"wtf, no such guid is present in ResourceExecutor.SetResult");
                return;
            }

            // The entry is left in place for Download to remove after its await. TrySetResult
            // makes a second result for the same Guid a no-op.
            task.TaskCompletionSource.TrySetResult((result, bytes, respCode, timeoutExpired, cookie, error, cookieBytes));
        }

        #endregion
    }

    /// <summary>
    /// Moves from Starting to Active through ConnectToWorker, then to ShuttingDown or Dead. A Dead
    /// worker whose process has exited is removed by ProcessDeadWorkers.
    /// </summary>
    internal class WorkerInfo
    {
        public uint WorkerId { get; set; }

        public Process Process { get; set; }

        public WcfKeeper<IHttpExecutorWorker> WcfConnection { get; set; }

        public WorkerState State { get; set; }

        public DateTime StartedAt { get; set; }
    }

    internal class WorkerTask
    {
        /// <summary>
        /// Ties one pending download to the worker that runs it, so shutdown and death handling can
        /// find every request still waiting on that worker.
        /// </summary>
        public WorkerTask(uint workerId)
        {
            this.WorkerId = workerId;
            this.DownloadId = null;
            this.TaskCompletionSource = new TaskCompletionSource<(string, byte[], int, bool, string, string, byte[])>();
        }

        public uint WorkerId { get; }

        /// <summary>
        /// Null until the worker's DownloadDirectly call returns.
        /// </summary>
        public uint? DownloadId { get; set; }

        public TaskCompletionSource<(string result, byte[] bytes, int respCode, bool timeoutExpired, string cookie, string error, byte[] cookieBytes)> TaskCompletionSource { get; }
    }
}
