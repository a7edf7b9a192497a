// Stand-in for the reader contract of the maker's Branelor.RawDataFileIO library, which can't be had
// here: IRawDataReader as AbetEventDataReader implements it, the file and recording headers, and the
// file I/O exception. Times are µs; header dates are DateTime ticks.
using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    public interface IRawDataReader
    {
        FileHeader FileHdr { get; }

        /// <summary>Recording headers keyed by recording ID (0, 1, ...).</summary>
        Dictionary<int, RecordingHeader> RecordingHdr { get; }

        List<int> Recordings { get; }

        void FileOpen(string fileName);

        void FileClose();

        InfoFile GetFileInfo(string fileName);

        /// <summary>Rewinds the cursors of all entities of the stream.</summary>
        bool SetReaderPosition(int recording, Guid stream);

        bool SetReaderPosition(int recording, Guid stream, int id);

        bool SetReaderPosition(int recording, Guid stream, long timeStamp);

        bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp);

        bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp);

        bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward);

        DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct;

        DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct;

        DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct;

        DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct;

        DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct;

        DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct;

        List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct;

        DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct;

        List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID, int typeSize, int numberOfSegments, bool forward) where T : struct;

        DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID);

        List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct;

        List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long dispatchTo, bool stopAtDispatchTo);

        TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID);

        TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to);

        /// <summary>The samples of one channel, one entry per contiguous fragment keyed by its start.</summary>
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct;

        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct;

        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct;

        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct;

        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct;

        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct;

        DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long dispatchTo, bool stopAtDispatchTo);

        (bool, List<DataSegment<int>>) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits);

        (bool, List<DataAverage<int>>) GetDataAverage(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits);
    }

    public class FileHeader
    {
        public string ProgramName { get; set; } = string.Empty;

        /// <summary>A System.Version string.</summary>
        public string ProgramVersion { get; set; } = "0.0.0.0";

        public string MeaName { get; set; } = string.Empty;

        public string MeaLayout { get; set; } = string.Empty;

        public string MeaSN { get; set; } = string.Empty;

        public DateTime Date { get; set; }

        public long DateTicks => Date.Ticks;

        public Guid Guid { get; set; }

        public string Comment { get; set; } = string.Empty;
    }

    public class RecordingHeader
    {
        private readonly Dictionary<(Guid, int), long> sizes = new Dictionary<(Guid, int), long>();

        public int RecordingID { get; set; }

        public string RecordingType { get; set; } = string.Empty;

        /// <summary>Start as DateTime ticks; 0 = not stored.</summary>
        public long TimeStamp { get; set; }

        /// <summary>µs.</summary>
        public long Duration { get; set; }

        public string Label { get; set; } = string.Empty;

        public string Comment { get; set; } = string.Empty;

        public Dictionary<Guid, InfoStreamAnalog> AnalogStreams { get; } = new Dictionary<Guid, InfoStreamAnalog>();

        public Dictionary<Guid, InfoStreamFrame> FrameStreams { get; } = new Dictionary<Guid, InfoStreamFrame>();

        public Dictionary<Guid, InfoStreamEvent> EventStreams { get; } = new Dictionary<Guid, InfoStreamEvent>();

        public Dictionary<Guid, InfoStreamSegment> SegmentStreams { get; } = new Dictionary<Guid, InfoStreamSegment>();

        public Dictionary<Guid, InfoStreamTimeStamp> TimeStampStreams { get; } = new Dictionary<Guid, InfoStreamTimeStamp>();

        /// <summary>The number of items (samples, frames, events, segments and averages, time stamps) of an entity; −1 = unknown.</summary>
        public long GetSize(Guid stream, int entityId) => sizes.TryGetValue((stream, entityId), out var size) ? size : -1;

        public void SetSize(Guid stream, int entityId, long size) => sizes[(stream, entityId)] = size;

        public void AddEventStream(Guid stream, Guid sourceStream, enEventSubType subType, string label)
        {
            EventStreams[stream] = new InfoStreamEvent { Stream = stream, SourceStream = sourceStream, DataSubType = subType, Label = label };
        }

        public void AddEventStreamEntity(Guid stream, InfoEvent entity) => EventStreams[stream].Entities.Add(entity);
    }

    /// <summary>What a file holds, read without opening it for data.</summary>
    public class InfoFile
    {
        public FileHeader FileHdr { get; set; }

        public List<int> Recordings { get; set; }
    }
}

namespace Branelor.RawDataFileIO.Hdf
{
    /// <summary>A raw data file could not be read.</summary>
    public class ExcFileIO : Exception
    {
        public ExcFileIO(string message, Exception inner = null) : base(message, inner) { }
    }
}
