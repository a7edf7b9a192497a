using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TalvaBex;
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
                r.BaseStream.Position = 544 + 208 * i;
                var v = new NexVar { Type = r.ReadInt32() };
                r.ReadInt32();
                v.Name = Encoding.ASCII.GetString(r.ReadBytes(64)).TrimEnd('\0');
                int offset = r.ReadInt32(), count = r.ReadInt32();
                r.BaseStream.Position += 16 + 16;
                v.WFrequency = r.ReadDouble();
                v.ADtoMV = r.ReadDouble();
                v.NPointsWave = r.ReadInt32();
                r.BaseStream.Position += 8;
                v.MVOffset = r.ReadDouble();
                r.BaseStream.Position = offset;
                int[] Ints(int k) => Enumerable.Range(0, k).Select(_ => r.ReadInt32()).ToArray();
                v.Ts = Ints(count);
                v.Ends = v.Type == 2 ? Ints(count) : null;
                v.FragmentStarts = v.Type == 5 ? Ints(count) : null;
                int samples = v.Type == 5 ? v.NPointsWave : v.Type == 3 ? count * v.NPointsWave : 0;
                v.Values = Enumerable.Range(0, samples).Select(_ => r.ReadInt16()).ToArray();
                vars.Add(v);
            }
            return (freq, beg, end, vars);
        }

        [Fact]
        public void VariablesOfEveryKindAreWrittenInTheNexLayout()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nex");
            try
            {
                using (var file = new NexFileNet(path, 1000, 0, 5000, 5))
                {
                    using (var n = new NeuronNet("n", 1000)) { n.AddTimestampRange(new[] { 1, 7 }); file.SaveFileVariable(n); }
                    using (var e = new EventNet("e", 1000)) { e.AddTimestampRange(new[] { 3 }); file.SaveFileVariable(e); }
                    using (var i = new IntervalNet("i", 1000)) { i.AddTimestampIntervalRange(new[] { 10, 30 }, new[] { 20, 40 }); file.SaveFileVariable(i); }
                    using (var w = new WaveformNet("w", 1000))
                    {
                        w.WaveformSamplePoints = 2;
                        w.WaveformFrequency = 500;
                        w.AddWaveform(4, new short[] { 1, 2 });
                        w.AddWaveform(9, new short[] { 3, 4 });
                        file.SaveFileVariable(w);
                    }
                    using (var c = new ContinuousNet("c", 1000))
                    {
                        c.SampleFrequency = 1000;
                        c.ADtoMilliVolt = 0.5;
                        c.MilliVoltOffset = -2;
                        c.AddSignalFragment(0, new short[] { 5, 6 });
                        c.ContinueCurrentSignalFragment(new short[] { 7 });
                        c.AddSignalFragment(100, new short[] { 8 });
                        Assert.Equal(4, c.SamplePoints);
                        file.SaveFileVariable(c);
                    }
                }
                var (freq, beg, end, vars) = ReadNex(path);
                Assert.Equal((1000.0, 0, 5000), (freq, beg, end));
                Assert.Equal(new[] { "n", "e", "i", "w", "c" }, vars.Select(v => v.Name));
                Assert.Equal(new[] { 0, 1, 2, 3, 5 }, vars.Select(v => v.Type));
                Assert.Equal(new[] { 1, 7 }, vars[0].Ts);
                Assert.Equal(new[] { 3 }, vars[1].Ts);
                Assert.Equal(new[] { 10, 30, 20, 40 }, vars[2].Ts.Concat(vars[2].Ends));
                Assert.Equal(new[] { 4, 9 }, vars[3].Ts);
                Assert.Equal((2, 500.0), (vars[3].NPointsWave, vars[3].WFrequency));
                Assert.Equal(new short[] { 1, 2, 3, 4 }, vars[3].Values);
                var c2 = vars[4];
                Assert.Equal(new[] { 0, 100, 0, 3 }, c2.Ts.Concat(c2.FragmentStarts));
                Assert.Equal(new short[] { 5, 6, 7, 8 }, c2.Values);
                Assert.Equal((1000.0, 0.5, -2.0), (c2.WFrequency, c2.ADtoMV, c2.MVOffset));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void TimestampsAreConvertedToTheFileFrequency()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nex");
            try
            {
                using (var file = new NexFileNet(path, 50000, 0, 0, 2))
                {
                    // 10 kHz samples 3 and 10 are 60 µs and 200 µs: ticks 3*5 and 10*5 at 50 kHz.
                    using (var c = new ContinuousNet("c", 10000)) { c.AddSignalFragment(3, new short[] { 1 }); c.AddSignalFragment(10, new short[] { 2 }); file.SaveFileVariable(c); }
                    using (var e = new EventNet("e", 1000)) { e.AddTimestampInSeconds(0.002); file.SaveFileVariable(e); }
                }
                var vars = ReadNex(path).Vars;
                Assert.Equal(new[] { 15, 50 }, vars[0].Ts);
                Assert.Equal(new[] { 100 }, vars[1].Ts);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void OpenFailuresThrowByTheirCode()
        {
            // Code 2: the folder does not exist; code 1: access denied (sysfs refuses writing even to root).
            Assert.Throws<IOException>(() => new NexFileNet(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "x.nex"), 1000, 0, 0, 0));
            Assert.Throws<UnauthorizedAccessException>(() => new NexFileNet("/sys/kernel/notes", 1000, 0, 0, 0));
        }
    }
}
