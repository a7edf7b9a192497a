using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using System.Linq;
using System.Xml;
using YAXLib;

namespace NorneMex.Core.Streams
{
	/// <summary>
	/// The base class for the stream settings, stored in a message.
	/// An instrument uses one of these to set up the stream.
	/// 
	/// If inheriting from this class, you need to 
	/// - define default constructor because the serializer relies on it
	/// - handle additional properties in the Write() and Read() function
	/// </summary>
	public class StreamSettings
	{
        // The Version is to support legacy streams. The current implementation is version 2
		[YAXAttributeForClass]
		public int Version { get; protected set; }
        
		/// <summary>
		/// Stream specific meta data, e.g. Analog Subsampling
		/// </summary>
		public Branelor.DataStream.InfoStreamBase InfoStream
		{
			get;
			set;
		}

		/// <summary>
		/// Describes the name of the Stream as well as the stream type.
		/// </summary>
		public StreamID StreamID { get; set; }
        
		/// <summary>
		/// Describes the dimension of the MEA.
		/// </summary>
		[YAXDontSerialize]
		public MeaLayout MeaLayout { get; set; }

		/// <summary>
		/// Describes the device that has generated the data.
		/// </summary>
		[YAXDontSerialize]
		public DeviceID DeviceID { get; set; }

        /// <summary>
		/// Indicate if the data in the port might have been recorded from cascaded arrays.
		/// </summary>
        [YAXDontSerialize]
        public bool CascadedMeaLayout { get; set; }

        /// <summary>
        /// The MEA layout in which the data of this stream are composed.
        /// This may differ from the layout of the device that recorded the data.
        /// </summary>
        [YAXDontSerialize]
        public MeaLayout DisplayMeaLayout { get; set; }
        
		/// <summary>
		/// Describes the channel state map, which indicates whether a given electrode or sensor is enabled or disabled.
		/// </summary>
		public ChannelStateMap ChannelStateMap { get; set; }
        
        /// <summary>
		/// Indicate the array we are working on.
		/// </summary>
        [YAXDontSerialize]
		public int SelectedArrayIndex { get; set; }

        /// <summary>
		/// If true, the progress report is no longer sent out.
		/// </summary>
        [YAXDontSerialize]
		public bool DoesNotSendProgress { get; set; }

        /// <summary>
        /// Excluded from serialization; the port is attached at runtime through SetOwnPort rather
        /// than restored from XML.
        /// </summary>
        [YAXDontSerialize]
        public Port OwnPort { get; private set; }
        
        /// <summary>
        /// Serialized with the settings and written last by WriteWithoutStartElement; set only
        /// through a constructor, SetOriginPort or Read.
        /// </summary>
        public PortID OriginPortID { get; private set; }

        /// <summary>
        /// Create a new StreamSettings.
        /// </summary>
        /// <param name="streamType">The type of data the stream provides.</param>
        /// <param name="specificType">The specific type of the data inside this
        ///                            stream specified by streamType. E.g. there
        ///                            are different types of analog data.</param>
        /// <param name="name">The name of this stream, needs to be unique in
        ///                    the context of the instrument that publishes the
        ///                    corresponding data.</param>
        /// <param name="cascadedMeaLayout"></param>
        public StreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string name, bool cascadedMeaLayout) : this()
        {
            // Only this constructor sets CascadedMeaLayout; the other constructors leave it false.
            CascadedMeaLayout = cascadedMeaLayout;

            StreamID = new StreamID(streamType, specificType, name);
        }

		public StreamSettings()
		{
			// Every constructor chains here, so new settings start at version 2; Read relies on
			// Version to accept the version 1 layout.
			Version = 2;
		}

        public StreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string name, PortID originPortID) : this()
        {
            StreamID = new StreamID(streamType, specificType, name);

            OriginPortID = originPortID;
        }

        /// <summary>
        /// Set this to 1 before Read to accept XML where the origin PortID follows ChannelStateMap
        /// directly.
        /// </summary>
        public void SetVersion(int v)
		{
			Version = v;
		}

        /// <summary>
        /// Attach this setting to an actual port
        /// </summary>
        /// <param name="p"></param>
        public void SetOwnPort(Port p)
        {
            OwnPort = p;
        }

        public void SetOriginPort(Port p)
        {
            // Only the ID is kept, so the origin survives serialization while OwnPort does not.
            OriginPortID = p.ID;
        }

        public virtual StreamSettings CopyForNewPort(InputPort dataInPort, DataOutPort outPort, IMultichannelSuiteInstrument inInstrument, StreamSettings outPortStreamSettings)
        {
            // The copy takes its identity from outPortStreamSettings but its origin from
            // outPort.ID, and its Guid from outPort's own settings.
            return new StreamSettings(outPortStreamSettings.StreamID.StreamType, outPortStreamSettings.StreamID.SpecificType, outPortStreamSettings.StreamID.Name, outPort.ID)
            {
                CascadedMeaLayout = outPortStreamSettings.CascadedMeaLayout,
                StreamID = { Guid = outPort.OutPortStreamSettings.StreamID.Guid }
            }.Apply(s =>
            {
                // Taken from outPort's settings, not from outPortStreamSettings.
                s.StreamID.SetSourceInstrument(outPort.OutPortStreamSettings.StreamID.SourceInstrumentID.Copy());
                s.MeaLayout = outPortStreamSettings.MeaLayout;
                // DeviceID comes from this instance, not from outPortStreamSettings; it stays null
                // when this instance has none.
                if (DeviceID != null)
                    s.DeviceID = new DeviceID(DeviceID);
                // ChannelStateMap may be null; InfoStream on the next lines must not be, or Copy
                // throws.
                s.ChannelStateMap = outPortStreamSettings.ChannelStateMap?.Copy();
                s.SelectedArrayIndex = outPortStreamSettings.SelectedArrayIndex;
                // Also needed later by Write, which dereferences InfoStream without a null check.
                s.InfoStream = outPortStreamSettings.InfoStream.Copy();
            });
        }

        public string ToDebugString()
        {
            var sb = "StreamSettings:\n";
            sb += StreamID.ToDebugString() + "\n";
            return sb;
        }

        public virtual void Write(XmlWriter writer)
        {
            writer.WriteStartElement("StreamSettings");
            WriteWithoutStartElement(writer);
            writer.WriteEndElement();
        }

        protected void WriteWithoutStartElement(XmlWriter writer)
        {
            // The element order here must match ReadWithoutStartElement: InfoStream, StreamID,
            // ChannelStateMap, MeaLayout, OriginPortID. Any of these being null throws here.
            writer.WriteStartElement(InfoStream.Name);
            InfoStream.Write(writer);
            writer.WriteEndElement();

            var xml = StreamID.GetXmlString();
            writer.WriteRaw(xml);

            xml = ChannelStateMap.GetXmlString();
            writer.WriteRaw(xml);

            xml = MeaLayout.GetXmlString();
            writer.WriteRaw(xml);

            xml = OriginPortID.GetXmlString();
            writer.WriteRaw(xml);
        }

        public virtual ResultTuple Read(XmlReader reader)
        {
            reader.ReadStartElement("StreamSettings");
            var result = ReadWithoutStartElement(reader);
            if (result.IsOK())
            {
                reader.ReadEndElement();
            }
            return result;
        }

		protected ResultTuple ReadWithoutStartElement(XmlReader reader)
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                // An unrecognised element name leaves InfoStream as it was, so it is read into
                // whatever instance is already set, or throws if none is set.
                if (reader.Name == "InfoStreamAnalog")
                    InfoStream = new InfoStreamAnalog();
                else if (reader.Name == "InfoStreamEvent")
                    InfoStream = new InfoStreamEvent();
                else if (reader.Name == "InfoStreamSegment")
                    InfoStream = new InfoStreamSegment();
                else if (reader.Name == "InfoStreamTimeStamp")
                    InfoStream = new InfoStreamTimeStamp();
                
                InfoStream.Read(reader);
                // Two end elements are consumed after InfoStream.Read; the second one closes the
                // InfoStream element.
                reader.ReadEndElement();
                reader.ReadEndElement();//read InfoStream End Element

                // ReadOuterXml consumes the whole element and advances, so each following read
                // picks up the next sibling in written order.
                var xml = reader.ReadOuterXml();
                var result = StreamID.FromXmlString(xml, out var streamID);
                if (!result.IsOK()) return result;
                StreamID = streamID;
                
                xml = reader.ReadOuterXml();
                result = ChannelStateMap.FromXmlString(xml, out var channelStateMap);
                if (!result.IsOK()) return result;
                ChannelStateMap = channelStateMap;

                // This is a hack to remain compatible with the old stream settings

                xml = reader.ReadOuterXml();
                var legacyXml = xml;
                var readOriginPort = false;
                // Version 1 XML has no MeaLayout element, so a failed parse here may actually be
                // holding the origin PortID.
                result = MeaLayout.FromXmlString(xml, out var meaLayout);
                if (!result.IsOK())
                {
                    // Version 1 is accepted only when the failed element is a PortID; any other
                    // failure is returned as an error.
                    if (xml.StartsWith("<PortID>") && (Version == 1))
                    {
                        readOriginPort = true;
                    }
                    else
                    {
                        return result;
                    }
                }
                // In the version 1 case this assigns whatever FromXmlString put into the out value
                // on failure.
                MeaLayout = meaLayout;

                if (!readOriginPort)
                {
                    xml = reader.ReadOuterXml();
                }
                else
                {
                    // Reuses the element already consumed as the PortID instead of reading one
                    // further.
                    xml = legacyXml;
                }
                result = PortID.FromXmlString(xml, out var originPortID);
                if (!result.IsOK()) return result;
                OriginPortID = originPortID;
            }
            else
            {
                // Fails without advancing the reader when the first node is not an element.
                return ResultTuple.CreateFailTuple("Cannot read " + reader.Name);
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Returns the layout of the first stream in the highest-priority group: electrode-derived
        /// data first, then cross-channel data, then sensor, sideband and stimulation streams.
        /// Returns null when none match or the list is empty.
        /// </summary>
        public static Branelor.MeaConfigurations.MeaLayout GetMeaLayout(System.Collections.Generic.List<StreamSettings> streamSettingsList)
        {
            var streams = streamSettingsList.Where(i =>
                i.StreamID.SpecificType == EnStreamSpecificType.Electrode ||
                i.StreamID.SpecificType == EnStreamSpecificType.FirstProcessFirstChannelDetector ||
                i.StreamID.SpecificType == EnStreamSpecificType.Cutouts ||
                i.StreamID.SpecificType == EnStreamSpecificType.AccumulatedTimestamps ||
                i.StreamID.SpecificType == EnStreamSpecificType.ChannelHeartbeatTimestamps ||
                i.StreamID.SpecificType == EnStreamSpecificType.RawTimeEvent ||
                i.StreamID.SpecificType == EnStreamSpecificType.TimeEventAveraged
                );
            if (streams.Any()) return streams.First().MeaLayout;

            streams = streamSettingsList.Where(i => i.StreamID.SpecificType == EnStreamSpecificType.FirstProcessCrossChannelCrossingDetector);
            if (streams.Any()) return streams.First().MeaLayout;

            streams = streamSettingsList.Where(i =>
                i.StreamID.SpecificType == EnStreamSpecificType.Gyroscope ||
                i.StreamID.SpecificType == EnStreamSpecificType.Acceleration ||
                i.StreamID.SpecificType == EnStreamSpecificType.Quality ||
                i.StreamID.SpecificType == EnStreamSpecificType.Sideband ||
                i.StreamID.SpecificType == EnStreamSpecificType.ScuSidebandData ||
                i.StreamID.SpecificType == EnStreamSpecificType.OptoStim
                );
            if (streams.Any()) return streams.First().MeaLayout;

            return null;
        }
    }

    public class SyncChannelSettings
    {
        [YAXDontSerialize]
        public SyncPort OwnPort { get; private set; }

        public void SetOwnPort(SyncPort syncPort)
        {
            OwnPort = syncPort;
        }
    }
}
