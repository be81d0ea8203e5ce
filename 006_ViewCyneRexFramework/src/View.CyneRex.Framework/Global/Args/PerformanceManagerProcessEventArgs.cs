/*
 * Packages a process's ID, parent ID, name and a known-process ID into serializable event
 * arguments, fixed by the constructor through private setters. Only the known-name flag stays
 * publicly settable afterward. Also defines a three-value proxy usage enum.
 */
using System;

namespace Global.Args
{
    [Serializable]
    public class PerformanceManagerProcessEventArgs : EventArgs
    {
        /// <summary>
        /// ProcessID.
        /// </summary>
        public int ProcessId { get; private set; }

        /// <summary>
        /// Parent Process ID.
        /// </summary>
        public int ParentProcessId { get; private set; }

        /// <summary>
        /// Process name.
        /// </summary>
        public string ProcessName { get; private set; }

        public int KnownProcessId { get; private set; }

        /// <summary>
        /// The constructor leaves this false; only a later assignment sets it.
        /// </summary>
        public bool IsKnownProcessName { get; set; }

        public PerformanceManagerProcessEventArgs(int processId, int parentProcessId, string processName,
            int knownProcessId)
        {
            ProcessId = processId;
            ParentProcessId = parentProcessId;
            ProcessName = processName;
            KnownProcessId = knownProcessId;
        }
    }

    public enum IntegrationProxyUsageKind
    {
        None = 0,
        UseProfileProxy = 1,
        OverrideProxyString = 2
    }
}
