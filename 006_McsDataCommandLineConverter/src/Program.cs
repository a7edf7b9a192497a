/*
 * Converts recording files given on the command line into one of several export formats (HDF5,
 * CED, NEX, EDF, BDF or CSV). Main finds the ConfigFiles folder beside the executable, parses the
 * arguments and hands the input list to ProcessFiles, which converts each file on its own and
 * prints its messages. Most input types get a reader chosen by file type, every stream of every
 * recording header is selected, and one export is written. For MultiChannelSuite input, the
 * settings file is read first, the raw data files it describes are listed, and each one is
 * exported with stream details taken from the settings. The static configFilePath is set in Main
 * and must be set before any settings file or Mcd/MultiChannelSuite reader is opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Branelor.DataInterface;
using Branelor.RawDataFileIO;
using Branelor.Tools;
using TorvaDex;
using TorvaDex.ASCII;
using TorvaDex.CED;
using TorvaDex.EdfBdf;
using TorvaDex.H5;
using TorvaDex.HDF5;
using TorvaDex.Nex;
using TorvaDex.Utilities;
using NorneMex.Core.Streams;

namespace McsDataCommandLineConverter
{
	internal class Program
	{
		/// <summary>
		/// Set once in Main to the ConfigFiles folder and read by the settings and reader helpers
		/// further down.
		/// </summary>
		private static string configFilePath;
		/// <summary>
		/// One shared factory for all exports: gzip followed by shuffling, both enabled. The level 5
		/// set here is separate from the compressionLevel passed to the HDF5 writer.
		/// </summary>
		private static H5FilterPipelineFactory H5FilterPipelineFactory =
			new H5FilterPipelineFactory(new H5Filter[]
			{
				new GzipFilter
				{
					CompressionLevel = 5
				},
				new ShufflingFilter()
			}, new Dictionary<H5Filter.TypeId, bool>
			{
				{
					H5Filter.TypeId.GZIP, true
				},
				{
					H5Filter.TypeId.SHUFFLING, true
				}
			});

		/// <summary>
		/// Every early exit uses exit code 1, including the version display. Conversion starts only
		/// when ConfigFiles exists and parsing succeeds.
		/// </summary>
		private static void Main(string[] args)
		{
			// The folder is resolved next to the running assembly, not the working directory. An
			// executable in bin gives bin\ConfigFiles.
			configFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ConfigFiles");
			if (!Directory.Exists(configFilePath))
			{
				Console.WriteLine("ConfigFiles directory not found at " + configFilePath);
				Console.WriteLine("Press any key to exit");
				// Waits for a key so that a console window opened only for this run stays visible
				// until the message is read.
				Console.ReadKey();
				Environment.Exit(1);
			}

			CommandLineOptions parser = new CommandLineOptions("MCDataConv", "MCS data conversion",
				"[OPTION] [-t exportType] [FILES]",
				"MCDataConv.exe -t hdf5 -o .\\tmp .\\McsRecording.msrs");
			// With no arguments, help is printed and the process exits without waiting for a key.
			if (args.Length == 0)
			{
				parser.PrintParserHelpMessage();
				Environment.Exit(1);
			}

			var result = parser.Parse(args);
			// Checked before the parse result, so asking for the version shows it even when other
			// arguments failed to parse.
			if (parser.ShowVersionOnly)
			{
				Console.WriteLine("Version: {0}", Assembly.GetExecutingAssembly().GetName().Version);
				Console.WriteLine("Press any key to exit");
				Console.ReadKey();
				Environment.Exit(1);
			}

			if (!result.IsOK())
			{
				Console.WriteLine("Error parsing arguments: " + result.Message);
				Console.WriteLine("Press any key to exit");
				Console.ReadKey();
				Environment.Exit(1);
			}

			ProcessFiles(parser.InputFiles, parser.ExportFileType, parser.OutputDirectory, parser.Hdf5CompressionLevel);
		}

		/// <summary>
		/// Each file gets its own try block, so an exception in one conversion is printed and the
		/// loop moves on to the next file. For MultiChannelSuite input, the printed info message is
		/// the output name built from the settings file.
		/// </summary>
		private static void ProcessFiles(List<InputFileInfo> files, EnExportFileType exportType, string outputDirectory,
			int compressionLevel)
		{
			foreach (var file in files)
			{
				try
				{
					var generationMessages = ProcessFile(file, exportType, outputDirectory, compressionLevel);

					Console.WriteLine(generationMessages.generationInfoMessage);
					if (generationMessages.generatedErrorMessages.Any())
					{
						Console.WriteLine("The following errors were recorded:");
						foreach (var s in generationMessages.generatedErrorMessages)
						{
							Console.WriteLine(s);
						}
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("Error converting file " + file.FileName + " to " + exportType +
					                  ": " + e.Message);
				}
			}
		}

		/// <summary>
		/// The settings name comes from baseName and the raw name from rawName, so all raw parts of
		/// one recording share one settings file. With baseName "D\rec", rawName "D\rec_A" and
		/// extensions X and Y, the result is ("D\rec.X", "D\rec_A.Y").
		/// </summary>
		private static (string, string) GetFullPathOfExperimenterFiles(string baseName, string rawName, string extSettings, string extRawData)
		{
			string settingsFileName = ProperAddExtension(baseName, extSettings);
			string rawFileName = ProperAddExtension(rawName, extRawData);
			return (settingsFileName, rawFileName);
		}


		/// <summary>
		/// The comparison ignores case, and at most one known extension is removed. "Rec.MSRD"
		/// gives "Rec", "rec.msrs.msrd" gives "rec.msrs", and "rec.txt" is returned unchanged.
		/// </summary>
		private static string FilterOutExtensionFromString(string name)
		{
			var knownExtensions = new List<string> { "msrd", "msrs" };
			foreach (var extension in knownExtensions)
			{
				var filterString = "." + extension;
				if (name.EndsWith(filterString, true, System.Globalization.CultureInfo.InvariantCulture))
					return name.Remove(name.Length - filterString.Length);
			}

			return name;
		}

		private static string ProperAddExtension(string basename, string ext)
		{
			// Stripping first stops the extension from doubling: "rec.msrd" with ext "msrd" gives
			// "rec.msrd", not "rec.msrd.msrd". ext is expected without its leading dot.
			return FilterOutExtensionFromString(basename) + "." + ext;
		}

		/// <summary>
		/// Returns the computed output name with the collected error messages. On the
		/// MultiChannelSuite path the actual export names come from each raw file, not from the
		/// returned name.
		/// </summary>
		private static (string generationInfoMessage, IEnumerable<string> generatedErrorMessages) ProcessFile(InputFileInfo file,
			EnExportFileType exportType, string outputDirectory, int compressionLevel)
		{
			string outputFileName = GetOutputFileName(file.FileName, file.FileType, exportType,
				outputDirectory);
			IEnumerable<string> generatedExportErrorMessages = new List<string>();

			if (file.FileType != EnInputFileType.MultiChannelSuite)
			{
				var reader = GetRawDataReader(file.FileName, file.FileType);
				var aci = GetAdditionalConversionInfo(file.FileType);

				// Selecting every stream GUID makes the export cover all streams. Only GUIDs are
				// set here, not per-stream details.
				List<Guid> allStreams = GetAllStreams(reader);
				var info = new ExportSettingsInfos();
				info.SetSelectedStreamGuids(allStreams);
				// Not an experimenter file, so no software version or serial numbers are passed.
				generatedExportErrorMessages = GenerateExportFiles(exportType, reader, outputFileName, aci, info, false, string.Empty, null, compressionLevel);
			}
			else
			{
				StreamSettingsPersistent ssp;
				List<(string setting, string raw)> exportFileList;
				ResultTuple result = GetMCSuiteRawDataFileList(file, out ssp, out exportFileList);
				if (result.IsOK())
				{
					foreach (var fileTuple in exportFileList)
					{
						string baseName = GetOutputFileName(fileTuple.raw, EnInputFileType.MultiChannelSuite, exportType, outputDirectory);
						// The raw file is opened directly rather than through GetRawDataReader,
						// because the list already names each raw data file.
						IRawDataReader reader = new Reader();
						reader.FileOpen(fileTuple.raw);
						// file.FileType is always MultiChannelSuite here, so the ADC bit count is
						// taken from the recording device.
						var aci = GetAdditionalConversionInfoForMcSuite(ssp, file.FileType);
						var info = GetAllStreamInfo(reader, ssp);
						// Null when the settings have no multi-linear layout, so the exporter
						// receives null serials.
						var serialList = ssp.RecorderDataFileSettings.MultiLinearLayoutInfo?.GetSerialNumbers();
						string swVersion = ssp.RecorderDataFileSettings.SwVersion;

						// Each loop pass adds its messages, so those of every raw file reach the caller.
						generatedExportErrorMessages = generatedExportErrorMessages.Concat(GenerateExportFiles(exportType, reader, baseName, aci, info,
							true, swVersion, serialList, compressionLevel));
					}
				}
				else
				{
					// Thrown out to ProcessFiles, which prints it and continues with the next
					// input file.
					throw new ApplicationException("Could not read settings file: " + file.FileName);
				}
			}

			return (outputFileName, generatedExportErrorMessages);
		}


		/// <summary>
		/// Dispatches on exportType and returns error messages. Only the HDF5 and ASCII exporters
		/// supply any; all others return the empty list. The recorder start is computed for every
		/// type but used only by EDF and BDF.
		/// </summary>
		private static IEnumerable<string> GenerateExportFiles(
			EnExportFileType exportType, 
			IRawDataReader reader, 
			string outputFileName, 
			AdditionalConversionInfo aci,
			ExportSettingsInfos expInfos,
			bool isMcExperimenterFile,
			string softwareVersion,
			List<string> serials,
			int compressionLevel)
		{
			IEnumerable<string> generatedErrorMessage = new List<string>();
			DateTime recorderStart;
			// A timestamp of 0 means none was recorded, so the file header date is used instead. A
			// nonzero value is read as DateTime ticks. First() throws if the reader has no
			// recording headers.
			if (reader.RecordingHdr.Values.First().TimeStamp == 0)
			{
				recorderStart = reader.FileHdr.Date;
			}
			else
			{
				recorderStart = new DateTime(reader.RecordingHdr.Values.First().TimeStamp);
			}
			switch (exportType)
			{
				case EnExportFileType.HDF5New:
					GenerateHdf5NewFile(outputFileName, reader, aci);
					break;
				case EnExportFileType.HDF5:
					generatedErrorMessage = GenerateHdf5File(outputFileName, reader, aci, expInfos, isMcExperimenterFile, softwareVersion, serials, compressionLevel).generatedErrorMessages;
					break;
				case EnExportFileType.CED:
				// CED and CED64 share one generator. Only the output extension chosen in
				// GetOutputFileName differs.
				case EnExportFileType.CED64:
					GenerateCedFile(outputFileName, reader, aci, expInfos);
					break;
				case EnExportFileType.NEX:
					GenerateNexFile(outputFileName, reader, expInfos);
					break;
				case EnExportFileType.EDF:
					GenerateEdfFile(outputFileName, reader, aci, expInfos, recorderStart);
					break;
				case EnExportFileType.BDF:
					GenerateBdfFile(outputFileName, reader, aci, expInfos, recorderStart);
					break;
				case EnExportFileType.ASCII:
					generatedErrorMessage = GenerateAsciiFiles(outputFileName, reader, aci, expInfos);
					break;
				default:
					throw new ArgumentOutOfRangeException("exportType", exportType, null);
			}

			return generatedErrorMessage;
		}

		/// <summary>
		/// Loads the persistent stream settings, then lists (settings, raw) path pairs for one of
		/// three layouts: multi-file, multi-linear layout or a single file. For "D\rec.ext",
		/// baseFilePath is "D\rec", and an array part "A" gives the raw base "D\rec_A".
		/// exportFileList is always assigned, empty when the settings fail to load.
		/// </summary>
		private static ResultTuple GetMCSuiteRawDataFileList(InputFileInfo file, out StreamSettingsPersistent ssp,
			out List<(string setting, string raw)> exportFileList)
		{
			List<(string setting, string raw)> allNames = new List<(string setting, string raw)>();
			var result = GetStreamSettingsPersistent(file.FileName, out ssp);

			if (result.IsOK())
			{
				SettingsFileInfo settingsFileInfo = new SettingsFileInfo(SettingsFileHandler.SettingsExtension,
					StreamSettingsPersistent.SampledDataFileExtension);
				// Fills settingsFileInfo from the loaded settings. The checks below for
				// multi-file, multi-linear layout and raw extension depend on this call.
				ssp.MakeSettingsFileInfo(settingsFileInfo, false);
				string baseFileName = Path.GetFileNameWithoutExtension(file.FileName);
				// GetDirectoryName returns null for a root path. The fallback to an empty string
				// keeps Path.Combine from receiving null.
				string baseFilePath = Path.Combine(Path.GetDirectoryName(file.FileName) ?? string.Empty, baseFileName);


				if (settingsFileInfo.IsMultiFile)
				{
					foreach (string namePart in settingsFileInfo.ArrayNames)
					{
						string multiFileBaseFileName = baseFilePath + "_" + namePart;
						// Parts starting with "?" are skipped. The others are kept only when both
						// the settings file and the raw file exist on disk.
						if (!namePart.StartsWith("?"))
						{

							(string settingsFileName, string rawFileName) fileNames =
								GetFullPathOfExperimenterFiles(baseFilePath, multiFileBaseFileName,
									SettingsFileHandler.SettingsExtension, settingsFileInfo.FileExtensionRawData);
							if (File.Exists(fileNames.settingsFileName) && File.Exists(fileNames.rawFileName))
							{
								allNames.Add(fileNames);
							}
						}
					}
				}
				else if (settingsFileInfo.IsMultiLinearLayout())
				{
					// One pair per serial number, added without checking that the files exist.
					foreach (string serial in settingsFileInfo.MultiLinearLayoutInfo.GetSerialNumbers())
					{
						string multiFileBaseFileName = baseFilePath + "_" + serial;
						var fileNames =
							GetFullPathOfExperimenterFiles(baseFilePath, multiFileBaseFileName,
								SettingsFileHandler.SettingsExtension, settingsFileInfo.FileExtensionRawData);
						allNames.Add(fileNames);
					}
				}
				else
				{
					// Single-file layout: settings and raw names share the same base, differing
					// only in extension.
					var fileNames =
						GetFullPathOfExperimenterFiles(baseFilePath, baseFilePath,
							SettingsFileHandler.SettingsExtension, settingsFileInfo.FileExtensionRawData);
					allNames.Add(fileNames);
				}
			}
			else
			{
				// The handler's result is replaced with a message naming the input file, which the
				// caller turns into an exception.
				result = ResultTuple.CreateFailTuple("Could not read settings file: " + file.FileName);
			}

			exportFileList = allNames;

			return result;
		}

		/// <summary>
		/// The first header comes from Values.First() and the rest are looked up by integer key 1
		/// to Count-1. The stream kinds are appended in a fixed order: analog, event, frame,
		/// segment, timestamp. A GUID present in several headers is appended once per header.
		/// </summary>
		private static List<Guid> GetAllStreams(IRawDataReader reader)
		{
			RecordingHeader header = reader.RecordingHdr.Values.First();
			List<Guid> selectedStreamGuids = new List<Guid>();
			selectedStreamGuids.AddRange(header.AnalogStreams.Keys);
			selectedStreamGuids.AddRange(header.EventStreams.Keys);
			selectedStreamGuids.AddRange(header.FrameStreams.Keys);
			selectedStreamGuids.AddRange(header.SegmentStreams.Keys);
			selectedStreamGuids.AddRange(header.TimeStampStreams.Keys);
			for (int i = 1; i < reader.RecordingHdr.Count; i++)
			{
				header = reader.RecordingHdr[i];
				selectedStreamGuids.AddRange(header.AnalogStreams.Keys);
				selectedStreamGuids.AddRange(header.EventStreams.Keys);
				selectedStreamGuids.AddRange(header.FrameStreams.Keys);
				selectedStreamGuids.AddRange(header.SegmentStreams.Keys);
				selectedStreamGuids.AddRange(header.TimeStampStreams.Keys);
			}

			return selectedStreamGuids;
		}

		/// <summary>
		/// Visits headers in the same order as GetAllStreams and collects details for every stream
		/// into one ExportSettingsInfos.
		/// </summary>
		private static ExportSettingsInfos GetAllStreamInfo(IRawDataReader reader, StreamSettingsPersistent ssp)
		{
			ExportSettingsInfos infos = new ExportSettingsInfos();
			AddAllStreamInfo(reader.RecordingHdr.Values.First(), ssp, infos);
			for (int i = 1; i < reader.RecordingHdr.Count; i++)
			{
				AddAllStreamInfo(reader.RecordingHdr[i], ssp, infos);
			}

			return infos;
		}

		/// <summary>
		/// For each stream kind, name, label and subtype come from the header, while stream type,
		/// specific type and source instrument come from the settings entry with the same GUID.
		/// Every header stream needs a matching settings entry; otherwise Find returns null and the
		/// property access throws, failing the whole file.
		/// </summary>
		private static void AddAllStreamInfo(RecordingHeader header, StreamSettingsPersistent ssp,
			ExportSettingsInfos infos)
		{
			foreach (var values in header.AnalogStreams.Select(x => (x.Key, x.Value.Name, x.Value.Label, x.Value.StreamType, x.Value.DataSubType)))
			{
				StreamSettings setting = ssp.AllSettings.Find(x => x.StreamID.Guid == values.Key);
				ExportSettingsInfo info = new ExportSettingsInfo(values.Key, values.Name, values.Label, setting.StreamID.StreamType, setting.StreamID.SpecificType);
				info.AnalogSubType = values.DataSubType;
				info.SourceInstrumentID = setting.StreamID.SourceInstrumentID;
				infos.AddExportSettingsInfo(info);
			}

			foreach (var values in header.EventStreams.Select(x => (x.Key, x.Value.Name, x.Value.Label, x.Value.StreamType, x.Value.DataSubType)))
			{
				StreamSettings setting = ssp.AllSettings.Find(x => x.StreamID.Guid == values.Key);
				ExportSettingsInfo info = new ExportSettingsInfo(values.Key, values.Name, values.Label, setting.StreamID.StreamType, setting.StreamID.SpecificType);
				info.EventSubType = values.DataSubType;
				info.SourceInstrumentID = setting.StreamID.SourceInstrumentID;
				infos.AddExportSettingsInfo(info);
			}

			foreach (var values in header.FrameStreams.Select(x => (x.Key, x.Value.Name, x.Value.Label, x.Value.StreamType, x.Value.DataSubType)))
			{
				StreamSettings setting = ssp.AllSettings.Find(x => x.StreamID.Guid == values.Key);
				ExportSettingsInfo info = new ExportSettingsInfo(values.Key, values.Name, values.Label, setting.StreamID.StreamType, setting.StreamID.SpecificType);
				info.FrameSubType = values.DataSubType;
				info.SourceInstrumentID = setting.StreamID.SourceInstrumentID;
				infos.AddExportSettingsInfo(info);
			}

			foreach (var values in header.SegmentStreams.Select(x => (x.Key, x.Value.Name, x.Value.Label, x.Value.StreamType, x.Value.DataSubType)))
			{
				StreamSettings setting = ssp.AllSettings.Find(x => x.StreamID.Guid == values.Key);
				ExportSettingsInfo info = new ExportSettingsInfo(values.Key, values.Name, values.Label, setting.StreamID.StreamType, setting.StreamID.SpecificType);
				info.SegmentSubType = values.DataSubType;
				info.SourceInstrumentID = setting.StreamID.SourceInstrumentID;
				infos.AddExportSettingsInfo(info);
			}

			foreach (var values in header.TimeStampStreams.Select(x => (x.Key, x.Value.Name, x.Value.Label, x.Value.StreamType, x.Value.DataSubType)))
			{
				StreamSettings setting = ssp.AllSettings.Find(x => x.StreamID.Guid == values.Key);
				ExportSettingsInfo info = new ExportSettingsInfo(values.Key, values.Name, values.Label, setting.StreamID.StreamType, setting.StreamID.SpecificType);
				info.TimeStampSubType = values.DataSubType;
				info.SourceInstrumentID = setting.StreamID.SourceInstrumentID;
				infos.AddExportSettingsInfo(info);
			}
		}

		private static (ResultTuple generationResult, IEnumerable<string> generatedErrorMessages) GenerateHdf5File(string outputFileName, IRawDataReader reader, AdditionalConversionInfo aci, ExportSettingsInfos info, bool isMcExperimenterFile, string softwareVersion, List<string> serials, int compressionLevel)
		{
			var meta = GetH5Metadata();
			// The shared filter pipeline is combined with the command-line compression level. The
			// using block disposes the file after ConvertData returns, so the result is read
			// before the file closes.
			using (H5RawDataFile h5dataFile = new H5RawDataFile(outputFileName,
				H5FilterPipelineFactory.GetConfiguredH5FilterPipeline(), compressionLevel, meta))
			{
				return h5dataFile.ConvertData(reader, aci, info, isMcExperimenterFile, softwareVersion, serials);
			}
		}

		/// <summary>
		/// Produces no messages, so GenerateExportFiles reports an empty error list for this
		/// format.
		/// </summary>
		private static void GenerateHdf5NewFile(string outputFileName, IRawDataReader reader, AdditionalConversionInfo aci)
		{
			var h5dataFile = new H5RawDataFileNew(outputFileName, H5FilterPipelineFactory.GetConfiguredH5FilterPipeline());
			h5dataFile.ConvertData(reader, aci);
		}

		private static void GenerateCedFile(string outputFileName, IRawDataReader reader, AdditionalConversionInfo aci, ExportSettingsInfos info)
		{
			var cedDataFile = new CED64RawDataFile(outputFileName);
			cedDataFile.ConvertData(reader, aci, info);
		}

		private static void GenerateNexFile(string outputFileName, IRawDataReader reader, ExportSettingsInfos info)
		{
			using (NexRawDataFile nexFile = new NexRawDataFile(outputFileName))
				nexFile.ConvertData(reader, info);
		}

		/// <summary>
		/// Rebuilds a StreamID for each selected GUID from its stored details. Every selected GUID
		/// therefore needs an entry reachable through GetInfosForGuid.
		/// </summary>
		private static void GenerateEdfFile(string outputFileName, IRawDataReader reader, AdditionalConversionInfo aci,
			ExportSettingsInfos info, DateTime recorderStart)
		{
			List<StreamID> selectedGuids = new List<StreamID>();
			foreach (Guid guid in info.GetSelectedStreamGuids())
			{
				ExportSettingsInfo infosForGuid = info.GetInfosForGuid(guid);
				var id = new StreamID(infosForGuid.StreamType, infosForGuid.StreamSpecificType, infosForGuid.Name);
				id.Guid = guid;
				selectedGuids.Add(id);
			}

			// EDF and BDF differ only in the EdfBdfExportType passed here. The recorder start sets
			// the file's start time.
			var edfDataFile = new EdfBdfRawDataFile(EdfBdfExportType.Edf, outputFileName, recorderStart);
			edfDataFile.ConvertData(false, selectedGuids, reader, aci, info);
		}

		private static void GenerateBdfFile(string outputFileName, IRawDataReader reader, AdditionalConversionInfo aci,
			ExportSettingsInfos info, DateTime recorderStart)
		{
			List<StreamID> selectedGuids = new List<StreamID>();
			foreach (Guid guid in info.GetSelectedStreamGuids())
			{
				ExportSettingsInfo infosForGuid = info.GetInfosForGuid(guid);
				var id = new StreamID(infosForGuid.StreamType, infosForGuid.StreamSpecificType, infosForGuid.Name);
				id.Guid = guid;
				selectedGuids.Add(id);
			}

			var edfDataFile = new EdfBdfRawDataFile(EdfBdfExportType.Bdf, outputFileName, recorderStart);
			edfDataFile.ConvertData(false, selectedGuids, reader, aci, info);
		}

		private static IEnumerable<string> GenerateAsciiFiles(string outputFileName, IRawDataReader reader,
			AdditionalConversionInfo aci, ExportSettingsInfos info)
		{
			var asciiDataFile = new ASCIIRawDataFile(outputFileName);
			return asciiDataFile.ConvertData(reader, aci, info);
		}

		/// <summary>
		/// Output goes to the input file's folder unless outputDirectory is non-empty and already
		/// exists; a missing folder silently falls back. For "D\rec.msrd" with existing "out" and
		/// HDF5, the result is "out\rec.h5".
		/// </summary>
		private static string GetOutputFileName(string fileName, EnInputFileType fileType, EnExportFileType exportType,
			string outputDirectory)
		{
			string directory = Path.GetDirectoryName(fileName);
			if (outputDirectory != string.Empty && Directory.Exists(outputDirectory))
			{
				directory = outputDirectory;
			}

			string baseFileName = Path.GetFileNameWithoutExtension(fileName);
			baseFileName = Path.Combine(directory, baseFileName);

			if (fileType == EnInputFileType.Multiwell)
			{
				return GetMultiwellOutputFileName(exportType, fileName, baseFileName);
			}

			switch (exportType)
			{
				case EnExportFileType.HDF5New:
					return baseFileName + "_New.h5";
				case EnExportFileType.HDF5:
					return baseFileName + ".h5";
				case EnExportFileType.CED:
					return baseFileName + ".smr";
				case EnExportFileType.CED64:
					return baseFileName + ".smrx";
				case EnExportFileType.NEX:
					return baseFileName + ".nex";
				case EnExportFileType.EDF:
					return baseFileName + ".edf";
				case EnExportFileType.BDF:
					return baseFileName + ".bdf";
				case EnExportFileType.ASCII:
					return baseFileName + ".csv";
				default:
					throw new ArgumentOutOfRangeException("exportType", exportType, null);
			}
		}

		/// <summary>
		/// The input extension, without its dot, is embedded so multiwell inputs sharing a base
		/// name do not collide. "plate.abc" with HDF5 gives "plate_abc.h5". An input with no
		/// extension makes Substring(1) throw.
		/// </summary>
		private static string GetMultiwellOutputFileName(EnExportFileType exportType, string inputFileName, string baseFileName)
		{
			var fileExt = Path.GetExtension(inputFileName).Substring(1);
			switch (exportType)
			{
				case EnExportFileType.HDF5New:
					return baseFileName + "_" + fileExt + "_New.h5";
				case EnExportFileType.HDF5:
					return baseFileName + "_" + fileExt + ".h5";
				case EnExportFileType.CED:
					return baseFileName + "_" + fileExt + ".smr";
				case EnExportFileType.CED64:
					return baseFileName + "_" + fileExt + ".smrx";
				case EnExportFileType.NEX:
					return baseFileName + "_" + fileExt + ".nex";
				case EnExportFileType.EDF:
					return baseFileName + "_" + fileExt + ".edf";
				case EnExportFileType.BDF:
					return baseFileName + "_" + fileExt + ".bdf";
				case EnExportFileType.ASCII:
					return baseFileName + "_" + fileExt + ".csv";
				default:
					throw new ArgumentOutOfRangeException("exportType", exportType, null);
			}
		}

		/// <summary>
		/// Mcd and MultiChannelSuite files each need their own opener. CmosMea, Multiwell and
		/// Cardio2D files are all opened by the generic Reader.
		/// </summary>
		private static IRawDataReader GetRawDataReader(string fileName, EnInputFileType type)
		{
			switch (type)
			{
				case EnInputFileType.Undefined:
					throw new ArgumentException("type is invalid");
				case EnInputFileType.Mcd:
					return GetRawDataReaderForMcdFile(fileName);
				case EnInputFileType.MultiChannelSuite:
					return GetRawDataReaderForMcSuiteFile(fileName);
				case EnInputFileType.CmosMea:
				case EnInputFileType.Multiwell:
				case EnInputFileType.Cardio2D:
					return GetRawDataReaderForOtherFiles(fileName);
				default:
					throw new ArgumentOutOfRangeException("type", type, null);
			}
		}

		/// <summary>
		/// The goto case chain sets 16 ADC bits for Mcd and CmosMea and 24 for Multiwell and
		/// Cardio2D, then shares one return. MultiChannelSuite keeps the defaults, Undefined gives
		/// null, and any other value reaches the throw.
		/// </summary>
		private static AdditionalConversionInfo GetAdditionalConversionInfo(EnInputFileType type)
		{
			AdditionalConversionInfo aci = new AdditionalConversionInfo();
			switch (type)
			{
				case EnInputFileType.Undefined:
					return null;
				case EnInputFileType.Mcd:
				case EnInputFileType.CmosMea:
					aci.DefaultAdcBits = 16;
					goto case EnInputFileType.MultiChannelSuite;
				case EnInputFileType.Multiwell:
				case EnInputFileType.Cardio2D:
					aci.DefaultAdcBits = 24;
					goto case EnInputFileType.MultiChannelSuite;
				case EnInputFileType.MultiChannelSuite:
					return aci;
			}

			throw new ArgumentOutOfRangeException("type", type, null);
		}

		/// <summary>
		/// Only MultiChannelSuite sets the ADC bits, based on the recording device. The other
		/// defined types return the defaults unchanged.
		/// </summary>
		private static AdditionalConversionInfo GetAdditionalConversionInfoForMcSuite(StreamSettingsPersistent ssp,
			EnInputFileType type)
		{
			AdditionalConversionInfo aci = new AdditionalConversionInfo();
			switch (type)
			{
				case EnInputFileType.Undefined:
					return null;
				case EnInputFileType.MultiChannelSuite:
					aci.DefaultAdcBits = GetAdcBitsForMcSuiteFile(ssp);
					goto case EnInputFileType.Mcd;
				case EnInputFileType.Mcd:
				case EnInputFileType.CmosMea:
				case EnInputFileType.Multiwell:
				case EnInputFileType.Cardio2D:
					return aci;
			}

			throw new ArgumentOutOfRangeException("type", type, null);
		}

		/// <summary>
		/// The listed device families record with 16 bits. Any other device ID gives 24.
		/// </summary>
		private static int GetAdcBitsForMcSuiteFile(StreamSettingsPersistent ssp)
		{
			DataFileInfo dataFileInfo = ssp.RecorderDataFileSettings;
			if (dataFileInfo.DeviceID.IsCampdenDevice() ||
			    dataFileInfo.DeviceID.IsW2100Device() ||
			    dataFileInfo.DeviceID.IsWirelessDevice() ||
			    dataFileInfo.DeviceID.IsMcCardDevice() ||
			    dataFileInfo.DeviceID.IsUsbMeDevice() ||
			    dataFileInfo.DeviceID.IsMea256Device())
			{
				return 16;
			}

			return 24;
		}

		/// <summary>
		/// The settings file is looked up by base name in the input's directory, using the config
		/// folder. The experiment info output is discarded.
		/// </summary>
		private static ResultTuple GetStreamSettingsPersistent(string fileName, out StreamSettingsPersistent ssp)
		{
			string baseName = Path.GetFileNameWithoutExtension(fileName);
			SettingsFileHandler handler =
				new SettingsFileHandler(Path.GetDirectoryName(fileName), configFilePath);
			return handler.OpenSettingsFile(baseName, out ssp, false, out ExperimentSettingsInfo _);
		}

		private static IRawDataReader GetRawDataReaderForOtherFiles(string fileName)
		{
			Reader reader = new Reader();
			reader.FileOpen(fileName);
			return reader;
		}

		/// <summary>
		/// The static ConfigFilePath is set before the converter is created, so the converter can
		/// find its configuration.
		/// </summary>
		private static IRawDataReader GetRawDataReaderForMcdFile(string fileName)
		{
			McdFileConverter.ConfigFilePath = configFilePath;
			McdFileConverter converter = new McdFileConverter();

			converter.BaseDataFilePath = Path.GetDirectoryName(fileName);
			ExperimentFileInfo info = new ExperimentFileInfo();
			info.FileName = fileName;
			info.FileDirectory = converter.BaseDataFilePath;
			return converter.OpenMcdFile(info);
		}

		private static IRawDataReader GetRawDataReaderForMcSuiteFile(string fileName)
		{
			// The static ConfigFilePath is set before the settings object is created, following
			// the same pattern as the Mcd reader.
			McSuiteSessionSettings.ConfigFilePath = configFilePath;
			McSuiteSessionSettings settings = new McSuiteSessionSettings();
			settings.BaseDataFilePath = Path.GetDirectoryName(fileName);
			settings.OpenSettingsFile(Path.GetFileNameWithoutExtension(fileName));
			return settings.GetRawDataReader();
		}

		/// <summary>
		/// Tags each HDF5 export with the running assembly's name and version.
		/// </summary>
		private static H5RawDataFile.MetaData GetH5Metadata()
		{
			return new H5RawDataFile.MetaData(Assembly.GetExecutingAssembly().GetName().Name,
				Assembly.GetExecutingAssembly().GetName().Version.ToString());
		}
	}
}
