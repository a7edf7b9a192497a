/*
 * Exports the streams of a raw data recording to comma-separated text files, one file per
 * recording and stream. ConvertData walks every recording header and picks the selected analog,
 * event, timestamp and segment streams that have entities. It hands each one to WriteStreamToCsv,
 * which builds a file name from the target path and calls WriteCsvFile. WriteCsvFile writes a
 * common text header, then dispatches by stream type to a writer that positions the shared
 * IRawDataReader and reads chunks, events, timestamps, segments or averages until they run out.
 * ConvertData must run first, because it stores the reader that the later steps reach through a
 * field.
 */
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.Tools;
using TorvaDex.HDF5;
using TorvaDex.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TorvaDex.ASCII
{
    /// <summary>
    /// Holds the export target path and the reader for one conversion; a single instance writes
    /// many CSV files, all named after the same target path.
    /// </summary>
    public class ASCIIRawDataFile
    {
        /// <summary>
        /// Number written on the "File version:" header line of every exported file.
        /// </summary>
        const int WriteVersion = 1;
        const string Separator = ",";

        /// <summary>
        /// Target path given to the constructor. It is never written itself; it serves as the
        /// template for each per-stream file name, so it must contain a '.' that separates the
        /// extension.
        /// </summary>
        readonly string filename;
        /// <summary>
        /// Assigned by ConvertData and then used by WriteStreamToCsv and WriteSegmentData, so none
        /// of the private writers can run before ConvertData has set it.
        /// </summary>
        IRawDataReader rawDataReader;

        /// <summary>
        ///  Class constructor
        /// </summary>
        /// <param name="filePath">file to open</param>
        public ASCIIRawDataFile(string filePath)
        {
            // Only stores the path; nothing is opened or checked until ConvertData writes the
            // files.
            filename = filePath;
        }

        /// <summary>
        /// Read all elements to export from the RawDataFile and convert them to ASCII format.
        /// </summary>
        public IEnumerable<string> ConvertData(IRawDataReader dataReader, AdditionalConversionInfo aci, ExportSettingsInfos expSelInfo)
        {
            // Collects one warning per selected analog stream that has no entities. This list is
            // the method's return value and stays empty when everything selected was written.
            List<string> filesNotWrittenList = new List<string>();

            // Kept in the field because WriteStreamToCsv and WriteSegmentData reach the reader
            // through it rather than through a parameter.
            rawDataReader = dataReader;

            // Each recording is handled on its own; its key becomes the recording ID in the file
            // names and in every SetReaderPosition call.
            foreach (KeyValuePair<int, RecordingHeader> recordingHeader in rawDataReader.RecordingHdr)
            {
                RecordingHeader recHeader = recordingHeader.Value;
                // The four stream dictionaries of this recording are keyed by stream GUID, the
                // same key the selection list holds.
                Dictionary<Guid, InfoStreamAnalog> analogStreams = recHeader.AnalogStreams;
                Dictionary<Guid, InfoStreamEvent> eventStreams = recHeader.EventStreams;
                Dictionary<Guid, InfoStreamTimeStamp> timeStampStreams = recHeader.TimeStampStreams;
                Dictionary<Guid, InfoStreamSegment> segmentStreams = recHeader.SegmentStreams;

                // The selection is fetched again for every recording; a null result means no
                // explicit selection was made.
                List<Guid> toConvrtStreamGuids = expSelInfo.GetSelectedStreamGuids();

                // Without a selection, all analog, event and timestamp streams of this recording
                // are exported. Segment streams are not added here, so they are written only when
                // they are explicitly selected.
                if (toConvrtStreamGuids == null)
                {
                    toConvrtStreamGuids = new List<Guid>();
                    toConvrtStreamGuids.AddRange(analogStreams.Keys);
                    toConvrtStreamGuids.AddRange(eventStreams.Keys);
                    toConvrtStreamGuids.AddRange(timeStampStreams.Keys);
                }

                // A recording with none of the four stream kinds aborts the whole conversion with
                // an exception, even if earlier recordings already produced files. A recording
                // whose streams are merely unselected does not throw.
                if ((analogStreams.Count == 0) && (eventStreams.Count == 0) && (timeStampStreams.Count == 0) && (segmentStreams.Count == 0))
                    throw new ApplicationException("File or stream selection do not contain any streams that are supported by ASCII export.");

                // Analog Streams
                foreach (KeyValuePair<Guid, InfoStreamAnalog> infoStreamAnalog in analogStreams.ToList())
                {
                    // Analog streams are the only kind whose empty entity list is reported back to
                    // the caller; the other three kinds skip such streams silently.
                    if (toConvrtStreamGuids.Contains(infoStreamAnalog.Key))
                    {
                        InfoStreamAnalog stream = infoStreamAnalog.Value;
                        if (stream.Entities.GetIDs().Count == 0)
                        {
                            string warning;

                            // The label is preferred in the warning. Without one, the name, stream
                            // type and subtype identify the stream instead.
                            if (!String.IsNullOrEmpty(stream.Label))
                            {
                                warning = "No entities found for Analog stream " + stream.Name + ", " + stream.Label;
                            }
                            else
                            {
                                warning = string.Format("No entities found for Analog stream {0} {1} {2}", stream.Name, stream.StreamType, stream.DataSubType);
                            }
                            filesNotWrittenList.Add(warning);
                        }
                        else
                        {
                            // The stream is written under the recording key, so the same stream in
                            // two recordings gives two separate files.
                            WriteStreamToCsv(recordingHeader.Key, infoStreamAnalog.Value);
                        }
                    }
                }

                // Event Streams
                foreach (KeyValuePair<Guid, InfoStreamEvent> infoStreamEvent in eventStreams.ToList())
                {
                    // Event streams with no entities are skipped without a warning.
                    if (toConvrtStreamGuids.Contains(infoStreamEvent.Key) && infoStreamEvent.Value.Entities.GetIDs().Count != 0)
                        WriteStreamToCsv(recordingHeader.Key, infoStreamEvent.Value);
                }

                // Timestamp Streams
                foreach (KeyValuePair<Guid, InfoStreamTimeStamp> infoStreamTimestamp in timeStampStreams.ToList())
                {
                    if (toConvrtStreamGuids.Contains(infoStreamTimestamp.Key) && infoStreamTimestamp.Value.Entities.GetIDs().Count != 0)
                        WriteStreamToCsv(recordingHeader.Key, infoStreamTimestamp.Value);
                }

                // Segment Streams
                foreach (KeyValuePair<Guid, InfoStreamSegment> infoStreamSegment in segmentStreams.ToList())
                {
                    // Segment streams, averages included, take the same path; WriteCsvFile picks
                    // the average or segment layout from the subtype.
                    if (toConvrtStreamGuids.Contains(infoStreamSegment.Key) && infoStreamSegment.Value.Entities.GetIDs().Count != 0)
                        WriteStreamToCsv(recordingHeader.Key, infoStreamSegment.Value);
                }
            }

            // An exception from any writer ends the method before this point, so the caller gets
            // no list in that case.
            return filesNotWrittenList;
        }

        /// <summary>
        ///  Creating the csv file path out of the target filename, recording id and the stream label.
        /// </summary>
        void WriteStreamToCsv(int recordingId, InfoStreamBase stream)
        {
            // cut the last file type from the filename (e.g. .csv)
            int index = filename.LastIndexOf('.');
            // Inserts the recording ID, the label and the type before the extension. A target of
            // C:\out\data.csv with recording 0, label Raw and an analog stream yields
            // C:\out\data_Recording-0_(Raw)_ANALOG.csv. With no '.' in the path, index is -1 and
            // Substring throws.
            string name = filename.Substring(0, index) + "_Recording-" + recordingId.ToString() + "_(" + stream.Label + ")_" + stream.StreamType.ToString() + filename.Substring(index);

            // The path is split so that only the file-name part, which carries the free-text
            // label, goes through character replacement; the folder is then recombined unchanged.
            string folderpath = Path.GetDirectoryName(name);
            string streamFileName = Path.GetFileName(name);
            string cleanfilename = StringTools.ReplaceInvalidFileChars(streamFileName, '_');
            // When no folder part is returned (null), the cleaned name is used on its own.
            string validname = (folderpath != null) ? Path.Combine(folderpath, cleanfilename) : cleanfilename;

            // If file already exits, override it
            WriteCsvFile(validname, rawDataReader, recordingId, stream);
        }

        /// <summary>
        /// Writes one complete file: a product line, the file version, the stream label and type, a
        /// subtype line, a blank line, then the data block for the stream's type. The data writers
        /// put each line break before a row rather than after it.
        /// </summary>
        void WriteCsvFile(string fileName, IRawDataReader reader, int recordingId, InfoStreamBase stream)
        {
            // FileMode.Create replaces an existing file of the same name, so exporting twice to
            // the same target overwrites the earlier output.
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
            {
                // Version
                string product;
                string version;
                // The first line names the running program through the entry assembly's file
                // version info (product name and product version), not this library.
                var assembly = Assembly.GetEntryAssembly();
                product = FileVersionInfo.GetVersionInfo(assembly.Location).ProductName;
                version = FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
                writer.Write(product + " " + version + " ASCII Export");
                writer.Write(Environment.NewLine);

                // File version
                writer.Write("File version: " + WriteVersion.ToString());
                writer.Write(Environment.NewLine);

                // Stream label
                writer.Write("Stream label: " + stream.Label);
                writer.Write(Environment.NewLine);

                // Stream type
                writer.Write("Stream type: " + stream.StreamType.ToString());
                writer.Write(Environment.NewLine);

                // Data
                if (stream.StreamType == enStreamType.ANALOG)
                {
                    int sampleTypeSize = 4; // Normal analog streams have 32bit data. But if all channel have 16bit of raw data, the write performance is almost doubled if we read the raw data as 16bit values.

                    InfoStreamAnalog analogStream = (InfoStreamAnalog)stream;

                    // All is true only when every channel stores 2 raw bytes. A single 4-byte
                    // channel keeps the whole stream on 32-bit reads, because every entity is read
                    // with the same size.
                    if (analogStream.Entities.GetItems().Values.All(channelInfo => channelInfo.RawDataBytes == 2))
                        sampleTypeSize = 2;

                    writer.Write("Data subtype: " + analogStream.DataSubType.ToString());
                    writer.Write(Environment.NewLine);

                    // IDs are sorted so that columns appear in ascending entity order; this one
                    // list drives both the header and every data row.
                    List<int> entityIDs = analogStream.Entities.GetIDs();
                    entityIDs.Sort();

                    // This second line break leaves a blank line between the text header and the
                    // data block.
                    writer.Write(Environment.NewLine);

                    WriteRawData(writer, reader, analogStream, recordingId, entityIDs, sampleTypeSize);
                }
                else if (stream.StreamType == enStreamType.EVENT)
                {
                    writer.Write("Data subtype: " + ((InfoStreamEvent)stream).DataSubType.ToString());
                    writer.Write(Environment.NewLine);

                    List<int> entityIDs = ((InfoStreamEvent)stream).Entities.GetIDs();
                    entityIDs.Sort();

                    writer.Write(Environment.NewLine);

                    // Events are always read as 4-byte values inside WriteEventData, so no sample
                    // size is chosen here.
                    WriteEventData(writer, reader, (InfoStreamEvent)stream, recordingId, entityIDs);
                }
                else if (stream.StreamType == enStreamType.TIMESTAMP)
                {
                    writer.Write("Data subtype: " + ((InfoStreamTimeStamp)stream).DataSubType.ToString());
                    writer.Write(Environment.NewLine);

                    List<int> entityIDs = ((InfoStreamTimeStamp)stream).Entities.GetIDs();
                    entityIDs.Sort();

                    writer.Write(Environment.NewLine);

                    // Timestamps are fetched whole per entity inside WriteTimeStampData, so no
                    // sample size is needed here either.
                    WriteTimeStampData(writer, reader, (InfoStreamTimeStamp)stream, recordingId, entityIDs);
                }
                else if (stream.StreamType == enStreamType.SEGMENT)
                {
                    InfoStreamSegment infoStreamSegment = (InfoStreamSegment)stream;
                    writer.Write("Data subtype: " + infoStreamSegment.DataSubType.ToString());
                    writer.Write(Environment.NewLine);

                    List<int> entityIDs = infoStreamSegment.Entities.GetIDs();
                    entityIDs.Sort();

                    writer.Write(Environment.NewLine);

                    // Segment streams default to 32-bit reads. The size comes from the first
                    // source channel of the first entity only, and it then applies to every entity
                    // of the stream. The checks keep First() from throwing when there are no
                    // entities or no source channels.
                    int sampleTypeSize = 4;

                    if (infoStreamSegment.Entities.GetItems().Count > 0 && infoStreamSegment.Entities.GetItems().Values.First().SourceChannels != null && infoStreamSegment.Entities.GetItems().Values.First().SourceChannels.Count > 0)
                        sampleTypeSize = infoStreamSegment.Entities.GetItems().Values.First().SourceChannels.First().Value.RawDataBytes;

                    // Averages get their own two-table layout; every other segment subtype,
                    // labeled ones included, goes to WriteSegmentData.
                    if (infoStreamSegment.DataSubType == enSegmentSubType.SEGMENT_AVERAGE)
                        WriteAverageData(writer, reader, infoStreamSegment, recordingId, entityIDs, sampleTypeSize);
                    else
                        WriteSegmentData(writer, reader, infoStreamSegment, recordingId, entityIDs, sampleTypeSize);
                }

                // The writer is flushed before the FileStream so that its buffered text reaches
                // the stream first. The using blocks dispose both again when the block ends.
                writer.Flush();
                fs.Flush();

                writer.Close();
                writer.Dispose();
                fs.Dispose();
            }
        }

        #region analog-, event- and timestamp- data
        /// <summary>
        /// Write raw data values in a .csv format. This method is for analog streams.
        /// </summary>
        void WriteRawData(StreamWriter writer, IRawDataReader reader, InfoStreamAnalog stream, int recordingId, List<int> entityIDs, int sampleTypeSize)
        {
            // Each entity's tick, conversion factor and ADZero are collected once while the header
            // is built, so the row loop needs no channel lookups.
            Dictionary<int, long> ticks = new Dictionary<int, long>();
            Dictionary<int, long> conversionFactors = new Dictionary<int, long>();
            Dictionary<int, int> adZeros = new Dictionary<int, int>();

            // Header
            writer.Write("TimeStamp [µs]");

            // One column per entity in sorted order, named "label (ID=n)" and followed by a unit
            // suffix.
            foreach (int entityId in entityIDs)
            {
                InfoChannel channelInfo = stream.Entities.GetItem(entityId);
                writer.Write("," + channelInfo.Label + " (ID=" + channelInfo.ID + ")");
                // A channel with unit NONE gets no bracket. Exponents -12, -9, -6, -3 and 0 map to
                // the prefixes p, n, µ, m and none. Any other exponent is spelled out: -15 gives "
                // [E-15 " followed by the unit name and "]".
                if (channelInfo.Unit.Type != enUnit.NONE)
                {
                    switch (channelInfo.Unit.Exponent)
                    {
                        case -12:
                            writer.Write(" [p" + channelInfo.Unit.Type.ToString() + "]");
                            break;
                        case -9:
                            writer.Write(" [n" + channelInfo.Unit.Type.ToString() + "]");
                            break;
                        case -6:
                            writer.Write(" [µ" + channelInfo.Unit.Type.ToString() + "]");
                            break;
                        case -3:
                            writer.Write(" [m" + channelInfo.Unit.Type.ToString() + "]");
                            break;
                        case 0:
                            writer.Write(" [" + channelInfo.Unit.Type.ToString() + "]");
                            break;

                        default:
                            writer.Write(" [E" + channelInfo.Unit.Exponent.ToString(CultureInfo.InvariantCulture) + " " + channelInfo.Unit.Type.ToString() + "]");
                            break;
                    }
                }

                ticks.Add(entityId, channelInfo.Tick);
                // A zero conversion factor is stored as 1; left at 0, it would turn every written
                // value into 0.
                conversionFactors.Add(entityId, (channelInfo.ConversionFactor == 0) ? 1 : channelInfo.ConversionFactor);
                adZeros.Add(entityId, channelInfo.ADZero);
            }

            // Check for synchronous entities (sampling frequency)
            for (int i = 0; i < entityIDs.Count - 1; i++)
                if (ticks[entityIDs[i]] != ticks[entityIDs[i + 1]])
                    throw new ApplicationException(string.Format("Analog stream {0} {1} {2} contains entities with different sampling rates", stream.Name, stream.StreamType, stream.DataSubType));

            // Neighbouring entities were compared just above, so all of them share one sampling
            // interval and the first tick serves every column. entityIDs is not empty here,
            // because ConvertData skips streams without entities.
            long tick = ticks.First().Value;

            // A single entity is positioned on its own. Several entities share a stream-wide
            // position, and each is then read in turn with ReadNextAnalog.
            if (entityIDs.Count == 1)
                reader.SetReaderPosition(recordingId, stream.Stream, entityIDs[0]);

            else
                reader.SetReaderPosition(recordingId, stream.Stream);

            // The two branches differ only in element type and read size; WriteCsvFile passes only
            // 2 or 4.
            if (sampleTypeSize == 2)
            {
                Dictionary<int, DataChunk<UInt16>> dataChunkDict = new Dictionary<int, DataChunk<UInt16>>();

                // Each pass of the loop reads one chunk per entity and writes those chunks as
                // rows. The loop ends after a pass in which no chunk reports that more data
                // follows.
                bool last = false;
                while (!last)
                {
                    dataChunkDict.Clear();
                    // Reset to true here and set to false by any chunk not flagged Last, so the
                    // export runs until every entity has delivered its final chunk.
                    last = true;

                    // -1 means no chunk has been seen yet in this pass; if every read returns
                    // null, values stays -1 and the row loop writes nothing.
                    long currentTimeStamp = -1;
                    int values = -1;
                    foreach (int entityId in entityIDs)
                    {
                        DataChunk<ushort> dataChunk = reader.ReadNextAnalog<ushort>(stream.Stream, entityId, 2);
                        if (dataChunk != null)
                        {
                            dataChunkDict.Add(entityId, dataChunk);
                            // Every chunk after the first in a pass must start at the same
                            // timestamp and hold the same number of samples, because one row
                            // carries one sample from each entity.
                            if ((currentTimeStamp != -1 && dataChunk.TimeStamp != currentTimeStamp) || (values != -1 && dataChunk.Data.Length != values)) // checking that all buffers are synchronous
                                throw new ApplicationException(string.Format("Analog stream {0} ({1}/{2}) contains entities that are not synchronous", stream.Name, stream.StreamType, stream.DataSubType));

                            values = dataChunk.Data.Length;
                            currentTimeStamp = dataChunk.TimeStamp;

                            if (!dataChunk.Last)
                                last = false;
                        }
                    }

                    // Row timestamps are derived, not read: a chunk starting at 1000 µs with a
                    // tick of 100 gives rows at 1000, 1100, 1200 and so on.
                    for (int i = 0; i < values; i++)
                    {
                        writer.Write(Environment.NewLine);
                        writer.Write((currentTimeStamp + i * tick).ToString(CultureInfo.InvariantCulture));

                        // With ADZero 32768 and factor 50, a raw 32870 is written as (32870 −
                        // 32768) × 50 = 5100; the product is a long, so values appear as whole
                        // numbers.
                        foreach (int entityId in entityIDs)
                        {
                            // The analog value is (raw − ADZero) × conversion factor, as in the
                            // segment and average writers.
                            writer.Write("," + ((dataChunkDict[entityId].Data[i] - adZeros[entityId]) * conversionFactors[entityId]).ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
            else if (sampleTypeSize == 4)
            {
                // Same loop as the 16-bit branch, with 4-byte reads; each Int32 difference times
                // the long factor is computed as a long.
                Dictionary<int, DataChunk<Int32>> dataChunkDict = new Dictionary<int, DataChunk<Int32>>();
                bool last = false;
                while (!last)
                {
                    dataChunkDict.Clear();
                    last = true;

                    long currentTimeStamp = -1;
                    int values = -1;
                    foreach (int entityId in entityIDs)
                    {
                        DataChunk<Int32> dataChunk = reader.ReadNextAnalog<Int32>(stream.Stream, entityId, 4);
                        if (dataChunk != null)
                        {
                            dataChunkDict.Add(entityId, dataChunk);
                            if ((currentTimeStamp != -1 && dataChunk.TimeStamp != currentTimeStamp) || (values != -1 && dataChunk.Data.Length != values)) // checking that all buffers are synchronous
                                throw new ApplicationException(string.Format("Analog stream {0} ({1}/{2}) contains entities that are not synchronous", stream.Name, stream.StreamType, stream.DataSubType));

                            values = dataChunk.Data.Length;
                            currentTimeStamp = dataChunk.TimeStamp;

                            if (!dataChunk.Last)
                                last = false;
                        }
                    }

                    for (int i = 0; i < values; i++)
                    {
                        writer.Write(Environment.NewLine);
                        writer.Write((currentTimeStamp + i * tick).ToString(CultureInfo.InvariantCulture));
                        foreach (int entityId in entityIDs)
                            writer.Write("," + ((dataChunkDict[entityId].Data[i] - adZeros[entityId]) * conversionFactors[entityId]).ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        /// <summary>
        /// Write event data values in a .csv format. This method is for event streams.
        /// </summary>
        void WriteEventData(StreamWriter writer, IRawDataReader reader, InfoStreamEvent stream, int recordingId, List<int> entityIDs)
        {
            // Header
            string header = string.Empty;
            // Each entity adds two columns, timestamp and duration. An empty label falls back to
            // "Event", and "(ID=n)" is appended only when there is more than one entity. With
            // entities A (1) and B (2) the header reads "A (ID=1) TimeStamp [µs],A (ID=1) Duration
            // [µs],B (ID=2) TimeStamp [µs],B (ID=2) Duration [µs]".
            foreach (int entityId in entityIDs)
            {
                InfoEvent eventInfo = stream.Entities.GetItem(entityId);

                header += ",";

                if (eventInfo.Label != string.Empty)
                    header += eventInfo.Label;
                else
                    header += "Event";

                if (entityIDs.Count > 1)
                    header += " (ID=" + eventInfo.ID.ToString() + ")";

                header += " TimeStamp [µs]";
                header += ",";

                if (eventInfo.Label != string.Empty)
                    header += eventInfo.Label;
                else
                    header += "Event";

                if (entityIDs.Count > 1)
                    header += " (ID=" + eventInfo.ID.ToString() + ")";

                header += " Duration [µs]";
            }

            // Removes the separator written ahead of the first entity, so the header starts with
            // its first column name.
            if (header.StartsWith(","))
                header = header.Remove(0, 1);

            writer.Write(header);

            // Positioning follows the same rule as the analog writer: one entity on its own,
            // several through a stream-wide position.
            if (entityIDs.Count == 1)
                reader.SetReaderPosition(recordingId, stream.Stream, entityIDs[0]);
            else
                reader.SetReaderPosition(recordingId, stream.Stream);

            // Each pass reads one event per entity and writes them on one row, so the n-th event
            // of every entity shares a row even when their timestamps differ.
            bool last = false;
            while (!last)
            {
                last = true;
                writer.Write(Environment.NewLine);
                string values = string.Empty;
                foreach (int entityId in entityIDs)
                {
                    // Events are read as 4-byte values; a null result means this entity has no
                    // event to give.
                    DataEvent<int> dataEvent = reader.ReadNextEvent<int>(stream.Stream, entityId, 4);

                    // The loop continues while any entity returned an event not flagged Last.
                    // Entities without an event still write their two commas, so later columns
                    // stay aligned.
                    if (dataEvent != null && !dataEvent.Last)
                        last = false;

                    values += ",";
                    if (dataEvent != null)
                        values += dataEvent.TimeStamp.ToString(CultureInfo.InvariantCulture);

                    values += ",";
                    if (dataEvent != null)
                        values += dataEvent.Duration.ToString(CultureInfo.InvariantCulture);
                }

                if (values.StartsWith(","))
                    values = values.Remove(0, 1);

                writer.Write(values);
            }
        }

        /// <summary>
        /// Write timestamp data values in a .csv format. This method is for timestamp streams.
        /// </summary>
        void WriteTimeStampData(StreamWriter writer, IRawDataReader reader, InfoStreamTimeStamp stream, int recordingId, List<int> entityIDs)
        {
            // Header
            string header = string.Empty;
            // One column per entity. Without a label the column is called "Spike TimeStamps", and
            // "(ID=n)" is appended only when there is more than one entity.
            foreach (int entityId in entityIDs)
            {
                InfoTimeStamp timeStampInfo = stream.Entities.GetItem(entityId);

                header += ",";

                if (timeStampInfo.Label != string.Empty)
                    header += timeStampInfo.Label;
                else
                    header += "Spike TimeStamps";

                if (entityIDs.Count > 1)
                    header += " (ID=" + timeStampInfo.ID.ToString() + ")";

                header += " [µs]";
            }

            if (header.StartsWith(","))
                header = header.Remove(0, 1);

            writer.Write(header);


            if (entityIDs.Count == 1)
                reader.SetReaderPosition(recordingId, stream.Stream, entityIDs[0]);
            else
                reader.SetReaderPosition(recordingId, stream.Stream);

            // Unlike the event writer, each entity's timestamps are fetched at once with
            // GetTimeStamps and held in memory as plain long arrays.
            Dictionary<int, long[]> timeStampDict = new Dictionary<int, long[]>();
            int maxLength = 0;
            foreach (int entityId in entityIDs)
            {
                TimeStamp[] timeStampData = reader.GetTimeStamps(recordingId, stream.Stream, entityId);
                timeStampDict.Add(entityId, timeStampData.Select((TimeStamp ts) => ts.Timestamp).ToArray());
                // maxLength ends as the longest entity's count and fixes the number of rows.
                if (timeStampData.Length > maxLength)
                    maxLength = timeStampData.Length;
            }

            // Shorter columns are padded with empty cells. With 3 stamps for entity A and 1 for
            // entity B, rows 2 and 3 hold A's value followed by an empty cell.
            for (int i = 0; i < maxLength; i++)
            {
                writer.Write(Environment.NewLine);
                string values = string.Empty;
                foreach (int entityId in entityIDs)
                {
                    values += ",";
                    // When an entity has no stamp for this row, only its comma is written.
                    if (timeStampDict[entityId].Length > i)
                        values += timeStampDict[entityId][i].ToString(CultureInfo.InvariantCulture);
                }

                if (values.StartsWith(","))
                    values = values.Remove(0, 1);

                writer.Write(values);
            }
        }
        #endregion

        #region segment data
        /// <summary>
        /// Writes one table per segment entity, each with its own header. Entities with several
        /// source channels are read segment by segment, and each channel's samples follow one
        /// another. Single-channel entities go through WriteSegmentUshort or WriteSegment and, for
        /// labeled streams, are read once per sorter unit.
        /// </summary>
        void WriteSegmentData(StreamWriter writer, IRawDataReader reader, InfoStreamSegment infoStreamSegment, int recordingId,
                                          IReadOnlyList<int> entityList, int sampleTypeSize)
        {
            // Stays null unless the subtype is SEGMENT_LABELED. A non-null value switches the
            // headers to the sorter-unit layout and the single-channel path to per-unit reads.
            Dictionary<int, SortedDictionary<int, int>> entityUnitsDictionary = null;

            // Only used if labeled subsegments are present
            if (infoStreamSegment.DataSubType == enSegmentSubType.SEGMENT_LABELED)
            {
                // Maps each entity ID to a sorted dictionary; only its keys are used below, as the
                // units to read, so units are visited in ascending order.
                entityUnitsDictionary = H5RawDataFile.GetEntityUnitsDirectory(rawDataReader, recordingId, entityList, infoStreamSegment);
            }

            // Counts units across all entities of the stream; in labeled output it replaces the
            // entity ID in both the header and the ID column. If the first entity has units -1, 0
            // and 1, the counter ends at 3, so the next entity's header shows ID 3 and its first
            // unit's rows carry 3.
            int entityUnitMsSortingResultNumberCounter = 0;
            foreach (int entityId in entityList)
            {
                InfoSegment segmentInfo = infoStreamSegment.Entities.GetItem(entityId);
                string segmentLabel = segmentInfo.Label;

                // Two line breaks leave a blank line between this table and whatever precedes it.
                writer.Write(Environment.NewLine);
                writer.Write(Environment.NewLine);

                // Multi-channel entities use a separate layout. segmentTimeStamp keeps a running
                // time per source channel, because each channel advances by its own Tick.
                if (segmentInfo.SourceChannels.Count > 1)
                {
                    Dictionary<int, long> segmentTimeStamp = new Dictionary<int, long>();
                    writer.Write("TimeStamp [µs], Multi-Segment ID (" + (entityUnitsDictionary != null ? entityUnitMsSortingResultNumberCounter : segmentInfo.ID) + ")" + (entityUnitsDictionary != null ? ", Multi-Segment Sorter Unit" : String.Empty) + ", Multi-Segment Label (" + segmentInfo.Label + "), Multi-Segment-Number, Source Channel ID, Source Channel Label");
                    foreach (int sourceChannelId in segmentInfo.SourceChannels.Keys)
                    {
                        InfoChannel sourceChannelInfo = segmentInfo.SourceChannels[sourceChannelId];
                        // Only a starting entry; it is overwritten at the start of every segment.
                        segmentTimeStamp.Add(sourceChannelId, 0);
                        // One ", Value " entry per source channel, each followed by that channel's
                        // unit, using the same prefix mapping as the analog header.
                        writer.Write(", Value ");
                        if (sourceChannelInfo.Unit.Type != enUnit.NONE)
                        {
                            switch (sourceChannelInfo.Unit.Exponent)
                            {
                                case -12:
                                    writer.Write(" [p" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                    break;
                                case -9:
                                    writer.Write(" [n" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                    break;
                                case -6:
                                    writer.Write(" [µ" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                    break;
                                case -3:
                                    writer.Write(" [m" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                    break;
                                case 0:
                                    writer.Write(" [" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                    break;

                                default:
                                    writer.Write(" [E" + sourceChannelInfo.Unit.Exponent.ToString(CultureInfo.InvariantCulture) + " " + sourceChannelInfo.Unit.Type.ToString() + "]");
                                    break;
                            }
                        }
                    }

                    // Positions on this entity alone. ReadNextSegment then returns its segments in
                    // turn, and a null result ends the while loop; the Last flag is not consulted
                    // on this path.
                    reader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entityId);

                    if (sampleTypeSize == 2)
                    {
                        DataSegment<ushort> dataSegment = reader.ReadNextSegment<ushort>(infoStreamSegment.Stream, entityId, 2);
                        // Multi-segment numbers start at 0 here, whereas both single-channel paths
                        // count from 1.
                        int subSegmentId = 0;
                        while (dataSegment != null)
                        {
                            foreach (int channel in segmentInfo.SourceChannels.Keys)
                            {
                                // Each sample is timed from the segment's timestamp minus
                                // PreInterval: with TimeStamp 5000, PreInterval 1000 and Tick 50,
                                // the rows read 4000, 4050, 4100 and so on.
                                segmentTimeStamp[channel] = dataSegment.TimeStamp - segmentInfo.PreInterval;
                                ushort[] rawDataValues = dataSegment.Segments[channel];
                                for (int j = 0; j < rawDataValues.Length; j++)
                                {
                                    int value = rawDataValues[j];
                                    writer.Write(Environment.NewLine);
                                    writer.Write(segmentTimeStamp[channel].ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    writer.Write(entityId.ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    // The segment's Tag sits between the entity ID and the segment
                                    // label in every row.
                                    writer.Write(dataSegment.Tag.ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    writer.Write(segmentInfo.Label);
                                    writer.Write(",");
                                    writer.Write(subSegmentId.ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    writer.Write(channel.ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    writer.Write(segmentInfo.SourceChannels[channel].Label);
                                    writer.Write(",");
                                    // The same (raw − ADZero) × factor conversion as the analog
                                    // writer, taken from this source channel; no zero-factor
                                    // replacement is applied here.
                                    writer.Write(((value - segmentInfo.SourceChannels[channel].ADZero) * segmentInfo.SourceChannels[channel].ConversionFactor).ToString(CultureInfo.InvariantCulture));
                                    segmentTimeStamp[channel] += segmentInfo.SourceChannels[channel].Tick;
                                }
                            }

                            subSegmentId++;
                            dataSegment = reader.ReadNextSegment<ushort>(infoStreamSegment.Stream, entityId, 2);
                        }
                    }
                    else
                    {
                        // Same output as the 16-bit branch; any sample size other than 2 is read
                        // as Int32.
                        DataSegment<Int32> dataSegment = reader.ReadNextSegment<Int32>(infoStreamSegment.Stream, entityId, 4);
                        Int32 subSegmentId = 0;

                        while (dataSegment != null)
                        {
                            foreach (int channel in segmentInfo.SourceChannels.Keys)
                            {
                                segmentTimeStamp[channel] = dataSegment.TimeStamp - segmentInfo.PreInterval;
                                int[] rawDataValues = dataSegment.Segments[channel];

                                for (int j = 0; j < rawDataValues.Length; j++)
                                {
                                    int value = rawDataValues[j];
                                    writer.Write(Environment.NewLine);
                                    writer.Write(segmentTimeStamp[channel].ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    writer.Write(entityId.ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    writer.Write(dataSegment.Tag.ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    writer.Write(segmentInfo.Label);
                                    writer.Write(",");
                                    writer.Write(subSegmentId.ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    writer.Write(channel.ToString(CultureInfo.InvariantCulture));
                                    writer.Write(",");
                                    writer.Write(segmentInfo.SourceChannels[channel].Label);
                                    writer.Write(",");
                                    writer.Write(((value - segmentInfo.SourceChannels[channel].ADZero) * segmentInfo.SourceChannels[channel].ConversionFactor).ToString(CultureInfo.InvariantCulture));
                                    segmentTimeStamp[channel] += segmentInfo.SourceChannels[channel].Tick;
                                }
                            }
                            subSegmentId++;
                            dataSegment = reader.ReadNextSegment<Int32>(infoStreamSegment.Stream, entityId, 4);
                        }
                    }
                }
                else
                {
                    // Single-channel header. The Sorter Unit column appears only for labeled
                    // streams, matching the rows, which carry a unit only when one is passed to
                    // the row writers. Only the first source channel's unit is shown.
                    writer.Write("TimeStamp [µs], Segment ID (" + (entityUnitsDictionary != null ? entityUnitMsSortingResultNumberCounter : segmentInfo.ID) + ")" + (entityUnitsDictionary != null ? ", Sorter Unit" : String.Empty) + ", Segment Label (" + segmentLabel + "), Segment-Number, Source Channel ID, Source Channel Label, Value");
                    InfoChannel sourceChannelInfo = segmentInfo.SourceChannels.Values.First();
                    if (sourceChannelInfo.Unit.Type != enUnit.NONE)
                    {
                        switch (sourceChannelInfo.Unit.Exponent)
                        {
                            case -12:
                                writer.Write(" [p" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case -9:
                                writer.Write(" [n" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case -6:
                                writer.Write(" [µ" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case -3:
                                writer.Write(" [m" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case 0:
                                writer.Write(" [" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;

                            default:
                                writer.Write(" [E" + sourceChannelInfo.Unit.Exponent.ToString(CultureInfo.InvariantCulture) + " " + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                        }
                    }

                    // Tick, factor and ADZero are taken once from the single source channel and
                    // passed to every row-writer call.
                    long tick = sourceChannelInfo.Tick;
                    long conversionFactor = sourceChannelInfo.ConversionFactor;
                    int adZero = sourceChannelInfo.ADZero;

                    if (sampleTypeSize == 2)
                    {
                        if (entityUnitsDictionary != null)
                        {
                            // Each unit is exported in a separate pass, and SetReaderPosition is
                            // called before each unit's reads. Unit -1 is given no rows, but it
                            // still advances the counter.
                            foreach (int entityUnit in entityUnitsDictionary[entityId].Keys)
                            {
                                long segmentTimeStamp;
                                int subSegmentId = 1;
                                rawDataReader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entityId);

                                if (entityUnit != -1)
                                {
                                    DataSegment<ushort> dataSegment;
                                    do
                                    {
                                        // Reads with the unit passed as an extra argument. The
                                        // do-while stops on null or after a segment flagged Last,
                                        // and that last segment is still written.
                                        dataSegment = rawDataReader.ReadNextSegment<UInt16>(infoStreamSegment.Stream, entityId,
                                                                                            entityUnit, 2);
                                        if (dataSegment != null)
                                        {
                                            segmentTimeStamp = dataSegment.TimeStamp - segmentInfo.PreInterval;
                                            ushort[] rawDataValues = dataSegment.Segments[sourceChannelInfo.ID];
                                            // The counter, not entityId, goes into the ID column,
                                            // and the unit is passed so the Sorter Unit column is
                                            // filled.
                                            WriteSegmentUshort(writer, segmentTimeStamp, rawDataValues,
                                                       entityUnitMsSortingResultNumberCounter, entityUnit, segmentLabel,
                                                       subSegmentId, sourceChannelInfo.ID,
                                                       sourceChannelInfo.Label, adZero, conversionFactor, tick);

                                            subSegmentId += 1;
                                        }
                                    } while (dataSegment != null && !dataSegment.Last);
                                }
                                entityUnitMsSortingResultNumberCounter += 1;
                            }
                        }
                        else
                        {
                            // Without sorter units, the entity ID fills the ID column and a null
                            // unit drops the unit column, matching the header written above.
                            int subSegmentId = 1;
                            DataSegment<UInt16> dataSegment;
                            rawDataReader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entityId);
                            do
                            {
                                // This read uses the reader parameter while positioning used the
                                // field; WriteCsvFile passes the field in, so both refer to the
                                // same reader.
                                dataSegment = reader.ReadNextSegment<ushort>(infoStreamSegment.Stream, entityId, 2);
                                if (dataSegment != null)
                                {
                                    long segmentTimeStamp = dataSegment.TimeStamp - segmentInfo.PreInterval;
                                    ushort[] rawDataValues = dataSegment.Segments[sourceChannelInfo.ID];
                                    WriteSegmentUshort(writer, segmentTimeStamp, rawDataValues,
                                               entityId, null, segmentLabel,
                                               subSegmentId, sourceChannelInfo.ID,
                                               sourceChannelInfo.Label, adZero, conversionFactor, tick);

                                    subSegmentId += 1;
                                }
                            } while (dataSegment != null && !dataSegment.Last);
                        }
                    }
                    else {
                        // 32-bit counterpart of the branch above, with the same counter, unit and
                        // stopping rules, writing through WriteSegment.
                        if (entityUnitsDictionary != null)
                        {
                            foreach (int entityUnit in entityUnitsDictionary[entityId].Keys)
                            {
                                int subSegmentId = 1;
                                rawDataReader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entityId);

                                if (entityUnit != -1)
                                {
                                    DataSegment<Int32> dataSegment;
                                    do
                                    {
                                        dataSegment = rawDataReader.ReadNextSegment<Int32>(infoStreamSegment.Stream, entityId,
                                                                                               entityUnit, 4);
                                        if (dataSegment != null)
                                        {
                                            long segmentTimeStamp = dataSegment.TimeStamp - segmentInfo.PreInterval;
                                            int[] rawDataValues = dataSegment.Segments[sourceChannelInfo.ID];
                                            WriteSegment(writer, segmentTimeStamp, rawDataValues,
                                                       entityUnitMsSortingResultNumberCounter, entityUnit, segmentLabel,
                                                       subSegmentId, sourceChannelInfo.ID,
                                                       sourceChannelInfo.Label, adZero, conversionFactor, tick);

                                            subSegmentId += 1;
                                        }
                                    } while (dataSegment != null && !dataSegment.Last);
                                }
                                entityUnitMsSortingResultNumberCounter += 1;
                            }
                        }
                        else
                        {
                            int subSegmentId = 1;
                            DataSegment<Int32> dataSegment;
                            rawDataReader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entityId);
                            do
                            {
                                dataSegment = reader.ReadNextSegment<Int32>(infoStreamSegment.Stream, entityId, 4);
                                if (dataSegment != null)
                                {
                                    long segmentTimeStamp = dataSegment.TimeStamp - segmentInfo.PreInterval;
                                    int[] rawDataValues = dataSegment.Segments[sourceChannelInfo.ID];
                                    WriteSegment(writer, segmentTimeStamp, rawDataValues,
                                               entityId, null, segmentLabel,
                                               subSegmentId, sourceChannelInfo.ID,
                                               sourceChannelInfo.Label, adZero, conversionFactor, tick);

                                    subSegmentId += 1;
                                }
                            } while (dataSegment != null && !dataSegment.Last);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row per 16-bit sample. A null unit drops the unit column together with its
        /// separator, matching headers without the "Sorter Unit" column.
        /// </summary>
        static void WriteSegmentUshort(StreamWriter writer, long startTimeStamp, ushort[] rawDataValues, int entityId, int? unit, string segmentLabel,
                                       int subSegmentId, int sourceChannelId, string sourceChannelLabel, int adZero,
                                       long conversionFactor, long tick)
        {
            // Each ushort is widened to int before ADZero is subtracted. The row time starts at
            // startTimeStamp and grows by tick per sample, so a start of 4000 with tick 50 gives
            // 4000, 4050, 4100.
            foreach (int value in rawDataValues)
            {
				writer.Write(Environment.NewLine);
				writer.Write(startTimeStamp.ToString(CultureInfo.InvariantCulture));
				writer.Write(",");
				writer.Write(entityId.ToString(CultureInfo.InvariantCulture));
				if (unit != null)
					writer.Write("," + unit.Value.ToString(CultureInfo.InvariantCulture));

				writer.Write(",");
				writer.Write(segmentLabel);
				writer.Write(",");
				writer.Write(subSegmentId.ToString(CultureInfo.InvariantCulture));
				writer.Write(",");
				writer.Write(sourceChannelId.ToString(CultureInfo.InvariantCulture));
				writer.Write(",");
				writer.Write(sourceChannelLabel);
				writer.Write(",");
				// (value − adZero) is an int and its product with conversionFactor is a long, so
				// the value is written as a whole number.
				writer.Write(((value - adZero) * conversionFactor).ToString(CultureInfo.InvariantCulture));

				startTimeStamp += tick;
			}
        }

        /// <summary>
        /// 32-bit counterpart of WriteSegmentUshort, with the same column order, the same null-unit
        /// rule and the same per-sample time step.
        /// </summary>
        static void WriteSegment(StreamWriter writer, long startTimeStamp, int[] rawDataValues, int entityId, int? unit, string segmentLabel,
                               int subSegmentId, int sourceChannelId, string sourceChannelLabel, int adZero,
                               long conversionFactor, long tick)
        {
            foreach (int value in rawDataValues)
            {
                writer.Write(Environment.NewLine);
                writer.Write(startTimeStamp.ToString(CultureInfo.InvariantCulture));
                writer.Write(",");
                writer.Write(entityId.ToString(CultureInfo.InvariantCulture));
                if (unit != null)
                {
                    writer.Write(",");
                    writer.Write(unit.Value.ToString(CultureInfo.InvariantCulture));
                }
                writer.Write(",");
                writer.Write(segmentLabel);
                writer.Write(",");
                writer.Write(subSegmentId.ToString(CultureInfo.InvariantCulture));
                writer.Write(",");
                writer.Write(sourceChannelId.ToString(CultureInfo.InvariantCulture));
                writer.Write(",");
                writer.Write(sourceChannelLabel);
                writer.Write(",");
                writer.Write(((value - adZero) * conversionFactor).ToString(CultureInfo.InvariantCulture));
                startTimeStamp += tick;
            }
        }

        #endregion

        #region average data

        /// <summary>
        /// Writes two tables for every entity: a summary with one row per average (number, start,
        /// end, count of averaged signals), then the mean and standard-deviation curves of all
        /// averages. The reader is positioned on the entity twice, because the first pass has
        /// already consumed its averages.
        /// </summary>
        void WriteAverageData(StreamWriter writer, IRawDataReader reader, InfoStreamSegment stream, int recordingId,
                                          List<int> entityIDs, int sampleTypeSize)
        {
            // The two branches differ only in element type and read size.
            if (sampleTypeSize == 2)
            {
                foreach (int entityId in entityIDs)
                {
                    InfoSegment segmentInfo = stream.Entities.GetItem(entityId);

                    writer.Write(Environment.NewLine);
                    writer.Write(Environment.NewLine);
                    writer.Write("Average ID (" + segmentInfo.ID + "), Average Label (" + segmentInfo.Label + "), Average-Number, Start [µs], End [µs], Number of averaged Signals");

                    reader.SetReaderPosition(recordingId, stream.Stream, entityId);

                    // index numbers the averages from 1; the second table repeats the same
                    // numbering, so curve rows can be matched to summary rows.
                    DataAverage<ushort> dataAverage = reader.ReadNextAverage<ushort>(stream.Stream, entityId, 2);
                    int index = 1;

                    while (dataAverage != null)
                    {
                        writer.Write(Environment.NewLine);
                        writer.Write(entityId.ToString(CultureInfo.InvariantCulture));
                        writer.Write(",");
                        writer.Write(segmentInfo.Label);
                        writer.Write(",");
                        writer.Write(index.ToString(CultureInfo.InvariantCulture));
                        writer.Write(",");
                        // From and To are written as read, under the header's Start and End µs
                        // columns.
                        writer.Write(dataAverage.From.ToString(CultureInfo.InvariantCulture));
                        writer.Write(",");
                        writer.Write(dataAverage.To.ToString(CultureInfo.InvariantCulture));
                        writer.Write(",");
                        writer.Write(dataAverage.Samples.ToString(CultureInfo.InvariantCulture));

                        index++;

                        // An average with no mean values is still listed, but it ends the reading
                        // for this entity; otherwise the loop runs until ReadNextAverage returns
                        // null.
                        if (dataAverage.Mean.Length == 0)
                            break;

                        dataAverage = reader.ReadNextAverage<ushort>(stream.Stream, entityId, 2);
                    }

                    writer.Write(Environment.NewLine);
                    writer.Write(Environment.NewLine);
                    // Second table: one row per point of every average's mean curve.
                    writer.Write("TimeStamp [µs], Average ID (" + segmentInfo.ID + "), Average Label (" + segmentInfo.Label + "), Average-Number, Source Channel ID, Source Channel Label, Mean");

                    InfoChannel sourceChannelInfo = segmentInfo.SourceChannels.Values.First();
                    // Unit NONE writes empty brackets for both Mean and StdDev, whereas the other
                    // headers omit the bracket entirely.
                    if (sourceChannelInfo.Unit.Type != enUnit.NONE)
                    {
                        switch (sourceChannelInfo.Unit.Exponent)
                        {
                            case -12:
                                writer.Write(" [p" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [p" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case -9:
                                writer.Write(" [n" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [n" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case -6:
                                writer.Write(" [µ" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [µ" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case -3:
                                writer.Write(" [m" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [m" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case 0:
                                writer.Write(" [" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;

                            default:
                                writer.Write(" [E" + sourceChannelInfo.Unit.Exponent.ToString(CultureInfo.InvariantCulture) + " " + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [E" + sourceChannelInfo.Unit.Exponent.ToString(CultureInfo.InvariantCulture) + " " + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                        }
                    }
                    else
                        writer.Write(" [], StdDev []");

                    long tick = sourceChannelInfo.Tick;
                    long conversionFactor = sourceChannelInfo.ConversionFactor;
                    int adZero = sourceChannelInfo.ADZero;

                    // Positioned again on the same entity so that the averages are read a second
                    // time, now for their curves.
                    reader.SetReaderPosition(recordingId, stream.Stream, entityId);

                    dataAverage = reader.ReadNextAverage<ushort>(stream.Stream, entityId, 2);
                    index = 1;

                    while (dataAverage != null)
                    {
                        // Curve time is relative: it restarts at 0 for every average and grows by
                        // the channel's tick, giving 0, 50, 100 µs for a tick of 50.
                        long timestamp = 0;
                        ushort[] mean = dataAverage.Mean;
                        ushort[] stdDev = dataAverage.StdDev;

                        for (int i = 0; i < mean.Length; i++)
                        {
                            writer.Write(Environment.NewLine);
                            writer.Write(timestamp.ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            writer.Write(entityId.ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            writer.Write(segmentInfo.Label);
                            writer.Write(",");
                            writer.Write(index.ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            writer.Write(sourceChannelInfo.ID.ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            writer.Write(sourceChannelInfo.Label);
                            writer.Write(",");
                            // The mean is converted like a raw sample, while the standard
                            // deviation is only scaled, because subtracting ADZero shifts values
                            // without changing their spread. A mean of 32868 and stdDev of 10,
                            // with ADZero 32768 and factor 50, give 5000 and 500.
                            writer.Write(((mean[i] - adZero) * conversionFactor).ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            // StdDev must hold at least as many entries as Mean, since it is
                            // indexed with the mean's positions.
                            writer.Write((stdDev[i] * conversionFactor).ToString(CultureInfo.InvariantCulture));

                            timestamp += tick;
                        }

                        index++;

                        // Same stopping rule as in the summary pass, so both tables cover the same
                        // averages.
                        if (dataAverage.Mean.Length == 0)
                            break;

                        dataAverage = reader.ReadNextAverage<ushort>(stream.Stream, entityId, 2);
                    }
                }
            }
            else
            {
                // 32-bit branch, identical in layout, numbering and stopping rules to the 16-bit
                // one above.
                foreach (int entityId in entityIDs)
                {
                    InfoSegment segmentInfo = stream.Entities.GetItem(entityId);

                    writer.Write(Environment.NewLine);
                    writer.Write(Environment.NewLine);
                    writer.Write("Average ID (" + segmentInfo.ID + "), Average Label (" + segmentInfo.Label + "), Average-Number, Start [µs], End [µs], Number of averaged Signals");

                    reader.SetReaderPosition(recordingId, stream.Stream, entityId);

                    DataAverage<Int32> dataAverage = reader.ReadNextAverage<Int32>(stream.Stream, entityId, 4);
                    int index = 1;

                    while (dataAverage != null)
                    {
                        writer.Write(Environment.NewLine);
                        writer.Write(entityId.ToString(CultureInfo.InvariantCulture));
                        writer.Write(",");
                        writer.Write(segmentInfo.Label);
                        writer.Write(",");
                        writer.Write(index.ToString(CultureInfo.InvariantCulture));
                        writer.Write(",");
                        writer.Write(dataAverage.From.ToString(CultureInfo.InvariantCulture));
                        writer.Write(",");
                        writer.Write(dataAverage.To.ToString(CultureInfo.InvariantCulture));
                        writer.Write(",");
                        writer.Write(dataAverage.Samples.ToString(CultureInfo.InvariantCulture));

                        index++;

                        // An empty average ends the summary here, just as in the 16-bit branch.
                        if (dataAverage.Mean.Length == 0)
                            break;

                        dataAverage = reader.ReadNextAverage<Int32>(stream.Stream, entityId, 4);
                    }

                    writer.Write(Environment.NewLine);
                    writer.Write(Environment.NewLine);
                    writer.Write("TimeStamp [µs], Average ID (" + segmentInfo.ID + "), Average Label (" + segmentInfo.Label + "), Average-Number, Source Channel ID, Source Channel Label, Mean");

                    InfoChannel sourceChannelInfo = segmentInfo.SourceChannels.Values.First();
                    if (sourceChannelInfo.Unit.Type != enUnit.NONE)
                    {
                        switch (sourceChannelInfo.Unit.Exponent)
                        {
                            case -12:
                                writer.Write(" [p" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [p" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case -9:
                                writer.Write(" [n" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [n" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case -6:
                                writer.Write(" [µ" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [µ" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case -3:
                                writer.Write(" [m" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [m" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                            case 0:
                                writer.Write(" [" + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [" + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;

                            default:
                                writer.Write(" [E" + sourceChannelInfo.Unit.Exponent.ToString(CultureInfo.InvariantCulture) + " " + sourceChannelInfo.Unit.Type.ToString() + "], StdDev [E" + sourceChannelInfo.Unit.Exponent.ToString(CultureInfo.InvariantCulture) + " " + sourceChannelInfo.Unit.Type.ToString() + "]");
                                break;
                        }
                    }
                    else
                        writer.Write(" [], StdDev []");

                    long tick = sourceChannelInfo.Tick;
                    long conversionFactor = sourceChannelInfo.ConversionFactor;
                    int adZero = sourceChannelInfo.ADZero;

                    // Second positioning for the curve pass, as in the 16-bit branch.
                    reader.SetReaderPosition(recordingId, stream.Stream, entityId);

                    dataAverage = reader.ReadNextAverage<Int32>(stream.Stream, entityId, 4);
                    index = 1;

                    while (dataAverage != null)
                    {
                        // Relative curve time again starts at 0 for each average.
                        long timestamp = 0;
                        int[] mean = dataAverage.Mean;
                        int[] stdDev = dataAverage.StdDev;

                        for (int i = 0; i < mean.Length; i++)
                        {
                            writer.Write(Environment.NewLine);
                            writer.Write(timestamp.ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            writer.Write(entityId.ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            writer.Write(segmentInfo.Label);
                            writer.Write(",");
                            writer.Write(index.ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            writer.Write(sourceChannelInfo.ID.ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            writer.Write(sourceChannelInfo.Label);
                            writer.Write(",");
                            // Mean is offset-corrected and scaled; the standard deviation on the
                            // next value is scaled only.
                            writer.Write(((mean[i] - adZero) * conversionFactor).ToString(CultureInfo.InvariantCulture));
                            writer.Write(",");
                            writer.Write((stdDev[i] * conversionFactor).ToString(CultureInfo.InvariantCulture));

                            timestamp += tick;
                        }

                        index++;

                        // Stops the curve pass on the same empty average that ended the summary
                        // pass.
                        if (dataAverage.Mean.Length == 0)
                            break;

                        dataAverage = reader.ReadNextAverage<Int32>(stream.Stream, entityId, 4);
                    }
                }
            }
        }

        #endregion
    }
}
