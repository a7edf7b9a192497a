using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using EdfNetLib;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.RawDataFileIO.Hdf;
using Branelor.Tools;
using NorneMex.Core.Streams;
using TorvaDex.Utilities;
using TorvaDex.BranelorRawData;

namespace TorvaDex.EdfBdf
{
    public class EdfBdfRawDataFile
    {
        private readonly string filename;
        private readonly EdfBdfExportType exportType;
        private readonly DateTime timeRecorderStart;
        private (List<MinMaxInfo> minMaxInfo, List<Guid> streamsWithoutChannel) listMinMaxInfo;

        private void Verify(int retValue)
        {
        }
        public EdfBdfRawDataFile(EdfBdfExportType exportType, string filename, DateTime timeRecorderStart)
        {
            this.exportType = exportType;
            this.filename = filename;
            this.timeRecorderStart = timeRecorderStart;
            this.listMinMaxInfo = (new List<MinMaxInfo>(), new List<Guid>());
        }

        public ResultTuple ConvertData(bool isMcExperimenterFile, List<StreamID> streamIDs, IRawDataReader dataReader, AdditionalConversionInfo aci, ExportSettingsInfos expSelInfo)
        {
            // With nothing selected, no file is created and the call still counts as a success.
            if (expSelInfo.GetSelectedStreamGuids() == null || expSelInfo.GetSelectedStreamGuids().Count == 0) return ResultTuple.CreateOkTuple();
            if (dataReader?.RecordingHdr != null && dataReader.RecordingHdr.Any() && dataReader.RecordingHdr.First().Value != null)
            {
                // Only electric, optical and "other" analog streams with channels are exported.
                // Auxiliary streams are excluded by matching text in their label.
                bool ValidForExport(KeyValuePair<Guid, InfoStreamAnalog> kvp) =>
                    (kvp.Value.DataSubType == enAnalogSubType.Electric ||
                     kvp.Value.DataSubType == enAnalogSubType.Optical ||
                     kvp.Value.DataSubType == enAnalogSubType.Other)
                    && !kvp.Value.Label.Contains("Quality Sideband Data")
                    && !kvp.Value.Label.Contains("Optical Stimulation")
                    && !kvp.Value.Label.Contains("Gyroscope Data")
                    && !kvp.Value.Label.Contains("Accelerometer Data")
                    && kvp.Value.Entities.Count > 0
                    ;

                var relevantAnalogStreams = 
                    dataReader.RecordingHdr.First().Value.AnalogStreams
                    .Where(ValidForExport)
                    .ToDictionary(
                        kvp => kvp.Key,
                        kvp => kvp.Value);

                // Keeps the selection order. The export order of streams, and with it the EDF
                // channel numbering, follows this list.
                var guidsForExport = expSelInfo.GetSelectedStreamGuids().Where(guid => relevantAnalogStreams.ContainsKey(guid)).ToList();
                var analogStreamsForExport = relevantAnalogStreams.Where(kvp => guidsForExport.Contains(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                if(guidsForExport.Count == 0)
                {
                    throw new ApplicationException("File or stream selection do not contain any streams that are supported by " + (exportType == EdfBdfExportType.Edf ? "EDF+" : "BDF+") + " export.");
                }

                // This must run before the channel setup and the writing, because both read
                // listMinMaxInfo to pick ranges and bit shifts. Like the channel setup, it goes by
                // the streams' own ADC bits.
                SetListMinMaxInfo(dataReader, guidsForExport, analogStreamsForExport.Values.Max(s => s.Entities.First().ADCBits));

                // get edf data
                int numberOfChannels = analogStreamsForExport.Sum(kvp => kvp.Value.Entities.Count);
                CEdfNetLib edfNetLib = new CEdfNetLib();
                // The channel count must equal the number of SetChannelInfo calls made later,
                // since chId runs from 0 up to this count.
                int handle = OpenFile(edfNetLib, numberOfChannels);

                // Edf-parameters
                Dictionary<Guid, Tuple<int, int>> streamInfos = new Dictionary<Guid, Tuple<int, int>>();
                foreach (var kvp in analogStreamsForExport)
                {
                    // Every channel of a stream is assumed to share the first channel's tick.
                    long tick = kvp.Value.Entities.GetItems().Values.First().Tick;
                    Guid streamID = kvp.Key;
                    // A tick of 31 µs is treated as exactly 32 kHz, because 1000000 / 31 truncates
                    // to 32258. All other ticks convert by integer division, so a tick of 0
                    // throws.
                    int sampleRate = tick == 31 ? 32000 : (int)(1000000 / tick);
                    Tuple<int, int> streamInfo = Tuple.Create(kvp.Value.Entities.GetItems().Count, sampleRate);
                    streamInfos.Add(streamID, streamInfo);
                }
                // The record parameters must be set before any channel info or samples are
                // written, because they fix the samples per record.
                GetEdfRecordParameters(streamInfos, out Dictionary<Guid, long> samplesPerChannelPerEdfRecord, out long edfRecordDuration);

                // set the start date and time of recording recorder.
                Verify(edfNetLib.Edf_Set_StartDateTime(handle, timeRecorderStart.Year, timeRecorderStart.Month,
                    timeRecorderStart.Day, timeRecorderStart.Hour, timeRecorderStart.Minute, timeRecorderStart.Second));

                // set edfRecordDuration
                Verify(edfNetLib.Edf_Set_Datarecord_Duration(handle, (int)edfRecordDuration));

                SetEdfChannelInfo(streamIDs, aci, guidsForExport, analogStreamsForExport, samplesPerChannelPerEdfRecord, edfNetLib, handle);

                // get channel data
                string lastException = string.Empty;
                // Any read or write failure is reported as a failed result instead of being
                // thrown, and the file is still closed afterwards.
                try
                {
                    ReadAndWriteEdfData(isMcExperimenterFile, streamIDs, dataReader, aci, guidsForExport, analogStreamsForExport, edfNetLib, handle, samplesPerChannelPerEdfRecord);
                }
                catch (ExcFileIO ex)
                {
                    lastException = ex.Message;
                }
                catch(Exception ex)
                {
                    lastException = ex.Message;
                }

                Verify(edfNetLib.EdfClose_File(handle));

                return lastException == string.Empty ? ResultTuple.CreateOkTuple() : ResultTuple.CreateFailTuple(lastException);
            }
            else return ResultTuple.CreateFailTuple("Error: RecordingHeader is null.");
        }

        /// <summary>
        /// Sets the signal information of an EDF+/BDF+ file
        /// </summary>
        /// <param name="streamIDs">StreamIDs of all streams in the data file</param>
        /// <param name="aci">Additional export settings</param>
        /// <param name="guidsForExport">GUIDs of all streams that should be exported</param>
        /// <param name="analogStreamsForExport">InfoStreamAnalog dictionary of all streams that should be exported</param>
        /// <param name="samplesPerChannelPerEdfRecord">Number of samples per EDF+/BDF+ record per stream</param>
        /// <param name="edfNetLib">EdfNetLib used for the export</param>
        /// <param name="handle">EdfNetLib file handle</param>
        private void SetEdfChannelInfo(List<StreamID> streamIDs, AdditionalConversionInfo aci, List<Guid> guidsForExport, Dictionary<Guid, InfoStreamAnalog> analogStreamsForExport, Dictionary<Guid, long> samplesPerChannelPerEdfRecord, CEdfNetLib edfNetLib, int handle)
        {
            int chId = 0;
            foreach (Guid guid in guidsForExport)
            {
                // Streams that appear in streamsWithoutChannel get no channel info here, and
                // WriteMergedChunks skips them in the same way.
                if (!this.listMinMaxInfo.streamsWithoutChannel.Contains(guid))
                {
                    MinMaxInfo minMaxInfo = this.listMinMaxInfo.minMaxInfo.Find(info => info.Stream == guid);

                    int digitalMinimum, digitalMaximum;
                    int adcBits =   aci.DefaultAdcBits;
                    if (analogStreamsForExport[guid].DataSubType == enAnalogSubType.Other)
                    {
                        adcBits = 16;
                        // Operator precedence makes this 1 << 15, minus 1, giving 32767 and
                        // -32768.
                        digitalMaximum = (1 << adcBits - 1) - 1;
                        digitalMinimum = -digitalMaximum - 1;

                    }
                    else
                    {
                        if (analogStreamsForExport[guid].Entities.Count > 0)
                            adcBits = analogStreamsForExport[guid].Entities.First().ADCBits;
                        int shift = GetShift(minMaxInfo, adcBits);
                        GetDigitalMinMax(minMaxInfo, adcBits, shift, out digitalMinimum, out digitalMaximum);
                    }

                    StreamID streamID = streamIDs.Find(i => i.Guid == guid);
                    foreach (var kvp in analogStreamsForExport[guid].Entities.GetItems())
                    {
                        string label = GetLabel(streamID.StreamType, streamID.SpecificType,
                            streamID.SourceInstrumentID == null ? -1 : streamID.SourceInstrumentID.Instance, kvp.Value.Label);
                        // "Other" streams are written as raw unsigned 16-bit values. The digital
                        // range short.MinValue..short.MaxValue maps onto the physical range
                        // 0..65535 after WriteBuffer offsets each sample.
                        if (analogStreamsForExport.TryGetValue(guid, out InfoStreamAnalog infoStreamAnalog) && infoStreamAnalog != null && infoStreamAnalog.DataSubType == enAnalogSubType.Other)
                        {
                            SetChannelInfo(edfNetLib, handle, chId, label, short.MinValue, short.MaxValue, 0, ushort.MaxValue, (int)samplesPerChannelPerEdfRecord[guid], true);

                        }
                        else
                        {
                            long conversionFactor = kvp.Value.ConversionFactor;
                            GetPhysicalMinMax(minMaxInfo, digitalMinimum, digitalMaximum, adcBits, conversionFactor,
                                out double physicalMinimum, out double physicalMaximum);
                            SetChannelInfo(edfNetLib, handle, chId, label, digitalMinimum, digitalMaximum, physicalMinimum, physicalMaximum, (int)samplesPerChannelPerEdfRecord[guid],
                                false);
                        }
                        // chId increments once per written channel, so it has to stay in step with
                        // the per-channel order used when writing samples.
                        chId++;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the analog data from an HDF5 file and writes it into an EDF+/BDF+ file
        /// </summary>
        /// <param name="isMcExperimenterFile">Indicates whether the MEA_FileHeader/@ProgramVersion is less than 1.99.4</param>
        /// <param name="streamIDs">StreamIDs of all streams in the HDF5 file</param>
        /// <param name="dataReader">RawDataReader</param>
        /// <param name="aci">Additional export settings</param>
        /// <param name="guidsForExport">GUIDs of all streams that should be exported</param>
        /// <param name="analogStreamsForExport">InfoStreamAnalog dictionary of all streams that should be exported</param>
        /// <param name="edfNetLib">EdfNetLib used for the export</param>
        /// <param name="handle">EdfNetLib file handle</param>
        /// <param name="samplesPerChannelPerEdfRecord">Number of samples per EDF+/BDF+ record per stream</param>
        private void ReadAndWriteEdfData(bool isMcExperimenterFile, List<StreamID> streamIDs, IRawDataReader dataReader, AdditionalConversionInfo aci, List<Guid> guidsForExport, Dictionary<Guid, InfoStreamAnalog> analogStreamsForExport, CEdfNetLib edfNetLib, int handle, Dictionary<Guid, long> samplesPerChannelPerEdfRecord)
        {
            foreach (Guid guid in guidsForExport)
            {
                // Every selected stream is rewound to its start, so repeated exports of the same
                // reader begin at sample 0.
                dataReader.SetReaderPosition(0, guid); // set reader to start position
            }
            Dictionary<Tuple<Guid, int>, int[]> tmpChunks = new Dictionary<Tuple<Guid, int>, int[]>();
            Dictionary<Tuple<Guid, int>, bool> lastDataChunk = new Dictionary<Tuple<Guid, int>, bool>();
            do
            {
                Dictionary<Tuple<Guid, int>, int[]> newChunks = ReadNewChunks(isMcExperimenterFile, dataReader, streamIDs,
                    guidsForExport, analogStreamsForExport, lastDataChunk);
                Dictionary<Tuple<Guid, int>, int[]> mergedChunks = MergeChunks(tmpChunks, newChunks, out Dictionary<Guid, long> mergedChunkLengths);
                WriteMergedChunks(edfNetLib, handle, guidsForExport, analogStreamsForExport, mergedChunks, mergedChunkLengths, samplesPerChannelPerEdfRecord, aci);
                SetTmpChunks(guidsForExport, analogStreamsForExport, mergedChunks, tmpChunks, mergedChunkLengths, samplesPerChannelPerEdfRecord);
            } while (lastDataChunk.Values.Any(i => !i));
            // Any leftover samples that do not fill a whole record are zero-padded into the final
            // record or records.
            WriteRemainingTmpChunks(edfNetLib, handle, guidsForExport, analogStreamsForExport, tmpChunks, samplesPerChannelPerEdfRecord, aci);
        }
        /// <summary>
        /// Opens an EDF+/BDF+ file.
        /// </summary>
        /// <param name="edfNetLib">ENetLib that should be used</param>
        /// <param name="numberOfChannels">Number of channels</param>
        /// <returns>EdfNetLib file handle</returns>

        private int OpenFile(CEdfNetLib edfNetLib, int numberOfChannels)
        {
            int handle;
            switch (exportType)
            {
                case EdfBdfExportType.Edf:
                    handle = edfNetLib.EdfOpen_File_WriteOnly(filename, edfNetLib.EdfLibFileTypeEdfPlus,
                        numberOfChannels);
                    break;
                case EdfBdfExportType.Bdf:
                    handle = edfNetLib.EdfOpen_File_WriteOnly(filename, edfNetLib.EdfLibFileTypeBdfPlus,
                        numberOfChannels);
                    break;
                default:
                    // -2 makes the negative-handle check below throw for an unknown export type.
                    handle = -2;
                    break;
            }
            if (handle < 0)
                throw new ApplicationException($"Error creating file {filename}. Error Code {handle:d}");

            return handle;
        }

        /// <summary>
        /// Reads new chunks from an HDF5 file.
        /// </summary>
        /// <param name="isMcExperimenterFile">Indicates whether the MEA_FileHeader/@ProgramVersion is less than 1.99.4</param>
        /// <param name="streamIDs">StreamIDs of all streams in the HDF5 file</param>
        /// <param name="dataReader">RawDataReader</param>
        /// <param name="guidsForExport">GUIDs of all streams that should be exported</param>
        /// <param name="analogStreams">InfoStreamAnalog dictionary of all streams that should be exported</param>
        /// <param name="lastDataChunk">Indicates whether the read chunk was the last chunk of the particular stream</param>
        /// <returns>Dictionary of new chunks that contain the raw data</returns>
        private Dictionary<Tuple<Guid, int>, int[]> ReadNewChunks(bool isMcExperimenterFile, IRawDataReader dataReader, List<StreamID> streamIDs, List<Guid> guidsForExport, Dictionary<Guid, InfoStreamAnalog> analogStreams, Dictionary<Tuple<Guid, int>, bool> lastDataChunk)
        {
            Dictionary<Guid, long> chunkLengths = new Dictionary<Guid, long>();
            Dictionary<Tuple<Guid, int>, int[]> newChunks = new Dictionary<Tuple<Guid, int>, int[]>();

            // ProgramVersion must parse as a Version. If it does not, the Version constructor
            // throws.
            Version rawDataFileVersion = new Version(dataReader.FileHdr.ProgramVersion);
            foreach (Guid guid in guidsForExport)
            {
                StreamID sID = streamIDs.Find(i => i.Guid == guid);
                // Older McExperimenter files store these MEA stream types in small segments, so
                // several reads are merged into one chunk (see ReadSmallSegments).
                var isAdjustedInfluencedSmallSegmentStream =  isMcExperimenterFile && rawDataFileVersion < new Version( 1, 99, 5 ) && sID.StreamType == EnStreamType.Analog
                    && (sID.SpecificType == EnStreamSpecificType.ElectricActiveMea || sID.SpecificType == EnStreamSpecificType.ElectricStimAdjustedMea);

                foreach (var kvp in analogStreams[guid].Entities.GetItems())
                {
                    Tuple<Guid, int> key = Tuple.Create(guid, kvp.Value.ID);
                    var dataChunk = isAdjustedInfluencedSmallSegmentStream ?
                       ReadSmallSegments(dataReader, guid, kvp) : // McExperimenter versions smaller than 1.99.5
                       dataReader.ReadNextAnalog<int>(guid, kvp.Value.ID, 4); // standard version to read an small segment stream

                    if (dataChunk != null)
                    {
                        if (!chunkLengths.ContainsKey(guid))
                        {
                            chunkLengths.Add(guid, 0);
                        }
                        
                        if(!lastDataChunk.ContainsKey(key))
                        {
                            lastDataChunk.Add(key, dataChunk.Last);
                        }
                        else
                        {
                            lastDataChunk[key] = dataChunk.Last;
                        }
                    }

                    // Tracks the longest chunk per stream this round, so that shorter channels of
                    // the same stream can be padded to match it.
                    if (dataChunk != null && dataChunk.Data.Length > chunkLengths[guid])
                    {
                        chunkLengths[guid] = dataChunk.Data.Length;
                    }
                    
                    newChunks.Add(key, dataChunk?.Data);
                }
            }
   
            foreach (Guid guid in guidsForExport)
            {
                foreach (KeyValuePair<int, InfoChannel> kvp in analogStreams[guid].Entities.GetItems())
                {
                    Tuple<Guid, int> key = Tuple.Create(guid, kvp.Value.ID);
                    // A channel that returned no data gets zeros of the stream's current length,
                    // or an empty array if no channel of that stream returned data, so that all
                    // channels stay aligned.
                    if (newChunks[key] == null)
                    {
                        if (!chunkLengths.ContainsKey(guid))
                        {
                            newChunks[key] = new int[0];
                        }
                        else
                        {
                            newChunks[key] = new int[chunkLengths[guid]];
                        }
                    }
                    else if(lastDataChunk[key])
                    {
                        int[] newChunk = new int[chunkLengths[guid]];
                        newChunks[key].CopyTo(newChunk, 0);
                        newChunks[key] = newChunk;
                    }
                }
            }

            return newChunks;
        }

        /// <summary>
        /// Reads small segment streams with the right length if McExperimenter versions smaller than 1.99.5 were used.
        /// </summary>
        /// <param name="dataReader">RawDataReader</param>
        /// <param name="guid">Guid of the particular stream</param>
        /// <param name="channel">Particular channel</param>
        /// <returns>New chunk that contains the raw data of particular channel</returns>
        private static DataChunk<int> ReadSmallSegments(IRawDataReader dataReader, Guid guid, KeyValuePair<int, InfoChannel> channel)
        {
            DataChunk<int> firstDataChunk = new DataChunk<int>();
            DataChunk<int> dataChunk = new DataChunk<int>();
            int length = 0;
            // This buffer holds at most 50000 samples across up to 10 reads. Longer input makes
            // CopyTo throw.
            int[] buffer = new int[50000];
            for (int i = 0; i < 10; i++)
            {
                dataChunk = dataReader.ReadNextAnalog<int>(guid, channel.Value.ID, 4);
                if(i == 0)
                {
                    firstDataChunk = dataChunk;
                    if (firstDataChunk == null)
                    {
                        // A null first read means the channel has no more data. A null on a later
                        // read is not checked.
                        return null;
                    }
                }
                dataChunk.Data.CopyTo(buffer, length);
                length += dataChunk.Data.Length;

                if (dataChunk.Last)
                {
                    break;
                }
            }
            int[] resizedData = new int[length];
            Array.Copy(buffer, 0, resizedData, 0, length);

            // The merged chunk keeps the first read's timestamp and the last read's end flag.
            return new DataChunk<int>(channel.Value.ID, firstDataChunk.TimeStamp, dataChunk.Last, resizedData);
        }

        /// <summary>
        /// Merges the given chunks of raw data.
        /// </summary>
        /// <param name="tmpChunks">Dictionary of chunks that were not completely in the EDF+/BDF+ file or are complementing chunks</param>
        /// <param name="newChunks">New, just read chunks</param>
        /// <param name="mergedChunkLengths">Dictionary that contains the length of every merged chunk</param>
        /// <returns>Dictionary of merged chunks</returns>
        private static Dictionary<Tuple<Guid, int>, int[]> MergeChunks(Dictionary<Tuple<Guid, int>, int[]> tmpChunks, Dictionary<Tuple<Guid, int>, int[]> newChunks, out Dictionary<Guid, long> mergedChunkLengths)
        {
            Dictionary<Tuple<Guid, int>, int[]> mergedChunks = new Dictionary<Tuple<Guid, int>, int[]>();
            mergedChunkLengths = new Dictionary<Guid, long>();
            // mergedChunkLengths ends up holding the length of the last channel merged for each
            // stream. This assumes all channels of a stream have equal length.
            foreach (Guid guid in newChunks.Keys.Select(i => i.Item1))
            {
                // set default of minimum, so that at first it can just be set to the actual value
                if (!mergedChunkLengths.ContainsKey(guid))
                {
                    mergedChunkLengths.Add(guid, int.MinValue);
                }
            }

            foreach (var kvp in newChunks)
            {
                if (!tmpChunks.ContainsKey(kvp.Key))
                {
                    tmpChunks.Add(kvp.Key, new int[0]);
                }
                int[] tmpChunk = tmpChunks[kvp.Key];
                int[] newChunk = kvp.Value;
                int[] resultChunk = new int[tmpChunk.Length + newChunk.Length];
                tmpChunk.CopyTo(resultChunk, 0);
                newChunk.CopyTo(resultChunk, tmpChunk.Length);
                mergedChunks.Add(kvp.Key, resultChunk);
                if (resultChunk.Length != mergedChunkLengths[kvp.Key.Item1])
                {
                    mergedChunkLengths[kvp.Key.Item1] = resultChunk.Length;
                }

            }
            return mergedChunks;
        }

        /// <summary>
        /// Writes merged chunk into the EDF+/BDF+ file according to the EdfRecordDuration.
        /// </summary>
        /// <param name="edfNetLib">EdfNetLib used for the export</param>
        /// <param name="handle">EdfNetLib file handle</param>
        /// <param name="guidsForExport">GUIDs of all streams that should be exported</param>
        /// <param name="analogStreams">InfoStreamAnalog dictionary of all streams that should be exported</param>
        /// <param name="mergedChunks">Dictionay of chunks (merged, newly read and temporary chunks)</param>
        /// <param name="mergedChunkLengths">Dictionary that contains the length of every merged chunk</param>
        /// <param name="samplesPerChannelPerEdfRecord">Number of samples per EDF+/BDF+ record per stream</param>
        /// <param name="aci">Additional export settings</param>
        private void WriteMergedChunks(CEdfNetLib edfNetLib, int handle, List<Guid> guidsForExport,
            Dictionary<Guid, InfoStreamAnalog> analogStreams, Dictionary<Tuple<Guid, int>, int[]> mergedChunks,
            Dictionary<Guid, long> mergedChunkLengths, Dictionary<Guid, long> samplesPerChannelPerEdfRecord,
            AdditionalConversionInfo aci)
        {
            // determines the number of data records in EDF+/BDF+ file
            long numRecords = guidsForExport.Select(guid => mergedChunkLengths[guid] / samplesPerChannelPerEdfRecord[guid]).Concat(new [] { long.MaxValue }).Min();
            
            // write data records:
            for (long k = 0; k < numRecords; k++)
            {
                foreach(Guid guid in guidsForExport)
                {
                    if (!this.listMinMaxInfo.streamsWithoutChannel.Contains(guid))
                    {
                        foreach (var channel in analogStreams[guid].Entities.GetItems())
                        {
                            // clumsy, but it has to be for now:
                            int[] buf = new int[samplesPerChannelPerEdfRecord[guid]];
                            long index = k * samplesPerChannelPerEdfRecord[guid];
                            Array.Copy(mergedChunks[Tuple.Create(guid, channel.Value.ID)], index, buf, 0, samplesPerChannelPerEdfRecord[guid]);
                            WriteBuffer(edfNetLib, handle, guid, buf, aci, analogStreams[guid].DataSubType == enAnalogSubType.Other);
                        }
                    }
                }
                
            }

        }

        /// <summary>
        /// Sets the temporary chunk with the not consumed part of the merged chunk.
        /// </summary>
        /// <param name="guidsForExport">GUIDs of all streams that should be exported</param>
        /// <param name="analogStreams">InfoStreamAnalog dictionary of all streams that should be exported</param>
        /// <param name="mergedChunks">Dictionay of chunks (merged, newly read and temporary chunks)</param>
        /// <param name="tmpChunks">Dictionay of temporary chunks</param>
        /// <param name="mergedChunkLengths">Dictionary that contains the length of every merged chunk</param>
        /// <param name="samplesPerChannelPerEdfRecord">Number of samples per EDF+/BDF+ record per stream</param>
        private static void SetTmpChunks(List<Guid> guidsForExport, Dictionary<Guid, InfoStreamAnalog> analogStreams, Dictionary<Tuple<Guid, int>, int[]> mergedChunks, Dictionary<Tuple<Guid, int>, int[]> tmpChunks, Dictionary<Guid, long> mergedChunkLengths, Dictionary<Guid, long> samplesPerChannelPerEdfRecord)
        {
            // determines the number of data records in EDF+/BDF+ file
            long numRecords = guidsForExport.Select(guid => mergedChunkLengths[guid] / samplesPerChannelPerEdfRecord[guid]).Concat(new[] { long.MaxValue }).Min();
            
            foreach (Guid guid in guidsForExport)
            {
                foreach (var channel in analogStreams[guid].Entities.GetItems())
                {
                    // The unwritten tail, beyond the records just written, is carried over as the
                    // start of the next merge. Example: a length of 2500 with 1000 per record and
                    // numRecords 2 leaves 500.
                    int[] tmpChunk = new int[mergedChunkLengths[guid] - numRecords * samplesPerChannelPerEdfRecord[guid]];
                    Array.Copy(mergedChunks[Tuple.Create(guid, channel.Value.ID)], numRecords * samplesPerChannelPerEdfRecord[guid], tmpChunk, 0, mergedChunkLengths[guid] - numRecords * samplesPerChannelPerEdfRecord[guid]);
                    tmpChunks[Tuple.Create(guid, channel.Value.ID)] = tmpChunk;
                }
            }
        }
        /// <summary>
        /// Fills up the temporary chunks with 0 so that the EDF+/BDF+ file can be completed.
        /// </summary>
        /// <param name="edfNetLib">EdfNetLib used for the export</param>
        /// <param name="handle">EdfNetLib file handle</param>
        /// <param name="guidsForExport">GUIDs of all streams that should be exported</param>
        /// <param name="analogStreams">InfoStreamAnalog dictionary of all streams that should be exported</param>
        /// <param name="tmpChunks">Dictionay of temporary chunks</param>
        /// <param name="samplesPerChannelPerEdfRecord">Number of samples per EDF+/BDF+ record per stream</param>
        /// <param name="aci">Additional export settings</param>
        private void WriteRemainingTmpChunks(CEdfNetLib edfNetLib, int handle, List<Guid> guidsForExport,
            Dictionary<Guid, InfoStreamAnalog> analogStreams, Dictionary<Tuple<Guid, int>, int[]> tmpChunks,
            Dictionary<Guid, long> samplesPerChannelPerEdfRecord, AdditionalConversionInfo aci)
        {
            Dictionary<Guid, long> tmpChunkLengthForGuid = new Dictionary<Guid, long>();
            foreach (var kvp in tmpChunks)
            {
                if (!tmpChunkLengthForGuid.ContainsKey(kvp.Key.Item1))
                {
                    // The first channel's length stands for the whole stream, so all channels are
                    // assumed to share the same length.
                    tmpChunkLengthForGuid.Add(kvp.Key.Item1, kvp.Value.Length);
                }
            }

            // If tmpChunks is empty, numRecords stays long.MinValue. Nothing is iterated
            // afterwards, so nothing is written.
            long numRecords = long.MinValue;
            foreach (var kvp in tmpChunkLengthForGuid)
            {
                // Rounds up, so a partial tail still yields a whole padded record. The maximum
                // across streams is used so that every stream writes the same number of records.
                long calcNumRecords = kvp.Value / samplesPerChannelPerEdfRecord[kvp.Key] + (kvp.Value % samplesPerChannelPerEdfRecord[kvp.Key] > 0 ? 1 : 0);
                if (calcNumRecords > numRecords)
                    numRecords = calcNumRecords;
            }

            Dictionary<Guid, long> maxTmpChunkLengthForGuid = new Dictionary<Guid, long>();
            foreach (var kvp in tmpChunkLengthForGuid)
            {
                maxTmpChunkLengthForGuid.Add(kvp.Key, samplesPerChannelPerEdfRecord[kvp.Key] * numRecords);
            }

            Dictionary<Tuple<Guid, int>, int[]> mergedTmpChunks = new Dictionary<Tuple<Guid, int>, int[]>();
            foreach (var kvp in tmpChunks)
            {
                int[] resultChunk = new int[maxTmpChunkLengthForGuid[kvp.Key.Item1]];
                Array.Copy(kvp.Value, 0, resultChunk, 0, kvp.Value.Length);
                mergedTmpChunks.Add(kvp.Key, resultChunk);
            }

            WriteMergedChunks(edfNetLib, handle, guidsForExport, analogStreams, mergedTmpChunks, maxTmpChunkLengthForGuid, samplesPerChannelPerEdfRecord, aci);
        }

        /// <summary>
        /// Converts the buffer into short or int array and writes it into the EDF+/BDF+ file.
        /// </summary>
        /// <param name="edfNetLib">EdfNetLib used for the export</param>
        /// <param name="handle">EdfNetLib file handle</param>
        /// <param name="guid">Guid of the particular stream</param>
        /// <param name="buf">Buffer that contains one EdfRecordDuration of raw data</param>
        /// <param name="aci">Additional export settings</param>
        /// <param name="isDigitalData">Indicates whether the given raw data values are digital</param>
        private void WriteBuffer(CEdfNetLib edfNetLib, int handle, Guid guid, int[] buf, AdditionalConversionInfo aci, bool isDigitalData)
        {
            switch (exportType)
            {
                case EdfBdfExportType.Edf:
                    short[] buffer;
                    if (isDigitalData)
                    {
                        buffer = new short[buf.Length];
                        // Offsets unsigned 16-bit raw values into the signed short range. Example:
                        // 0 becomes -32768 and 65535 becomes 32767, matching the digital range set
                        // for these channels.
                        int toSubtract = Int16.MinValue;
                        for (int i = 0; i < buf.Length; i++)
                            buffer[i] = (short)(buf[i] + toSubtract);
                    }
                    else if (listMinMaxInfo.minMaxInfo.Count == 0)
                        buffer = buf.Select(AdcConversion.MapAdcIntValueToShort).ToArray();
                    else
                    {
                        MinMaxInfo minMaxInfo = listMinMaxInfo.minMaxInfo.Find(info => info.Stream == guid);
                        // The stream's own ADC bits, as in SetEdfChannelInfo, so the shift matches
                        // the digital range declared there.
                        int shift = GetShift(minMaxInfo, minMaxInfo.AdcBits);
                        buffer = AdcConversion.ShiftingBits(buf, shift);
                    }

                    Verify(edfNetLib.EdfWrite_Digital_Short_Samples(handle, buffer));
                    break;
                case EdfBdfExportType.Bdf:
                    int[] buffer_bdf;
                    if (isDigitalData)
                    {
                        buffer_bdf = new int[buf.Length];
                        int toSubtract = Int16.MinValue;
                        // BDF also clamps these values to the 16-bit range through the short cast,
                        // so they match the short.MinValue..short.MaxValue digital range.
                        for (int i = 0; i < buf.Length; i++)
                            buffer_bdf[i] = (short)(buf[i] + toSubtract);
                    }
                    else if (listMinMaxInfo.minMaxInfo.Count == 0)
                        buffer_bdf = buf.Select(AdcConversion.MapAdcIntValueToInt24).ToArray();
                    else
                    {
                        MinMaxInfo minMaxInfo = listMinMaxInfo.minMaxInfo.Find(info => info.Stream == guid);
                        int shift = GetShift(minMaxInfo, minMaxInfo.AdcBits);
                        buffer_bdf = AdcConversion.ShiftingBitsInt(buf, shift);
                    }

                    Verify(edfNetLib.EdfWrite_Digital_Samples(handle, buffer_bdf));
                    break;
            }
        }

        /// <summary>
        /// Sets the channel information of an EDF+/BDF+ file.
        /// </summary>
        /// <param name="edfNetLib">EdfNetLib used for the export</param>
        /// <param name="handle">EdfNetLib file handle</param>
        /// <param name="chId">Id of the particular channel</param>
        /// <param name="label">Label name of the particular channel</param>
        /// <param name="digitalMinimum">Value that should be interpreted as the digital minimum</param>
        /// <param name="digitalMaximum">Value that should be interpreted as the digital maximum</param>
        /// <param name="physicalMinimum">Physical value that corresponds to the digital minimum</param>
        /// <param name="physicalMaximum">Physical value that corresponds to the digital maximum</param>
        /// <param name="samplesPerChannelPerEdfRecord">Number of samples per EDF+/BDF+ record per stream</param>
        /// <param name="isDigitalData">Indicates whether the given raw data values are digital</param>
        private void SetChannelInfo(CEdfNetLib edfNetLib, int handle, int chId, string label, int digitalMinimum,
            int digitalMaximum, double physicalMinimum, double physicalMaximum, int samplesPerChannelPerEdfRecord, bool isDigitalData)
        {
            Verify(edfNetLib.Edf_Set_Label(handle, chId, label));
            Verify(edfNetLib.Edf_Set_Digital_Minimum(handle, chId, digitalMinimum));
            Verify(edfNetLib.Edf_Set_Digital_Maximum(handle, chId, digitalMaximum));
            Verify(edfNetLib.Edf_Set_Physical_Minimum(handle, chId, physicalMinimum));
            Verify(edfNetLib.Edf_Set_Physical_Maximum(handle, chId, physicalMaximum));
            // "-" marks the raw "other" data as having no physical unit.
            Verify(edfNetLib.Edf_Set_Physical_Dimension(handle, chId, isDigitalData ? "-" : "mV"));
            Verify(edfNetLib.Edf_Set_Samples_Per_Record(handle, chId, samplesPerChannelPerEdfRecord));
        }

        /// <summary>
        /// Determines the length of one EdfRecord for a particular stream.
        /// </summary>
        /// <param name="streamInfos">Contains channel number and sample rate.</param>
        /// <param name="samplesPerChannelPerEdfRecord">Number of samples per channel per EDF+/BDF+ record.</param>
        /// <param name="edfRecordDuration">Duration of one EDF+/BDF+ record.</param>
        private void GetEdfRecordParameters(Dictionary<Guid, Tuple<int, int>> streamInfos,
            out Dictionary<Guid, long> samplesPerChannelPerEdfRecord, out long edfRecordDuration)
        {
            samplesPerChannelPerEdfRecord = new Dictionary<Guid, long>();

            switch (exportType)
            {
                case EdfBdfExportType.Edf:
                {
                    int minSampleRate = streamInfos.Values.Select(i => i.Item2).Min();
                    int maxSampleRate = streamInfos.Values.Select(i => i.Item2).Max();
                    long edfRecordDurationOneChannel = 0;
                    long j = 1;
                    // searching for a duration that is >= 10ms, >= 1s, a multiple of 10ms and under 60s.
                    do
                    {
                        // Looks for the smallest multiple j such that j seconds' worth of
                        // microseconds divides evenly by the highest sample rate, the per-sample
                        // period count is a multiple of 10, and it reaches at least 1000. Example:
                        // at 25000 Hz, j=1 gives 40, which is below 1000, so j grows until 25;
                        // that gives 1000, and the duration becomes 100.
                        if (((j * 1000000) % maxSampleRate) == 0 && (((j * 1000000) / maxSampleRate) % 10) == 0 && ((j * 1000000) / maxSampleRate) >= 1000)
                        {
                            edfRecordDurationOneChannel = (j * 1000000) / maxSampleRate / 10;
                            break;
                        }
                        j++;
                    } while (j * 1000000 / maxSampleRate < 60000000);

                    // calculates the length of one EdfRecord for a particular channel.
                    edfRecordDuration = edfRecordDurationOneChannel * maxSampleRate / minSampleRate;

                    long sizeOneEdfRecord = 0;

                    foreach (var kvp in streamInfos)
                    {
                        // Samples per record for one stream: the duration here is in units of 10
                        // µs (100000 per second). Example: duration 100000 at 20000 Hz gives 20000
                        // samples per channel per record.
                        long samplesPerChannelPerEdfRecordOfStream = (edfRecordDuration * kvp.Value.Item2) / 100000;
                        samplesPerChannelPerEdfRecord.Add(kvp.Key, samplesPerChannelPerEdfRecordOfStream);
                        // Byte estimate per record, counted as 2 bytes per sample for the EDF
                        // short and then a further factor of 2.
                        sizeOneEdfRecord += samplesPerChannelPerEdfRecordOfStream * kvp.Value.Item1 * 2 * 2;
                    }

                    // this is the max allowed byte size for one Edf record (see https://www.edfplus.info/specs/edf.html)
                    const int maxEdfRecordSize = 61440;
                    const int headerSafetyReserve = 114; // in bytes ("magic" value to keep the standard)

                    // scale the data per record so that one EdfRecord stays within the EDF+ limit of 61440 bytes.
                    if (sizeOneEdfRecord != 0)
                    {
                        // Integer division: this is the largest whole multiple of the record that
                        // still fits below the size limit minus the reserve. Example: (61440 -
                        // 114) / 20000 = 3, so both the duration and every sample count are
                        // tripled.
                        long factorReduceEdfRecord = (maxEdfRecordSize - headerSafetyReserve) / sizeOneEdfRecord;

                        if (factorReduceEdfRecord > 0)
                        {
                            edfRecordDuration = edfRecordDuration * factorReduceEdfRecord;
                            foreach (var guid in samplesPerChannelPerEdfRecord.Keys.ToList())
                            {
                                samplesPerChannelPerEdfRecord[guid] *= factorReduceEdfRecord;
                            }
                        }
                        else
                        {
                            Trace.TraceWarning("MaxDataRecordSize for EDF+ export exceeded");
                            // The early return leaves edfRecordDuration and the sample counts
                            // unscaled, even though the record exceeds the limit. Only a warning
                            // is traced.
                            return;
                        }
                    } // end of calculating size of one EdfRecord

                    break;
                }                

                case EdfBdfExportType.Bdf:
                    foreach (var kvp in streamInfos)
                    {
                        // BDF always uses records of one tenth of a second. edfRecordDuration
                        // 10000, in the same 10 µs units, equals 0.1 s. Sample rates that are not
                        // divisible by 10 get truncated.
                        samplesPerChannelPerEdfRecord.Add(kvp.Key, kvp.Value.Item2 / 10);
                    }
                    edfRecordDuration = 10000;
                    break;
                default:
                    edfRecordDuration = 0;
                    break;
            }
        }

        /// <summary>
        /// Calculates the bit shift so that data can be written into EDF+/BDF+ files.
        /// </summary>
        /// <param name="minMaxInfo"> Class that stores minimum and maximum of each message type for each channel </param>
        /// <param name="adcBits">ADC Bits of the particular stream</param>
        /// <returns></returns>
        private int GetShift(MinMaxInfo minMaxInfo, int adcBits)
        {
            switch (exportType)
            {
                case EdfBdfExportType.Edf:
                    // The ADC resolution already fits the format's sample width, so no shift is
                    // needed: 16 bits for EDF, 24 for BDF.
                    if (adcBits <= 16)
                        return 0;
                    return AdcConversion.GetBitShiftFromInt32ToInt16(minMaxInfo.StreamMin, minMaxInfo.StreamMax);
                case EdfBdfExportType.Bdf:
                    if (adcBits <= 24)
                        return 0;
                    return AdcConversion.GetBitShiftFromInt32ToInt24(minMaxInfo.StreamMin, minMaxInfo.StreamMax);
            }

            return 0;
        }

        /// <summary>
        /// Calculates the digital minimum and maximum
        /// </summary>
        /// <param name="minMaxInfo"> Class that stores minimum and maximum of each message type for each channel </param>
        /// <param name="adcBits">ADC Bits of the particular stream</param>
        /// <param name="shift">Bit shift that was calculated</param>
        /// <param name="digitalMinimum">Value that should be interpreted as the digital minimum</param>
        /// <param name="digitalMaximum">Value that should be interpreted as the digital maximum</param>
        private void GetDigitalMinMax(MinMaxInfo minMaxInfo, int adcBits, int shift, out int digitalMinimum, out int digitalMaximum)
        {
            if (this.exportType == EdfBdfExportType.Edf && adcBits > 16 || this.exportType == EdfBdfExportType.Bdf && adcBits > 24)
            {
                // The observed stream range is shifted down by the same shift applied to the
                // samples, so the digital limits match the written data.
                digitalMaximum = minMaxInfo.StreamMax >> shift;
                digitalMinimum = minMaxInfo.StreamMin >> shift;
                // if the bitshift is too great and there was no raw data decreasing in size
                // set values manually so that shift becomes 0
                if (digitalMaximum == 0 && digitalMinimum == 0)
                {
                    digitalMaximum = short.MaxValue;
                    digitalMinimum = -digitalMaximum - 1;
                }

            }
            else
            {
                digitalMaximum = this.exportType == EdfBdfExportType.Bdf ? 8388607 : short.MaxValue;
                digitalMinimum = -digitalMaximum - 1;
            }
        }

        /// <summary>
        /// Calculates the physical minimum and maximum.
        /// </summary>
        /// <param name="minMaxInfo"> Class that stores minimum and maximum of each message type for each channel </param>
        /// <param name="digitalMinimum">Value that should be interpreted as the digital minimum</param>
        /// <param name="digitalMaximum">Value that should be interpreted as the digital maximum</param>
        /// <param name="adcBits">ADC Bits of the particular stream</param>
        /// <param name="conversionFactor">Factor to convert the raw data into physical values (µV = raw data * conversionFactor)</param>
        /// <param name="physicalMinimum">Physical value that corresponds to the digital minimum</param>
        /// <param name="physicalMaximum">Physical value that corresponds to the digital maximum</param>
        private void GetPhysicalMinMax(MinMaxInfo minMaxInfo, int digitalMinimum, int digitalMaximum, int adcBits, long conversionFactor, out double physicalMinimum, out double physicalMaximum)
        {
            if (this.exportType == EdfBdfExportType.Edf && adcBits > 16 || this.exportType == EdfBdfExportType.Bdf && adcBits > 24)
            {
                // Uses the unshifted extremes: after shifting, the digital min and max still map
                // to the true physical extremes. The factor 1e-9 turns the conversion result into
                // the mV written as the unit.
                physicalMinimum = minMaxInfo.StreamMin * conversionFactor * 1e-9;
                physicalMaximum = minMaxInfo.StreamMax * conversionFactor * 1e-9;
            }
            else
            {
                physicalMinimum = digitalMinimum * conversionFactor * 1e-9;
                physicalMaximum = digitalMaximum * conversionFactor * 1e-9;
            }
        }

        /// <summary>
        /// Sets the listMinMaxInfo.
        /// </summary>
        /// <param name="dataReader">RawDataReader</param>
        /// <param name="guidsForExport">GUIDs of all streams that should be exported</param>
        /// <param name="adcBits">ADC Bits of the particular stream</param>
        private void SetListMinMaxInfo(IRawDataReader dataReader, List<Guid> guidsForExport, int adcBits)
        {
            if (this.exportType == EdfBdfExportType.Edf && adcBits > 16 || this.exportType == EdfBdfExportType.Bdf && adcBits > 24)
            {
                // Min/max scanning of the whole streams is needed only when samples must be
                // shifted down to fit the format width.
                this.listMinMaxInfo = MinMaxInfo.CalcMinMax(dataReader, guidsForExport, 0);
            }
            else
            {
                // Clearing the lists makes WriteBuffer take the direct mapping path, and no stream
                // is skipped.
                this.listMinMaxInfo.minMaxInfo.Clear();
                this.listMinMaxInfo.streamsWithoutChannel.Clear();
            }
        }

        /// <summary>
        /// Generate EDF+/BDF+ signal label for a channel (16 ascii bytes).
        /// </summary>
        /// <param name="subType">MCS stream subtype</param>
        /// <param name="specificType">MCS stream specific type</param>
        /// <param name="instrumentInstance">Instrument instance for instrument specific type (otherwise instrument instance -1)</param>
        /// <param name="infoChannelLabel">MCS info channel label</param>
        /// <returns>EDF+/BDF+ signal label for the channel</returns>
        private static string GetLabel(EnStreamType subType, EnStreamSpecificType specificType, int instrumentInstance, string infoChannelLabel)
        {
            string label;

            switch (subType)
            {
                case EnStreamType.Analog:
                    switch (specificType)
                    {
                        case EnStreamSpecificType.ElectricActiveMea:
                            label = "E"; // "Electric Biopotential ...."
                            break;
                        case EnStreamSpecificType.ElectricStimAdjustedMea:
                            label = "F" + instrumentInstance.ToString(); // "F<stim_instance>_<label>"
                            break;
                        case EnStreamSpecificType.ElectricStimAdjustedMeaFromExperimenter:
                            label = "X" + instrumentInstance.ToString(); // "X<stim_instance>_<label>"
                            break;
                        default:
                            label = string.Empty;
                            break;
                    }
                    break;
                case EnStreamType.Event: label = "A"; break; // "Event Realtime Sorted"
                case EnStreamType.Segment: label = "D"; break; // "Segment Stream"
                default: label = string.Empty; break;
            }

            // The result is the prefix, an underscore, then the channel label. With an empty
            // prefix it starts with "_". The length is not limited here.
            return label + "_" + infoChannelLabel;
        }




    }

}
