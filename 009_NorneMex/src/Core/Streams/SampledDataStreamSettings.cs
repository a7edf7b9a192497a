/*
 * Stream settings for sampled data that add a PhysicalUnitInfoHandler and a Ge2100OffsetCorrection
 * flag to the base StreamSettings. CopyForNewPort builds an output port's settings from the port's
 * own settings and a source settings object, and Write and Read map the object to a
 * SampledDataStreamSettings XML element whose Version attribute is 2. The handler is written
 * before the base content and read back in that order, so the two methods must change together.
 */
using System.Xml;
using Branelor.DeviceTools;
using Branelor.Tools;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;

namespace NorneMex.Core.Streams
{
    public class SampledDataStreamSettings : StreamSettings
    {
        public bool Ge2100OffsetCorrection { get; set; }

        /// <summary>
        /// No constructor sets this, so it stays null until assigned or filled by Read; Write needs
        /// it set.
        /// </summary>
        public PhysicalUnitInfoHandler PhysicalUnitInfoHandler { get; set; }

        public SampledDataStreamSettings()
        {
            Version = 2;
        }

        public SampledDataStreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string name, bool cascadedMeaLayout) : base(
            streamType, specificType, name, cascadedMeaLayout)
        {
            Version = 2;
        }

        public SampledDataStreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string name, PortID originPortID) : base(
            streamType, specificType, name, originPortID)
        {
            Version = 2;
        }

        public override StreamSettings CopyForNewPort(InputPort dataInPort, DataOutPort outPort, IMultichannelSuiteInstrument inInstrument,
            StreamSettings outPortStreamSettings)
        {
            var outStreamSettings = new SampledDataStreamSettings(outPortStreamSettings.StreamID.StreamType,
                outPortStreamSettings.StreamID.SpecificType, outPortStreamSettings.StreamID.Name, outPort.ID);

            // The cascaded layout flag and the Guid come from outPort.OutPortStreamSettings, not
            // from outPortStreamSettings.
            outStreamSettings.CascadedMeaLayout = outPort.OutPortStreamSettings.CascadedMeaLayout;
            outStreamSettings.StreamID.Guid = outPort.OutPortStreamSettings.StreamID.Guid;

            outStreamSettings.StreamID.SetSourceInstrument(outPort.OutPortStreamSettings.StreamID.SourceInstrumentID.Copy());

            // MeaLayout is assigned as is; DeviceID and ChannelStateMap are copied, and a null map
            // stays null.
            outStreamSettings.MeaLayout = outPortStreamSettings.MeaLayout;
            if (outPortStreamSettings.DeviceID != null)
            {
                outStreamSettings.DeviceID = new DeviceID(outPortStreamSettings.DeviceID);
            }

            if (outPortStreamSettings.ChannelStateMap != null)
            {
                outStreamSettings.ChannelStateMap = outPortStreamSettings.ChannelStateMap.Copy();
            }
            else
            {
                outStreamSettings.ChannelStateMap = null;
            }

            // Assigned directly, not through a copy method as ChannelStateMap is; the cast throws
            // InvalidCastException unless outPortStreamSettings is a SampledDataStreamSettings.
            outStreamSettings.PhysicalUnitInfoHandler = ((SampledDataStreamSettings) outPortStreamSettings).PhysicalUnitInfoHandler;
            outStreamSettings.SelectedArrayIndex = outPortStreamSettings.SelectedArrayIndex;

            // Copy is called on InfoStream, so the source must have one.
            outStreamSettings.InfoStream = outPortStreamSettings.InfoStream.Copy();
            outStreamSettings.Ge2100OffsetCorrection = ((SampledDataStreamSettings) outPortStreamSettings).Ge2100OffsetCorrection;

            return outStreamSettings;
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("SampledDataStreamSettings");
            writer.WriteAttributeString("Version", Version.ToString());

            // Throws NullReferenceException if PhysicalUnitInfoHandler was never set.
            PhysicalUnitInfoHandler.Write(writer);

            WriteWithoutStartElement(writer);

            writer.WriteEndElement();
        }

        public override ResultTuple Read(XmlReader reader)
        {
            reader.ReadStartElement("SampledDataStreamSettings");

            // A fresh handler is created, so the read does not depend on an earlier assignment.
            PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
            PhysicalUnitInfoHandler.Read(reader);

            var readResult = ReadWithoutStartElement(reader);
            // The end tag is read only when the base read succeeded.
            if (readResult.IsOK())
            {
                reader.ReadEndElement();
            }

            return readResult;
        }
    }
}
