/*
 * Holds a port's identity, description, multiplicity and live connection count, and decides
 * whether this port, as the receiving side, may accept a given output. The check runs in two
 * stages: a capacity test on multiplicity and NumberOfConnections, then the stream comparison, and
 * the first failure message is returned. Nothing here changes NumberOfConnections, so callers must
 * keep it current.
 */
using Branelor.Tools;

namespace NorneMex.Core.Ports
{
    public abstract class Port
    {
        public PortID ID { get; protected set; }
        public string Description { get; protected set; }
        public EnPortMultiplicity PortMultiplicity { get; protected set; }
        /// <summary>
        /// Publicly settable count read by the capacity check. For a Single port, any value other
        /// than zero blocks further connections.
        /// </summary>
        public int NumberOfConnections { get; set; }
        public enum EnPortType
        {
            Unknown,
            Input,
            Output,
            TriggerInput
        }

        public Port()
        {

        }

        /// <summary>
        /// Called on the receiving side with the source as argument. Stream types must match
        /// exactly; specific types match when equal, when this side is DontCare, or when
        /// Electrode here takes FirstProcessFirstChannelDetector (filtered) or
        /// FirstProcessCrossChannelCrossingDetector (cross-channel) data from the source. The
        /// reverse, filtered data here fed by Electrode, fails.
        /// </summary>
        public virtual ResultTuple CanConnectToOutPort(Port outPort)
        {
            // Capacity is checked first. A failure here is returned unchanged, and no stream
            // comparison runs.
            var result = CanConnect();
            if (result.IsOK())
            {
                if (ID.StreamType == outPort.ID.StreamType)
                {
                    // DontCare on this side accepts any specific type from the output, once the
                    // stream types above have matched.
                    if((ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.DontCare) || (ID.StreamSpecificType == outPort.ID.StreamSpecificType))
                    {
                        result = ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        if((ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Electrode) && (outPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.FirstProcessFirstChannelDetector))
                        {
                            result = ResultTuple.CreateOkTuple();
                        }
                        else
                        {
                            if ((ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.Electrode) && (outPort.ID.StreamSpecificType == NorneMex.Core.Streams.EnStreamSpecificType.FirstProcessCrossChannelCrossingDetector))
                            {
                                result = ResultTuple.CreateOkTuple();
                            }
                            else
                            {
                                // Any other mismatch ends here, for example filtered data on this
                                // side offered by an Electrode output.
                                result = ResultTuple.CreateFailTuple("Cannot connect: Port stream specific types do not match");
                            }
                        }
                    }
                }
                else
                {
                    result = ResultTuple.CreateFailTuple("Cannot connect: Port stream types do not match");
                }
            }
            return result;
        }

        /// <summary>
        /// Decides capacity from multiplicity alone: Single allows a connection only while the
        /// count is zero, Multiple always allows one, and Unknown or any other value refuses.
        /// </summary>
        private ResultTuple CanConnect()
        {
            ResultTuple rt;
            switch (PortMultiplicity)
            {
                case EnPortMultiplicity.Single:
                    // Example: a Single port that already has one connection has a count of 1, so
                    // it is refused with the single-connection message.
                    if (NumberOfConnections == 0)
                    {
                        rt = ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        rt = ResultTuple.CreateFailTuple("Only one connection is allowed");
                    }
                    break;
                case EnPortMultiplicity.Unknown:
                    rt = ResultTuple.CreateFailTuple("Connection not allowed. Port is not initialized");
                    break;
                case EnPortMultiplicity.Multiple:
                    rt = ResultTuple.CreateOkTuple();
                    break;
                default:
                    rt = ResultTuple.CreateFailTuple("Connection not allowed.");
                    break;
            }
            return rt;
        }
    }
}
