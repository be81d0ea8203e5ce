using System;

namespace Global.Args
{
    [Serializable]
    public class OutOfMemoryEventArgs : EventArgs
    {
        /// <summary>
        /// Parameterless form leaves CommitMemory and Memory at zero.
        /// </summary>
        public OutOfMemoryEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OutOfMemoryEventArgs class.
        /// </summary>
        /// <param name="commitMemory">Approximate based on performance delta data.</param>
        /// <param name="memory">Approximate based on performance delta data.</param>
        public OutOfMemoryEventArgs(long commitMemory, long memory)
        {
            CommitMemory = commitMemory;
            Memory = memory;
        }

        public long CommitMemory { get; }

        public long Memory { get; }
    }
}
