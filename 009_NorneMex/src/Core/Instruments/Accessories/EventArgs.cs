using System;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// A packet of one stream as it travels from an out port to the instruments behind it: the
    /// stream it belongs to and the time stamp (µs) of its first item.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        private readonly long timestamp;

        public StreamID StreamID { get; private set; }

        public DataEventArgs(StreamID streamID, long timestamp)
        {
            StreamID = streamID;
            this.timestamp = timestamp;
        }

        public long GetTimestamp()
        {
            return timestamp;
        }
    }

    public class DataPacketEventArgs : DataEventArgs
    {
        public DataPacketEventArgs(StreamID streamID, long timestamp) : base(streamID, timestamp) { }
    }

    /// <summary>
    /// The last packet of a stream: acquisition has finished.
    /// </summary>
    public class StopPacketEventsArgs : DataEventArgs
    {
        public StopPacketEventsArgs(StreamID streamID, long timestamp) : base(streamID, timestamp) { }
    }

    public class SpikeTimestampsEventArgs : DataEventArgs
    {
        public SpikeTimestampsEventArgs(StreamID streamID, long timestamp) : base(streamID, timestamp) { }
    }

    public class HeartbeatTimestampsEventArgs : DataEventArgs
    {
        public HeartbeatTimestampsEventArgs(StreamID streamID, long timestamp) : base(streamID, timestamp) { }
    }

    public class EventTimestampsEventArgs : DataEventArgs
    {
        public EventTimestampsEventArgs(StreamID streamID, long timestamp) : base(streamID, timestamp) { }
    }

    public class DataSegmentEventArgs : DataEventArgs
    {
        public DataSegmentEventArgs(StreamID streamID, long timestamp) : base(streamID, timestamp) { }
    }

    public class DataSweepsEventArgs : DataEventArgs
    {
        public DataSweepsEventArgs(StreamID streamID, long timestamp) : base(streamID, timestamp) { }
    }

    public class DataAverageEventArgs : DataEventArgs
    {
        public DataAverageEventArgs(StreamID streamID, long timestamp) : base(streamID, timestamp) { }
    }

    /// <summary>
    /// A trigger event of an event stream as an out port sends it.
    /// </summary>
    public class TriggerTimestampsEventArgs : DataEventArgs
    {
        public TriggerEvent Event { get; private set; }

        public TriggerTimestampsEventArgs(StreamID streamID, TriggerEvent triggerEvent) : base(streamID, triggerEvent.TimeStamp)
        {
            Event = triggerEvent;
        }

        /// <summary>
        /// Time stamp (µs), event (entity) ID, and info values (16 of them may hold a Guid).
        /// </summary>
        public class TriggerEvent
        {
            public long TimeStamp { get; set; }
            public int EventID { get; set; }
            public int[] Info { get; set; }
        }
    }

    /// <summary>
    /// A trigger as an instrument handles it: time stamp (µs), stream, event ID and the Guid carried
    /// in the event's info, if any.
    /// </summary>
    public class TriggerEventArgs : EventArgs
    {
        public long Timestamp { get; private set; }
        public StreamID StreamID { get; private set; }
        public int EventID { get; private set; }
        public Guid? GuidFromEventInfo { get; private set; }

        public TriggerEventArgs(long timestamp, StreamID streamID, int eventID, Guid? guidFromEventInfo)
        {
            Timestamp = timestamp;
            StreamID = streamID;
            EventID = eventID;
            GuidFromEventInfo = guidFromEventInfo;
        }
    }

    /// <summary>
    /// Event bundles that an explorer read from a file.
    /// </summary>
    public class EventBundlesFromFileEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Passed to an instrument when data processing starts.
    /// </summary>
    public class StartDataProcessingEventArgs : EventArgs
    {
    }
}
