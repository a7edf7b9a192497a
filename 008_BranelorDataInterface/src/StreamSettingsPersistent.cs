/*
 * Holds the stream settings and data file info of one recording session, answers which kinds of
 * streams the session contains, and converts itself to and from an XML string. Most queries scan
 * AllSettings in list order and test each setting's StreamType and SpecificType, so where several
 * settings match, the first one wins. MakeSettingsFileInfo runs these queries to fill a
 * SettingsFileInfo with availability and selection flags, MEA names, channel counts, sample rates,
 * stream IDs and tooltip text. GetRawDataFileSize then sizes the raw data files whose names it
 * builds from that filled info. ToXmlString writes a root element with a Version attribute,
 * followed by the raw DataFileInfo XML and an AllSettings element. FromXmlString reads them back
 * in that same order and repairs the MEA layout of data file info whose version is 1.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using NorneMex.Core.Streams;
using Branelor.Tools;
using Branelor.MeaConfigurations;

namespace Branelor.DataInterface
{
    /// <summary>
    /// Class encapsulates the stream settings that are stored in the data files.
    /// This class stores the settings of all measurement data that are stored in the recording session.
    /// It is possible to serialize your class to xml using ToXmlString and FromXmlString.
    /// </summary>
    public class StreamSettingsPersistent
    {
        /// <summary>
        /// Sampled data file extension
        /// </summary>
        public static string SampledDataFileExtension = "msrd";

        /// <summary>
        /// Version of Serializer
        /// </summary>
        public int Version
        {
            // Both constructors set this to 2. FromXmlString overwrites it with the root element's
            // Version attribute, and ToXmlString writes it back into that attribute.
            get; private set;
        }

        /// <summary>
        /// All stream settings; stimulus, timestamp and data streams
        /// </summary>
        public List<StreamSettings> AllSettings
        {
            // List order matters, because every single-result query below returns the first match.
            // The setter is private, so entries arrive through FromXmlString or through callers
            // adding to the list this property returns.
            get; private set;
        }

        /// <summary>
        /// Recorder data file settings
        /// </summary>
        public DataFileInfo RecorderDataFileSettings
        {
            // The default constructor creates an empty DataFileInfo, and the other constructor
            // stores the one it is given. FromXmlString replaces it with the parsed value, and its
            // XML is spliced unchanged into ToXmlString's output.
            get; private set;
        }

        /// <summary>
        /// Get the data file name
        /// </summary>
        /// <param name="baseFileName"></param>
        /// <param name="selectedArrayName"></param>
        /// <param name="selectedSerialNumber"></param>
        /// <returns></returns>
        public string GetDataFileName(string baseFileName, string selectedArrayName, string selectedSerialNumber)
        {
            // When AllInOneFile is set, the name ignores both selectors. Otherwise the result
            // depends on which selector is non-empty. With base "rec", array "A" and an empty
            // serial, the result is "rec_A.msrd". With an empty array and serial "S", it is
            // "rec_S.msrd". With both empty, it is "rec.msrd".
            if (RecorderDataFileSettings.AllInOneFile)
            {
                return baseFileName + "." + SampledDataFileExtension;
            }
            else if (string.IsNullOrEmpty(selectedArrayName) && string.IsNullOrEmpty(selectedSerialNumber))
            {
                return baseFileName + "." + SampledDataFileExtension;
            }
            else if (!string.IsNullOrEmpty(selectedArrayName) && string.IsNullOrEmpty(selectedSerialNumber))
            {
                return baseFileName + "_" + selectedArrayName + "." + SampledDataFileExtension;
            }
            else if (string.IsNullOrEmpty(selectedArrayName) && !string.IsNullOrEmpty(selectedSerialNumber))
            {
                return baseFileName + "_" + selectedSerialNumber + "." + SampledDataFileExtension;
            }
            // This is reached only when the file is not all-in-one and both the array name and the
            // serial number are non-empty. No combined name is built for that case.
            return null;
        }

        /// <summary>
        /// Get raw data settings from a given measurement session
        /// </summary>
        public SampledDataStreamSettings GetElectrodeRawDataSettings()
        {
            // OfType drops every setting that is not a SampledDataStreamSettings before the test
            // runs. A BlackrockNeuralSource/Electrode stream of another settings type is therefore
            // never returned, and the method gives null when no sampled setting matches.
            return AllSettings.OfType<SampledDataStreamSettings>().FirstOrDefault(
                sdSetting => sdSetting.StreamID.StreamType == EnStreamType.BlackrockNeuralSource &&
                             sdSetting.StreamID.SpecificType == EnStreamSpecificType.Electrode);
        }

        /// <summary>
        /// Check for raw data
        /// </summary>
        public bool HasElectrodeRawData()
        {
            return GetElectrodeRawDataSettings() != null;
        }

        /// <summary>
        /// Get the MEA layout
        /// </summary>
        public MeaLayout GetElectrodeMeaLayout()
        {
            // The guard makes the later call return a non-null setting. The list is scanned twice,
            // once by HasElectrodeRawData and once by GetElectrodeRawDataSettings. The result is
            // null when there is no electrode stream.
            if (!HasElectrodeRawData())
            {
                return null;
            }
            return GetElectrodeRawDataSettings().MeaLayout;
        }

        public MeaLayout GetGlobalMeaLayout()
        {
            // This delegates over the whole list. It is the same call MakeSettingsFileInfo uses to
            // pick MEA name, ID and array names, so both always see the same layout.
            return StreamSettings.GetMeaLayout(AllSettings);
        }

        public List<StreamSettings> GetFilterDataSettings()
        {
            // Unlike most lookups here, this test does not restrict the settings type. It collects
            // neural-source and analog-source streams with the FirstProcessFirstChannelDetector
            // type into a new list that follows AllSettings order.
            return this.AllSettings.Where(
                setting => (setting.StreamID.StreamType == EnStreamType.BlackrockNeuralSource
                          || setting.StreamID.StreamType == EnStreamType.AnalogSource)
                            && setting.StreamID.SpecificType == EnStreamSpecificType.FirstProcessFirstChannelDetector).ToList();
        }

        /// <summary>
        /// Check the presence of the filter data
        /// </summary>
        public bool HasFilterData()
        {
            // This builds the full filter list only to count it. An empty AllSettings gives a
            // count of 0 and returns false.
            return this.GetFilterDataSettings().Count > 0;
        }

        internal MeaLayout GetFilterMeaLayout()
        {
            if (!HasFilterData())
            {
                return null;
            }
            // The layout comes from the first filter stream in list order, whether its source is
            // neural or analog. The guard ensures that First does not throw on an empty list.
            return this.GetFilterDataSettings().First().MeaLayout;
        }

        /// <summary>
        /// Get analog raw data
        /// </summary>
        public SampledDataStreamSettings GetAnalogRawDataSettings()
        {
            // The test is the same as the electrode lookup, with AnalogSource/Analog in its place.
            // Gyroscope, acceleration and opto-stim streams share AnalogSource and are told apart
            // from this one only by SpecificType.
            return AllSettings.OfType<SampledDataStreamSettings>().FirstOrDefault(
                sdSetting => sdSetting.StreamID.StreamType == EnStreamType.AnalogSource &&
                             sdSetting.StreamID.SpecificType == EnStreamSpecificType.Analog);
        }

        /// <summary>
        /// Check for analog raw data
        /// </summary>
        public bool HasAnalogRawData()
        {
            return GetAnalogRawDataSettings() != null;
        }

        internal MeaLayout GetAnalogMeaLayout()
        {
            // Like the other Get*MeaLayout helpers, this returns null when the stream is absent.
            // MakeSettingsFileInfo calls it only inside a matching Has* branch, where it cannot be
            // null.
            if (!HasAnalogRawData())
            {
                return null;
            }
            return GetAnalogRawDataSettings().MeaLayout;
        }

        /// <summary>
        /// Check for gyroscope data
        /// </summary>
        public bool HasGyroscopeData()
        {
            return GetGyroscopeDataSettings() != null;
        }

        /// <summary>
        /// Get gyroscope raw data settings
        /// </summary>
        /// <returns></returns>
        public SampledDataStreamSettings GetGyroscopeDataSettings()
        {
            // This is an AnalogSource stream with the Gyroscope specific type, limited to
            // sampled-data settings. HasGyroscopeData and GetGyroscopeMeaLayout both build on this
            // lookup.
            return AllSettings.OfType<SampledDataStreamSettings>().FirstOrDefault(
                setting => setting.StreamID.StreamType == EnStreamType.AnalogSource &&
                             setting.StreamID.SpecificType == EnStreamSpecificType.Gyroscope);
        }

        internal MeaLayout GetGyroscopeMeaLayout()
        {
            if (!HasGyroscopeData())
            {
                return null;
            }
            return GetGyroscopeDataSettings().MeaLayout;
        }

        /// <summary>
        /// Check for acceleration data
        /// </summary>
        public bool HasAccelerationData()
        {
            return GetAccelerationDataSettings() != null;
        }

        /// <summary>
        /// Get acceleration raw data settings
        /// </summary>
        /// <returns></returns>
        public SampledDataStreamSettings GetAccelerationDataSettings()
        {
            // This is an AnalogSource stream with the Acceleration specific type. It uses the same
            // first-match rule as the other analog variants.
            return AllSettings.OfType<SampledDataStreamSettings>().FirstOrDefault(
                setting => setting.StreamID.StreamType == EnStreamType.AnalogSource &&
                             setting.StreamID.SpecificType == EnStreamSpecificType.Acceleration);
        }

        /// <summary>
        /// Check for opto stim data
        /// </summary>
        public bool HasOptoStimData()
        {
            return GetOptoStimDataSettings() != null;
        }

        /// <summary>
        /// Get optostim raw data settings
        /// </summary>
        /// <returns></returns>
        public SampledDataStreamSettings GetOptoStimDataSettings()
        {
            // This is an AnalogSource stream with the OptoStim specific type. Its result feeds
            // HasOptoStimData and the opto-stim channel counts in MakeSettingsFileInfo.
            return AllSettings.OfType<SampledDataStreamSettings>().FirstOrDefault(
                setting => setting.StreamID.StreamType == EnStreamType.AnalogSource &&
                             setting.StreamID.SpecificType == EnStreamSpecificType.OptoStim);
        }

        internal MeaLayout GetAccelerationMeaLayout()
        {
            if (!HasAccelerationData())
            {
                return null;
            }
            return this.GetAccelerationDataSettings().MeaLayout;
        }

        internal MeaLayout GetOptoStimMeaLayout()
        {
            if (!HasOptoStimData())
            {
                return null;
            }
            return GetOptoStimDataSettings().MeaLayout;
        }

        /// <summary>
        /// Get digital raw data
        /// </summary>
        public SampledDataStreamSettings GetDigitalRawDataSettings()
        {
            // This is the first sampled-data setting that is DigitalSource/Digital. Quality,
            // TbsiQuality and Sideband streams are also DigitalSource and differ only by
            // SpecificType.
            return AllSettings.OfType<SampledDataStreamSettings>().FirstOrDefault(
                sdSetting => sdSetting.StreamID.StreamType == EnStreamType.DigitalSource &&
                             sdSetting.StreamID.SpecificType == EnStreamSpecificType.Digital);
        }

        /// <summary>
        /// Check for digital raw data
        /// </summary>
        public bool HasDigitalRawData()
        {
            return GetDigitalRawDataSettings() != null;
        }

        internal MeaLayout GetDigitalMeaLayout()
        {
            if (!HasDigitalRawData())
            {
                return null;
            }
            return GetDigitalRawDataSettings().MeaLayout;
        }

        internal MeaLayout GetQualityMeaLayout()
        {
            // HasQualityData and GetQualityDataSettings apply the same test with the same type
            // check. When the guard passes, the later call therefore always finds a setting.
            if (!HasQualityData())
            {
                return null;
            }
            return this.GetQualityDataSettings().MeaLayout;
        }

        internal MeaLayout GetTbsiQualityMeaLayout()
        {
            // TbsiQuality has its own specific type, so a session can report quality data, TBSI
            // quality data, or both, independently of each other.
            if (!HasTbsiQualityData())
            {
                return null;
            }
            return this.GetTbsiQualityDataSettings().MeaLayout;
        }

        public bool HasCrossChannelData()
        {
            // Only sampled-data settings count here. GetCrossChannelDataSettings also takes other
            // settings types, so the flag and that list can disagree for a non-sampled
            // cross-channel stream.
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings) streamSettings;
                    if (sData.StreamID.StreamType == EnStreamType.BlackrockNeuralSource ||
                        sData.StreamID.StreamType == EnStreamType.AnalogSource)
                    {
                        if (sData.StreamID.SpecificType == EnStreamSpecificType.FirstProcessCrossChannelCrossingDetector)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check for all sideband data
        /// </summary>
        public bool HasSidebandData()
        {
            // This is true as soon as one sampled-data DigitalSource stream has the Sideband
            // specific type. It uses the same test as GetSidebandDataSettings.
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings) streamSettings;
                    if (sData.StreamID.StreamType == EnStreamType.DigitalSource &&
                        sData.StreamID.SpecificType == EnStreamSpecificType.Sideband)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check for quality data
        /// </summary>
        public bool HasQualityData()
        {
            // This loop is equivalent to GetQualityDataSettings() != null, because both apply the
            // same type and stream checks in the same order.
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings) streamSettings;
                    if (sData.StreamID.StreamType == EnStreamType.DigitalSource &&
                        sData.StreamID.SpecificType == EnStreamSpecificType.Quality)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool HasTbsiQualityData()
        {
            // This matches TbsiQuality only. A stream that is plain Quality does not set this
            // flag.
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings)streamSettings;
                    if (sData.StreamID.StreamType == EnStreamType.DigitalSource &&
                        sData.StreamID.SpecificType == EnStreamSpecificType.TbsiQuality)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public SampledDataStreamSettings GetSidebandDataSettings()
        {
            // This is the loop form of a FirstOrDefault lookup. It returns the first sampled
            // DigitalSource/Sideband setting, or null.
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings) streamSettings;
                    if (sData.StreamID.StreamType == EnStreamType.DigitalSource &&
                        sData.StreamID.SpecificType == EnStreamSpecificType.Sideband)
                    {
                        return sData;
                    }
                }
            }
            return null;
        }

        public SampledDataStreamSettings GetQualityDataSettings()
        {
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings) streamSettings;
                    if (sData.StreamID.StreamType == EnStreamType.DigitalSource &&
                        sData.StreamID.SpecificType == EnStreamSpecificType.Quality)
                    {
                        return sData;
                    }
                }
            }
            return null;
        }

        public SampledDataStreamSettings GetTbsiQualityDataSettings()
        {
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings)streamSettings;
                    if (sData.StreamID.StreamType == EnStreamType.DigitalSource &&
                        sData.StreamID.SpecificType == EnStreamSpecificType.TbsiQuality)
                    {
                        return sData;
                    }
                }
            }
            return null;
        }

        public List<SampledDataStreamSettings> GetSampledDataStreamSettings()
        {
            // This keeps every sampled-data setting in AllSettings order and drops the rest. The
            // list is new on each call, so changing it does not change AllSettings.
            var sampledDataSettings = new List<SampledDataStreamSettings>();

            foreach (var setting in AllSettings)
            {
                if (setting is SampledDataStreamSettings)
                {
                    sampledDataSettings.Add((SampledDataStreamSettings) setting);
                }
            }

            return sampledDataSettings;
        }

        public SampledDataStreamSettings GetSampledDataStreamSettings(StreamID streamID)
        {
            foreach (var setting in AllSettings)
            {
                // Only the first setting whose StreamID is equal is considered. If that setting is
                // not a SampledDataStreamSettings, the as cast yields null even when a later
                // setting shares the ID.
                if (setting.StreamID.Equals(streamID))
                {
                    return setting as SampledDataStreamSettings;
                }
            }

            return null;
        }

        public bool HasTriggerEvents()
        {
            foreach (var streamSettings in AllSettings)
            {
                // This accepts any settings type and any specific type. The OnlineStimulusEvent
                // stream type alone decides the result.
                if (streamSettings.StreamID.StreamType == EnStreamType.OnlineStimulusEvent)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasSegments()
        {
            foreach (var streamSettings in AllSettings)
            {
                // Any SpecificType counts here, so a sampled-data SegmentSource stream of type
                // Cutouts also makes this true.
                if (streamSettings is SampledDataStreamSettings && streamSettings.StreamID.StreamType == EnStreamType.SegmentSource)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasSpikeTimestamps()
        {
            foreach (var streamSettings in AllSettings) 
            {
                // This needs BlackrockSpikeSource together with AccumulatedTimestamps, for any
                // settings type. It uses the same test as the list returned by
                // GetTimestampSettings.
                if (streamSettings.StreamID.StreamType == EnStreamType.BlackrockSpikeSource && streamSettings.StreamID.SpecificType == EnStreamSpecificType.AccumulatedTimestamps)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasHeartbeatTimestamps()
        {
            foreach (var streamSettings in AllSettings)
            {
                // This is the heartbeat counterpart of HasSpikeTimestamps. It matches the
                // ChannelHeartbeatTimestamps specific type on the same stream type.
                if (streamSettings.StreamID.StreamType == EnStreamType.BlackrockSpikeSource && streamSettings.StreamID.SpecificType == EnStreamSpecificType.ChannelHeartbeatTimestamps)
                {
                    return true;
                }
            }
            return false;
        }

        public List<StreamSettings> GetTriggerEventSettings()
        {
            // Every OnlineStimulusEvent setting is collected in list order. MakeSettingsFileInfo
            // uses this list for the trigger tooltip and the stream IDs.
            var retVal = new List<StreamSettings>();

            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings.StreamID.StreamType == EnStreamType.OnlineStimulusEvent)
                {
                    retVal.Add(streamSettings);
                }
            }

            return retVal;
        }

        public bool HasSpikeCutouts()
        {
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings) streamSettings;
                    // Both SegmentSource and SweepEvent streams count when their specific type is
                    // Cutouts. Only sampled-data settings are checked.
                    if (sData.StreamID.StreamType == EnStreamType.SegmentSource || sData.StreamID.StreamType == EnStreamType.SweepEvent)
                    {
                        if (sData.StreamID.SpecificType == EnStreamSpecificType.Cutouts)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public List<StreamSettings> GetTimestampSettings()
        {
            var retVal = new List<StreamSettings>();
            foreach (var streamSettings in AllSettings)
            {
                // This collects every spike-timestamp stream, of any settings type, in list order.
                // MakeSettingsFileInfo adds one tooltip line and one stream ID for each entry.
                if (streamSettings.StreamID.StreamType == EnStreamType.BlackrockSpikeSource && streamSettings.StreamID.SpecificType == EnStreamSpecificType.AccumulatedTimestamps)
                {
                    retVal.Add(streamSettings);
                }
            }
            return retVal;
        }

        public StreamSettings GetTimestampSettings(StreamID streamID)
        {
            foreach (var streamSettings in AllSettings)
            {
                // The match is on StreamID equality alone, with no check of stream type. Any
                // setting with that ID is returned, which makes this overload behave the same as
                // the StreamID overloads of GetCutoutSettings and GetHeartbeatTimestampSettings.
                if (streamSettings.StreamID.Equals(streamID))
                {
                    return streamSettings;
                }
            }
            return null;
        }

        public List<StreamSettings> GetCutoutSettings()
        {
            var retVal = new List<StreamSettings>();
            foreach (var streamSettings in AllSettings)
            {
                // Only SegmentSource/Cutouts matches here. A session whose only cutouts are
                // SweepEvent streams sets HasSpikeCutouts, yet this list is empty, so such a
                // session adds no cutout tooltip text or IDs.
                if (streamSettings.StreamID.StreamType == EnStreamType.SegmentSource && streamSettings.StreamID.SpecificType == EnStreamSpecificType.Cutouts)
                {
                    retVal.Add(streamSettings);
                }
            }
            return retVal;
        }

        public StreamSettings GetCutoutSettings(StreamID streamID)
        {
            foreach (var streamSettings in AllSettings)
            {
                // This is a plain StreamID lookup with the same first-match rule as the other
                // StreamID overloads. It returns null when no setting has that ID.
                if (streamSettings.StreamID.Equals(streamID))
                {
                    return streamSettings;
                }
            }
            return null;
        }

        public List<StreamSettings> GetHeartbeatTimestampSettings()
        {
            var retVal = new List<StreamSettings>();
            foreach (var streamSettings in AllSettings)
            {
                // This collects the ChannelHeartbeatTimestamps streams in list order for the
                // heartbeat tooltip.
                if (streamSettings.StreamID.StreamType == EnStreamType.BlackrockSpikeSource && streamSettings.StreamID.SpecificType == EnStreamSpecificType.ChannelHeartbeatTimestamps)
                {
                    retVal.Add(streamSettings);
                }
            }
            return retVal;
        }

        public StreamSettings GetHeartbeatTimestampSettings(StreamID streamID)
        {
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings.StreamID.Equals(streamID))
                {
                    return streamSettings;
                }
            }
            return null;
        }

        public bool HasSweeps()
        {
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings) streamSettings;
                    // The flag counts only sampled-data SweepEvent/RawTimeEvent settings.
                    // GetSweepsSettings applies the same stream test without the type restriction.
                    if (sData.StreamID.StreamType == EnStreamType.SweepEvent &&
                        sData.StreamID.SpecificType == EnStreamSpecificType.RawTimeEvent)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool HasAverages()
        {
            foreach (var streamSettings in this.AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings)
                {
                    var sData = (SampledDataStreamSettings)streamSettings;
                    // Averages are AveragedSweepEvent streams with the TimeEventAveraged type.
                    // Only sampled-data settings set this flag.
                    if (sData.StreamID.StreamType == EnStreamType.AveragedSweepEvent &&
                        sData.StreamID.SpecificType == EnStreamSpecificType.TimeEventAveraged)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public List<StreamSettings> GetSweepsSettings()
        {
            // This collects every SweepEvent/RawTimeEvent setting in list order.
            // MakeSettingsFileInfo reads each one's SourceInstrumentID when it builds the sweeps
            // tooltip.
            var sweepsSettings = new List<StreamSettings>();
            foreach (var streamSettings in AllSettings)
            {
                if (streamSettings.StreamID.StreamType == EnStreamType.SweepEvent &&
                    streamSettings.StreamID.SpecificType == EnStreamSpecificType.RawTimeEvent)
                {
                    sweepsSettings.Add(streamSettings);
                }
            }
            return sweepsSettings;
        }

        public List<StreamSettings> GetAveragesSettings()
        {
            // This is the list counterpart of HasAverages, but it is not limited to sampled-data
            // settings.
            var avgSettings = new List<StreamSettings>();
            foreach (var streamSettings in this.AllSettings)
            {
                if (streamSettings.StreamID.StreamType == EnStreamType.AveragedSweepEvent &&
                    streamSettings.StreamID.SpecificType == EnStreamSpecificType.TimeEventAveraged)
                {
                    avgSettings.Add(streamSettings);
                }
            }
            return avgSettings;
        }

        public List<StreamSettings> GetCrossChannelDataSettings()
        {
            var retVal = new List<StreamSettings>();

            foreach (var streamSettings in AllSettings)
            {
                // This collects neural-source or analog-source streams with the cross-channel
                // crossing detector type, for any settings type.
                if (streamSettings.StreamID.StreamType == EnStreamType.BlackrockNeuralSource ||
                    streamSettings.StreamID.StreamType == EnStreamType.AnalogSource)
                {
                    if (streamSettings.StreamID.SpecificType == EnStreamSpecificType.FirstProcessCrossChannelCrossingDetector)
                    {
                        retVal.Add(streamSettings);
                    }
                }
            }

            return retVal;
        }


        public StreamSettingsPersistent()
        {
            // A new instance starts at serializer version 2 with an empty settings list and an
            // empty DataFileInfo. FromXmlString starts from this state before it overwrites both.
            this.Version = 2;
            AllSettings = new List<StreamSettings>();
            RecorderDataFileSettings = new DataFileInfo();
        }

        public StreamSettingsPersistent(DataFileInfo dfi)
        {
            this.Version = 2;
            // The given DataFileInfo is stored as it is, and the settings list starts empty.
            RecorderDataFileSettings = dfi;
            AllSettings = new List<StreamSettings>();
        }

        /// <summary>
        /// Hilfsmethode
        /// </summary>
        /// <param name="info"></param>
        public void MakeSettingsFileInfo(SettingsFileInfo info, bool setSelection)
        {
            // The DataFileInfo fields are copied first. The availability flags that follow come
            // from the stream queries above, so AllSettings must already be filled.
            info.AllInOneFile = RecorderDataFileSettings.AllInOneFile;
            info.FileGuid = RecorderDataFileSettings.FileGuid;
            info.FileDate = RecorderDataFileSettings.FileDate;
            info.Description = RecorderDataFileSettings.Description;

            // Set availability
            info.HasElectrodeRawData = HasElectrodeRawData();
            info.HasAnalogRawData = HasAnalogRawData();
            info.HasGyroscopeData = HasGyroscopeData();
            info.HasAccelerationData = HasAccelerationData();
            info.HasOptoStimData = HasOptoStimData();
            info.HasDigitalRawData = HasDigitalRawData();
            info.HasQualityData = HasQualityData();
            info.HasTbsiQualityData = HasTbsiQualityData();
            info.HasTriggerEvents = HasTriggerEvents();
            info.HasSpikeTimestamps = HasSpikeTimestamps();
            info.HasSpikeCutouts = HasSpikeCutouts();
            info.HasHeartbeatTimestamps = HasHeartbeatTimestamps();
            info.HasSweeps = HasSweeps();
            info.HasAverages = HasAverages();
            info.HasFilterData = HasFilterData();
            info.HasCrossChannelData = HasCrossChannelData();

            // The multi-linear fields are copied unchanged. GetRawDataFileSize later reads the
            // multi-linear serial numbers from this info.
            info.MultiLinearType = RecorderDataFileSettings.MultiLinearType;
            info.MultiLinearLayoutInfo = RecorderDataFileSettings.MultiLinearLayoutInfo;
            info.W2100MultiWell = RecorderDataFileSettings.W2100MultiWell;

            // With setSelection true, each selection flag copies its availability flag, so every
            // kind of data present starts selected. With false, the selection fields keep whatever
            // values info already holds.
            if (setSelection)
            {
                // Set selection
                info.IsElectrodeRawDataSelected = HasElectrodeRawData();
                info.IsAnalogRawDataSelected = HasAnalogRawData();
                info.IsGyroscopeDataSelected = HasGyroscopeData();
                info.IsAccelerationDataSelected = HasAccelerationData();
                info.IsOptoStimDataSelected = HasOptoStimData();
                info.IsDigitalRawDataSelected = HasDigitalRawData();
                info.IsQualityDataSelected = HasQualityData();
                info.IsTbsiQualityDataSelected = HasTbsiQualityData();
                info.IsTriggerEventsSelected = HasTriggerEvents();
                info.IsSpikeTimestampsSelected = HasSpikeTimestamps();
                info.IsSpikeCutoutsSelected = HasSpikeCutouts();
                info.IsHeartbeatTimestampsSelected = HasHeartbeatTimestamps();
                info.IsSweepsSelected = HasSweeps();
                info.IsAveragesSelected = HasAverages();
                info.IsFilterDataSelected = HasFilterData();
                info.IsCrossChannelDataSelected = HasCrossChannelData();
            }

            // Get MEA info from the stream settings since one recording
            // is guaranteed not to have a different MEA info
            MeaLayout meaLayout = StreamSettings.GetMeaLayout(AllSettings);
            // A layout with more than one array marks the info as multiwell. Array names are
            // appended to the existing ArrayNames list in index order, and that list is not
            // cleared here.
            if (meaLayout != null)
            {
                info.MeaName = meaLayout.MeaName;
                info.MeaID = meaLayout.MeaID;
                info.IsMultiwellLayout = meaLayout.GetNumberOfArrays() > 1;
                int numberOfLayouts = meaLayout.GetNumberOfArrays();
                for (int l = 0; l < numberOfLayouts; l++)
                {
                    string arrayName = meaLayout.GetArrayNameFromArrayIndex(l);
                    info.ArrayNames.Add(arrayName);
                }
            }
            else
            {
                // Without a shared layout, the MEA name and ID come from the analog layout first
                // and the digital layout second. Otherwise both are set to empty strings, and the
                // info is never marked multiwell on this path.
                if (HasAnalogRawData())
                {
                    info.MeaName = GetAnalogMeaLayout().MeaName;
                    info.MeaID = GetAnalogMeaLayout().MeaID;
                }
                else if (HasDigitalRawData())
                {
                    info.MeaName = GetDigitalMeaLayout().MeaName;
                    info.MeaID = GetDigitalMeaLayout().MeaID;
                }
                else
                {
                    info.MeaName = string.Empty;
                    info.MeaID = string.Empty;
                }
                info.IsMultiwellLayout = false;
            }

            // Start, stop, first-data time and duration are copied unchanged from the data file
            // info.
            info.TimeRecorderStart = RecorderDataFileSettings.DateTimeRecorderStart;
            info.TimeRecorderStop = RecorderDataFileSettings.DateTimeRecorderStop;
            info.TimeFirstRecordedData = RecorderDataFileSettings.DateTimeFirstRecordedData;
            info.RecordingDuration = RecorderDataFileSettings.Duration;

            info.StartTriggerStreamGuid = RecorderDataFileSettings.StartTriggerStreamGuid;
            info.StopTriggerStreamGuid = RecorderDataFileSettings.StopTriggerStreamGuid;
            info.StartTriggerType = RecorderDataFileSettings.StartTriggerType;
            info.StopTriggerType = RecorderDataFileSettings.StopTriggerType;
            info.SoftwareVersion = RecorderDataFileSettings.SwVersion;
            info.DataSource = RecorderDataFileSettings.DataSource;

            info.DeviceID = RecorderDataFileSettings.DeviceID;
            // The flag is true only when the data is not all-in-one and MultiwellType is above
            // zero. For example, AllInOneFile false with MultiwellType 0 gives false.
            // GetRawDataFileSize uses this flag to decide whether to sum per-array files.
            info.IsMultiFile = !RecorderDataFileSettings.AllInOneFile && RecorderDataFileSettings.MultiwellType > 0;

            // StreamIDs is replaced rather than appended to. IDs are added in a fixed order:
            // electrode, analog, gyroscope, acceleration, opto-stim, digital, quality, TBSI
            // quality, then spike timestamps, cutouts, heartbeats, sweeps, averages, filter,
            // cross-channel and trigger streams.
            info.StreamIDs = new List<StreamID>();
            if (HasElectrodeRawData())
            {
                var eSettings = GetElectrodeRawDataSettings();

                // Each raw-data block takes the same three values: sample rate from the unit
                // handler, total channels as the layout's recording electrode count, and selected
                // channels from the channel state map.
                info.ElectrodeDataSampleRate = eSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalElectrodeChannels = GetElectrodeMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedElectrodeChannels = eSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(eSettings.StreamID);
            }
            if (HasAnalogRawData())
            {
                var aSettings = GetAnalogRawDataSettings();

                info.AnalogDataSampleRate = aSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalAnalogChannels = GetAnalogMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedAnalogChannels = aSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(aSettings.StreamID);
            }
            if (HasGyroscopeData())
            {
                var aSettings = GetGyroscopeDataSettings();

                info.GyroscopeDataSampleRate = aSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalGyroscopeChannels = GetGyroscopeMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedGyroscopeChannels = aSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(aSettings.StreamID);
            }
            if (HasAccelerationData())
            {
                var aSettings = GetAccelerationDataSettings();

                info.AccelerationDataSampleRate = aSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalAccelerationChannels = GetAccelerationMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedAccelerationChannels = aSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(aSettings.StreamID);
            }
            if (HasOptoStimData())
            {
                var aSettings = GetOptoStimDataSettings();

                info.OptoStimDataSampleRate = aSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalOptoStimChannels = GetOptoStimMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedOptoStimChannels = aSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(aSettings.StreamID);
            }
            if (HasDigitalRawData())
            {
                var dSettings = GetDigitalRawDataSettings();

                info.DigitalDataSampleRate = dSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalDigitalChannels = GetDigitalMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedDigitalChannels = dSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(dSettings.StreamID);
            }
            if (HasQualityData())
            {
                var dSettings = this.GetQualityDataSettings();

                info.QualityDataSampleRate = dSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalQualityChannels = this.GetQualityMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedQualityChannels = dSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(dSettings.StreamID);
            }
            if (HasTbsiQualityData())
            {
                var dSettings = this.GetTbsiQualityDataSettings();

                info.TbsiQualityDataSampleRate = dSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalTbsiQualityChannels = this.GetTbsiQualityMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedTbsiQualityChannels = dSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(dSettings.StreamID);
            }
            if (HasSpikeTimestamps())
            {
                // Each tooltip entry reads "Name: DisplayName-Instance". For example, streams "T1"
                // and "T2" on instrument "D" with instances 1 and 2 give "T1: D-1\nT2: D-2". The
                // last entry gets no trailing newline.
                var tsSettings = GetTimestampSettings();
                info.SpikeTimestampToolTip = string.Empty;
                foreach (var item in tsSettings.WithIndex())
                {
                    var setting = item.Value;
                    // A stream without a source instrument adds no tooltip text, but its StreamID
                    // is still added below.
                    if (setting.StreamID.SourceInstrumentID != null)
                    {
                        var tsSensorToolTip = string.Format("{0}: {1}-{2}", setting.StreamID.Name,
                        setting.StreamID.SourceInstrumentID.DisplayName, setting.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast)
                        {
                            tsSensorToolTip += "\n";
                        }
                        info.SpikeTimestampToolTip += tsSensorToolTip;
                    }
                    info.StreamIDs.Add(setting.StreamID);
                }
            }
            if (HasSpikeCutouts())
            {
                // The list covers only SegmentSource cutouts, so the tooltip is reset to empty
                // even when HasSpikeCutouts was set only by SweepEvent cutouts.
                var cutouts = GetCutoutSettings();
                info.SpikeCutoutToolTip = string.Empty;
                foreach (var item in cutouts.WithIndex())
                {
                    var setting = item.Value;
                    if (setting.StreamID.SourceInstrumentID != null)
                    {
                        var tsSensorToolTip = string.Format("{0}: {1}-{2}",
                        setting.StreamID.Name,
                        setting.StreamID.SourceInstrumentID.DisplayName, setting.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast)
                        {
                            tsSensorToolTip += "\n";
                        }
                        info.SpikeCutoutToolTip += tsSensorToolTip;
                    }
                    info.StreamIDs.Add(setting.StreamID);
                }
            }
            if (HasHeartbeatTimestamps())
            {
                var tsSettings = GetHeartbeatTimestampSettings();
                info.HeartbeatTimestampToolTip = string.Empty;
                // The heartbeat tooltip follows the same format and newline rule as the spike
                // timestamp tooltip.
                foreach (var item in tsSettings.WithIndex())
                {
                    var setting = item.Value;
                    if (setting.StreamID.SourceInstrumentID != null)
                    {
                        var tsSensorToolTip = string.Format("{0}: {1}-{2}", setting.StreamID.Name,
                        setting.StreamID.SourceInstrumentID.DisplayName, setting.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast)
                        {
                            tsSensorToolTip += "\n";
                        }
                        info.HeartbeatTimestampToolTip += tsSensorToolTip;
                    }
                    info.StreamIDs.Add(setting.StreamID);
                }
            }
            if (HasSweeps())
            {
                var sweeps = GetSweepsSettings();
                info.SweepsToolTip = string.Empty;
                foreach (var item in sweeps.WithIndex())
                {
                    var setting = item.Value;
                    // The sweeps entry reads SourceInstrumentID on every setting, with no null
                    // test before it.
                    var tsSensorToolTip = string.Format("{0}: {1}-{2}", setting.StreamID.Name, setting.StreamID.SourceInstrumentID.DisplayName, setting.StreamID.SourceInstrumentID.Instance);
                    if (!item.IsLast)
                    {
                        tsSensorToolTip += "\n";
                    }
                    info.SweepsToolTip += tsSensorToolTip;
                    info.StreamIDs.Add(setting.StreamID);
                }
            }
            if (this.HasAverages())
            {
                var avgs = this.GetAveragesSettings();
                info.AveragesToolTip = string.Empty;
                foreach (var item in avgs.WithIndex())
                {
                    var setting = item.Value;
                    // The averages tooltip is built the same way as the sweeps tooltip, one line
                    // for each AveragedSweepEvent setting.
                    var tsSensorToolTip = string.Format("{0}: {1}-{2}", setting.StreamID.Name, setting.StreamID.SourceInstrumentID.DisplayName, setting.StreamID.SourceInstrumentID.Instance);
                    if (!item.IsLast)
                    {
                        tsSensorToolTip += "\n";
                    }
                    info.AveragesToolTip += tsSensorToolTip;
                    info.StreamIDs.Add(setting.StreamID);
                }
            }
            if (HasFilterData())
            {
                // The filter tooltip is started here. The cross-channel block below may extend it,
                // so this block must run before that one.
                var filterStreams = GetFilterDataSettings();
                info.FilterToolTip = string.Empty;
                foreach (var item in filterStreams.WithIndex())
                {
                    var setting = item.Value;
                    if (setting.StreamID.SourceInstrumentID != null)
                    {
                        var tsSensorToolTip = string.Format("{0}: {1}-{2}", setting.StreamID.Name, setting.StreamID.SourceInstrumentID.DisplayName, setting.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast)
                        {
                            tsSensorToolTip += "\n";
                        }
                        info.FilterToolTip += tsSensorToolTip;
                    }
                    info.StreamIDs.Add(setting.StreamID);
                }
            }
            // Cross-channel tooltip text is written into FilterToolTip, after the filter text on a
            // line of its own where there is one.
            if (HasCrossChannelData())
            {
                var crossChannelStreams = GetCrossChannelDataSettings();
                // With filter text "F: D-1" and one cross-channel entry "C: D-2", the result is
                // "F: D-1\nC: D-2". Without filter data, any stale text is cleared first.
                info.FilterToolTip = HasFilterData() ? info.FilterToolTip + "\n" : string.Empty;
                foreach (var item in crossChannelStreams.WithIndex())
                {
                    var setting = item.Value;

                    if (setting.StreamID.SourceInstrumentID != null)
                    {
                        var tsSensorToolTip = string.Format("{0}: {1}-{2}", setting.StreamID.Name,
                        setting.StreamID.SourceInstrumentID.DisplayName, setting.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast)
                        {
                            tsSensorToolTip += "\n";
                        }
                        info.FilterToolTip += tsSensorToolTip;
                    }
                    info.StreamIDs.Add(setting.StreamID);
                }
            }
            if (HasTriggerEvents())
            {
                // Trigger events get their own tooltip, built from the OnlineStimulusEvent list in
                // list order.
                var triggerEvents = GetTriggerEventSettings();
                info.TriggerEventToolTip = string.Empty;
                foreach (var item in triggerEvents.WithIndex())
                {
                    var setting = item.Value;

                    if (setting.StreamID.SourceInstrumentID != null)
                    {
                        var tsSensorToolTip = string.Format("{0}: {1}-{2}", setting.StreamID.Name,
                        setting.StreamID.SourceInstrumentID.DisplayName, setting.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast)
                        {
                            tsSensorToolTip += "\n";
                        }
                        info.TriggerEventToolTip += tsSensorToolTip;
                    }
                    info.StreamIDs.Add(setting.StreamID);
                }
            }

        }

        public static void GetRawDataFileSize(SettingsFileInfo info)
        {
            // This needs PathToDataFiles, BaseFileName and FileExtensionRawData already set on
            // info, along with IsMultiFile and ArrayNames as filled by MakeSettingsFileInfo. The
            // base name "rec" in a data directory becomes that directory joined with "rec".
            string pathToRecFile = Path.Combine(info.PathToDataFiles, info.BaseFileName);
            if (info.IsMultiFile)
            {
                // Each named array has its own file, and the found sizes are added to FileSize.
                // FileSize is therefore not reset before the loop, so it starts from the value
                // info already holds.
                foreach (var arrayName in info.ArrayNames)
                {
                    // do not add files of MEA data that has no array name
                    if (!arrayName.StartsWith("?"))
                    {
                        // With base "rec", array "A" and extension "msrd", the file name is
                        // "rec_A.msrd".
                        string fName = pathToRecFile + "_" + arrayName + "." + info.FileExtensionRawData;
                        if (File.Exists(fName))
                        {
                            var fi = new FileInfo(fName);
                            // FileSize sums the sizes of the array files.
                            info.FileSize += fi.Length;
                        }
                        else
                        {
                            // this is not necessarily a error: for MC_2100 multiwell recordings this means that one of the interfaces may have crashed
                            info.FileSize = 0;
                            // A missing array file sets the error type, and a later existing file
                            // does not reset it. Later files add their sizes to FileSize again.
                            info.DataFileErrorType = SettingsFileInfo.EnDataFileErrorType.NoRawDataFile;
                        }
                    }
                }
            }
            else
            {
                if (info.IsMultiLinearLayout())
                {
                    // Only the first multi-linear serial number names the file, as in "rec_S.msrd"
                    // for serial "S".
                    string fName = pathToRecFile + "_" + info.GetMultiLinearSerialNumbers()[0] + "." + info.FileExtensionRawData;
                    if (File.Exists(fName))
                    {
                        var fi = new FileInfo(fName);
                        // FileSize is assigned here, not added to, so only the single file's
                        // length is kept.
                        info.FileSize = fi.Length;
                    }
                    else
                    {
                        info.FileSize = 0;
                        info.DataFileErrorType = SettingsFileInfo.EnDataFileErrorType.NoRawDataFile;
                    }
                }
                else
                {
                    // The single-file case uses the base name with no suffix, as in "rec.msrd".
                    string fName = pathToRecFile + "." + info.FileExtensionRawData;
                    if (File.Exists(fName))
                    {
                        var fi = new FileInfo(fName);
                        info.FileSize = fi.Length;
                    }
                    else
                    {
                        info.FileSize = 0;
                        info.DataFileErrorType = SettingsFileInfo.EnDataFileErrorType.NoRawDataFile;
                    }
                }
            }
        }

        /// <summary>
        /// Serialize xml string
        /// </summary>
        /// <returns></returns>
        public string ToXmlString()
        {
            // The writer uses default settings, so the output starts with an XML declaration
            // before the root element.
            var stringWriter = new StringWriter();
            XmlWriter writer = XmlWriter.Create(stringWriter);

            writer.WriteStartElement("StreamSettingsPersistent");
            // FromXmlString reads this attribute first, so the root element must carry it.
            writer.WriteAttributeString("Version", this.Version.ToString());

            string dfiString = RecorderDataFileSettings.GetXmlString();
            // The DataFileInfo XML is inserted as written, without escaping or checks. It must be
            // one well-formed element, because FromXmlString reads it back with ReadOuterXml as
            // the first child of the root.
            writer.WriteRaw(dfiString);

            // Each setting writes its own element in list order. FromXmlString accepts only the
            // element names SampledDataStreamSettings, HeartbeatDataStreamSettings and
            // StreamSettings inside this element.
            writer.WriteStartElement("AllSettings");
            foreach (var setting in AllSettings)
            {
                setting.Write(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();

            // The XmlWriter buffers its output, so the StringWriter holds the full text only after
            // Flush.
            writer.Flush();

            return stringWriter.ToString();
        }

        /// <summary>
        /// Doserialize xml string
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="streamSettingsPersistent"></param>
        /// <returns></returns>
        public static ResultTuple FromXmlString(string xmlString, out StreamSettingsPersistent streamSettingsPersistent, string pathToConfigFiles)
        {
            // Whitespace is ignored so that indentation between elements does not become a node.
            // Such a node would make the name checks in the loop below fail.
            var settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            // The default constructor gives version 2 and an empty DataFileInfo. Both are replaced
            // from the XML before the object is handed out.
            var retVal = new StreamSettingsPersistent();
            ResultTuple result;

            using (XmlReader reader = XmlReader.Create(new StringReader(xmlString), settings))
            {
                // This skips the XML declaration and any whitespace so the reader stands on the
                // root element.
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "StreamSettingsPersistent")
                {
                    // read version
                    reader.MoveToAttribute("Version");
                    // The reader is positioned on the Version attribute, so its value is read as
                    // an int.
                    retVal.Version = reader.ReadContentAsInt();
                    // Read moves from the attribute to the root's first child, which must be the
                    // DataFileInfo element.
                    reader.Read();

                    // read DataFileInfo
                    string dataFileSettingsString = reader.ReadOuterXml();
                    DataFileInfo dataFileInfo;
                    // ReadOuterXml has already moved the reader past that element to the
                    // AllSettings start tag. A null result only logs a warning here, and the
                    // exception comes after all settings are read.
                    DataFileInfo.FromXmlString(dataFileSettingsString, out dataFileInfo);
                    if (dataFileInfo == null)
                    {
                        Trace.TraceWarning("DataFileInfo could not be read from XML string");
                    }
                    retVal.RecorderDataFileSettings = dataFileInfo;

                    // read stream settings
                    reader.ReadStartElement("AllSettings");
                    // The body runs at least once, so AllSettings must contain at least one known
                    // child. The loop ends only on the AllSettings end tag, so each Read must
                    // leave the reader after its own element.
                    do
                    {
                        if ("SampledDataStreamSettings" == reader.Name)
                        {
                            var sampledDataSettings = new SampledDataStreamSettings();
                            // A missing Version attribute sets version 1. A value that is not an
                            // int ends parsing with a failure result before Read is called.
                            string version = reader.GetAttribute("Version");
                            if (version != null)
                            {
                                int v;
                                if (int.TryParse(version, out v))
                                {
                                    sampledDataSettings.SetVersion(v);
                                }
                                else
                                {
                                    result = ResultTuple.CreateFailTuple(
                                        "Could not read SampledDataStreamSettings Version attribute");
                                    break;
                                }
                            }
                            else
                            {
                                sampledDataSettings.SetVersion(1);
                            }
                            // Read parses the element with the version already set. On failure,
                            // the loop stops and the half-read setting is not added.
                            result = sampledDataSettings.Read(reader);
                            if (!result.IsOK())
                            {
                                break;
                            }
                            retVal.AllSettings.Add(sampledDataSettings);
                        }
                        else if ("HeartbeatDataStreamSettings" == reader.Name)
                        {
                            var heartbeatDataSettings = new HeartbeatDataStreamSettings();
                            string version = reader.GetAttribute("Version");
                            if (version != null)
                            {
                                int v;
                                if (int.TryParse(version, out v))
                                {
                                    heartbeatDataSettings.SetVersion(v);
                                }
                                else
                                {
                                    result = ResultTuple.CreateFailTuple(
                                        "Could not read HeartbeatDataStreamSettings Version attribute");
                                    break;
                                }
                            }
                            else
                            {
                                heartbeatDataSettings.SetVersion(1);
                            }
                            result = heartbeatDataSettings.Read(reader);
                            if (!result.IsOK())
                            {
                                break;
                            }
                            retVal.AllSettings.Add(heartbeatDataSettings);
                        }
                        else if ("StreamSettings" == reader.Name)
                        {
                            var streamSettings = new StreamSettings();
                            string version = reader.GetAttribute("Version");
                            if (version != null)
                            {
                                int v;
                                if (int.TryParse(version, out v))
                                {
                                    streamSettings.SetVersion(v);
                                }
                                else
                                {
                                    result =
                                        ResultTuple.CreateFailTuple(
                                            "Could not read StreamSettings Version attribute");
                                    break;
                                }
                            }
                            else
                            {
                                streamSettings.SetVersion(1);
                            }
                            result = streamSettings.Read(reader);
                            if (!result.IsOK())
                            {
                                break;
                            }
                            retVal.AllSettings.Add(streamSettings);
                        }
                        else
                        {
                            // Any other element name throws instead of returning a failure result.
                            throw new FieldAccessException("Expected field SampledDataStreamSettings or StreamSettings.");
                        }
                    } while (reader.NodeType != XmlNodeType.EndElement || reader.Name != "AllSettings");
                    // A settings element that could not be read ends parsing with its failure.
                    if (!result.IsOK())
                    {
                        streamSettingsPersistent = null;
                        return result;
                    }

                    // This consumes the AllSettings end tag on which the loop stopped.
                    reader.ReadEndElement();
                    // This is where a DataFileInfo that failed to parse becomes fatal. The message
                    // names the node that follows AllSettings.
                    if (retVal.RecorderDataFileSettings == null)
                    {
                        throw new FieldAccessException("Cannot read " + reader.Name);
                    }

                    // Repair bugs in old versions for all_in one files
                    if (retVal.RecorderDataFileSettings.Version == 1)
                    {
                        // The repair checks the version of the data file info, not this object's
                        // Version. Nothing is changed when no electrode layout exists.
                        var meaLayoutElectrode = retVal.RecorderDataFileSettings.GetMeaLayoutElectrode();
                        if (meaLayoutElectrode != null)
                        {
                            if (meaLayoutElectrode.HasValidMultiWellInfo)
                            {
                                // xml data file info does not contain electrodes , so restore them
                                meaLayoutElectrode.MultiWellInfo.RecreateChannelRoutingFromElectrodes(meaLayoutElectrode.electrodes);
                                // After channel routing is rebuilt from the layout's electrodes,
                                // the data file info's multi-linear info is attached to the
                                // multiwell info.
                                meaLayoutElectrode.MultiWellInfo.MultiLinearLayoutInfo = retVal.RecorderDataFileSettings.MultiLinearLayoutInfo;

                            }
                            else
                            {
                                // allInOnefiles (version 9016 has no valid multiwell info
                                if (meaLayoutElectrode.ArrayTypeName == "MEA")
                                {
                                    if (retVal.RecorderDataFileSettings.MultiwellType == MultiWellTypes.AllInOne)
                                    {
                                        // For an all-in-one "MEA" layout, the multiwell info is
                                        // loaded from the config files under "MEA_" followed by
                                        // the MeaID. For example, ID "X" looks up "MEA_X".
                                        DataSourceMeaConfiguration.LoadMeaLayoutFromConfigFiles(pathToConfigFiles, "MEA_" + retVal.RecorderDataFileSettings.GetMeaLayoutElectrode().MeaID, out MeaLayout allInOneMeaLayout);
                                        retVal.RecorderDataFileSettings.GetMeaLayoutElectrode().MultiWellInfo = allInOneMeaLayout.MultiWellInfo;
                                    }
                                    else
                                    {
                                        // Other "MEA" layouts get dummy multiwell info sized to
                                        // the count of all electrodes, with 0 passed as the second
                                        // argument.
                                        retVal.RecorderDataFileSettings.GetMeaLayoutElectrode().MultiWellInfo = MultiWellInfo.GetDummyInfo(retVal.RecorderDataFileSettings.GetMeaLayoutElectrode().GetNumberOfAllElectrodes(), 0, meaLayoutElectrode.ArrayTypeName);
                                    }
                                }
                                else if (meaLayoutElectrode.ArrayTypeName == "Wireless")
                                {
                                    // "Wireless" layouts get linear layout info for all electrodes
                                    // plus the multi-linear info from the data file info.
                                    retVal.RecorderDataFileSettings.GetMeaLayoutElectrode().MultiWellInfo = MultiWellInfo.GetLinearLayoutInfo(retVal.RecorderDataFileSettings.GetMeaLayoutElectrode().GetNumberOfAllElectrodes(), "Wireless");
                                    retVal.RecorderDataFileSettings.GetMeaLayoutElectrode().MultiWellInfo.MultiLinearLayoutInfo = retVal.RecorderDataFileSettings.MultiLinearLayoutInfo;
                                }
                                else if (meaLayoutElectrode.ArrayTypeName == "Linear")
                                {
                                    // "Linear" layouts get linear layout info without multi-linear
                                    // info. Any other ArrayTypeName leaves the layout unchanged.
                                    retVal.RecorderDataFileSettings.GetMeaLayoutElectrode().MultiWellInfo = MultiWellInfo.GetLinearLayoutInfo(retVal.RecorderDataFileSettings.GetMeaLayoutElectrode().GetNumberOfAllElectrodes(), "Linear");
                                }
                            }
                        }
                    }

                    // The out parameter is assigned the settings only on this path. A root element
                    // that is not "StreamSettingsPersistent" throws.
                    streamSettingsPersistent = retVal;
                }
                else
                {
                    // A root element with another name throws, so callers do not receive a failure
                    // result in that case.
                    throw new FieldAccessException("Cannot read " + reader.Name);
                }
            }
            // On success, this is the OK result of the last settings element that was read.
            return result;
        }
    }
}
