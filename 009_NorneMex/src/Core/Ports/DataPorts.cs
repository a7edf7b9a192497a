using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using System.Collections.Generic;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Holds all ports of one instrument in the order they were added, in a single list for both
    /// input and output ports.
    /// </summary>
    public class DataPorts
    {
        /// <summary>
        /// Abstraction layer around the list of ports.
        /// </summary>
        private List<Port> ports;

        public DataPorts()
        {
            this.ports = new List<Port>();
        }

        #region Port handling

        /// <summary>
        /// Simple interface for adding a DataOutPort to the list of all ports
        /// </summary>
        /// <param name="parentInstrument"></param>
        /// <param name="multiplicity"></param>
        /// <param name="streamSettings"></param>
        public void AddOutPort(IMultichannelSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            // The port ID is built from the stream type and specific type, which are the keys the
            // Find methods search by.
            DataOutPort newPort = new DataOutPort(new PortID(parentInstrument, streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType, Port.EnPortType.Output), multiplicity, streamSettings);
            this.ports.Add(newPort);
        }

        /// <summary>
        /// Simple interface for adding a DataInPort to the list of all ports
        /// </summary>
        /// <param name="parentInstrument"></param>
        /// <param name="multiplicity"></param>
        /// <param name="streamSettings"></param>
        public void AddInPort(IMultichannelSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            DataInPort newPort = new DataInPort(new PortID(parentInstrument, streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType, Port.EnPortType.Input), multiplicity);
            this.ports.Add(newPort);
        }

        /// <summary>
        /// Creates a dataInPort for continuous data depending on the given multiplicity. 
        /// If multiple (dual) is used, the port is of type MultiDataInPort for
        /// combined timestamps and segments, otherwise for generic continuous data.
        /// </summary>
        /// <param name="parentInstrument">The instrument on which the port should be added</param>
        /// <param name="multiplicity">single or multiple (dual supported) </param>
        /// <param name="allStreamSettings"></param>
        public void AddContinuousDataInPort(IMultichannelSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, List<StreamSettings> allStreamSettings)
        {
            // Only Dual gets the combined timestamps and segments stream type; every other
            // multiplicity gets the generic continuous type.
            if (multiplicity == EnPortMultiplicity.Dual)
            {
                MultiDataInPort multiDataInport = new MultiDataInPort(new PortID(parentInstrument, EnStreamType.CombinedTimestampsAndSegments,
                    EnStreamSpecificType.DontCare, Port.EnPortType.Input), multiplicity);

                this.ports.Add(multiDataInport);
            }
            else
            {
                MultiDataInPort newPort = new MultiDataInPort(new PortID(parentInstrument, EnStreamType.GenericContinuous, 
                    EnStreamSpecificType.DontCare, Port.EnPortType.Input), multiplicity);
                this.ports.Add(newPort);
            }
        }

        /// <summary>
        /// Creates a new triggered data in port. Can only haver one of these per instrument.
        /// </summary>
        /// <param name="parentInstrument">The instrument for the triggered port.</param>
        /// <param name="multiplicity">single or multiple (dual supported) </param>
        public void AddTriggeredDataInPort(IMultichannelSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, List<StreamSettings> allStreamSettings)
        {
            // Nothing here prevents a second triggered port from being added;
            // FindTriggeredDataInPort then returns null.
            TriggeredDataInPort newPort = new TriggeredDataInPort(new PortID(parentInstrument, EnStreamType.GenericTriggered,
                    EnStreamSpecificType.DontCare, Port.EnPortType.Input), multiplicity);
            this.ports.Add(newPort);

        }

        /// <summary>
        /// Adds an in port for trigger timestamps of the stream the settings describe.
        /// </summary>
        public void AddTriggerInPort(IMultichannelSuiteInstrument parentInstrument, StreamSettings streamSettings, EnPortMultiplicity multiplicity)
        {
            TriggerInPort newPort = new TriggerInPort(new PortID(parentInstrument, streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType, Port.EnPortType.TriggerInput), multiplicity);
            this.ports.Add(newPort);
        }

        /// <summary>
        /// Returns the first trigger in port, or null if there is none.
        /// </summary>
        public TriggerInPort GetTriggerInPort()
        {
            return (TriggerInPort)this.ports.Find(p => p is TriggerInPort);
        }

        /// <summary>
        /// With this OutPort is is,let's say, officially removed from this instrument.
        /// (and removed from the Port list)
        /// </summary>
        /// <param name="portToRemove"></param>
        public void RemoveOutPort(Port portToRemove)
        {
            Port toRemove = null;
            foreach (Port port in ports)
            {
                // IDs are compared with ==, so the match depends on how PortID defines that
                // operator. If more than one port matches, the last one is removed.
                if (port.ID == portToRemove.ID)
                    toRemove = port;
            }
            if (toRemove != null) ports.Remove(toRemove);
        }
        #endregion //Port handling


        #region Query convenience
        
        public DataOutPort FindOutPort(EnStreamType portStreamType)
        {
            Port foundPort;
            // For GenericContinuous the first out port of any type is returned, so the result
            // depends on the order in which ports were added.
            if (portStreamType == EnStreamType.GenericContinuous)
            {
                // there is currently only one generic port for DataOut ...
                // a fix for 18323
                foundPort = this.ports.Find(p => (p is DataOutPort));
            }
            else
            {
                foundPort = this.ports.Find(p => (p is DataOutPort) && p.ID.StreamType == portStreamType);
            }

            if (foundPort != null)
                return (DataOutPort)foundPort;

            return null;
        }

        public DataOutPort FindOutPort(EnStreamType portStreamType, EnStreamSpecificType portStreamSpecificType)
        {
            Port foundPort;
            if (portStreamType == EnStreamType.GenericContinuous)
            {
                // there is currently only one generic port for DataOut ...
                // a fix for 18323
                foundPort = this.ports.Find(p => (p is DataOutPort));
            }
            else
            {
                foundPort = this.ports.Find(p => (p is DataOutPort) && p.ID.StreamType == portStreamType && p.ID.StreamSpecificType == portStreamSpecificType);
            }

            if (foundPort != null)
                return (DataOutPort)foundPort;
            return null;
        }

        public DataInPort FindInPort(EnStreamType portStreamType)
        {
            // Any MultiDataInPort, and after that any TriggeredDataInPort, is returned no matter
            // which stream type was asked for. Only instruments with neither kind are searched by
            // type.
            List<Port> dataInPorts = this.ports.FindAll(p => p is DataInPort);
            DataInPort foundPort;
            if (dataInPorts.Count > 0)
            {
                //the fix for #18323: should there be only one port of type generic continuous, it will always be used when no more specific port
                //is found.
                if (dataInPorts.Find(port => port is MultiDataInPort) != null)
                {
                    return (DataInPort)dataInPorts.Find(port => port is MultiDataInPort);
                }
                else if (dataInPorts.Find(port => port is TriggeredDataInPort) != null)
                {
                    return (DataInPort)dataInPorts.Find(port => port is TriggeredDataInPort);
                }
                else
                {
                    foundPort = (DataInPort)this.ports.Find(p => (p is DataInPort) && p.ID.StreamType == portStreamType);
                }
            }
            else
            {
                return null;
            }

            if (foundPort == null) return null;

            return foundPort;
        }

        public DataInPort FindInPort(EnStreamType portStreamType, EnStreamSpecificType portStreamSpecificType)
        {
            // The specific type is ignored when a MultiDataInPort or TriggeredDataInPort is
            // present, as in the overload above.
            List<Port> dataInPorts = this.ports.FindAll(p => p is DataInPort);
            DataInPort foundPort;
            if (dataInPorts.Count > 0)
            {
                //the fix for #18323: should there be only one port of type generic continuous, it will always be used when no more specific port
                //is found.
                if (dataInPorts.Find(port => port is MultiDataInPort) != null)
                {
                    return (DataInPort)dataInPorts.Find(port => port is MultiDataInPort);
                }
                else if (dataInPorts.Find(port => port is TriggeredDataInPort) != null)
                {
                    return (DataInPort)dataInPorts.Find(port => port is TriggeredDataInPort);
                }
                else
                {
                    foundPort = (DataInPort)this.ports.Find(p => (p is DataInPort) && p.ID.StreamType == portStreamType && p.ID.StreamSpecificType == portStreamSpecificType);
                }
            }
            else
            {
                return null;
            }

            if (foundPort == null) return null;

            return foundPort;
        }

        public DataInPort FindTriggeredDataInPort()
        {
            List<Port> dataInPorts = this.ports.FindAll(p => p is DataInPort);
            DataInPort foundPort;
            if (dataInPorts.Count > 0)
            {
                // A triggered port is returned only if it is the instrument's only in port. Any
                // other in port alongside it gives null.
                if (dataInPorts.Count == 1 && dataInPorts[0] is TriggeredDataInPort)
                {
                    foundPort = (DataInPort)dataInPorts[0];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            return foundPort;
        }

        private List<Port> GetAllDataOutPortsForStream(EnStreamType portStreamType)
        {
            return this.ports.FindAll(p  => (p is DataOutPort) && p.ID.StreamType == portStreamType);
        }
        #endregion //Query convenience

        #region current Port lists Getter
        /// <summary>
        /// Returns all DataInPorts ignoring generics.
        /// (If you want
        /// to obtain all InPorts from DataProcessingInstruments, use this method)
        /// </summary>
        public List<DataInPort> GetDataInPorts()
        {
            List<DataInPort> dataInPorts = new List<DataInPort>();
            foreach (Port port in ports)
            {
                if (port is DataInPort)
                    dataInPorts.Add(port as DataInPort);
            }
            return dataInPorts;
        }

        /// <summary>
        /// Returns all DataOutPorts ignoring generics.
        /// (If you want
        /// to obtain all OutPorts from DataProcessingInstruments, use this method)
        /// </summary>
        public List<DataOutPort> GetDataOutPorts()
        {
            List<DataOutPort> dataOutPorts = new List<DataOutPort>();
            foreach (Port port in ports)
            {
                if (port is DataOutPort)
                    dataOutPorts.Add(port as DataOutPort);
            }
            return dataOutPorts;
        }
        #endregion //current Port lists Getter
    }
}
