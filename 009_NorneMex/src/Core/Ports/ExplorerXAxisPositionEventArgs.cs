using System;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Offset and Range are always set. The two recording values stay null unless the four-argument
    /// constructor is used.
    /// </summary>
    public class ExplorerXAxisPositionEventArgs : EventArgs
    {
        public ExplorerXAxisPositionEventArgs(long offset, long range)
        {
            Offset = offset;
            Range = range;
        }

        public ExplorerXAxisPositionEventArgs(long offset, long range, long recordingOffset, long recordingDuration) : this(offset, range)
        {
            RecordingOffset = recordingOffset;
            RecordingDuration = recordingDuration;
        }

        public long Offset { get; }
        public long Range { get; }

        /// <summary>
        /// The offset of the recording in the data source in frames.
        /// null if not available.
        /// </summary>
        public Nullable<long> RecordingOffset { get; }

        /// <summary>
        /// The overall duration of the recording in the data source in frames. 
        /// null if not available.
        /// </summary>
        public Nullable<long> RecordingDuration { get; } 
    }
}
