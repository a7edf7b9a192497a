/*
 * Writes each event entity of an event stream to the NexFile. The entity becomes an interval
 * variable when any of its events has a positive duration, and a plain event variable otherwise.
 * Event times are scaled from a microsecond unit to the file's timestamp tick. Events with
 * negative timestamps are dropped, and scaled values are truncated by the int cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.DataStream;
using TorvaDex.BranelorRawData;
using TalvaBex;

namespace TorvaDex.Nex
{
    public class BranelorNexEventStreamHandler : BranelorStreamHandlerBase<InfoStreamEvent>
    {
        private NexRawDataFile nexRawDataFile;

        public BranelorNexEventStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamEvent> stream, NexRawDataFile nexRawDataFile) : base(recordingHdrId, stream)
        {
            this.nexRawDataFile = nexRawDataFile;
        }

        protected override void ProcessItem(KeyValuePair<Guid, InfoStreamEvent> item)
        {
            foreach (InfoEvent entity in item.Value.Entities.GetItems().Values)
            {
                string evSeriesName = "EvSt-Label_" + entity.Label + "_ID_" + entity.ID.ToString() + "_Str_" + item.Value.Label;

                // Event timestamps are treated as seconds with exponent -6 when computing the
                // scale to TsTick.
                var branelorTimeStampTick = new Unit(enUnit.s, -6);
                double scaleTs = NexRawDataFile.GetUnitToTickInMicroSeconds(branelorTimeStampTick, this.nexRawDataFile.TsTick);

                var events = nexRawDataFile.RawDataReader.GetEvents<int>(recordingHdrId, item.Key, entity.ID);
                // One event with a positive duration is enough to write the whole entity as
                // intervals.
                if (events.Any(ev => ev.Duration > 0))
                {
                    using (var nexIntervalNet = new IntervalNet(evSeriesName, nexRawDataFile.TsFrequency))
                    {
                        // Starts and ends use the same non-negative filter, so they stay paired
                        // one to one. Each end is the start plus the duration, scaled.
                        var tss = events.Where(ev => ev.TimeStamp >= 0).Select(ev => (int)(ev.TimeStamp * scaleTs)).ToArray();
                        var tesInMicroS = events.Where(ev => ev.TimeStamp >= 0).Select(ev => (int)((ev.TimeStamp + ev.Duration) * scaleTs)).ToArray();
                        if (tss.Length == tesInMicroS.Length && tss.Length > 0)
                        {
                            nexIntervalNet.AddTimestampIntervalRange(tss, tesInMicroS);
                        }
                        // Saved even when no timestamp passed the filter, leaving an empty
                        // variable.
                        this.nexRawDataFile.NexFile.SaveFileVariable(nexIntervalNet);
                    }
                }
                else
                {
                    using (var nexEventNet = new EventNet(evSeriesName, nexRawDataFile.TsFrequency))
                    {
                        var evtss = events.Where(ev => ev.TimeStamp >= 0).Select(ev => (int)(ev.TimeStamp * scaleTs)).ToArray();
                        if (evtss.Length > 0)
                        {
                            nexEventNet.AddTimestampRange(evtss);
                        }
                        // Saved even when empty, like the interval case.
                        this.nexRawDataFile.NexFile.SaveFileVariable(nexEventNet);
                    }
                }                
            }
        }
    }
}
