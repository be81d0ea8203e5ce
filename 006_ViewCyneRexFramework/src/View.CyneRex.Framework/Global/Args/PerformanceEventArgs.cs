using System;

namespace Global.Args
{
    [Serializable]
    public class PerformanceEventArgs : EventArgs
    {
        /// <summary>
        /// Every value is fixed here and has no setter, so one handler cannot change what later
        /// handlers of the same event receive. CpuUsage is stored as given.
        /// </summary>
        public PerformanceEventArgs(long availCommitMemory, long availMemory, float cpuUsage, bool showWarning)
        {
            AvailCommitMemory = availCommitMemory;
            AvailMemory = availMemory;
            CpuUsage = cpuUsage;
            ShowWarning = showWarning;
        }

        /// <summary>
        /// Approximate available system commit memory.
        /// </summary>
        public long AvailCommitMemory { get; }
        /// <summary>
        /// Approximate available system physical memory.
        /// </summary>
        public long AvailMemory { get; }
        /// <summary>
        /// Current CPU utilization (from 0.0 to 1.0).
        /// </summary>
        public float CpuUsage { get; }
        /// <summary>
        /// OutOfMemory or HighCpuUsage event has been triggered.
        /// </summary>
        public bool ShowWarning { get; }
    }
}
