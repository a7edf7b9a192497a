/*
 * Converts everything an IRawDataReader delivers into an HDF5 file laid out as
 * /Data/Recording_<id>/<type group>/Stream_<n>. It also provides two small writers, one for an
 * /Experiment settings group and one for a /Data/Electrode description. ConvertData writes
 * protocol attributes on the root group and file header attributes on /Data, then walks each
 * recording and each selected stream type. It hands every stream to a type-specific Add*Stream
 * method. Each of those first writes a compound info dataset, serialized row by row into a
 * MemoryStream, and then pulls chunks from the reader into hyperslab dataset buffers that are
 * flushed as they fill, with the last buffer shrunk to what was actually read. The reader is held
 * in a field only while ConvertData runs, and any read made only to probe a size must be followed
 * by SetReaderPosition before the real read loop. Failures returned as ResultTuple values are
 * joined upward per stream and per recording, so one failing stream does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using HDF5DotNet;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.Tools;
using TorvaDex.Utilities;
using NorneMex.Core.Streams;

namespace TorvaDex.HDF5
{
    /// <summary>
    /// Extends H5File, whose fileId and DataFilterPipeline are used throughout. ConvertData and
    /// WriteElectrodeData both create the /Data group, and HDF5 refuses to create a group that
    /// already exists, so only one of them can run on a given file.
    /// </summary>
    public class H5RawDataFile : H5File
    {
        /// <summary>
        /// Names the group that each stream type is written under inside a recording group.
        /// Undefined maps to an empty name, but AddRecording passes only the five defined types to
        /// AddStreams.
        /// </summary>
        private static readonly Dictionary<enStreamType, string> MapStreamTypeToStreamTypeGroupName = 
            new Dictionary<enStreamType, string>
            {
                {enStreamType.Analog, "AnalogStream"},
                {enStreamType.Frame, "FrameStream"},
                {enStreamType.Event, "EventStream"},
                {enStreamType.Segment, "SegmentStream"},
                {enStreamType.TimeStamp, "TimeStampStream"},
                {enStreamType.Undefined, ""}
            };

        /// <summary>
        /// Both constants are written to the root group by ConvertData. The version is stored as a
        /// one-element int attribute, not as a string.
        /// </summary>
        public const string BranelorHdf5ProtocolType = "RawData";
        public const int BranelorHdf5ProtocolVersion = 3;

        /// <summary>
        /// Set at the start of ConvertData and set to null after the recording loop. Every Add*
        /// helper and chunk reader reads through it, so those helpers work only while ConvertData
        /// is running.
        /// </summary>
        private IRawDataReader rawDataReader;
        /// <summary>
        /// Copied from AdditionalConversionInfo in ConvertData. It is pushed into the static
        /// DefaultAdcBits of the InfoChannel, InfoFrame and SourceInfoChannel serializers right
        /// before they write their rows.
        /// </summary>
        private int defaultAdcBits;
        private MetaData fileMetaData;

        /// <summary>
        /// Every chunk size in this class comes from this delegate. It is called with the fixed
        /// dimensions, the number of entries, and the element size in bytes: 4 for int, 8 for long
        /// and 2 for Int16.
        /// </summary>
        private Func<long[], long, int, int> EstimateOptimalChunkSize
            = H5Utils.EstimateOptimalChunkSizePyTables;

        /// <summary>
        /// Uses an empty MetaData, so the GeneratingApplicationName and
        /// GeneratingApplicationVersion root attributes are written as empty strings.
        /// </summary>
        public H5RawDataFile(string fileName, Dictionary<H5Filter.TypeId, H5Filter>filterPipeline, int compressionLevel)
            : this(fileName, filterPipeline, compressionLevel, new MetaData()) { }

        /// <summary>
        /// The filter pipeline and compression level go to the H5File base. The metaData reference
        /// is stored as given, so later changes to that object show up when ConvertData writes the
        /// root attributes.
        /// </summary>
        public H5RawDataFile(string fileName, Dictionary<H5Filter.TypeId, H5Filter>filterPipeline, int compressionLevel, MetaData metaData)
            : base(fileName, filterPipeline, compressionLevel)
        {
            fileMetaData = metaData;
        }

        public MetaData FileMetaData { get { return fileMetaData; } }

        /// <summary>
        /// Plain holder for the two generating-application strings that ConvertData writes as root
        /// attributes.
        /// </summary>
        public class MetaData
        {
            public string GeneratingApplicationName { get; set; }
            public string GeneratingApplicationVersion { get; set; }

            public MetaData() : this("", "") { }

            public MetaData(string generatingApplicationName, string generatingApplicationVersion)
            {
                GeneratingApplicationName = generatingApplicationName;
                GeneratingApplicationVersion = generatingApplicationVersion;
            }
        }

        /// <summary>
        /// Entry point of a conversion. The first item of the returned pair is either an OK tuple
        /// or a fail tuple with a generic header message. The detailed per-recording messages
        /// travel in the second item, which is empty on success and also empty when the recording
        /// header is missing.
        /// </summary>
        public (ResultTuple, IEnumerable<string>) ConvertData(IRawDataReader dataReader, AdditionalConversionInfo aci,
            ExportSettingsInfos expSelInfo, bool isMcExperimenterFile, string softwareVersion, List<string> serials)
        {
            // Maps each selected stream GUID to a StreamID that carries its type and specific
            // type. AddStreams looks up the specific type here for analog streams of experimenter
            // files. If the selection lists a GUID twice, the first StreamID is kept.
            var guidsAndStreamInfos = new Dictionary<Guid, StreamID>();
            foreach (var guid in expSelInfo.GetSelectedStreamGuids())
            {
                var streamInfos = expSelInfo.GetInfosForGuid(guid);
                var streamId = new StreamID(streamInfos.StreamType, streamInfos.StreamSpecificType, streamInfos.Name) { Guid = guid };
                if (!guidsAndStreamInfos.ContainsKey(guid))
                {
                    guidsAndStreamInfos.Add(guid, streamId);
                }
            }

            // Shared state for the helpers; it must be set before any Add* method runs.
            rawDataReader = dataReader;
            defaultAdcBits = aci.DefaultAdcBits;

            // The root group is opened only to receive the protocol and application attributes,
            // and it is closed again before /Data is created.
            var fileGroupId = H5G.open(fileId, "/");

            H5Utils.WriteStringAttribute(fileGroupId, "BranelorHdf5ProtocolType", BranelorHdf5ProtocolType);
            H5Utils.WriteAttributesGroup(fileGroupId, "BranelorHdf5ProtocolVersion", new int[] { BranelorHdf5ProtocolVersion });
            H5Utils.WriteStringAttribute(fileGroupId, "TorvaDexVersion", AssemblyAttributes.Version);
            H5Utils.WriteStringAttribute(fileGroupId, "GeneratingApplicationName", fileMetaData.GeneratingApplicationName);
            H5Utils.WriteStringAttribute(fileGroupId, "GeneratingApplicationVersion", fileMetaData.GeneratingApplicationVersion);

            H5G.close(fileGroupId);

            var dataGroupId = H5G.create(fileId, "/Data");

            AddHdrMetaInfo(dataGroupId, dataReader.FileHdr);

            // Only an exact empty string is replaced by the header's program version. A null
            // softwareVersion stays null; AddStreams then parses it to no version, so serials are
            // not used.
            if (softwareVersion == string.Empty
                && !string.IsNullOrEmpty(dataReader.FileHdr.ProgramVersion))
                softwareVersion = dataReader.FileHdr.ProgramVersion;

            var errorMessages = new List<string>();
            // This check runs after the /Data group and its attributes were created, so a failure
            // leaves that group in the file.
            if (dataReader.RecordingHdr == null)
            {
                H5G.close(dataGroupId);
                return (ResultTuple.CreateFailTuple("No recording header found"), errorMessages);
            }

            // Recordings are written in the order of the RecordingHdr keys. A failing recording
            // adds its joined message, and the loop goes on with the next one.
            foreach (var recordingId in dataReader.RecordingHdr.Keys)
            {
                var guidsForExport = expSelInfo.GetSelectedStreamGuids();
                var result = AddRecording(dataGroupId, dataReader.RecordingHdr[recordingId], guidsForExport, isMcExperimenterFile, softwareVersion, serials, guidsAndStreamInfos);
                if (!result.IsOK()) errorMessages.Add(result.Message);
            }

            H5G.close(dataGroupId);

            rawDataReader = null;

            // Any collected message turns the overall result into a failure, even though the other
            // recordings were written to the file.
            if (errorMessages.Count > 0)
                return (ResultTuple.CreateFailTuple("Errors:\r\n"), errorMessages);

            return (ResultTuple.CreateOkTuple(), errorMessages);
        }

        /// <summary>
        /// Writes the file header fields as /Data attributes. The date is stored twice: as a
        /// current-culture long date string, and as raw ticks, which keep the time of day that the
        /// string drops.
        /// </summary>
        private void AddHdrMetaInfo(H5GroupId groupId, FileHeader fileHeader)
        {
            H5Utils.WriteStringAttribute(groupId, "ProgramName", fileHeader.ProgramName);
            H5Utils.WriteStringAttribute(groupId, "ProgramVersion", fileHeader.ProgramVersion);
            H5Utils.WriteStringAttribute(groupId, "MeaName", fileHeader.MeaName);
            H5Utils.WriteStringAttribute(groupId, "MeaLayout", fileHeader.MeaLayout);
            H5Utils.WriteStringAttribute(groupId, "MeaSN", fileHeader.MeaSN);
            H5Utils.WriteStringAttribute(groupId, "Date", fileHeader.Date.ToLongDateString());
            H5Utils.WriteAttributesGroup(groupId, "DateInTicks", new long[] { fileHeader.DateTicks });
            H5Utils.WriteStringAttribute(groupId, "FileGUID", fileHeader.Guid.ToString());
            H5Utils.WriteStringAttribute(groupId, "Comment", fileHeader.Comment);
        }

        /// <summary>
        /// Creates Recording_&lt;RecordingID&gt; under /Data and adds one group per stream type
        /// that has something to export. A null guidsForExport exports every non-empty type.
        /// Otherwise a type group is created only if at least one of its stream GUIDs is selected.
        /// Example: with a single event stream selected, the recording gets an EventStream group
        /// and no AnalogStream group, even when analog streams exist.
        /// </summary>
        private ResultTuple AddRecording(H5GroupId dataGroupId, RecordingHeader recHdr, List<Guid> guidsForExport, bool isMcExperimenterFile, string softwareVersion,
            List<string> serials, Dictionary<Guid, StreamID> streamIds)
        {
            var recordingGroupName = "Recording_" + recHdr.RecordingID.ToString();
            var recGroupId = H5G.create(dataGroupId, recordingGroupName);
            AddRecordingHdrMetaInfo(recGroupId, recHdr);

            // The recording header's size lookup is passed down to every stream writer. Those
            // writers treat 0 as an empty entity, and most of them accept -1 as an unknown size.
            Func<Guid, int, long> getSizeOfStreamEntity = recHdr.GetSize;
            var errorMessages = new List<string>();

            if (guidsForExport == null && recHdr.AnalogStreams.Count > 0
                || guidsForExport != null && ContainsStreamForExport(recHdr.AnalogStreams.Keys.ToList(), guidsForExport))
            {
                var result = AddStreams(recGroupId, recHdr.RecordingID, enStreamType.Analog, recHdr.AnalogStreams
                    , getSizeOfStreamEntity, guidsForExport, isMcExperimenterFile, softwareVersion, serials, streamIds);
                if (!result.IsOK()) errorMessages.Add(result.Message);
            }

            if (guidsForExport == null && recHdr.FrameStreams.Count > 0
                || guidsForExport != null && ContainsStreamForExport(recHdr.FrameStreams.Keys.ToList(), guidsForExport))
            {
                var result = AddStreams(recGroupId, recHdr.RecordingID, enStreamType.Frame, recHdr.FrameStreams
                    , getSizeOfStreamEntity, guidsForExport, isMcExperimenterFile, softwareVersion, serials, streamIds);
                if (!result.IsOK()) errorMessages.Add(result.Message);
            }

            if (guidsForExport == null && recHdr.EventStreams.Count > 0
                || guidsForExport != null && ContainsStreamForExport(recHdr.EventStreams.Keys.ToList(), guidsForExport))
            {
                var result = AddStreams(recGroupId, recHdr.RecordingID, enStreamType.Event, recHdr.EventStreams
                    , getSizeOfStreamEntity, guidsForExport, isMcExperimenterFile, softwareVersion, serials, streamIds);
                if (!result.IsOK()) errorMessages.Add(result.Message);
            }

            if (guidsForExport == null && recHdr.SegmentStreams.Count > 0
                || guidsForExport != null && ContainsStreamForExport(recHdr.SegmentStreams.Keys.ToList(), guidsForExport))
            {
                var result = AddStreams(recGroupId, recHdr.RecordingID, enStreamType.Segment, recHdr.SegmentStreams
                    , getSizeOfStreamEntity, guidsForExport, isMcExperimenterFile, softwareVersion, serials, streamIds);
                if (!result.IsOK()) errorMessages.Add(result.Message);
            }

            if (guidsForExport == null && recHdr.TimeStampStreams.Count > 0
                || guidsForExport != null && ContainsStreamForExport(recHdr.TimeStampStreams.Keys.ToList(), guidsForExport))
            {
                var result = AddStreams(recGroupId, recHdr.RecordingID, enStreamType.TimeStamp, recHdr.TimeStampStreams
                            , getSizeOfStreamEntity, guidsForExport, isMcExperimenterFile, softwareVersion, serials, streamIds);
                if (!result.IsOK()) errorMessages.Add(result.Message);
            }

            // The recording group is closed before the result is built, whether or not any stream
            // failed.
            H5G.close(recGroupId);

            if (errorMessages.Count > 0)
                return ResultTuple.CreateFailTuple(string.Join("\r\n", errorMessages.ToArray()));

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Returns true on the first selected GUID found in the group. An empty selection list
        /// returns false, so a non-null but empty selection exports no stream type at all.
        /// </summary>
        private bool ContainsStreamForExport(List<Guid> guidsOfStreamGroup, List<Guid> guidsForExport)
        {
            foreach (var guid in guidsForExport)
            {
                if (guidsOfStreamGroup.Contains(guid)) return true;
            }

            return false;
        }

        /// <summary>
        /// Recording attributes: the ID, timestamp and duration are stored as one-element numeric
        /// attributes, and the rest as strings.
        /// </summary>
        private void AddRecordingHdrMetaInfo(H5GroupId recGroupId, RecordingHeader recHdr)
        {
            H5Utils.WriteAttributesGroup(recGroupId, "RecordingID", new int[] { recHdr.RecordingID });
            H5Utils.WriteStringAttribute(recGroupId, "RecordingType", recHdr.RecordingType);
            H5Utils.WriteAttributesGroup(recGroupId, "TimeStamp", new long[] { recHdr.TimeStamp });
            H5Utils.WriteAttributesGroup(recGroupId, "Duration", new long[] { recHdr.Duration });
            H5Utils.WriteStringAttribute(recGroupId, "Label", recHdr.Label);
            H5Utils.WriteStringAttribute(recGroupId, "Comment", recHdr.Comment);
        }

        private ResultTuple AddStreams<T>(H5GroupId recGroupId, int recordingId, enStreamType streamType, Dictionary<Guid, T> dictStreams, Func<Guid, int, long> getSizeOfStreamEntity, List<Guid> guidsForExport, bool isMcExperimenterFile, string softwareVersion, List<string> serials, Dictionary<Guid, StreamID> streamIds) where T : InfoStreamBase
        {
            // Creates the type group, such as AnalogStream, under the recording group. Every
            // Stream_<n> group below is created inside it.
            var groupId = H5G.create(recGroupId, MapStreamTypeToStreamTypeGroupName[streamType]);

            // The dictionary is turned into a list once, so the index n is fixed and can serve as
            // the group-name suffix.
            var streamList = dictStreams.ToList();
            var errorMessages = new List<string>();
            var resultTuple = ResultTuple.CreateOkTuple();

            for (int n = 0; n < streamList.Count; n++)
            {
                // With a selection, unselected streams are skipped but still use up their index.
                // Example: with streams A, B and C and only C selected, the group written is
                // Stream_2.
                if (guidsForExport != null && !guidsForExport.Contains(streamList[n].Key)) continue;

                string streamGroupName = "Stream_" + n.ToString();
                var streamGroupId = H5G.create(groupId, streamGroupName);
                AddStreamMetaInfo(streamGroupId, streamList[n].Value);
                // Parsed on every stream; a missing or invalid softwareVersion gives null.
                Version.TryParse(softwareVersion, out Version currentVersion);
                // serials are passed only for files whose software version is at or below this
                // version.
                bool useSerials = currentVersion != null && currentVersion.CompareTo(new Version("2.18.93.21273")) <= 0;

                // Example for useSerials: a softwareVersion of 2.18.0 compares below 2.18.93.21273
                // and enables serials, while 2.19 compares above it and disables them.
                switch (streamType)
                {
                    case enStreamType.Analog:
                        if (isMcExperimenterFile)
                        {
                            // For experimenter files, only the listed specific types write analog
                            // data, and only the first four of them pass serials on to
                            // AddInfoChannel. Any other specific type leaves just the Stream_<n>
                            // group with its metadata. The lookup needs the stream's GUID to be in
                            // streamIds, which ConvertData fills from the selected GUIDs.
                            switch (streamIds[streamList[n].Key].SpecificType)
                            {
                                case EnStreamSpecificType.BRANELORHistory:
                                case EnStreamSpecificType.BRANELORNetworkSpike:
                                case EnStreamSpecificType.BRANELORNetworkBurstCh:
                                case EnStreamSpecificType.ThresholdCrossings:
                                    resultTuple = AddAnalogStream(streamGroupId, recordingId, streamList[n].Value,
                                        getSizeOfStreamEntity, useSerials ? serials : null);
                                    break;
                                case EnStreamSpecificType.StimulationCurrent:
                                case EnStreamSpecificType.BranelorActiveMap:
                                case EnStreamSpecificType.BranelorLocalField:
                                case EnStreamSpecificType.NetworkBurstRef1:
                                case EnStreamSpecificType.NILM:
                                case EnStreamSpecificType.PCADim:
                                case EnStreamSpecificType.PCASubStream:
                                case EnStreamSpecificType.PCAWFrms:
                                case EnStreamSpecificType.PCAWaveform:
                                    resultTuple = AddAnalogStream(streamGroupId, recordingId, streamList[n].Value,
                                        getSizeOfStreamEntity, null);
                                    break;
                            }
                        }
                        else
                        {
                            resultTuple = AddAnalogStream(streamGroupId, recordingId, streamList[n].Value,
                                getSizeOfStreamEntity, null);
                        }
                        break;
                    case enStreamType.Frame:
                        if (isMcExperimenterFile)
                        {
                            // Frame streams of experimenter files are not converted. The stream
                            // group with its metadata stays in the file, and the fail message is
                            // collected.
                            resultTuple = ResultTuple.CreateFailTuple("AddStream for Multi Channel Suite files containing stream type Frame is not yet implemented!");
                        }
                        else
                        {
                            resultTuple = AddFrameStream(streamGroupId, recordingId, streamList[n].Value,
                                getSizeOfStreamEntity);
                        }
                        break;
                    case enStreamType.Event:
                        if (isMcExperimenterFile)
                        {
                            // The cast relies on streams of type Event carrying InfoStreamEvent
                            // values. The event subtype then decides how the stream is handled.
                            var infoEvent = streamList[n].Value as InfoStreamEvent;
                            switch (infoEvent.DataSubType)
                            {
                                case enEventSubType.Acquisition:
                                case enEventSubType.DataBased:
                                    resultTuple = ResultTuple.CreateFailTuple("AddStream for Multi Channel Suite files containing stream sub type Acquisition or DataBased is not yet implemented!");
                                    break;
                                case enEventSubType.Alert:
                                case enEventSubType.SpikeEvent:
                                case enEventSubType.Trigger:
                                case enEventSubType.TTL:
                                    resultTuple = AddEventStream(streamGroupId, recordingId, streamList[n].Value,
                                        getSizeOfStreamEntity, null);
                                    break;
                                case enEventSubType.BRANELOR:
                                    resultTuple = AddEventStream(streamGroupId, recordingId, streamList[n].Value,
                                        getSizeOfStreamEntity, null);
                                    break;
                                // LightStimulus is the only event subtype that passes serials on.
                                // Its InfoEvent rows can therefore carry a serial, while every
                                // other subtype writes an empty serial.
                                case enEventSubType.LightStimulus:
                                    resultTuple = AddEventStream(streamGroupId, recordingId, streamList[n].Value,
                                        getSizeOfStreamEntity, useSerials ? serials : null);
                                    break;
                                default:
                                    resultTuple = AddEventStream(streamGroupId, recordingId, streamList[n].Value,
                                        getSizeOfStreamEntity, null);
                                    break;
                            }
                        }
                        else
                        {
                            resultTuple = AddEventStream(streamGroupId, recordingId, streamList[n].Value,
                                getSizeOfStreamEntity, null);
                        }
                        break;
                    case enStreamType.Segment:
                        if (isMcExperimenterFile)
                        {
                            resultTuple = AddSegmentStream(streamGroupId, recordingId, streamList[n].Value,
                                getSizeOfStreamEntity, useSerials ? serials : null);
                        }
                        else
                        {
                            resultTuple = AddSegmentStream(streamGroupId, recordingId, streamList[n].Value,
                                getSizeOfStreamEntity, null);
                        }
                        break;
                    case enStreamType.TimeStamp:
                        if (isMcExperimenterFile)
                        {
                            resultTuple = AddTimeStampStream(streamGroupId, recordingId, streamList[n].Value,
                                getSizeOfStreamEntity, useSerials ? serials : null);
                        }
                        else
                        {
                            resultTuple = AddTimeStampStream(streamGroupId, recordingId, streamList[n].Value,
                                getSizeOfStreamEntity, null);
                        }
                        break;
                    // Undefined writes no data; only the metadata attributes written above remain
                    // in the Stream_<n> group.
                    case enStreamType.Undefined:
                        break;
                }

                // Each stream group is closed before its result is checked, so it is released even
                // when the stream failed.
                H5G.close(streamGroupId);

                // Failures are collected per stream and joined with CRLF below, so AddRecording
                // receives one message that covers all streams of this type.
                if (!resultTuple.IsOK()) errorMessages.Add(resultTuple.Message);
            }
            H5G.close(groupId);

            if (errorMessages.Count > 0)
                return ResultTuple.CreateFailTuple(string.Join("\r\n", errorMessages.ToArray()));

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Attributes every stream group receives. The three GUIDs are stored in their default
        /// string form.
        /// </summary>
        private void AddStreamMetaInfo(H5GroupId groupId, InfoStreamBase infoStreamBase)
        {
            H5Utils.WriteAttributesGroup(groupId, "StreamInfoVersion", new int[] { infoStreamBase.Version });
            H5Utils.WriteStringAttribute(groupId, "StreamGUID", infoStreamBase.Stream.ToString());
            H5Utils.WriteStringAttribute(groupId, "StreamType", infoStreamBase.StreamType.ToString());
            H5Utils.WriteStringAttribute(groupId, "SourceStreamGUID", infoStreamBase.SourceStream.ToString());
            H5Utils.WriteStringAttribute(groupId, "Label", infoStreamBase.Label);
        }

        /// <summary>
        /// Writes the InfoChannel table and the ChannelData and ChannelDataTimeStamps datasets for
        /// one analog stream. A wrong info type returns a fail tuple instead of throwing. Any
        /// exception while writing becomes a fail tuple that names the stream label.
        /// </summary>
        private ResultTuple AddAnalogStream(H5GroupId groupId, int recordingID,
            InfoStreamBase infoStream, Func<Guid, int, long> getSizeOfStreamEntity, List<string> serials)
        {
            var infoStreamAnalog = infoStream as InfoStreamAnalog;
            if (infoStreamAnalog == null) return ResultTuple.CreateFailTuple("Wrong InfoStream type: InfoStreamAnalog");

            H5Utils.WriteStringAttribute(groupId, "DataSubType", infoStreamAnalog.DataSubType.ToString());

            ResultTuple resultTuple;
            var entityIDs = infoStreamAnalog.Entities.GetIDs();

            // A stream without entities gets only the DataSubType attribute. Its fail message uses
            // the label when there is one; otherwise it uses the name, stream type and subtype.
            if (entityIDs.Count == 0)
            {
                string message = !string.IsNullOrEmpty(infoStreamAnalog.Label) 
                    ? $"No entities found for Analog stream {infoStreamAnalog.Name}, {infoStreamAnalog.Label}" 
                    : $"No entities found for Analog stream {infoStreamAnalog.Name} {infoStreamAnalog.StreamType} {infoStreamAnalog.DataSubType}";
                resultTuple = ResultTuple.CreateFailTuple(message);
            }
            else
            {
                // Entities that the reader reports as size 0 are removed from both the ID list and
                // the stream's own entity collection. This keeps the InfoChannel table, which is
                // sized from the collection, aligned with the ChannelData rows. The ToList
                // snapshot is needed because the loop removes items from the list being filtered.
                foreach (var entity in entityIDs.Where(x => getSizeOfStreamEntity(infoStreamAnalog.Stream, x) == 0).ToList())
                {
                    entityIDs.Remove(entity);
                    infoStreamAnalog.Entities.Remove(entity);
                }

                try
                {
                    // When every channel is stored as converted data, samples are read as ushort
                    // and shifted by ADZero into int. Otherwise, int samples are read unchanged.
                    if (infoStreamAnalog.Entities.GetItems().Values.All(
                            channelInfo => channelInfo.RawDataType == enRawDataType.Converted))
                    {
                        resultTuple = AddDataAnalogStream(groupId, recordingID, entityIDs,
                            infoStreamAnalog, (guid, entity) => GetNextIntConvertedUShortDataChunk(guid, entity, infoStreamAnalog.Entities.GetItems())
                            , (guid, entity) => GetDataChunkLength<ushort>(guid, entity, 2), getSizeOfStreamEntity);
                        // hot fix for converted data
                        if (resultTuple.IsOK())
                        {
                            // After the shift, the stored values are zero-based 16-bit values. The
                            // channel infos are therefore set to ADCBits 16 and ADZero 0 before
                            // the InfoChannel table is written; writing the table first would
                            // record the old zero point. These are the stream info's own
                            // InfoChannel objects, so the change stays visible to the caller.
                            foreach (var channelInfo in infoStreamAnalog.Entities.GetItems().Values)
                            {
                                channelInfo.ADCBits = 16;
                                channelInfo.ADZero = 0;
                            }

                            AddInfoChannel(groupId, entityIDs, infoStreamAnalog.Entities, serials);
                        }
                    }
                    else
                    {
                        // Raw int data leaves the channel infos unchanged, so here the table can
                        // be written before the data.
                        AddInfoChannel(groupId, entityIDs, infoStreamAnalog.Entities, serials);
                        resultTuple = AddDataAnalogStream(groupId, recordingID, entityIDs,
                            infoStreamAnalog, GetNextIntDataChunk
                            , (guid, entity) => GetDataChunkLength<int>(guid, entity, 4), getSizeOfStreamEntity);
                    }
                }
                catch (Exception ex)
                {
                    resultTuple = ResultTuple.CreateFailTuple("Error adding analog data stream " + infoStreamAnalog.Label + ". " + ex.Message);
                }
            }

            return resultTuple;
        }

        /// <summary>
        /// Builds the InfoChannel compound dataset. Each entity's row is serialized in entityList
        /// order, with its row index, into one MemoryStream, and the bytes go out in a single
        /// H5D.write using the same memory type. The dataspace length is the collection count, so
        /// entityList must cover the whole collection. The InfoVersion attribute is taken from the
        /// first entity only.
        /// </summary>
        private void AddInfoChannel(H5GroupId groupId, IReadOnlyList<int> entityList,
            StreamItems<InfoChannel> infoChannelItems, List<string> serials)
        {
            var infoChannelType = H5RawDataTypes.AnalogInfoChannel.GetMemoryType();
            var infoChannelDataSpaceId = H5S.create_simple(1, new long[] { infoChannelItems.Count }); //data, dataspace size  
            var infoChannelDataSetId = H5D.create(groupId, "InfoChannel", infoChannelType, infoChannelDataSpaceId);
            H5Utils.WriteAttributesGroup(infoChannelDataSetId, "InfoVersion", new int[] { infoChannelItems.GetItem(entityList.First()).Version });

            var stream = new MemoryStream();
            var binaryWriter = new BinaryWriter(stream);

            // DefaultAdcBits is static on the serializer, so it is set right before this stream's
            // rows are written.
            H5RawDataTypes.AnalogInfoChannel.DefaultAdcBits = defaultAdcBits;
            for (int i = 0; i < entityList.Count; i++)
            {
                var infoChannel = infoChannelItems.GetItem(entityList[i]);
                // serials is indexed by the channel's GroupID, so it needs an entry for every
                // group ID that occurs. Without serials, the serial field is an empty string.
                var analogInfoChannelSerialNumber = serials != null ? serials[infoChannel.GroupID] : string.Empty;
                H5RawDataTypes.AnalogInfoChannel.WriteToMemoryStream(binaryWriter, infoChannel, i, analogInfoChannelSerialNumber);
            }

            var data = stream.ToArray();
            H5D.write(infoChannelDataSetId, infoChannelType, new H5Array<byte>(data));

            // The dataset, dataspace and type handles are closed in reverse order of their
            // creation.
            H5D.close(infoChannelDataSetId);
            H5S.close(infoChannelDataSpaceId);
            H5T.close(infoChannelType);
        }

        /**
         * Return the size of the transferred data, or 0 if no data chunk could be read.
         */
        private int GetDataChunkLength<T>(Guid streamGuid, int entity, int typeSize) where T : struct
        {
            // Measuring the length consumes the chunk from the reader. That is why
            // AddDataAnalogStream sets the reader position again after calling this method.
            var dataChunk = rawDataReader.ReadNextAnalog<T>(streamGuid, entity, typeSize);
            if (dataChunk == null)
                return 0;

            return dataChunk.Data.Length;
        }

        /**
         * returns a 32 bit integer DataChunk
         */
        private DataChunk<int> GetNextIntDataChunk(Guid stream, int entity)
        {
            // The 4 is the element size in bytes for int samples, matching the 2 passed for ushort
            // in the converted path.
            return rawDataReader.ReadNextAnalog<int>(stream, entity, 4);
        }


        /**
         * This method returns a DataChunk<int> which is the converted to 32 bit integer from the raw data that must be 16 bit integer.
         */
        private DataChunk<int> GetNextIntConvertedUShortDataChunk(Guid stream, int entity,
            Dictionary<int, InfoChannel> channelInfos)
        {
            // Example: with ADZero 32768, the raw samples 32768, 65535 and 0 become 0, 32767 and
            // -32768. The chunk's ID, timestamp and Last flag are carried over unchanged.
            var converted = rawDataReader.ReadNextAnalog<ushort>(stream, entity, 2);
            return new DataChunk<int>(converted.ID, converted.TimeStamp, converted.Last,
                Array.ConvertAll(converted.Data, x => x - channelInfos[entity].ADZero));
        }

        /// <summary>
        /// Writes all entities of the stream into one 2-D ChannelData dataset, with one row per
        /// entity and one block of columns appended per round of reads. It then writes
        /// ChannelDataTimeStamps, an N x 3 table of first timestamp, first index and last index for
        /// each gap-free run. Each round reads one chunk per entity; the round's timestamp and Last
        /// flag come from the last entity's chunk.
        /// </summary>
        private ResultTuple AddDataAnalogStream(H5GroupId groupId, int recordingId, IReadOnlyList<int> entityList,
            InfoStreamAnalog infoStreamAnalog, Func<Guid, int, DataChunk<int>> getNextDataChunk,
            Func<Guid, int, int> getDataChunkLength, Func<Guid, int, long> getSizeOfStreamEntity)
        {
            int numberOfEntities = entityList.Count;

            // Only the first entity's size is queried, and it sets the chunk shape for the whole
            // dataset.
            long entitySize = getSizeOfStreamEntity(infoStreamAnalog.Stream, entityList.First());
            // A size of -1 counts as unknown; it is logged and still passed to the chunk
            // estimator. A size of 0, or any other value below 1, returns a fail tuple before any
            // dataset is created.
            if (entitySize < 1)
            {
                if (entitySize == -1 && entityList.Count > 0) {
                    Trace.TraceInformation($"AddDataAnalogStream: unknown entitySize in stream {infoStreamAnalog.Name}({infoStreamAnalog.Label}), entities: {infoStreamAnalog.Entities.Count}");
                    // UNKNOWN_SIZE, it seems that the getSizeOfStreamEntity function is not implemented for the rawdata reader so we need to estimate the "optimal" chunk size
                } else {
                    return ResultTuple.CreateFailTuple("Could not get entity size of stream " + infoStreamAnalog.Label);
                }
            }
            int columns = EstimateOptimalChunkSize(new long[] { numberOfEntities }, entitySize, 4);

            // Places the reader at the start of this stream, so the probe below measures the first
            // chunk.
            rawDataReader.SetReaderPosition(recordingId, infoStreamAnalog.Stream);

            // The first chunk's length sets the initial buffer width. A value of 0 means the
            // reader returned no chunk.
            int rows = getDataChunkLength(infoStreamAnalog.Stream, entityList.First());
            if (rows < 1)
                return ResultTuple.CreateFailTuple("Could not get data chunk length of stream " + infoStreamAnalog.Label);

            DataChunk<int> actDataChunk = null;

            var analogStreamDatasetLastTimeStampIndexData = new List<long[]>();

            // actIndexOffset counts the samples per entity written so far. actTimeStamp is the
            // timestamp the next chunk would have if it followed on without a gap; -1 means
            // nothing has been read yet.
            long actIndexOffset = 0;
            long actTimeStamp = -1;

            // Needed because the probe consumed the first chunk; without this reset, that chunk
            // would be missing from ChannelData.
            rawDataReader.SetReaderPosition(recordingId, infoStreamAnalog.Stream);

            using (var channelDataSet = new Hyperslab2DimDataSet<int>(groupId, "ChannelData", numberOfEntities, rows, columns, DataFilterPipeline))
            {
                do
                {
                    for (int i = 0; i < entityList.Count; i++)
                    {
                        actDataChunk = getNextDataChunk(infoStreamAnalog.Stream, entityList[i]);
                        // A chunk of a different length resizes the buffer before it is written,
                        // so a short final chunk still fits.
                        if (channelDataSet.Cols != actDataChunk.Data.Length)
                            channelDataSet.ChangeStructureToNewNumberOfColumns(actDataChunk.Data.Length, false);
                        channelDataSet.WriteToBufferRow(i, actDataChunk.Data);
                    }
                    // One flush writes the whole round, every entity's chunk, as the next block of
                    // columns.
                    channelDataSet.FlushBufferToFile();

                    // Gap detection example: a first chunk at timestamp 0 with 100 samples and
                    // Tick 50 gives the row {0, 0, -1} and expects 5000 next. A chunk at 5000
                    // continues that row. A chunk at 8000 closes the row with last index 99 and
                    // starts {8000, 100, -1}. A timestamp at or below the expected value never
                    // opens a new row.
                    if (analogStreamDatasetLastTimeStampIndexData.Count == 0)
                        analogStreamDatasetLastTimeStampIndexData.Add(new long[] { actDataChunk.TimeStamp, actIndexOffset, -1 });
                    else if (actDataChunk.TimeStamp > actTimeStamp)
                    {
                        analogStreamDatasetLastTimeStampIndexData.Last()[2] = actIndexOffset - 1;
                        analogStreamDatasetLastTimeStampIndexData.Add(new long[] { actDataChunk.TimeStamp, actIndexOffset, -1 });
                    }

                    actIndexOffset += actDataChunk.Data.Length;
                    // The expected next timestamp uses the Tick of the last entity in the list and
                    // the length of the chunk just read.
                    actTimeStamp = actDataChunk.TimeStamp + actDataChunk.Data.Length * infoStreamAnalog.Entities.GetItem(entityList.Last()).Tick;
                } while (!actDataChunk.Last);

                // Closes the open row with the index of the last sample written.
                analogStreamDatasetLastTimeStampIndexData.Last()[2] = actIndexOffset - 1;

                // Flattens the rows in row-major order, so the array matches the N x 3 shape
                // passed to WriteArray.
                long[] analogStreamDatasetLastTimeStampIndexValues = new long[3 * analogStreamDatasetLastTimeStampIndexData.Count];
                for (int i = 0; i < analogStreamDatasetLastTimeStampIndexData.Count; i++)
                {
                    analogStreamDatasetLastTimeStampIndexData[i].CopyTo(analogStreamDatasetLastTimeStampIndexValues, i * 3);
                }

                // The column labels reach the timestamp dataset through this callback, which
                // WriteArray receives.
                Action<H5ObjectWithAttributes> addAttributes =
                    attrObjId =>
                    {
                        H5Utils.WriteStringAttribute(attrObjId, "Column-0", "FirstTimeStamp");
                        H5Utils.WriteStringAttribute(attrObjId, "Column-1", "FirstIndex");
                        H5Utils.WriteStringAttribute(attrObjId, "Column-2", "LastIndex");
                    };

                // The chunk size of this small table is raised to at least 1000.
                int timeStampDataChunkSize = EstimateOptimalChunkSize(new long[] { 3 }, analogStreamDatasetLastTimeStampIndexData.Count, 8);
                timeStampDataChunkSize = timeStampDataChunkSize < 1000 ? 1000 : timeStampDataChunkSize;

                H5Utils.WriteArray(groupId, "ChannelDataTimeStamps", new long[] { analogStreamDatasetLastTimeStampIndexData.Count, 3 }, analogStreamDatasetLastTimeStampIndexValues, this.DataFilterPipeline, timeStampDataChunkSize, 0, addAttributes);
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Writes InfoFrame for all entities. Then, for each entity, it writes a
        /// FrameDataEntity_&lt;i&gt; subgroup holding its ConversionFactors matrix, FrameData cube
        /// and FrameDataTimeStamps table. i is the position in the entity list, not the entity ID.
        /// </summary>
        private ResultTuple AddFrameStream(H5GroupId groupId, int recordingID,
            InfoStreamBase infoStream, Func<Guid, int, long> getSizeOfStreamEntity)
        {
            var resultTupel = ResultTuple.CreateOkTuple();

            var infoStreamFrame = infoStream as InfoStreamFrame;
            if (infoStreamFrame == null)
                return ResultTuple.CreateFailTuple("Wrong InfoStream type: InfoStreamFrame");

            H5Utils.WriteStringAttribute(groupId, "DataSubType", infoStreamFrame.DataSubType.ToString());

            var entityIDs = infoStreamFrame.Entities.GetIDs();

            if (entityIDs.Count == 0)
            {
                resultTupel = ResultTuple.CreateFailTuple(string.Format("No entities found for FrameStream {0} {1} {2}",
                    infoStreamFrame.Name, infoStreamFrame.StreamType, infoStreamFrame.DataSubType));
            }
            else
            {
                AddInfoFrame(groupId, entityIDs,
                    infoStreamFrame.Entities);
                
                for (int i = 0; i < entityIDs.Count; i++)
                {
                    var subGroupName = "FrameDataEntity_" + i;

                    // Each subgroup is closed after its data is written, whether or not that
                    // entity failed.
                    var subGroupdId = H5G.create(groupId, subGroupName);
                    AddInfoFrameConversionFactorMatrices(subGroupdId, entityIDs[i],
                        infoStreamFrame.Entities);
                    // resultTupel keeps the last failing entity's result, so a later success
                    // does not hide an earlier failure.
                    var entityResult = AddDataFrameStream(subGroupdId, recordingID, entityIDs[i],
                        infoStreamFrame, getSizeOfStreamEntity);
                    if (!entityResult.IsOK()) resultTupel = entityResult;

                    H5G.close(subGroupdId);
                }
            }

            return resultTupel;
        }

        /// <summary>
        /// Builds the InfoFrame compound dataset, one row per entity in list order with its row
        /// index. The bytes are written in one call, and InfoVersion is taken from the first
        /// entity.
        /// </summary>
        private void AddInfoFrame(H5GroupId groupId, IReadOnlyList<int> entityList,
            StreamItems<InfoFrame> infoFrameItems)
        {
            var infoFrameType = H5RawDataTypes.InfoFrame.GetMemoryType();
            var infoFrameDataSpaceId = H5S.create_simple(1, new long[] { infoFrameItems.Count }); //data, dataspace size  
            var infoFrameDataSetId = H5D.create(groupId, "InfoFrame", infoFrameType, infoFrameDataSpaceId);
            H5Utils.WriteAttributesGroup(infoFrameDataSetId, "InfoVersion", new int[] { infoFrameItems.GetItem(entityList.First()).Version });

            var stream = new MemoryStream();
            var binaryWriter = new BinaryWriter(stream);

            // DefaultAdcBits is static on the serializer, so it is set right before the rows are
            // written.
            H5RawDataTypes.InfoFrame.DefaultAdcBits = defaultAdcBits;
            for (int i = 0; i < entityList.Count; i++)
            {
                H5RawDataTypes.InfoFrame.WriteToMemoryStream(binaryWriter, infoFrameItems.GetItem(entityList[i]), i);
            }

            var data = stream.ToArray();
            H5D.write(infoFrameDataSetId, infoFrameType, new H5Array<byte>(data));

            H5D.close(infoFrameDataSetId);
            H5S.close(infoFrameDataSpaceId);
            H5T.close(infoFrameType);
        }

        /// <summary>
        /// Unfolds the sensor conversion factor matrix in column-major order into a flat array and
        /// stores it with the frame's Height x Width shape.
        /// </summary>
        private void AddInfoFrameConversionFactorMatrices(H5GroupId groupId, int entityId,
            StreamItems<InfoFrame> infoFrameItems)
        {
            var infoFrame = infoFrameItems.GetItem(entityId);

            var unfoldedMatrixConversionFactors =
                MatrixOperations.UnfoldMatrixToArray(infoFrame.SensorConversionFactors,
                    MatrixOperations.MatrixStoragePolicy.ColumnMajor);

            H5Utils.WriteArray(groupId, "ConversionFactors", new long[] { infoFrame.Frame.Height, infoFrame.Frame.Width }, unfoldedMatrixConversionFactors);
        }

        /// <summary>
        /// Reads every frame of one entity as Int16 and stacks the frames along the third axis of a
        /// rows x columns x frames dataset, flushing bufferSize frames at a time. Unlike the analog
        /// writer, this method rejects an unknown size of -1.
        /// </summary>
        private ResultTuple AddDataFrameStream(H5GroupId groupId, int recordingId,
            int entityId, InfoStreamFrame infoStreamFrame, Func<Guid, int, long> getSizeOfStreamEntity)
        {
            var infoFrame = infoStreamFrame.Entities.GetItem(entityId);
            int rows = infoFrame.Frame.Height;
            int columns = infoFrame.Frame.Width;

            long entitySize = getSizeOfStreamEntity(infoStreamFrame.Stream, entityId);
            if (entitySize < 1)
                return ResultTuple.CreateFailTuple("Could not get entity size of stream " + infoStreamFrame.Label);

            // Each frame sample is a 2-byte Int16, hence the element size.
            int slabSize = EstimateOptimalChunkSize(new long[] { rows, columns }, entitySize, 2);

            const int hyperSlabs = 1000;

            // Example: with 5000 frames, the buffer holds 1000 frames per flush; with a frame
            // count of 1000 or less, it holds slabSize frames.
            int bufferSize = hyperSlabs < entitySize ? hyperSlabs : slabSize;

            var analogStreamDatasetLastTimeStampIndexData = new List<long[]>();

            long actIndexOffset = 0;
            long actTimeStamp = -1;

            rawDataReader.SetReaderPosition(recordingId, infoStreamFrame.Stream);

            using (var frameDataSet = new Hyperslab3DimDataSet<Int16>(groupId, "FrameData", rows, columns, bufferSize, slabSize, DataFilterPipeline))
            {
                DataChunk<Int16> actDataChunk = null;
                var slabBuffer = new List<Int16[]>();

                if (bufferSize > 0)
                {
                    do
                    {
                        for (int i = 0; i < bufferSize; i++)
                        {
                            // Each read returns one DataChunk whose Data is a whole frame, so the
                            // timestamp table below counts frames, not samples.
                            actDataChunk = rawDataReader.ReadNextFrame<Int16>(infoStreamFrame.Stream, entityId, 2);
                            slabBuffer.Add(actDataChunk.Data);

                            if (analogStreamDatasetLastTimeStampIndexData.Count == 0)
                                analogStreamDatasetLastTimeStampIndexData.Add(new long[] { actDataChunk.TimeStamp, actIndexOffset, -1 });
                            else if (actDataChunk.TimeStamp > actTimeStamp)
                            {
                                analogStreamDatasetLastTimeStampIndexData.Last()[2] = actIndexOffset - 1;
                                analogStreamDatasetLastTimeStampIndexData.Add(new long[] { actDataChunk.TimeStamp, actIndexOffset, -1 });
                            }

                            actIndexOffset++;
                            // Consecutive frames are expected exactly one Tick apart. A later
                            // timestamp opens a new row in the table, as in the analog writer.
                            actTimeStamp = actDataChunk.TimeStamp + infoFrame.Tick;
                            // Stopping at the Last frame can leave slabBuffer shorter than
                            // bufferSize; the resize below handles that case.
                            if (actDataChunk.Last) break;
                        }

                        //hot fix for the issue that the last slab (with not all frames filled) cannot be written with correct number of features
                        if (slabBuffer.Count < bufferSize)
                        {
                            frameDataSet.ChangeStructureToNewNumberOfZValues(slabBuffer.Count, false);
                        }

                        for (int i = 0; i < slabBuffer.Count; i++)
                        {
                            // Each buffered frame goes to its own z index in the order it was
                            // read.
                            frameDataSet.AddFrameToBufferZColumnMajor(i, slabBuffer[i]);
                        }

                        frameDataSet.FlushBufferToFile();
                        // Clearing the buffer makes the next round's z indexes start at 0 again.
                        slabBuffer.Clear();
                    } while (!actDataChunk.Last);
                }
                analogStreamDatasetLastTimeStampIndexData.Last()[2] = actIndexOffset - 1;

                long[] analogStreamDatasetLastTimeStampIndexValues = new long[3 * analogStreamDatasetLastTimeStampIndexData.Count];
                for (int i = 0; i < analogStreamDatasetLastTimeStampIndexData.Count; i++)
                {
                    analogStreamDatasetLastTimeStampIndexData[i].CopyTo(analogStreamDatasetLastTimeStampIndexValues, i * 3);
                }

                Action<H5ObjectWithAttributes> addAttributes =
                    attrObjId =>
                    {
                        H5Utils.WriteStringAttribute(attrObjId, "Column-0", "FirstTimeStamp");
                        H5Utils.WriteStringAttribute(attrObjId, "Column-1", "FirstIndex");
                        H5Utils.WriteStringAttribute(attrObjId, "Column-2", "LastIndex");
                    };

                // The chunk size of the frame timestamp table is raised to at least 1000, as for
                // analog streams.
                int timeStampDataChunkSize = EstimateOptimalChunkSize(new long[] { 3 }, analogStreamDatasetLastTimeStampIndexData.Count, 8);
                timeStampDataChunkSize = timeStampDataChunkSize < 1000 ? 1000 : timeStampDataChunkSize;

                H5Utils.WriteArray(groupId, "FrameDataTimeStamps", new long[] { analogStreamDatasetLastTimeStampIndexData.Count, 3 }, analogStreamDatasetLastTimeStampIndexValues, this.DataFilterPipeline, timeStampDataChunkSize, 0, addAttributes);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Writes InfoEvent and one EventEntity_&lt;id&gt; dataset per entity. Once entities exist,
        /// it returns OK; exceptions from the writers are not caught here and reach the caller of
        /// ConvertData.
        /// </summary>
        private ResultTuple AddEventStream(H5GroupId groupId, int recordingID,
            InfoStreamBase infoStream, Func<Guid, int, long> getSizeOfStreamEntity, List<string> serials)
        {
            ResultTuple resultTuple;

            var infoStreamEvent = infoStream as InfoStreamEvent;
            if (infoStreamEvent == null)
                return ResultTuple.CreateFailTuple("Wrong InfoStream type: InfoStreamEvent");

            H5Utils.WriteStringAttribute(groupId, "DataSubType", infoStreamEvent.DataSubType.ToString());

            var entityIDs = infoStreamEvent.Entities.GetIDs();

            if (entityIDs.Count == 0)
            {
                resultTuple = ResultTuple.CreateFailTuple(string.Format("No entities found for EventStream {0} {1} {2}",
                    infoStreamEvent.Name, infoStreamEvent.StreamType, infoStreamEvent.DataSubType));
            }
            else
            {
                AddInfoEvent(groupId, entityIDs, infoStreamEvent.Entities, serials);
                AddDataEventStream(groupId, recordingID, entityIDs, infoStreamEvent,
                    getSizeOfStreamEntity);
                resultTuple = ResultTuple.CreateOkTuple();
            }

            return resultTuple;
        }

        /// <summary>
        /// Builds the InfoEvent compound dataset, one row per entity in list order. Each row's
        /// serial comes from the GroupID of the event's first source channel, so with serials every
        /// event needs at least one source channel.
        /// </summary>
        private void AddInfoEvent(H5GroupId groupId, IReadOnlyList<int> entityList,
            StreamItems<InfoEvent> infoEventItems, List<string> serials)
        {
            var infoEventType = H5RawDataTypes.InfoEvent.GetMemoryType();
            var infoEventDataSpaceId = H5S.create_simple(1, new long[] { infoEventItems.Count }); //data, dataspace size  
            var infoEventDataSetId = H5D.create(groupId, "InfoEvent", infoEventType, infoEventDataSpaceId);
            H5Utils.WriteAttributesGroup(infoEventDataSetId, "InfoVersion", new int[] { infoEventItems.GetItem(entityList.First()).Version });

            var stream = new MemoryStream();
            var binaryWriter = new BinaryWriter(stream);

            for (int i = 0; i < entityList.Count; i++)
            {
                var infoEvent = infoEventItems.GetItem(entityList[i]);
                var serial = serials != null ? serials[infoEvent.SourceChannels.First().Value.GroupID] : string.Empty;
                H5RawDataTypes.InfoEvent.WriteToMemoryStream(binaryWriter, infoEvent, serial);
            }

            var data = stream.ToArray();
            H5D.write(infoEventDataSetId, infoEventType, new H5Array<byte>(data));

            H5D.close(infoEventDataSetId);
            H5S.close(infoEventDataSpaceId);
            H5T.close(infoEventType);
        }

        /// <summary>
        /// For each entity, writes a 5-row dataset named EventEntity_&lt;entity ID&gt; with one
        /// column per event: timestamp, duration and up to three info values. Entities of size 0
        /// are skipped with a warning. An unknown size of -1 is only logged and still goes through
        /// the chunk estimator.
        /// </summary>
        private void AddDataEventStream(H5GroupId groupId, int recordingId,
            IReadOnlyList<int> entityList, InfoStreamEvent infoStreamEvent, Func<Guid, int, long> getSizeOfStreamEntity)
        {
            DataEvent<int> actDataEvent = null;

            for (int n = 0; n < entityList.Count; n++)
            {
                var entitySize = getSizeOfStreamEntity(infoStreamEvent.Stream, entityList[n]);

                if (entitySize == 0)
                {
                    Trace.TraceWarning("Entity size of stream " + infoStreamEvent.Label + " is 0");
                    continue;
                }

                if (entitySize == -1)
                {
                    Trace.TraceWarning("Entity size of stream " + infoStreamEvent.Label + " is -1");
                }

                var eventArrayDatasetName = "EventEntity_" + entityList[n];

                rawDataReader.SetReaderPosition(recordingId, infoStreamEvent.Stream, entityList[n]);

                int columns = 5;
                // Each event takes five long values, hence the five rows and 8-byte elements.
                int chunkSize = EstimateOptimalChunkSize(new long[] { columns }, entitySize, 8);

                // Places the reader at this entity's first event before the read loop.
                rawDataReader.SetReaderPosition(recordingId, infoStreamEvent.Stream, entityList[n]);

                // -2 marks that no event has been seen yet. The first event replaces it with its
                // first info value, or with -1 when it has none. Only this first value decides the
                // row labels below.
                int info = -2;

                int bufferSize;
                // Example: an entity with 40 events and an estimated chunk of 512 gets a buffer
                // and chunk of 40, so one flush holds all its events. An unknown size keeps the
                // estimate.
                if (entitySize != -1 && entitySize < chunkSize)
                {
                    bufferSize = (int)entitySize;
                    chunkSize = (int)entitySize;
                }
                else
                    bufferSize = chunkSize;

                using (
                    var eventEntityDataSet = new Hyperslab2DimDataSet<Int64>(groupId, eventArrayDatasetName, columns, bufferSize, chunkSize, DataFilterPipeline))
                {

                    do
                    {
                        for (int i = 0; i < bufferSize; i++)
                        {
                            actDataEvent = rawDataReader.ReadNextEvent<int>(infoStreamEvent.Stream, entityList[n], 4);

                            // A null read means the entity has no more events. A partly filled
                            // buffer is shrunk to the i events read and flushed; a null at i = 0
                            // flushes nothing.
                            if (actDataEvent == null)
                            {
                                if (i > 0)
                                {
                                    eventEntityDataSet.ChangeStructureToNewNumberOfColumns(i, true);
                                    eventEntityDataSet.FlushBufferToFile();
                                }

                                break;
                            }

                            if (info == -2)
                            {
                                if (actDataEvent.Info == null || actDataEvent.Info.Length == 0)
                                    info = -1;
                                else if (actDataEvent.Info.Length >= 1)
                                    info = actDataEvent.Info[0];
                            }

                            // Info arrays of up to three values are padded with -1, so rows three
                            // to five are always filled.
                            if (actDataEvent.Info == null || actDataEvent.Info.Length == 0)
                            {
                                eventEntityDataSet.WriteToBufferCol(i, new long[] { actDataEvent.TimeStamp, actDataEvent.Duration, -1, -1, -1 });
                            }
                            else if (actDataEvent.Info.Length == 1)
                            {
                                eventEntityDataSet.WriteToBufferCol(i, new long[] { actDataEvent.TimeStamp, actDataEvent.Duration, actDataEvent.Info[0], -1, -1 });
                            }
                            else if (actDataEvent.Info.Length == 2)
                            {
                                eventEntityDataSet.WriteToBufferCol(i, new long[] { actDataEvent.TimeStamp, actDataEvent.Duration, actDataEvent.Info[0], actDataEvent.Info[1], -1 });
                            }
                            else if (actDataEvent.Info.Length == 3)
                            {
                                eventEntityDataSet.WriteToBufferCol(i, new long[] { actDataEvent.TimeStamp, actDataEvent.Duration, actDataEvent.Info[0], actDataEvent.Info[1], actDataEvent.Info[2] });
                            }
                            else if (actDataEvent.Info.Length == 4)
                            {
                                eventEntityDataSet.WriteToBufferCol(i, new long[] { actDataEvent.TimeStamp, actDataEvent.Duration, actDataEvent.Info[0], actDataEvent.Info[1], actDataEvent.Info[2] });
                            }

                        }

                        // A full buffer is flushed here. After a null read, the flush either
                        // already happened above or nothing was left to write.
                        if (actDataEvent != null)
                            eventEntityDataSet.FlushBufferToFile();

                    } while (actDataEvent != null && !actDataEvent.Last);

                    eventEntityDataSet.AddAttribute("FirstRow", "Timestamp");
                    eventEntityDataSet.AddAttribute("SecondRow", "Duration");

                    // When the first event's info value is 1, rows three to five are labeled as
                    // info type, trial number and stimulus number. Otherwise, rows four and five
                    // are marked N/A.
                    if (info == 1)
                    {
                        eventEntityDataSet.AddAttribute("ThirdRow", "Info Type");
                        eventEntityDataSet.AddAttribute("FourthRow", "TrialNumber");
                        eventEntityDataSet.AddAttribute("FifthRow", "StimulusNumber");
                    }
                    else
                    {
                        eventEntityDataSet.AddAttribute("ThirdRow", "Info Type");
                        eventEntityDataSet.AddAttribute("FourthRow", "N/A");
                        eventEntityDataSet.AddAttribute("FifthRow", "N/A");
                    }
                }
            }
        }

        /// <summary>
        /// Writes InfoSegment and SourceInfoChannel for one segment stream. It then writes averages
        /// for the Average subtype and segment cutouts for Spike and EntityUnits. Any other subtype
        /// is reported as unknown after the info tables are written. Exceptions inside become a
        /// fail tuple that names the label.
        /// </summary>
        private ResultTuple AddSegmentStream(H5GroupId groupId, int recordingID,
            InfoStreamBase infoStream, Func<Guid, int, long> getSizeOfStreamEntity, List<string> serials)
        {
            ResultTuple resultTupel;

            var infoStreamSegment = infoStream as InfoStreamSegment;
            if (infoStreamSegment == null)
                return ResultTuple.CreateFailTuple("Wrong InfoStream type: InfoStreamSegment");

            H5Utils.WriteStringAttribute(groupId, "DataSubType", infoStreamSegment.DataSubType.ToString());

            var entityIDs = infoStreamSegment.Entities.GetIDs();

            if (entityIDs.Count == 0)
            {
                resultTupel = ResultTuple.CreateFailTuple(string.Format("No entities found for SegmentStream {0} {1} {2}",
                    infoStreamSegment.Name, infoStreamSegment.StreamType, infoStreamSegment.DataSubType));
            }
            else
            {
                try
                {
                    // Only EntityUnits needs the unit directory. Building it reads every segment
                    // of every entity once, before the info table, because that table then has one
                    // row per entity and unit.
                    var entityUnitsDirectory = infoStreamSegment.DataSubType == enSegmentSubType.EntityUnits ?
                        GetEntityUnitsDirectory(rawDataReader, recordingID, entityIDs, infoStreamSegment) :
                        null;

                    AddInfoSegment(groupId, entityIDs,
                        infoStreamSegment.Entities, entityUnitsDirectory, serials);

                    if (infoStreamSegment.DataSubType == enSegmentSubType.Average)
                    {
                        AddDataAverageStream(groupId, recordingID, entityIDs,
                            infoStreamSegment, getSizeOfStreamEntity);
                        resultTupel = ResultTuple.CreateOkTuple();
                    }
                    else if (infoStreamSegment.DataSubType == enSegmentSubType.Spike ||
                             infoStreamSegment.DataSubType == enSegmentSubType.EntityUnits)
                    {
                        AddDataSegmentStream(groupId, recordingID, entityIDs,
                            infoStreamSegment, getSizeOfStreamEntity, entityUnitsDirectory);
                        resultTupel = ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        resultTupel = ResultTuple.CreateFailTuple(string.Format("Unknown DataSubType {0} found for SegmentStream {1}",
                            infoStreamSegment.DataSubType, infoStreamSegment.Label));
                    }
                }
                catch (Exception ex)
                {
                    resultTupel = ResultTuple.CreateFailTuple("Error in segment stream: " + infoStreamSegment.Label + ". " + ex.Message);
                }
            }
            return resultTupel;
        }

        /// <summary>
        /// Writes InfoSegment with one row per entity, or with one row per entity and unit when a
        /// directory is given, using the memory type that includes the unit. Example: the directory
        /// {3: {1: 10, 2: 4}, 7: {-1: 0}} gives three rows numbered 0, 1 and 2. The source channels
        /// of all segments are collected, keeping the first one seen for each channel ID, and are
        /// written afterwards as SourceInfoChannel.
        /// </summary>
        private void AddInfoSegment(H5GroupId groupId, IReadOnlyList<int> entityList,
            StreamItems<InfoSegment> infoSegmentItems, Dictionary<int, SortedDictionary<int, int>> entityUnitsDirectory, List<string> serials)
        {
            int sizeOfInfoSegment = entityUnitsDirectory != null ?
                entityUnitsDirectory.Values.Sum(sortedDictionary => sortedDictionary.Keys.Count)
                : infoSegmentItems.Count;

            var infoSegmentType = entityUnitsDirectory != null ?
                H5RawDataTypes.InfoSegment.GetMemoryTypeWithUnit()
                : H5RawDataTypes.InfoSegment.GetMemoryType();

            var infoSegmentDataSpaceId = H5S.create_simple(1,
                new long[] { sizeOfInfoSegment }); //data, dataspace size  
            var infoSegmentDataSetId = H5D.create(groupId, "InfoSegment", infoSegmentType, infoSegmentDataSpaceId);
            H5Utils.WriteAttributesGroup(infoSegmentDataSetId, "InfoVersion", new int[] { infoSegmentItems.GetItem(entityList.First()).Version });

            var stream = new MemoryStream();
            var binaryWriter = new BinaryWriter(stream);

            var sourceChannelsInfos = new Dictionary<int, InfoChannel>();

            int i = 0;
            foreach (int entity in entityList)
            {
                var infoSegment = infoSegmentItems.GetItem(entity);

                foreach (var channelInfo in infoSegment.SourceChannels.Values)
                {
                    if (!sourceChannelsInfos.ContainsKey(channelInfo.ID))
                        sourceChannelsInfos[channelInfo.ID] = channelInfo;
                }

                // serials is indexed by the segment's GroupID. Without serials, the serial is an
                // empty string.
                var sourceChannelIDAnalogStreamSerial = serials != null ? serials[infoSegment.GroupID] : String.Empty;

                if (entityUnitsDirectory != null)
                {
                    foreach (int unit in entityUnitsDirectory[entity].Keys)
                    {
                        H5RawDataTypes.InfoSegment.WriteToMemoryStream(binaryWriter, infoSegment, i, unit, sourceChannelIDAnalogStreamSerial);
                        i++;
                    }
                }
                else
                {
                    // Without a directory, the row index and unit are both passed as null.
                    H5RawDataTypes.InfoSegment.WriteToMemoryStream(binaryWriter, infoSegment, null, null, sourceChannelIDAnalogStreamSerial);
                }
            }

            var data = stream.ToArray();
            H5D.write(infoSegmentDataSetId, infoSegmentType, new H5Array<byte>(data));

            H5D.close(infoSegmentDataSetId);
            H5S.close(infoSegmentDataSpaceId);
            H5T.close(infoSegmentType);

            AddSourceInfoChannel(groupId, sourceChannelsInfos, serials);
        }

        /// <summary>
        /// Writes SourceInfoChannel in the dictionary's enumeration order. InfoVersion is taken
        /// from the first entry, so at least one source channel must exist. Each serial is looked
        /// up by the channel's GroupID.
        /// </summary>
        private void AddSourceInfoChannel(H5GroupId groupId, Dictionary<int, InfoChannel> sourceInfoChannels, List<string> serials)
        {
            var infoChannelType = H5RawDataTypes.SourceInfoChannel.GetMemoryType();
            var infoChannelDataSpaceId = H5S.create_simple(1, new long[] { sourceInfoChannels.Count }); //data, dataspace size  
            var infoChannelDataSetId = H5D.create(groupId, "SourceInfoChannel", infoChannelType, infoChannelDataSpaceId);
            H5Utils.WriteAttributesGroup(infoChannelDataSetId, "InfoVersion", new int[] { sourceInfoChannels.First().Value.Version });

            var stream = new MemoryStream();
            var binaryWriter = new BinaryWriter(stream);

            H5RawDataTypes.SourceInfoChannel.DefaultAdcBits = defaultAdcBits;
            foreach (var entity in sourceInfoChannels.Keys)
            {
                var sourceInfoChannelSerialNumber = serials != null ? serials[sourceInfoChannels[entity].GroupID] : String.Empty;
                H5RawDataTypes.SourceInfoChannel.WriteToMemoryStream(binaryWriter, sourceInfoChannels[entity], sourceInfoChannelSerialNumber);
            }

            var data = stream.ToArray();
            H5D.write(infoChannelDataSetId, infoChannelType, new H5Array<byte>(data));

            H5D.close(infoChannelDataSetId);
            H5S.close(infoChannelDataSpaceId);
            H5T.close(infoChannelType);
        }

        /// <summary>
        /// For each entity, and with a directory for each of its units, writes a
        /// SegmentData_&lt;suffix&gt; dataset of segment samples and a
        /// SegmentData_ts_&lt;suffix&gt; dataset of their timestamps. The suffix is the entity ID
        /// without a directory and the running counter n with one. n also advances for entities
        /// skipped for size 0: with entity 5 empty and entity 6 having units 1 and 2, entity 6's
        /// datasets are SegmentData_1 and SegmentData_2.
        /// </summary>
        private void AddDataSegmentStream(H5GroupId groupId, int recordingId,
            IReadOnlyList<int> entityList, InfoStreamSegment infoStreamSegment,
            Func<Guid, int, long> getSizeOfStreamEntity, Dictionary<int, SortedDictionary<int, int>> entityUnitsDirectory)
        {
            int n = 0;
            for (int entityIndex = 0; entityIndex < entityList.Count; entityIndex++)
            {
                int entity = entityList[entityIndex];
                var entitySize = getSizeOfStreamEntity(infoStreamSegment.Stream, entity);
                if (entitySize == 0)
                {
                    Trace.TraceWarning("Entity size of stream " + infoStreamSegment.Label + " is 0");
                    n++;
                    continue;
                }

                List<int> units;
                if (entityUnitsDirectory == null)
                {
                    units = new List<int> { 0 };
                }
                else
                    units = entityUnitsDirectory[entity].Keys.ToList();

                foreach (int unit in units)
                {
                    // The buffer length is the unit's segment count from the directory, or the
                    // entity size otherwise. The directory's placeholder unit -1 has a count of 0.
                    long bufferSize = entityUnitsDirectory != null ? entityUnitsDirectory[entity][unit] : entitySize;
                    // A first segment is read only to learn its shape, meaning the number of
                    // sources and the sample length. The position is reset right after it, so the
                    // write loop starts again from the first segment.
                    rawDataReader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entity);

                    var actDataSegment = rawDataReader.ReadNextSegment<int>(infoStreamSegment.Stream, entity, 4);

                    rawDataReader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entity);

                    string segmentDataSetNamePrefix = "SegmentData_";
                    string segmentDataSetNamePostfix = entityUnitsDirectory != null ? n.ToString() : entity.ToString();

                    string segmentDataSetName = segmentDataSetNamePrefix + segmentDataSetNamePostfix;
                    string segmentDataTimeStampDataSetName = segmentDataSetNamePrefix + "ts_" + segmentDataSetNamePostfix;

                    var segmentTimestamps = new List<long>();

                    // The timestamp chunk size is estimated from the segment count; the timestamp
                    // buffer is capped separately below.
                    int chunkSizeTs = EstimateOptimalChunkSize(new long[] { 1 }, bufferSize, 8);

                    // Example: a buffer size of 250 gives 250, while 5000 or an unknown -1 gives
                    // 1000.
                    int bufferSizeInt32 = bufferSize == -1 || 1000L < bufferSize ? 1000 : (int)bufferSize;

                    using (var segTimeSet = new Hyperslab1DimDataSet<long>(groupId, segmentDataTimeStampDataSetName, bufferSizeInt32, chunkSizeTs, DataFilterPipeline))
                    {
                        // Segments with more than one source channel go into a 3-D dataset, with
                        // one slice row per source in key order. A single-source segment goes into
                        // a 2-D dataset with one column per segment.
                        if (actDataSegment.Segments.Count > 1)
                        {
                            var listEntityIds = new List<int>();
                            foreach (var entityId in actDataSegment.Segments.Keys)
                            {
                                listEntityIds.Add(entityId);
                            }

                            var tempKeyValuePair = actDataSegment.Segments.First();

                            int columns = tempKeyValuePair.Value.Length;
                            int rows = listEntityIds.Count;

                            int chunkSize = EstimateOptimalChunkSize(new long[] { columns, rows }, bufferSize, 4);
                            int bufferSizeSegmentData;

                            // Example: 40 segments with an estimated chunk of 512 give a buffer
                            // and chunk of 40, while an unknown size keeps the estimate.
                            if (bufferSize != -1 && bufferSize < chunkSize)
                            {
                                bufferSizeSegmentData = (int)bufferSize;
                                chunkSize = (int)bufferSize;
                            }
                            else
                                bufferSizeSegmentData = chunkSize;

                            using (var eventEntityDataSet = new Hyperslab3DimDataSet<Int32>(groupId, segmentDataSetName, rows, columns,
                                bufferSizeSegmentData, chunkSize, DataFilterPipeline))
                            {
                                do
                                {
                                    for (int i = 0; i < bufferSizeSegmentData; i++)
                                    {
                                        // With a directory, the current unit is passed to the
                                        // reader as well. Without one, unit is 0 and is not
                                        // passed.
                                        actDataSegment = entityUnitsDirectory != null ?
                                            rawDataReader.ReadNextSegment<int>(infoStreamSegment.Stream, entity, unit, 4) :
                                            rawDataReader.ReadNextSegment<int>(infoStreamSegment.Stream, entity, 4);

                                        if (actDataSegment != null)
                                        {
                                            for (int j = 0; j < listEntityIds.Count; j++)
                                                eventEntityDataSet.AddSliceRowToBuffer(i, j, actDataSegment.Segments[listEntityIds[j]]);

                                            segmentTimestamps.Add(actDataSegment.TimeStamp);
                                            // Timestamps are written each time bufferSizeInt32 of
                                            // them have been collected; any remainder is written
                                            // after the loop.
                                            if (segmentTimestamps.Count == bufferSizeInt32)
                                            {
                                                segTimeSet.WriteToBuffer(segmentTimestamps.ToArray());
                                                segTimeSet.FlushBufferToFile();
                                                segmentTimestamps.Clear();
                                            }

                                            // Example: with a buffer of 100 and the Last segment
                                            // at i = 36, the z size is shrunk to 37, so the final
                                            // flush covers just the 37 segments read.
                                            if (actDataSegment.Last && i + 1 < bufferSizeSegmentData)
                                            {
                                                eventEntityDataSet.ChangeStructureToNewNumberOfZValues(i + 1, true);
                                                break;
                                            }
                                        }
                                    }
                                    eventEntityDataSet.FlushBufferToFile();
                                } while (actDataSegment != null && !actDataSegment.Last);

                                // Records which source channel each slice row belongs to, in the
                                // same key order used when filling the rows.
                                eventEntityDataSet.AddAttribute("SourceChannelID", listEntityIds.ToArray());
                            }
                        }
                        else
                        {
                            // Single-source path: the only key is both the sample source and the
                            // SourceChannelID attribute.
                            var currentKey = actDataSegment.Segments.Keys.First();

                            int columns = actDataSegment.Segments[currentKey].Length;
                            int rows = 1;

                            // The chunk shape covers one segment's samples.
                            int chunkSize = EstimateOptimalChunkSize(new long[] { columns }, bufferSize, 4);

                            int bufferSizeSegmentData;
                            if (bufferSize != -1 && bufferSize < chunkSize)
                            {
                                bufferSizeSegmentData = (int)bufferSize;
                                chunkSize = (int)bufferSize;
                            }
                            else
                                bufferSizeSegmentData = chunkSize;

                            using (var eventEntityDataSet = new Hyperslab2DimDataSet<Int32>(groupId, segmentDataSetName, columns,
                                bufferSizeSegmentData, chunkSize, DataFilterPipeline))
                            {
                                do
                                {
                                    for (int i = 0; i < bufferSizeSegmentData; i++)
                                    {
                                        actDataSegment = entityUnitsDirectory != null ?
                                            rawDataReader.ReadNextSegment<int>(infoStreamSegment.Stream, entity, unit, 4)
                                            : rawDataReader.ReadNextSegment<int>(infoStreamSegment.Stream, entity, 4);

                                        if (actDataSegment != null)
                                        {
                                            eventEntityDataSet.WriteToBufferCol(i, actDataSegment.Segments[currentKey]);
                                            segmentTimestamps.Add(actDataSegment.TimeStamp);
                                            if (segmentTimestamps.Count == bufferSizeInt32)
                                            {
                                                segTimeSet.WriteToBuffer(segmentTimestamps.ToArray());
                                                segTimeSet.FlushBufferToFile();
                                                segmentTimestamps.Clear();
                                            }

                                            // Example: with a buffer of 100 and the Last segment
                                            // at i = 9, the column count is shrunk to 10 before
                                            // the final flush.
                                            if (actDataSegment.Last && i + 1 < bufferSizeSegmentData)
                                            {
                                                eventEntityDataSet.ChangeStructureToNewNumberOfColumns(i + 1, true);
                                                break;
                                            }
                                        }
                                    }
                                    eventEntityDataSet.FlushBufferToFile();
                                } while (actDataSegment != null && !actDataSegment.Last);

                                eventEntityDataSet.AddAttribute("SourceChannelID", currentKey);
                            }
                        }
                        

                        // Writes any leftover timestamps, first shrinking the dataset length to
                        // their count when it is smaller. Example: 2350 timestamps with a buffer
                        // of 1000 are written as 1000, 1000 and a final 350.
                        if (segmentTimestamps.Count > 0)
                        {
                            if (segmentTimestamps.Count < segTimeSet.Length)
                                segTimeSet.ChangeStructureToNewLength(segmentTimestamps.Count, false);
                            segTimeSet.WriteToBuffer(segmentTimestamps.ToArray());
                            segTimeSet.FlushBufferToFile();
                            segmentTimestamps.Clear();
                        }
                    }
                    // n advances once per written unit, or once per entity without a directory,
                    // which keeps the dataset suffixes unique when a directory is used.
                    n++;
                }
            }
        }

        /// <summary>
        /// Creates a directory how the different segment data sets must be organized in the sub groups.
        /// </summary>
        public static Dictionary<int, SortedDictionary<int, int>> GetEntityUnitsDirectory(
            IRawDataReader rawDataReader, int recordingId
            , IReadOnlyList<int> entityList, InfoStreamSegment infoStreamSegment)
        {
            // Reads every segment of each entity once and counts the segments per Tag, which
            // serves as the unit. Example: tags 2, 2 and 5 give {2: 2, 5: 1}. The reader is left
            // past the last entity's segments, so callers must reposition it before reading data.
            var entityUnitsDirectory = new Dictionary<int, SortedDictionary<int, int>>();

            foreach (int entity in entityList)
            {
                entityUnitsDirectory.Add(entity, new SortedDictionary<int, int>());
                rawDataReader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entity);
                DataSegment<int> actSegment;
                do
                {
                    actSegment = rawDataReader.ReadNextSegment<int>(infoStreamSegment.Stream, entity, 4);
                    if (actSegment != null)
                    {
                        if (!entityUnitsDirectory.ContainsKey(entity))
                            entityUnitsDirectory[entity] = new SortedDictionary<int, int>();

                        if (!entityUnitsDirectory[entity].Keys.Contains(actSegment.Tag))
                            entityUnitsDirectory[entity][actSegment.Tag] = 1;
                        else
                            entityUnitsDirectory[entity][actSegment.Tag]++;
                    }
                } while (actSegment != null && !actSegment.Last);

                // An entity with no segments gets the single entry {-1: 0}, so it still has one
                // unit and one InfoSegment row.
                if (!entityUnitsDirectory[entity].Any())
                    entityUnitsDirectory[entity][-1] = 0;

            }
            return entityUnitsDirectory;
        }

        /// <summary>
        /// For each non-empty entity, writes AverageData_&lt;id&gt;, a 2 x samples x N cube with
        /// mean and standard deviation slices. It also writes AverageData_Range_&lt;id&gt;, a 3-row
        /// table holding each average's interval start, interval end and sample count. The first
        /// average is read only to learn the sample count, and the reader is then repositioned.
        /// </summary>
        private void AddDataAverageStream(H5GroupId groupId, int recordingId,
            IReadOnlyList<int> entityList, InfoStreamSegment infoStreamSegment,
            Func<Guid, int, long> getSizeOfStreamEntity)
        {
            for (int n = 0; n < entityList.Count; n++)
            {
                var entitySize = getSizeOfStreamEntity(infoStreamSegment.Stream, entityList[n]);
                if (entitySize == 0)
                {
                    Trace.TraceWarning("Entity size of stream " + infoStreamSegment.Label + " is 0");
                    continue;
                }

                rawDataReader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entityList[n]);
                var actData = rawDataReader.ReadNextAverage<int>(infoStreamSegment.Stream, entityList[n], 4);
                rawDataReader.SetReaderPosition(recordingId, infoStreamSegment.Stream, entityList[n]);

                string averageDataSetName = "AverageData_" + entityList[n];
                string averageDataTimeStampDataSetName = "AverageData_Range_" + entityList[n];

                // Example: 30 averages with an estimated chunk of 512 give a buffer and chunk of
                // 30, while an unknown size of -1 keeps the estimate.
                int chunkSize = EstimateOptimalChunkSize(new long[] { 3 }, entitySize, 8);
                int bufferSize;
                if (entitySize != -1 && entitySize < chunkSize)
                {
                    bufferSize = (int)entitySize;
                    chunkSize = (int)entitySize;
                }
                else
                    bufferSize = chunkSize;

                using (var averageDataTimeStampSet = new Hyperslab2DimDataSet<Int64>(
                    groupId, averageDataTimeStampDataSetName, 3, bufferSize, chunkSize, DataFilterPipeline))
                {
                    // With an empty Mean array, no data cube is created and no averages are read.
                    // The range dataset still gets its row labels.
                    if (actData.Mean.Length > 0)
                    {
                        int columns = actData.Mean.Length;
                        int rows = 2;
                        // The chunk shape covers both slices, mean and standard deviation, across
                        // all samples of one average.
                        int chunkSizeData = EstimateOptimalChunkSize(new long[] { rows, columns }, entitySize, 4);
                        int bufferSizeAveragedData;
                        if (entitySize != -1 && entitySize < chunkSizeData)
                        {
                            bufferSizeAveragedData = (int)entitySize;
                            chunkSizeData = (int)entitySize;
                        }
                        else
                            bufferSizeAveragedData = chunkSizeData;

                        using (var averageDataSet = new Hyperslab3DimDataSet<int>(groupId, averageDataSetName,
                            rows, columns, bufferSizeAveragedData, chunkSizeData, DataFilterPipeline))
                        {
                            do
                            {
                                for (int i = 0; i < bufferSizeAveragedData; i++)
                                {
                                    actData = rawDataReader.ReadNextAverage<int>(infoStreamSegment.Stream, entityList[n], 4);

                                    if (actData != null)
                                    {
                                        averageDataSet.AddSliceRowToBuffer(i, 0, actData.Mean);
                                        averageDataSet.AddSliceRowToBuffer(i, 1, actData.StdDev);
                                        averageDataTimeStampSet.AppendToBufferCol(new long[] { actData.From, actData.To, actData.Samples }, true);

                                        // Example: with a buffer of 50 and the Last average at i =
                                        // 4, the z size is shrunk to 5 before the final flush.
                                        if (actData.Last && i + 1 < bufferSizeAveragedData)
                                        {
                                            averageDataSet.ChangeStructureToNewNumberOfZValues(i + 1, true);
                                            break;
                                        }
                                    }
                                }
                                averageDataSet.FlushBufferToFile();
                            } while (actData != null && !actData.Last);

                            averageDataSet.AddAttribute("FirstRow", "Mean");
                            averageDataSet.AddAttribute("SecondRow", "StdDev");
                        }
                    }
                    averageDataTimeStampSet.AddAttribute("FirstRow", "IntervalStartTs");
                    averageDataTimeStampSet.AddAttribute("SecondRow", "IntervalEndTs");
                    averageDataTimeStampSet.AddAttribute("ThirdRow", "AverageSampleCount");
                }
            }
        }

        /// <summary>
        /// Writes InfoTimeStamp and one TimeStampEntity_&lt;id&gt; dataset per entity. Once
        /// entities exist, it returns OK; exceptions from the writers are not caught here.
        /// </summary>
        private ResultTuple AddTimeStampStream(H5GroupId groupId, int recordingID,
            InfoStreamBase infoStream, Func<Guid, int, long> getSizeOfStreamEntity, List<string> serials)
        {
            ResultTuple resultTupel;
            var infoStreamTimeStamp = infoStream as InfoStreamTimeStamp;
            if (infoStreamTimeStamp == null)
                return ResultTuple.CreateFailTuple("Wrong InfoStream type: InfoStreamTimeStamp");

            H5Utils.WriteStringAttribute(groupId, "DataSubType", infoStreamTimeStamp.DataSubType.ToString());

            var entityIDs = infoStreamTimeStamp.Entities.GetIDs();

            if (entityIDs.Count == 0)
            {
                resultTupel = ResultTuple.CreateFailTuple(string.Format("No entities found for AnalogStream {0} {1} {2}",
                    infoStreamTimeStamp.Name, infoStreamTimeStamp.StreamType, infoStreamTimeStamp.DataSubType));
            }
            else
            {
                AddInfoTimeStamp(groupId, entityIDs, infoStreamTimeStamp.Entities, serials);
                AddDataTimeStampStream(groupId, recordingID, entityIDs, infoStreamTimeStamp,
                    getSizeOfStreamEntity);
                resultTupel = ResultTuple.CreateOkTuple();
            }
            return resultTupel;
        }

        /// <summary>
        /// Builds the InfoTimeStamp compound dataset, one row per entity in list order. Each serial
        /// is looked up by the entity's GroupID, and InfoVersion is taken from the first entity.
        /// </summary>
        private void AddInfoTimeStamp(H5GroupId groupId, IReadOnlyList<int> entityList,
            StreamItems<InfoTimeStamp> infoTimeStampItems, List<string> serials)
        {
            var infoTimeStampType = H5RawDataTypes.InfoTimeStamp.GetMemoryType();
            var infoTimeStampDataSpaceId = H5S.create_simple(1, new long[] { infoTimeStampItems.Count }); //data, dataspace size  
            var infoTimeStampDataSetId = H5D.create(groupId, "InfoTimeStamp", infoTimeStampType, infoTimeStampDataSpaceId);
            H5Utils.WriteAttributesGroup(infoTimeStampDataSetId, "InfoVersion", new int[] { infoTimeStampItems.GetItem(entityList.First()).Version });

            var stream = new MemoryStream();
            var binaryWriter = new BinaryWriter(stream);

            for (int i = 0; i < entityList.Count; i++)
            {
                var infoTimeStamp = infoTimeStampItems.GetItem(entityList[i]);
                var timeStampSerial = serials != null ? serials[infoTimeStamp.GroupID] : string.Empty;
                H5RawDataTypes.InfoTimeStamp.WriteToMemoryStream(binaryWriter, infoTimeStamp, timeStampSerial);
            }

            var data = stream.ToArray();
            H5D.write(infoTimeStampDataSetId, infoTimeStampType, new H5Array<byte>(data));

            H5D.close(infoTimeStampDataSetId);
            H5S.close(infoTimeStampDataSpaceId);
            H5T.close(infoTimeStampType);
        }

        /// <summary>
        /// Collects the timestamps of each non-empty entity from reads of varying length and writes
        /// them in blocks of exactly bufferSize into a 1-D dataset.
        /// </summary>
        private void AddDataTimeStampStream(H5GroupId groupId, int recordingId,
            IReadOnlyList<int> entityList, InfoStreamTimeStamp infoStreamTimeStamp, Func<Guid, int, long> getSizeOfStreamEntity)
        {
            for (int i = 0; i < entityList.Count; i++)
            {
                var entitySize = getSizeOfStreamEntity(infoStreamTimeStamp.Stream, entityList[i]);

                if (entitySize == 0)
                {
                    Trace.TraceWarning("Entity size of stream " + infoStreamTimeStamp.Label + " is 0");
                    continue;
                }

                var dataSetName = "TimeStampEntity_" + entityList[i];

                rawDataReader.SetReaderPosition(recordingId, infoStreamTimeStamp.Stream, entityList[i]);

                // One 8-byte long per timestamp, estimated over the entity size.
                var chunkSize = EstimateOptimalChunkSize(new long[] { 1 }, entitySize, 8);

                // Timestamp buffers hold at most 1000 values, or the entity size when smaller and
                // known (not -1).
                int bufferSize = entitySize == -1 || 1000L < entitySize ? 1000 : (int)entitySize;

                var timeStamps = new List<long>();
                using (var eventEntityDataSet = new Hyperslab1DimDataSet<Int64>(groupId, dataSetName, bufferSize, chunkSize, DataFilterPipeline))
                {
                    DataTimeStamp actData;
                    do
                    {
                        actData = rawDataReader.ReadNextTimeStamp(infoStreamTimeStamp.Stream, entityList[i]);

                        if (actData != null)
                        {
                            // Each read can carry several timestamps; only their Timestamp values
                            // are kept.
                            timeStamps.AddRange(actData.TimeStamps.Select(tmst => tmst.Timestamp).ToList());
                            // Example with bufferSize 1000: reads of 600 leave 600 pending, then
                            // 1200, which writes 1000 and keeps 200. The test is strictly greater,
                            // so exactly 1000 pending values wait for the next read or for the
                            // final write.
                            while (timeStamps.Count > bufferSize)
                            {
                                eventEntityDataSet.WriteToBuffer(timeStamps.GetRange(0, bufferSize).ToArray());
                                eventEntityDataSet.FlushBufferToFile();
                                timeStamps.RemoveRange(0, bufferSize);
                            }
                        }
                    } while (actData != null && !actData.Last);

                    if (timeStamps.Count > 0)
                    {
                        // The final block is written after shrinking the dataset length to the
                        // remaining count when it is smaller, for example 200.
                        if (timeStamps.Count < eventEntityDataSet.Length)
                            eventEntityDataSet.ChangeStructureToNewLength(timeStamps.Count, false);
                        eventEntityDataSet.WriteToBuffer(timeStamps.ToArray());
                        eventEntityDataSet.FlushBufferToFile();
                        timeStamps.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Creates /Experiment with recorder attributes, an MEA subgroup describing the electrode
        /// layout, and an empty DAQ subgroup. An HDFException is printed to the console and not
        /// rethrown, so the caller receives no failure; other exception types propagate.
        /// </summary>
        public void WriteSettings(McSuiteSessionSettings mcSuiteSessionSettings)
        {
            try
            {
                var experimentGroupId = H5G.create(fileId, "/Experiment");
                {
                    H5Utils.WriteStringAttribute(experimentGroupId, "ProgramName", "Multichannel Suite");
                    H5Utils.WriteStringAttribute(experimentGroupId, "ProgramVersion", mcSuiteSessionSettings.StreamSettings.RecorderDataFileSettings.SwVersion);
                    // Recorder start and stop times are formatted with the invariant culture, so
                    // the strings do not depend on the machine's locale.
                    H5Utils.WriteStringAttribute(experimentGroupId, "DateTimeRecorderStart", mcSuiteSessionSettings.StreamSettings.RecorderDataFileSettings.DateTimeRecorderStart.ToString(CultureInfo.InvariantCulture));
                    H5Utils.WriteStringAttribute(experimentGroupId, "DateTimeRecorderStop", mcSuiteSessionSettings.StreamSettings.RecorderDataFileSettings.DateTimeRecorderStop.ToString(CultureInfo.InvariantCulture));
                }

                var meaGroupId = H5G.create(experimentGroupId, "MEA");
                {
                    H5Utils.WriteStringAttribute(meaGroupId, "MEA-Name", mcSuiteSessionSettings.StreamSettings.GetElectrodeMeaLayout().MeaName);
                    // SubMEA holds the name of array 0 when the layout has more than one array,
                    // and otherwise the text Single MEA.
                    H5Utils.WriteStringAttribute(meaGroupId, "SubMEA", mcSuiteSessionSettings.StreamSettings.GetElectrodeMeaLayout().GetNumberOfArrays() > 1 ? mcSuiteSessionSettings.StreamSettings.GetElectrodeMeaLayout().GetArrayNameFromArrayIndex(0) : "Single MEA");
                }

                var daqGroupId = H5G.create(experimentGroupId, "DAQ");

                H5G.close(meaGroupId);
                H5G.close(daqGroupId);
                H5G.close(experimentGroupId);
            }
            catch (HDFException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Creates /Data/Electrode with fixed attributes describing a sampled voltage signal in nV,
        /// plus a Dimension subgroup for time in ns with a SampleInterval of 0.5. It creates /Data
        /// itself, so it cannot be combined with ConvertData on the same file.
        /// </summary>
        public void WriteElectrodeData(Tuple<int, long, int[]> channelData)
        {
            var dataGroupId = H5G.create(fileId, "/Data");
            {
                var electrodeGroupId = H5G.create(dataGroupId, "Electrode");
                {
                    H5Utils.WriteStringAttribute(electrodeGroupId, "SignalType", "SampledAnalogSignal");
                    H5Utils.WriteStringAttribute(electrodeGroupId, "PhysicalQuantity", "Voltage");
                    H5Utils.WriteStringAttribute(electrodeGroupId, "Unit", "nV");

                    var dimensionGroupId = H5G.create(electrodeGroupId, "Dimension");
                    {
                        H5Utils.WriteStringAttribute(dimensionGroupId, "PhysicalQuantity", "Time");
                        H5Utils.WriteStringAttribute(dimensionGroupId, "Unit", "ns");
                        // SampleInterval is stored as a one-element double attribute, unlike the
                        // string attributes around it.
                        H5Utils.WriteAttributesGroup(dimensionGroupId, "SampleInterval", new double[] { 0.5 });
                    }
                    H5G.close(dimensionGroupId);
                }
                H5G.close(electrodeGroupId);
            }
            // Groups are closed innermost first, matching the order in which they were created.
            H5G.close(dataGroupId);
        }
    }
}
