using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using CommonTypes.Helpers.AutoSearchLog;
using CommonTypes.HttpExecutor;
using CyneRex.EventArguments.TrafficMonitor;
using CyneRex.Stubs;
using Global.Browser;
using Global.WcfHelpers;
using NLog;
using NLog.Targets;
using Xunit;

namespace CyneRex.Tests
{
    [Collection("NLog")]
    public class CallaVioTests
    {
        /// <summary>
        /// Records what a worker hands back to its host.
        /// </summary>
        private sealed class RecordingHost : IHttpExecutorHost
        {
            public readonly List<(Guid Guid, int Code, string Result, string Cookie)> Results = new List<(Guid, int, string, string)>();
            public readonly List<string> Traffic = new List<string>();

            public void DownloadDirectly(ParseData data, out string result, out byte[] bytes, out int respCode, out bool timeoutExpired, out string cookie, out string error, bool needThread = false, bool needDoEvents = false, Func<bool> checkFunc = null, bool useLegacyMultipartHandler = true) => throw new NotSupportedException();
            public void EnablePool() { }
            public void ClosePool() { }
            public void ConnectToWorker(string address) { }
            public void IsAlive() { }
            public void SetResult(Guid guid, string result, byte[] bytes, int respCode, bool timeoutExpired, string cookie, string error, byte[] cookieBytes)
            {
                lock (Results) Results.Add((guid, respCode, result, Encoding.UTF8.GetString(cookieBytes)));
            }
            public void OnRequestNotify(RequestNotifyEventArgs e) { lock (Traffic) Traffic.Add("request " + e.Url); }
            public void OnResponseNotify(ResponseNotifyEventArgs e) { lock (Traffic) Traffic.Add("response " + e.ResponseCode); }
        }

        private sealed class Site : StandInServer
        {
            public Site() : base(0) { }

            protected override void Handle(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
            {
                response.AppendHeader("Set-Cookie", "sid=w1");
                Write(response, "text/plain", Encoding.UTF8.GetBytes("from worker"));
            }
        }

        [Fact]
        public void ResourceExecutor_OpensHost_WorkerHandsResultToSetResult()
        {
            var host = (ServiceHost)typeof(ResourceExecutor).GetField("_host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ResourceExecutor.Instance);
            Assert.Equal(CommunicationState.Opened, host.State);
            Assert.Equal($"net.pipe://localhost/CyneRex_HttpExecutorHost_{Process.GetCurrentProcess().Id}/HttpExecutorHost", host.Description.Endpoints[0].Address.Uri.ToString());

            using (var site = new Site())
            {
                var recording = new RecordingHost();
                var worker = new HttpExecutorWorker(3, () => recording);
                var data = new ParseData { TargetAddress = site.Url, Responce = ParseData.EnumResponceType.RESPONSE_BODYONLY, NeedReturnResultCookie = true };
                data.BeforeTransfer(true);
                var guid = Guid.NewGuid();
                Assert.Equal(1u, worker.DownloadDirectly(data, guid, false, false, null, true));
                for (int i = 0; i < 100 && recording.Results.Count == 0; i++)
                    Thread.Sleep(50);
                Assert.Equal((guid, 200, "from worker", "sid=w1"), Assert.Single(recording.Results));
                Assert.Equal(new[] { "request " + site.Url, "response 200" }, recording.Traffic);
                Assert.Equal((3u, false), worker.GetStatus());
            }
        }

        [Fact]
        public void ResourceExecutor_KillsUnresponsiveWorker_ItsTasksFail()
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var sleeper = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            var factory = new ChannelFactory<IHttpExecutorWorker>(new BasicHttpBinding(), "http://127.0.0.1:1/");
            var worker = new WorkerInfo { WorkerId = 4000000000, Process = sleeper, State = WorkerState.Active, WcfConnection = new WcfKeeper<IHttpExecutorWorker>(factory, factory.CreateChannel()) };
            var task = new WorkerTask(worker.WorkerId);
            ((ConcurrentDictionary<Guid, WorkerTask>)typeof(ResourceExecutor).GetField("_awaitableTasks", flags).GetValue(ResourceExecutor.Instance)).TryAdd(Guid.NewGuid(), task);
            ((ConcurrentDictionary<uint, WorkerInfo>)typeof(ResourceExecutor).GetField("_workers", flags).GetValue(ResourceExecutor.Instance)).TryAdd(worker.WorkerId, worker);

            // the watcher finds it unresponsive, marks it Dead and ends its process
            Assert.True(sleeper.WaitForExit(10000));
            typeof(ResourceExecutor).GetMethod("ProcessDeadWorkers", flags).Invoke(ResourceExecutor.Instance, null);
            Assert.Equal("worker process died", task.TaskCompletionSource.Task.Result.error);
        }

        [Fact]
        public void HttpExecutorExe_StartsOpensTriesHostAndEndsWithParent()
        {
            var parent = Process.Start(new ProcessStartInfo("sleep", "2") { UseShellExecute = false });
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HttpExecutor.exe");
            var worker = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --address=\"net.pipe://localhost/None_HttpExecutorHost_0/HttpExecutorHost\" --pid={parent.Id} --id=7 --settings-path=\"{Path.GetTempPath()}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string output = worker.StandardOutput.ReadToEnd();
            Assert.True(worker.WaitForExit(30000));
            Assert.Equal(0, worker.ExitCode);
            Assert.Contains($"worker 7: service open at net.pipe://localhost/CyneRex_HttpExecutorWorker_{parent.Id}_7/HttpExecutorWorker", output);
            Assert.Contains("worker 7: could not connect", output);
            Assert.Contains($"worker 7: parent {parent.Id} is gone, ending", output);
        }

        [Fact]
        public void AutoSearchLogger_WritesOnlyWhileActive()
        {
            var target = new MemoryTarget { Layout = "${level}:${message}" };
            LogManager.Setup().LoadConfiguration(c => c.ForLogger().WriteTo(target));
            var logger = new AutoSearchLogger();
            logger.Write("hidden");
            logger.IsActive = true;
            logger.Write("shown");
            logger.Trace("traced");
            logger.IsActive = false;
            logger.Trace("hidden too");
            Assert.Equal(new[] { "Info:shown", "Trace:traced" }, target.Logs);
            LogManager.Configuration = null;
        }
    }
}
