/*
 * Turns the argument list into settings that the converter reads afterwards. Parse walks args
 * once, fills the option properties, appends one InputFileInfo per input file and returns a
 * failing ResultTuple at the first bad argument. Properties not set by an option keep their
 * initializers, so a run with only "a.mcd" yields HDF5 export, compression level 5 and an empty
 * output directory. Parse adds to InputFiles without clearing it, so a second call on the same
 * object keeps the files of the first. The constructor's four texts are used only by the help
 * message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Branelor.Tools;

namespace McsDataCommandLineConverter
{
    /// <summary>
    /// An input file named on the command line, typed by its extension.
    /// </summary>
    internal class InputFileInfo
    {
        public InputFileInfo(string fileName, EnInputFileType fileType)
        {
            FileName = fileName;
            FileType = fileType;
        }

        public string FileName { get; }

        public EnInputFileType FileType { get; }
    }

    /// <summary>
    /// Parses the converter's command line: options, the export type and the input files.
    /// </summary>
    internal class CommandLineOptions
    {
        /// <summary>
        /// Keys must stay lower-case with the dot, because Parse lower-cases the extension before
        /// lookup: "Rec.MSRS" gives ".msrs" and so MultiChannelSuite. The help message prints this
        /// table, so a new entry shows up there too.
        /// </summary>
        private static readonly Dictionary<string, EnInputFileType> InputExtensions = new Dictionary<string, EnInputFileType>
        {
            { ".mcd", EnInputFileType.Mcd },
            { ".msrs", EnInputFileType.MultiChannelSuite },
            { ".cmr", EnInputFileType.CmosMea },
            { ".mwd", EnInputFileType.Multiwell },
            { ".c2d", EnInputFileType.Cardio2D },
        };

        private readonly string programName;
        private readonly string description;
        private readonly string usage;
        private readonly string example;

        public CommandLineOptions(string programName, string description, string usage, string example)
        {
            this.programName = programName;
            this.description = description;
            this.usage = usage;
            this.example = example;
        }

        public bool ShowVersionOnly { get; private set; }

        public int Hdf5CompressionLevel { get; private set; } = 5;

        public List<InputFileInfo> InputFiles { get; } = new List<InputFileInfo>();

        public EnExportFileType ExportFileType { get; private set; } = EnExportFileType.HDF5;

        public string OutputDirectory { get; private set; } = string.Empty;

        public void PrintParserHelpMessage()
        {
            Console.WriteLine(programName + " - " + description);
            Console.WriteLine("Usage: " + programName + " " + usage);
            Console.WriteLine("Options:");
            // The names come from the enum itself, so a new export type appears both here and
            // among the values -t accepts without further edits.
            Console.WriteLine("  -t <type>   export type: " + string.Join(", ", ExportTypeNames()) + " (default hdf5)");
            Console.WriteLine("  -o <dir>    output directory (default: the input file's directory)");
            Console.WriteLine("  -c <level>  HDF5 compression level 0-9 (default 5)");
            Console.WriteLine("  -v          show the version only");
            Console.WriteLine("Input files: " + string.Join(", ", InputExtensions.Select(e => e.Key + " (" + e.Value + ")")));
            Console.WriteLine("Example: " + example);
        }

        public ResultTuple Parse(string[] args)
        {
            // A version request anywhere is seen, whatever else fails to parse.
            ShowVersionOnly = args.Contains("-v") || args.Contains("--version");
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                // Already counted by the Contains check above, so the loop only steps past it.
                if (arg == "-v" || arg == "--version")
                {
                    continue;
                }
                if (arg == "-t" || arg == "-o" || arg == "-c")
                {
                    // A value option in last place fails, for example "a.mcd -o".
                    if (i + 1 >= args.Length)
                    {
                        return ResultTuple.CreateFailTuple("Option " + arg + " needs a value.");
                    }
                    // The ++i consumes the value so the loop does not read it as a file. A value
                    // that begins with a dash is still taken, so "-o -t" sets the output directory
                    // to "-t".
                    string value = args[++i];
                    if (arg == "-t")
                    {
                        EnExportFileType type;
                        // Both tests are needed: TryParse alone would accept "Undefined" or a
                        // number such as "1", which the name list rejects, while the name list
                        // alone gives no enum value. TryParse ignores case, in line with the
                        // lower-cased names.
                        if (!ExportTypeNames().Contains(value.ToLowerInvariant()) || !Enum.TryParse(value, true, out type))
                        {
                            return ResultTuple.CreateFailTuple("Unknown export type: " + value);
                        }
                        ExportFileType = type;
                    }
                    else if (arg == "-o")
                    {
                        OutputDirectory = value;
                    }
                    else
                    {
                        int level;
                        // Invariant culture makes the parse the same on every machine: "7" passes,
                        // "10" and "-1" fail the range test, and "x" fails TryParse.
                        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out level) || level < 0 || level > 9)
                        {
                            return ResultTuple.CreateFailTuple("Invalid compression level: " + value);
                        }
                        Hdf5CompressionLevel = level;
                    }
                    continue;
                }
                // Any other argument that starts with a dash is an unknown option, and parsing
                // stops here.
                if (arg.StartsWith("-"))
                {
                    return ResultTuple.CreateFailTuple("Unknown option: " + arg);
                }
                EnInputFileType fileType;
                // Path.GetExtension gives the last extension with its dot, so "a.tar.mcd" is Mcd,
                // and a name with no extension gives an empty string that no key matches. Whether
                // the file exists is not checked here.
                if (!InputExtensions.TryGetValue(Path.GetExtension(arg).ToLowerInvariant(), out fileType))
                {
                    return ResultTuple.CreateFailTuple("Unsupported input file: " + arg);
                }
                InputFiles.Add(new InputFileInfo(arg, fileType));
            }

            // Even a lone -v ends here as a failure; by this point ShowVersionOnly is already set.
            if (InputFiles.Count == 0)
            {
                return ResultTuple.CreateFailTuple("No input file given.");
            }
            return ResultTuple.CreateOkTuple();
        }

        private static IEnumerable<string> ExportTypeNames()
        {
            // nameof ties the excluded name to the enum member, so a rename of Undefined carries
            // over to this filter.
            return Enum.GetNames(typeof(EnExportFileType)).Where(n => n != nameof(EnExportFileType.Undefined)).Select(n => n.ToLowerInvariant());
        }
    }
}
