/*
 * Identifies a port by its owning instrument, stream type, specific stream type and direction, and
 * round-trips that identity through YAX XML. The owning instrument is not written to XML, so an ID
 * read back by FromXmlString has no parent until something sets one. Until then, Equals returns
 * false for that ID.
 */
using System;
using YAXLib;

namespace NorneMex.Core.Ports
{
    public class PortID : IEquatable<PortID>
    {
        public string Name { get; set; }

        /// <summary>
        /// Excluded from XML. With a private setter, only the full constructor sets it.
        /// </summary>
        [YAXDontSerialize]
        public Instruments.Contracts.IMultichannelSuiteInstrument ParentInstrument { get; private set; }

        public Streams.EnStreamType StreamType { get; private set; }

        public Streams.EnStreamSpecificType StreamSpecificType { get; private set; }

        public Port.EnPortType PortType { get; private set; }

        public PortID()
        {

        }

        public PortID(Instruments.Contracts.IMultichannelSuiteInstrument parentInstrument, Streams.EnStreamType streamType, Streams.EnStreamSpecificType specificType, Port.EnPortType portType)
        {
            ParentInstrument = parentInstrument;
            StreamType = streamType;
            StreamSpecificType = specificType;
            PortType = portType;
        }

        /// <summary>
        /// Only the specific type changes. Because Equals compares this field, the ID can stop
        /// matching IDs captured before the change.
        /// </summary>
        public void OverWriteStreamSpecificType(Streams.EnStreamSpecificType specificType)
        {
            StreamSpecificType = specificType;
        }

        public string GetXmlString()
        {
            return Utilities.YaxSerialization.ToXmlString(this);
        }

        public static Branelor.Tools.ResultTuple FromXmlString(string xmlString, out PortID portID)
        {
            return Utilities.YaxSerialization.FromXmlString(xmlString, out portID, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        /// <summary>
        /// Name is not compared. Two IDs are equal when both have parents with equal IDs and the
        /// stream type, specific type and port type all match. An ID without a parent, on either
        /// side, is never equal to anything, not even to itself.
        /// </summary>
        public bool Equals(PortID other)
        {
            if (this.ParentInstrument == null)
                return false;

            if (other.ParentInstrument == null)
                return false;

            return ((this.ParentInstrument.ID.Equals(other.ParentInstrument.ID))
                && (this.StreamType == other.StreamType)
                && (this.StreamSpecificType == other.StreamSpecificType)
                && (this.PortType == other.PortType));
        }

        public string ToDebugString()
        {
            return $"PortType: {PortType}, Stream: {StreamType}, Parent: {ParentInstrument.ID.UniqueName} ({ParentInstrument.ID.Instance})";
        }
    }
}
