/*
 * Carries the timestamp a stream's processing has reached and that stream's ID. The constructor
 * always leaves LastProgress false, and its setter is private.
 */
using System;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    public class ProgressEventArgs : EventArgs
    {
        public long TimestampTo { get; private set; }
        public StreamID StreamID { get; private set; }
        public bool LastProgress { get; private set; }

        public ProgressEventArgs(long tsTo, StreamID streamID)
        {
            TimestampTo = tsTo;
            StreamID = streamID;
            LastProgress = false;
        }
    }
}
