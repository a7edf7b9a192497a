/*
 * Wraps a raw data file reader and adds extra digital event streams, one per event name read from
 * the separate event file passed to the constructor. FileOpen must run first. It opens the inner
 * Reader and takes over its headers, then builds and registers one event stream per name in
 * recording 0's header. It then loads each stream's event list, with a duration correction when
 * both trigger streams yield a timestamp. ReadNextEvent and GetEvents answer those added streams
 * from the in-memory lists, keeping a read cursor per stream. Every other call goes straight to
 * the inner reader, and before FileOpen the null fields make calls throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TormeraDataHandling;
using NorneMex.Core.Streams;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;


namespace Branelor.DataInterface {
    public class AbetEventDataReader : IRawDataReader {
        public FileHeader FileHdr { get; private set; }
        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }

        /// <summary>
        /// Builds a new list from the header keys on each access, so changing the returned list
        /// leaves RecordingHdr untouched.
        /// </summary>
        public List<int> Recordings {
            get {
                return new List<int>(RecordingHdr.Keys);
            }
        }

        private readonly string abetEventFilePath;
        private readonly Guid startTriggerGuid;
        private readonly Guid stopTriggerGuid;

        private Reader rawDataReader;
        /// <summary>
        /// Keyed by the Guid of each added stream, with an inner map from event ID to digital
        /// channel ID. ReadNextEvent and GetEvents check its keys to decide whether a stream is
        /// served from memory or by the inner reader.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, int>> mapEventIdToChannelId;
        /// <summary>
        /// Per added stream, the loaded events in list order. Item1 becomes the DataEvent timestamp
        /// and Item2 its next constructor argument.
        /// </summary>
        private Dictionary<Guid, List<Tuple<long, long>>> allAbetEvents;
        /// <summary>
        /// Index of the next element ReadNextEvent returns for each added stream. It is set to 0
        /// only in FileOpen.
        /// </summary>
        private Dictionary<Guid, int> currentReadingIndices;


        /// <summary>
        /// Forwarded as is, so the added streams are not visible through this call.
        /// </summary>
        public List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long dispatchTo,
            bool stopAtDispatchTo) {
            return rawDataReader.GetDataEvents(recording, stream, eventID, from, to, dispatchTo, stopAtDispatchTo);
        }

        public AbetEventDataReader(string abetEventFilePath, Guid startTriggerGuid, Guid stopTriggerGuid) {
            this.abetEventFilePath = abetEventFilePath;
            this.startTriggerGuid = startTriggerGuid;
            this.stopTriggerGuid = stopTriggerGuid;
        }

        public void FileOpen(string fileName) {
            rawDataReader = new Reader();

            rawDataReader.FileOpen(fileName);

            FileHdr = rawDataReader.FileHdr;
            // RecordingHdr is the inner reader's dictionary itself, so the streams AddAbetEvent
            // adds to RecordingHdr[0] change the same header object the inner reader holds.
            RecordingHdr = rawDataReader.RecordingHdr;

            AbetFileHandling abet = new AbetFileHandling(abetEventFilePath);
            List<string> tormeraEventNames = abet.GetTormeraEventNames();

            List<StreamSettings> abetChannelEventStreams = new List<StreamSettings>();
            mapEventIdToChannelId = new Dictionary<Guid, Dictionary<int, int>>();

            // The position of a name in tormeraEventNames selects both the stream Guid from
            // AbetGuidManager and, in the loading loop below, the marker index. Both loops walk
            // the same list in the same order, so stream and events stay paired.
            int channelIndex = 0;
            foreach (string eventName in tormeraEventNames) {
                StreamSettings abetChannel = CreateInfoEventForAbetEvent(channelIndex, eventName);
                abetChannelEventStreams.Add(abetChannel);
                channelIndex++;
            }

            foreach (var abetStreamEvent in abetChannelEventStreams) {
                AddAbetEvent(abetStreamEvent);
            }

            allAbetEvents = new Dictionary<Guid, List<Tuple<long, long>>>();
            // Runs before the events are loaded, because the returned flag is passed to every
            // GetAllEventsForMarkerIndex call and a correction, if any, has already been set on
            // abet by then.
            bool durationCorrectionUsed = SetDurationCorrection(abet);

            channelIndex = 0;
            foreach (StreamSettings abetStreamEvent in abetChannelEventStreams) {
                allAbetEvents[abetStreamEvent.StreamID.Guid] = abet.GetAllEventsForMarkerIndex(channelIndex, durationCorrectionUsed);
                channelIndex++;
            }

            currentReadingIndices = new Dictionary<Guid, int>();
            foreach (StreamSettings abetStreamEvent in abetChannelEventStreams) {
                currentReadingIndices[abetStreamEvent.StreamID.Guid] = 0;
            }
        }

        /// <summary>
        /// Looks only at recording 0 and only when both trigger Guids are non-empty. Each trigger
        /// must be a non-null Digital stream with at least one event. The duration is stop minus
        /// start, e.g. start 1000 and stop 61000 give 60000. If either timestamp stays at -1,
        /// nothing is set on abet and false is returned.
        /// </summary>
        private bool SetDurationCorrection(AbetFileHandling abet) {
            long startTriggerEventTimestamp = -1;
            long stopTriggerEventTimestamp = -1;

            if (startTriggerGuid!=Guid.Empty && stopTriggerGuid!=Guid.Empty) {
                foreach (var eventStream in RecordingHdr[0].EventStreams.ToList()) {
                    if (eventStream.Value != null) {
                        if (eventStream.Value.DataSubType == enEventSubType.Digital &&
                            eventStream.Key == startTriggerGuid) {
                            startTriggerEventTimestamp = GetSingleEventTime(eventStream);
                        }

                        if (eventStream.Value.DataSubType == enEventSubType.Digital &&
                            eventStream.Key == stopTriggerGuid) {
                            stopTriggerEventTimestamp = GetSingleEventTime(eventStream);
                        }
                    }
                }
            }

            if ((startTriggerEventTimestamp!=-1) && (stopTriggerEventTimestamp!=-1)) {
                long duration = stopTriggerEventTimestamp - startTriggerEventTimestamp;
                abet.SetCorrectionDuration(duration);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewinds the stream in recording 0, then tries the entity IDs in GetIDs order. It returns
        /// the timestamp of the first event of the first entity that has any, or -1 when none do.
        /// </summary>
        private long GetSingleEventTime(KeyValuePair<Guid, InfoStreamEvent> eventStream) {
            rawDataReader.SetReaderPosition(0, eventStream.Key);
            foreach (int id in eventStream.Value.Entities.GetIDs()) {
                List<DataEvent<int>> events = rawDataReader.GetEvents<int>(0, eventStream.Key, id);
                if (events.Count > 0) {
                    return events[0].TimeStamp;
                }
            }
            return -1;
        }

        /// <summary>
        /// Registers the stream, its group-0 entities and its size only in recording 0's header.
        /// Other recordings get none of the added streams.
        /// </summary>
        private void AddAbetEvent(StreamSettings streamSettings) {
            RecordingHdr[0].AddEventStream(streamSettings.StreamID.Guid, streamSettings.InfoStream.SourceStream, ((InfoStreamEvent)streamSettings.InfoStream).DataSubType, streamSettings.InfoStream.Label);
            foreach (var evt in ((InfoStreamEvent)streamSettings.InfoStream).Entities.GetItems(0)) {
                RecordingHdr[0].AddEventStreamEntity(streamSettings.StreamID.Guid, evt);
            }
            RecordingHdr[0].SetSize(streamSettings.StreamID.Guid, 0, 1);
        }

        /// <summary>
        /// Adds one InfoEvent for each channel marked Digital in the settings' state map, with IDs
        /// counting up from 0. Each event carries the event name as label and a single source
        /// channel labelled "AbetEvent". Nothing is added when the state map or layout is null.
        /// </summary>
        private StreamSettings CreateInfoEventForAbetEvent(int channelIndex, string eventName) {
            StreamSettings abet = CreateStreamSettingsForAbetEvent(channelIndex, eventName);

            if (abet.ChannelStateMap != null && abet.MeaLayout != null) {
                int eventId = 0;
                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> digitalChannelId in abet.ChannelStateMap.ChannelIDs) {
                    if (digitalChannelId.Value == ChannelStateMap.EnChannelState.Digital) {
                        InfoEvent evt = new InfoEvent {
                            Label = eventName, ID = eventId, GroupID = 0,
                            SourceChannels = {[digitalChannelId.Key] = new InfoChannel {ID = digitalChannelId.Key, Label = "AbetEvent"}}
                        };
                        ((InfoStreamEvent)abet.InfoStream).Entities.Add(evt);
                        // Relies on the empty inner map created in
                        // CreateStreamSettingsForAbetEvent. Because eventId increases after each
                        // Add, no duplicate key reaches Dictionary.Add.
                        mapEventIdToChannelId[abet.InfoStream.Stream].Add(eventId, digitalChannelId.Key);
                        eventId++;
                    }
                }
            }

            return abet;
        }

        /// <summary>
        /// Describes one raw digital event stream whose Guid comes from the channel index. It must
        /// insert the stream's map entry before CreateInfoEventForAbetEvent fills it. If two
        /// channel indexes gave the same Guid, Dictionary.Add here would throw.
        /// </summary>
        private StreamSettings CreateStreamSettingsForAbetEvent(int channelIndex, string eventName) {
            StreamSettings settings = new StreamSettings(EnStreamType.Raw, EnStreamSpecificType.Digital, "Digital Events", false);
            Guid infoEventGuid = AbetGuidManager.GetGuidForAbetChannel(channelIndex);
            settings.InfoStream = new InfoStreamEvent {Label = eventName, Stream = infoEventGuid, SourceStream = Guid.Empty, StreamType = enStreamType.EventStream};
            settings.StreamID.Guid = infoEventGuid;

            // set infostream specific values
            ((InfoStreamEvent)settings.InfoStream).DataSubType = enEventSubType.Digital;

            // add to map
            mapEventIdToChannelId.Add(settings.InfoStream.Stream, new Dictionary<int, int>());

            // The single channel ID 0 serves as both arguments of GenerateMapFromHwIDs, as the
            // entry marked Digital, and as the layout's channel list.
            List<int> channelIDs = new List<int>{0};
            settings.ChannelStateMap = new ChannelStateMap();
            settings.ChannelStateMap.GenerateMapFromHwIDs(channelIDs, channelIDs);
            channelIDs.ForEach(id => settings.ChannelStateMap.Add(id, ChannelStateMap.EnChannelState.Digital));
            settings.MeaLayout = MeaLayout.GetStandardValidLinearLayout(channelIDs, "Abet", "Single", 1);

            return settings;
        }

        /// <summary>
        /// Closes only the inner reader; the loaded event lists and cursors stay in memory until
        /// the next FileOpen replaces them.
        /// </summary>
        public void FileClose() {
            rawDataReader.FileClose();
        }

        public InfoFile GetFileInfo(string fileName) {
            return rawDataReader.GetFileInfo(fileName);
        }

        public bool SetReaderPosition(int recording, Guid stream, int id) {
            return rawDataReader.SetReaderPosition(recording, stream, id);
        }

        public bool SetReaderPosition(int recording, Guid stream) {
            return rawDataReader.SetReaderPosition(recording, stream);
        }

        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp) {
            return rawDataReader.SetReaderPosition(recording, stream, id, timeStamp);
        }

        public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp) {
            return rawDataReader.SetReaderPosition(recording, stream, channelIDs, timeStamp);
        }

        /// <summary>
        /// The forward argument is not passed on; the four-argument overload of the inner reader is
        /// used.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward) {
            return rawDataReader.SetReaderPosition(recording, stream, id, timeStamp);
        }

        public bool SetReaderPosition(int recording, Guid stream, long timeStamp) {
            return rawDataReader.SetReaderPosition(recording, stream, timeStamp);
        }

        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct {
            return rawDataReader.ReadNextAnalog<T>(stream, id, typeSize);
        }

        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct {
            return rawDataReader.ReadNextAnalogForTheSameID<T>(stream, id, typeSize);
        }

        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct {
            return rawDataReader.ReadNextFrame<T>(stream, id, typeSize);
        }

        /// <summary>
        /// For an added stream, typeSize and any reader position are ignored. The element at the
        /// cursor is returned and the cursor moves on, with last set when the index equals Count-1;
        /// e.g. with 3 events it is set on index 2. With an empty list, or after the last element,
        /// the List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct {
            if (mapEventIdToChannelId.ContainsKey(stream)) {
                int currentReadingIndex = currentReadingIndices[stream];
                var currentEvent = allAbetEvents[stream][currentReadingIndex];
                currentReadingIndices[stream]++;
                bool isLastElement = (currentReadingIndex == (allAbetEvents[stream].Count-1));
                return CreateDataEventFromMarker<T>(eventID, currentEvent, isLastElement);
            } else {
                return rawDataReader.ReadNextEvent<T>(stream, eventID, typeSize);
            }
        }

        /// <summary>
        /// Always builds a DataEvent&lt;int&gt;. The as cast yields null for any T other than int.
        /// </summary>
        private DataEvent<T> CreateDataEventFromMarker<T>(int eventID, Tuple<long, long> eventTuple, bool last) where T : struct {
            return new DataEvent<int>(eventID, eventTuple.Item1, eventTuple.Item2, last, null) as DataEvent<T>;
        }

        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct {
            return rawDataReader.ReadNextSegment<T>(stream, segmentID, typeSize);
        }

        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct {
            return rawDataReader.ReadNextSegment<T>(stream, segmentID, unit, typeSize);
        }

        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct {
            return rawDataReader.ReadSegments<T>(stream, segmentID, typeSize, numberOfSegments, forward);
        }

        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct {
            return rawDataReader.ReadNextAverage<T>(stream, averageID, typeSize);
        }

        public List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID, int typeSize, int numberOfSegments, bool forward) where T : struct {
            return rawDataReader.ReadAverages<T>(stream, averageID, typeSize, numberOfSegments, forward);
        }

        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID) {
            return rawDataReader.ReadNextTimeStamp(stream, timeStampID);
        }

        /// <summary>
        /// For an added stream, the recording argument and the read cursor are not used, and the
        /// cursor is not moved. All loaded events are returned in order, with last set only on the
        /// final one; an empty list gives an empty result.
        /// </summary>
        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct {
            if (mapEventIdToChannelId.ContainsKey(stream)) {
                List<DataEvent<T>> events = new List<DataEvent<T>>();

                int i = 0;
                int numberOfElements = allAbetEvents[stream].Count;
                foreach (Tuple<long, long> eventTuple in allAbetEvents[stream]) {
                    bool last = (i == numberOfElements - 1);

                    events.Add(CreateDataEventFromMarker<T>(eventID, eventTuple, last));
                    i++;
                }
                return events;
            } else {
                return rawDataReader.GetEvents<T>(recording, stream, eventID);
            }
        }

        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID) {
            return rawDataReader.GetTimeStamps(recording, stream, timeStampID);
        }

        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to) {
            return rawDataReader.GetTimeStamps(recording, stream, timeStampID, from, to);
        }

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct {
            return rawDataReader.GetChannelData<T>(recording, stream, channelID);
        }

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct {
            return rawDataReader.GetChannelData<T>(recording, stream, channelID, from, to);
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct {
            return rawDataReader.GetFrameData<T>(recording, stream, frameID);
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct {
            return rawDataReader.GetFrameData<T>(recording, stream, frameID, from, to);
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct {
            return rawDataReader.GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex);
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct {
            return rawDataReader.GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex, from, to);
        }

        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long dispatchTo, bool stopAtDispatchTo) {
            return rawDataReader.GetDataTimeStamp(recording, stream, timeStampID, from, to, dispatchTo, stopAtDispatchTo);
        }

        public (bool, List<DataSegment<int>>) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits) {
            return rawDataReader.GetDataSegment(recording, stream, segmentID, from, to, dispatchTo, stopAtDispatchTo, out segmentWithTimestampLargerThanToExits);
        }

        /// <summary>
        /// Callers get a null list together with true and a false flag.
        /// </summary>
        public (bool, List<DataAverage<int>>) GetDataAverage(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits) {
            // averages are not supported currently in abet files. Therefore, this implementation does nothing
            segmentWithTimestampLargerThanToExits = false;
            return (true, null);
        }
    }
}
