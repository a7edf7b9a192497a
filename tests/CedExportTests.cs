using System;
using System.IO;
using SelsaVel;
using Xunit;

namespace Tests
{
    public class CedExportTests
    {
        [Fact]
        public void WrapperWritesChannelsAndReadsThemBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".smrx");
            var ced = new CED64LibNet();
            int fid = ced.Create(path, 4, -1);
            Assert.True(fid >= 0);
            Assert.Equal(0, ced.SetTimeBase(fid, 1e-6));
            Assert.Equal(0, ced.SetWaveChan(fid, 1, 50, 1, 20000));
            ced.SetChanTitle(fid, 1, "E:ch1");
            ced.SetChanUnits(fid, 1, "mV");
            ced.SetChanComment(fid, 1, "Analog");
            Assert.Equal(150, ced.WriteWaveS(fid, 1, new short[] { 1, -2, 3 }, 3, 0));
            Assert.Equal(250, ced.WriteWaveS(fid, 1, new short[] { 4, 5 }, 2, 150));
            Assert.Equal(0, ced.SetEventChan(fid, 2, 100, 2));
            Assert.Equal(0, ced.WriteEvents(fid, 2, new long[] { 10, 70 }, 2));
            Assert.Equal(0, ced.SetMarkerChan(fid, 3, 100, 5));
            Assert.Equal(0, ced.WriteMarkers(fid, 3, new S64MarkerNet { m_Time = 33, m_Code1 = 7 }, 1));
            Assert.Equal(0, ced.SetExtMarkChan(fid, 4, 20000, 6, 3, 1, 50));
            Assert.Equal(0, ced.Write1WaveMark(fid, 4, new S64MarkerNet { m_Time = 500 }, new short[] { 9, 8 }, 2));
            Assert.True(ced.WriteEvents(fid, 2, new long[] { 5 }, 1) < 0);
            Assert.Equal(0, ced.CloseFile(fid));
            try
            {
                fid = ced.OpenFile(path, 1);
                Assert.True(fid >= 0);
                Assert.Equal(1e-6, ced.GetTimeBase(fid));
                Assert.Equal(new[] { 1, 2, 5, 6 }, new[] { ced.ChanType(fid, 1), ced.ChanType(fid, 2), ced.ChanType(fid, 3), ced.ChanType(fid, 4) });
                Assert.Equal(50UL, ced.ChanDivide(fid, 1));
                ced.GetChanTitle(fid, 1, out string title, 32);
                ced.GetChanUnits(fid, 1, out string units, 32);
                ced.GetChanComment(fid, 1, out string comment, 32);
                Assert.Equal(("E:ch1", "mV", "Analog"), (title, units, comment));
                var wave = new short[10];
                Assert.Equal(5, ced.ReadWaveS(fid, 1, wave, 10, 0, 1000, out long first, -1));
                Assert.Equal(0, first);
                Assert.Equal(new short[] { 1, -2, 3, 4, 5 }, wave[..5]);
                Assert.Equal(200UL, ced.ChanMaxTime(fid, 1));
                Assert.Equal(70UL, ced.PrevNTime(fid, 2, 1000, 0, 1, -1, 0));
                Assert.Equal(10UL, ced.PrevNTime(fid, 2, 1000, 0, 2, -1, 0));
                var marks = new S64MarkerNet[2];
                Assert.Equal(1, ced.ReadExtMarks(fid, 3, marks, null, 2, 0, 1000, -1));
                Assert.Equal((33L, (byte)7), (marks[0].m_Time, marks[0].m_Code1));
                var points = new short[3];
                Assert.Equal(1, ced.ReadExtMarks(fid, 4, marks, points, 2, 0, 1000, -1));
                Assert.Equal(new short[] { 9, 8, 0 }, points);
                Assert.Equal(0, ced.CloseFile(fid));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
