/*
 * Defines trigger input ports that take data from outputs and forward those outputs' events to the
 * owning processing instrument. TriggerInPort keeps one copy of stream settings per connected
 * output, and it wires the output's trigger, explorer, stop, progress and settings events on
 * connect and removes them on disconnect. Every settings change, whether from connecting,
 * disconnecting or the output itself, goes through HandleStreamSettingsChanged. That method
 * updates the stored copy, writes the device ID onto this instrument's outputs, lets the
 * instrument react, and may pass the change on to every output. TriggeredDataInPort only forwards
 * its arguments to DataInPort.
 */
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using Branelor.DeviceTools;
using System.Collections.Generic;

namespace NorneMex.Core.Ports
{
    class TriggeredDataInPort : DataInPort
    {
        public TriggeredDataInPort(PortID portID, EnPortMultiplicity multiplicity) : base(portID, multiplicity)
        {

        }
    }

    public class TriggerInPort : InputPort, IDataInPort
    {
        /// <summary>
        /// Holds one copy per connected output. Disconnect finds the entry to remove by its origin
        /// port.
        /// </summary>
        public List<Streams.StreamSettings> InPortStreamSettings { get; set; }
        public TriggerInPort(PortID portID, EnPortMultiplicity multiplicity)
        {
            this.InPortStreamSettings = new List<Streams.StreamSettings>();
            ID = portID;
            PortMultiplicity = multiplicity;
        }

        /// <summary>
        /// The settings copy is stored before ConnectionAdded is handled, so the instrument can
        /// already see the new stream. ConnectionAdded is not one of the replacing actions, so that
        /// copy is kept as added.
        /// </summary>
        public override void HandleConnectToOutPort(IMultichannelSuiteInstrument inInstrument, DataOutPort outPort, bool isFromDeserialize, DeviceID deviceID)
        {
            NumberOfConnections++;
            // Without output settings no copy is stored, but the events are still wired and the
            // change is still handled.
            if (outPort.OutPortStreamSettings != null)
            {
                CopyStreamSettingsFromOutPort(outPort, inInstrument);
            }

            outPort.EvtTriggerTimestamps += outPort_EvtTriggerTimestamps;
            outPort.EvtStopPacket += outPort_EvtStopPacket;
            outPort.EvtExplorerDataPacket += outPort_EvtExplorerDataPacket;
            outPort.EvtExplorerStarted += outPort_EvtExplorerStarted;
            outPort.EvtExplorerFinished += outPort_EvtExplorerFinished;
            outPort.EvtProgress += OnOutPortEvtProgress;
            outPort.EvtStreamSettingsChanged += OnOutPortEvtStreamSettingsChanged;
            outPort.EvtExplorerEventBundlesFromFile += OnOutPortEvtExplorerEventBundlesFromFile;

            var args = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ConnectionAdded);
            HandleStreamSettingsChanged(args, EnStreamSettingsChangedAction.ConnectionAdded, isFromDeserialize, deviceID);
        }

        private void outPort_EvtExplorerDataPacket(DataEventArgs obj)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerData(obj);
        }

        private void outPort_EvtExplorerStarted(long startTime)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerStarted(startTime);
        }

        private void outPort_EvtExplorerFinished()
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerFinished();
        }

        private void outPort_EvtStopPacket(StopPacketEventsArgs obj)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtStopPacket(obj);
        }

        /// <summary>
        /// Steps run in reverse order of connect: the count and stored copy go first, then the
        /// instrument is told of ConnectionRemoved with the output's current settings, and the
        /// handlers are removed last. The output is located again through PortID equality among its
        /// owner's data outputs. The null deviceID passed here is written onto every output of this
        /// instrument.
        /// </summary>
        public override void HandleDisconnectFromOutPort(PortID outPortID)
        {
            NumberOfConnections--;
            RemoveStreamSettingsForOutPort(outPortID);

            DataOutPort outPort = outPortID.ParentInstrument.Ports.GetDataOutPorts().Find(port => port.ID.Equals(outPortID));

            var args = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ConnectionRemoved);
            HandleStreamSettingsChanged(args, EnStreamSettingsChangedAction.ConnectionRemoved, false, null);

            outPort.EvtTriggerTimestamps -= outPort_EvtTriggerTimestamps;
            outPort.EvtExplorerDataPacket -= outPort_EvtExplorerDataPacket;
            outPort.EvtExplorerStarted -= outPort_EvtExplorerStarted;
            outPort.EvtExplorerFinished -= outPort_EvtExplorerFinished;
            outPort.EvtStopPacket -= outPort_EvtStopPacket;
            outPort.EvtProgress -= OnOutPortEvtProgress;
            outPort.EvtStreamSettingsChanged -= OnOutPortEvtStreamSettingsChanged;
            outPort.EvtExplorerEventBundlesFromFile -= OnOutPortEvtExplorerEventBundlesFromFile;
        }

        /// <summary>
        /// For the listed changes, the stored copy whose stream Guid matches is replaced; without
        /// a match nothing is replaced.
        /// </summary>
        private void HandleStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, bool isFromDeserialize, DeviceID deviceID)
        {
            // Only these five actions replace a stored copy. Any other action leaves the list
            // unchanged and moves straight on to the device ID and instrument steps.
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.SettingsChanged:
                case EnStreamSettingsChangedAction.MeaLayoutChanged:
                case EnStreamSettingsChangedAction.EventChannelChanged:
                case EnStreamSettingsChangedAction.GainsChanged:
                case EnStreamSettingsChangedAction.OffsetCorrectionChanged:
                    {
                        // When the event carries no settings, the ?. yields a null Guid, the
                        // comparison fails and nothing is replaced.
                        var index = InPortStreamSettings.FindIndex(settings => settings.StreamID.Guid.Equals(args.StreamSettings?.StreamID.Guid));
                        if (index < 0)
                        {
                            break;
                        }
                        // The entry is rebuilt from the event's settings together with this port,
                        // the sending port and this instrument, and it is written back in place so
                        // the list order is kept.
                        InPortStreamSettings[index] = args.StreamSettings.CopyForNewPort(this, args.SourcePort, ID.ParentInstrument, args.SourcePort.OutPortStreamSettings);

                        break;
                    }
            }

            // Runs for every action, including ones that replaced nothing.
            foreach (DataOutPort port in ID.ParentInstrument.Ports.GetDataOutPorts())
            {
                port.OutPortStreamSettings.DeviceID = deviceID;
            }

            bool notifyOutPorts;
            ((DataProcessingInstrument)ID.ParentInstrument).HandleTriggerInPortStreamSettingsChanged(args, changedAction, out notifyOutPorts, isFromDeserialize, deviceID);
            if (notifyOutPorts)
            {
                foreach (DataOutPort port in ID.ParentInstrument.Ports.GetDataOutPorts())
                {
                    // These five actions are passed on unchanged, and any other, such as
                    // ConnectionAdded or MeaLayoutChanged, goes out as SettingsChanged. Each event
                    // carries that output's own settings, not the incoming ones.
                    switch (changedAction)
                    {
                        case EnStreamSettingsChangedAction.ArrayIndexChanged:
                        case EnStreamSettingsChangedAction.MeaLayoutChangedStart:
                        case EnStreamSettingsChangedAction.MeaLayoutChangedFinished:
                        case EnStreamSettingsChangedAction.GainsChanged:
                        case EnStreamSettingsChangedAction.OffsetCorrectionChanged:
                            {
                                port.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(port.OutPortStreamSettings, port, changedAction));
                                continue;
                            }
                        default:
                            {
                                port.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(port.OutPortStreamSettings, port, EnStreamSettingsChangedAction.SettingsChanged));
                                continue;
                            }
                    }
                }
            }
        }

        private void outPort_EvtTriggerTimestamps(TriggerTimestampsEventArgs obj)
        {
            // Keeps the event's timestamp, stream ID and event ID, and leaves the last argument
            // null.
            var res = new TriggerEventArgs(obj.Event.TimeStamp, obj.StreamID, obj.Event.EventID, null);
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtTriggerEvent(res);
        }

        private void OnOutPortEvtProgress(ProgressEventArgs obj)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtProgress(obj);
        }

        private void OnOutPortEvtStreamSettingsChanged(StreamSettingsChangedEventArgs obj)
        {
            // The device ID comes from the sending output's current settings.
            HandleStreamSettingsChanged(obj, obj.ChangedAction, false, obj.SourcePort.OutPortStreamSettings.DeviceID);
        }

        /// <summary>
        /// The ?. skips only a null parent. A parent of any other type makes the cast throw.
        /// </summary>
        private void OnOutPortEvtExplorerEventBundlesFromFile(EventBundlesFromFileEventArgs obj)
        {
            ((DataAndEventProcessingInstrument)this.ID.ParentInstrument)?.OnEvtExplorerEventDataFromFile(obj);
        }


        /// <summary>
        /// Removes the first copy whose origin equals the given ID under PortID equality, so an ID
        /// without a parent never matches.
        /// </summary>
        private void RemoveStreamSettingsForOutPort(PortID outPort)
        {
            var settings = InPortStreamSettings.Find(port => port.OriginPortID.Equals(outPort));
            InPortStreamSettings.Remove(settings);
        }

        /// <summary>
        /// The copy is built from the output's own settings and bound to this port, that output and
        /// the receiving instrument.
        /// </summary>
        private void CopyStreamSettingsFromOutPort(DataOutPort outPort, Instruments.Contracts.IMultichannelSuiteInstrument inInstrument)
        {
            var settings = outPort.OutPortStreamSettings.CopyForNewPort(this, outPort, inInstrument, outPort.OutPortStreamSettings);
            InPortStreamSettings.Add(settings);
        }
    }
}
