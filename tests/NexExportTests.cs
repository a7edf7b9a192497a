/*
 * Converts the sample recording to NEX through NexRawDataFile and checks the result by parsing the
 * file back with its own small reader. ReadNex walks the file header, then each fixed-size
 * variable header, and seeks to each variable's data to collect timestamps, interval ends,
 * fragment starts and 16-bit samples into NexVar records. Export writes a temporary file from a
 * recording with every stream selected and reads it back. AssertHoldsSample states what the sample
 * must yield, and ProgramTests also applies it to files the program writes. The facts cover gaps
 * in continuous data, the millivolt offset, a repeated conversion and failures opening the output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Branelor.RawDataFileIO;
using TalvaBex;
using TorvaDex.Nex;
using TorvaDex.Utilities;
using Xunit;

namespace Tests
{
    public class NexExportTests
    {
        // One variable of a .nex file, read from the published NEX v1 layout.
        class NexVar
        {
            public int Type, NPointsWave;
            public string Name;
            public double WFrequency, ADtoMV, MVOffset;
            public int[] Ts, Ends, FragmentStarts;
            public short[] Values;
        }

        /// <summary>
        /// Returns the file's timestamp frequency, start and end ticks, and one NexVar per variable
        /// in header order; a file that does not start with the NEX1 magic fails the test at once.
        /// </summary>
        static (double Freq, int Beg, int End, List<NexVar> Vars) ReadNex(string path)
        {
            using var r = new BinaryReader(File.OpenRead(path));
            Assert.Equal("NEX1", Encoding.ASCII.GetString(r.ReadBytes(4)));
            r.BaseStream.Position = 264;
            double freq = r.ReadDouble();
            int beg = r.ReadInt32(), end = r.ReadInt32(), n = r.ReadInt32();
            var vars = new List<NexVar>();
            for (int i = 0; i < n; i++)
            {
                // Variable headers are 208 bytes each, starting at byte 544, so the third (i = 2)
                // starts at 960; seeking here on every pass also undoes the jump to the previous
                // variable's data.
                r.BaseStream.Position = 544 + 208 * i;
                var v = new NexVar { Type = r.ReadInt32() };
                // The int after the type is read only to move past it.
                r.ReadInt32();
                v.Name = Encoding.ASCII.GetString(r.ReadBytes(64)).TrimEnd('\0');
                int offset = r.ReadInt32(), count = r.ReadInt32();
                // Skips the 32 bytes that lie between the data count and the waveform frequency.
                r.BaseStream.Position += 16 + 16;
                v.WFrequency = r.ReadDouble();
                v.ADtoMV = r.ReadDouble();
                v.NPointsWave = r.ReadInt32();
                r.BaseStream.Position += 8;
                v.MVOffset = r.ReadDouble();
                // The data offset is absolute, so the data is read from there whatever was read
                // before.
                r.BaseStream.Position = offset;
                int[] Ints(int k) => Enumerable.Range(0, k).Select(_ => r.ReadInt32()).ToArray();
                v.Ts = Ints(count);
                // Interval ends and fragment starts follow the timestamps and hold as many
                // entries; other types leave them null.
                v.Ends = v.Type == 2 ? Ints(count) : null;
                v.FragmentStarts = v.Type == 5 ? Ints(count) : null;
                // Continuous variables (type 5) store NPointsWave samples in all, across all
                // fragments; waveforms (type 3) store NPointsWave samples per timestamp, so 2
                // cut-outs of 5 points give 10 shorts; other types store none.
                int samples = v.Type == 5 ? v.NPointsWave : v.Type == 3 ? count * v.NPointsWave : 0;
                v.Values = Enumerable.Range(0, samples).Select(_ => r.ReadInt16()).ToArray();
                vars.Add(v);
            }
            return (freq, beg, end, vars);
        }

        static readonly string Sample = TestFiles.Sample("Recording.msrd");

        // Converts a recording as Program does: all streams selected, NexRawDataFile.ConvertData.
        static (double Freq, int Beg, int End, List<NexVar> Vars) Export(string recording)
        {
            // A fresh GUID name keeps runs from sharing a file, and the finally deletes it even
            // when reading or asserting fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nex");
            try
            {
                var reader = new Reader();
                reader.FileOpen(recording);
                var header = reader.RecordingHdr[0];
                var infos = new ExportSettingsInfos();
                // Selects the keys of all four stream kinds, so every entity of the recording can
                // become a variable.
                infos.SetSelectedStreamGuids(header.AnalogStreams.Keys.Concat(header.EventStreams.Keys)
                    .Concat(header.SegmentStreams.Keys).Concat(header.TimeStampStreams.Keys).ToList());
                // The using ends before ReadNex, so the writer is disposed before the file is
                // opened for reading.
                using (var nex = new NexRawDataFile(path))
                    nex.ConvertData(reader, infos);
                return ReadNex(path);
            }
            finally { File.Delete(path); }
        }

        // Checks a .nex file written from the sample: a variable per entity with its values.
        internal static void AssertHoldsSample(string path)
        {
            var (freq, beg, end, vars) = ReadNex(path);
            // The 100 µs tick of the analog channels gives 10 kHz; the 10 ms recording ends at tick 100.
            Assert.Equal((10000.0, 0, 100), (freq, beg, end));
            // Expected order: the two electrode channels, then the event, cut-out and heartbeat
            // entities.
            Assert.Equal(new[] {
                "AnSt-Label_E1_ID_0_Str_Electrode Raw Data", "AnSt-Label_E2_ID_1_Str_Electrode Raw Data",
                "EvSt-Label_TTL 1_ID_0_Str_Digital Events", "SeSt-Label_Spikes E1_ID_0_Str_Spike Cutouts",
                "TsSt-Label_Heartbeat_ID_0_Str_Heartbeat Timestamps" }, vars.Select(v => v.Name));
            // In NEX numbering 5 is continuous, 2 interval, 3 waveform and 0 neuron, matching the
            // cases ReadNex handles.
            Assert.Equal(new[] { 5, 5, 2, 3, 0 }, vars.Select(v => v.Type));
            // E2 holds the negated ramp of E1, so one loop checks both, using a sign.
            foreach (var (c, sign) in new[] { (vars[0], 1), (vars[1], -1) })
            {
                // A single fragment, starting at tick 0 and at sample 0, so Ts and FragmentStarts
                // each hold one 0.
                Assert.Equal(new[] { 0, 0 }, c.Ts.Concat(c.FragmentStarts));
                Assert.Equal(Enumerable.Range(0, 100).Select(i => (short)(sign * i)), c.Values);
                Assert.Equal((10000.0, 1e-9, 0.0), (c.WFrequency, c.ADtoMV, c.MVOffset));
            }
            // Events at 1000, 3000 (500 µs long) and 7500 µs; one has a duration, so all are intervals.
            Assert.Equal(new[] { 10, 30, 75, 10, 35, 75 }, vars[2].Ts.Concat(vars[2].Ends));
            // Cut-outs at 2000 and 6000 µs start 200 µs earlier.
            var w = vars[3];
            // At 100 µs per tick, 2000 − 200 = 1800 µs is tick 18 and 6000 − 200 = 5800 µs is tick
            // 58.
            Assert.Equal(new[] { 18, 58 }, w.Ts);
            Assert.Equal((5, 10000.0, 1e-9), (w.NPointsWave, w.WFrequency, w.ADtoMV));
            // The two 5-point cut-outs follow each other: first the positive one, then the
            // negative one.
            Assert.Equal(new short[] { 10, 20, 30, 20, 10, -5, -10, -15, -10, -5 }, w.Values);
            // Heartbeats at 500 µs and every 2000 µs after it, that is ticks 5 to 85 in steps of
            // 20.
            Assert.Equal(new[] { 5, 25, 45, 65, 85 }, vars[4].Ts);
        }

        [Fact]
        public void ContinuousDataIsSplitIntoFragmentsAtGaps()
        {
            // E1 gets 1e6 samples (read chunk by chunk): 400000 at 0 µs, 400000 right after them and
            // 200000 after a 10 s gap, the values being the chunk's number.
            string Chunk(long ts, int n, int v) => $"<Chunk ID=\"0\" TimeStamp=\"{ts}\">{string.Join(" ", Enumerable.Repeat(v, n))}</Chunk>";
            // On each line, everything from the first <Chunk to the last </Chunk> is dropped, and
            // the three new chunks go before the closing tag of the analog stream info.
            string text = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(Sample), "<Chunk .*</Chunk>", "")
                .Replace("</InfoStreamAnalog>", Chunk(0, 400000, 1) + Chunk(40000000, 400000, 2) + Chunk(90000000, 200000, 3) + "</InfoStreamAnalog>");
            string recording = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msrd");
            File.WriteAllText(recording, text);
            try
            {
                // Only the first variable, electrode E1, is checked.
                var c = Export(recording).Vars[0];
                // At 100 µs per tick the last chunk starts at 90000000 / 100 = 900000; the second
                // chunk starts at 40 s, exactly where the first chunk's 400000 samples end, so it
                // continues fragment one.
                Assert.Equal(new[] { 0, 900000 }, c.Ts);
                // Fragment starts count samples, so the second fragment starts after 400000 +
                // 400000 = 800000 samples.
                Assert.Equal(new[] { 0, 800000 }, c.FragmentStarts);
                // Each chunk's value marks its samples, so the count per value shows that no
                // sample was lost or duplicated.
                Assert.Equal(new[] { (1, 400000), (2, 400000), (3, 200000) },
                    c.Values.GroupBy(v => (int)v).Select(g => (g.Key, g.Count())));
            }
            finally { File.Delete(recording); }
        }

        [Fact]
        public void MilliVoltOffsetTakesOffTheAdZero()
        {
            // NEX gives mV = value × ADtoMV + MVOffset; the recording's value is (raw − ADZero) × factor.
            string recording = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msrd");
            // Replace changes every ADZero="0" attribute, which is why both the analog variable
            // and the cut-out variable carry the offset.
            File.WriteAllText(recording, File.ReadAllText(Sample).Replace("ADZero=\"0\"", "ADZero=\"10\""));
            try
            {
                var vars = Export(recording).Vars;
                // ADZero 10 times ADtoMV 1e-9 gives an offset of −1e-8, compared to 15 decimal
                // places.
                Assert.Equal(-10e-9, vars[0].MVOffset, 15);
                Assert.Equal(-10e-9, vars[3].MVOffset, 15);
            }
            finally { File.Delete(recording); }
        }

        [Fact]
        public void ASecondConversionWritesItsFileToo()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nex");
            try
            {
                var reader = new Reader();
                reader.FileOpen(Sample);
                var infos = new ExportSettingsInfos();
                // Only the analog streams are selected here.
                infos.SetSelectedStreamGuids(reader.RecordingHdr[0].AnalogStreams.Keys.ToList());
                using var nex = new NexRawDataFile(path);
                nex.ConvertData(reader, infos);
                // Deleting the output between the two calls shows that the second ConvertData on
                // the same object writes the file anew.
                File.Delete(path);
                nex.ConvertData(reader, infos);
                // These are the first three samples of E1's ramp.
                Assert.Equal(new short[] { 0, 1, 2 }, ReadNex(path).Vars[0].Values[..3]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void OpenFailuresThrowByTheirCode()
        {
            // Code 2: the folder does not exist; code 1: access denied (sysfs refuses writing even to root).
            Assert.Throws<IOException>(() => new NexFileNet(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "x.nex"), 1000, 0, 0, 0));
            // This path exists only on Linux.
            Assert.Throws<UnauthorizedAccessException>(() => new NexFileNet("/sys/kernel/notes", 1000, 0, 0, 0));
        }
    }
}
