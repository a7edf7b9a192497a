using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiEvent;

namespace TormeraDataHandling
{
    /// <summary>
    /// An Abet event file is a LiEvent marker file: its marker names are the event names, and
    /// each marker gives a (start, duration) pair in µs.
    /// </summary>
    public class AbetFileHandling
    {
        private readonly Events events;
        private readonly List<string> eventNames;

        public AbetFileHandling(string abetEventFilePath)
        {
            events = Events.FromFile(abetEventFilePath);
            if (events == null)
            {
                throw new FileNotFoundException("Abet event file not found", abetEventFilePath);
            }
            // The order of this list is the marker index used by GetAllEventsForMarkerIndex.
            eventNames = events.MarkerNames.ToList();
        }

        public List<string> GetTormeraEventNames()
        {
            return new List<string>(eventNames);
        }

        /// <summary>
        /// The Abet session is stretched to this duration: the scaled times are
        /// (time - session offset) * durationUs / session duration.
        /// </summary>
        public void SetCorrectionDuration(long durationUs)
        {
            events.CorrectionDuration = durationUs;
        }

        /// <summary>
        /// The (start, duration) pairs of the markers of one event name, scaled when the duration
        /// correction is used, else as stored in the file.
        /// </summary>
        public List<Tuple<long, long>> GetAllEventsForMarkerIndex(int markerIndex, bool durationCorrectionUsed)
        {
            return events.GetMarkers(eventNames[markerIndex])
                .Select(m => durationCorrectionUsed
                    ? Tuple.Create(m.StartTimeScaled, m.DurationScaled)
                    : Tuple.Create(m.StartTime, m.Duration))
                .ToList();
        }
    }
}
