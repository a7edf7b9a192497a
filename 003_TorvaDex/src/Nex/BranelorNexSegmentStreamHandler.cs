/*
 * Writes each segment entity of a segment stream as a WaveformNet variable in the NexFile, built
 * only from the entity's first source channel. ProcessItem chooses a path from the file's ADCBits.
 * Above 16 bits, samples are shifted by the stream's scale factor, and sweep, anti-stim and
 * average sub-types are read. Up to 16 bits, samples are mapped to short and every chunk is read
 * as a plain segment. Segment timestamps are reduced by the pre-interval, and waveforms that end
 * up before zero are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.DataStream;
using TorvaDex.Utilities;
using TorvaDex.BranelorRawData;

using TalvaBex;

namespace TorvaDex.Nex
{
    public class BranelorNexSegmentStreamHandler : BranelorStreamHandlerBase<InfoStreamSegment>
    {
        /// <summary>
        /// Supplies the reader, ADC bit count, per-stream shift table and the NexFile for saving.
        /// </summary>
        private NexRawDataFile nexRawDataFile;

        public BranelorNexSegmentStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamSegment> stream, NexRawDataFile nexRawDataFile) : base(recordingHdrId, stream)
        {
            this.nexRawDataFile = nexRawDataFile;
        }

        protected override void ProcessItem(KeyValuePair<Guid, InfoStreamSegment> item)
        {
           // Above 16 bits, samples are shifted to fit the short waveform values; otherwise they
           // are mapped directly.
           if(this.nexRawDataFile.ADCBits > 16)
            {
                WriteDataForMoreThan16ADCBits(item);
            }
            else
            {
                WriteDataForUpTo16ADCBits(item);
            }
        }

        private void WriteDataForMoreThan16ADCBits(KeyValuePair<Guid, InfoStreamSegment> item)
        {
            foreach (InfoSegment entity in item.Value.Entities.GetItems().Values)
            {
                string seSeriesName = "SeSt-Label_" + entity.Label + "_ID_" + entity.ID.ToString() + "_Str_" + item.Value.Label;

                // The waveform rate comes from the first source channel's tick; an entity with no
                // source channels makes First() throw.
                using (var nexWaveformNet = new WaveformNet(seSeriesName, (double)BranelorRawDataDefintions.ConvertTickInMicroSecToFrequencyInHz((int)entity.SourceChannels.Values.First().Tick)))
                {
                    // Shift amount for this stream, used for both the samples and the millivolt
                    // scaling.
                    int bitsToShift = nexRawDataFile.StreamScaleConversionFactor[item.Key];

                    var sourceChannel = entity.SourceChannels.Values.FirstOrDefault();
                    // A source channel with no unit is given volts with exponent -12 before
                    // scaling.
                    if(sourceChannel.Unit.Type == enUnit.None)
                    {
                        var defaultUnit = new Unit(enUnit.V, -12);
                        sourceChannel.Unit = defaultUnit;
                    }
                    var conversion = AdcConversion.ScalingADCtoMilliVoltWithAdcScaleFactor(
                                    sourceChannel.ConversionFactor,
                                    sourceChannel.Unit,
                                    sourceChannel.ADZero,
                                    bitsToShift);
                    nexWaveformNet.ADtoMilliVolt = conversion.Item1;
                    nexWaveformNet.MilliVoltOffset = conversion.Item2;
                    var analogFreq = BranelorRawDataDefintions.ConvertTickInMicroSecToFrequencyInHz((int)sourceChannel.Tick);
                    nexWaveformNet.WaveformFrequency = (double) analogFreq;
                    // preInterval converts PreInterval from microseconds to samples; for example,
                    // 1000 at 20 kHz gives 1000 * 0.02 = 20.
                    int preInterval = (int)(entity.PreInterval * (analogFreq / 1000000M)); // samples

                    // Positions the reader on this entity before the sequential ReadNext calls.
                    nexRawDataFile.RawDataReader.SetReaderPosition(this.recordingHdrId, item.Key, entity.ID);

                    // Sweep and AntiStimRecording are read as segments. Average is read as mean
                    // traces. With any other sub-type, nothing is read and an empty variable is
                    // saved.
                    if (item.Value.DataSubType == enSegmentSubType.Sweep || 
                        item.Value.DataSubType == enSegmentSubType.AntiStimRecording)
                    {
                        DataSegment<int> lastChunk;
                        do
                        {
                            lastChunk = nexRawDataFile.RawDataReader.ReadNextSegment<int>(item.Key, entity.ID, 4);
                            // A null chunk ends reading even if no chunk was flagged Last.
                            if(lastChunk == null) { break; }

                            if(lastChunk.TimeStamp >= 0)
                            {
                                // The sample count per waveform is taken from the first chunk with
                                // a non-negative timestamp.
                                if (nexWaveformNet.WaveformSamplePoints == 0)
                                {
                                    nexWaveformNet.WaveformSamplePoints = lastChunk.Segments[sourceChannel.ID].Length;                                    
                                }
                                // The segment timestamp is converted with the source channel's
                                // frequency and then moved back by preInterval.
                                int nexSegmenTs = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(lastChunk.TimeStamp, analogFreq);
                                nexSegmenTs -= preInterval;
                                // Waveforms whose start falls before zero after the pre-interval
                                // shift are dropped.
                                if(nexSegmenTs >= 0)
                                {
                                    nexWaveformNet.AddWaveform(nexSegmenTs, AdcConversion.ShiftingBits(lastChunk.Segments[sourceChannel.ID], bitsToShift));
                                }
                            }
                        } while (!lastChunk.Last);
                    }
                    else if (item.Value.DataSubType == enSegmentSubType.Average)
                    {
                        DataAverage<int> lastChunk;
                        do
                        {
                            lastChunk = nexRawDataFile.RawDataReader.ReadNextAverage<int>(item.Key, entity.ID, 4);
                            if (lastChunk == null) { break; }

                            // Averages are placed at their From time, with no pre-interval
                            // subtraction.
                            if (lastChunk.From >= 0)
                            {
                                if (nexWaveformNet.WaveformSamplePoints == 0)
                                {
                                    nexWaveformNet.WaveformSamplePoints = lastChunk.Mean.Length;
                                }
                                int nexSegmenTs = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(lastChunk.From, analogFreq);
                                if (nexSegmenTs >= 0)
                                {
                                    nexWaveformNet.AddWaveform(nexSegmenTs, AdcConversion.ShiftingBits(lastChunk.Mean, bitsToShift));
                                }
                            }
                        } while (!lastChunk.Last);
                    }

                    // Saved after reading ends, even when no waveform was added.
                    this.nexRawDataFile.NexFile.SaveFileVariable(nexWaveformNet);
                }
            }
        }

        /// <summary>
        /// Same as the path above, but without shifting or a sub-type check: every chunk is read as
        /// a segment, and each sample goes through MapAdcIntValueToShort.
        /// </summary>
        private void WriteDataForUpTo16ADCBits(KeyValuePair<Guid, InfoStreamSegment> item)
        {
            foreach (InfoSegment entity in item.Value.Entities.GetItems().Values)
            {
                string seSeriesName = "SeSt-Label_" + entity.Label + "_ID_" + entity.ID.ToString() + "_Str_" + item.Value.Label;

                using (var nexWaveformNet = new WaveformNet(seSeriesName, (double)BranelorRawDataDefintions.ConvertTickInMicroSecToFrequencyInHz((int)entity.SourceChannels.Values.First().Tick)))
                {
                    var sourceChannel = entity.SourceChannels.Values.FirstOrDefault();
                    if (sourceChannel.Unit.Type == enUnit.None)
                    {
                        var defaultUnit = new Unit(enUnit.V, -12);
                        sourceChannel.Unit = defaultUnit;
                    }
                    // The fixed-range scaling takes no shift amount.
                    var conversion = AdcConversion.ScalingADCtoMilliVoltWithFixRange(
                                    sourceChannel.ConversionFactor,
                                    sourceChannel.Unit,
                                    sourceChannel.ADZero);
                    nexWaveformNet.ADtoMilliVolt = conversion.Item1;
                    nexWaveformNet.MilliVoltOffset = conversion.Item2;
                    var analogFreq = BranelorRawDataDefintions.ConvertTickInMicroSecToFrequencyInHz((int)sourceChannel.Tick);
                    nexWaveformNet.WaveformFrequency = (double)analogFreq;
                    int preInterval = (int)(entity.PreInterval * (analogFreq / 1000000M)); // samples

                    nexRawDataFile.RawDataReader.SetReaderPosition(this.recordingHdrId, item.Key, entity.ID);

                    DataSegment<int> lastChunk;
                    do
                    {
                        lastChunk = nexRawDataFile.RawDataReader.ReadNextSegment<int>(item.Key, entity.ID, 4);
                        if (lastChunk == null) { break; }

                        if (lastChunk.TimeStamp >= 0)
                        {
                            if (nexWaveformNet.WaveformSamplePoints == 0)
                            {
                                nexWaveformNet.WaveformSamplePoints = lastChunk.Segments[sourceChannel.ID].Length;
                                
                            }
                            int nexSegmenTs = NexRawDataFile.ConvertBranelorTimestampToNexTimestamp(lastChunk.TimeStamp, analogFreq);
                            nexSegmenTs -= preInterval;
                            if (nexSegmenTs >= 0)
                            {
                                // Only the source channel's samples are taken from the segment and
                                // mapped to short.
                                nexWaveformNet.AddWaveform(nexSegmenTs, Array.ConvertAll(lastChunk.Segments[sourceChannel.ID], AdcConversion.MapAdcIntValueToShort));
                            }
                        }
                    } while (!lastChunk.Last);

                    // Saved even when no waveform passed the timestamp checks.
                    this.nexRawDataFile.NexFile.SaveFileVariable(nexWaveformNet);
                }
            }
        }
    }
}
