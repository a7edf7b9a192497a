using System;
using System.IO;
using System.Linq;
using MC_StreamNetLib;
using Xunit;

namespace Tests
{
    public class McdInputTests
    {
        static readonly string Sample = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/sample/Recording.mcd"));

        [Fact]
        public void LayoutFromTheSampleCountsGivesKindAndPositionAndKeepsItsConfigurations()
        {
            using var file = new CMC_StreamFileNet();
            Assert.Equal(FileOpenResultNet.Type1, file.OpenFile(Sample));
            using var layout = new CMC_LayoutNet();
            layout.InitLayoutIfNeeded(MeaSourceTypeNet.FINALMEA, (uint)file.GetTotalChannels(), (uint)file.GetElectrodeChannels(),
                (uint)file.GetAnalogChannels(), (uint)file.GetDigitalChannels());
            Assert.Equal(7u, layout.GetCount());
            Assert.Equal(new[] { MeaSubTypeNet.VOTAGE, MeaSubTypeNet.VOTAGE, MeaSubTypeNet.VOTAGE, MeaSubTypeNet.VOTAGE, MeaSubTypeNet.ANALOG,
                MeaSubTypeNet.ANALOG, MeaSubTypeNet.DIGITAL, MeaSubTypeNet.NOCONN }, Enumerable.Range(0, 8).Select(h => layout.GetMeaSubType((ushort)h)));
            Assert.Equal(new[] { 0, 0, 0, 0, -1 }, Enumerable.Range(0, 5).Select(h => layout.GetMeaNumber((ushort)h)));
            // 8x8 without corners, column by column: electrodes 0..3 sit in column 1, rows 2..5.
            Assert.Equal(new[] { "1,2", "1,3", "1,4", "1,5", "-1,-1" },
                Enumerable.Range(0, 5).Select(h => layout.GetRelativeChannelPosX(0, (uint)h) + "," + layout.GetRelativeChannelPosY(0, (uint)h)));
            Assert.Equal((1, 1), (layout.GetNumberOfConfigAmps(), layout.GetNumberOfConfigMEAs()));

            var mea = layout.GetMeaConfig();
            mea.ChangeType(0, mea.GetAvail().GetAvailTypeIndex("6x10"));
            Assert.Equal((4, 1), (layout.GetRelativeChannelPosX(0, 3), layout.GetRelativeChannelPosY(0, 3)));
            mea.AddNewType(0, 0);
            mea.MoveType(1, -1);
            Assert.Equal(new[] { 0, 1 }, new[] { mea.GetSelectedTypeIndex(0), mea.GetSelectedTypeIndex(1) });
            mea.ChangeTypeOffset(1, 0);
            mea.RemoveType(0);
            Assert.Equal((1, 1, 0, 0), (mea.GetNumberOfLayouts(), mea.GetSelectedTypeIndex(0), mea.GetSelectedOffsetIndex(0), mea.GetSelectedOffsetAsInt(0)));
            mea.RemoveAll();
            layout.InitLayoutIfNeeded(MeaSourceTypeNet.FINALMEA, 7, 4, 2, 1);
            Assert.Equal((0, -1), (layout.GetNumberOfConfigMEAs(), layout.GetMeaNumber(0)));

            var hw = layout.GetHwConfig();
            var avail = hw.GetAvail();
            Assert.Equal((3, 4, 0, 6), (hw.GetNumberOfLayouts(), hw.GetSelectedOffsetAsInt(1), avail.GetAvailOffsetIndex(2, 6), avail.GetAvailOffsetAsInt(2, 0)));
        }
    }
}
