/*
 * Opens a sample .mcd recording through McdFileConverter and checks what the resulting
 * IRawDataReader exposes. This covers the header, stream and channel metadata, analog chunks,
 * events and spike segments, and shows that times are µs from the recording start. Files that are
 * missing or truncated must throw ExcFileIO. The last test reads channel counts from the same
 * sample with CMC_StreamFileNet and checks the electrode layout built from them, including how its
 * MEA and hardware configurations change.
 */
using System;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.RawDataFileIO.Hdf;
using MC_StreamNetLib;
using TorvaDex;
using Xunit;

namespace Tests
{
    public class McdInputTests
    {
        static readonly string Sample = TestFiles.Sample("Recording.mcd");

        static IRawDataReader Open(string path) =>
            new McdFileConverter { BaseDataFilePath = Path.GetDirectoryName(path) }.OpenMcdFile(new ExperimentFileInfo { FileName = path, FileDirectory = Path.GetDirectoryName(path) });

        [Fact]
        public void OpenMcdFileGivesTheSampleStreamsChannelsAndValues()
        {
            IRawDataReader reader = Open(Sample);
            RecordingHeader header = reader.RecordingHdr[0];
            Assert.Equal(("McdRec1", new DateTime(2026, 3, 14, 9, 26, 53, 589), 1000L), (reader.FileHdr.ProgramName, reader.FileHdr.Date, header.Duration));
            Assert.Equal(new[] { "Electrode Raw Data", "Analog Raw Data", "Digital Data" }, header.AnalogStreams.Values.Select(s => s.Label));
            InfoStreamAnalog elec = header.AnalogStreams.Values.First();
            Assert.Equal(new[] { "12", "13", "14", "15" }, elec.Entities.Select(c => c.Label));
            InfoChannel channel = elec.Entities[1];
            Assert.Equal((100L, 0, 100000L, enUnit.V, -12), (channel.Tick, channel.ADZero, channel.ConversionFactor, channel.Unit.Type, channel.Unit.Exponent));
            reader.SetReaderPosition(0, elec.Stream);
            // The two chunks together hold the ten values 100..109, and only the second is marked
            // Last.
            DataChunk<int> first = reader.ReadNextAnalog<int>(elec.Stream, 1, 4), second = reader.ReadNextAnalog<int>(elec.Stream, 1, 4);
            Assert.Equal((false, true), (first.Last, second.Last));
            Assert.Equal(Enumerable.Range(100, 10), first.Data.Concat(second.Data));
            // A read past the last chunk returns null rather than an empty chunk.
            Assert.Null(reader.ReadNextAnalog<int>(elec.Stream, 1, 4));
            // Channel 0 of the last analog stream, "Digital Data", alternates between 0 and 1.
            Assert.Equal(new[] { 0, 1, 0, 1, 0 }, reader.GetChannelData<int>(0, header.AnalogStreams.Values.Last().Stream, 6)[0].Take(5));

            InfoStreamEvent trigger = header.EventStreams.Values.Single();
            // Index 4 of the trigger's source channels is labelled "A1".
            Assert.Equal(("Trigger 1", enEventSubType.Trigger, "A1"), (trigger.Label, trigger.DataSubType, trigger.Entities[0].SourceChannels[4].Label));
            Assert.Equal(new[] { 120L, 730L }, reader.GetEvents<int>(0, trigger.Stream, 0).Select(e => e.TimeStamp));

            InfoStreamSegment spikes = header.SegmentStreams.Values.Single();
            // The spike stream has two segments, with pre and post intervals of 200 and 300.
            Assert.Equal((200L, 300L, 2L), (spikes.Entities[0].PreInterval, spikes.Entities[0].PostInterval, header.GetSize(spikes.Stream, 0)));
            reader.SetReaderPosition(0, spikes.Stream, 0);
            DataSegment<int> spike = reader.ReadNextSegment<int>(spikes.Stream, 0, 2);
            Assert.Equal((250L, 0, false), (spike.TimeStamp, spike.Tag, spike.Last));
            Assert.Equal(Enumerable.Range(100, 5), spike.Segments[0]);
            // Tuple elements are evaluated left to right, so the second call is the third read,
            // after the segment at 800, and it returns null.
            Assert.Equal((800L, true), (reader.ReadNextSegment<int>(spikes.Stream, 0, 2).TimeStamp, reader.ReadNextSegment<int>(spikes.Stream, 0, 2) == null));
            reader.SetReaderPosition(0, spikes.Stream, 2);
            // After positioning at 2, this read returns the segment at 400.
            Assert.Equal(400L, reader.ReadNextSegment<int>(spikes.Stream, 2, 1, 2).TimeStamp);
        }

        [Fact]
        public void TimesAreMicrosecondsFromTheRecordingStart()
        {
            // The sample starts at 09:26:53.589793238; its second chunk starts 500 µs later, and its
            // first trigger 120.3 µs after the start.
            IRawDataReader reader = Open(Sample);
            RecordingHeader header = reader.RecordingHdr[0];
            // The header time is in DateTime ticks of 100 ns, so the 793.2 µs beyond the whole
            // milliseconds adds 7932 ticks.
            Assert.Equal(new DateTime(2026, 3, 14, 9, 26, 53, 589).Ticks + 7932, header.TimeStamp);
            Guid analog = header.AnalogStreams.Keys.ElementAt(1);
            reader.SetReaderPosition(0, analog, 4);
            // Chunk times are relative to the recording start: 0 and then 500.
            Assert.Equal(new[] { 0L, 500L }, new[] { reader.ReadNextAnalog<int>(analog, 4, 4), reader.ReadNextAnalog<int>(analog, 4, 4) }.Select(c => c.TimeStamp));
            // The trigger at 120.3 µs reads back as 120; the fraction is not kept.
            Assert.Equal(120L, reader.GetEvents<int>(0, header.EventStreams.Keys.Single(), 0)[0].TimeStamp);
        }

        [Fact]
        public void AFileThatFailsToOpenThrows()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mcd");
            Assert.Throws<ExcFileIO>(() => Open(path));
            // A file that starts like an MCD file but ends right away must fail the same way as a
            // missing one.
            File.WriteAllText(path, "MCD1 but not more");
            try
            {
                Assert.Throws<ExcFileIO>(() => Open(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LayoutFromTheSampleCountsGivesKindAndPositionAndKeepsItsConfigurations()
        {
            using var file = new CMC_StreamFileNet();
            Assert.Equal(FileOpenResultNet.Opened, file.OpenFile(Sample));
            using var layout = new CMC_LayoutNet();
            // The sample's counts build the layout; the second InitLayoutIfNeeded below passes 7,
            // 4, 2 and 1 as literals.
            layout.InitLayoutIfNeeded(MeaSourceTypeNet.FINALMEA, (uint)file.GetTotalChannels(), (uint)file.GetElectrodeChannels(),
                (uint)file.GetAnalogChannels(), (uint)file.GetDigitalChannels());
            Assert.Equal(7u, layout.GetCount());
            // Seven channels: four VOTAGE, two ANALOG and one DIGITAL; index 7, past the count,
            // reads NOCONN.
            Assert.Equal(new[] { MeaSubTypeNet.VOTAGE, MeaSubTypeNet.VOTAGE, MeaSubTypeNet.VOTAGE, MeaSubTypeNet.VOTAGE, MeaSubTypeNet.ANALOG,
                MeaSubTypeNet.ANALOG, MeaSubTypeNet.DIGITAL, MeaSubTypeNet.NOCONN }, Enumerable.Range(0, 8).Select(h => layout.GetMeaSubType((ushort)h)));
            // Electrodes sit on MEA 0, and the first analog channel has no MEA number.
            Assert.Equal(new[] { 0, 0, 0, 0, -1 }, Enumerable.Range(0, 5).Select(h => layout.GetMeaNumber((ushort)h)));
            // 8x8 without corners, column by column: electrodes 0..3 sit in column 1, rows 2..5.
            Assert.Equal(new[] { "1,2", "1,3", "1,4", "1,5", "-1,-1" },
                Enumerable.Range(0, 5).Select(h => layout.GetRelativeChannelPosX(0, (uint)h) + "," + layout.GetRelativeChannelPosY(0, (uint)h)));
            Assert.Equal((1, 1), (layout.GetNumberOfConfigAmps(), layout.GetNumberOfConfigMEAs()));

            var mea = layout.GetMeaConfig();
            // Switching the MEA type to "6x10" moves electrode 3 to column 4, row 1.
            mea.ChangeType(0, mea.GetAvail().GetAvailTypeIndex("6x10"));
            Assert.Equal((4, 1), (layout.GetRelativeChannelPosX(0, 3), layout.GetRelativeChannelPosY(0, 3)));
            mea.AddNewType(0, 0);
            mea.MoveType(1, -1);
            // A second type is added and moved up one place, and the selected type indexes read 0
            // and 1.
            Assert.Equal(new[] { 0, 1 }, new[] { mea.GetSelectedTypeIndex(0), mea.GetSelectedTypeIndex(1) });
            mea.ChangeTypeOffset(1, 0);
            mea.RemoveType(0);
            // After removing type 0, one layout remains, with type index 1 and offset 0.
            Assert.Equal((1, 1, 0, 0), (mea.GetNumberOfLayouts(), mea.GetSelectedTypeIndex(0), mea.GetSelectedOffsetIndex(0), mea.GetSelectedOffsetAsInt(0)));
            mea.RemoveAll();
            layout.InitLayoutIfNeeded(MeaSourceTypeNet.FINALMEA, 7, 4, 2, 1);
            // Calling InitLayoutIfNeeded again with the same counts after RemoveAll does not bring
            // an MEA configuration back, and electrode 0 has no MEA number.
            Assert.Equal((0, -1), (layout.GetNumberOfConfigMEAs(), layout.GetMeaNumber(0)));

            var hw = layout.GetHwConfig();
            var avail = hw.GetAvail();
            Assert.Equal((3, 4, 0, 6), (hw.GetNumberOfLayouts(), hw.GetSelectedOffsetAsInt(1), avail.GetAvailOffsetIndex(2, 6), avail.GetAvailOffsetAsInt(2, 0)));
        }
    }
}
