/*
 * Checks the HDF5 export helpers and writers end to end by writing into temporary files and
 * reading the result back. H5Read opens numeric datasets through the HDF5DotNet API and runs the
 * h5dump tool for string attributes and object listings. AssertHoldsSample is the shared check of
 * a file converted from the sample recording, and other test classes reuse it. Each test that
 * writes a file names it with a fresh GUID in the temp directory and deletes it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using HDF5DotNet;
using TorvaDex;
using TorvaDex.HDF5;
using TorvaDex.Utilities;
using Xunit;

namespace Tests
{
    /// <summary>Reads back what the HDF5 writers wrote: numeric datasets through the HDF5DotNet stand-in, the rest through h5dump.</summary>
    public static class H5Read
    {
        /// <summary>
        /// Returns the whole dataset flattened in HDF5's row-major order and sets dims to its
        /// shape; a 2×100 dataset yields 200 values, row 0 first. The file type is chosen from the
        /// CLR type, so T must be one that H5Utils can map.
        /// </summary>
        public static T[] Dataset<T>(string file, string path, out long[] dims)
        {
            H5FileId f = H5F.open(file, H5F.OpenMode.ACC_RDONLY);
            try
            {
                H5DataSetId ds = H5D.open(f, path);
                H5DataSpaceId space = H5D.getSpace(ds);
                dims = H5S.getSimpleExtentDims(space);
                // Seeding the product with 1 makes a dataspace with no dimensions come out as one
                // element instead of zero.
                var data = new T[dims.Aggregate(1L, (a, b) => a * b)];
                // Copying the mapped type gives a handle that this method owns and can close after
                // the read.
                H5DataTypeId type = H5T.copy(H5Utils.MapClrTypeToH5Type(typeof(T).FullName).Value);
                H5D.read(ds, type, new H5Array<T>(data));
                H5T.close(type);
                H5S.close(space);
                H5D.close(ds);
                return data;
            }
            finally { H5F.close(f); }
        }

        /// <summary>
        /// Runs h5dump with the options before the file path and returns everything it printed;
        /// callers search that text with Contains.
        /// </summary>
        public static string Dump(string file, params string[] options)
        {
            var psi = new ProcessStartInfo("h5dump") { RedirectStandardOutput = true };
            // ArgumentList passes each option as its own argument, so dataset paths with slashes
            // need no quoting.
            foreach (var o in options.Append(file)) psi.ArgumentList.Add(o);
            using var p = Process.Start(psi);
            // Standard output is read to the end before waiting, so a dump larger than the pipe
            // buffer cannot leave h5dump blocked on a full pipe.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    // libhdf5 is built without thread safety: the classes that call it in-process run one at a time.
    [Collection("libhdf5")]
    public class Hdf5ExportTests
    {
        /// <summary>
        /// Checks an HDF5 file written from stubs/sample/Recording.msrd. Through its settings file the
        /// sample's analog stream is an Electrode stream, which H5RawDataFile writes no data for.
        /// </summary>
        internal static void AssertHoldsSample(string file, bool analogData)
        {
            // Every path below is relative to the first recording group.
            const string rec = "/Data/Recording_0/";
            long[] dims;
            if (analogData)
            {
                var analog = H5Read.Dataset<int>(file, rec + "AnalogStream/Stream_0/ChannelData", out dims);
                Assert.Equal(new long[] { 2, 100 }, dims);
                // ChannelData is [channels, samples], so the first 100 values are channel 0 (0 to
                // 99) and the rest channel 1 (0 down to -99).
                Assert.Equal(Enumerable.Range(0, 100), analog.Take(100));
                Assert.Equal(Enumerable.Range(0, 100).Select(i => -i), analog.Skip(100));
                Assert.Equal(new long[] { 0, 0, 99 }, H5Read.Dataset<long>(file, rec + "AnalogStream/Stream_0/ChannelDataTimeStamps", out _));
                string channels = H5Read.Dump(file, "-d", rec + "AnalogStream/Stream_0/InfoChannel");
                Assert.Contains("\"E1\"", channels);
                Assert.Contains("\"E2\"", channels);
            }
            else
                Assert.DoesNotContain("ChannelData", H5Read.Dump(file, "-n"));

            var events = H5Read.Dataset<long>(file, rec + "EventStream/Stream_0/EventEntity_0", out dims);
            // The event dataset has one row per field and one column per event, so dims[1] is the
            // event count and row k starts at k * n.
            long n = dims[1];
            Assert.Equal(new long[] { 1000, 3000, 7500 }, events.Take(3));
            Assert.Equal(new long[] { 0, 500, 0 }, events.Skip((int)n).Take(3));
            Assert.Equal(new long[] { -1, 1, -1 }, events.Skip(2 * (int)n).Take(3));
            Assert.Equal(new long[] { -1, 7, -1 }, events.Skip(3 * (int)n).Take(3));

            var segments = H5Read.Dataset<int>(file, rec + "SegmentStream/Stream_0/SegmentData_0", out dims);
            Assert.Equal(5, dims[0]);
            // Segment data is [5 samples, dims[1] columns]; column s is gathered as segments[r *
            // dims[1] + s] for r = 0..4, and Last() is column 1.
            var columns = Enumerable.Range(0, 2).Select(s => Enumerable.Range(0, 5).Select(r => segments[r * dims[1] + s]));
            Assert.Equal(new[] { 10, 20, 30, 20, 10 }, columns.First());
            Assert.Equal(new[] { -5, -10, -15, -10, -5 }, columns.Last());
            Assert.Equal(new long[] { 2000, 6000 }, H5Read.Dataset<long>(file, rec + "SegmentStream/Stream_0/SegmentData_ts_0", out _).Take(2));
            Assert.Equal(new long[] { 500, 2500, 4500, 6500, 8500 }, H5Read.Dataset<long>(file, rec + "TimeStampStream/Stream_0/TimeStampEntity_0", out _).Take(5));

            Assert.Contains("Sample Recorder", H5Read.Dump(file, "-a", "/Data/ProgramName"));
        }

        /// <summary>
        /// Only filters marked true in the map reach the pipeline, each as a copy, and a filter
        /// missing from the map fails construction.
        /// </summary>
        [Fact]
        public void FilterPipelineFactoryGivesCopiesOfEnabledFiltersOnly()
        {
            var gzip = new GzipFilter { CompressionLevel = 3 };
            var factory = new H5FilterPipelineFactory(new H5Filter[] { gzip, new ShufflingFilter() },
                new Dictionary<H5Filter.TypeId, bool> { { H5Filter.TypeId.GZIP, true }, { H5Filter.TypeId.SHUFFLING, false } });
            var pipeline = factory.GetConfiguredH5FilterPipeline();
            Assert.Equal(new[] { H5Filter.TypeId.GZIP }, pipeline.Keys);
            // The pipeline must not share instances with the factory's input, so changing the
            // original later cannot alter a pipeline already handed out.
            Assert.NotSame(gzip, pipeline[H5Filter.TypeId.GZIP]);
            Assert.Equal(3, ((GzipFilter)pipeline[H5Filter.TypeId.GZIP]).CompressionLevel);
            Assert.False(factory.IsFilterEnabled(H5Filter.TypeId.SHUFFLING));
            // The map holds no entry for the shuffle filter given here, and the factory rejects
            // that with KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => new H5FilterPipelineFactory(new H5Filter[] { new ShufflingFilter() },
                new Dictionary<H5Filter.TypeId, bool> { { H5Filter.TypeId.GZIP, true } }));
            // An assignment of 12 is not taken: the level keeps its earlier value of 3.
            gzip.CompressionLevel = 12;
            Assert.Equal(3, gzip.CompressionLevel);
        }

        /// <summary>
        /// Rows here are two 4-byte values, 8 bytes each.
        /// </summary>
        [Fact]
        public void ChunkSizeEstimateGrowsWithTheDataAndStaysWithinItsBounds()
        {
            int small = H5Utils.EstimateOptimalChunkSizePyTables(new long[] { 2 }, 100, 4);
            int large = H5Utils.EstimateOptimalChunkSizePyTables(new long[] { 2 }, 100000000, 4);
            Assert.True(small >= 1 && large > small);
            // The chunk of the 100,000,000-row dataset, rows × 2 columns × 4 bytes, must stay
            // within 8 MiB.
            Assert.True(large * 2L * 4 <= 8 * 1024 * 1024);
            // The h5py estimate for 100 rows still gives a chunk of at least 8 KiB, since each row
            // is 8 bytes.
            Assert.True(H5Utils.EstimateOptimalChunkSizeH5Py(new long[] { 2 }, 100, 4) * 8 >= 8 * 1024);
        }

        [Fact]
        public void AdcConversionsClampShiftAndScale()
        {
            // Values beyond the 16-bit range clamp to its ends instead of wrapping.
            Assert.Equal((short.MaxValue, short.MinValue), (AdcConversion.MapAdcIntValueToShort(40000), AdcConversion.MapAdcIntValueToShort(-40000)));
            // 9,000,000 clamps to 8,388,607, the largest signed 24-bit value.
            Assert.Equal(8388607, AdcConversion.MapAdcIntValueToInt24(9000000));
            // The expected values agree with counting the bits of the value, or of its bitwise
            // complement when negative: 255 and ~-256 = 255 both need 8 bits, and ~-1 = 0 needs
            // none.
            Assert.Equal((8, 8, 0), (AdcConversion.GetMostSignificantBit(255), AdcConversion.GetMostSignificantBit(-256), AdcConversion.GetMostSignificantBit(-1)));
            // With the same counting, -100000 needs 17 bits, two more than the 15 a short leaves
            // beside its sign, hence a shift of 2; the same 17 bits fit 24 bits with no shift.
            Assert.Equal(2, AdcConversion.GetBitShiftFromInt32ToInt16(-100000, 5000));
            Assert.Equal(0, AdcConversion.GetBitShiftFromInt32ToInt24(-100000, 5000));
            // 300000 needs 19 bits, so values shift right by 4: 300000 >> 4 = 18750, while -1
            // stays -1 under an arithmetic shift.
            Assert.Equal(new short[] { 18750, -1 }, AdcConversion.MapValuesFrom24BitTo16Bit(new[] { 300000, -1 }, 300000, -1));
            Assert.Equal(new short[] { 16384, 0 }, AdcConversion.MapValuesFrom24BitTo16Bit(new[] { 32768, 0 }, 32768, 0));
            // 32768 (16 bits) shifts by 1 and 65536 (17 bits) by 2, and both land on 16384.
            Assert.Equal(new short[] { 16384, 0 }, AdcConversion.MapValuesFrom24BitTo16Bit(new[] { 65536, 0 }, 65536, 0));
            var scale = AdcConversion.ScalingADCtoMilliVoltWithAdcScaleFactor(5, new Unit(enUnit.V, -9), 10, 2);
            // The tuple's two items are compared to 12 decimal places.
            Assert.Equal(2e-5, scale.Item1, 12);
            Assert.Equal(-5e-5, scale.Item2, 12);
            // A unit of seconds is not a voltage, and the fixed-range scaling rejects it with
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => AdcConversion.ScalingADCtoMilliVoltWithFixRange(1, new Unit(enUnit.s, 0), 0));
        }

        [Fact]
        public void MatrixOperationsUnfoldAndReshape()
        {
            var m = new[,] { { 1, 2, 3 }, { 4, 5, 6 } };
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, MatrixOperations.UnfoldMatrixToArray(m, MatrixOperations.MatrixStoragePolicy.RowMajor));
            int[] columnMajor = MatrixOperations.UnfoldMatrixToArray(m, MatrixOperations.MatrixStoragePolicy.ColumnMajor);
            Assert.Equal(new[] { 1, 4, 2, 5, 3, 6 }, columnMajor);
            // The policy names the order of the result: reshaping the column-major unfolding as
            // RowMajor gives the rows again, and the row-major array reshaped as ColumnMajor gives
            // the column-major unfolding.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, MatrixOperations.ReshapeArrayTo(2, 3, columnMajor, MatrixOperations.MatrixStoragePolicy.RowMajor));
            Assert.Equal(columnMajor, MatrixOperations.ReshapeArrayTo(2, 3, new[] { 1, 2, 3, 4, 5, 6 }, MatrixOperations.MatrixStoragePolicy.ColumnMajor));
        }

        [Fact]
        public void DatasetFileWritesHyperslabsAndTheReaderReadsSlices()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5");
            try
            {
                // The datasets are created in the file's "/data" group, which is where the reads
                // below look for them.
                using (var h5 = new H5DatasetFile(file))
                {
                    var one = h5.CreateHyperslab1DimDataSet<int>("one", 3, 3, h5.DataFilterPipeline);
                    one.WriteToBuffer(new[] { 1, 2, 3 });
                    one.FlushBufferToFile();
                    one.WriteToBuffer(new[] { 4, 5, 6 });
                    // Two flushes of three values each append to the same dataset, which ends up
                    // as one row of six.
                    one.FlushBufferToFile();
                    var two = h5.CreateHyperslab2DimDataSet<short>("two", 2, 2, 2, h5.DataFilterPipeline);
                    // Values are buffered by column, yet the file stays row-major, so columns {1,
                    // 2} and {3, 4} read back as 1, 3, 2, 4.
                    two.WriteToBufferCol(0, new short[] { 1, 2 });
                    two.WriteToBufferCol(1, new short[] { 3, 4 });
                    two.FlushBufferToFile();
                    var three = h5.CreateHyperslab3DimDataSet<int>("three", 2, 3, 2, 2, h5.DataFilterPipeline);
                    // Each frame is passed column-major: {1, 4, 2, 5, 3, 6} is the 2×3 frame with
                    // rows 1 2 3 and 4 5 6.
                    three.AddFrameToBufferZColumnMajor(0, new[] { 1, 4, 2, 5, 3, 6 });
                    three.AddFrameToBufferZColumnMajor(1, new[] { 7, 10, 8, 11, 9, 12 });
                    three.FlushBufferToFile();
                    // A buffer grown before the first flush is written whole; one cut before it leaves no empty tail in the file.
                    var grow = h5.CreateHyperslab2DimDataSet<int>("grow", 1, 2, 2, h5.DataFilterPipeline);
                    grow.ChangeStructureToNewNumberOfColumns(3);
                    grow.WriteToBufferRow(0, new[] { 1, 2, 3 });
                    grow.FlushBufferToFile();
                    var cut = h5.CreateHyperslab2DimDataSet<int>("cut", 1, 3, 3, h5.DataFilterPipeline);
                    cut.ChangeStructureToNewNumberOfColumns(2);
                    cut.WriteToBufferRow(0, new[] { 1, 2 });
                    cut.FlushBufferToFile();
                    var grow3 = h5.CreateHyperslab3DimDataSet<int>("grow3", 1, 1, 1, 1, h5.DataFilterPipeline);
                    grow3.ChangeStructureToNewNumberOfZValues(2);
                    grow3.AddSliceRowToBuffer(0, 0, new[] { 1 });
                    grow3.AddSliceRowToBuffer(1, 0, new[] { 2 });
                    grow3.FlushBufferToFile();
                    var cut3 = h5.CreateHyperslab3DimDataSet<int>("cut3", 1, 1, 3, 3, h5.DataFilterPipeline);
                    cut3.ChangeStructureToNewNumberOfZValues(1);
                    cut3.AddSliceRowToBuffer(0, 0, new[] { 1 });
                    cut3.FlushBufferToFile();
                    var grow1 = h5.CreateHyperslab1DimDataSet<int>("grow1", 2, 2, h5.DataFilterPipeline);
                    grow1.ChangeStructureToNewLength(3);
                    grow1.WriteToBuffer(new[] { 1, 2, 3 });
                    grow1.FlushBufferToFile();
                    var cut1 = h5.CreateHyperslab1DimDataSet<int>("cut1", 3, 3, h5.DataFilterPipeline);
                    cut1.ChangeStructureToNewLength(2);
                    cut1.WriteToBuffer(new[] { 1, 2 });
                    cut1.FlushBufferToFile();
                }
                // The reads come after the using block, once the writer's Dispose has run and all
                // its buffers are in the file.
                Assert.Equal(new[] { 1, 2, 3 }, H5Read.Dataset<int>(file, "/data/grow", out _));
                Assert.Equal(new[] { 1, 2 }, H5Read.Dataset<int>(file, "/data/cut", out _));
                Assert.Equal(new[] { 1, 2 }, H5Read.Dataset<int>(file, "/data/grow3", out _));
                Assert.Equal(new[] { 1 }, H5Read.Dataset<int>(file, "/data/cut3", out _));
                Assert.Equal(new[] { 1, 2, 3 }, H5Read.Dataset<int>(file, "/data/grow1", out _));
                Assert.Equal(new[] { 1, 2 }, H5Read.Dataset<int>(file, "/data/cut1", out _));
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, H5Read.Dataset<int>(file, "/data/one", out var dims));
                Assert.Equal(new long[] { 1, 6 }, dims);
                Assert.Equal(new short[] { 1, 3, 2, 4 }, H5Read.Dataset<short>(file, "/data/two", out dims));
                Assert.Equal(new long[] { 2, 2 }, dims);
                H5FileId f = H5F.open(file, H5F.OpenMode.ACC_RDONLY);
                H5GroupId g = H5G.open(f, "/data");
                // ReadSlice returns one frame in row-major order, the reverse of the column-major
                // input above; the reader is disposed before its group and file are closed.
                using (var reader = new HyperslabDataSetReader<int>(g, "three"))
                {
                    Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, reader.ReadSlice(0).ToArray());
                    Assert.Equal(new[] { 7, 8, 9, 10, 11, 12 }, reader.ReadSlice(1).ToArray());
                }
                H5G.close(g);
                H5F.close(f);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void H5UtilsWritesAndReadsAttributesAndArrays()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5");
            try
            {
                // ACC_TRUNC makes a new file, or empties one that exists.
                H5FileId f = H5F.create(file, H5F.CreateMode.ACC_TRUNC);
                H5GroupId g = H5G.create(f, "/g");
                H5Utils.WriteAttributesGroup(g, "one", new[] { 5 });
                // A one-value integer attribute must round-trip through the write and read helpers
                // unchanged.
                Assert.Equal(new[] { 5 }, H5Utils.ReadAttributesGroup<int>(g, "one"));
                H5Utils.WriteAttributesGroup(g, "names", new[] { "ab", "c" });
                // The two WriteArray overloads take either a number or a filter map; -1 and an
                // empty map are the cases checked here, and both must store the plain array.
                H5Utils.WriteArray(g, "plain", new long[] { 1, 2 }, new[] { 1, 2 }, -1, 0);
                H5Utils.WriteArray(g, "plain2", new long[] { 1, 2 }, new[] { 3, 4 }, new Dictionary<H5Filter.TypeId, H5Filter>(), 0);
                H5G.close(g);
                // Group and file are closed before h5dump and the reads open the file, so
                // everything written is in it.
                H5F.close(f);
                // h5dump prints a string array attribute as its quoted items separated by commas.
                Assert.Contains("\"ab\", \"c\"", H5Read.Dump(file, "-a", "/g/names"));
                Assert.Equal(new[] { 1, 2 }, H5Read.Dataset<int>(file, "/g/plain", out _));
                Assert.Equal(new[] { 3, 4 }, H5Read.Dataset<int>(file, "/g/plain2", out _));
            }
            finally { File.Delete(file); }
        }

        /// <summary>
        /// Segment and timestamp entities report an unknown size, and the conversion must still
        /// write them in full with no error messages.
        /// </summary>
        [Fact]
        public void EntitiesOfUnknownSizeAreWritten()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5");
            try
            {
                IRawDataReader reader = new Reader();
                reader.FileOpen(TestFiles.Sample("Recording.msrd"));
                var header = reader.RecordingHdr.Values.First();
                // A reader that cannot tell an entity's size reports -1.
                foreach (var guid in header.SegmentStreams.Keys.Concat(header.TimeStampStreams.Keys))
                    header.SetSize(guid, 0, -1);
                var info = new ExportSettingsInfos();
                // All four stream kinds are selected, so the converter is asked to write every
                // stream of the sample.
                info.SetSelectedStreamGuids(header.AnalogStreams.Keys.Concat(header.EventStreams.Keys)
                    .Concat(header.SegmentStreams.Keys).Concat(header.TimeStampStreams.Keys).ToList());
                using (var h5 = new H5RawDataFile(file, new Dictionary<H5Filter.TypeId, H5Filter>(), -1))
                    Assert.Empty(h5.ConvertData(reader, new AdditionalConversionInfo(), info, false, "", null).Item2);
                // true, because ChannelData for the analog stream is expected in this file.
                AssertHoldsSample(file, true);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void SessionSettingsGiveTheSelectedElectrodeSamples()
        {
            var settings = new McSuiteSessionSettings { BaseDataFilePath = TestFiles.SampleDir };
            // ConfigFilePath is static, so this setting holds for every later use of the settings
            // class in the test run; it must be in place before OpenSettingsFile runs.
            McSuiteSessionSettings.ConfigFilePath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../006_McsDataCommandLineConverter/ConfigFiles"));
            settings.OpenSettingsFile("Recording");
            Assert.Equal("Sample Recorder", settings.GetRawDataReader().FileHdr.ProgramName);
            // Raw data comes back as [channels, samples]: channel 0 ends at 99 and channel 1 at
            // -99.
            int[,] raw = settings.GetRawData();
            Assert.Equal(new[] { 2, 100 }, new[] { raw.GetLength(0), raw.GetLength(1) });
            Assert.Equal((99, -99), (raw[0, 99], raw[1, 99]));
            var vector = settings.GetRawDataVector();
            // The vector form gives the channel count, the sample count and the samples flattened
            // channel by channel.
            Assert.Equal((2, 100L), (vector.Item1, vector.Item2));
            Assert.Equal(Enumerable.Range(0, 100).Concat(Enumerable.Range(0, 100).Select(i => -i)), vector.Item3);
            // A settings name with no file behind it fails with ApplicationException.
            Assert.Throws<ApplicationException>(() => settings.OpenSettingsFile("Missing"));
        }
    }
}
