using System;
using System.IO;
using System.Linq;
using TorvaDex;

namespace Examples
{
    /// <summary>
    /// Opens the sample's settings file with McSuiteSessionSettings and prints the selected
    /// electrode channels' raw samples of the data file it names.
    /// </summary>
    public static class SessionSettingsExample
    {
        public static void Run()
        {
            string sampleDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/sample"));
            McSuiteSessionSettings.ConfigFilePath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../006_McsDataCommandLineConverter/ConfigFiles"));
            var settings = new McSuiteSessionSettings { BaseDataFilePath = sampleDir };
            settings.OpenSettingsFile("Recording");
            Console.WriteLine("program: " + settings.GetRawDataReader().FileHdr.ProgramName);
            var (channels, samples, data) = settings.GetRawDataVector();
            for (int c = 0; c < channels; c++)
                Console.WriteLine($"channel {c}: " + string.Join(" ", data.Skip((int)(c * samples)).Take(10)) + " ... (" + samples + " samples)");
        }
    }
}
