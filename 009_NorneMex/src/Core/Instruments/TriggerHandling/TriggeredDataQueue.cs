using System.Collections.Generic;
using System.Linq;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Buffers the packets of the triggered streams, per stream in arrival order, until the
    /// trigger windows that need them have been handed out.
    /// </summary>
    public class TriggeredDataQueue
    {
        private readonly object syncLock = new object();
        private readonly Dictionary<StreamID, List<DataEventArgs>> streams = new Dictionary<StreamID, List<DataEventArgs>>();

        public void AddData(StreamID streamID, DataEventArgs data)
        {
            lock (syncLock)
            {
                if (!streams.TryGetValue(streamID, out var packets))
                    streams[streamID] = packets = new List<DataEventArgs>();
                packets.Add(data);
            }
        }

        /// <summary>
        /// True while no stream has sent data since the last ClearAllData.
        /// </summary>
        public bool IsEmpty()
        {
            lock (syncLock)
                return streams.Count == 0;
        }

        /// <summary>
        /// True when packets are buffered.
        /// </summary>
        public bool HasData()
        {
            lock (syncLock)
                return streams.Values.Any(p => p.Count > 0);
        }

        /// <summary>
        /// The packets with from &lt;= time stamp &lt; to of all streams, in time stamp order. They
        /// stay buffered for overlapping windows until CatchUp.
        /// </summary>
        public List<DataEventArgs> GetDataPacketsFromTo(long from, long to)
        {
            lock (syncLock)
            {
                return streams.Values.SelectMany(p => p)
                    .Where(d => d.GetTimestamp() >= from && d.GetTimestamp() < to)
                    .OrderBy(d => d.GetTimestamp()).ToList();
            }
        }

        /// <summary>
        /// Drops the packets before the given time stamp.
        /// </summary>
        public void CatchUp(long timestamp)
        {
            lock (syncLock)
            {
                foreach (var packets in streams.Values)
                    packets.RemoveAll(d => d.GetTimestamp() < timestamp);
            }
        }

        public void ClearAllData()
        {
            lock (syncLock)
                streams.Clear();
        }
    }
}
