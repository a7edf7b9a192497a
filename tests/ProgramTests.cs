/*
 * Runs the built MCDataConv.dll with dotnet as a child process and checks its exit code, its
 * printed text and the files it writes. Run starts the program directly from the repository root,
 * with input and output redirected. RunInTerminal starts it under script so that it has a
 * terminal, for paths that wait for a key. The conversion facts pass the output to the checking
 * helpers of the per-format test classes, so the program meets the same expectations as direct
 * conversions. The libhdf5 collection keeps these tests from running in parallel with other tests
 * in that collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The program MCDataConv as users run it: the built program started as a process in the repository root.</summary>
    [Collection("libhdf5")]
    public class ProgramTests
    {
        /// <summary>
        /// The program is looked up next to the test assembly.
        /// </summary>
        private static readonly string Program = Path.Combine(AppContext.BaseDirectory, "MCDataConv.dll");

        private static (int code, string output) Run(params string[] args)
        {
            // SampleDir is stubs/sample, so two levels up is the repository root; relative inputs
            // such as stubs/sample/Recording.mcd rely on this.
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Path.Combine(TestFiles.SampleDir, "../..") };
            psi.ArgumentList.Add(Program);
            foreach (var a in args) psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            // Input is closed right after start, so nothing is ever typed to the program.
            p.StandardInput.Close();
            // Output is read to its end before waiting, so a full pipe cannot block the process.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (p.ExitCode, output);
        }

        // Paths that wait for a key need a terminal: script gives them one, and a key is sent.
        private static (int code, string output) RunInTerminal(string args)
        {
            var psi = new ProcessStartInfo("script") { RedirectStandardOutput = true, RedirectStandardInput = true };
            // script -q stays quiet, -e passes on the command's exit code, -c runs the command
            // line, and /dev/null takes the typescript; the dotnet command is one string, so the
            // shell splits its arguments.
            foreach (var a in new[] { "-qec", "dotnet " + Program + " " + args, "/dev/null" }) psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            // This is the key the waiting program reads.
            p.StandardInput.Write("x");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (p.ExitCode, output);
        }

        [Fact]
        public void NoArgumentsPrintsTheHelp()
        {
            var (code, output) = Run();
            // Without arguments the program prints the help and exits with code 1.
            Assert.Equal(1, code);
            Assert.Contains("Usage: MCDataConv [OPTION] [-t exportType] [FILES]", output);
            Assert.Contains("hdf5new, hdf5, ced, ced64, nex, edf, bdf, ascii", output);
            Assert.Contains(".msrs", output);
        }

        [Fact]
        public void VersionFlagAndParseErrorsAreReported()
        {
            // -v takes effect even after an unknown export type, and both cases exit with code 1
            // and print the version.
            foreach (var args in new[] { "-v", "-t pdf -v" })
            {
                var (code, output) = RunInTerminal(args);
                Assert.Equal(1, code);
                Assert.Contains("Version: 1.0.0.0", output);
            }
            // Each bad argument line is paired with the message expected after the shared prefix.
            foreach (var (args, message) in new[] { ("-x a.msrs", "Unknown option: -x"), ("-t pdf a.msrs", "Unknown export type: pdf"),
                ("a.txt", "Unsupported input file: a.txt"), ("-t hdf5", "No input file given."), ("-c 12 a.msrs", "Invalid compression level: 12") })
            {
                var (code, output) = RunInTerminal(args);
                Assert.Equal(1, code);
                Assert.Contains("Error parsing arguments: " + message, output);
            }
        }

        /// <summary>
        /// The ascii export gets no file name because its check looks at the whole output folder.
        /// </summary>
        [Theory]
        [InlineData("hdf5", "Recording.h5")]
        [InlineData("hdf5new", "Recording_New.h5")]
        [InlineData("ced", "Recording.smr")]
        [InlineData("ced64", "Recording.smrx")]
        [InlineData("nex", "Recording.nex")]
        [InlineData("edf", "Recording.edf")]
        [InlineData("bdf", "Recording.bdf")]
        [InlineData("ascii", "")]
        public void SettingsFileConvertsToEachExportType(string type, string file)
        {
            string dir = TestFiles.NewDir();
            try
            {
                // Converts the .msrs settings file into the scratch folder.
                var (code, output) = Run("-t", type, "-o", dir, TestFiles.Sample("Recording.msrs"));
                Assert.Equal(0, code);
                Assert.DoesNotContain("Error", output);
                string path = Path.Combine(dir, file);
                switch (type)
                {
                    // The settings-file export is checked with false, the raw-file exports in the
                    // next test with true.
                    case "hdf5": Hdf5ExportTests.AssertHoldsSample(path, false); break;
                    case "hdf5new": Hdf5NewExportTests.AssertHoldsSample(path); break;
                    case "ced": case "ced64": CedExportTests.AssertHoldsSample(path); break;
                    case "nex": NexExportTests.AssertHoldsSample(path); break;
                    case "edf": case "bdf": EdfCsvExportTests.AssertEdfHoldsSample(path, type == "bdf"); break;
                    default: EdfCsvExportTests.AssertCsvHoldsSample(dir); break;
                }
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void RawFileConvertsAndAFailingInputDoesNotStopTheOthers()
        {
            string dir = TestFiles.NewDir();
            try
            {
                string raw = Path.Combine(dir, "Recording.mwd");
                File.Copy(TestFiles.Sample("Recording.msrd"), raw);
                // Missing.msrs is never created.
                string missing = Path.Combine(dir, "Missing.msrs");
                string noVersion = Path.Combine(dir, "NoVersion.mwd"); // its header names no program version
                File.WriteAllText(noVersion, File.ReadAllText(raw).Replace(" ProgramVersion=\"2.20.0.23000\"", ""));
                // With no -o, each output goes next to its input and is named with a _mwd suffix.
                var (code, output) = Run("-t", "hdf5", missing, raw, noVersion);
                // A failed input still leaves exit code 0: its error is printed and the other two
                // files are converted.
                Assert.Equal(0, code);
                Assert.Contains("Error converting file " + missing + " to HDF5", output);
                Hdf5ExportTests.AssertHoldsSample(Path.Combine(dir, "Recording_mwd.h5"), true);
                Hdf5ExportTests.AssertHoldsSample(Path.Combine(dir, "NoVersion_mwd.h5"), true);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void McdFileConverts()
        {
            string dir = TestFiles.NewDir();
            try
            {
                var (code, output) = Run("-t", "ascii", "-o", dir, "stubs/sample/Recording.mcd"); // as users run it, from the repository root
                Assert.Equal(0, code);
                Assert.DoesNotContain("Error", output);
                // Each CSV name joins the file name, the recording, the stream label and the
                // stream kind.
                string[] Lines(string stream) => File.ReadAllLines(Path.Combine(dir, "Recording_Recording-0_(" + stream + ".csv"));
                // After 6 header lines come a column header and 10 rows, 100 µs apart, where
                // channel k (counting from 0) in row i holds k × 10000000 + i × 100000 pV.
                Assert.Equal(new[] { "TimeStamp [µs],12 (ID=0) [pV],13 (ID=1) [pV],14 (ID=2) [pV],15 (ID=3) [pV]" }
                    .Concat(Enumerable.Range(0, 10).Select(i => $"{i * 100},{i * 100000},{10000000 + i * 100000},{20000000 + i * 100000},{30000000 + i * 100000}")),
                    Lines("Electrode Raw Data)_ANALOG").Skip(6));
                // After 7 header lines, two events at 120 and 730 µs.
                Assert.Equal(new[] { "120,0", "730,0" }, Lines("Trigger 1)_EVENT").Skip(7));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
