/*
 * Converts each voltage channel of an analog stream into a ContinuousNet variable and saves it to
 * the NexFile of the shared NexRawDataFile. For each stream item, ProcessItem picks a path from
 * the file's ADCBits. Above 16 bits, samples are bit-shifted by the stream's scale factor;
 * otherwise each value is mapped to a short with a fixed-range scaling. Both paths read smaller
 * channels in one call as ready-made fragments and larger ones chunk by chunk. In the chunked
 * case, chunks that follow on without a gap are merged into the current fragment. Timestamps are
 * converted with the channel's sampling frequency, and negative ones are placed at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaDex.Utilities;

using Branelor.DataStream;
using TalvaBex;
using TorvaDex.BranelorRawData;

namespace TorvaDex.Nex
{
    public class BranelorNexAnalogStreamHandler : BranelorStreamHandlerBase<InfoStreamAnalog>
    {
        /// <summary>
        /// Shared conversion target. It supplies the raw data reader, the ADC bit count, the
        /// per-stream shift amounts and the NexFile that variables are saved to.
        /// </summary>
        private NexRawDataFile nexRawDataFile;

        public BranelorNexAnalogStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamAnalog> stream, NexRawDataFile nexRawDataFile) : base(recordingHdrId, stream)
        {
            this.nexRawDataFile = nexRawDataFile;
        }

        protected override void ProcessItem(KeyValuePair<Guid, InfoStreamAnalog> item)
        {                       
            // More than 16 bits need the shifting path, because the samples written here are
            // shorts.
            if (this.nexRawDataFile.ADCBits > 16)
            {
                WriteDataForMoreThan16ADCBits(item);
            }
            else
            {
                WriteDataForUpTo16ADCBits(item);                
            }
        }

        private void WriteDataForMoreThan16ADCBits(KeyValuePair<Guid, InfoStreamAnalog> item)
        {
            // Only channels whose unit type is volts are written; any other channel gets no
            // variable.
            foreach (InfoChannel entity in item.Value.Entities.GetItems().Values)
            {
                if (entity.Unit.Type == enUnit.V)
                {
                    // The name joins channel label, channel ID and stream label; for example,
                    // label A1, ID 5 and stream Raw give AnSt-Label_A1_ID_5_Str_Raw.
                    string anSeriesName = "AnSt-Label_" + entity.Label + "_ID_" + entity.ID.ToString() + "_Str_" + item.Value.Label;
                    // The channel tick converted to a frequency sets the variable's rate and is
                    // reused for every timestamp conversion below.
                    decimal analogFreq = BranelorRawDataDefintions.ConvertTickInMicroSecToFrequencyInHz((int)entity.Tick);
                    using (var signalNet = new ContinuousNet(
                        anSeriesName,
                        (double)analogFreq))
                    {
                        // The stream's shift amount is looked up by stream GUID. It is used both
                        // to shift the samples and in the scaling, so the millivolt factor matches
                        // the shifted values.
                        int bitsToShift = nexRawDataFile.StreamScaleConversionFactor[item.Key];
                        long conversionFactor = entity.ConversionFactor;
                        var conversion = AdcConversion.ScalingADCtoMilliVoltWithAdcScaleFactor(
                            conversionFactor, 
                            entity.Unit, 
                            entity.ADZero, 
                            bitsToShift);
                        // Item1 of the conversion is the per-unit millivolt factor and Item2 the
                        // millivolt offset.
                        signalNet.ADtoMilliVolt = conversion.Item1;
                        signalNet.MilliVoltOffset = conversion.Item2;
                        signalNet.SampleFrequency = (double)analogFreq;
                        // The size reported by the recording header picks the read mode: below
                        // 1,000,000 the whole channel is read in one call (option 1), otherwise in
                        // chunks with option 4.
                        int readOption = nexRawDataFile.RawDataReader.RecordingHdr[this.recordingHdrId].GetSize(item.Key, entity.ID) < 1000000
                            ? 1 
                            : 4;
                        
                        if (readOption == 1)
                        {
                            foreach (var signalData in nexRawDataFile.RawDataReader.GetChannelData<int>(this.recordingHdrId, item.Key, entity.ID))
                            {
                                int timeStampInNexUnit;
                                // A negative fragment timestamp, which lies before recording
                                // start, is written at time zero.
                                if (signalData.Key < 0)
                                {
                                    timeStampInNexUnit = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(0, analogFreq);
                                }
                                else
                                {
                                    timeStampInNexUnit = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(signalData.Key, analogFreq);
                                }
                                signalNet.AddSignalFragment(timeStampInNexUnit, AdcConversion.ShiftingBits(signalData.Value, bitsToShift));
                            }
                        }
                        else
                        {                            
                            // Buffers the converted samples of one chunk only; it is cleared after
                            // each chunk.
                            List<short> analogValues = new List<short>();
                            // Expected timestamp of a chunk that would continue the previous
                            // fragment without a gap. It is -1 before any chunk has been read.
                            long nexTimestampInTicks = -1;
                            // Positions the reader on this channel so that the ReadNext calls
                            // below return its chunks in order.
                            nexRawDataFile.RawDataReader.SetReaderPosition(this.recordingHdrId, item.Key, entity.ID);
                            DataChunk<int> chunk;
                            do
                            {
                                chunk = nexRawDataFile.RawDataReader.ReadNextAnalogForTheSameID<int>(item.Key, entity.ID, readOption);
                                // Empty chunks are skipped, but the loop runs on until a chunk is
                                // flagged Last.
                                if (chunk.Data.Length != 0)
                                {
                                    analogValues.AddRange(AdcConversion.ShiftingBits(chunk.Data, bitsToShift));

                                    int sampleOffset = 0;
                                    if (chunk.TimeStamp < 0)
                                    {
                                        // For a negative start, sampleOffset counts the samples
                                        // before zero. For example, at 10 kHz each sample is 100
                                        // µs, so a timestamp of -250 gives 2.
                                        decimal sampleTimeInMicroS = (decimal)1e6 / analogFreq;
                                        sampleOffset = (int)(-chunk.TimeStamp / sampleTimeInMicroS);
                                    }
                                    // A chunk starting exactly where the previous one was expected
                                    // to end is appended to the current fragment; any gap or
                                    // overlap starts a new fragment.
                                    if (nexTimestampInTicks == chunk.TimeStamp)
                                    {
                                        signalNet.ContinueCurrentSignalFragment(analogValues.ToArray());
                                    }
                                    else
                                    {
                                        // start new fragment
                                        int timeStampInNexUnit;
                                        if (chunk.TimeStamp < 0)
                                        {
                                            timeStampInNexUnit = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(0, analogFreq);
                                        }
                                        else
                                        {
                                            timeStampInNexUnit = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(chunk.TimeStamp, analogFreq);
                                        }
                                        signalNet.AddSignalFragment(timeStampInNexUnit, analogValues.ToArray());
                                    }
                                    if (chunk.TimeStamp < 0)
                                    {
                                        // For a negative start, the sampleOffset samples are added
                                        // to the chunk length when predicting where the next chunk
                                        // begins.
                                        nexTimestampInTicks = chunk.TimeStamp + ((chunk.Data.Length + sampleOffset) * entity.Tick);
                                    }
                                    else
                                    {
                                        // Predicted next start is the chunk start plus samples
                                        // times tick; for example, a chunk at 1000 with 500
                                        // samples and tick 100 predicts 51000.
                                        nexTimestampInTicks = chunk.TimeStamp + (chunk.Data.Length * entity.Tick);
                                    }
                                    analogValues.Clear();
                                }
                            } while (!chunk.Last);
                        }
                        // The variable is saved once all fragments of the channel are added, then
                        // disposed by the using block.
                        this.nexRawDataFile.NexFile.SaveFileVariable(signalNet);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the path above, but with no shifting. Each sample goes through
        /// MapAdcIntValueToShort, and scaling uses the fixed-range conversion without a shift
        /// amount.
        /// </summary>
        private void WriteDataForUpTo16ADCBits(KeyValuePair<Guid, InfoStreamAnalog> item)
        {
            foreach (InfoChannel entity in item.Value.Entities.GetItems().Values)
            {
                if (entity.Unit.Type == enUnit.V)
                {
                    string anSeriesName = "AnSt-Label_" + entity.Label + "_ID_" + entity.ID.ToString() + "_Str_" + item.Value.Label;
                    decimal analogFreq = BranelorRawDataDefintions.ConvertTickInMicroSecToFrequencyInHz((int)entity.Tick);
                    using (var signalNet = new ContinuousNet(
                        anSeriesName,
                        (double)analogFreq))
                    {
                        long conversionFactor = entity.ConversionFactor;
                        // The fixed-range scaling takes only the conversion factor, unit and
                        // ADZero.
                        var conversion = AdcConversion.ScalingADCtoMilliVoltWithFixRange(
                            conversionFactor,
                            entity.Unit,
                            entity.ADZero);
                        signalNet.ADtoMilliVolt = conversion.Item1;
                        signalNet.MilliVoltOffset = conversion.Item2;
                        signalNet.SampleFrequency = (double)analogFreq;
                        int readOption = nexRawDataFile.RawDataReader.RecordingHdr[this.recordingHdrId].GetSize(item.Key, entity.ID) < 1000000
                            ? 1
                            : 4;
                        if (readOption == 1)
                        {
                            foreach (var signalData in nexRawDataFile.RawDataReader.GetChannelData<int>(this.recordingHdrId, item.Key, entity.ID))
                            {
                                int timeStampInNexUnit;
                                if (signalData.Key < 0)
                                {
                                    timeStampInNexUnit = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(0, analogFreq);
                                }
                                else
                                {
                                    timeStampInNexUnit = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(signalData.Key, analogFreq);
                                }
                                // Whole-channel read: each fragment's int samples are mapped to
                                // short one by one.
                                signalNet.AddSignalFragment(timeStampInNexUnit, Array.ConvertAll(signalData.Value, AdcConversion.MapAdcIntValueToShort));
                            }
                        }
                        else
                        {
                            List<short> analogValues = new List<short>();
                            long nexTimestampInTicks = -1;
                            nexRawDataFile.RawDataReader.SetReaderPosition(this.recordingHdrId, item.Key, entity.ID);
                            DataChunk<int> chunk;
                            do
                            {
                                chunk = nexRawDataFile.RawDataReader.ReadNextAnalogForTheSameID<int>(item.Key, entity.ID, readOption);
                                if (chunk.Data.Length != 0)
                                {
                                    // Chunked read: the chunk's samples are mapped to short before
                                    // buffering.
                                    analogValues.AddRange(chunk.Data.Select(AdcConversion.MapAdcIntValueToShort));

                                    int sampleOffset = 0;
                                    if (chunk.TimeStamp < 0)
                                    {
                                        decimal sampleTimeInMicroS = (decimal)1e6 / analogFreq;
                                        sampleOffset = (int)(- chunk.TimeStamp / sampleTimeInMicroS);
                                    }
                                    // Same gap test as the chunked path above: equal timestamps
                                    // continue the fragment, anything else starts a new one.
                                    if (nexTimestampInTicks == chunk.TimeStamp)
                                    {
                                        signalNet.ContinueCurrentSignalFragment(analogValues.ToArray());
                                    }
                                    else
                                    {
                                        // start new fragment
                                        int timeStampInNexUnit;
                                        if (chunk.TimeStamp < 0)
                                        {
                                            timeStampInNexUnit = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(0, analogFreq);
                                        }
                                        else
                                        {
                                            timeStampInNexUnit = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(chunk.TimeStamp, analogFreq);
                                        }
                                        signalNet.AddSignalFragment(timeStampInNexUnit, analogValues.ToArray());
                                    }
                                    if (chunk.TimeStamp < 0)
                                    {
                                        nexTimestampInTicks = chunk.TimeStamp + ((chunk.Data.Length + sampleOffset) * entity.Tick);
                                    }
                                    else
                                    {
                                        nexTimestampInTicks = chunk.TimeStamp + (chunk.Data.Length * entity.Tick);
                                    }
                                    analogValues.Clear();
                                }
                            } while (!chunk.Last);
                        }
                        // Saved after the chunk flagged Last, or after the whole-channel read, has
                        // been added.
                        this.nexRawDataFile.NexFile.SaveFileVariable(signalNet);
                    }
                }
            }
        }
    }
}
