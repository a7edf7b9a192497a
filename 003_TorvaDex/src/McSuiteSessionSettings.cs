/*
 * Loads the stream settings for a recording from a settings file, then reads the selected
 * electrode channels of the matching data file into memory. OpenSettingsFile has to run first. It
 * stores the file name and the loaded settings, and GetDataFilePath joins these with
 * BaseDataFilePath to find the data file. GetRawData returns a channel-by-sample matrix.
 * GetRawDataVector returns the same samples flattened channel after channel, together with the
 * channel and sample counts. ConfigFilePath is static, so every instance shares it.
 */
using System;
using System.IO;

using Branelor.DataInterface;
using Branelor.RawDataFileIO;

using NorneMex.Core.Streams;

namespace TorvaDex
{
    public class McSuiteSessionSettings
    {
        public static string ConfigFilePath { get; set; }
        public string BaseDataFilePath { get; set; }

        /// <summary>
        /// Settings file name from the last OpenSettingsFile call, later passed to GetDataFileName
        /// to derive the data file name.
        /// </summary>
        private string fileName;
        private StreamSettingsPersistent streamSettings;
        public StreamSettingsPersistent StreamSettings => streamSettings;

        public void OpenSettingsFile(string fileName)
        {
            this.fileName = fileName;
            var sfh = new SettingsFileHandler(BaseDataFilePath, ConfigFilePath);
            ExperimentSettingsInfo experimentSettingsInfo;
            StreamSettingsPersistent streamSetting;
            // The loaded settings are kept only when the handler reports OK; otherwise an
            // ApplicationException is thrown.
            if (sfh.OpenSettingsFile(fileName, out streamSetting, false, out experimentSettingsInfo).IsOK())
            {
                this.streamSettings = streamSetting;                
            }
            else
            {
                throw new ApplicationException("Could not load settings!");
            }
        }

        private string GetDataFilePath(string arrayName="")
        {
            // Returns an empty string while no base path is set or no settings have been loaded.
            if (BaseDataFilePath == null || streamSettings == null)
            {
                return string.Empty;
            }

            // The settings derive the data file name from the settings file name and the optional
            // array name, with an empty third argument.
            string dataFileName = streamSettings.GetDataFileName(fileName, arrayName, string.Empty);
            return Path.Combine(BaseDataFilePath, dataFileName);
        }

        public IRawDataReader GetRawDataReader()
        {
            // The reader is returned still open, and closing it is left to the caller.
            IRawDataReader reader = new Reader();
            reader.FileOpen(GetDataFilePath());
            return reader;
        }

        public int[,] GetRawData(string selectedArray = "")
        {
            string filePath = GetDataFilePath(selectedArray);
            // Only channels marked as selected in the electrode raw data settings are read. With
            // none selected, the file is never opened and null is returned.
            var channelIds = this.StreamSettings.GetElectrodeRawDataSettings().ChannelStateMap.GetSelectedChannelIDs();
            int[,] rawData = null;
            if (channelIds.Count > 0)
            {
                var reader = new Reader();
                reader.FileOpen(filePath);

                Guid streamGuid = this.StreamSettings.GetElectrodeRawDataSettings().StreamID.Guid;
                int channelIndex = 0;
                foreach (var channelId in channelIds)
                {
                    var channelData = reader.GetChannelData<int>(0, streamGuid, channelId);
                    // The channel's sample count is the sum of the lengths of all of its data
                    // fragments.
                    long samples = 0;
                    foreach (var signalData in channelData)
                    {
                        samples += signalData.Value.Length;
                    }
                    // The first channel's sample count fixes the matrix width; for example, 3
                    // selected channels of 1000 samples give an int[3,1000].
                    if (rawData == null)
                    {
                        rawData = new int[channelIds.Count, samples];
                    }
                    // j runs across all fragments, so they are concatenated into one row in read
                    // order.
                    int j = 0;
                    foreach (var signalData in channelData)
                    {
                        foreach (int rawSample in signalData.Value)
                        {
                            rawData[channelIndex, j] = rawSample;
                            ++j;
                        }    
                    }
                    ++channelIndex;                                        
                }
                // The reader is closed here only after every selected channel has been copied.
                reader.FileClose();
            }
            return rawData;
        }

        public Tuple<int, long, int[]> GetRawDataVector(string selectedArray = "")
        {
            string filePath = GetDataFilePath(selectedArray);
            var channelIds = this.StreamSettings.GetElectrodeRawDataSettings().ChannelStateMap.GetSelectedChannelIDs();
            int[] rawDataVector = null;
            // Stays 0, with the vector left null, when no channel is selected; the tuple still
            // reports the channel count.
            int samples = 0;

            if (channelIds.Count > 0)
            {
                var reader = new Reader();
                reader.FileOpen(filePath);

                Guid streamGuid = this.StreamSettings.GetElectrodeRawDataSettings().StreamID.Guid;
                int channelIndex = 0;
                foreach (var channelId in channelIds)
                {
                    var channelData = reader.GetChannelData<int>(0, streamGuid, channelId);
                    int samplesTmp = 0;
                    foreach (var signalData in channelData)
                    {
                        samplesTmp += signalData.Value.Length;
                    }
                    if (rawDataVector == null)
                    {
                        // Sized once from the first channel, as channel count times that channel's
                        // sample count.
                        rawDataVector = new int[channelIds.Count * samplesTmp];
                        samples = samplesTmp;
                    }
                    int j = 0;
                    foreach (var signalData in channelData)
                    {
                        foreach (int rawSample in signalData.Value)
                        {
                            // Channel-major layout: sample j of channel c sits at c * samples + j.
                            // For example, with 2 channels of 500 samples, channel 1 sample 3
                            // lands at index 503.
                            rawDataVector[channelIndex * samples + j] = rawSample;
                            ++j;
                        }
                    }
                    ++channelIndex;
                }
                reader.FileClose();
            }
            // Tuple holds channel count, samples per channel and the flattened vector.
            return new Tuple<int, long, int[]>(channelIds.Count, samples, rawDataVector);
        }
    }
}
