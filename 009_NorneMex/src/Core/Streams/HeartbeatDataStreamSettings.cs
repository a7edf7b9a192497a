/*
 * Stream settings for heartbeat data that add a table of detect search intervals, keyed by serial
 * number, to the base StreamSettings. CopyForNewPort builds an output port's settings from that
 * port's own settings and a source settings object, and Write and Read map the object to a
 * HeartbeatDataStreamSettings XML element. The interval table is written before the base content
 * and read back in the same order, so the two methods must change together.
 */
using System.Collections.Generic;
using System.Xml;
using Branelor.DeviceTools;
using Branelor.Tools;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;

namespace NorneMex.Core.Streams
{
    public class HeartbeatDataStreamSettings : StreamSettings
    {
        /// <summary>
        /// Each constructor starts this table empty and sets Version to 1.
        /// </summary>
        public Dictionary<string, long> DetectSearchIntervals { get; set; }
        
        public HeartbeatDataStreamSettings()
        {
            Version = 1;
            DetectSearchIntervals = new Dictionary<string, long>();
        }

        public HeartbeatDataStreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string name, bool cascadedMeaLayout) 
            : base(streamType, specificType, name, cascadedMeaLayout)
        {
            Version = 1;
            DetectSearchIntervals = new Dictionary<string, long>();
        }

        public HeartbeatDataStreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string name, PortID originPortID)
            :base(streamType, specificType, name, originPortID)
        {
            Version = 1;
            DetectSearchIntervals = new Dictionary<string, long>();
        }

        public override StreamSettings CopyForNewPort(InputPort dataInPort, DataOutPort outPort, IMultichannelSuiteInstrument inInstrument,
            StreamSettings outPortStreamSettings)
        {
            // Type, specific type and name come from outPortStreamSettings with outPort.ID as
            // origin, while the cascaded layout flag and the Guid come from
            // outPort.OutPortStreamSettings, so both must be populated.
            var outStreamSettings = new HeartbeatDataStreamSettings(outPortStreamSettings.StreamID.StreamType,
                outPortStreamSettings.StreamID.SpecificType, outPortStreamSettings.StreamID.Name, outPort.ID)
            {
                CascadedMeaLayout = outPort.OutPortStreamSettings.CascadedMeaLayout,
                StreamID = {Guid = outPort.OutPortStreamSettings.StreamID.Guid}
            };

            // The source instrument identifier is taken from the port's own settings and copied
            // rather than shared.
            outStreamSettings.StreamID.SetSourceInstrument(outPort.OutPortStreamSettings.StreamID.SourceInstrumentID.Copy());
 
            // MeaLayout is assigned as is; DeviceID and ChannelStateMap go through copy methods,
            // and a null map stays null.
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

            // outPortStreamSettings must really be a HeartbeatDataStreamSettings or the cast
            // throws InvalidCastException; the new dictionary keeps later edits to the intervals
            // from reaching the source.
            outStreamSettings.DetectSearchIntervals = new Dictionary<string, long>(((HeartbeatDataStreamSettings) outPortStreamSettings).DetectSearchIntervals);
            outStreamSettings.SelectedArrayIndex = outPortStreamSettings.SelectedArrayIndex;

            // Copy is called on InfoStream, so the source must have one.
            outStreamSettings.InfoStream = outPortStreamSettings.InfoStream.Copy();

            return outStreamSettings;
        }

        public override void Write(XmlWriter writer)
        {
            // Element layout: a Version attribute, then a DetectSearchIntervals child, then the
            // base content; Read expects exactly this order.
            writer.WriteStartElement("HeartbeatDataStreamSettings");
            writer.WriteAttributeString("Version", Version.ToString());
            
            WriteDetectSearchIntervals(writer);

            WriteWithoutStartElement(writer);

            writer.WriteEndElement();
        }
        
        public void WriteDetectSearchIntervals(XmlWriter writer)
        {
            writer.WriteStartElement("DetectSearchIntervals");
            // Size tells the reader how many entries follow; it comes from Count, so it matches
            // what is written.
            writer.WriteAttributeString("Size", DetectSearchIntervals.Count.ToString());
            
            foreach (var item in DetectSearchIntervals)
            {
                writer.WriteStartElement("DetectSearchInterval");
                writer.WriteElementString("SerialNumber", item.Key);
                writer.WriteElementString("Interval", item.Value.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        
        public override ResultTuple Read(XmlReader reader)
        {
            reader.ReadStartElement("HeartbeatDataStreamSettings");
            
            // Resetting first keeps entries from an earlier Read out and spares Add from duplicate
            // keys.
            DetectSearchIntervals = new Dictionary<string, long>();
            ReadDetectSearchIntervals(reader);
            
            var readResult = ReadWithoutStartElement(reader);
            // The closing tag is consumed only on success; on failure the reader stays where the
            // base read stopped.
            if (readResult.IsOK())
            {
                reader.ReadEndElement();
            }

            return readResult;
        }
        
        void ReadDetectSearchIntervals(XmlReader reader)
        {
            // Size and IsEmptyElement are taken while the reader still sits on the start tag,
            // because ReadStartElement moves past it. int.Parse throws if Size is missing or not a
            // number.
            int intervalCount = int.Parse(reader.GetAttribute("Size"));
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("DetectSearchIntervals");

            // Each entry reads SerialNumber then Interval by position, not by name, matching
            // WriteDetectSearchIntervals; a Size that disagrees with the real entry count throws
            // partway through.
            for (int i = 0; i < intervalCount; i++)
            {
                reader.ReadStartElement("DetectSearchInterval");
                string serialNumber  = reader.ReadElementContentAsString();
                long interval  = reader.ReadElementContentAsLong();
                // A serial number that appears twice makes Add throw ArgumentException.
                DetectSearchIntervals.Add(serialNumber, interval);
                reader.ReadEndElement();
            }

            // With an empty table, WriteEndElement writes a self-closing tag, which
            // ReadStartElement consumes whole, so there is no end tag left to read.
            if (!isEmpty)
            {
                reader.ReadEndElement();
            }
        }
    }

}
