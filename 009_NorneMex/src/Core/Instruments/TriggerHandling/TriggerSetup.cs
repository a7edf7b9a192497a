using System.Collections.Generic;
using System.Diagnostics;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// The trigger setup of an instrument: the start and stop trigger of a recording, two window
    /// triggers (TriggerConfig1 and TriggerConfig2), the streams whose data goes into the windows of
    /// each, and the streams processed continuously.
    /// </summary>
    public class TriggerSetup
    {
        public TriggerConfiguration StartTriggerConfiguration { get; set; }
        public TriggerConfiguration StopTriggerConfiguration { get; set; }
        public TriggerConfiguration TriggerConfig1 { get; set; }
        public TriggerConfiguration TriggerConfig2 { get; set; }

        public List<StreamID> TriggeredStreamIDs1 { get; } = new List<StreamID>();
        public List<StreamID> TriggeredStreamIDs2 { get; } = new List<StreamID>();
        public List<StreamID> ContinuousStreamIDs { get; } = new List<StreamID>();

        public TriggerSetup(TriggerConfiguration start, TriggerConfiguration stop, TriggerConfiguration config1, TriggerConfiguration config2)
        {
            StartTriggerConfiguration = start;
            StopTriggerConfiguration = stop;
            TriggerConfig1 = config1;
            TriggerConfig2 = config2;
        }

        /// <summary>
        /// True when the stream's data goes into the windows of TriggerConfig1 (firstInterval) or
        /// TriggerConfig2 (secondInterval).
        /// </summary>
        public bool IsTriggeredStreamID(StreamID streamID, out bool firstInterval, out bool secondInterval)
        {
            firstInterval = TriggeredStreamIDs1.Contains(streamID);
            secondInterval = TriggeredStreamIDs2.Contains(streamID);
            return firstInterval || secondInterval;
        }

        public bool IsContinuousStream(StreamID streamID)
        {
            return ContinuousStreamIDs.Contains(streamID);
        }

        /// <summary>
        /// True when the event opens a window of TriggerConfig1 (firstInterval) or TriggerConfig2
        /// (secondInterval).
        /// </summary>
        public bool IsTrigger(StreamID streamID, int eventID, out bool firstInterval, out bool secondInterval)
        {
            firstInterval = OpensWindow(TriggerConfig1, streamID, eventID);
            secondInterval = OpensWindow(TriggerConfig2, streamID, eventID);
            return firstInterval || secondInterval;
        }

        private static bool OpensWindow(TriggerConfiguration c, StreamID streamID, int eventID)
        {
            return c != null && (c.IsStartTrigger(streamID, eventID) || c.IsSweepTrigger(streamID, eventID) || c.IsDurationTrigger(streamID, eventID));
        }

        public bool IsStartTriggerStreamID(StreamID streamID, int eventID)
        {
            return StartTriggerConfiguration.IsStartTrigger(streamID, eventID);
        }

        public bool IsStopTriggerStreamID(StreamID streamID, int eventID)
        {
            return StopTriggerConfiguration.IsStopTrigger(streamID, eventID);
        }

        public void DebugPrint()
        {
            foreach (var c in new[] { StartTriggerConfiguration, StopTriggerConfiguration, TriggerConfig1, TriggerConfig2 })
                Trace.Write(c?.DebugPrint());
        }
    }
}
