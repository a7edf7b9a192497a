/*
 * Holds, as plain settable properties, which stream kinds a recording contains, which of them are
 * selected, and each kind's sample rate and channel counts. The class checks nothing itself: every
 * property is set on its own. Keeping each Has flag, its IsSelected flag and its Total and
 * Selected counts consistent is up to the code that fills it. Only the two extensions are fixed at
 * construction. ArrayNames and StreamIDs start as empty lists, so neither is null unless StreamIDs
 * is later reassigned.
 */
using System;
using System.Collections.Generic;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;

namespace Branelor.DataInterface {
    /// <summary>
    /// Describes one recording as StreamSettingsPersistent.MakeSettingsFileInfo fills it: its data
    /// files, the kinds of streams it has, their sizes and a selection.
    /// </summary>
    public class SettingsFileInfo {
        /// <summary>
        /// None is the enum default, so a new instance reports no error until DataFileErrorType is
        /// set; NoRawDataFile is the only failure it can record.
        /// </summary>
        public enum EnDataFileErrorType {
            None,
            NoRawDataFile
        }

        /// <summary>
        /// The extensions are stored exactly as given. SettingsFileHandler.SettingsExtension, for
        /// one, holds msrs without the dot, so whoever builds file names adds the dot.
        /// </summary>
        public SettingsFileInfo(string settingsExtension, string rawDataExtension) {
            FileExtensionSettings = settingsExtension;
            FileExtensionRawData = rawDataExtension;
            // ArrayNames has no setter, so callers add to this list rather than replacing it.
            // StreamIDs can be replaced, and may then be null.
            ArrayNames = new List<string>();
            StreamIDs = new List<StreamID>();
        }

        public string FileExtensionSettings { get; }
        public string FileExtensionRawData { get; }
        public string PathToDataFiles { get; set; }
        public string BaseFileName { get; set; }
        public long FileSize { get; set; }
        public EnDataFileErrorType DataFileErrorType { get; set; }

        public bool AllInOneFile { get; set; }
        public Guid FileGuid { get; set; }
        public DateTime FileDate { get; set; }
        public string Description { get; set; }

        public bool HasElectrodeRawData { get; set; }
        public bool HasAnalogRawData { get; set; }
        public bool HasGyroscopeData { get; set; }
        public bool HasAccelerationData { get; set; }
        public bool HasOptoStimData { get; set; }
        public bool HasDigitalRawData { get; set; }
        public bool HasQualityData { get; set; }
        public bool HasTbsiQualityData { get; set; }
        public bool HasTriggerEvents { get; set; }
        public bool HasSpikeTimestamps { get; set; }
        public bool HasSpikeCutouts { get; set; }
        public bool HasHeartbeatTimestamps { get; set; }
        public bool HasSweeps { get; set; }
        public bool HasAverages { get; set; }
        public bool HasFilterData { get; set; }
        public bool HasCrossChannelData { get; set; }

        /// <summary>
        /// Each IsSelected flag pairs with the Has flag of the same kind above. Neither set is
        /// checked against the other here, so the two must be kept consistent by whoever sets them.
        /// </summary>
        public bool IsElectrodeRawDataSelected { get; set; }
        public bool IsAnalogRawDataSelected { get; set; }
        public bool IsGyroscopeDataSelected { get; set; }
        public bool IsAccelerationDataSelected { get; set; }
        public bool IsOptoStimDataSelected { get; set; }
        public bool IsDigitalRawDataSelected { get; set; }
        public bool IsQualityDataSelected { get; set; }
        public bool IsTbsiQualityDataSelected { get; set; }
        public bool IsTriggerEventsSelected { get; set; }
        public bool IsSpikeTimestampsSelected { get; set; }
        public bool IsSpikeCutoutsSelected { get; set; }
        public bool IsHeartbeatTimestampsSelected { get; set; }
        public bool IsSweepsSelected { get; set; }
        public bool IsAveragesSelected { get; set; }
        public bool IsFilterDataSelected { get; set; }
        public bool IsCrossChannelDataSelected { get; set; }

        /// <summary>
        /// An int rather than an enum, so any number can be stored; IsMultiLinearLayout looks only
        /// at whether it is above zero.
        /// </summary>
        public int MultiLinearType { get; set; }
        public MultiLinearLayoutInfo MultiLinearLayoutInfo { get; set; }
        public bool W2100MultiWell { get; set; }

        public string MeaName { get; set; }
        public string MeaID { get; set; }
        public bool IsMultiwellLayout { get; set; }
        /// <summary>
        /// One name per array of the MEA layout; a multi-file recording has one raw file per name.
        /// </summary>
        public List<string> ArrayNames { get; }

        public DateTime TimeRecorderStart { get; set; }
        public DateTime TimeRecorderStop { get; set; }
        public DateTime TimeFirstRecordedData { get; set; }
        /// <summary>
        /// A long count rather than a DateTime; it is not derived here from TimeRecorderStart and
        /// TimeRecorderStop but set separately.
        /// </summary>
        public long RecordingDuration { get; set; }

        public Guid StartTriggerStreamGuid { get; set; }
        public Guid StopTriggerStreamGuid { get; set; }
        public EnTriggerType StartTriggerType { get; set; }
        public EnTriggerType StopTriggerType { get; set; }
        public string SoftwareVersion { get; set; }
        public string DataSource { get; set; }
        public DeviceID DeviceID { get; set; }
        public bool IsMultiFile { get; set; }
        public List<StreamID> StreamIDs { get; set; }

        /// <summary>
        /// Sample rates are decimal, so a rate such as 0.1 is held exactly, without the rounding
        /// error a double would bring.
        /// </summary>
        public decimal ElectrodeDataSampleRate { get; set; }
        public decimal AnalogDataSampleRate { get; set; }
        public decimal GyroscopeDataSampleRate { get; set; }
        public decimal AccelerationDataSampleRate { get; set; }
        public decimal OptoStimDataSampleRate { get; set; }
        public decimal DigitalDataSampleRate { get; set; }
        public decimal QualityDataSampleRate { get; set; }
        public decimal TbsiQualityDataSampleRate { get; set; }

        /// <summary>
        /// Each Total and Selected pair counts the channels of one kind; nothing here keeps
        /// Selected at or below Total.
        /// </summary>
        public int TotalElectrodeChannels { get; set; }
        public int SelectedElectrodeChannels { get; set; }
        public int TotalAnalogChannels { get; set; }
        public int SelectedAnalogChannels { get; set; }
        public int TotalGyroscopeChannels { get; set; }
        public int SelectedGyroscopeChannels { get; set; }
        public int TotalAccelerationChannels { get; set; }
        public int SelectedAccelerationChannels { get; set; }
        public int TotalOptoStimChannels { get; set; }
        public int SelectedOptoStimChannels { get; set; }
        public int TotalDigitalChannels { get; set; }
        public int SelectedDigitalChannels { get; set; }
        public int TotalQualityChannels { get; set; }
        public int SelectedQualityChannels { get; set; }
        public int TotalTbsiQualityChannels { get; set; }
        public int SelectedTbsiQualityChannels { get; set; }

        /// <summary>
        /// Tool tip texts for the derived data kinds; they stay null until set.
        /// </summary>
        public string SpikeTimestampToolTip { get; set; }
        public string SpikeCutoutToolTip { get; set; }
        public string HeartbeatTimestampToolTip { get; set; }
        public string SweepsToolTip { get; set; }
        public string AveragesToolTip { get; set; }
        public string FilterToolTip { get; set; }
        public string TriggerEventToolTip { get; set; }

        /// <summary>
        /// A MultiLinearType above 0 means one raw file per serial number of the linear devices.
        /// </summary>
        public bool IsMultiLinearLayout() {
            // For example, a MultiLinearType of 2 gives true, while 0 or any negative value gives
            // false.
            return MultiLinearType > 0;
        }

        public List<string> GetMultiLinearSerialNumbers() {
            // MultiLinearLayoutInfo is used without a null check, so it must be set before this
            // call. A true result from IsMultiLinearLayout reads only MultiLinearType and does not
            // guarantee that it is set.
            return MultiLinearLayoutInfo.GetSerialNumbers();
        }
    }
}
