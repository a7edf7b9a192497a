/*
 * Converts recordings read through an IRawDataReader into one HDF5 file, using a Writer opened on
 * the stored file name. ConvertData opens the file with metadata from the reader's file header and
 * adds a single acquisition group. For each recording it first creates the stream groups and
 * datasets, then copies data: frame entities in buffered blocks, event entities one event at a
 * time, and analog streams as packets with one chunk per channel. Each copy loop calls
 * SetReaderPosition before it reads, and the summed recording durations are written just before
 * the file is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Hdf5.FileIO;
using Branelor.RawDataFileIO;
using TorvaDex.HDF5;

using Branelor.DataStream;

namespace TorvaDex.H5
{
    /// <summary>
    /// Each ConvertData call creates, fills and closes its own Writer on the stored file name, so
    /// no writer state is kept between calls.
    /// </summary>
    public class H5RawDataFileNew
    {
        #region Members

        /// <summary>
        /// Set with the file name at construction; as a dictionary key the filter type id appears
        /// at most once.
        /// </summary>
        private Dictionary<H5Filter.TypeId, H5Filter> filterPipeline;
        private string filename;

        #endregion

        #region Constructors

        public H5RawDataFileNew(string filename, Dictionary<H5Filter.TypeId, H5Filter> filterPipeline)
        {
            this.filterPipeline = filterPipeline;
            this.filename = filename;
        }

        #endregion




        /// <summary>
        /// Returns true once the writer is closed; there is no false path, so failures show up as
        /// exceptions from the reader or writer, except missing keys while reading events, which
        /// are caught per entity.
        /// </summary>
        public bool ConvertData(IRawDataReader dataReader, AdditionalConversionInfo aci)
        {
            Writer writer = new Writer();
            FileHeader fileheader = dataReader.FileHdr;
            var usedDeviceMeaName = fileheader.MeaName;
            // workaround
            {
                // Removes the word and the micro sign, then trims spaces: "Simulated µX1 " becomes
                // " µX1 ", then " X1 ", then "X1".
                usedDeviceMeaName = usedDeviceMeaName.Replace("Simulated", "");
                usedDeviceMeaName = usedDeviceMeaName.Replace("µ", "");
                usedDeviceMeaName = usedDeviceMeaName.Trim(' ');
            }
            // Date ticks and program name and version are copied from the source file header.
            FileMeta fileInfo = new FileMeta
            {
                DateTimeTicks = fileheader.DateTicks,
                ProgramName = fileheader.ProgramName,
                ProgramVersion = fileheader.ProgramVersion
            };
            // Must come before the acquisition setup below, which reads the date back from
            // writer.FileMeta.
            writer.Open(this.filename, fileInfo, false);


            var dataSourceMeta = new DataSourceMeta
            {
                DateTicks = writer.FileMeta.DateTimeTicks,
                From = 0
            };

            // One acquisition group holds the streams of every recording, so streams from all
            // recordings share this parent.
            Hdf5Group acquisitionGroup = writer.AddAcquisition("Acquisition", dataSourceMeta);
            // Sum of Duration over all recordings, written once after the loop.
            long totalDurationOfAllRecordings = 0;
            foreach (int rec in dataReader.RecordingHdr.Keys)
            {

                RecordingHeader recordingHeader = dataReader.RecordingHdr[rec];
                totalDurationOfAllRecordings += recordingHeader.Duration;
                // Setup streams in HDF5 file

                //FrameStreams
                foreach (Guid streamGuid in recordingHeader.FrameStreams.Keys)
                {
                    // Frame streams get a group and datasets even with no entities, unlike analog,
                    // event and segment streams, which are skipped when empty.
                    Hdf5Group streamGroup = writer.AddStream(acquisitionGroup, recordingHeader.FrameStreams[streamGuid]);
                    writer.AddStreamDatasets(streamGroup, recordingHeader.FrameStreams[streamGuid]);
                }

                //Analog Streams
                foreach (Guid streamGuid in recordingHeader.AnalogStreams.Keys)
                {
                    if (recordingHeader.AnalogStreams[streamGuid].Entities.Count > 0)
                    {
                        Hdf5Group streamGroup = writer.AddStream(acquisitionGroup, recordingHeader.AnalogStreams[streamGuid]);
                        writer.AddStreamDatasets(streamGroup, recordingHeader.AnalogStreams[streamGuid]);
                    }
                }
                //Event-based Streams
                foreach (Guid streamGuid in recordingHeader.EventStreams.Keys)
                {
                    if (recordingHeader.EventStreams[streamGuid].Entities.Count > 0)
                    {
                        // Event and segment streams only get a group; segment streams are not
                        // copied further below.
                        Hdf5Group streamGroup = writer.AddStream(acquisitionGroup, recordingHeader.EventStreams[streamGuid]);
                        // no dynamic datasets for event streams
                    }
                }
                //Segment streams
                foreach (Guid streamGuid in recordingHeader.SegmentStreams.Keys)
                {
                    if (recordingHeader.SegmentStreams[streamGuid].Entities.Count > 0)
                    {
                        Hdf5Group streamGroup = writer.AddStream(acquisitionGroup, recordingHeader.SegmentStreams[streamGuid]);
                        // no dynamic datasets for segment streams
                    }
                }

                //Frame Streams
                foreach (Guid streamID in recordingHeader.FrameStreams.Keys)
                {
                    foreach (int entityID in recordingHeader.FrameStreams[streamID].Entities.GetIDs())
                    {
                        InfoStreamFrame streamInfo = recordingHeader.FrameStreams[streamID];
                        InfoFrame entityInfo = streamInfo.Entities.GetItem(entityID);

                        // The buffer holds a tenth of a second of frames: with a Tick of 50 (20
                        // kHz sampling), 1000000 / 50 / 10 = 2000 frames. The integer division
                        // truncates, so a Tick above 100000 would give zero frames; the buffer then
                        // holds one frame.
                        ulong lengthNumberOfFrames = (ulong)Math.Max(1, (1000000 / entityInfo.Tick) / 10); // always span the data buffer over a tenth of a second, irrespective of its length
                        // From = -1 marks a block with no frame in it yet; the first chunk after
                        // each flush sets it again.
                        DataBlockMeta lastMeta = new DataBlockMeta() { From = -1, To = -1 };

                        // Note that the chunk lengths may differ and are not stable, hence we need to aggregate and write to H5 only as soon as the buffer is full (otherwise only the first frame would be written!)
                        short[] buffer = new short[lengthNumberOfFrames * (ulong)entityInfo.Frame.Width * (ulong)entityInfo.Frame.Height];
                        int bufferNumberOfFrames = 0; // current length of the frame buffer
                        DataChunk<short> chunk = null;

                        // Positioning is repeated for each entity, so every entity of the stream
                        // is read from the start of recording rec.
                        dataReader.SetReaderPosition(rec, streamInfo.Stream);
                        do
                        {
                            chunk = dataReader.ReadNextFrame<short>(streamInfo.Stream, entityID, 2);
                            if (lastMeta.From == -1)
                            {
                                lastMeta.From = chunk.TimeStamp;
                            }
                            // The byte offset treats each chunk as one frame: with a 4x4 frame (16
                            // samples), the third chunk (bufferNumberOfFrames = 2) lands at byte 2
                            // * 16 * 2 = 64.
                            System.Buffer.BlockCopy(chunk.Data, 0, buffer, bufferNumberOfFrames * chunk.Data.Length * sizeof(short), chunk.Data.Length * sizeof(short));
                            bufferNumberOfFrames++;
                            // A full buffer becomes one block whose end time is the last frame's
                            // stamp plus one Tick, e.g. a last stamp of 99950 with Tick 50 gives
                            // To = 100000.
                            if (bufferNumberOfFrames == (long)lengthNumberOfFrames)
                            {
                                lastMeta.To = chunk.TimeStamp + entityInfo.Tick; //+ one sampling interval
                                int[] dimensions = new int[3] {
                                (int)lengthNumberOfFrames,
                                entityInfo.Frame.Width,
                                entityInfo.Frame.Height
                            };
                                DataBlock<short> block = new DataBlock<short>(buffer, dimensions, lastMeta);
                                writer.WriteDataBlock<short>(streamID, entityID, block.Meta.From, block.Meta.To, block);
                                bufferNumberOfFrames = 0;
                                // The buffer is cleared and From is reset so the next block starts
                                // empty and takes its start time from its own first frame.
                                Array.Clear(buffer, 0, buffer.Length);
                                lastMeta.From = -1;
                            }
                            else if (chunk.Last)
                            {
                                lastMeta.To = chunk.TimeStamp + entityInfo.Tick; //+ one sampling interval
                                int[] dimensions = new int[3] {
                                    bufferNumberOfFrames,
                                    entityInfo.Frame.Width,
                                    entityInfo.Frame.Height
                                };
                                // Only the filled frames are copied into a smaller array so the
                                // data length matches the dimensions: 300 frames of 4x4 give 4800
                                // shorts, not the full buffer.
                                int remainingDataLength = bufferNumberOfFrames * entityInfo.Frame.Width * entityInfo.Frame.Height;
                                short[] remainingBuffer = new short[remainingDataLength];
                                System.Buffer.BlockCopy(buffer, 0, remainingBuffer, 0, remainingDataLength * sizeof(short));

                                DataBlock<short> block = new DataBlock<short>(remainingBuffer, dimensions, lastMeta);
                                writer.WriteDataBlock<short>(streamID, entityID, block.Meta.From, block.Meta.To, block);
                                // Ends the read loop for this entity right after the partial block
                                // is written.
                                break;
                            }
                        } while (!chunk.Last);
                    }
                }

                //event-based Streams
                foreach (Guid streamID in recordingHeader.EventStreams.Keys)
                {
                    foreach (int entityID in recordingHeader.EventStreams[streamID].Entities.GetIDs())
                    {
                        InfoStreamEvent streamInfo = recordingHeader.EventStreams[streamID];
                        DataEvent<int> data = null;
                        // A KeyNotFoundException ends reading for this entity only; the remaining
                        // entities and streams are still processed.
                        try
                        {
                            dataReader.SetReaderPosition(rec, streamInfo.Stream);
                            do
                            {
                                data = dataReader.ReadNextEvent<int>(streamInfo.Stream, entityID, 4);
                                // A null event ends this entity's events without writing anything.
                                if (data == null)
                                {
                                    break;
                                }
                                // Each event is written as soon as it is read, one call per event,
                                // with no buffering.
                                writer.WriteEvent<int>(streamID, data);
                            } while ((data != null) && (!data.Last));
                        }
                        catch (KeyNotFoundException) { }
                    }
                }

                //Analog streams
                foreach (Guid streamID in recordingHeader.AnalogStreams.Keys)
                {

                    long currentStreamLastTimeStamp = 0;
                    long currentStreamFirstTimeStamp = 0;

                    InfoStreamAnalog streamInfo = recordingHeader.AnalogStreams[streamID];


                    //12 bit signals are UInt16
                    if (streamInfo.Entities.GetItems().Values.All(channelInfo => channelInfo.RawDataType == enRawDataType.UInt16))
                    {

                        DataChunk<int> dataChunk = null;

                        dataReader.SetReaderPosition(rec, streamInfo.Stream);
                        do
                        {
                            // One dictionary per round gathers the next chunk of each channel in
                            // turn, so a packet holds the same read step for all channels.
                            var signalChunk = new Dictionary<int, DataChunk<int>>();
                            foreach (int entityID in recordingHeader.AnalogStreams[streamID].Entities.GetIDs())
                            {
                                DataChunk<ushort> rawChunk = dataReader.ReadNextAnalog<ushort>(streamID, entityID, 2);
                                // Raw values are widened to int and shifted by ADZero, so a raw
                                // 2048 with ADZero 2048 is stored as 0 and values below the zero
                                // become negative.
                                dataChunk = new DataChunk<int>(
                                        rawChunk.ID,
                                        rawChunk.TimeStamp,
                                        rawChunk.Last,
                                        Array.ConvertAll(rawChunk.Data, x => x - streamInfo.Entities[entityID].ADZero)    //Apply ZeroAD values
                                 );
                                signalChunk[entityID] = dataChunk;
                            }
                            // dataChunk is the chunk of the last channel read; it stays null when
                            // the stream has no channels, which ends the loop here.
                            if (dataChunk == null)
                            {
                                break;
                            }
                            // The last channel's time stamp and Last flag stand for the whole
                            // packet.
                            currentStreamLastTimeStamp = dataChunk.TimeStamp;
                            currentStreamFirstTimeStamp = -1; //Undefined due to the datachunks not being returned
                            var rawDataPacket = new RawDataPacket<int>(currentStreamLastTimeStamp, currentStreamFirstTimeStamp, signalChunk);
                            // Packets are written per stream, keyed by that last channel's time
                            // stamp.
                            writer.WriteChannel(streamID, currentStreamLastTimeStamp, rawDataPacket);
                        }
                        while (dataChunk != null && (!dataChunk.Last));
                    }
                    else //Iteratively writing the Int32 signals.
                    {
                        DataChunk<int> dataChunk = null;

                        dataReader.SetReaderPosition(rec, streamInfo.Stream);
                        do
                        {
                            var signalChunk = new Dictionary<int, DataChunk<int>>();
                            foreach (int entityID in recordingHeader.AnalogStreams[streamID].Entities.GetIDs())
                            {
                                // Int32 channels are stored as read, with no ADZero shift.
                                dataChunk = dataReader.ReadNextAnalog<int>(streamID, entityID, 4);
                                signalChunk[entityID] = dataChunk;
                            }
                            // Only the last channel's chunk is checked for null before the packet
                            // is written.
                            if (dataChunk == null)
                            {
                                break;
                            }
                            currentStreamLastTimeStamp = dataChunk.TimeStamp;
                            currentStreamFirstTimeStamp = -1; //Undefined due to the datachunks not being returned
                            var rawDataPacket = new RawDataPacket<int>(currentStreamLastTimeStamp, currentStreamFirstTimeStamp, signalChunk);
                            writer.WriteChannel(streamID, currentStreamLastTimeStamp, rawDataPacket);
                        }
                        while (dataChunk != null && (!dataChunk.Last));
                    } //else general writing of Int32 signals
                } //foreach AnalogStream 

            }
            // Written once after all recordings, so the acquisition duration covers every
            // recording.
            writer.UpdateAcquisitionDuration(totalDurationOfAllRecordings);

            // Closing comes after all streams are written; true is returned only after this.
            writer.Close();
            return true;
        }
    }
}
