/*
 * Manages synchronization ports, which carry control messages between instruments instead of data
 * streams. SynchronizationPorts keeps one instrument's SyncPort list, adding outputs as Multiple
 * and inputs as Single, and looks them up by direction and channel settings. Connecting an input
 * to an output subscribes each side to the other's message event, so a message raised on either
 * port reaches the other port's owning instrument. SyncPortID names a port by its owner, channel
 * type and direction, and the connection check compares only the channel types.
 */
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorneMex.Core.Ports
{
    public class SynchronizationPorts
    {
        /// <summary>
        /// Inputs and outputs share one list. Lookups filter by SyncPortType and return the first
        /// match in insertion order.
        /// </summary>
        private List<SyncPort> SyncPorts;
        public SynchronizationPorts()
        {
            SyncPorts = new List<SyncPort>();
        }

        public void AddSyncOutPort(IMultichannelSuiteInstrument instr, SyncChannelSettings syncChannelSettings, SyncPort.EnSyncChannelType syncChannelType, SyncPort.EnSyncPortType syncPortType)
        {
            // The object initializer runs after the constructor, so SyncPortType ends up as Output
            // whatever syncPortType was passed.
            SyncPort port = new SyncPort(new SyncPortID(instr, syncChannelType, syncPortType) { SyncPortType = SyncPort.EnSyncPortType.Output }, EnPortMultiplicity.Multiple, syncChannelSettings);
            this.SyncPorts.Add(port);
        }

        public void AddSyncInPort(IMultichannelSuiteInstrument instr, SyncChannelSettings syncChannelSettings, SyncPort.EnSyncChannelType syncChannelType, SyncPort.EnSyncPortType syncPortType)
        {
            // Same as above, but forced to Input and given Single multiplicity, so only one output
            // can feed this port.
            SyncPort port = new SyncPort(new SyncPortID(instr, syncChannelType, syncPortType) { SyncPortType = SyncPort.EnSyncPortType.Input }, EnPortMultiplicity.Single, syncChannelSettings);
            this.SyncPorts.Add(port);
        }

        /// <summary>
        /// Returns the earliest added output, or null when none exists.
        /// </summary>
        public SyncPort GetSyncOutPort()
        {
            foreach(var port in SyncPorts)
            {
                if (port.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Output)
                {
                    return port;
                }
            }
            return null;
        }

        public SyncPort GetSyncOutPort(SyncChannelSettings syncChannelSettings)
        {
            foreach (var port in SyncPorts)
            {
                // Both the channel settings, compared through their Equals, and the direction must
                // match. The method returns null when nothing qualifies.
                if ((port.SyncChannelSettings.Equals(syncChannelSettings))
                    && (port.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Output))
                {
                    return port;
                }
            }
            return null;
        }

        public SyncPort GetSyncInPort()
        {
            foreach (var port in SyncPorts)
            {
                if (port.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Input)
                {
                    return port;
                }
            }
            return null;
        }

        public SyncPort GetSyncInPort(SyncChannelSettings syncChannelSettings)
        {
            foreach (var port in SyncPorts)
            {
                if ((port.SyncChannelSettings.Equals(syncChannelSettings))
                    && (port.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Input))
                {
                    return port;
                }
            }
            return null;
        }

        /// <summary>
        /// A new list is built on every call, so callers can modify it without changing the stored
        /// ports.
        /// </summary>
        public IEnumerable<SyncPort> GetSyncOutPorts()
        {
            var outportList = new List<SyncPort>();
            foreach (var port in SyncPorts)
            {
                if (port.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Output)
                {
                    outportList.Add(port);
                }
            }
            return outportList;
        }

        public  IEnumerable<SyncPort> GetSyncInPorts()
        {
            var inportList = new List<SyncPort>();
            foreach (var port in SyncPorts)
            {
                if (port.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Input)
                {
                    inportList.Add(port);
                }
            }
            return inportList;
        }
    }

    /// <summary>
    /// The constructor sets only the source port and the action. The message name, file name,
    /// relative time and time code are left for the sender to fill in.
    /// </summary>
    public class SyncMessageEventArgs : EventArgs
    {
        public SyncPort SourcePort
        {
            get;
            set;
        }
        public EnSyncMessageAction SyncMessageAction
        {
            get;
            set;
        }
        public string MessageName
        {
            get;
            set;
        }
        public string Filename
        {
            get;
            set;
        }
        public long TimeRelative
        {
            get;
            set;
        }
        public int TimeCode
        {
            get;
            set;
        }
        public SyncMessageEventArgs(SyncPort sourcePort, EnSyncMessageAction syncMessageAction)
        {
            SourcePort = sourcePort;
            SyncMessageAction = syncMessageAction;
        }
    }

    public class SyncPort
    {
        public SyncPortID SyncPortID { get; set; }
        public EnPortMultiplicity PortMultiplicity { get; protected set; }
        public SyncChannelSettings SyncChannelSettings { get; set; }
        /// <summary>
        /// Raised on connect and lowered on disconnect and by RemoveOutgoingConnection. Only the
        /// Single capacity check reads it.
        /// </summary>
        private int numberOfConnections;
        public enum EnSyncChannelType
        {
            VideoCommand,
            Stg2100Channel,
            OfflineSweepAnalyzer,
        }

        public enum EnSyncPortType
        {
            Unknown,
            Input,
            Output
        }
        /// <summary>
        /// Raised with this port acting as an output. Each connected input passes the message to
        /// its own owning instrument.
        /// </summary>
        public event Action<SyncMessageEventArgs> EvtOutPortMessage;
        public virtual void OnEvtOutPortMessage(SyncMessageEventArgs obj)
        {
            // Copying the delegate first means the invoked delegate is the one that passed the
            // null check, even if another thread unsubscribes in between.
            Action<SyncMessageEventArgs> handler = EvtOutPortMessage;
            if (handler != null)
            {
                handler(obj);
            }
        }
        /// <summary>
        /// Raised with this port acting as an input. The connected output handles it, so messages
        /// can also travel back upstream.
        /// </summary>
        public event Action<SyncMessageEventArgs> EvtInPortMessage;
        public virtual void OnEvtInPortMessage(SyncMessageEventArgs obj)
        {
            Action<SyncMessageEventArgs> handler = EvtInPortMessage;
            if (handler != null)
            {
                handler(obj);
            }
        }

        public SyncPort(SyncPortID portID, EnPortMultiplicity multiplicity, SyncChannelSettings syncChannelSettings)
        {
            numberOfConnections = 0;
            this.SyncPortID = portID;
            this.PortMultiplicity = multiplicity;
            this.SyncChannelSettings = syncChannelSettings;
        }

        /// <summary>
        /// Capacity is checked first, then equal channel types are required. Direction and channel
        /// settings are not compared.
        /// </summary>
        public Branelor.Tools.ResultTuple CanConnectToSyncOutPort(SyncPort outPort)
        {
            var result = CanConnect();
            if (result.IsOK())
            {
                if (SyncPortID.SyncChannelType == outPort.SyncPortID.SyncChannelType)
                {
                    result = Branelor.Tools.ResultTuple.CreateOkTuple();
                }
                else
                {
                    result = Branelor.Tools.ResultTuple.CreateFailTuple("Cannot connect: Port SyncChannelType do not match");
                }
            }
            return result;
        }

        /// <summary>
        /// Same rule as the data port check, applied to the private counter: Single needs zero
        /// connections, Multiple always passes, and anything else fails.
        /// </summary>
        private Branelor.Tools.ResultTuple CanConnect()
        {
            Branelor.Tools.ResultTuple rt;
            switch (PortMultiplicity)
            {
                case EnPortMultiplicity.Single:
                    if (numberOfConnections == 0)
                    {
                        rt = Branelor.Tools.ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        rt = Branelor.Tools.ResultTuple.CreateFailTuple("Only one connection is allowed");
                    }
                    break;
                case EnPortMultiplicity.Unknown:
                    rt = Branelor.Tools.ResultTuple.CreateFailTuple("Connection not allowed. Port is not initialized");
                    break;
                case EnPortMultiplicity.Multiple:
                    rt = Branelor.Tools.ResultTuple.CreateOkTuple();
                    break;
                default:
                    rt = Branelor.Tools.ResultTuple.CreateFailTuple("Connection not allowed.");
                    break;
            }
            return rt;
        }

        /// <summary>
        /// Runs on the input side. It counts the connection, routes the output's messages to this
        /// port's owner, and has the output subscribe its own handler to this port's messages,
        /// which wires both directions. The instrument and deserialize arguments are not used here.
        /// </summary>
        public void HandleConnectToOutPort(IMultichannelSuiteInstrument inInstrument, SyncPort outPort, bool isFromDeserialize)
        {
            numberOfConnections++;
            outPort.EvtOutPortMessage += HandleEvtOutPortMessage;
            // The handler subscribed here is the one the disconnect method removes from
            // EvtInPortMessage.
            outPort.SubscribeToInPortMessage(this);
        }

        public void HandleDisconnectFromOutPort(SyncPortID outPortID)
        {
            // Looks the output up again from its owner's ports by ID. If nothing matches, the
            // message subscriptions are skipped.
            var outport = outPortID.ParentInstrument.SyncPorts.GetSyncOutPorts().ToList().Find(port => port.SyncPortID.Equals(outPortID));
            if (outport != null)
            {
                outport.EvtOutPortMessage -= HandleEvtOutPortMessage;
                // Connect subscribed the output's handler to this input's messages.
                EvtInPortMessage -= outport.HandleEvtInPortMessage;
            }

            // The count drops even when no matching output was found.
            numberOfConnections--;
        }

        private void SubscribeToInPortMessage(SyncPort syncPort)
        {
            syncPort.EvtInPortMessage += HandleEvtInPortMessage;
        }

        private void HandleEvtInPortMessage(SyncMessageEventArgs obj)
        {
            HandleInPortMessage(obj);
        }

        private void HandleEvtOutPortMessage(SyncMessageEventArgs obj)
        {
            HandleOutPortMessage(obj);
        }

        /// <summary>
        /// The cast throws InvalidCastException when the owning instrument is not an
        /// InstrumentBase.
        /// </summary>
        private void HandleOutPortMessage(SyncMessageEventArgs syncMessageEventArgs)
        {
            ((InstrumentBase)SyncPortID.ParentInstrument).HandleSyncOutportMessage(syncMessageEventArgs);
        }

        private void HandleInPortMessage(SyncMessageEventArgs syncMessageEventArgs)
        {
            ((InstrumentBase)SyncPortID.ParentInstrument).HandleSyncInportMessage(syncMessageEventArgs);
        }

        /// <summary>
        /// Lowers the count without touching any event subscriptions.
        /// </summary>
        public void RemoveOutgoingConnection()
        {
            numberOfConnections--;
        }
    }

    /// <summary>
    /// Defines no equality of its own, so the Equals call in disconnect compares references. Only
    /// the very SyncPortID instance held by the output will match.
    /// </summary>
    public class SyncPortID
    {
        public string Name { get; set; }

        /// <summary>
        /// Excluded from XML, and set only by the full constructor.
        /// </summary>
        [YAXLib.YAXDontSerialize]
        public IMultichannelSuiteInstrument ParentInstrument { get; private set; }
        /// <summary>
        /// The public setter is what lets SynchronizationPorts override the direction given to the
        /// constructor.
        /// </summary>
        public SyncPort.EnSyncPortType SyncPortType { get; set; }
        public SyncPort.EnSyncChannelType SyncChannelType { get; set; }

        public SyncPortID()
        {

        }
        public SyncPortID(IMultichannelSuiteInstrument instr, SyncPort.EnSyncChannelType syncChannelType, SyncPort.EnSyncPortType syncPortType)
        {
            ParentInstrument = instr;
            this.SyncChannelType = syncChannelType;
            this.SyncPortType = syncPortType;
        }
    }
}
