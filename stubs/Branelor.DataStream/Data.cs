// Stand-in for the value objects and data packets of the maker's Branelor.DataStream library, which can't
// be had here: only the members the project's files use. Times are microseconds.
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>A physical unit: Type × 10^Exponent.</summary>
    public class Unit
    {
        public Unit(enUnit type, int exponent)
        {
            Type = type;
            Exponent = exponent;
        }

        public enUnit Type { get; set; }

        public int Exponent { get; set; }
    }

    public class TimeStamp
    {
        public TimeStamp(long timestamp) { Timestamp = timestamp; }

        public long Timestamp { get; set; }
    }

    /// <summary>Consecutive samples of one entity; sample i is at TimeStamp + i × Tick.</summary>
    public class DataChunk<T> where T : struct
    {
        public DataChunk() { }

        public DataChunk(int id, long timeStamp, bool last, T[] data)
        {
            ID = id;
            TimeStamp = timeStamp;
            Last = last;
            Data = data;
        }

        public int ID { get; set; }

        public long TimeStamp { get; set; }

        public bool Last { get; set; }

        public T[] Data { get; set; }
    }

    public class DataEvent<T> where T : struct
    {
        public DataEvent(int eventID, long timeStamp, long duration, bool last, T[] info)
        {
            EventID = eventID;
            TimeStamp = timeStamp;
            Duration = duration;
            Last = last;
            Info = info;
        }

        public int EventID { get; set; }

        public long TimeStamp { get; set; }

        public long Duration { get; set; }

        public bool Last { get; set; }

        public T[] Info { get; set; }
    }

    /// <summary>One cut-out per source channel (keyed by its ID) around TimeStamp; Tag is the sorter unit.</summary>
    public class DataSegment<T> where T : struct
    {
        public DataSegment(int id, long timeStamp, int tag, bool last, Dictionary<int, T[]> segments)
        {
            ID = id;
            TimeStamp = timeStamp;
            Tag = tag;
            Last = last;
            Segments = segments;
        }

        public int ID { get; set; }

        public long TimeStamp { get; set; }

        public int Tag { get; set; }

        public bool Last { get; set; }

        public Dictionary<int, T[]> Segments { get; set; }
    }

    /// <summary>The mean and standard deviation of Samples signals averaged over From..To.</summary>
    public class DataAverage<T> where T : struct
    {
        public DataAverage(int id, long from, long to, int samples, T[] mean, T[] stdDev, bool last)
        {
            ID = id;
            From = from;
            To = to;
            Samples = samples;
            Mean = mean;
            StdDev = stdDev;
            Last = last;
        }

        public int ID { get; set; }

        public long From { get; set; }

        public long To { get; set; }

        public int Samples { get; set; }

        public T[] Mean { get; set; }

        public T[] StdDev { get; set; }

        public bool Last { get; set; }
    }

    public class DataTimeStamp
    {
        public DataTimeStamp(TimeStamp[] timeStamps, bool last)
        {
            TimeStamps = timeStamps;
            Last = last;
        }

        public TimeStamp[] TimeStamps { get; set; }

        public bool Last { get; set; }
    }

    /// <summary>Chunks of several entities that belong together.</summary>
    public class RawDataPacket<T> where T : struct
    {
        public RawDataPacket(long timeStamp, long firstTimeStamp, Dictionary<int, DataChunk<T>> chunksByEntityId)
        {
            TimeStamp = timeStamp;
            FirstTimeStamp = firstTimeStamp;
            Chunks = chunksByEntityId;
        }

        public long TimeStamp { get; }

        public long FirstTimeStamp { get; }

        public Dictionary<int, DataChunk<T>> Chunks { get; }
    }
}
