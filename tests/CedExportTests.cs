/*
 * Tests converting an MSRD raw data file, either the sample or a variant of it, into CED files
 * (.smr/.smrx) with CED64RawDataFile, then opening the written file with CED64LibNet to check its
 * time base, channel numbering, channel metadata, waves, markers and event times. Export selects
 * every stream of the first recording header, as Program does. Channel, Times and Wave read a
 * channel back into plain values that the assertions compare. Each test builds its input in a
 * fresh directory from TestFiles and deletes that directory in a finally block, whether or not the
 * assertions pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branelor.RawDataFileIO;
using Branelor.Tools;
using SelsaVel;
using TorvaDex;
using TorvaDex.CED;
using TorvaDex.Utilities;
using Xunit;

namespace Tests
{
    public class CedExportTests
    {
        private static readonly string Sample = TestFiles.Sample("Recording.msrd");

        // As Program converts a raw data file: all streams selected, the default ADC bits of the input type.
        private static ResultTuple Export(string input, string output)
        {
            IRawDataReader reader = new Reader();
            reader.FileOpen(input);
            // Only the first recording header supplies stream Guids; in the several-recordings
            // test the second recording is a copy of the first, so it has the same Guids.
            var header = reader.RecordingHdr.Values.First();
            var info = new ExportSettingsInfos();
            info.SetSelectedStreamGuids(header.AnalogStreams.Keys.Concat(header.EventStreams.Keys).Concat(header.FrameStreams.Keys)
                .Concat(header.SegmentStreams.Keys).Concat(header.TimeStampStreams.Keys).ToList());
            // The returned ResultTuple carries conversion warnings in Message, which the
            // channel-numbering test compares against.
            return new CED64RawDataFile(output).ConvertData(reader, new AdditionalConversionInfo { DefaultAdcBits = 16 }, info);
        }

        /// <summary>
        /// Returns the kind as ChanType gives it; the assertions show analog entities as 1, events
        /// as 2, time stamps as 5 and segments as 6.
        /// </summary>
        private static (int kind, string title, string units, string comment) Channel(CED64LibNet ced, int fid, int chan)
        {
            ced.GetChanTitle(fid, chan, out string title, 64);
            ced.GetChanUnits(fid, chan, out string units, 64);
            ced.GetChanComment(fid, chan, out string comment, 64);
            return (ced.ChanType(fid, chan), title, units, comment);
        }

        /// <summary>
        /// Collects every item time of a channel by asking PrevNTime for the nth item before
        /// long.MaxValue for n = 1, 2, … until it returns a negative value, then reverses the list
        /// into ascending order; for times 1000, 3000 and 7500 the calls give 7500, 3000, 1000 and
        /// then a negative value, so the result is [1000, 3000, 7500].
        /// </summary>
        private static long[] Times(CED64LibNet ced, int fid, int chan)
        {
            var times = new List<long>();
            for (int n = 1; ; n++)
            {
                long t = (long)ced.PrevNTime(fid, chan, long.MaxValue, 0, n, -1, 0);
                if (t < 0)
                    return times.AsEnumerable().Reverse().ToArray();
                times.Add(t);
            }
        }

        /// <summary>
        /// Reads at most 1000 samples from time 0 on, trims the buffer to the count ReadWaveS
        /// returns, and sets first to the time of the first sample read; the ticks test shows that
        /// one read stops at a gap between chunks.
        /// </summary>
        private static short[] Wave(CED64LibNet ced, int fid, int chan, out long first)
        {
            var data = new short[1000];
            int n = ced.ReadWaveS(fid, chan, data, data.Length, 0, long.MaxValue, out first, -1);
            return data[..n];
        }

        // Checks a CED file written from the sample: a channel per entity with its data.
        internal static void AssertHoldsSample(string path)
        {
            var ced = new CED64LibNet();
            int fid = ced.OpenFile(path, 1);
            // A negative handle fails here, before any channel is read.
            Assert.True(fid >= 0);
            // Analog entities take channels 1 and 2, followed by the segment, event and time stamp
            // streams in that order.
            Assert.Equal((1, ":E1", "mV", "InfoStreamAnalog"), Channel(ced, fid, 1));
            Assert.Equal((1, ":E2", "mV", "InfoStreamAnalog"), Channel(ced, fid, 2));
            Assert.Equal((6, "Spikes E1", "mV", "InfoStreamSegment"), Channel(ced, fid, 3));
            Assert.Equal((2, "TTL 1", "", "InfoStreamEvent"), Channel(ced, fid, 4));
            Assert.Equal((5, "Heartbeat", "", "InfoStreamTimeStamp"), Channel(ced, fid, 5));
            Assert.Equal(Enumerable.Range(0, 100).Select(i => (short)i), Wave(ced, fid, 1, out long first1));
            Assert.Equal(Enumerable.Range(0, 100).Select(i => (short)-i), Wave(ced, fid, 2, out long first2));
            Assert.Equal((0L, 0L), (first1, first2));
            var marks = new S64MarkerNet[4];
            var points = new short[20];
            // Room is given for four markers, but only two are read; only the first ten points are
            // compared.
            Assert.Equal(2, ced.ReadExtMarks(fid, 3, marks, points, 4, 0, long.MaxValue, -1));
            Assert.Equal(new long[] { 1800, 5800 }, marks.Take(2).Select(m => m.m_Time));
            Assert.Equal(new short[] { 10, 20, 30, 20, 10, -5, -10, -15, -10, -5 }, points[..10]);
            Assert.Equal(new long[] { 1000, 3000, 7500 }, Times(ced, fid, 4));
            Assert.Equal(new long[] { 500, 2500, 4500, 6500, 8500 }, Times(ced, fid, 5));
            // Closing must return 0.
            Assert.Equal(0, ced.CloseFile(fid));
        }

        /// <summary>
        /// Gives every channel a 50 µs tick and moves the chunk time stamps, then checks that the
        /// CED file keeps those ticks and the gap between chunks.
        /// </summary>
        [Fact]
        public void TimeBaseIsOneMicrosecondAndWavesKeepTheirChunkTicks()
        {
            var dir = TestFiles.NewDir();
            try
            {
                // 20 kHz (tick 50 µs); the first chunks start at 1000 µs, the second ones after a gap at 6000 µs
                var input = TestFiles.Variant(dir, root =>
                {
                    foreach (var channel in root.Descendants("InfoChannel"))
                        channel.SetAttributeValue("Tick", 50);
                    foreach (var chunk in root.Descendants("Chunk"))
                        chunk.SetAttributeValue("TimeStamp", (int)chunk.Attribute("TimeStamp") == 0 ? 1000 : 6000);
                });
                var path = Path.Combine(dir, "ticks.smr");
                Export(input, path);
                var ced = new CED64LibNet();
                int fid = ced.OpenFile(path, 1);
                // With a 1 µs time base, the channel divide equals the 50 µs tick, and the ideal
                // rate is 1 / 50 µs = 20000 Hz.
                Assert.Equal(1e-6, ced.GetTimeBase(fid));
                Assert.Equal(50UL, ced.ChanDivide(fid, 1));
                Assert.Equal(20000, ced.GetIdealRate(fid, 1));
                // Only the first block comes back: 50 samples, 0..49, starting at 1000 µs, with
                // the read stopping at the gap.
                Assert.Equal(Enumerable.Range(0, 50).Select(i => (short)i), Wave(ced, fid, 1, out long first));
                Assert.Equal(1000, first);
                var data = new short[100];
                // The first block ends at 1000 + 49 × 50 = 3450 µs, so a read from 3500 returns
                // the second block's 50 samples.
                Assert.Equal(50, ced.ReadWaveS(fid, 2, data, 100, 3500, long.MaxValue, out first, -1));
                Assert.Equal((6000L, (short)-50), (first, data[0]));
                // The second block's last sample lies at 6000 + 49 × 50 = 8450 µs, which is
                // 0.00845 s; the comparison uses 9 decimal places.
                Assert.Equal(0.00845, ced.TicksToSecs(fid, (long)ced.ChanMaxTime(fid, 2)), 9);
                ced.CloseFile(fid);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Checks that channel numbers continue across streams, that entities without samples still
        /// get a channel, and that streams without entities only produce a warning.
        /// </summary>
        [Fact]
        public void ChannelsAreNumberedOnOverStreamsAndEmptyEntitiesKeepTheirChannel()
        {
            var dir = TestFiles.NewDir();
            try
            {
                // E1 has no samples; a second analog stream (Auxilary, X1 and X2) has none at all; a third has no channels
                var input = TestFiles.Variant(dir, root =>
                {
                    var analog = root.Descendants("InfoStreamAnalog").First();
                    var second = new XElement(analog);
                    second.Elements("Chunk").Remove();
                    var info = second.Element("StreamInfo");
                    info.SetAttributeValue("Stream", "a2a2a2a2-0000-4000-8000-000000000005");
                    info.SetAttributeValue("DataSubType", "Auxilary");
                    foreach (var channel in info.Elements("InfoChannel"))
                        channel.SetAttributeValue("Label", "X" + ((int)channel.Attribute("ID") + 1));
                    analog.AddAfterSelf(second);
                    // Removing chunk ID 0 leaves E1 of the first stream without samples.
                    analog.Elements("Chunk").Where(c => (int)c.Attribute("ID") == 0).Remove();
                    var third = new XElement(second);
                    third.Element("StreamInfo").SetAttributeValue("Stream", "a3a3a3a3-0000-4000-8000-000000000006");
                    // The third stream is copied from the second, so it shares the Auxilary
                    // subtype; with its StreamInfo children removed, it has no channels.
                    third.Element("StreamInfo").Elements().Remove();
                    second.AddAfterSelf(third);
                });
                var path = Path.Combine(dir, "streams.smrx");
                // the second and the third stream each give a warning
                Assert.Equal(string.Concat(Enumerable.Repeat("No entities found for Analog stream InfoStreamAnalog ANALOG Auxilary \n", 2)), Export(input, path).Message);
                var ced = new CED64LibNet();
                int fid = ced.OpenFile(path, 1);
                // Seven channels: four analog ones, including the empty E1 and the sample-less X1
                // and X2, then segment, event and time stamp, which move to 5, 6 and 7.
                var titles = Enumerable.Range(1, 7).Select(c => Channel(ced, fid, c)).Select(c => (c.kind, c.title)).ToArray();
                Assert.Equal(new[] { (1, ":E1"), (1, ":E2"), (1, "A:X1"), (1, "A:X2"), (6, "Spikes E1"), (2, "TTL 1"), (5, "Heartbeat") }, titles);
                Assert.Empty(Wave(ced, fid, 1, out _));
                Assert.Equal(Enumerable.Range(0, 100).Select(i => (short)-i), Wave(ced, fid, 2, out _));
                Assert.Equal(new long[] { 1000, 3000, 7500 }, Times(ced, fid, 6));
                Assert.Equal(5, Times(ced, fid, 7).Length);
                ced.CloseFile(fid);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SeveralRecordingsGetTheRecordingIndexBeforeTheSmrOrSmrxExtension()
        {
            var dir = TestFiles.NewDir();
            try
            {
                var input = TestFiles.Variant(dir, root =>
                {
                    // Copying the whole recording element with ID 1 and placing it after the
                    // original gives the input two recordings.
                    var second = new XElement(root);
                    second.SetAttributeValue("ID", 1);
                    root.AddAfterSelf(second);
                });
                // Each export writes one file per recording and puts the index before the
                // extension, keeping the extension's case; the single-recording sample gets no
                // index.
                Export(input, Path.Combine(dir, "rec.smr"));
                Export(input, Path.Combine(dir, "rec.smrx"));
                Export(input, Path.Combine(dir, "rec.SMR"));
                Export(Sample, Path.Combine(dir, "one.smr"));
                // Ordinal ordering puts upper-case .SMR names before lower-case .smr ones;
                // variant.msrd is the only other file in the directory.
                Assert.Equal(new[] { "one.smr", "rec0.SMR", "rec0.smr", "rec0.smrx", "rec1.SMR", "rec1.smr", "rec1.smrx", "variant.msrd" },
                    Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
                var ced = new CED64LibNet();
                int fid = ced.OpenFile(Path.Combine(dir, "rec1.smrx"), 1);
                // The second recording is a copy of the first, so its event channel holds the same
                // times.
                Assert.Equal(new long[] { 1000, 3000, 7500 }, Times(ced, fid, 4));
                ced.CloseFile(fid);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
