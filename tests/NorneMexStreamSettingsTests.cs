/*
 * Checks that stream settings and their parts survive XML serialization, and that ChannelStateMap
 * selects, merges and compares channels as expected. Fill gives a settings object of any kind a
 * source instrument, a three-channel map with one channel selected, a linear three-electrode
 * layout and an analog info stream. RoundTrip writes that object as an XML fragment, reads it into
 * a new instance of the same type and asserts the shared fields. It returns the copy so each
 * caller can check the extra fields of its own type. Other facts exercise the Yax string helpers,
 * their failure results, and how reading under version 1 accepts a missing MEA layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using Xunit;

namespace Tests
{
    public class NorneMexStreamSettingsTests
    {
        /// <summary>
        /// Fills the fields shared by every StreamSettings type and returns the same object, so the
        /// call can wrap a constructor; the hardware IDs are 0, 1 and 2, with only 1 selected.
        /// </summary>
        private static T Fill<T>(T s) where T : StreamSettings
        {
            s.StreamID.SetSourceInstrument(new InstrumentIdentifier("DataSource", "Data Source", 2, Guid.NewGuid()));
            s.ChannelStateMap = new ChannelStateMap();
            s.ChannelStateMap.GenerateMapFromHwIDs(new List<int> { 0, 1, 2 }, new List<int> { 1 });
            // RoundTrip expects these three electrodes back from GetNumberOfAllElectrodes.
            s.MeaLayout = MeaLayout.GetStandardValidLinearLayout(new List<int> { 0, 1, 2 }, "MEA60", "A", 1);
            var info = new InfoStreamAnalog { Label = "Electrode Raw Data", Stream = s.StreamID.Guid };
            // Tick 40 on channel ID 1 is checked again after reading.
            info.Entities.Add(new InfoChannel { ID = 1, Label = "E1", Tick = 40 });
            s.InfoStream = info;
            return s;
        }

        private static T RoundTrip<T>(T written) where T : StreamSettings, new()
        {
            var sb = new StringBuilder();
            // The settings are written as a bare element, so the writer emits a fragment with no
            // XML declaration.
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
                written.Write(w);
            // Read fills a fresh instance made by new(), so every field checked below must come
            // from the XML.
            var read = new T();
            using (var r = XmlReader.Create(new StringReader(sb.ToString()), new XmlReaderSettings { IgnoreWhitespace = true }))
            {
                // Moves the reader from its start onto the root element before Read is called.
                r.MoveToContent();
                var result = read.Read(r);
                // The failure message becomes the assertion message.
                Assert.True(result.IsOK(), result.Message);
            }
            Assert.Equal(written.StreamID.Guid, read.StreamID.Guid);
            // StreamID equality is checked in addition to the Guid and the Name.
            Assert.Equal(written.StreamID, read.StreamID);
            Assert.Equal(written.StreamID.Name, read.StreamID.Name);
            Assert.Equal(written.ChannelStateMap.ChannelIDs, read.ChannelStateMap.ChannelIDs);
            Assert.Equal("MEA60", read.MeaLayout.MeaName);
            Assert.Equal(3, read.MeaLayout.GetNumberOfAllElectrodes());
            Assert.Equal(written.OriginPortID.StreamType, read.OriginPortID.StreamType);
            Assert.Equal(written.OriginPortID.StreamSpecificType, read.OriginPortID.StreamSpecificType);
            // The port type is compared with Output directly, because every settings object here
            // is built with an output port.
            Assert.Equal(Port.EnPortType.Output, read.OriginPortID.PortType);
            var info = Assert.IsType<InfoStreamAnalog>(read.InfoStream);
            Assert.Equal("Electrode Raw Data", info.Label);
            // The index is 1, the ID given to the only channel in Fill.
            Assert.Equal(40, info.Entities.GetItems()[1].Tick);
            return read;
        }

        /// <summary>
        /// An output port with no parent instrument, named Out; callers pass the type and specific
        /// type that match each settings constructor.
        /// </summary>
        private static PortID OutPort(EnStreamType type, EnStreamSpecificType specific) =>
            new PortID(null, type, specific, Port.EnPortType.Output) { Name = "Out" };

        [Fact]
        public void StreamSettingsOfAllKindsWriteToXmlAndReadBack()
        {
            // The base type, checked only by RoundTrip's shared assertions.
            RoundTrip(Fill(new StreamSettings(EnStreamType.DigitalSource, EnStreamSpecificType.Digital, "Digital Data",
                OutPort(EnStreamType.DigitalSource, EnStreamSpecificType.Digital))));

            var sampled = Fill(new SampledDataStreamSettings(EnStreamType.BlackrockNeuralSource, EnStreamSpecificType.Electrode, "Electrode Raw Data",
                OutPort(EnStreamType.BlackrockNeuralSource, EnStreamSpecificType.Electrode)));
            sampled.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler { SampleRate = 25000, Unit = "V" };
            // The SampleRate of 25000 is read back through GetSampleRate as a decimal.
            Assert.Equal(25000m, RoundTrip(sampled).PhysicalUnitInfoHandler.GetSampleRate());

            var heartbeat = Fill(new HeartbeatDataStreamSettings(EnStreamType.BlackrockSpikeSource, EnStreamSpecificType.ChannelHeartbeatTimestamps, "Heartbeats",
                OutPort(EnStreamType.BlackrockSpikeSource, EnStreamSpecificType.ChannelHeartbeatTimestamps)));
            // Two entries keyed by string, so the whole dictionary must round-trip, not just one
            // value.
            heartbeat.DetectSearchIntervals["SN1"] = 500;
            heartbeat.DetectSearchIntervals["SN2"] = 700;
            Assert.Equal(heartbeat.DetectSearchIntervals, RoundTrip(heartbeat).DetectSearchIntervals);
        }

        [Fact]
        public void StreamIDChannelStateMapAndPortIDGoThroughYaxUnchanged()
        {
            var id = new StreamID(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "Analog Data");
            id.SetSourceInstrument(new InstrumentIdentifier("Recorder", "Recorder", 1, Guid.NewGuid()));
            // The type of the out argument picks which type FromXmlString builds.
            Assert.True(YaxSerialization.FromXmlString(id.GetXmlString(), out StreamID idBack).IsOK());
            Assert.Equal(id, idBack);
            Assert.Equal(id.Guid, idBack.Guid);
            Assert.Equal(id.Name, idBack.Name);
            Assert.Equal(id.SourceInstrumentID, idBack.SourceInstrumentID);
            // A StreamID with another name and no source instrument must not equal id.
            Assert.False(new StreamID(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "No source yet").Equals(id));

            var map = new ChannelStateMap();
            // IDs 4, 5 and 6, with 5 and 6 selected.
            map.GenerateMapFromHwIDs(new List<int> { 4, 5, 6 }, new List<int> { 5, 6 });
            // Replaces the first headstage entry so that its serial number can be checked after
            // reading.
            map.HeadstageInfos[0] = new ChannelStateMap.HeadstageInfo("HS-7", 1, 0);
            Assert.True(ChannelStateMap.FromXmlString(map.GetXmlString(), out var mapBack).IsOK());
            Assert.Equal(map.ChannelIDs, mapBack.ChannelIDs);
            Assert.Equal("HS-7", mapBack.HeadstageInfos[0].HeadstageSerialNumber);

            var port = new PortID(null, EnStreamType.SegmentSource, EnStreamSpecificType.Cutouts, Port.EnPortType.TriggerInput) { Name = "Cutouts" };
            Assert.True(PortID.FromXmlString(port.GetXmlString(), out var portBack).IsOK());
            Assert.Equal((port.Name, port.StreamType, port.StreamSpecificType, port.PortType),
                (portBack.Name, portBack.StreamType, portBack.StreamSpecificType, portBack.PortType));
            // The null parent instrument comes back null.
            Assert.Null(portBack.ParentInstrument);
        }

        [Fact]
        public void ChannelStateMapSelection()
        {
            var map = new ChannelStateMap();
            // Selected ID 9 is not among the hardware IDs, yet the map counts it: it holds 1, 2,
            // 3, 4 and 9, and the unselected hardware ID 1 is marked Disabled.
            map.GenerateMapFromHwIDs(new List<int> { 1, 2, 3, 4 }, new List<int> { 2, 9 });
            Assert.Equal(ChannelStateMap.EnChannelState.Disabled, map.ChannelIDs[1]);
            Assert.Equal(new[] { 2, 9 }, map.GetSelectedChannelIDs());
            Assert.Equal(5, map.GetNumberOfChannels());

            // Selecting 3 and deselecting 2 leaves 3 and 9 selected; 2 becomes Unselected, not
            // Disabled.
            map.SetChannelSelected(3, true);
            map.SetChannelSelected(2, false);
            Assert.Equal(ChannelStateMap.EnChannelState.Unselected, map.ChannelIDs[2]);
            Assert.Equal(2, map.GetNumberOfSelectedChannels());
            // SetAllChannelsSelected returns the copy it changed and selects all five IDs, the
            // disabled ID 1 included.
            Assert.Equal(5, map.Copy().SetAllChannelsSelected(true).GetNumberOfSelectedChannels());
            // Restricting the map to hardware IDs 1 and 3 leaves only 3 selected.
            Assert.Equal(new[] { 3 }, map.CopyForHardwareIDs(new List<int> { 1, 3 }).GetSelectedChannelIDs());

            // Unselected upstream disables; disabled upstream disables what is unselected here.
            var mine = new ChannelStateMap();
            mine.Add(1, ChannelStateMap.EnChannelState.Selected);
            mine.Add(2, ChannelStateMap.EnChannelState.Unselected);
            mine.Add(3, ChannelStateMap.EnChannelState.Selected);
            var upstream = new ChannelStateMap();
            upstream.Add(1, ChannelStateMap.EnChannelState.Unselected);
            upstream.Add(2, ChannelStateMap.EnChannelState.Disabled);
            upstream.Add(3, ChannelStateMap.EnChannelState.Disabled);
            // ID 1 is selected here and unselected upstream; IDs 2 and 3 are disabled upstream and
            // are unselected and selected here; all three end up Disabled.
            mine.GenerateMapWithSelection(upstream);
            Assert.All(mine.ChannelIDs.Values, s => Assert.Equal(ChannelStateMap.EnChannelState.Disabled, s));
        }

        [Fact]
        public void ChannelStateMapHardwareIDComparisons()
        {
            var a = new ChannelStateMap();
            a.GenerateMapFromHwIDs(new List<int> { 1, 2, 3 }, new List<int> { 1, 2 });
            var b = new ChannelStateMap();
            b.GenerateMapFromHwIDs(new List<int> { 2, 3, 4 }, new List<int> { 3 });

            // The first item lists the IDs found only in the other map (4), the second those found
            // only in this one (1).
            var (otherNotThis, thisNotOther) = a.CompareHwIDs(b);
            Assert.Equal(new[] { 4 }, otherNotThis);
            Assert.Equal(new[] { 1 }, thisNotOther);

            // Only IDs in both maps: 3 is selected in b only, 2 in a only.
            var (selectedInOther, selectedHere) = a.CompareSelectedHwIDs(b);
            Assert.Equal(new[] { 3 }, selectedInOther);
            Assert.Equal(new[] { 2 }, selectedHere);
        }

        [Fact]
        public void YaxFailuresBecomeFailedResults()
        {
            // The XML leaves out StreamSpecificType, so the result names that element and the out
            // value stays null.
            var missing = YaxSerialization.FromXmlString("<PortID><Name>x</Name><StreamType>Raw</StreamType><PortType>Input</PortType></PortID>", out PortID port);
            Assert.False(missing.IsOK());
            Assert.Contains("Missing element", missing.Message);
            Assert.Contains("StreamSpecificType", missing.Message);
            Assert.Null(port);

            // Truncated XML is reported as a failed result, not thrown.
            var bad = StreamID.FromXmlString("<StreamID><Guid>", out var id);
            Assert.False(bad.IsOK());
            Assert.Contains("Badly formed XML", bad.Message);
            Assert.Null(id);
        }

        [Fact]
        public void OnlyVersion1SettingsMayLackTheMeaLayout()
        {
            var s = Fill(new StreamSettings(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "Analog",
                OutPort(EnStreamType.AnalogSource, EnStreamSpecificType.Analog)));
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
                s.Write(w);
            // Cutting the layout's XML out of the written text leaves settings with no MeaLayout
            // element.
            string legacy = sb.ToString().Replace(s.MeaLayout.GetXmlString(), "");

            // The same text is read under both versions, and only version 1 may accept it.
            foreach (int version in new[] { 1, 2 })
            {
                var read = new StreamSettings();
                // The version is set before Read, whose acceptance of the text depends on it.
                read.SetVersion(version);
                // A new reader is made on each pass, since Read consumes it.
                using var r = XmlReader.Create(new StringReader(legacy), new XmlReaderSettings { IgnoreWhitespace = true });
                r.MoveToContent();
                var result = read.Read(r);
                Assert.Equal(version == 1, result.IsOK());
                if (version == 1)
                {
                    Assert.Null(read.MeaLayout);
                    // Reading went on past the missing layout, so the origin port is still filled.
                    Assert.Equal(EnStreamSpecificType.Analog, read.OriginPortID.StreamSpecificType);
                }
            }
        }
    }
}
