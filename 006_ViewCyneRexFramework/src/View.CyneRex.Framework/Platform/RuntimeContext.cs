using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyneRex.Platform.Async;
using NLog;

namespace CyneRex.Platform.Runtime
{
    /// <summary>
    /// The running program: its services and the token cancelled when it stops.
    /// </summary>
    public class RuntimeContext
    {
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>
        {
            { typeof(IBackgroundTaskManager), new BackgroundTaskManager() }
        };

        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();

        public static RuntimeContext Current { get; } = new RuntimeContext();

        public CancellationToken CancellationToken => _stopping.Token;

        public static T GetRequiredService<T>()
        {
            return Services.TryGetValue(typeof(T), out var service) ? (T)service : throw new InvalidOperationException($"No service {typeof(T).Name}");
        }

        public void Stop() => _stopping.Cancel();
    }
}

namespace CyneRex.Platform.Async
{
    public interface IBackgroundTaskManager
    {
        /// <summary>
        /// Runs the loop in the background (it ends itself when RuntimeContext.Current is cancelled).
        /// </summary>
        void Add(Func<ValueTask> task);
    }

    internal sealed class BackgroundTaskManager : IBackgroundTaskManager
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public void Add(Func<ValueTask> task)
        {
            Task.Run(async () =>
            {
                try
                {
                    await task();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    _log.Error(e, "Background task failed");
                }
            });
        }
    }
}
