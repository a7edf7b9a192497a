// Stand-in for the raw data file reader of the maker's Branelor.RawDataFileIO library, which can't be had
// here. The real format is not available, so this Reader reads one plain XML layout of its own; it serves
// .msrd files and the CmosMea, Multiwell and Cardio2D raw files alike. Times are µs.
//
// <RawDataFile ProgramName=".." ProgramVersion="2.20.0.0" MeaName=".." MeaLayout=".." MeaSN=".."
//              Date="2024-05-06T07:08:09" Guid=".." Comment="..">
//   <Recording ID="0" RecordingType=".." TimeStamp="DateTime ticks, 0 = not stored" Duration="µs" Label=".." Comment="..">
//     <InfoStreamAnalog>                              one element per stream, named by its InfoStream class
//       <StreamInfo .../>                             the stream and its entities as InfoStreamBase.Write writes them
//       <Chunk ID="entity" TimeStamp="first sample">v v v ...</Chunk>        consecutive samples, one per Tick
//     </InfoStreamAnalog>
//     <InfoStreamFrame>  <StreamInfo/> <Frame ID=".." TimeStamp="..">Width×Height values, column-major</Frame> </InfoStreamFrame>
//     <InfoStreamEvent>  <StreamInfo/> <Event ID=".." TimeStamp=".." Duration=".." Info="optional values"/> </InfoStreamEvent>
//     <InfoStreamSegment><StreamInfo/>
//       <Segment ID=".." TimeStamp=".." Tag="sorter unit"><Samples Channel="source channel ID">v v ..</Samples></Segment>
//       <Average ID=".." From=".." To=".." Samples="count"><Mean>v ..</Mean><StdDev>v ..</StdDev></Average>
//     </InfoStreamSegment>
//     <InfoStreamTimeStamp><StreamInfo/> <TimeStamps ID="..">t t t ..</TimeStamps> </InfoStreamTimeStamp>
//   </Recording>
// </RawDataFile>
//
// Reading is cursor based per stream entity: SetReaderPosition rewinds (or seeks to a time stamp) and sets
// the recording that the ReadNext* calls read; ReadNext* give the items in time order, Last set on the
// final one, null after it (ReadNextAnalogForTheSameID gives an empty last chunk instead). The Get* calls
// leave the cursors alone.
//
// stubs/sample/Recording.msrd: recording 0 with
//   analog    a1a1a1a1-0000-4000-8000-000000000001, channels 0 "E1" and 1 "E2"
//   event     e1e1e1e1-0000-4000-8000-000000000002, entity 0 "TTL 1"
//   segment   5e5e5e5e-0000-4000-8000-000000000003, entity 0 "Spikes E1" (source channel 0)
//   timestamp 7d7d7d7d-0000-4000-8000-000000000004, entity 0 "Heartbeat"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.RawDataFileIO.Hdf;

namespace Branelor.RawDataFileIO
{
    public class Reader : IRawDataReader
    {
        private class Entity
        {
            public long Tick;
            public bool IsAnalog;
            public readonly List<(long ts, long[] data)> Chunks = new List<(long, long[])>();
            public readonly List<(long ts, long duration, long[] info)> Events = new List<(long, long, long[])>();
            public readonly List<(long ts, int tag, Dictionary<int, long[]> samples)> Segments = new List<(long, int, Dictionary<int, long[]>)>();
            public readonly List<(long from, long to, int samples, long[] mean, long[] stdDev)> Averages = new List<(long, long, int, long[], long[])>();
            public readonly List<long> Stamps = new List<long>();
            public int Cursor, Offset, AverageCursor;

            public long Size => (IsAnalog ? Chunks.Sum(c => c.data.Length) : Chunks.Count) + Events.Count + Segments.Count + Averages.Count + Stamps.Count;

            public void Seek(long t, bool forward)
            {
                Offset = 0;
                AverageCursor = Averages.Count(a => a.from < t);
                if (IsAnalog)
                {
                    Cursor = Chunks.FindIndex(c => t < c.ts + c.data.Length * Tick);
                    if (Cursor < 0)
                        Cursor = Chunks.Count;
                    else if (t > Chunks[Cursor].ts)
                        Offset = (int)((t - Chunks[Cursor].ts + Tick - 1) / Tick);
                    if (Cursor < Chunks.Count && Offset >= Chunks[Cursor].data.Length)
                        (Cursor, Offset) = (Cursor + 1, 0);
                    return;
                }
                var times = Chunks.Select(c => c.ts).Concat(Events.Select(e => e.ts)).Concat(Segments.Select(s => s.ts)).Concat(Stamps).ToList();
                Cursor = forward ? times.Count(x => x < t) : Math.Max(0, times.Count(x => x <= t) - 1);
            }
        }

        private static readonly Entity None = new Entity();

        private Dictionary<int, Dictionary<Guid, Dictionary<int, Entity>>> data = new Dictionary<int, Dictionary<Guid, Dictionary<int, Entity>>>();
        private int currentRecording;

        public FileHeader FileHdr { get; private set; }

        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }

        public List<int> Recordings => new List<int>(RecordingHdr.Keys);

        public void FileOpen(string fileName)
        {
            XElement root;
            try
            {
                root = XDocument.Load(fileName).Root;
            }
            catch (Exception e)
            {
                throw new ExcFileIO("Cannot read raw data file " + fileName + ": " + e.Message, e);
            }
            if (root.Name != "RawDataFile")
                throw new ExcFileIO("Not a raw data file: " + fileName);

            FileHdr = new FileHeader
            {
                ProgramName = Text(root, "ProgramName"), ProgramVersion = Text(root, "ProgramVersion"), MeaName = Text(root, "MeaName"),
                MeaLayout = Text(root, "MeaLayout"), MeaSN = Text(root, "MeaSN"), Comment = Text(root, "Comment"),
                Date = DateTime.Parse(Text(root, "Date"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                Guid = Guid.Parse(Text(root, "Guid"))
            };
            RecordingHdr = new Dictionary<int, RecordingHeader>();
            data = new Dictionary<int, Dictionary<Guid, Dictionary<int, Entity>>>();
            foreach (var rec in root.Elements("Recording"))
            {
                var header = new RecordingHeader
                {
                    RecordingID = (int)rec.Attribute("ID"), RecordingType = Text(rec, "RecordingType"), TimeStamp = (long?)rec.Attribute("TimeStamp") ?? 0,
                    Duration = (long?)rec.Attribute("Duration") ?? 0, Label = Text(rec, "Label"), Comment = Text(rec, "Comment")
                };
                var streams = new Dictionary<Guid, Dictionary<int, Entity>>();
                foreach (var streamElement in rec.Elements())
                    streams.Add(ReadStream(header, streamElement, out var entities), entities);
                RecordingHdr.Add(header.RecordingID, header);
                data.Add(header.RecordingID, streams);
            }
            currentRecording = RecordingHdr.Keys.FirstOrDefault();
        }

        private static Guid ReadStream(RecordingHeader header, XElement element, out Dictionary<int, Entity> entities)
        {
            InfoStreamBase info = element.Name.LocalName switch
            {
                nameof(InfoStreamAnalog) => new InfoStreamAnalog(),
                nameof(InfoStreamFrame) => new InfoStreamFrame(),
                nameof(InfoStreamEvent) => new InfoStreamEvent(),
                nameof(InfoStreamSegment) => new InfoStreamSegment(),
                nameof(InfoStreamTimeStamp) => new InfoStreamTimeStamp(),
                _ => throw new ExcFileIO("Unknown stream element " + element.Name)
            };
            info.Read(element.CreateReader());
            IEnumerable<InfoBase> infos = null;
            switch (info)
            {
                case InfoStreamAnalog a: header.AnalogStreams.Add(a.Stream, a); infos = a.Entities; break;
                case InfoStreamFrame f: header.FrameStreams.Add(f.Stream, f); infos = f.Entities; break;
                case InfoStreamEvent e: header.EventStreams.Add(e.Stream, e); infos = e.Entities; break;
                case InfoStreamSegment s: header.SegmentStreams.Add(s.Stream, s); infos = s.Entities; break;
                case InfoStreamTimeStamp t: header.TimeStampStreams.Add(t.Stream, t); infos = t.Entities; break;
            }
            entities = infos.ToDictionary(i => i.ID, i => new Entity { Tick = (i as InfoBaseAnalog)?.Tick ?? 0, IsAnalog = info is InfoStreamAnalog });

            foreach (var item in element.Elements().Where(x => x.Name != "StreamInfo"))
            {
                var entity = entities[(int)item.Attribute("ID")];
                long ts = (long?)item.Attribute("TimeStamp") ?? 0;
                switch (item.Name.LocalName)
                {
                    case "Chunk":
                    case "Frame":
                        entity.Chunks.Add((ts, Values(item.Value)));
                        break;
                    case "Event":
                        entity.Events.Add((ts, (long?)item.Attribute("Duration") ?? 0, item.Attribute("Info") == null ? null : Values((string)item.Attribute("Info"))));
                        break;
                    case "Segment":
                        entity.Segments.Add((ts, (int?)item.Attribute("Tag") ?? 0, item.Elements("Samples").ToDictionary(s => (int)s.Attribute("Channel"), s => Values(s.Value))));
                        break;
                    case "Average":
                        entity.Averages.Add(((long)item.Attribute("From"), (long)item.Attribute("To"), (int)item.Attribute("Samples"),
                            Values((string)item.Element("Mean")), Values((string)item.Element("StdDev"))));
                        break;
                    case "TimeStamps":
                        entity.Stamps.AddRange(Values(item.Value));
                        break;
                    default:
                        throw new ExcFileIO("Unknown data element " + item.Name);
                }
            }
            foreach (var (id, entity) in entities)
            {
                entity.Chunks.Sort((x, y) => x.ts.CompareTo(y.ts));
                entity.Events.Sort((x, y) => x.ts.CompareTo(y.ts));
                entity.Segments.Sort((x, y) => x.ts.CompareTo(y.ts));
                entity.Averages.Sort((x, y) => x.from.CompareTo(y.from));
                entity.Stamps.Sort();
                header.SetSize(info.Stream, id, entity.Size);
            }
            return info.Stream;
        }

        private static string Text(XElement e, string name) => (string)e.Attribute(name) ?? string.Empty;

        private static long[] Values(string text) =>
            (text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s, CultureInfo.InvariantCulture)).ToArray();

        private static T[] Cast<T>(long[] v) where T : struct
        {
            if (v == null) return null;
            object r;
            if (typeof(T) == typeof(int)) r = Array.ConvertAll(v, x => (int)x);
            else if (typeof(T) == typeof(ushort)) r = Array.ConvertAll(v, x => (ushort)x);
            else if (typeof(T) == typeof(short)) r = Array.ConvertAll(v, x => (short)x);
            else if (typeof(T) == typeof(uint)) r = Array.ConvertAll(v, x => (uint)x);
            else if (typeof(T) == typeof(long)) r = (long[])v.Clone();
            else if (typeof(T) == typeof(double)) r = Array.ConvertAll(v, x => (double)x);
            else r = Array.ConvertAll(v, x => (T)Convert.ChangeType(x, typeof(T), CultureInfo.InvariantCulture));
            return (T[])r;
        }

        public void FileClose() => data = new Dictionary<int, Dictionary<Guid, Dictionary<int, Entity>>>();

        public InfoFile GetFileInfo(string fileName)
        {
            var reader = new Reader();
            reader.FileOpen(fileName);
            return new InfoFile { FileHdr = reader.FileHdr, Recordings = reader.Recordings };
        }

        private Dictionary<int, Entity> Stream(int recording, Guid stream)
        {
            if (!data.TryGetValue(recording, out var streams))
                throw new ArgumentException("The file has no recording " + recording);
            return streams.TryGetValue(stream, out var entities) ? entities : new Dictionary<int, Entity>();
        }

        private Entity Get(int recording, Guid stream, int id) => Stream(recording, stream).TryGetValue(id, out var e) ? e : None;

        private Entity Current(Guid stream, int id) => Get(currentRecording, stream, id);

        private bool Position(int recording, Guid stream, IEnumerable<int> ids, Action<Entity> set)
        {
            currentRecording = recording;
            var entities = Stream(recording, stream);
            foreach (var id in ids ?? entities.Keys)
                if (entities.TryGetValue(id, out var e))
                    set(e);
            return entities.Count > 0;
        }

        public bool SetReaderPosition(int recording, Guid stream) =>
            Position(recording, stream, null, e => e.Cursor = e.Offset = e.AverageCursor = 0);

        public bool SetReaderPosition(int recording, Guid stream, int id) =>
            Position(recording, stream, new[] { id }, e => e.Cursor = e.Offset = e.AverageCursor = 0);

        public bool SetReaderPosition(int recording, Guid stream, long timeStamp) =>
            Position(recording, stream, null, e => e.Seek(timeStamp, true));

        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp) =>
            Position(recording, stream, new[] { id }, e => e.Seek(timeStamp, true));

        public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp) =>
            Position(recording, stream, channelIDs, e => e.Seek(timeStamp, true));

        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward) =>
            Position(recording, stream, new[] { id }, e => e.Seek(timeStamp, forward));

        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            var e = Current(stream, id);
            if (e.Cursor >= e.Chunks.Count)
                return null;
            var (ts, values) = e.Chunks[e.Cursor];
            var chunk = new DataChunk<T>(id, ts + e.Offset * e.Tick, e.Cursor == e.Chunks.Count - 1, Cast<T>(values.Skip(e.Offset).ToArray()));
            e.Cursor++;
            e.Offset = 0;
            return chunk;
        }

        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            var e = Current(stream, id);
            return ReadNextAnalog<T>(stream, id, typeSize)
                ?? new DataChunk<T>(id, e.Chunks.Count == 0 ? 0 : e.Chunks.Last().ts + e.Chunks.Last().data.Length * e.Tick, true, new T[0]);
        }

        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct => ReadNextAnalog<T>(stream, id, typeSize);

        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            var e = Current(stream, eventID);
            return e.Cursor < e.Events.Count ? MakeEvent<T>(eventID, e, e.Cursor++) : null;
        }

        private static DataEvent<T> MakeEvent<T>(int id, Entity e, int i) where T : struct =>
            new DataEvent<T>(id, e.Events[i].ts, e.Events[i].duration, i == e.Events.Count - 1, Cast<T>(e.Events[i].info));

        private static DataSegment<T> MakeSegment<T>(int id, Entity e, int i, bool last) where T : struct =>
            new DataSegment<T>(id, e.Segments[i].ts, e.Segments[i].tag, last, e.Segments[i].samples.ToDictionary(s => s.Key, s => Cast<T>(s.Value)));

        private static DataAverage<T> MakeAverage<T>(int id, Entity e, int i) where T : struct
        {
            var a = e.Averages[i];
            return new DataAverage<T>(id, a.from, a.to, a.samples, Cast<T>(a.mean), Cast<T>(a.stdDev), i == e.Averages.Count - 1);
        }

        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            var e = Current(stream, segmentID);
            return e.Cursor < e.Segments.Count ? MakeSegment<T>(segmentID, e, e.Cursor, ++e.Cursor == e.Segments.Count) : null;
        }

        /// <summary>The next segment of the given sorter unit.</summary>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct
        {
            var e = Current(stream, segmentID);
            while (e.Cursor < e.Segments.Count && e.Segments[e.Cursor].tag != unit)
                e.Cursor++;
            if (e.Cursor >= e.Segments.Count)
                return null;
            int i = e.Cursor++;
            return MakeSegment<T>(segmentID, e, i, !e.Segments.Skip(i + 1).Any(s => s.tag == unit));
        }

        /// <summary>The next (or, backwards, the previous) segments, in time order.</summary>
        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            var e = Current(stream, segmentID);
            int from = forward ? e.Cursor : Math.Max(0, e.Cursor - numberOfSegments);
            int to = forward ? Math.Min(e.Segments.Count, e.Cursor + numberOfSegments) : e.Cursor;
            e.Cursor = forward ? to : from;
            return Enumerable.Range(from, Math.Max(0, to - from)).Select(i => MakeSegment<T>(segmentID, e, i, i == e.Segments.Count - 1)).ToList();
        }

        /// <summary>Throws ArgumentException for an entity that holds no averages.</summary>
        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct
        {
            var e = Current(stream, averageID);
            if (e.Averages.Count == 0)
                throw new ArgumentException("No averages in entity " + averageID + " of stream " + stream);
            return e.AverageCursor < e.Averages.Count ? MakeAverage<T>(averageID, e, e.AverageCursor++) : null;
        }

        public List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID, int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            var e = Current(stream, averageID);
            int from = forward ? e.AverageCursor : Math.Max(0, e.AverageCursor - numberOfSegments);
            int to = forward ? Math.Min(e.Averages.Count, e.AverageCursor + numberOfSegments) : e.AverageCursor;
            e.AverageCursor = forward ? to : from;
            return Enumerable.Range(from, Math.Max(0, to - from)).Select(i => MakeAverage<T>(averageID, e, i)).ToList();
        }

        /// <summary>All remaining time stamps of the entity in one batch.</summary>
        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
        {
            var e = Current(stream, timeStampID);
            if (e.Cursor >= e.Stamps.Count)
                return null;
            var stamps = e.Stamps.Skip(e.Cursor).Select(t => new TimeStamp(t)).ToArray();
            e.Cursor = e.Stamps.Count;
            return new DataTimeStamp(stamps, true);
        }

        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            var e = Get(recording, stream, eventID);
            return Enumerable.Range(0, e.Events.Count).Select(i => MakeEvent<T>(eventID, e, i)).ToList();
        }

        /// <summary>The events from 'from' up to 'to' (or up to dispatchTo when stopAtDispatchTo), end exclusive.</summary>
        public List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            long end = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
            return GetEvents<int>(recording, stream, eventID).Where(x => x.TimeStamp >= from && x.TimeStamp < end).ToList();
        }

        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID) =>
            GetTimeStamps(recording, stream, timeStampID, long.MinValue, long.MaxValue);

        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to) =>
            Get(recording, stream, timeStampID).Stamps.Where(t => t >= from && t < to).Select(t => new TimeStamp(t)).ToArray();

        /// <summary>Joins the samples in [from, to) into contiguous fragments keyed by their first time stamp.</summary>
        private static Dictionary<long, T[]> Fragments<T>(IEnumerable<(long ts, long[] data)> pieces, long tick, long from, long to) where T : struct
        {
            var fragments = new Dictionary<long, List<long>>();
            List<long> current = null;
            long next = 0;
            foreach (var (ts, values) in pieces)
                for (int i = 0; i < values.Length; i++)
                {
                    long t = ts + i * tick;
                    if (t < from || t >= to)
                        continue;
                    if (current == null || t != next)
                        fragments.Add(t, current = new List<long>());
                    current.Add(values[i]);
                    next = t + tick;
                }
            return fragments.ToDictionary(f => f.Key, f => Cast<T>(f.Value.ToArray()));
        }

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct =>
            GetChannelData<T>(recording, stream, channelID, long.MinValue, long.MaxValue);

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
        {
            var e = Get(recording, stream, channelID);
            return Fragments<T>(e.Chunks, e.Tick, from, to);
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct =>
            GetFrameData<T>(recording, stream, frameID, long.MinValue, long.MaxValue);

        /// <summary>The frames in [from, to), one after the other, as one chunk of the frame entity.</summary>
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct
        {
            var e = Get(recording, stream, frameID);
            var frames = e.Chunks.Where(f => f.ts >= from && f.ts < to).ToList();
            long first = frames.Count > 0 ? frames[0].ts : -1;
            long last = frames.Count > 0 ? frames[^1].ts : -1;
            var chunk = new DataChunk<T>(frameID, first, frames.Count == 0 || last == e.Chunks[^1].ts, Cast<T>(frames.SelectMany(f => f.data).ToArray()));
            return new RawDataPacket<T>(last, first, new Dictionary<int, DataChunk<T>> { { frameID, chunk } });
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct =>
            GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex, long.MinValue, long.MaxValue);

        /// <summary>The samples of one sensor (index within a frame) over the frames, in contiguous fragments.</summary>
        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct
        {
            var e = Get(recording, stream, frameID);
            return Fragments<T>(e.Chunks.Select(f => (f.ts, new[] { f.data[frameChannelIndex] })), e.Tick, from, to);
        }

        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            long end = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
            var e = Get(recording, stream, timeStampID);
            return new DataTimeStamp(GetTimeStamps(recording, stream, timeStampID, from, end), !e.Stamps.Any(t => t >= end));
        }

        public (bool, List<DataSegment<int>>) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            long end = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
            var e = Get(recording, stream, segmentID);
            segmentWithTimestampLargerThanToExits = e.Segments.Any(s => s.ts >= to);
            return (true, Enumerable.Range(0, e.Segments.Count).Where(i => e.Segments[i].ts >= from && e.Segments[i].ts < end)
                .Select(i => MakeSegment<int>(segmentID, e, i, i == e.Segments.Count - 1)).ToList());
        }

        public (bool, List<DataAverage<int>>) GetDataAverage(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            long end = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
            var e = Get(recording, stream, segmentID);
            segmentWithTimestampLargerThanToExits = e.Averages.Any(a => a.from >= to);
            return (true, Enumerable.Range(0, e.Averages.Count).Where(i => e.Averages[i].from >= from && e.Averages[i].from < end)
                .Select(i => MakeAverage<int>(segmentID, e, i)).ToList());
        }
    }
}
