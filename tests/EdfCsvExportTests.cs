/*
 * Tests the EDF/BDF and CSV exports of the sample and of variants built with TestFiles.Variant.
 * Open selects every stream of the first recording. ExportEdf turns those selections into
 * StreamIDs and passes them to EdfBdfRawDataFile. Read parses a written EDF/BDF file's fixed-width
 * ASCII header and sample records into an Edf. AssertCsvHoldsSample and AssertEdfHoldsSample hold
 * the expected output of the unchanged sample. The tests cover record duration and samples per
 * record across sample rates, 24-bit data, CSV file names and warnings, and unsigned 16-bit input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Branelor.RawDataFileIO;
using Branelor.Tools;
using NorneMex.Core.Streams;
using TorvaDex;
using TorvaDex.ASCII;
using TorvaDex.EdfBdf;
using TorvaDex.Utilities;
using Xunit;

namespace Tests
{
    public class EdfCsvExportTests
    {
        private static readonly string Sample = TestFiles.Sample("Recording.msrd");

        // As Program converts a raw data file: all streams selected.
        private static (IRawDataReader reader, ExportSettingsInfos info) Open(string input)
        {
            IRawDataReader reader = new Reader();
            reader.FileOpen(input);
            // Only the first recording header supplies the selected stream Guids.
            var header = reader.RecordingHdr.Values.First();
            var info = new ExportSettingsInfos();
            info.SetSelectedStreamGuids(header.AnalogStreams.Keys.Concat(header.EventStreams.Keys).Concat(header.FrameStreams.Keys)
                .Concat(header.SegmentStreams.Keys).Concat(header.TimeStampStreams.Keys).ToList());
            return (reader, info);
        }

        // As Program's GenerateEdfFile/GenerateBdfFile.
        private static ResultTuple ExportEdf(string input, string output, EdfBdfExportType type, int adcBits)
        {
            var (reader, info) = Open(input);
            // Each selected Guid becomes a StreamID built from the type, specific type and name
            // the export settings hold for it, with the Guid set afterwards.
            var ids = info.GetSelectedStreamGuids().Select(g =>
            {
                var i = info.GetInfosForGuid(g);
                return new StreamID(i.StreamType, i.StreamSpecificType, i.Name) { Guid = g };
            }).ToList();
            // The date from the reader's file header goes to the writer; the sample output asserts
            // it back as start date and time.
            return new EdfBdfRawDataFile(type, output, reader.FileHdr.Date).ConvertData(false, ids, reader, new AdditionalConversionInfo { DefaultAdcBits = adcBits }, info);
        }

        /// <summary>
        /// Parsed header values, with one array entry per signal, the annotation signal included;
        /// Samples collects each signal's values across all records.
        /// </summary>
        private class Edf
        {
            public string Version, Reserved, StartDate, StartTime, Duration;
            public int Records;
            public string[] Labels, Units;
            public double[] PhysMin, PhysMax;
            public int[] DigMin, DigMax, SamplesPerRecord;
            public List<int>[] Samples;
        }

        // Reads an EDF/BDF file: the text header, then the records of 16- (EDF) or 24-bit (BDF) samples.
        private static Edf Read(string path)
        {
            byte[] d = File.ReadAllBytes(path);
            string Text(int at, int len) => Encoding.ASCII.GetString(d, at, len).Trim();
            // ns is the signal count; each per-signal header field stores ns entries one after
            // another, so entry i of the field at offset o and width w starts at 256 + o·ns + i·w;
            // with 3 signals, signal 1's units sit at 256 + 96·3 + 8 = 552.
            int ns = int.Parse(Text(252, 4));
            string[] Field(int offset, int width) => Enumerable.Range(0, ns).Select(i => Text(256 + offset * ns + i * width, width)).ToArray();
            var e = new Edf
            {
                Version = Encoding.Latin1.GetString(d, 0, 8), StartDate = Text(168, 8), StartTime = Text(176, 8),
                Reserved = Text(192, 44), Records = int.Parse(Text(236, 8)), Duration = Text(244, 8),
                Labels = Field(0, 16), Units = Field(96, 8),
                PhysMin = Field(104, 8).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray(),
                PhysMax = Field(112, 8).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray(),
                DigMin = Field(120, 8).Select(int.Parse).ToArray(), DigMax = Field(128, 8).Select(int.Parse).ToArray(),
                SamplesPerRecord = Field(216, 8).Select(int.Parse).ToArray(),
            };
            // Samples are 3 bytes when the first byte is 0xFF, otherwise 2; reading starts at the
            // header length given in the field at 184.
            int bytes = e.Version[0] == 0xFF ? 3 : 2, pos = int.Parse(Text(184, 8));
            e.Samples = Enumerable.Range(0, ns).Select(_ => new List<int>()).ToArray();
            // Within a record, each signal's SamplesPerRecord values follow one another in signal
            // order, and each signal's values are appended across records.
            for (int r = 0; r < e.Records; r++)
                for (int s = 0; s < ns; s++)
                    for (int k = 0; k < e.SamplesPerRecord[s]; k++, pos += bytes)
                        e.Samples[s].Add(bytes == 2 ? BitConverter.ToInt16(d, pos) : (d[pos] | d[pos + 1] << 8 | (sbyte)d[pos + 2] << 16));
            return e;
        }

        // Checks the CSV files written from the sample into dir: one file per stream with its values.
        internal static void AssertCsvHoldsSample(string dir)
        {
            // Names are the output base Recording, the recording Recording-0, the stream label in
            // parentheses and the stream type.
            string[] Lines(string stream) => File.ReadAllLines(Path.Combine(dir, "Recording_Recording-0_(" + stream + ".csv"));
            var analog = Lines("Electrode Raw Data)_ANALOG");
            Assert.Equal(new[] { "File version: 1", "Stream label: Electrode Raw Data", "Stream type: ANALOG", "Data subtype: Electric", "" }, analog.Skip(1).Take(5));
            Assert.EndsWith(" ASCII Export", analog[0]);
            Assert.Equal("TimeStamp [µs],E1 (ID=0) [pV],E2 (ID=1) [pV]", analog[6]);
            // One row per 100 µs, with E1 holding i and E2 holding −i.
            Assert.Equal(Enumerable.Range(0, 100).Select(i => $"{i * 100},{i},{-i}"), analog.Skip(7));
            Assert.Equal(new[] { "TTL 1 TimeStamp [µs],TTL 1 Duration [µs]", "1000,0", "3000,500", "7500,0" }, Lines("Digital Events)_EVENT").Skip(6));
            Assert.Equal(new[] { "Heartbeat [µs]", "500", "2500", "4500", "6500", "8500" }, Lines("Heartbeat Timestamps)_TIMESTAMP").Skip(6));
            // The segment file's header runs up to the row starting with TimeStamp; the rows after
            // it hold the cutouts.
            var segment = Lines("Spike Cutouts)_SEGMENT").SkipWhile(l => !l.StartsWith("TimeStamp")).ToArray();
            Assert.Equal("1800,0,Spikes E1,1,0,E1,10", segment[1]);
            // The last field of each cutout row is a sample value.
            Assert.Equal(new[] { "10", "20", "30", "20", "10", "-5", "-10", "-15", "-10", "-5" }, segment.Skip(1).Select(l => l.Split(',').Last()));
            // One file per stream of the sample, four in all, so the directory must hold nothing
            // else.
            Assert.Equal(4, Directory.GetFiles(dir).Length);
        }

        // Checks an EDF+ or BDF+ file written from the sample: header and samples of the analog channels.
        internal static void AssertEdfHoldsSample(string path, bool bdf)
        {
            var edf = Read(path);
            // BDF starts with byte 0xFF and "BIOSEMI"; EDF starts with "0" padded with spaces to 8
            // characters.
            Assert.Equal(bdf ? "\u00ffBIOSEMI" : "0       ", edf.Version);
            Assert.Equal(bdf ? "BDF+C" : "EDF+C", edf.Reserved);
            Assert.Equal(("06.05.24", "07.08.09"), (edf.StartDate, edf.StartTime));
            // The annotation signal follows the two electrode signals.
            Assert.Equal(new[] { "_E1", "_E2", bdf ? "BDF Annotations" : "EDF Annotations" }, edf.Labels);
            Assert.Equal(new[] { "mV", "mV" }, edf.Units.Take(2));
            // Each analog signal uses the full signed 16- or 24-bit range, with the minimum one
            // below −max.
            int max = bdf ? 8388607 : 32767;
            Assert.Equal(new[] { max, max }, edf.DigMax.Take(2));
            Assert.Equal(new[] { -max - 1, -max - 1 }, edf.DigMin.Take(2));
            // physical = digital * ConversionFactor (1 pV) in mV; the 8-character header field keeps a few digits
            Assert.InRange(edf.PhysMax[0] / (max * 1e-9), 0.9, 1.0001);
            Assert.InRange(edf.PhysMin[1] / (-(max + 1) * 1e-9), 0.9, 1.0001);
            // one record: EDF 1 ms at 10 kHz scaled to fill 61 kB (766 x 10 samples), BDF 0.1 s
            Assert.Equal((1, bdf ? "0.1" : "0.766"), (edf.Records, edf.Duration));
            // 0.766 s at 10 kHz gives 7660 samples, against 1000 in 0.1 s for BDF.
            Assert.Equal(bdf ? 1000 : 7660, edf.SamplesPerRecord[0]);
            Assert.Equal(Enumerable.Range(0, 100), edf.Samples[0].Take(100));
            Assert.Equal(Enumerable.Range(0, 100).Select(i => -i), edf.Samples[1].Take(100));
            // Past the 100 recorded samples, the record is filled with zeros.
            Assert.All(edf.Samples[1].Skip(100), v => Assert.Equal(0, v));
        }

        [Fact]
        public void EdfRecordLengthAndSampleCountsFollowTheSampleRates()
        {
            string dir = TestFiles.NewDir();
            // a second analog stream at 1 kHz: every tenth sample of the first; a third without channels adds none
            string input = TestFiles.Variant(dir, rec =>
            {
                // A copy of the first analog stream with a new Guid and a 1000 µs tick keeps
                // values 0, 10, 20, … of each chunk; the empty stream has a StreamInfo without
                // children and no chunks.
                var copy = new XElement(rec.Element("InfoStreamAnalog"));
                copy.Element("StreamInfo").SetAttributeValue("Stream", "a2a2a2a2-0000-4000-8000-000000000005");
                foreach (var c in copy.Descendants("InfoChannel")) c.SetAttributeValue("Tick", "1000");
                foreach (var c in copy.Elements("Chunk")) c.Value = string.Join(" ", c.Value.Split(' ').Where((v, i) => i % 10 == 0));
                rec.Element("InfoStreamAnalog").AddAfterSelf(copy);
                var empty = new XElement("InfoStreamAnalog", new XElement(copy.Element("StreamInfo")));
                empty.Element("StreamInfo").SetAttributeValue("Stream", "a3a3a3a3-0000-4000-8000-000000000006");
                empty.Element("StreamInfo").Elements().Remove();
                copy.AddAfterSelf(empty);
            });

            Assert.True(ExportEdf(input, Path.Combine(dir, "a.edf"), EdfBdfExportType.Edf, 16).IsOK());
            Assert.True(ExportEdf(input, Path.Combine(dir, "a.bdf"), EdfBdfExportType.Bdf, 16).IsOK());
            var edf = Read(Path.Combine(dir, "a.edf"));
            var bdf = Read(Path.Combine(dir, "a.bdf"));

            // EDF: 10 ms holds whole samples of both rates (100 + 10 per channel, 880 bytes), scaled 69 times
            Assert.Equal(("0.69", "0.1"), (edf.Duration, bdf.Duration));
            // 0.69 s holds 6900 samples at 10 kHz and 690 at 1 kHz for each of the two channels of
            // each stream.
            Assert.Equal(new[] { 6900, 6900, 690, 690 }, edf.SamplesPerRecord.Take(4));
            Assert.Equal(new[] { 1000, 1000, 100, 100 }, bdf.SamplesPerRecord.Take(4));
            foreach (var file in new[] { edf, bdf })
                Assert.Equal(new[] { 0, -10, -20, -30, -40, -50, -60, -70, -80, -90, 0 }, file.Samples[3].Take(11));
        }

        [Fact]
        public void ChannelInfoOf24BitDataIsShiftedForEdfAndKeptForBdf()
        {
            string dir = TestFiles.NewDir();
            string input = TestFiles.Variant(dir, rec =>
            {
                var analog = rec.Element("InfoStreamAnalog");
                // Declaring 24 ADC bits and scaling every value by 1000 makes the data range
                // −99000..99000.
                foreach (var c in analog.Descendants("InfoChannel")) c.SetAttributeValue("ADCBits", "24");
                foreach (var c in analog.Elements("Chunk")) c.Value = string.Join(" ", c.Value.Split(' ').Select(v => int.Parse(v) * 1000));
            });

            Assert.True(ExportEdf(input, Path.Combine(dir, "a.edf"), EdfBdfExportType.Edf, 24).IsOK());
            Assert.True(ExportEdf(input, Path.Combine(dir, "a.bdf"), EdfBdfExportType.Bdf, 24).IsOK());
            var edf = Read(Path.Combine(dir, "a.edf"));
            var bdf = Read(Path.Combine(dir, "a.bdf"));

            // EDF: -99000..99000 needs 18 bits, shifted by 2 into 16 bits; the physical range stays the data's
            Assert.Equal((-24750, 24750), (edf.DigMin[0], edf.DigMax[0]));
            // The physical maximum is still 99000 pV, written in mV.
            Assert.InRange(edf.PhysMax[0] / 99000e-9, 0.9, 1.0001);
            Assert.Equal(Enumerable.Range(0, 100).Select(i => i * 1000 >> 2), edf.Samples[0].Take(100));
            // BDF: 24 bits fit, the samples are written as they are, not clipped to 16 bits
            Assert.Equal((-8388608, 8388607), (bdf.DigMin[0], bdf.DigMax[0]));
            Assert.Equal(Enumerable.Range(0, 100).Select(i => -i * 1000), bdf.Samples[1].Take(100));

            // the stream's own 24 bits count, whatever the default ADC bits of the input type
            Assert.True(ExportEdf(input, Path.Combine(dir, "b.edf"), EdfBdfExportType.Edf, 16).IsOK());
            var edf16 = Read(Path.Combine(dir, "b.edf"));
            // The result must match the 24-bit export in range, physical maximum and samples.
            Assert.Equal((edf.DigMin[0], edf.DigMax[0], edf.PhysMax[0]), (edf16.DigMin[0], edf16.DigMax[0], edf16.PhysMax[0]));
            Assert.Equal(edf.Samples[0], edf16.Samples[0]);
        }

        [Fact]
        public void CsvFileNamesOfSeveralStreams()
        {
            string dir = TestFiles.NewDir();
            string input = TestFiles.Variant(dir, rec =>
            {
                var copy = new XElement(rec.Element("InfoStreamAnalog"));
                copy.Element("StreamInfo").SetAttributeValue("Stream", "a2a2a2a2-0000-4000-8000-000000000005");
                // The label holds ":" and "*", which the file name must not carry.
                copy.Element("StreamInfo").SetAttributeValue("Label", "Aux: 1*2");
                rec.Element("InfoStreamAnalog").AddAfterSelf(copy);
                var empty = new XElement(copy);
                empty.Element("StreamInfo").SetAttributeValue("Stream", "a3a3a3a3-0000-4000-8000-000000000006");
                empty.Element("StreamInfo").SetAttributeValue("Label", "Empty");
                // Without StreamInfo children or chunks, this stream has no channels.
                empty.Element("StreamInfo").Elements().Remove();
                empty.Elements("Chunk").Remove();
                copy.AddAfterSelf(empty);
            });
            var (reader, info) = Open(input);
            string outDir = Path.Combine(dir, "out.v1");
            Directory.CreateDirectory(outDir);

            // The returned warnings are collected into a list before the assertions.
            var warnings = new ASCIIRawDataFile(Path.Combine(outDir, "rec.csv")).ConvertData(reader, new AdditionalConversionInfo(), info).ToList();

            // invalid characters of the label are replaced in the file name only; an analog stream without channels gives a warning
            Assert.Equal(new[]
            {
                "rec_Recording-0_(Aux_ 1_2)_ANALOG.csv", "rec_Recording-0_(Digital Events)_EVENT.csv",
                "rec_Recording-0_(Electrode Raw Data)_ANALOG.csv", "rec_Recording-0_(Heartbeat Timestamps)_TIMESTAMP.csv",
                "rec_Recording-0_(Spike Cutouts)_SEGMENT.csv",
            }, Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // The file name shows "Aux_ 1_2", while the label inside the file keeps ":" and "*".
            Assert.Equal("Stream label: Aux: 1*2", File.ReadAllLines(Path.Combine(outDir, "rec_Recording-0_(Aux_ 1_2)_ANALOG.csv"))[2]);
            Assert.Equal(new[] { "No entities found for Analog stream InfoStreamAnalog, Empty" }, warnings);
        }

        [Fact]
        public void CsvOfUnsigned16BitDataHoldsTheSampleValues()
        {
            string dir = TestFiles.NewDir();
            // the sample as unsigned 16-bit raw data around an AD zero of 32768
            string input = TestFiles.Variant(dir, rec =>
            {
                // Sets an AD zero of 32768 and 2 raw data bytes, and shifts every Chunk and
                // Samples value up by 32768.
                foreach (var c in rec.Descendants().Where(e => e.Attribute("ADZero") != null))
                    c.SetAttributeValue("ADZero", "32768");
                foreach (var c in rec.Descendants().Where(e => e.Attribute("RawDataBytes") != null))
                    c.SetAttributeValue("RawDataBytes", "2");
                foreach (var c in rec.Descendants("Chunk").Concat(rec.Descendants("Samples")))
                    c.Value = string.Join(" ", c.Value.Split(' ').Select(v => int.Parse(v) + 32768));
            });
            var (reader, info) = Open(input);
            string outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(outDir);

            // No warnings; subtracting the AD zero must restore the signed sample values.
            Assert.Empty(new ASCIIRawDataFile(Path.Combine(outDir, "Recording.csv")).ConvertData(reader, new AdditionalConversionInfo(), info));
            // The output has its own directory, so the check for exactly four files does not count
            // the input file.
            AssertCsvHoldsSample(outDir);
        }
    }
}
