/*
 * FileOpen reads the whole file into memory, building the headers and, for each stream Guid, a map
 * from entity ID to an Entity that holds its chunks, events or segments; the file is closed again
 * before FileOpen returns. Every other call looks the data up through Stream and Get, where an
 * unknown entity falls back to the shared empty None. The cursor members read and move the Cursor
 * and Offset of each Entity, which SetReaderPosition sets first, while the Get* members filter the
 * full lists by time and leave the cursors alone. FileOpen must run before anything else, because
 * RecordingHdr stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.RawDataFileIO.Hdf;
using MC_StreamNetLib;

namespace TorvaDex
{
    /// <summary>
    /// An .mcd file read through MC_StreamNetLib and held in memory as one recording (ID 0): raw data
    /// streams as analog streams (entity ID = channel HWID), trigger streams as event streams (entity 0)
    /// and spike streams as segment streams (entity ID = channel HWID). Values are the AD values minus
    /// the stream's AD zero, as Int32 with ADZero 0, so that value × ConversionFactor is the physical
    /// value in every export. Times are µs from the start of the recording. Reading is cursor based per entity: SetReaderPosition rewinds (or seeks) and
    /// ReadNext* give the items in time order, Last set on the final one, null after it.
    /// </summary>
    public class McdRawDataReader : IRawDataReader
    {
        /// <summary>
        /// Holds the data of one entity; a given entity fills either Chunks, Events or Segments,
        /// depending on its stream kind.
        /// </summary>
        private class Entity
        {
            /// <summary>
            /// µs per sample; it stays 0 for trigger entities, which have no samples.
            /// </summary>
            public long Tick;
            /// <summary>
            /// Sample blocks as read, each holding the µs time of its first sample and its values.
            /// </summary>
            public readonly List<(long ts, long[] data)> Chunks = new List<(long, long[])>();
            public readonly List<long> Events = new List<long>();
            public readonly List<(long ts, int unit, long[] data)> Segments = new List<(long, int, long[])>();
            /// <summary>
            /// Cursor indexes Chunks, or else Events or Segments; Offset counts samples to skip in
            /// the chunk at Cursor, and is nonzero only after a Seek.
            /// </summary>
            public int Cursor, Offset;

            /// <summary>
            /// Samples plus events plus segments, the count that Read passes to header.SetSize.
            /// </summary>
            public long Size => Chunks.Sum(c => c.data.Length) + Events.Count + Segments.Count;

            /// <summary>
            /// Sets the cursor to the first item at or after t, or, for events and segments with
            /// forward false, to the last item at or before t.
            /// </summary>
            public void Seek(long t, bool forward)
            {
                // Reset first so that a seek to a chunk start, or past the end, skips nothing.
                Offset = 0;
                if (Chunks.Count > 0)
                {
                    // Finds the first chunk that ends after t; with Tick 100 and chunks at 0 and
                    // 5000 with 50 samples each, t 250 picks chunk 0.
                    Cursor = Chunks.FindIndex(c => t < c.ts + c.data.Length * Tick);
                    // No chunk ends after t, so the cursor goes past the end and the next read
                    // gives null; otherwise a t inside the chunk rounds up, so t 250 gives Offset
                    // (250 + 99) / 100 = 2, and the next read starts at 200, while a t in a gap
                    // before the chunk keeps Offset 0.
                    if (Cursor < 0)
                        Cursor = Chunks.Count;
                    else if (t > Chunks[Cursor].ts)
                        Offset = (int)((t - Chunks[Cursor].ts + Tick - 1) / Tick);
                    // Entities with chunks never have events or segments, so the search ends here.
                    return;
                }
                // Only one of the two lists is ever filled, so times is that list's times.
                var times = Events.Concat(Segments.Select(s => s.ts)).ToList();
                // With times in time order, forward counts the items before t, which is the index
                // of the first item at or after t; backward gives the last item at or before t, or
                // 0 when none is.
                Cursor = forward ? times.Count(x => x < t) : Math.Max(0, times.Count(x => x <= t) - 1);
            }
        }

        /// <summary>
        /// Stands in for unknown IDs; it holds nothing, so reads from it give null or empty
        /// results.
        /// </summary>
        private static readonly Entity None = new Entity();

        /// <summary>
        /// Stream Guid to entity ID to data; FileClose swaps in an empty map but leaves the
        /// headers.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, Entity>> data = new Dictionary<Guid, Dictionary<int, Entity>>();

        public FileHeader FileHdr { get; private set; }

        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }

        /// <summary>
        /// A fresh list on every call, so callers can't change the header keys through it.
        /// </summary>
        public List<int> Recordings => new List<int>(RecordingHdr.Keys);

        /// <summary>Reads the whole file and closes it again; throws ExcFileIO when it cannot be opened.</summary>
        public void FileOpen(string fileName)
        {
            // Disposal comes after CloseFile, and it also covers the case where OpenFile fails and
            // the throw skips the try.
            using (CMC_StreamFileNet file = new CMC_StreamFileNet())
            {
                FileOpenResultNet result = file.OpenFile(fileName);
                if (result != FileOpenResultNet.Opened)
                    throw new ExcFileIO("Cannot open .mcd file " + fileName + " (result " + (int)result + ")");
                try
                {
                    // Read replaces all headers and data, so a second FileOpen drops the first
                    // file.
                    Read(file);
                }
                finally
                {
                    // Runs even when Read throws, so the file is never left open.
                    file.CloseFile();
                }
            }
        }

        private void Read(CMC_StreamFileNet file)
        {
            long start;
            DateTime date;
            // Start is kept both as ticks for the chunk time arithmetic and as a date for the file
            // header.
            using (CMC_TimeStampNet startTime = file.GetStartTime())
            {
                start = startTime.GetLocalDateTimeTicks();
                date = startTime.GetGmtDateTime();
            }
            FileHdr = new FileHeader { ProgramName = file.GetDataSourceName(), Date = date };
            // The whole file becomes recording 0; no other recording is ever made.
            var header = new RecordingHeader { RecordingID = 0, TimeStamp = start };
            data = new Dictionary<Guid, Dictionary<int, Entity>>();
            for (int s = 0; s < file.GetStreamCount(); s++)
            {
                CMC_StreamNet stream = file.GetStream(s);
                string id = stream.GetBufferID();
                // Guid(int, short, short, byte[]) needs exactly 8 bytes, so the buffer ID must be
                // 8 ASCII characters; the stream index s in the first field keeps Guids apart when
                // IDs repeat.
                var guid = new Guid(s, 0, 0, Encoding.ASCII.GetBytes(id));
                // Subtracted from every AD value, which is why each channel gets ADZero 0.
                int zero = stream.GetADZero();
                // Volts are stored as picovolts (exponent -12), so 1e-7 V per AD becomes
                // ConversionFactor 100000.
                var channels = Enumerable.Range(0, stream.GetChannelCount()).Select(i => stream.GetChannel(i))
                    .Select(c => new InfoChannel
                    {
                        ID = c.GetHWID(), Label = c.GetName(), Tick = 1000000 / stream.GetSampleRate(), ADZero = 0, ADCBits = 16,
                        RawDataType = enRawDataType.Int32, RawDataBytes = 4,
                        Unit = stream.GetUnitSign() == "V" ? new Unit(enUnit.V, -12) : new Unit(enUnit.None, 0),
                        ConversionFactor = (long)Math.Round(stream.GetUnitsPerAD() * (stream.GetUnitSign() == "V" ? 1e12 : 1))
                    }).ToList();
                var entities = new Dictionary<int, Entity>();
                // The buffer ID prefix picks the stream kind: trig gives an event stream, spks a
                // segment stream, and anything else an analog stream.
                if (id.StartsWith("trig"))
                {
                    var events = new InfoStreamEvent { Stream = guid, Label = stream.GetName(), DataSubType = enEventSubType.Trigger };
                    // The single event entity 0 names every channel of the stream as a source.
                    events.Entities.Add(new InfoEvent { ID = 0, Label = stream.GetName(), SourceChannels = channels.ToDictionary(c => c.ID) });
                    header.EventStreams.Add(guid, events);
                    entities[0] = new Entity();
                    ForEachChunk(stream, chunk =>
                    {
                        CMC_EvtTriggerNet evt = chunk.GetFirstEvtTrigger();
                        // do-while, because the first event comes from GetFirstEvtTrigger and Next
                        // moves to the following one until it returns false.
                        if (evt != null)
                            do entities[0].Events.Add(FromStart(evt)); while (evt.Next());
                    });
                }
                else if (id.StartsWith("spks"))
                {
                    // Pre- and post-trigger times are taken once per stream and used for every
                    // channel's segment entity.
                    CMC_InfoSpikeNet info = stream.GetInfoSpike();
                    var segments = new InfoStreamSegment { Stream = guid, Label = stream.GetName(), DataSubType = enSegmentSubType.Spike };
                    foreach (var c in channels)
                    {
                        segments.Entities.Add(new InfoSegment
                        {
                            ID = c.ID, Label = c.Label, SourceChannels = { [c.ID] = c }, SegmentType = enSegmentSubType.Spike,
                            PreInterval = info.GetPreTrigger_us(), PostInterval = info.GetPostTrigger_us()
                        });
                        // Tick is set even for spike entities, though they hold no chunks.
                        entities[c.ID] = new Entity { Tick = c.Tick };
                    }
                    header.SegmentStreams.Add(guid, segments);
                    ForEachChunk(stream, chunk =>
                    {
                        CMC_EvtSpikeNet evt = chunk.GetFirstEvtSpike();
                        // Each spike goes to the entity of its channel HWID; a HWID that isn't a
                        // channel of the stream throws KeyNotFoundException, and the samples are
                        // read as unsigned 16-bit minus the AD zero.
                        if (evt != null)
                            do entities[evt.GetHWID()].Segments.Add((FromStart(evt), evt.GetUnitID(),
                                Enumerable.Range(0, evt.GetCount()).Select(i => (long)(ushort)evt.GetADData(i) - zero).ToArray())); while (evt.Next());
                    });
                }
                else
                {
                    // elec maps to Electric and anlg to Auxilary; every other prefix maps to
                    // Other.
                    var analog = new InfoStreamAnalog
                    {
                        Stream = guid, Label = stream.GetName(),
                        DataSubType = id.StartsWith("elec") ? enAnalogSubType.Electric : id.StartsWith("anlg") ? enAnalogSubType.Auxilary : enAnalogSubType.Other
                    };
                    foreach (var c in channels)
                    {
                        analog.Entities.Add(c);
                        entities[c.ID] = new Entity { Tick = c.Tick };
                    }
                    header.AnalogStreams.Add(guid, analog);
                    ForEachChunk(stream, chunk =>
                    {
                        long ts;
                        using (CMC_TimeStampNet from = chunk.GetTimeStampFrom())
                            ts = (from.GetLocalDateTimeTicks() - start) / 10;
                        int size = chunk.GetSize();
                        for (int i = 0; i < channels.Count; i++)
                        {
                            // The chunk interleaves the channels, so with 3 channels and size 300
                            // each channel gets 100 values, channel 1 taking indices 1, 4, 7 and
                            // so on; any remainder of size is dropped.
                            var values = new long[size / channels.Count];
                            for (int k = 0; k < values.Length; k++)
                                values[k] = (ushort)chunk.GetADData(k * channels.Count + i) - zero;
                            entities[channels[i].ID].Chunks.Add((ts, values));
                        }
                    });
                }
                // Sizes are recorded only after every chunk has been read, so they hold the final
                // counts.
                foreach (var (entityId, entity) in entities)
                    header.SetSize(guid, entityId, entity.Size);
                data.Add(guid, entities);
            }
            // The end of the latest analog chunk, in µs; a chunk at 2000 with 100 samples at Tick
            // 40 ends at 6000, events and segments don't count, and there is 0 when no chunk
            // exists.
            header.Duration = data.Values.SelectMany(e => e.Values).SelectMany(e => e.Chunks.Select(c => c.ts + c.data.Length * e.Tick)).DefaultIfEmpty(0).Max();
            RecordingHdr = new Dictionary<int, RecordingHeader> { { 0, header } };
        }

        private static void ForEachChunk(CMC_StreamNet stream, Action<CMC_ChunkNet> action)
        {
            for (int i = 0; i < stream.GetChunkCount(); i++)
                action(stream.GetChunk(i));
        }

        /// <summary>The event time in µs from the start; nanoseconds are dropped.</summary>
        private static long FromStart(CMC_EventNet evt) =>
            evt.GetSecondFromStart() * 1000000L + evt.GetMillisecondFromStart() * 1000L + evt.GetMicrosecondFromStart();

        /// <summary>
        /// Convert.ChangeType throws OverflowException for a value out of T's range, such as -40000
        /// as a short.
        /// </summary>
        private static T[] Cast<T>(long[] v) where T : struct =>
            v.Select(x => (T)Convert.ChangeType(x, typeof(T))).ToArray();

        /// <summary>
        /// Later reads then find no streams and fall back to None; the headers stay.
        /// </summary>
        public void FileClose() => data = new Dictionary<Guid, Dictionary<int, Entity>>();

        public InfoFile GetFileInfo(string fileName)
        {
            // A separate reader parses the whole file, so this reader's state is untouched.
            var reader = new McdRawDataReader();
            reader.FileOpen(fileName);
            return new InfoFile { FileHdr = reader.FileHdr, Recordings = reader.Recordings };
        }

        private Dictionary<int, Entity> Stream(int recording, Guid stream)
        {
            // Only 0 exists after FileOpen, and before it RecordingHdr is null.
            if (!RecordingHdr.ContainsKey(recording))
                throw new ArgumentException("The file has no recording " + recording);
            // An unknown stream gives an empty map, so Position returns false and Get returns
            // None.
            return data.TryGetValue(stream, out var entities) ? entities : new Dictionary<int, Entity>();
        }

        private Entity Get(int recording, Guid stream, int id) => Stream(recording, stream).TryGetValue(id, out var e) ? e : None;

        /// <summary>
        /// The ReadNext members carry no recording, so they always use recording 0, the only one.
        /// </summary>
        private Entity Current(Guid stream, int id) => Get(0, stream, id);

        /// <summary>
        /// Applies set to the listed IDs, or to every entity when ids is null; unknown IDs are
        /// skipped, and the result says only whether the stream has any entity.
        /// </summary>
        private bool Position(int recording, Guid stream, IEnumerable<int> ids, Action<Entity> set)
        {
            var entities = Stream(recording, stream);
            foreach (var id in ids ?? entities.Keys)
                if (entities.TryGetValue(id, out var e))
                    set(e);
            return entities.Count > 0;
        }

        /// <summary>
        /// Rewinds every entity of the stream.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream) => Position(recording, stream, null, e => e.Cursor = e.Offset = 0);

        public bool SetReaderPosition(int recording, Guid stream, int id) => Position(recording, stream, new[] { id }, e => e.Cursor = e.Offset = 0);

        /// <summary>
        /// Seeks every entity forward to timeStamp.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, long timeStamp) => Position(recording, stream, null, e => e.Seek(timeStamp, true));

        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp) =>
            Position(recording, stream, new[] { id }, e => e.Seek(timeStamp, true));

        public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp) =>
            Position(recording, stream, channelIDs, e => e.Seek(timeStamp, true));

        /// <summary>
        /// Only this overload can seek backward, which changes the result for events and segments
        /// but not for chunks.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward) =>
            Position(recording, stream, new[] { id }, e => e.Seek(timeStamp, forward));

        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            var e = Current(stream, id);
            if (e.Cursor >= e.Chunks.Count)
                return null;
            var (ts, values) = e.Chunks[e.Cursor];
            // After a seek the first chunk drops Offset samples and shifts its time, so Offset 2
            // with Tick 100 turns a chunk at 0 into one starting at 200; Last marks the final
            // chunk.
            var chunk = new DataChunk<T>(id, ts + e.Offset * e.Tick, e.Cursor == e.Chunks.Count - 1, Cast<T>(values.Skip(e.Offset).ToArray()));
            e.Cursor++;
            // Later chunks are read whole.
            e.Offset = 0;
            return chunk;
        }

        /// <summary>Like ReadNextAnalog, but gives an empty last chunk at the end instead of null.</summary>
        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            // The entity is looked up before the read, to compute the end time if the read gives
            // null.
            var e = Current(stream, id);
            // At the end the empty chunk starts at the end of the last chunk, or at 0 without
            // chunks; the cursor doesn't move, so every further call gives it again.
            return ReadNextAnalog<T>(stream, id, typeSize)
                ?? new DataChunk<T>(id, e.Chunks.Count == 0 ? 0 : e.Chunks.Last().ts + e.Chunks.Last().data.Length * e.Tick, true, new T[0]);
        }

        /// <summary>.mcd files hold no frames.</summary>
        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct => null;

        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            var e = Current(stream, eventID);
            // The post-increment gives MakeEvent the old index and moves the cursor past it.
            return e.Cursor < e.Events.Count ? MakeEvent<T>(eventID, e, e.Cursor++) : null;
        }

        private static DataEvent<T> MakeEvent<T>(int id, Entity e, int i) where T : struct =>
            new DataEvent<T>(id, e.Events[i], 0, i == e.Events.Count - 1, null);

        /// <summary>
        /// The samples are keyed by the segment's own entity ID.
        /// </summary>
        private static DataSegment<T> MakeSegment<T>(int id, Entity e, int i, bool last) where T : struct =>
            new DataSegment<T>(id, e.Segments[i].ts, e.Segments[i].unit, last, new Dictionary<int, T[]> { { id, Cast<T>(e.Segments[i].data) } });

        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            var e = Current(stream, segmentID);
            // The index argument is evaluated before ++e.Cursor, so Last is true exactly when the
            // returned segment is the final one.
            return e.Cursor < e.Segments.Count ? MakeSegment<T>(segmentID, e, e.Cursor, ++e.Cursor == e.Segments.Count) : null;
        }

        /// <summary>The next segment of the given sorter unit.</summary>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct
        {
            var e = Current(stream, segmentID);
            // Segments of other units are skipped and consumed, so a later read of another unit
            // won't see them.
            while (e.Cursor < e.Segments.Count && e.Segments[e.Cursor].unit != unit)
                e.Cursor++;
            if (e.Cursor >= e.Segments.Count)
                return null;
            int i = e.Cursor++;
            // Last means no later segment of this unit; with units 1, 2, 1, 2 and unit 1, the
            // first call gives index 0 with Last false and the second gives index 2 with Last
            // true.
            return MakeSegment<T>(segmentID, e, i, !e.Segments.Skip(i + 1).Any(s => s.unit == unit));
        }

        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            var e = Current(stream, segmentID);
            // Backward takes up to numberOfSegments before the cursor; with Cursor 5 and 3 that is
            // indices 2, 3 and 4.
            int from = forward ? e.Cursor : Math.Max(0, e.Cursor - numberOfSegments);
            int to = forward ? Math.Min(e.Segments.Count, e.Cursor + numberOfSegments) : e.Cursor;
            // Forward leaves the cursor after the batch and backward at its start, so repeated
            // calls page on in the same direction.
            e.Cursor = forward ? to : from;
            // Last refers to the whole list, not to the batch.
            return Enumerable.Range(from, Math.Max(0, to - from)).Select(i => MakeSegment<T>(segmentID, e, i, i == e.Segments.Count - 1)).ToList();
        }

        /// <summary>.mcd files hold no averages.</summary>
        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct => null;

        public List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID, int typeSize, int numberOfSegments, bool forward) where T : struct =>
            new List<DataAverage<T>>();

        /// <summary>.mcd files hold no time stamp streams.</summary>
        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID) => null;

        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            var e = Get(recording, stream, eventID);
            // Gives every event regardless of the cursor, and never changes it.
            return Enumerable.Range(0, e.Events.Count).Select(i => MakeEvent<T>(eventID, e, i)).ToList();
        }

        /// <summary>The events from 'from' up to 'to' (or up to dispatchTo when stopAtDispatchTo), end exclusive.</summary>
        public List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            // The end is exclusive, and dispatchTo can only shorten the range.
            long end = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
            return GetEvents<int>(recording, stream, eventID).Where(x => x.TimeStamp >= from && x.TimeStamp < end).ToList();
        }

        /// <summary>
        /// .mcd files hold no time stamp streams, so both overloads give an empty array.
        /// </summary>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID) => new TimeStamp[0];

        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to) => new TimeStamp[0];

        /// <summary>
        /// The full range keeps every sample.
        /// </summary>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct =>
            GetChannelData<T>(recording, stream, channelID, long.MinValue, long.MaxValue);

        /// <summary>Joins the samples in [from, to) into contiguous fragments keyed by their first time stamp.</summary>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
        {
            var e = Get(recording, stream, channelID);
            var fragments = new Dictionary<long, List<long>>();
            List<long> current = null;
            long next = 0;
            foreach (var (ts, values) in e.Chunks)
                for (int i = 0; i < values.Length; i++)
                {
                    // Sample times come from the chunk start, so sample 3 of a chunk at 1000 with
                    // Tick 40 lies at 1120.
                    long t = ts + i * e.Tick;
                    if (t < from || t >= to)
                        continue;
                    // A fresh fragment starts wherever time doesn't continue the last one; with
                    // Tick 100, chunks at 0 and 300 with 3 samples each form one fragment, and one
                    // at 1000 starts another.
                    if (current == null || t != next)
                        fragments.Add(t, current = new List<long>());
                    current.Add(values[i]);
                    // next is the time the following sample needs to extend the current fragment.
                    next = t + e.Tick;
                }
            return fragments.ToDictionary(f => f.Key, f => Cast<T>(f.Value.ToArray()));
        }

        /// <summary>
        /// .mcd files hold no frames, so the frame members give null or empty results.
        /// </summary>
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct => null;

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct => null;

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct =>
            new Dictionary<long, T[]>();

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct =>
            new Dictionary<long, T[]>();

        /// <summary>
        /// No time stamps, flagged as the end.
        /// </summary>
        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long dispatchTo, bool stopAtDispatchTo) =>
            new DataTimeStamp(new TimeStamp[0], true);

        public (bool, List<DataSegment<int>>) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            long end = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
            var e = Get(recording, stream, segmentID);
            // Tested against to, not against the dispatch-shortened end, so the flag also counts
            // segments that lie between end and to.
            segmentWithTimestampLargerThanToExits = e.Segments.Any(s => s.ts >= to);
            // The first value is always true; the segments kept are those with a time in [from,
            // end).
            return (true, Enumerable.Range(0, e.Segments.Count).Where(i => e.Segments[i].ts >= from && e.Segments[i].ts < end)
                .Select(i => MakeSegment<int>(segmentID, e, i, i == e.Segments.Count - 1)).ToList());
        }

        public (bool, List<DataAverage<int>>) GetDataAverage(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            // .mcd files hold no averages, so the list is empty and the flag is false.
            segmentWithTimestampLargerThanToExits = false;
            return (true, new List<DataAverage<int>>());
        }
    }
}
