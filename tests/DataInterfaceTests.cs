/*
 * Tests reading .msrs settings files through SettingsFileHandler into StreamSettingsPersistent and
 * deriving a SettingsFileInfo from them, covering sample rate, channel counts, raw data file names
 * and sizes, and the error kind for single-file, multi-file and multi-linear recordings. Missing
 * or malformed settings files must give a failed result and no settings object. The last test
 * writes Abet marker XML and reads it through AbetEventDataReader, which adds Abet streams to a
 * raw reader and rescales marker times when a digital start and stop trigger stream is present.
 * Every test that writes files does so in a fresh directory and deletes it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.Tools;
using LiEvent;
using NorneMex.Core.Streams;
using Xunit;

namespace Tests
{
    public class DataInterfaceTests
    {
        /// <summary>
        /// Opens baseName's settings file from dir, passing dir for both handler paths, and
        /// discards the experiment settings; the tests show that ssp is null when the result is not
        /// OK.
        /// </summary>
        private static (ResultTuple, StreamSettingsPersistent) Open(string dir, string baseName)
        {
            var result = new SettingsFileHandler(dir, dir).OpenSettingsFile(baseName, out StreamSettingsPersistent ssp, false, out ExperimentSettingsInfo _);
            return (result, ssp);
        }

        [Fact]
        public void SampleSettingsFileGivesWhatProgramReads()
        {
            var (result, ssp) = Open(TestFiles.SampleDir, "Recording");
            Assert.True(result.IsOK(), result.Message);

            // Every stream of the raw file finds its settings entry by Guid, as Program's GetAllStreamInfo looks it up.
            var reader = new Reader();
            reader.FileOpen(TestFiles.Sample("Recording." + StreamSettingsPersistent.SampledDataFileExtension));
            var header = reader.RecordingHdr[0];
            // Frame streams are left out, so the four Guids come in the order analog, event,
            // segment, time stamp, matching the expected types below.
            var guids = header.AnalogStreams.Keys.Concat(header.EventStreams.Keys).Concat(header.SegmentStreams.Keys).Concat(header.TimeStampStreams.Keys);
            // Find gives null for a Guid without a settings entry, and the projections in the
            // following assertions would then fail.
            var found = guids.Select(g => ssp.AllSettings.Find(x => x.StreamID.Guid == g)).ToList();
            Assert.Equal(new[] { EnStreamSpecificType.Electrode, EnStreamSpecificType.Digital, EnStreamSpecificType.Cutouts, EnStreamSpecificType.ChannelHeartbeatTimestamps },
                found.Select(s => s.StreamID.SpecificType));
            // The event stream's settings are the plain StreamSettings type, while the electrode,
            // cutout and heartbeat streams use derived types.
            Assert.Equal(new[] { typeof(SampledDataStreamSettings), typeof(StreamSettings), typeof(SampledDataStreamSettings), typeof(HeartbeatDataStreamSettings) },
                found.Select(s => s.GetType()));
            Assert.Equal("Spike Detector", found[2].StreamID.SourceInstrumentID.DisplayName);

            var dfi = ssp.RecorderDataFileSettings;
            Assert.Equal(new Version(2, 20, 0, 23000), new Version(dfi.SwVersion));
            Assert.Equal("MEA-Mini", dfi.DeviceID.Name);
            Assert.False(dfi.DeviceID.IsW2100Device() || dfi.DeviceID.IsMea256Device());
            Assert.Null(dfi.MultiLinearLayoutInfo);

            // A single-file recording: one raw file <base>.msrd.
            var info = new SettingsFileInfo(SettingsFileHandler.SettingsExtension, StreamSettingsPersistent.SampledDataFileExtension);
            // The settings fill the SettingsFileInfo; it must be built before the rate, counts and
            // tooltip below are read.
            ssp.MakeSettingsFileInfo(info, false);
            Assert.False(info.IsMultiFile);
            Assert.False(info.IsMultiLinearLayout());
            Assert.Equal(10000m, info.ElectrodeDataSampleRate);
            Assert.Equal((2, 2), (info.TotalElectrodeChannels, info.SelectedElectrodeChannels));
            Assert.Equal(10000, info.RecordingDuration);
            Assert.Equal("Spike Cutouts: Spike Detector-1", info.SpikeCutoutToolTip);
            info.PathToDataFiles = TestFiles.SampleDir;
            info.BaseFileName = "Recording";
            // GetRawDataFileSize fills FileSize and DataFileErrorType from PathToDataFiles and
            // BaseFileName, so both must be set before this call.
            StreamSettingsPersistent.GetRawDataFileSize(info);
            Assert.Equal(new FileInfo(TestFiles.Sample("Recording.msrd")).Length, info.FileSize);
            Assert.Equal(SettingsFileInfo.EnDataFileErrorType.None, info.DataFileErrorType);
        }

        [Fact]
        public void MultiFileAndMultiLinearRecordingsNameOneRawFilePerArrayOrSerial()
        {
            string sample = File.ReadAllText(TestFiles.Sample("Recording.msrs"));
            // Turns off AllInOneFile, sets MultiwellType to 1, and replaces only the first
            // <String>A</String> (count 1) with three array names.
            var multiFile = new Regex("<String>A</String>").Replace(sample
                .Replace("<AllInOneFile>True", "<AllInOneFile>False").Replace("<MultiwellType>0", "<MultiwellType>1"),
                "<String>A</String><String>B</String><String>?3</String>", 1);
            // Sets MultiLinearType to 1 and adds a layout listing two serial numbers.
            var multiLinear = sample.Replace("<MultiLinearType>0</MultiLinearType>",
                "<MultiLinearType>1</MultiLinearType><MultiLinearLayoutInfo><SerialNumbers><String>111</String><String>222</String></SerialNumbers></MultiLinearLayoutInfo>");
            string dir = TestFiles.NewDir();
            try
            {
                // Rewrites the settings, deletes earlier .msrd files so only the given raw files
                // exist, and writes each raw file with its own name as content so its size equals
                // the name's length.
                SettingsFileInfo Make(string xml, params string[] rawFiles)
                {
                    File.WriteAllText(Path.Combine(dir, "Rec.msrs"), xml);
                    foreach (string f in Directory.GetFiles(dir, "*.msrd"))
                        File.Delete(f);
                    foreach (string raw in rawFiles)
                        File.WriteAllText(Path.Combine(dir, raw), raw);
                    var (result, ssp) = Open(dir, "Rec");
                    Assert.True(result.IsOK(), result.Message);
                    var info = new SettingsFileInfo(SettingsFileHandler.SettingsExtension, StreamSettingsPersistent.SampledDataFileExtension)
                        { PathToDataFiles = dir, BaseFileName = "Rec" };
                    ssp.MakeSettingsFileInfo(info, false);
                    StreamSettingsPersistent.GetRawDataFileSize(info);
                    return info;
                }

                // Multi-file: one raw file per array name; names starting with "?" have none.
                var info = Make(multiFile, "Rec_A.msrd", "Rec_B.msrd");
                Assert.True(info.IsMultiFile);
                Assert.Equal(new[] { "A", "B", "?3" }, info.ArrayNames);
                Assert.Equal(SettingsFileInfo.EnDataFileErrorType.None, info.DataFileErrorType);
                Assert.Equal("Rec_A.msrd".Length + "Rec_B.msrd".Length, info.FileSize);
                // With Rec_B.msrd missing, the multi-file recording reports NoRawDataFile.
                Assert.Equal(SettingsFileInfo.EnDataFileErrorType.NoRawDataFile, Make(multiFile, "Rec_A.msrd").DataFileErrorType);

                // Multi-linear: one raw file per serial number of the linear devices.
                info = Make(multiLinear, "Rec_111.msrd");
                Assert.False(info.IsMultiFile);
                Assert.True(info.IsMultiLinearLayout());
                Assert.Equal(new[] { "111", "222" }, info.MultiLinearLayoutInfo.GetSerialNumbers());
                // Only Rec_111.msrd exists, so the size counts its 12 bytes alone.
                Assert.Equal("Rec_111.msrd".Length, info.FileSize);
                // A multi-linear recording does not accept the single-file name Rec.msrd.
                Assert.Equal(SettingsFileInfo.EnDataFileErrorType.NoRawDataFile, Make(multiLinear, "Rec.msrd").DataFileErrorType);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void MissingOrMalformedSettingsFileGivesFailedResult()
        {
            string sample = File.ReadAllText(TestFiles.Sample("Recording.msrs"));
            string dir = TestFiles.NewDir();
            try
            {
                // The empty directory holds no settings file.
                var (missing, none) = Open(dir, "Recording");
                Assert.False(missing.IsOK());
                Assert.Null(none);

                // Five variants: not XML, a renamed root element, no SwVersion, a stream without
                // its Guid, and a Version attribute that is not a number.
                var broken = new[]
                {
                    "not xml",
                    sample.Replace("StreamSettingsPersistent", "Other"),
                    Regex.Replace(sample, "<SwVersion>.*</SwVersion>", ""),
                    sample.Replace("<Guid>e1e1e1e1-0000-4000-8000-000000000002</Guid>", ""),
                    sample.Replace("<SampledDataStreamSettings Version=\"2\">", "<SampledDataStreamSettings Version=\"x\">"),
                };
                // Each variant overwrites the same Recording.msrs and must fail with a non-empty
                // message and no settings object.
                foreach (string xml in broken)
                {
                    File.WriteAllText(Path.Combine(dir, "Recording.msrs"), xml);
                    var (result, ssp) = Open(dir, "Recording");
                    Assert.False(result.IsOK());
                    Assert.False(string.IsNullOrEmpty(result.Message));
                    Assert.Null(ssp);
                }
                // The last one, a Version that is no number, fails with its own message.
                Assert.Contains("Version attribute", Open(dir, "Recording").Item1.Message);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void AbetEventFileMergesIntoReaderWithAndWithoutDurationCorrection()
        {
            string dir = TestFiles.NewDir();
            try
            {
                string abet = Path.Combine(dir, "abet.xml");
                // A 20000 µs session with two Lever markers, each given a time and a duration, and
                // one Light marker with a time only.
                var events = new Events { SessionDuration = 20000 };
                events.AddMarker(new Marker("Lever", Marker.SourceTypes.Measure, 1000, 200));
                events.AddMarker(new Marker("Lever", Marker.SourceTypes.Measure, 5000, 400));
                events.AddMarker(new Marker("Light", Marker.SourceTypes.Count, 8000));
                events.SaveFile(abet);

                // A second recording whose event stream is digital, plus a digital stop trigger stream at 9000 µs.
                Guid start = new Guid("e1e1e1e1-0000-4000-8000-000000000002"), stop = new Guid("e2e2e2e2-0000-4000-8000-000000000002");
                string xml = File.ReadAllText(TestFiles.Sample("Recording.msrd"));
                // The lazy, single-line match takes the first InfoStreamEvent block only.
                string block = Regex.Match(xml, "<InfoStreamEvent>.*?</InfoStreamEvent>", RegexOptions.Singleline).Value;
                string startBlock = block.Replace("\"TTL\"", "\"Digital\"");
                // The stop block gets the stop Guid and loses all its Event elements, then gets a
                // single event at 9000 µs right after StreamInfo.
                string stopBlock = Regex.Replace(startBlock.Replace(start.ToString(), stop.ToString()), "<Event .*?/>\\s*", "")
                    .Replace("</StreamInfo>", "</StreamInfo><Event ID=\"0\" TimeStamp=\"9000\" Duration=\"0\" />");
                string digital = Path.Combine(dir, "digital.msrd");
                File.WriteAllText(digital, xml.Replace(block, startBlock + stopBlock));

                // Opens a fresh reader on the recording, finds the Abet stream by its label, and
                // calls ReadNextEvent until an event has Last set; that last event is added too.
                List<(long, long)> Read(string recording, out AbetEventDataReader reader, string name)
                {
                    reader = new AbetEventDataReader(abet, start, stop);
                    reader.FileOpen(recording);
                    Guid g = reader.RecordingHdr[0].EventStreams.Single(s => s.Value.Label == name).Key;
                    var list = new List<(long, long)>();
                    DataEvent<int> e;
                    do
                    {
                        e = reader.ReadNextEvent<int>(g, 0, 4);
                        list.Add((e.TimeStamp, e.Duration));
                    } while (!e.Last);
                    return list;
                }

                // The sample's TTL stream is no digital trigger, so the markers come back as written.
                Assert.Equal(new[] { (1000L, 200L), (5000L, 400L) }, Read(TestFiles.Sample("Recording.msrd"), out var plain, "Lever"));
                var streams = plain.RecordingHdr[0].EventStreams;
                // The sample's own event stream plus the two Abet streams, Lever and Light.
                Assert.Equal(3, streams.Count);
                foreach (var (name, index) in new[] { ("Lever", 0), ("Light", 1) })
                {
                    // The Abet stream Guids come from AbetGuidManager by channel index: 0 for
                    // Lever and 1 for Light.
                    var s = streams[TormeraDataHandling.AbetGuidManager.GetGuidForAbetChannel(index)];
                    Assert.Equal((name, enEventSubType.Digital), (s.Label, s.DataSubType));
                    Assert.Equal(name, s.Entities.GetItems(0).Single().Label);
                }
                // Stream calls that are not Abet streams go to the wrapped reader.
                Assert.Equal(new long[] { 1000, 3000, 7500 }, plain.GetEvents<int>(0, start, 0).Select(e => e.TimeStamp));

                // Start 1000 and stop 9000 stretch the 20000 µs Abet session to 8000 µs: factor 0.4.
                Assert.Equal(new[] { (400L, 80L), (2000L, 160L) }, Read(digital, out _, "Lever"));
                // 8000 × 0.4 = 3200, and a marker without a duration keeps 0.
                Assert.Equal(new[] { (3200L, 0L) }, Read(digital, out _, "Light"));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
