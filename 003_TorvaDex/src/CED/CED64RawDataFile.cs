/*
 * Exports the recordings of an IRawDataReader into CED64 files through a CED64LibNet handle,
 * writing one file per recording. ConvertData walks the recording headers in order. For each
 * recording it picks the selected streams, computes statistics and, above 16 ADC bits, per-stream
 * min/max data, then creates the file and sets a 1e-6 s time base. It then handles analog,
 * segment, event and timestamp streams in that order, first defining one channel per entity with a
 * Set…Channels method and then filling those channels with the matching Write…Data method. Shared
 * fields carry state between these calls: recCount selects the recording, numChannels is the first
 * channel number of the stream being handled, and an empty listMinMaxInfo.Item1 selects the 16-bit
 * sample conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.Tools;
using TorvaDex.BranelorRawData;
using SelsaVel;
using TorvaDex.Utilities;

namespace TorvaDex.CED
{
    /// <summary>
    /// ConvertData never resets recCount. It starts at 0 with a new instance and counts the
    /// recordings converted so far.
    /// </summary>
    public class CED64RawDataFile
    {
        /// <summary>
        /// Target path as given. With more than one recording, the recording index is inserted
        /// before its extension.
        /// </summary>
        private string filename;

        /// <summary>
        /// First channel number of the stream being set up. ConvertData resets it to 1 for each
        /// file and advances it past each handled stream's entities. The write methods add an
        /// entity's position to it to find that entity's channel.
        /// </summary>
        private int numChannels = 0;

        /// <summary>
        /// Index of the recording being converted. It selects the header, positions the reader,
        /// supplies the file-name suffix and is passed to MinMaxInfo.CalcMinMax.
        /// </summary>
        private int recCount = 0;

        /// <summary>
        /// Item1 holds per-stream min/max data and is empty when the recording has at most 16 ADC
        /// bits; the writers test that emptiness to pick the conversion. Analog and segment streams
        /// whose Guid is in Item2 get no channels.
        /// </summary>
        private (List<MinMaxInfo>, List<Guid>) listMinMaxInfo = (new List<MinMaxInfo>(), new List<Guid>());

        /// <summary>
        /// Set from the statistics' minimal tick when the recording has entities. A minimal tick of
        /// Int32.MaxValue or more falls back to 20.
        /// </summary>
        public Int64 BaseTimeTick;



        /// <summary>
        ///  The time resolution for the data file to be written in seconds
        /// </summary>
        private double Timebase;

        /// <summary>
        ///  For complete utilization of the digital value an offset is set
        /// </summary>
        private const float offset = 0;

        /// <summary>
        /// Reader passed to ConvertData, kept so that the channel and write helpers can reposition
        /// and read from it.
        /// </summary>
        private IRawDataReader rawDataReader;
        
        /// <summary>
        /// Only stores the path; no file is created until ConvertData runs.
        /// </summary>
        public CED64RawDataFile(string filePath)
        {
            filename = filePath;
        }

        /// <summary>
        /// Returns an ok tuple when every recording was written without warnings and a fail tuple
        /// carrying the joined warnings otherwise. Errors while creating a file or defining analog,
        /// event or timestamp channels are thrown as ApplicationException rather than collected.
        /// </summary>
        public ResultTuple ConvertData(IRawDataReader dataReader, AdditionalConversionInfo aci, ExportSettingsInfos expSelInfo)
        {
            rawDataReader = dataReader;

            // DefaultAdcBits only seeds the variable. Each recording overwrites it with the
            // statistics' maximal ADC bits before it is used.
            int resultAdcBits = aci.DefaultAdcBits;
            
            var warnings = string.Empty;

            // When RecordingHdr is empty this value is null, so the loop is skipped and the fixed
            // fail message is returned. Headers after the first are fetched by recCount index.
            var recHdr = rawDataReader.RecordingHdr.FirstOrDefault().Value;

            while (recHdr != null)
            {
                var analogStreams = recHdr.AnalogStreams;
                
                var eventStreams = recHdr.EventStreams;
                
                var markerStreams = recHdr.TimeStampStreams;
                
                var segmentStreams = recHdr.SegmentStreams;

                var segStreamsList = segmentStreams.ToList();
                
                List<Guid> streamsToExport = null;

                // Streams are gathered in analog, event, timestamp, segment order, keeping only
                // Guids the export settings selected. The channel loops below run in their own
                // order and check membership in this list.
                var selectedStreamGuids = expSelInfo.GetSelectedStreamGuids();
                if (streamsToExport == null)
                {
                    streamsToExport = new List<Guid>();

                    foreach (var analogStream in analogStreams)
                    {
                        if (selectedStreamGuids.Contains(analogStream.Key))
                        {
                            streamsToExport.Add(analogStream.Key);
                        }
                    }
                    
                    foreach (var eventStream in eventStreams)
                    {
                        if (selectedStreamGuids.Contains(eventStream.Key))
                        {
                            streamsToExport.Add(eventStream.Key);
                        }
                    }
                    
                    foreach (var markerStream in markerStreams)
                    {
                        if (selectedStreamGuids.Contains(markerStream.Key))
                        {
                            streamsToExport.Add(markerStream.Key);
                        }
                    }
                    
                    foreach (var segStream in segmentStreams)
                    {
                        if (selectedStreamGuids.Contains(segStream.Key))
                        {
                            streamsToExport.Add(segStream.Key);
                        }
                    }
                }

                // Statistics over the selected streams supply the entity count passed to Create,
                // the minimal tick and the maximal ADC bits.
                var rdFileStatistics = new BranelorRawDataFileStatistics(dataReader, BranelorRawDataFileStatistics.ExportType.CED);

                rdFileStatistics.CalcStastics(streamsToExport);

                if (rdFileStatistics.NumberOfEntities > 0)
                {
                    if (rdFileStatistics.MinimalTick < Int32.MaxValue)
                        BaseTimeTick = rdFileStatistics.MinimalTick;
                    else
                        BaseTimeTick = 20;
                }

                resultAdcBits = rdFileStatistics.MaximalADCBits;

                // At 16 bits or less both min/max lists are emptied, which also drops data left
                // from a previous recording. Above 16 bits per-stream min/max values are computed
                // for the bit shift and range mapping used below.
                if (resultAdcBits <= 16)
                {
                    listMinMaxInfo.Item1.Clear();
                    listMinMaxInfo.Item2.Clear();
                    
                }
                else
                {
                    listMinMaxInfo = MinMaxInfo.CalcMinMax(dataReader, streamsToExport, recCount);
                }

                var handle = new CED64LibNet();

                var recordingFileName = filename;
                // With several recordings, the recording index is inserted before the extension, for
                // example "data.smr" with recCount 2 becomes "data2.smr" and "data.smrx" "data2.smrx".
                if (rawDataReader.RecordingHdr.Count > 1)
                {
                    recordingFileName = filename.Insert(filename.Length - System.IO.Path.GetExtension(filename).Length, recCount.ToString());
                }
                // Create receives the statistics' entity count and returns a file id, which is
                // negative on failure.
                int nFid = handle.Create(recordingFileName, rdFileStatistics.NumberOfEntities, -1);
                if (nFid < 0)
                {
                    string message = String.Format("Error creating file {0}. Error Code {1:d}. ", recordingFileName, nFid);

                    // The message names the likely cause: German umlauts or ß are checked first,
                    // then any other character above 127.
                    if (recordingFileName.Contains('ä') ||
                        recordingFileName.Contains('ö') ||
                        recordingFileName.Contains('ü') ||
                        recordingFileName.Contains('Ä') ||
                        recordingFileName.Contains('Ö') ||
                        recordingFileName.Contains('Ü') ||
                        recordingFileName.Contains('ß'))
                    {
                        message +=
                            "A path which contains Umlaut (ä,ö,ü etc.) or other non ASCII characters is not supported by the CED library";
                    }
                    else if (IsNonASCIICharacter(recordingFileName))
                    {
                        message +=
                            "Non ASCII characters in the file path is not supported by the CED library";
                    }
                    
                    // A failed file creation aborts the whole export instead of becoming a
                    // warning.
                    throw new ApplicationException(message);
                }
                 
                // Ticks are counted in units of this time base, so a sample tick of 50 yields 1 /
                // (50 × 1e-6) = 20000 in the channel setup methods.
                Timebase = 1 * Math.Pow(10, -6);
                
                handle.SetTimeBase(nFid, Timebase);

                // Channel numbers start at 1, and each stream's entities take consecutive numbers
                // from here.
                numChannels = 1;

                #region channel analog 

                var analogStreamList = analogStreams.ToList();

                foreach (var stream in analogStreamList)
                {
                    // Streams that were not selected, or that appear in listMinMaxInfo.Item2, are
                    // left out entirely.
                    if (!streamsToExport.Contains(stream.Key) || listMinMaxInfo.Item2.Contains(stream.Key))
                        continue;
                    // The first entity's tick stands for the whole stream.
                    long tick = GetTick(stream.Value.Entities);
                    int scaleConversionFactor = 0;
                    // Above 16 ADC bits, a bit shift is derived from this stream's min and max.
                    // Streams that themselves use 16 bits or fewer keep a shift of 0.
                    if (resultAdcBits > 16)
                    {
                        MinMaxInfo min_max_info = listMinMaxInfo.Item1.Find(info => info.Stream == stream.Key);
                        scaleConversionFactor = min_max_info.AdcBits <= 16 ? 0 :
                            AdcConversion.GetBitShiftFromInt32ToInt16(min_max_info.StreamMin, min_max_info.StreamMax);
                    }

                    SetWaveChannels(nFid, handle, stream, tick, scaleConversionFactor, numChannels);

                    var analogStream = stream.Value;

                    var entities = analogStream.Entities.GetIDs();

                    // Entities with a recorded size of 0 are dropped from writing, but
                    // SetWaveChannels already defined their channels.
                    foreach (var id in entities.Where(x => recHdr.GetSize(analogStream.Stream, x) == 0).ToList())
                    {
                        entities.Remove(id);
                    }

                    // A stream whose entities all have size 0 keeps its empty channels and adds a
                    // warning.
                    if (entities.Count == 0)
                    {
                        warnings += String.Format("No entities found for Analog stream {0} {1} {2} \n",
                            analogStream.Name, analogStream.StreamType, analogStream.DataSubType);
                    }
                    else
                    {
                        WriteAnalogData(nFid, handle, analogStream.Stream, entities, scaleConversionFactor);
                    }

                    // Advances by the full entity count, including dropped entities, so that later
                    // streams start after every channel SetWaveChannels defined.
                    numChannels += stream.Value.Entities.Count;
                }
                #endregion

                #region segment streams

                foreach (var stream in segStreamsList)
                {
                    if (!streamsToExport.Contains(stream.Key) || listMinMaxInfo.Item2.Contains(stream.Key))
                        continue;

                    var segmentStream = stream.Value;

                    var entities = segmentStream.Entities.GetIDs();

                    if (entities.Count == 0)
                    {
                        warnings += String.Format("No entities found for Segment stream {0} {1} {2} \n",
                            segmentStream.Name, segmentStream.StreamType, segmentStream.DataSubType);
                    }
                    else
                    {
                        // Positions the reader at this stream for the probe reads below.
                        // WriteSegmentData repositions per entity before writing.
                        rawDataReader.SetReaderPosition(recCount, segmentStream.Stream);

                        // For spike streams, the points per mark come from the first entity that
                        // yields an average. An ArgumentException from one entity simply moves on
                        // to the next.
                        if (stream.Value.DataSubType == enSegmentSubType.Spikes)
                        {
                            DataAverage<int> spikeProfileAve = null;
                            foreach (var entity in entities)
                            {
                                try
                                {
                                    spikeProfileAve = dataReader.ReadNextAverage<int>(segmentStream.Stream, entity, 4);
                                }
                                catch (ArgumentException)
                                {
                                }

                                if (spikeProfileAve == null)
                                    continue;
                                else
                                    break;                                
                            }

                            var segmentTick = GetTickForSegments(stream.Value.Entities);
                            // Without a usable average the channels are still defined, with shift
                            // 0 and preInterval / tick + 1 points, but no marks are written. For
                            // example, a pre-interval of 1000 at tick 50 gives 20 + 1 = 21.
                            if (spikeProfileAve == null || spikeProfileAve.Mean.Length == 0)
                            {
                                var maximumNumberOfSpikeAverages = getPreInterval(stream, segmentTick) + 1;

                                SetSegmentChannels(nFid, handle, stream, segmentTick, numChannels, 0, maximumNumberOfSpikeAverages);
                                
                                numChannels += stream.Value.Entities.Count;
                            }
                            else
                            {
                                // Mean.Count() gives the number of points in each mark.
                                var numberOfSpikeDataPoints = spikeProfileAve.Mean.Count();

                                int scaleConversionFactor = 0;
                                if (resultAdcBits > 16)
                                {
                                    MinMaxInfo min_max_info = listMinMaxInfo.Item1.Find(info => info.Stream == stream.Key);
                                    scaleConversionFactor = AdcConversion.GetBitShiftFromInt32ToInt16(min_max_info.StreamMin,
                                        min_max_info.StreamMax);
                                }
                                // An ApplicationException from channel setup or writing becomes a
                                // warning line. numChannels is then not advanced for this stream.
                                try
                                {
                                    SetSegmentChannels(nFid, handle, stream, segmentTick, numChannels, scaleConversionFactor,
                                        numberOfSpikeDataPoints);

                                    WriteSegmentData(nFid, handle, segmentStream.Stream, entities);
                                    numChannels += stream.Value.Entities.Count;
                                }
                                catch (ApplicationException ex)
                                {
                                    warnings += ex.Message;
                                    warnings += "\n";
                                }
                            }
                        }
                        else
                        {
                            // Other segment subtypes probe with ReadNextSegment in the same way.
                            DataSegment<int> spikeSegments = null;

                            foreach (var entity in entities)
                            {
                                try
                                {
                                    spikeSegments = dataReader.ReadNextSegment<int>(segmentStream.Stream, entity, 4);
                                }
                                catch (ArgumentException)
                                {
                                }

                                if (spikeSegments == null)
                                    continue;
                                else
                                    break;
                            }

                            var segmentTick = GetTickForSegments(stream.Value.Entities);
                             
                            if (spikeSegments == null || spikeSegments.Segments.Count == 0)
                            {
                                var maximumNumberOfSpikes = getPreInterval(stream, segmentTick) + 1;

                                SetSegmentChannels(nFid, handle, stream, segmentTick, numChannels, 0, maximumNumberOfSpikes);
                                
                                numChannels += stream.Value.Entities.Count;
                            }
                            else
                            {
                                // Every mark of the stream is defined with the length of this
                                // first segment found.
                                var numberOfSpikeDataPoints = spikeSegments.Segments.FirstOrDefault().Value.Count();

                                int scaleConversionFactor = 0;
                                if (resultAdcBits > 16)
                                {
                                    MinMaxInfo min_max_info = listMinMaxInfo.Item1.Find(info => info.Stream == stream.Key);
                                    scaleConversionFactor = AdcConversion.GetBitShiftFromInt32ToInt16(min_max_info.StreamMin,
                                        min_max_info.StreamMax);
                                }
                                try
                                {
                                    SetSegmentChannels(nFid, handle, stream, segmentTick, numChannels, scaleConversionFactor,
                                        numberOfSpikeDataPoints);

                                    WriteSegmentData(nFid, handle, segmentStream.Stream, entities);
                                    numChannels += stream.Value.Entities.Count;
                                }
                                catch (ApplicationException ex)
                                {
                                    warnings += ex.Message;
                                    warnings += "\n";
                                }
                            }
                        }
                    }
                }
                
                #endregion

                #region event streams

                // Event and timestamp streams are filtered only by selection. A stream without
                // entities is skipped silently, with no channels and no warning.
                foreach (var stream in eventStreams.ToList())
                {
                    if (!streamsToExport.Contains(stream.Key))
                        continue;

                    var eventStream = stream.Value;
                    var entities = eventStream.Entities.GetIDs();

                    if (entities.Count == 0) continue;

                    setEventChannels(nFid, handle, stream, numChannels);

                    WriteEventData(nFid, handle, eventStream.Stream, entities);

                    numChannels += stream.Value.Entities.Count;
                }
                
                #endregion

                #region time stamp streams
                
                foreach (var stream in markerStreams.ToList())
                {
                    if (!streamsToExport.Contains(stream.Key))
                        continue;

                    var timestampStream = stream.Value;
                    var entities = timestampStream.Entities.GetIDs();
                    if (entities.Count == 0) continue;

                    setTimeStampsChannels(nFid, handle, stream, numChannels);

                    WriteTimeStampData(nFid, handle, timestampStream.Stream, entities);

                    numChannels += stream.Value.Entities.Count;
                }
                #endregion
                
                // Each recording's file is closed before recCount moves to the next header.
                handle.CloseFile(nFid);

                recCount++;

                // Warnings accumulate over all recordings, so a warning in any one of them turns
                // the final result into a fail tuple after every file has been written.
                if (recCount >= rawDataReader.RecordingHdr.Count)
                {
                    if (warnings == string.Empty)
                    {
                        return ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        return ResultTuple.CreateFailTuple(warnings);
                    }
                }
                else
                {
                    recHdr = rawDataReader.RecordingHdr[recCount];
                }
            }

            return ResultTuple.CreateFailTuple("No recording header for segments found");
        }
        
        /// <summary>
        /// Get tick from StreamItem<InfoChannel>.
        /// </summary>
        /// <param name="StreamItem"></param>
        /// <returns></returns>
        private Int64 GetTick(StreamItems<InfoChannel> streamItems)
        {
            // Returns the first entity's Tick, or 0 when the stream has no entities.
            var result = 0L;

            var items = streamItems.GetItems();

            if (items != null && items.Count > 0)
            {
                result = items.First().Value.Tick;
            }
            return result;
        }

        /// <summary>
        /// Get tick from StreamItem<InfoSegment>.
        /// </summary>
        /// <param name="StreamItem"></param>
        /// <returns></returns>
        private Int64 GetTickForSegments(StreamItems<InfoSegment> segmentStreamItems)
        {
            // Takes the tick of the first entity's first source channel, giving 0 when either one
            // is missing.
            var result = 0L;

            var items = segmentStreamItems.GetItems();

            if (items != null && items.Count > 0)
            {
                var entity = items.First();
                if (entity.Value.SourceChannels != null && entity.Value.SourceChannels.Count > 0)
                {
                    result = entity.Value.SourceChannels.First().Value.Tick;
                }
            }

            return result;
        }

        /// <summary>
        /// Get segment's pre-interval from InfoStreamSegment<InfoSegment>.
        /// </summary>
        /// <param name="InfoStreamSegment"></param>
        /// <returns></returns>
        private int getPreInterval(KeyValuePair<Guid, InfoStreamSegment> stream, Int64 tick)
        {
            // Converts the first entity's PreInterval into whole ticks, rounding down: 1000 at
            // tick 50 gives 20, and 1010 also gives 20.
            var result = 0L;

            var items = stream.Value.Entities.GetItems();

            if (items != null && items.Count > 0)
            {
                result = items.First().Value.PreInterval;
            }

            return (int)Math.Floor((double)result / tick);
        }

        /// <summary>
        /// Get conversionfactor from InfoStreamAnalog<InfoChannel>.
        /// </summary>
        /// <param name="StreamItem"></param>
        /// <returns></returns>
        private static Tuple<long, Unit, int> GetConversionFactorAndADCBitsAnalog(KeyValuePair<Guid, InfoStreamAnalog> stream)
        {
            // Reads factor, unit and ADC bits from the first entity only. A factor of 0 becomes 1,
            // and with no entities the result is (0, null, 0).
            Int64 conversion_factor = 0;
            int ADCBits = 0;
            Unit conversion_unit = null;
            var items = stream.Value.Entities.GetItems();
            if (items != null && items.Count > 0)
            {
                var item = items.First();
                conversion_factor = item.Value.ConversionFactor;
                if (conversion_factor == 0)
                    conversion_factor = 1;
                conversion_unit = item.Value.Unit;
                ADCBits = item.Value.ADCBits;
            }
            return new Tuple<Int64, Unit, int>(conversion_factor, conversion_unit, ADCBits);
        }

        /// <summary>
        /// Get conversionfactor from InfoStreamSegment<InfoSegment>.
        /// </summary>
        /// <param name="StreamItem"></param>
        /// <returns></returns>
        private Tuple<long, Unit, int> GetConversionFactorAndADCBitsSegment(StreamItems<InfoSegment> segmentStreamItems)
        {
            // Takes factor, unit and ADC bits from the first entity's first source channel. Unlike
            // the analog variant, a factor of 0 is kept, and missing entities or channels give (0,
            // null, 0).
            Int64 conversion_factor = 0;
            int ADCBits = 0;
            Unit conversion_unit = null;
            var items = segmentStreamItems.GetItems();
            if (items != null && items.Count > 0)
            {
                var entity = items.First();
                if (entity.Value.SourceChannels != null && entity.Value.SourceChannels.Count > 0)
                {
                    var channel = entity.Value.SourceChannels.First();

                    conversion_factor = channel.Value.ConversionFactor;
                    conversion_unit = channel.Value.Unit;
                    ADCBits = channel.Value.ADCBits;
                }
            }
            return new Tuple<Int64, Unit, int>(conversion_factor, conversion_unit, ADCBits);
        }

        /// <summary>
        /// Returns the subType char of a analog stream to add it to the channel name.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private string SubtypeOfAnalogStreamMarker(enAnalogSubType type)
        {
            // Unlisted subtypes give an empty marker, so the channel title then starts with ':'.
            switch (type)
            {
                case enAnalogSubType.ExtendedHighResolution:
                    return "E";
                case enAnalogSubType.DataStreamContinuous:
                    return "D";
                case enAnalogSubType.Auxilary:
                    return "A";
            }

            return "";
        }


        
        /// <summary>
        /// Set wave channel parameter of all entities.
        /// </summary>
        /// <param name="nFid"></param>
        /// <param name="filehandle"></param>
        /// <param name="stream"></param>
        /// <param name="tick"></param>
        /// <param name="scaleConversionFactor"></param>
        /// <param name="currentNumChannels"></param>
        private void SetWaveChannels(Int32 nFid, CED64LibNet filehandle, KeyValuePair<Guid, InfoStreamAnalog> stream, Int64 tick, int scaleConversionFactor, int currentNumChannels)
        {
            // Sampling rate from the tick in time-base units: a tick of 40 at 1e-6 s gives 25000.
            double dSamplingFrequency = 1.0 / (tick * Timebase);
            
            Tuple<Int64, Unit, int> gain_unitPrefix_ADCBits = GetConversionFactorAndADCBitsAnalog(stream);

            // A stream without entities has no unit; it defines no channel, so any prefix serves.
            double dUnitPrefix = Math.Pow(10, (gain_unitPrefix_ADCBits.Item2?.Exponent ?? 0) + 3);
            
            // The scale is factor × 10^(exponent + 3) × 6553.6 × 2^shift, where the + 3 states the
            // unit's power of ten relative to milli, matching the "mV" units set below. For factor
            // 1, exponent -6 and shift 2 this gives 1 × 0.001 × 6553.6 × 4 = 26.2144.
            // WriteAnalogData passes the same shift to ShiftingBits.
            float dScale = Convert.ToSingle(gain_unitPrefix_ADCBits.Item1 * dUnitPrefix * 6553.6 * Math.Pow(2, scaleConversionFactor));
            
            string prefix = SubtypeOfAnalogStreamMarker(stream.Value.DataSubType);

            var analogStream = stream.Value;

            var entities = analogStream.Entities.GetIDs();

            // Channels are numbered in GetIDs order starting at currentNumChannels, the same order
            // WriteAnalogData uses to find them.
            int nIdx = currentNumChannels;
            
            foreach (var entity in entities)
            {
                // A negative library result aborts the whole export with an ApplicationException
                // that names the entity.
                int result = filehandle.SetWaveChan(nFid, nIdx, tick, 1, dSamplingFrequency);

                if (result < 0)
                {
                    throw new ApplicationException(String.Format("An error for id {0} occurred in the CED export library (function SetWaveChan). Error Code {1}", entity, result));
                }

                filehandle.SetChanScale(nFid, nIdx, dScale);
                filehandle.SetChanOffset(nFid, nIdx, offset);

                var channel = analogStream.Entities.GetItem(entity);

                // The title joins the subtype marker and the entity label with a colon, e.g. "E:"
                // followed by the label.
                filehandle.SetChanTitle(nFid, nIdx, prefix + ":" + channel.Label);
                filehandle.SetChanComment(nFid, nIdx, analogStream.Name);
                filehandle.SetChanUnits(nFid, nIdx, "mV");
                
                nIdx++;
            }

        }
        
        /// <summary>
        /// Set segment channel parameter of all entities.
        /// </summary>
        /// <param name="nFid"></param>
        /// <param name="fileHandle"></param>
        /// <param name="segmentStream"></param>
        /// <param name="tick"></param>
        /// <param name="currentNumChannels"></param>
        /// <param name="scaleConversionFactor"></param>
        /// <param name="segmentDataPoints"></param>
        private void SetSegmentChannels(Int32 nFid, CED64LibNet fileHandle, KeyValuePair<Guid, InfoStreamSegment> stream, Int64 tick, int currentNumChannels, int scaleConversionFactor, int segmentDataPoints)
        {
            var nIdx = currentNumChannels;
            
            double dSamplingFrequency = 1.0 / (tick * Timebase);
            
            var segmentStream = stream.Value;
            var entities = segmentStream.Entities.GetIDs();
            
            Tuple<Int64, Unit, int> gain_unitPrefix_ADCBits = GetConversionFactorAndADCBitsSegment(stream.Value.Entities);
            
            double dUnitPrefix = Math.Pow(10, gain_unitPrefix_ADCBits.Item2.Exponent + 3);
            
            // Same scale formula as SetWaveChannels, with factor and unit taken from the first
            // source channel.
            float dScale = Convert.ToSingle(gain_unitPrefix_ADCBits.Item1 * dUnitPrefix * 6553.6 * Math.Pow(2, scaleConversionFactor));
            
            foreach (var entity in entities)
            {
                // Each entity becomes one channel holding segmentDataPoints samples per mark at
                // the stream's tick. A negative result throws.
                int result = fileHandle.SetExtMarkChan(nFid, nIdx, dSamplingFrequency, 6, segmentDataPoints, 1, tick);

                if (result < 0)
                {
                    throw new ApplicationException(String.Format("An error occurred in the CED export library (function SetExtMarkChan). Error Code {0:d}", result));
                }

                fileHandle.SetChanScale(nFid, nIdx, dScale);
                fileHandle.SetChanOffset(nFid, nIdx, offset);

                var channel = segmentStream.Entities.GetItem(entity);

                // Segment channel titles carry no subtype marker.
                fileHandle.SetChanTitle(nFid, nIdx, channel.Label);
                fileHandle.SetChanComment(nFid, nIdx, segmentStream.Name);
                fileHandle.SetChanUnits(nFid, nIdx, "mV");
                nIdx++;
            }
        }

        /// <summary>
        /// Set event channel parameters of all entities.
        /// </summary>
        /// <param name="nFid"></param>
        /// <param name="filehandle"></param>
        /// <param name="stream"></param>
        /// <param name="currentNumChannels"></param>
        /// <returns></returns>
        private void setEventChannels(Int32 nFid, CED64LibNet filehandle, KeyValuePair<Guid, InfoStreamEvent> stream, int currentNumChannels)
        {
            var entities = stream.Value.Entities.GetIDs();
            int nIdx = currentNumChannels;

            foreach (var entity in entities)
            {
                // One event channel per entity, numbered from currentNumChannels in GetIDs order.
                // No scale, offset or units are set for these channels.
                int result = filehandle.SetEventChan(nFid, nIdx, 100, 2);

                if (result < 0)
                {
                    throw new ApplicationException(String.Format("An error occurred in the CED export library (function SetEventChan). Error Code {0:d}", result));
                }

                var channel = stream.Value.Entities.GetItem(entity);

                filehandle.SetChanTitle(nFid, nIdx, channel.Label);
                filehandle.SetChanComment(nFid, nIdx, stream.Value.Name);
                nIdx++;
            }
        }

        /// <summary>
        /// Set timestamp channel parameters of all entities.
        /// </summary>
        /// <param name="nFid"></param>
        /// <param name="filehandle"></param>
        /// <param name="stream"></param>
        /// <param name="currentNumChannels"></param>
        /// <returns></returns>
        private void setTimeStampsChannels(Int32 nFid, CED64LibNet filehandle, KeyValuePair<Guid, InfoStreamTimeStamp> stream, int currentNumChannels)
        {
            var entities = stream.Value.Entities.GetIDs();
            int nIdx = currentNumChannels;

            foreach (var entity in entities)
            {
                // One marker channel per entity, numbered the same way as the event channels.
                // Again only title and comment are set.
                int result = filehandle.SetMarkerChan(nFid, nIdx, 100, 5);

                if (result < 0)
                {
                    throw new ApplicationException(String.Format("An error occurred in the CED export library (function SetMarkerChan). Error Code {0:d}", result));
                }

                var channel = stream.Value.Entities.GetItem(entity);

                filehandle.SetChanTitle(nFid, nIdx, channel.Label);
                filehandle.SetChanComment(nFid, nIdx, stream.Value.Name);
                nIdx++;
            }
        }



        /// <summary>
        /// Write analog data to all entities of the given stream.'
        ///  <remarks> New since 1.9.5.0: Consideration of ADC bits > 16</remarks>
        /// </summary>
        /// <param name="nFid"></param>
        /// <param name="fileHandle"></param>
        /// <param name="streamGuid"></param>
        /// <param name="entityList"></param>
        private void WriteAnalogData(Int32 nFid, CED64LibNet fileHandle, Guid streamGuid, List<int> entityList, int scaleConversionFactor)
        {
            // Holds WriteWaveS's return from the previous block. It only seeds n0, which the first
            // entity's timestamp then replaces.
            Int64 blockNumOfSamples = 0;

            // The first entity's first chunk is read only to see whether the stream has data. A
            // null result leaves the already defined channels empty.
            rawDataReader.SetReaderPosition(recCount, streamGuid);
            var firstDataChunk = rawDataReader.ReadNextAnalog<Int32>(streamGuid, entityList[0], 4);

            if (firstDataChunk == null)
                return;
            
            // Repositioning makes the loop read the probed chunk again, so no data is lost.
            rawDataReader.SetReaderPosition(recCount, streamGuid);
            // All entity IDs of the stream, including those dropped for size 0. A channel number
            // is the entity's position in this full list plus numChannels: with IDs 3, 5, 7,
            // numChannels 4 and entity 5 dropped, entity 7 still goes to channel 6.
            var channelIDs = rawDataReader.RecordingHdr[recCount].AnalogStreams[streamGuid].Entities.GetIDs();
            DataChunk<Int32> streamFrame = firstDataChunk;
            do
            {
                // n0 is set below to the first entity's chunk time, and every entity of this
                // block is written at it.
                long n0 = blockNumOfSamples;

                // Each pass reads one chunk per entity in entityList order. The do loop ends when
                // the chunk read for the last entity is marked Last.
                for (int i = 0; i < entityList.Count; i++)
                {
                    streamFrame = rawDataReader.ReadNextAnalog<int>(streamGuid, entityList[i], 4);
                    
                    if (i == 0)
                    {
                        short[] sData;
                        // An empty min/max list means at most 16 ADC bits, so each value is mapped
                        // on its own; otherwise the stream's bit shift is applied. The choice is
                        // made per recording, not per stream.
                        if (listMinMaxInfo.Item1.Count == 0)
                        {
                            sData = streamFrame.Data.Select(AdcConversion.MapAdcIntValueToShort).ToArray();
                        }
                        else
                        {
                            sData = AdcConversion.ShiftingBits(streamFrame.Data, scaleConversionFactor);
                        }
                        
                        // Each block starts at the time of its first entity's chunk. All other
                        // entities of the stream are written at the same n0, which keeps their
                        // channels time-aligned block by block.
                        n0 = streamFrame.TimeStamp;
                        blockNumOfSamples = fileHandle.WriteWaveS(nFid, channelIDs.IndexOf(entityList[i]) + numChannels, sData, sData.Length, n0);
                    }
                    else
                    {
                        short[] sData;
                        if (listMinMaxInfo.Item1.Count == 0)
                        {
                            sData = streamFrame.Data.Select(AdcConversion.MapAdcIntValueToShort).ToArray();
                        }
                        else
                        {
                            sData = AdcConversion.ShiftingBits(streamFrame.Data, scaleConversionFactor);
                        }
                        
                        fileHandle.WriteWaveS(nFid, channelIDs.IndexOf(entityList[i]) + numChannels, sData, sData.Length, n0);
                    }
                }
            } while (!streamFrame.Last);
        }

        /// <summary>
        /// Write waveform segment data.
        /// </summary>
        /// <param name="nFid"></param>
        /// <param name="fileHandle"></param>
        /// <param name="streamGuid"></param>
        /// <param name="entityList"></param>
        private void WriteSegmentData(Int32 nFid, CED64LibNet fileHandle, Guid streamGuid, List<int> entityList)
        {
            // Declared outside the entity loop so that the do loop's condition sees the last frame
            // read.
            DataSegment<Int32> streamFrame = null;

            for (int i = 0; i < entityList.Count; i++)
            {
                // GetSize gives the number of segments the entity holds, and one pass reads that
                // many.
                int maximumNumberOfSegments = Convert.ToInt32(rawDataReader.RecordingHdr[recCount].GetSize(streamGuid, entityList[i]));
                // Subtracted from each segment's timestamp so that a mark starts at its first
                // sample: timestamp 10000 with pre-interval 1000 gives 9000.
                long preInterval = rawDataReader.RecordingHdr[recCount].SegmentStreams[streamGuid].Entities.GetItem(entityList[i]).PreInterval;

                do
                {
                    // Each pass restarts at the entity's own data, independent of the probe reads
                    // made in ConvertData.
                    rawDataReader.SetReaderPosition(recCount, streamGuid, entityList[i]);

                    for (int j = 0; j < maximumNumberOfSegments; j++)
                    {
                        streamFrame = rawDataReader.ReadNextSegment<Int32>(streamGuid, entityList[i], 4);

                        // A null read skips that slot. If it was the final read, the do loop's
                        // condition then stops the pass.
                        if (streamFrame == null)
                            continue;

                        // Only the data under the segment's first key is written.
                        var key = streamFrame.Segments.Keys.First();

                        S64MarkerNet markItem = new S64MarkerNet();

                        if (listMinMaxInfo.Item1.Count == 0)
                        {

                            var sData = streamFrame.Segments[key].Select(AdcConversion.MapAdcIntValueToShort)
                                .ToArray();

                            markItem.m_Time = streamFrame.TimeStamp - preInterval;

                            // The channel is the entity's position in entityList plus numChannels.
                            // This matches SetSegmentChannels because segment entity lists are not
                            // filtered.
                            fileHandle.Write1WaveMark(nFid, i + numChannels, markItem, sData, sData.Length);
                        }
                        else
                        {
                            // Above 16 bits, the values are mapped using this stream's max and
                            // min.
                            MinMaxInfo min_max_info = listMinMaxInfo.Item1.Find(info => info.Stream == streamGuid);
                            var sData = AdcConversion.MapValuesFrom24BitTo16Bit(streamFrame.Segments[key],
                                min_max_info.StreamMax, min_max_info.StreamMin);
                            markItem.m_Time = streamFrame.TimeStamp - preInterval;
                            fileHandle.Write1WaveMark(nFid, i + numChannels, markItem, sData, sData.Length);
                        }
                    }
                }
                while (streamFrame != null && (!streamFrame.Last));
            }
        }
        
        /// <summary>
        /// Write event data to all entities of the given stream.
        /// </summary>
        /// <param name="nFid"></param>
        /// <param name="filehandle"></param>
        /// <param name="streamGuid"></param>
        /// <param name="entityList"></param>
        private void WriteEventData(Int32 nFid, CED64LibNet filehandle, Guid streamGuid, List<int> entityList)
        {
            DataEvent<Int32> eventFrame;

            // The reader is positioned once for the stream, not once per entity as in
            // WriteTimeStampData.
            rawDataReader.SetReaderPosition(recCount, streamGuid);

            for (int channel = 0; channel < entityList.Count; channel++)
            {
                do
                {
                    // Frames are read until one is null or marked Last. Each frame's timestamp is
                    // written as one single-tick event on the entity's position plus numChannels.
                    eventFrame = rawDataReader.ReadNextEvent<Int32>(streamGuid, entityList[channel], 4);

                    if (eventFrame != null)
                    {
                        var ticks = new Int64[1];

                        ticks[0] = eventFrame.TimeStamp;

                        filehandle.WriteEvents(nFid, channel + numChannels, ticks, 1);
                    }
                } while (eventFrame != null && (!eventFrame.Last));
            }
        }

        /// <summary>
        /// Write timestamp data to all entities of the given stream.
        /// </summary>
        /// <param name="nFid"></param>
        /// <param name="fileHandle"></param>
        /// <param name="streamGuid"></param>
        /// <param name="entityList"></param>
        private void WriteTimeStampData(Int32 nFid, CED64LibNet fileHandle, Guid streamGuid, List<int> entityList)
        {
            DataTimeStamp timestampFrame;

            for (int channel = 0; channel < entityList.Count; channel++)
            {
                // Repositioned for each entity so that every entity is read from its start.
                rawDataReader.SetReaderPosition(recCount, streamGuid, entityList[channel]);

                do
                {
                    timestampFrame = rawDataReader.ReadNextTimeStamp(streamGuid, entityList[channel]);
                    if (timestampFrame != null)
                    {
                        // Every timestamp in the frame becomes its own marker, written one at a
                        // time.
                        for (int i = 0; i < timestampFrame.TimeStamps.Length; i++)
                        {
                            S64MarkerNet markItem = new S64MarkerNet();
                            markItem.m_Time = timestampFrame.TimeStamps[i].Timestamp;
                            fileHandle.WriteMarkers(nFid, channel + numChannels, markItem, 1);
                        }
                    }
                } while (timestampFrame != null && (!timestampFrame.Last));
            }
        }

        internal static bool IsNonASCIICharacter(string s)
        {
            // Returns true at the first UTF-16 code unit above 127, so 'é' (233) counts. An empty
            // string gives false.
            foreach (var character in s)
            {
                if (character > 127)
                    return true;
            }

            return false;
        }
    }
}
