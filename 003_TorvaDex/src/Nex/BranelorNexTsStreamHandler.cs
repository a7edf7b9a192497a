/*
 * Writes each timestamp entity of a timestamp stream to the NexFile as a NeuronNet variable. A
 * scale from the entity's own unit to the file's timestamp tick is applied to every timestamp.
 * Negative timestamps are dropped, and the int cast truncates any fractional part.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.DataStream;
using TorvaDex.BranelorRawData;
using TalvaBex;

namespace TorvaDex.Nex
{
    public class BranelorNexTsStreamHandler : BranelorStreamHandlerBase<InfoStreamTimeStamp>
    {
        private NexRawDataFile nexRawDataFile;

        public BranelorNexTsStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamTimeStamp> stream, NexRawDataFile nexRawDataFile) : base(recordingHdrId, stream)
        {
            this.nexRawDataFile = nexRawDataFile;
        }

        protected override void ProcessItem(KeyValuePair<Guid, InfoStreamTimeStamp> item)
        {
            foreach (InfoTimeStamp entity in item.Value.Entities.GetItems().Values)
            {
                string spikeSeriesName = "TsSt-Label_" + entity.Label + "_ID_" + entity.ID.ToString() + "_Str_" + item.Value.Label;

                // The scale depends on each entity's unit, so entities with different units are
                // converted separately.
                double scaleTs = NexRawDataFile.GetUnitToTickInMicroSeconds(entity.Unit, this.nexRawDataFile.TsTick);
                using (var nexNeuronNet = new NeuronNet(spikeSeriesName, nexRawDataFile.TsFrequency))
                {
                    var timeStampEntityTimestamps = nexRawDataFile.RawDataReader.GetTimeStamps(this.recordingHdrId, item.Key, entity.ID);
                    // With no timestamps the range call is skipped, but the empty variable is
                    // still saved below.
                    if (timeStampEntityTimestamps.Length > 0)
                    {
                        nexNeuronNet.AddTimestampRange(timeStampEntityTimestamps.Where(ts => ts.Timestamp >= 0).Select(ts => (int)(ts.Timestamp * scaleTs)).ToArray());
                    }
                    this.nexRawDataFile.NexFile.SaveFileVariable(nexNeuronNet);
                }

            }
        }
    }
}
