/*
 * Gathers summary figures over the streams chosen for export: how many variables there are, the
 * smallest Tick, and the range of ADC bit counts. CalcStastics sets up a BranelorRawDataFileWalker
 * with one factory per stream kind and runs it over the reader. The walker builds a handler per
 * recording and stream kind, and each handler's ProcessItem adds its streams into the single
 * StatisticalValues instance held here. The read-only properties expose that shared state, so they
 * only mean something after CalcStastics has run. The export type decides whether frame streams
 * are visited and how analog channels are counted.
 */
using System;
using System.Collections.Generic;

using Branelor.RawDataFileIO;
using Branelor.DataStream;

namespace TorvaDex.BranelorRawData 
{
    public class BranelorRawDataFileStatistics
    {
        /// <summary>
        /// Target format of the export. Nex and CED leave frame streams out of the statistics, and
        /// Nex also changes which analog channels count as variables.
        /// </summary>
        public enum ExportType : int { Hdf5, Nex, CED, ASCII};

        /// <summary>
        /// Running totals shared by every handler of one statistics object. Handlers change the
        /// fields in place, so one reference collects results across all recordings and stream
        /// kinds.
        /// </summary>
        public class StatisticalValues
        {
            public int NumberOfVariables;
            public int MinimalTick;
            public int MinimalADCBits;
            public int MaximalADCBits;

            public StatisticalValues()
            {
                this.NumberOfVariables = 0;
                // Minima start at int.MaxValue and the maximum at int.MinValue so that the first
                // channel seen replaces them. If no channel with Tick or ADCBits is visited, these
                // starting values stay and are what the properties return.
                this.MinimalTick = int.MaxValue;
                this.MinimalADCBits = int.MaxValue;
                this.MaximalADCBits = int.MinValue;
            }

        }

        private ExportType exportType;
        private IRawDataReader dataReader;
        private StatisticalValues stat;

        public int NumberOfEntities {
            get { return this.stat.NumberOfVariables; }
        }

        public int MinimalTick
        {
            get { return this.stat.MinimalTick; }
        }

        public int MinimalADCBits
        {
            get { return this.stat.MinimalADCBits; }
        }

        public int MaximalADCBits
        {
            get { return this.stat.MaximalADCBits; }
        }

        /// <summary>
        /// True when every visited channel had the same ADC bit count. With no channel visited, the
        /// starting values differ (int.MaxValue against int.MinValue), so it reads false. Example:
        /// bits 16 and 24 give Minimal 16, Maximal 24 and false.
        /// </summary>
        public bool IsADCBitCountConstant
        {
            get { return this.stat.MinimalADCBits == this.stat.MaximalADCBits; }
        }

        public BranelorRawDataFileStatistics(IRawDataReader dataReader, ExportType exportType)
        {
            this.dataReader = dataReader;
            this.exportType = exportType;
            // Created once per instance and never reset, so a second CalcStastics call adds onto
            // the figures of the first.
            this.stat = new StatisticalValues();
        }

        /// <summary>
        /// Passing null for guidsForExport makes the walker visit every stream of each recording,
        /// while a list restricts it to streams whose Guid is listed. The figures are complete once
        /// Process returns.
        /// </summary>
        public void CalcStastics(List<Guid> guidsForExport)
        {
            BranelorRawDataFileWalker rdfWalker = new BranelorRawDataFileWalker();

            rdfWalker.GetAnalogStreamHandler = this.CreateStatisticAnalogStreamHandler;

            if (this.exportType == ExportType.Nex || this.exportType == ExportType.CED)
            {
                // A null factory makes the walker skip frame streams entirely, so for Nex and CED
                // frame channels add nothing to the count, the Tick or the ADC bits.
                rdfWalker.GetFrameStreamHandler = null;
            }
            else
            {
                rdfWalker.GetFrameStreamHandler = this.CreateStatisticFrameStreamHandler;
            }

            rdfWalker.GetEventStreamHandler = this.CreateStatisticEventStreamHandler;
            rdfWalker.GetSegmentStreamHandler = this.CreateStatisticSegmentStreamHandler;
            rdfWalker.GetTsStreamHandler = this.CreateStatisticTsStreamHandler;

            rdfWalker.Process(this.dataReader, guidsForExport);
        }

        /// <summary>
        /// Each factory hands the shared stat to a new handler. The walker calls a factory once for
        /// every recording that has matching streams of that kind.
        /// </summary>
        private BranelorStatAnalogStreamHandler CreateStatisticAnalogStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamAnalog> stream)
        {
            return new BranelorStatAnalogStreamHandler(recordingHdrId, stream, this.stat, this.exportType);
        }

        private BranelorStatFrameStreamHandler CreateStatisticFrameStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamFrame> stream)
        {
            return new BranelorStatFrameStreamHandler(recordingHdrId, stream, this.stat);
        }

        private BranelorStatEventStreamHandler CreateStatisticEventStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamEvent> stream)
        {
            return new BranelorStatEventStreamHandler(recordingHdrId, stream, this.stat);
        }

        private BranelorStatSegmentStreamHandler CreateStatisticSegmentStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamSegment> stream)
        {
            return new BranelorStatSegmentStreamHandler(recordingHdrId, stream, this.stat);
        }

        private BranelorStatTsStreamHandler CreateStatisticTsStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamTimeStamp> stream)
        {
            return new BranelorStatTsStreamHandler(recordingHdrId, stream, this.stat);
        }

        /// <summary>
        /// Adds analog streams into the shared totals. Only this handler receives the export type,
        /// because analog counting differs for Nex.
        /// </summary>
        public class BranelorStatAnalogStreamHandler : BranelorStreamHandlerBase<InfoStreamAnalog>
        {
            private StatisticalValues stat;
            private ExportType exportType;

            public BranelorStatAnalogStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamAnalog> stream, StatisticalValues stat, ExportType exportType) :
                base(recordingHdrId, stream)
            {
                this.stat = stat;
                this.exportType = exportType;
            }

            protected override void ProcessItem(KeyValuePair<Guid, InfoStreamAnalog> item)
            {
                // For Nex, every channel still updates MinimalTick and the ADC bit range, but only
                // channels whose unit type is V add to NumberOfVariables. Example: one channel in
                // V with 12 bits and one in another unit with 16 bits give one variable and a bit
                // range of 12 to 16.
                if (this.exportType == ExportType.Nex)
                {
                    foreach (InfoChannel chInfo in item.Value.Entities.GetItems().Values)
                    {
                        if (chInfo.Tick < this.stat.MinimalTick)
                        {
                            this.stat.MinimalTick = (int)chInfo.Tick;
                        }

                        // for nexfile only count analog channels
                        if (chInfo.Unit.Type == enUnit.V)
                        {
                            this.stat.NumberOfVariables++;
                        }

                        if (chInfo.ADCBits < this.stat.MinimalADCBits)
                        {
                            this.stat.MinimalADCBits = chInfo.ADCBits;
                        }

                        if (chInfo.ADCBits > this.stat.MaximalADCBits)
                        {
                            this.stat.MaximalADCBits = chInfo.ADCBits;
                        }
                    }
                }
                else
                {
                    // count all channels
                    this.stat.NumberOfVariables += item.Value.Entities.Count;

                    // The count added just above already covers every channel regardless of unit,
                    // so this loop only tracks Tick and the ADC bit range.
                    foreach (InfoChannel chInfo in item.Value.Entities.GetItems().Values)
                    {
                        if (chInfo.Tick < this.stat.MinimalTick)
                        {
                            this.stat.MinimalTick = (int)chInfo.Tick;
                        }

                        if (chInfo.ADCBits < this.stat.MinimalADCBits)
                        {
                            this.stat.MinimalADCBits = chInfo.ADCBits;
                        }

                        if (chInfo.ADCBits > this.stat.MaximalADCBits)
                        {
                            this.stat.MaximalADCBits = chInfo.ADCBits;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts every frame entity and feeds Tick and ADC bits from the InfoFrame entries. It
        /// only runs when the export type is neither Nex nor CED.
        /// </summary>
        public class BranelorStatFrameStreamHandler : BranelorStreamHandlerBase<InfoStreamFrame>
        {
            private StatisticalValues stat;

            public BranelorStatFrameStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamFrame> stream, StatisticalValues stat) :
                base(recordingHdrId, stream)
            {
                this.stat = stat;
            }

            protected override void ProcessItem(KeyValuePair<Guid, InfoStreamFrame> item)
            {
                // count all channels
                this.stat.NumberOfVariables += item.Value.Entities.Count;

                foreach (InfoFrame chInfo in item.Value.Entities.GetItems().Values)
                {
                    if (chInfo.Tick < this.stat.MinimalTick)
                    {
                        this.stat.MinimalTick = (int)chInfo.Tick;
                    }

                    if (chInfo.ADCBits < this.stat.MinimalADCBits)
                    {
                        this.stat.MinimalADCBits = chInfo.ADCBits;
                    }

                    if (chInfo.ADCBits > this.stat.MaximalADCBits)
                    {
                        this.stat.MaximalADCBits = chInfo.ADCBits;
                    }
                }
            }
        }

        /// <summary>
        /// Event entities only raise the variable count and never touch Tick or ADC bits. A
        /// selection with only event streams therefore leaves those at their starting values.
        /// </summary>
        public class BranelorStatEventStreamHandler : BranelorStreamHandlerBase<InfoStreamEvent>
        {
            private StatisticalValues stat;

            public BranelorStatEventStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamEvent> stream, StatisticalValues stat) :
                base(recordingHdrId, stream)
            {
                this.stat = stat;
            }

            protected override void ProcessItem(KeyValuePair<Guid, InfoStreamEvent> item)
            {
                // count all channels
                this.stat.NumberOfVariables += item.Value.Entities.Count;
            }
        }

        /// <summary>
        /// Each segment entity counts as one variable, while Tick and ADC bits come from the source
        /// channels of each segment. A segment with three source channels adds one to the count but
        /// checks three channels.
        /// </summary>
        public class BranelorStatSegmentStreamHandler : BranelorStreamHandlerBase<InfoStreamSegment>
        {
            private StatisticalValues stat;

            public BranelorStatSegmentStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamSegment> stream, StatisticalValues stat) :
                base(recordingHdrId, stream)
            {
                this.stat = stat;
            }

            protected override void ProcessItem(KeyValuePair<Guid, InfoStreamSegment> item)
            {
                // count all channels
                this.stat.NumberOfVariables += item.Value.Entities.Count;

                foreach (InfoSegment seg in item.Value.Entities.GetItems().Values)
                {
                    foreach (InfoChannel chInfo in seg.SourceChannels.Values)
                    {
                        if (chInfo.Tick < this.stat.MinimalTick)
                        {
                            this.stat.MinimalTick = (int)chInfo.Tick;
                        }

                        if (chInfo.ADCBits < this.stat.MinimalADCBits)
                        {
                            this.stat.MinimalADCBits = chInfo.ADCBits;
                        }

                        if (chInfo.ADCBits > this.stat.MaximalADCBits)
                        {
                            this.stat.MaximalADCBits = chInfo.ADCBits;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Timestamp entities, like events, only add to NumberOfVariables.
        /// </summary>
        public class BranelorStatTsStreamHandler : BranelorStreamHandlerBase<InfoStreamTimeStamp>
        {
            private StatisticalValues stat;

            public BranelorStatTsStreamHandler(int recordingHdrId, Dictionary<Guid, InfoStreamTimeStamp> stream, StatisticalValues stat) :
                base(recordingHdrId, stream)
            {
                this.stat = stat;
            }

            protected override void ProcessItem(KeyValuePair<Guid, InfoStreamTimeStamp> item)
            {
                // count all channels
                this.stat.NumberOfVariables += item.Value.Entities.Count;
            }
        }
    }
}
