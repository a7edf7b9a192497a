/*
 * Finds the lowest and highest sample value, and the ADC bit width, of each recorded stream chosen
 * for export. CalcMinMax walks records 0 to recIndex and handles analog streams first, then
 * segment streams, filtering both by the optional GUID list. The shared reader is repositioned
 * before each stream or channel is read, so the call changes that reader's position. Uint16 analog
 * streams get fixed 16-bit bounds without reading any data. Streams that have no channels get no
 * bounds and are returned in a separate list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.RawDataFileIO;
using Branelor.DataStream;

namespace TorvaDex.BranelorRawData
{

    /// <summary>
    /// Simple class to represent the boundaries of a stream
    /// </summary>
    public class MinMaxInfo
    {
        /// <summary>
        /// GUID of the stream these bounds belong to; it is assigned only after the scan of that
        /// stream is done.
        /// </summary>
        public Guid Stream;
        /// <summary>
        /// Smallest and largest sample seen, or the fixed signed 16-bit range for Uint16 analog
        /// streams.
        /// </summary>
        public int StreamMin;
        public int StreamMax;
        /// <summary>
        /// Copied from the stream's entity metadata, not derived from the samples.
        /// </summary>
        public int AdcBits;

        public MinMaxInfo()
        {
            // Starting at opposite extremes lets the first compared sample replace both bounds; a
            // stream that yields no samples keeps StreamMin (int.MaxValue) above StreamMax
            // (int.MinValue).
            StreamMin = int.MaxValue;
            StreamMax = int.MinValue;
        }



        /// <summary>
        /// Goes through data and calcuates the boundaries ...
        /// </summary>
        /// <param name="rawDataReader"></param>
        /// <param name="guidsForExport"></param>
        /// <returns></returns>
        public static (List<MinMaxInfo>,List<Guid>) CalcMinMax(IRawDataReader rawDataReader, List<Guid> guidsForExport, int recIndex = 0)
        {


            // Entries are appended per record, so a stream present in several scanned records gets
            // one entry per record; they are not merged.
            List<MinMaxInfo> resultMinMax = new List<MinMaxInfo>();
            // Collects GUIDs of skipped streams, again once per record in which each appears.
            List<Guid> resultStreamsWithoutChannel = new List<Guid>();

            //Loop through records 0..current
            for (int i = 0; i <= recIndex; i++)
            {
                if (rawDataReader.RecordingHdr[recIndex] != null)
                {
                    Dictionary<Guid, InfoStreamAnalog> analogStreamDict = rawDataReader.RecordingHdr[i].AnalogStreams;
                    Dictionary<Guid, InfoStreamSegment> segmentStreamDict = rawDataReader.RecordingHdr[i].SegmentStreams;

                    //Copy the dictionary can be not essential - not sure about this - optimization ...
                    var analogStreamList = analogStreamDict.ToList();
                    var segmentStreamList = segmentStreamDict.ToList();

                    //Loop over all streams
                    foreach (var streamPair in analogStreamList)
                    {
                        // A null list exports every stream; otherwise only GUIDs contained in the
                        // list are scanned.
                        if (guidsForExport == null || guidsForExport.Contains(streamPair.Key))
                        {
                            var infoStream = streamPair.Value;

                            List<int> channelIDs = infoStream.Entities.GetIDs();
                            if (channelIDs.Count == 0) //If a stream has no associated channel we will not export this this stream!
                            {
                                resultStreamsWithoutChannel.Add(streamPair.Key);
                                continue;
                            }

                            var minMaxInfo = new MinMaxInfo();
                            // Bit width is taken from the first entity only, even when the stream
                            // has several channels.
                            minMaxInfo.AdcBits = infoStream.Entities.First().ADCBits;

                            //Uint16 streams: assumption that this stream has 16 Bits (we save the data as int32)
                            if (infoStream.DataSubType == enAnalogSubType.Uint16Stream)
                            {
                                // Example: StreamMax = 32767 and StreamMin = -32767 - 1 = -32768,
                                // the int16 range into which the stored Int32 values are assumed
                                // to fit.
                                minMaxInfo.StreamMax = short.MaxValue;
                                minMaxInfo.StreamMin = -minMaxInfo.StreamMax - 1;

                            }
                            else
                            {
                                // Rewinds the reader to the start of this stream in record i
                                // before chunks are pulled.
                                rawDataReader.SetReaderPosition(i, infoStream.Stream); // Default Position
                                DataChunk<int> chunk = null;
                                // Each pass reads one chunk per channel in turn; the loop
                                // condition sees only the chunk of the last channel, so that
                                // channel decides when reading stops.
                                do
                                {
                                    for (int partitionChannelIndex = 0; partitionChannelIndex < channelIDs.Count; partitionChannelIndex++)
                                    {
                                        chunk = rawDataReader.ReadNextAnalog<int>(infoStream.Stream, channelIDs[partitionChannelIndex], 4);
                                        // A null chunk contributes nothing to the bounds.
                                        if (chunk != null)
                                        {

                                            for (int index = 0; index < chunk.Data.Length; index++)
                                            {
                                                if (chunk.Data[index] > minMaxInfo.StreamMax)
                                                {
                                                    minMaxInfo.StreamMax = chunk.Data[index];
                                                }
                                                if (chunk.Data[index] < minMaxInfo.StreamMin)
                                                {
                                                    minMaxInfo.StreamMin = chunk.Data[index];
                                                }
                                            }
                                        }
                                    }
                                } while (chunk != null && chunk.Last == false);
                            }
                            // The entry is stored whether or not any sample changed the starting
                            // values.
                            minMaxInfo.Stream = infoStream.Stream;
                            resultMinMax.Add(minMaxInfo);
                        }
                    }


                    foreach (var streamPair in segmentStreamList)
                    {
                        if (guidsForExport == null || guidsForExport.Contains(streamPair.Key))
                        {
                            var infoStream = streamPair.Value;

                            List<int> channelIDs = infoStream.Entities.GetIDs();
                            if (channelIDs.Count == 0) //If a stream has no associated channel we will not export this this stream!
                            {
                                resultStreamsWithoutChannel.Add(streamPair.Key);
                                continue;
                            }

                            var minMaxInfo = new MinMaxInfo();
                            // Bit width comes from the first source channel of the first entity.
                            minMaxInfo.AdcBits = infoStream.Entities.First().SourceChannels.First().Value.ADCBits; //Take adcBits of the first segment

                            // All channels of a segment stream feed the same MinMaxInfo, so the
                            // bounds span every channel.
                            for (int partitionChannelIndex = 0; partitionChannelIndex < channelIDs.Count; partitionChannelIndex++)
                            {
                                DataSegment<int> chunkSegment = null;
                                DataAverage<int> chunkAverage = null;

                                //Get Size of this stream
                                int numOfSegments = Convert.ToInt32(rawDataReader.RecordingHdr[i].GetSize(infoStream.Stream, channelIDs[partitionChannelIndex]));

                                //Loop over all segements in this stream

                                //Standard method for all segments
                                if ((infoStream.DataSubType == enSegmentSubType.Standard) || (infoStream.DataSubType == enSegmentSubType.Unknown))
                                {
                                    // Standard and Unknown subtypes are read as full segments with
                                    // their raw samples.
                                    do
                                    {
                                        // The reader is repositioned to this channel's start at
                                        // the beginning of every pass, before numOfSegments
                                        // segments are read.
                                        rawDataReader.SetReaderPosition(i, infoStream.Stream, channelIDs[partitionChannelIndex]);
                                        for (int j = 0; j < numOfSegments; j++)
                                        {
                                            chunkSegment = rawDataReader.ReadNextSegment<int>(infoStream.Stream, channelIDs[partitionChannelIndex], 4);
                                            if (chunkSegment != null)
                                            {
                                                // Only the samples under the first key of each
                                                // segment's dictionary are compared.
                                                int cId = chunkSegment.Segments.Keys.First();
                                                for (int index = 0; index < chunkSegment.Segments[cId].Length; index++)
                                                {
                                                    if (chunkSegment.Segments[cId][index] > minMaxInfo.StreamMax)
                                                    {
                                                        minMaxInfo.StreamMax = chunkSegment.Segments[cId][index];
                                                    }
                                                    if (chunkSegment.Segments[cId][index] < minMaxInfo.StreamMin)
                                                    {
                                                        minMaxInfo.StreamMin = chunkSegment.Segments[cId][index];
                                                    }
                                                }
                                            }
                                        }
                                    } while ((chunkSegment != null) && (chunkSegment.Last == false));
                                } 
                                //All other segment types (e.g. Uint16 BlackLevelSegments) are read as averages
                                else
                                {
                                    // Every other subtype is read as averages, and only the Mean
                                    // values are compared.
                                    do 
                                    {
                                        // Same pattern as above: reposition to the channel, then
                                        // read numOfSegments averages per pass.
                                        rawDataReader.SetReaderPosition(i, infoStream.Stream, channelIDs[partitionChannelIndex]);
                                        for (int j = 0; j < numOfSegments; j++)
                                        {
                                            chunkAverage = rawDataReader.ReadNextAverage<int>(infoStream.Stream, channelIDs[partitionChannelIndex], 4);
                                            if (chunkAverage != null)
                                            {
                                                for (int index = 0; index < chunkAverage.Mean.Length; index++)
                                                {
                                                    if (chunkAverage.Mean[index] > minMaxInfo.StreamMax)
                                                    {
                                                        minMaxInfo.StreamMax = chunkAverage.Mean[index];
                                                    }
                                                    if (chunkAverage.Mean[index] < minMaxInfo.StreamMin)
                                                    {
                                                        minMaxInfo.StreamMin = chunkAverage.Mean[index];
                                                    }
                                                }
                                            }
                                        }
                                    } while ((chunkAverage != null) && (chunkAverage.Last == false));
                                }
                            }



                            // Stored after all channels are scanned, giving one entry per stream
                            // and record.
                            minMaxInfo.Stream = infoStream.Stream;
                            resultMinMax.Add(minMaxInfo);
                        }
                    }
                }
            }
            // Item1 holds the bounds per stream and record, Item2 the GUIDs of streams that were
            // skipped for having no channels.
            return (resultMinMax,resultStreamsWithoutChannel);
        }



    }
}
