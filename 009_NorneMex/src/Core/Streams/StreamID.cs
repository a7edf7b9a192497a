/*
 * Identifies a stream by a Guid, a source instrument, a stream type, a specific type and a name,
 * and can round-trip through YAX XML. Equality and hash code use only the source instrument and
 * the two types, so IDs that differ just in Guid or name compare equal and share a hash bucket.
 */
using System;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;

namespace NorneMex.Core.Streams
{
    public class StreamID
    {
        /// <summary>
        /// Settable so a copy can take over another stream's Guid; the three-argument constructor
        /// generates a new one.
        /// </summary>
        public Guid Guid { get; set; }

        public InstrumentIdentifier SourceInstrumentID { get; private set; }

        public EnStreamType StreamType { get; private set; }
        public EnStreamSpecificType SpecificType { get; private set; }

        public string Name { get; private set; }

        public StreamID(EnStreamType streamType, EnStreamSpecificType specificType, string name)
        {
            Guid = Guid.NewGuid();
            StreamType = streamType;
            SpecificType = specificType;
            Name = name;
        }
        
        /// <summary>
        /// Leaves every property at its default, SourceInstrumentID included; it meets the new()
        /// constraint of YaxSerialization.FromXmlString.
        /// </summary>
        public StreamID()
        {
            
        }

        public StreamID Copy()
        {
            // SourceInstrumentID must be set, since Copy is called on it; the Guid and the other
            // values are taken over as they are.
            return new StreamID
            {
                Guid = Guid,
                SourceInstrumentID = SourceInstrumentID.Copy(),
                StreamType = StreamType,
                SpecificType = SpecificType,
                Name = Name
            };
        }

        public static Branelor.Tools.ResultTuple FromXmlString(string xmlString, out StreamID streamID)
        {
            return YaxSerialization.FromXmlString(xmlString, out streamID);
        }

        public void SetSourceInstrument(InstrumentIdentifier sourceID)
        {
            SourceInstrumentID = sourceID;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is StreamID streamObj))
            {
                return false;
            }

            // The static Equals handles nulls, so two IDs without a source instrument are equal
            // when their types match.
            return Equals(SourceInstrumentID, streamObj.SourceInstrumentID) && StreamType == streamObj.StreamType 
                                                                           && SpecificType == streamObj.SpecificType;
        }

        protected bool Equals(StreamID other)
        {
            return Equals(SourceInstrumentID, other.SourceInstrumentID) && StreamType == other.StreamType && SpecificType == other.SpecificType;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashing the same three fields as Equals keeps equal IDs on equal hashes;
                // unchecked lets the multiplications by 397 wrap instead of throwing.
                var hashCode = (SourceInstrumentID != null ? SourceInstrumentID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int) StreamType;
                hashCode = (hashCode * 397) ^ (int) SpecificType;
                return hashCode;
            }
        }

        public string ToDebugString()
        {
            // Throws NullReferenceException when no source instrument is set.
            return $"StreamID: {SourceInstrumentID.UniqueName} {SourceInstrumentID.Guid} {Name} {StreamType} {SpecificType}";
        }
        
        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
    }
}
