using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Global;
using Global.SettingsManager;
using Global.WcfHelpers;
using NLog;

namespace CommonTypes.HttpExecutor
{
    /// <summary>
    /// HttpExecutor.exe --address=HOST_ADDRESS --pid=PARENT_PID --id=WORKER_ID --settings-path=FOLDER
    /// </summary>
    internal static class Program
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        private static int Main(string[] args)
        {
            string Arg(string name) => args.Where(a => a.StartsWith("--" + name + "=")).Select(a => a.Substring(name.Length + 3).Trim('"')).FirstOrDefault();
            string hostAddress = Arg("address");
            if (hostAddress == null || !int.TryParse(Arg("pid"), out int parentPid) || !uint.TryParse(Arg("id"), out uint workerId))
            {
                Console.Error.WriteLine("usage: HttpExecutor.exe --address=HOST_ADDRESS --pid=PARENT_PID --id=WORKER_ID [--settings-path=FOLDER]");
                return 2;
            }
            if (Arg("settings-path") != null)
            {
                SettingsLocationManager.Instance.BaseLocation = Arg("settings-path");
            }

            WcfKeeper<IHttpExecutorHost> host = null;
            var worker = new HttpExecutorWorker(workerId, () => host.Service);
            var ownAddress = new Uri($"net.pipe://localhost/{Variables.GetProductState()}_HttpExecutorWorker_{parentPid}_{workerId}");
            var hostInfo = new HostInfo
            {
                HostAdresses = new[] { ownAddress },
                HostType = typeof(HttpExecutorWorker),
                HostObj = worker,
                EndPointAdresses = new[] { "HttpExecutorWorker" },
                EndPointType = typeof(IHttpExecutorWorker),
                OverrideBufferSize = int.MaxValue
            };
            if (!WcfHelper.CreateHost(out var serviceHost, hostInfo))
            {
                return 1;
            }
            Console.WriteLine("worker {0}: service open at {1}/HttpExecutorWorker", workerId, ownAddress);

            if (WcfHelper.CreateChannel(out host, new ChannelInfo { EndPointAdress = hostAddress, ConnectTriesCount = 6 }))
            {
                host.Service.ConnectToWorker(ownAddress + "/HttpExecutorWorker");
                Console.WriteLine("worker {0}: connected to {1}", workerId, hostAddress);
            }
            else
            {
                _log.Error($"HttpExecutor {workerId}: could not connect to {hostAddress}");
                Console.WriteLine("worker {0}: could not connect to {1}", workerId, hostAddress);
            }

            while (IsRunning(parentPid))
            {
                Thread.Sleep(500);
            }
            Console.WriteLine("worker {0}: parent {1} is gone, ending", workerId, parentPid);
            serviceHost.Close();
            return 0;
        }

        private static bool IsRunning(int pid)
        {
            try
            {
                using (var process = Process.GetProcessById(pid))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
