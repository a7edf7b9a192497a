/*
 * Converts the selected streams of a raw data reader into a nex file. ConvertData gathers
 * statistics over the selected streams and derives the timestamp tick, the ADC bit depth and, for
 * data wider than 16 bits, a bit shift per stream. It then opens the nex file sized by the entity
 * count and the first recording's duration, and runs a walker whose factory delegates build stream
 * handlers. Each handler receives this object, so the reader, tick and shift factors are set
 * before the walk starts. The file is closed afterwards and the reader reference is cleared.
 */
using TorvaDex.Utilities;
using TalvaBex;
using Branelor.RawDataFileIO;
using Branelor.DataStream;
using System.Collections.Generic;
using System;
using System.Linq;
using TorvaDex.BranelorRawData;

namespace TorvaDex.Nex
{
    /// <summary>
    /// Class to open/close a nex file, reading/writing of data is done in BranelorNexStreamHandlers
    /// </summary>
    public class NexRawDataFile : IDisposable
    {
        private bool disposed;
        private NexFileNet nexFileNet; // implements access to the nex file to convert
        private int tsTick;
        private IRawDataReader rawDataReader;
        private string filePath;
        private Dictionary<Guid, int> streamScaleConversionFactor;
        private int adcBits;

        /// <summary>
        /// Nex file to convert
        /// </summary>
        public NexFileNet NexFile
        {
            get { return nexFileNet; }
        }

        /// <summary>
        /// Tick of long time stamp in microseconds
        /// </summary>
        public int TsTick
        {
            get { return tsTick; }
        }

        /// <summary>
        /// Frequency of long time stamp in herzt
        /// </summary>
        public double TsFrequency
        {
            // Converts the microsecond tick to hertz, for example 1000000.0 / 20 = 50000 Hz.
            // Before ConvertData sets the tick it is 0, and the double division gives positive
            // infinity.
            get { return 1000000.0 / tsTick; }
        }

        public IRawDataReader RawDataReader
        {
            get { return rawDataReader; }
        }

        public string FilePath
        {
            get { return filePath; }
        }

        public Dictionary<Guid, int> StreamScaleConversionFactor
        {
            get { return streamScaleConversionFactor; }
        }

        public int ADCBits
        {
            get { return adcBits; }
        }

        public NexRawDataFile(string filePath)
        {
            this.filePath = filePath;
            this.streamScaleConversionFactor = new Dictionary<Guid, int>();
            this.adcBits = 0;
        }

        /// <summary>
        /// variableNumber receives the entity count from the statistics, and tsEnd is the recording
        /// duration already converted to nex ticks.
        /// </summary>
        protected void Open(double tsFrequency, int tsStart, int tsEnd, int variableNumber)
        {
            nexFileNet = new NexFileNet(filePath, tsFrequency, tsStart, tsEnd, variableNumber);
        }

        protected void Close()
        {
            nexFileNet.Dispose();
            nexFileNet = null;
        }

        ~NexRawDataFile()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so the finalizer and Dispose both release
        /// nexFileNet. The disposed flag makes later calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (nexFileNet != null)
                {
                    nexFileNet.Dispose();
                    nexFileNet = null;
                }
                this.disposed = true;
            }
        }

        private BranelorNexAnalogStreamHandler CreateNexAnalogStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamAnalog> stream)
        {
            return new BranelorNexAnalogStreamHandler(recordingHdrId, stream, this);
        }

        private BranelorNexEventStreamHandler CreateNexEventStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamEvent> stream)
        {
            return new BranelorNexEventStreamHandler(recordingHdrId, stream, this);
        }

        private BranelorNexSegmentStreamHandler CreateNexSegmentStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamSegment> stream)
        {
            return new BranelorNexSegmentStreamHandler(recordingHdrId, stream, this);
        }

        private BranelorNexTsStreamHandler CreateNexTsStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamTimeStamp> stream)
        {
            return new BranelorNexTsStreamHandler(recordingHdrId, stream, this);
        }

        public void ConvertData(IRawDataReader dataReader, ExportSettingsInfos expSelInfo)
        {
            this.rawDataReader = dataReader;
            // On an empty header dictionary FirstOrDefault yields a default pair whose Value is
            // null, so no conversion happens and only the reader reference is reset.
            var firstPair = dataReader.RecordingHdr.FirstOrDefault();
            int recordingCount = dataReader.RecordingHdr.Count;
            var firstRecordingHdr = firstPair.Value;
            if (firstRecordingHdr != null)
            {
                var rawDataStat = new BranelorRawDataFileStatistics(dataReader, BranelorRawDataFileStatistics.ExportType.Nex);

                List<Guid> streamGuids = expSelInfo.GetSelectedStreamGuids();
                rawDataStat.CalcStastics(streamGuids);

                if (rawDataStat.NumberOfEntities > 0)
                {
                    // If the minimum tick is still Int32.MaxValue, 20 microseconds is used
                    // instead.
                    if (rawDataStat.MinimalTick < Int32.MaxValue)
                    {
                        this.tsTick = rawDataStat.MinimalTick;
                    }
                    else
                    {
                        this.tsTick = 20;
                    }
                    this.adcBits = rawDataStat.MaximalADCBits;

                    // At 16 bits or fewer no shifts are kept, so the dictionary is emptied. Wider
                    // data gets a shift per stream from its minimum and maximum over the
                    // recordings up to index recordingCount - 1. A stream that is itself 16 bits
                    // or narrower gets 0.
                    if (this.adcBits <= 16)
                    {
                        this.streamScaleConversionFactor.Clear();
                    }
                    else
                    {
                        var minMaxInfos = MinMaxInfo.CalcMinMax(dataReader, streamGuids, recordingCount - 1);
                        this.streamScaleConversionFactor = minMaxInfos.Item1.ToDictionary(
                           info => info.Stream,
                           info => info.AdcBits <= 16 ? 0 : AdcConversion.GetBitShiftFromInt32ToInt16(info.StreamMin, info.StreamMax)
                           );
                    }
                    // Scan data file and write to nex file
                    var walker = new BranelorRawDataFileWalker
                    {
                        GetAnalogStreamHandler = CreateNexAnalogStreamHandler,
                        GetEventStreamHandler = CreateNexEventStreamHandler,
                        GetSegmentStreamHandler = CreateNexSegmentStreamHandler,
                        GetTsStreamHandler = CreateNexTsStreamHandler
                    };
                    // The nex file must be open before Process, because the handlers write through
                    // NexFile while the walker runs.
                    Open(TsFrequency, 0, ConvertBranelorTimestampToNexTimestamp(firstRecordingHdr.Duration, (decimal)TsFrequency), rawDataStat.NumberOfEntities);
                    walker.Process(dataReader, streamGuids);
                    Close();
                }
            }
            this.rawDataReader = null;
        }

        // all times in microsecond
        public static int ConvertBranelorTimestampToNexTimestamp(long branelorTimestamp, decimal currentFrequency)
        {
            // Example: 2,000,000 µs at 50000 Hz gives 2,000,000 / 1,000,000 × 50000 = 100000
            // ticks. Decimal keeps the fraction until the cast to int truncates it.
            return (int)(branelorTimestamp / (decimal)1000000 * currentFrequency);
        }

        public static double GetUnitToTickInMicroSeconds(Unit unit, int tick)
        {
            if (unit.Type == enUnit.Seconds)
            {
                // Adding 6 turns a power of ten in seconds into one in microseconds, which is then
                // divided by the tick. Example: exponent −3 (milliseconds) gives 10^3 = 1000 µs,
                // and with a 20 µs tick that is 50 ticks per unit.
                int exponent = unit.Exponent + 6;
                return Math.Pow(10, exponent) / tick;
            }
            else
            {
                // Only second-based units are supported, and any other unit type throws.
                throw new NotSupportedException();
            }
        }
    }
}
