using System;
using System.IO;
using Branelor.Tools;

namespace Branelor.DataInterface {
    /// <summary>
    /// Opens the settings file (.msrs) of a recording: a StreamSettingsPersistent XML document in
    /// the data directory, named after the recording's base name.
    /// </summary>
    public class SettingsFileHandler {
        /// <summary>
        /// Settings file extension, without the dot
        /// </summary>
        public static string SettingsExtension = "msrs";

        private readonly string dataDirectory;
        private readonly string configFilesDirectory;

        public SettingsFileHandler(string dataDirectory, string configFilesDirectory) {
            this.dataDirectory = dataDirectory;
            this.configFilesDirectory = configFilesDirectory;
        }

        /// <summary>
        /// Reads &lt;dataDirectory&gt;/&lt;baseName&gt;.msrs. A missing file or one that cannot be
        /// read gives a failed result and a null ssp. The settings file holds no instrument
        /// settings, so esi comes back empty. Both callers pass false for the flag, which this
        /// handler does not switch on.
        /// </summary>
        public ResultTuple OpenSettingsFile(string baseName, out StreamSettingsPersistent ssp, bool flag, out ExperimentSettingsInfo esi) {
            ssp = null;
            esi = new ExperimentSettingsInfo();
            string fileName = Path.Combine(dataDirectory ?? string.Empty, baseName + "." + SettingsExtension);
            if (!File.Exists(fileName)) {
                return ResultTuple.CreateFailTuple("Settings file not found: " + fileName);
            }
            try {
                ResultTuple result = StreamSettingsPersistent.FromXmlString(File.ReadAllText(fileName), out ssp, configFilesDirectory);
                if (!result.IsOK()) {
                    ssp = null;
                }
                return result;
            } catch (Exception e) {
                ssp = null;
                return ResultTuple.CreateFailTuple("Could not read settings file " + fileName + ": " + e.Message);
            }
        }
    }
}
