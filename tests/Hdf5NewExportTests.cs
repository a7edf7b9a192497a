/*
 * Converts sample recordings to the HDF5New layout and checks the result by opening the file with
 * the HDF5DotNet API. Export builds a gzip-and-shuffle pipeline, runs H5RawDataFileNew on one
 * input and returns the output path. Attribute and Read are the read-back helpers used by both
 * checks, for string attributes and for long data or one compound member. AssertHoldsSample covers
 * the unchanged sample, and the test edits a copy of the sample's XML to cover channel types,
 * empty streams and frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Branelor.RawDataFileIO;
using HDF5DotNet;
using TorvaDex;
using TorvaDex.H5;
using TorvaDex.HDF5;
using Xunit;

namespace Tests
{
    [Collection("libhdf5")]
    public class Hdf5NewExportTests
    {
        /// <summary>
        /// The sample recording path, shared by every check in this class.
        /// </summary>
        private static readonly string Sample = TestFiles.Sample("Recording.msrd");

        // As Program's GenerateHdf5NewFile converts a raw data file.
        private static string Export(string input)
        {
            // The "_New.h5" suffix on a fresh GUID keeps each export in its own temp file.
            var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "_New.h5");
            IRawDataReader reader = new Reader();
            reader.FileOpen(input);
            var pipeline = new H5FilterPipelineFactory(new H5Filter[] { new GzipFilter { CompressionLevel = 5 }, new ShufflingFilter() },
                new Dictionary<H5Filter.TypeId, bool> { { H5Filter.TypeId.GZIP, true }, { H5Filter.TypeId.SHUFFLING, true } });
            // ConvertData reports success as a bool, and the assert fails the test before anything
            // is read when it is false.
            Assert.True(new H5RawDataFileNew(output, pipeline.GetConfiguredH5FilterPipeline()).ConvertData(reader, new AdditionalConversionInfo()));
            return output;
        }

        private static string Attribute(H5ObjectWithAttributes target, string name)
        {
            var attribute = H5A.open(target, name);
            var type = H5A.getType(attribute);
            // The buffer takes the attribute type's full size, so a fixed-length string's padding
            // comes back as trailing zero bytes and is trimmed after decoding.
            var bytes = new byte[H5T.getSize(type)];
            H5A.read(attribute, type, new H5Array<byte>(bytes));
            H5T.close(type);
            H5A.close(attribute);
            return Encoding.UTF8.GetString(bytes).TrimEnd('\0');
        }

        // The whole dataset as long values, or the given member of a compound dataset.
        private static long[] Read(H5GroupId group, string name, out long[] dims, string member = null)
        {
            var dataSet = H5D.open(group, name);
            var space = H5D.getSpace(dataSet);
            dims = H5S.getSimpleExtentDims(space);
            var data = new long[dims.Aggregate(1L, (a, b) => a * b)];
            var type = new H5DataTypeId(H5T.H5Type.NATIVE_LLONG);
            if (member != null)
            {
                // HDF5 matches compound members by name, so an 8-byte compound whose only field is
                // this member at offset 0 reads that one field from each record.
                type = H5T.create(H5T.CreateClass.COMPOUND, 8);
                H5T.insert(type, member, 0, H5T.H5Type.NATIVE_LLONG);
            }
            H5D.read(dataSet, type, new H5Array<long>(data));
            H5S.close(space);
            H5D.close(dataSet);
            return data;
        }

        // Checks an HDF5New file written from the sample: the acquisition, its streams, samples and events.
        internal static void AssertHoldsSample(string path)
        {
            var file = H5F.open(path, H5F.OpenMode.ACC_RDONLY);
            var acquisition = H5G.open(file, "/Acquisition");
            var duration = new long[1];
            var attribute = H5A.open(acquisition, "Duration");
            H5A.read(attribute, new H5DataTypeId(H5T.H5Type.NATIVE_LLONG), new H5Array<long>(duration));
            H5A.close(attribute);
            Assert.Equal(10000, duration[0]);

            var analog = H5G.open(acquisition, "Stream_0");
            Assert.Equal("Analog", Attribute(analog, "StreamType"));
            Assert.Equal("a1a1a1a1-0000-4000-8000-000000000001", Attribute(analog, "StreamGUID"));
            // Info is a compound dataset, and only its ID member is read: the two channels have
            // IDs 0 and 1.
            Assert.Equal(new long[] { 0, 1 }, Read(analog, "Info", out _, "ID"));
            var samples = Read(analog, "ChannelData", out var dims);
            Assert.Equal(new long[] { 2, 100 }, dims);
            Assert.Equal(Enumerable.Range(0, 100).Select(i => (long)i), samples.Take(100));
            Assert.Equal(Enumerable.Range(0, 100).Select(i => (long)-i), samples.Skip(100));
            // The values read as two triples, {0, 0, 49} and {5000, 50, 99}, splitting the 100
            // samples into two blocks of 50.
            Assert.Equal(new long[] { 0, 0, 49, 5000, 50, 99 }, Read(analog, "ChannelDataTimeStamps", out _));

            var events = H5G.open(acquisition, "Stream_1");
            Assert.Equal("Event", Attribute(events, "StreamType"));
            // Unlike the older layout's one row per field, each event here is a (timestamp,
            // duration) pair: 1000/0, 3000/500, 7500/0.
            Assert.Equal(new long[] { 1000, 0, 3000, 500, 7500, 0 }, Read(events, "EventEntity_0", out _));

            var segments = H5G.open(acquisition, "Stream_2");
            Assert.Equal("Segment", Attribute(segments, "StreamType"));
            Assert.Equal("Spike Cutouts", Attribute(segments, "Label"));
            // Only three stream groups exist; opening a fourth throws HDFException.
            Assert.Throws<HDFException>(() => H5G.open(acquisition, "Stream_3"));
            foreach (var group in new[] { analog, events, segments, acquisition }) H5G.close(group);
            H5F.close(file);
        }

        [Fact]
        public void ConvertData_WritesEachStreamKindByItsRules()
        {
            // UInt16 channels lose their ADZero; a stream without entities gets no group; frames go in blocks of a
            // tenth of a second ([frames, Width, Height]) with their time range; timestamp streams are not written.
            var input = TestFiles.Variant(TestFiles.NewDir(), recording =>
            {
                foreach (var channel in recording.Descendants("InfoChannel"))
                {
                    channel.SetAttributeValue("RawDataType", "UInt16");
                    channel.SetAttributeValue("ADZero", "100");
                }
                recording.Descendants("InfoEvent").Remove();
                recording.Descendants("Event").Remove();
                // The frame stream is added first, so it becomes Stream_0 and the analog and
                // segment streams move to Stream_1 and Stream_2.
                recording.AddFirst(XElement.Parse(@"<InfoStreamFrame>
                    <StreamInfo Stream='f0f0f0f0-0000-4000-8000-000000000005' Label='Frames' DataSubType='Unknown'>
                      <InfoFrame ID='3' Label='F' Tick='50000' Frame='0 0 2 3' /></StreamInfo>
                    <Frame ID='3' TimeStamp='0'>1 2 3 4 5 6</Frame><Frame ID='3' TimeStamp='50000'>7 8 9 10 11 12</Frame>
                    <Frame ID='3' TimeStamp='100000'>13 14 15 16 17 18</Frame></InfoStreamFrame>"));
            });
            var file = H5F.open(Export(input), H5F.OpenMode.ACC_RDONLY);
            var acquisition = H5G.open(file, "/Acquisition");

            var frames = H5G.open(acquisition, "Stream_0");
            Assert.Equal("Frame", Attribute(frames, "StreamType"));
            Assert.Equal(Enumerable.Range(1, 18).Select(i => (long)i), Read(frames, "FrameData_3", out var dims));
            // Three frames of 2×3 values each, in the 0, 50000 and 100000 ticks of the edited XML.
            Assert.Equal(new long[] { 3, 2, 3 }, dims);
            Assert.Equal(new long[] { 0, 100000, 0, 100000, 150000, 2 }, Read(frames, "FrameDataTimeStamps_3", out _));

            var analog = H5G.open(acquisition, "Stream_1");
            // The ADZero of 100 is subtracted from the UInt16 samples: channel 0 reads -100 up to
            // -1.
            Assert.Equal(Enumerable.Range(0, 100).Select(i => i - 100L), Read(analog, "ChannelData", out _).Take(100));
            Assert.Equal("Segment", Attribute(H5G.open(acquisition, "Stream_2"), "StreamType"));
            // With its events removed, the event stream gets no group, and the timestamp stream is
            // not written, so Stream_3 does not exist.
            Assert.Throws<HDFException>(() => H5G.open(acquisition, "Stream_3"));
            H5F.close(file);
        }
    }
}
