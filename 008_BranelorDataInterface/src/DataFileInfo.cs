using System;
using System.Collections.Generic;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Utilities;
using YAXLib;

namespace Branelor.DataInterface {
    /// <summary>
    /// File metadata stored as XML through YAXLib. Members marked Ignore take their DefaultValue
    /// when they are missing from the XML.
    /// </summary>
    public class DataFileInfo {
        /// <summary>
        /// New objects are version 2. XML without the Version attribute reads back as version 1.
        /// </summary>
        public DataFileInfo() {
            Version = 2;
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=null)]
        public List<ReRecordingInfo> ReRecordingInfos { get; set; }
        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=1)]
        public int Version { get; private set; }

        public bool AllInOneFile { get; set; }

        public int MultiwellType { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=0)]
        public int MultiLinearType { get; set; }

        [YAXAttributeForClass]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool W2100MultiWell { get; set; }

        private MeaLayout meaLayoutElectrode;
        private MeaLayout meaLayoutAnalog;
        private MeaLayout meaLayoutDigital;

        /// <summary>
        /// This layout can only be written from outside the class and is read through
        /// GetMeaLayoutElectrode.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutElectrode {
            set {
                meaLayoutElectrode = value;
            }
        }
        internal MeaLayout GetMeaLayoutElectrode() {
            return meaLayoutElectrode;
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutAnalog {
            set {
                meaLayoutAnalog = value;
            }
        }
        internal MeaLayout GetMeaLayoutAnalog() {
            return meaLayoutAnalog;
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutDigital {
            set {
                meaLayoutDigital = value;
            }
        }
        internal  MeaLayout GetMeaLayoutDigital() {
            return meaLayoutDigital;
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutSideband { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutQuality { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public MeaLayout MeaLayoutTbsiQuality { get; set; }




        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=null)]
        public MultiLinearLayoutInfo MultiLinearLayoutInfo { get; set; }

        /// <summary>
        /// The system date and time, when the recording was started.
        /// </summary>
        [YAXFormat("O")]
        public DateTime DateTimeRecorderStart { get; set; }

        /// <summary>
        /// The system date and time, when the recording was stopped.
        /// </summary>
        [YAXFormat("O")]
        public DateTime DateTimeRecorderStop { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=0)]
        public long FirstTimeStamp { get; set; }
        public long TimeOffsetFirstRecordedData { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=-1)]
        public long ExplorerTimeWindowStart { get; set; }
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=-1)]
        public long ExplorerTimeWindowStop { get; set; }
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=false)]
        public bool IsExplorerTimeWindowUsed { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=0)]
        public long TriggerStart { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue=0)]
        public long TriggerStop { get; set; }

        /// <summary>
        /// The date and time of the first recorded data point.
        /// </summary>
        [YAXDontSerialize]
        public DateTime DateTimeFirstRecordedData {
            // The offset is in microseconds, and one TimeSpan tick is 100 ns, so it is multiplied
            // by 10. An offset of 1500 us becomes 15000 ticks, which is 1.5 ms.
            get { return DateTimeRecorderStart + new TimeSpan(TimeOffsetFirstRecordedData * TimeSpan.TicksPerMicrosecond);}
        }

        /// <summary>
        /// The recording duration measured as the nominal time difference between
        /// the first and the last recorded data point.
        /// </summary>
        [YAXDontSerialize]
        public long Duration {
            // Both offsets are measured from the recorder start, so 2000000 minus 500000 gives
            // 1500000 us.
            get { return TimeOffsetLastRecordedData - TimeOffsetFirstRecordedData; }
        }

        /// <summary>
        /// The nominal timestamp of the last recorded data point, measured as
        /// time [us] since the recorder start (DateTimeRecorderStart).
        /// </summary>
        public long TimeOffsetLastRecordedData { get; set; }

        /// <summary>
        /// The date and time of the last recorded data point.
        /// </summary>
        [YAXDontSerialize]
        public DateTime DateTimeLastRecordedData {
            get { return DateTimeRecorderStart + new TimeSpan(TimeOffsetLastRecordedData * TimeSpan.TicksPerMicrosecond);}
        }

        /// <summary>
        /// The software version that was used in the recording machine.
        /// </summary>
        public string SwVersion { get; set; }

        /// <summary>
        /// A descriptive data source string.
        /// </summary>
        public string DataSource { get; set; }
        public DeviceTools.DeviceID DeviceID { get; set; }

        /// <summary>
        /// A unique file identifier (created automatically).
        /// </summary>
        [YAXDontSerialize()]
        public Guid FileGuid { get; set; }

        /// <summary>
        /// The date and time when the file was created.
        /// </summary>
        [YAXDontSerialize()]
        public DateTime FileDate { get; set; }

        /// <summary>
        /// The culture name of the OS at the time the file was created.
        /// </summary>
        [YAXDontSerialize()]
        public string CultureName { get; set; }
        /// <summary>
        /// A user defined description to be stored in the file.
        /// </summary>
        [YAXDontSerialize()]
        public string Description { get; set; }



        [YAXDontSerialize()]
        public EnTriggerType StartTriggerType { get; set; }

        [YAXDontSerialize()]
        public EnTriggerType StopTriggerType { get; set; }


        [YAXDontSerialize()]
        public Guid StartTriggerStreamGuid { get; set; }
        [YAXDontSerialize()]
        public Guid StopTriggerStreamGuid { get; set; }


        public string GetXmlString() {
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        /// Only errors throw while parsing. The returned ResultTuple carries the outcome, and the
        /// parsed object comes back through settings.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out DataFileInfo settings) {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXLib.YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }

        /// <summary>
        /// A MultiLinearType of 0, which is also the default when the value is missing from the
        /// XML, means the layout is not multi-linear.
        /// </summary>
        public bool IsMultiLinearLayout() {
            return (MultiLinearType > 0);
        }
    }
}
