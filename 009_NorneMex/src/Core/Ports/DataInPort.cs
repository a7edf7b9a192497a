/*
 * Receives the stream of an upstream DataOutPort and passes its events to the parent instrument,
 * treated as a DataProcessingInstrument. Connecting does four things: it raises the connection
 * count, stores a copy of the out port's StreamSettings, subscribes handlers to the out port's
 * events, and runs the settings-change path with ConnectionAdded. A settings change replaces the
 * stored copy that has the same stream Guid and stamps the device ID onto every out port of the
 * parent. It then calls the instrument and, if the instrument reports modified ports, republishes
 * the settings downstream. Disconnecting removes the copy found by origin port ID, reports
 * ConnectionRemoved and unsubscribes the handlers.
 */
using System;
using System.Collections.Generic;
using Branelor.DeviceTools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using NorneMex.Utilities;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Keeps one StreamSettings copy per connected out port. Entries are found by stream Guid when
    /// settings change and by origin port ID on disconnect.
    /// </summary>
    public class DataInPort : InputPort, IDataInPort
    {
        // DataInPorts working on the MEA's should only have one StreamSettings object to work with per port connection. This might change
        // if we have instruments which support multiple connections to multiple MEA's.
        public List<NorneMex.Core.Streams.StreamSettings> InPortStreamSettings { get; set; }

        /// <summary>
        /// The settings list starts empty; only CopyStreamSettingsFromOutPort adds entries and only
        /// RemoveStreamSettingsForOutPort takes them out.
        /// </summary>
        public DataInPort(PortID portID, EnPortMultiplicity multiplicity)
        {
            InPortStreamSettings = new List<NorneMex.Core.Streams.StreamSettings>();

            this.ID = portID;
            this.PortMultiplicity = multiplicity;
        }

        /// <summary>
        /// Connect the InPort of our instrument with an OutPort.
        /// The StreamSettings of the OutPort connected to the InPort are copied (see below)
        /// and subscribed to. The events of the outPort are processed in the 
        /// outPort_Evt... methods.
        /// </summary>
        /// <param name="inInstrument"></param>
        /// <param name="outPort"></param>
        /// <param name="isFromDeserialize"></param>
        public override void HandleConnectToOutPort(IMultichannelSuiteInstrument inInstrument, DataOutPort outPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // The count rises even when the out port has no settings, while
            // HandleDisconnectFromOutPort lowers it only when a stored entry is removed.
            this.NumberOfConnections++;
            // Without settings nothing is stored, and the ConnectionAdded handling below finds no
            // entry to replace.
            if (outPort.OutPortStreamSettings != null)
                CopyStreamSettingsFromOutPort(outPort, inInstrument);
            // These subscriptions must match the removals in HandleDisconnectFromOutPort. An event
            // added here but not removed there keeps this port receiving from the out port after
            // disconnect.
            outPort.EvtData += outPort_EvtData;
            outPort.EvtStopPacket += outPort_EvtStopPacket;
            outPort.EvtExplorerDataPacket += outPort_EvtExplorerDataPacket;
            outPort.EvtExplorerStarted += outPort_EvtExplorerStarted;
            outPort.EvtExplorerFinished += outPort_EvtExplorerFinished;
            outPort.EvtSpikeTimestamps += outPort_EvtSpikeTimestamps;
            outPort.EvtHeartbeatTimestamps += outPort_EvtHeartbeatTimestamps;
            outPort.EvtEventTimestamps += outPort_EvtEventTimestamps;
            outPort.EvtDataSegments += outPort_EvtSegment;
            outPort.EvtDataSweeps += outPort_EvtSweeps;
            outPort.EvtDataAverage += outPort_EvtAverage;
            outPort.EvtStreamSettingsChanged += outPort_EvtStreamSettingsChanged;
            outPort.EvtDataAcquisitionCanceled += outPort_EvtDataAcquisitionCanceled;
            outPort.EvtFirstData += outPort_EvtFirstData;
            outPort.EvtProgress += outPort_EvtProgress;
            outPort.EvtExplorerXAxisPosition += outPort_EvtExplorerXAxisPosition;
            outPort.EvtTriggerTimestamps += outPort_EvtTriggerTimestamps;
            // ConnectionAdded goes through the same handler as upstream changes. The entry just
            // added is replaced by a fresh copy, the device ID is stamped onto the out ports, and
            // the instrument is called with isFromDeserialize passed through.
            var sa = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ConnectionAdded);
            this.HandleStreamSettingsChanged(sa, EnStreamSettingsChangedAction.ConnectionAdded, isFromDeserialize, deviceID);
        }

        /// <summary>
        /// The explorer handlers use a direct cast, so a parent that is not a
        /// DataProcessingInstrument raises InvalidCastException here. Handlers that use "as" fail
        /// with a null reference instead.
        /// </summary>
        private void outPort_EvtExplorerDataPacket(DataEventArgs obj)
        {
            ((DataProcessingInstrument)this.ID.ParentInstrument).OnEvtExplorerData(obj);
        }

        private void outPort_EvtExplorerStarted(long startTime)
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerStarted(startTime);
        }

        private void outPort_EvtExplorerFinished()
        {
            ((DataProcessingInstrument)ID.ParentInstrument).OnEvtExplorerFinished();
        }

        /// <summary>
        /// Cancellation goes to the instrument first and then out of every out port of the parent.
        /// Each in port downstream receives it in its own copy of this handler, so it travels along
        /// the whole chain.
        /// </summary>
        private void outPort_EvtDataAcquisitionCanceled(DataOutPort.EnCancelReason cancelReason)
        {
            // forward event to dataprocessinginstrument 
            ((DataProcessingInstrument)ID.ParentInstrument).HandleDataAcquisitionCanceled(cancelReason);

            // forward event to all out port
            foreach (DataOutPort port in ID.ParentInstrument.Ports.GetDataOutPorts())
            {
                port.SendEvtDataAcquisitionCanceled(cancelReason);
            }
        }

        /// <summary>
        /// StreamSettings changed somewhere - maybe even on this instrument itself.
        /// For the relevant changes the stored StreamSettings of the source port are replaced by a copy
        /// of the changed settings. The instrument is notified and, if it modified its ports, the
        /// settings are published on our DataOutPorts again.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="changedAction"></param>
        /// <param name="isFromDeserialize"></param>
        /// <param name="deviceID"></param>
        private void HandleStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, bool isFromDeserialize, DeviceID deviceID)
        {
            // This switch only refreshes the stored copy. Actions it doesn't list, such as
            // ConnectionRemoved or ArrayIndexChanged, skip the refresh but still reach the
            // device-ID stamping and the instrument callback below.
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.SettingsChanged:
                case EnStreamSettingsChangedAction.MeaLayoutChanged:
                case EnStreamSettingsChangedAction.DacqSettingsChanged:
                case EnStreamSettingsChangedAction.ChannelChanged: //for channel change take old configuration and look up what has changed 
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.GainsChanged:
                case EnStreamSettingsChangedAction.OffsetCorrectionChanged:
                case EnStreamSettingsChangedAction.DetectSearchIntervalsChanged:
                    //look up old configuration and copy calculated stuff
                    int useIndex = InPortStreamSettings.FindIndex((settings) => settings.StreamID.Guid.Equals(args.StreamSettings?.StreamID.Guid));
                    // If no entry matches, the replacement is skipped but the rest of the method
                    // still runs. This happens when args.StreamSettings is null, because ?. then
                    // gives a null Guid? that equals no stored Guid.
                    if (useIndex < 0)
                    {
                        break;
                    }

                    // The old channel map must be compared before the copy below overwrites it.
                    // The pair of differences is put into args, so the instrument receives it in
                    // HandleInPortStreamSettingsChanged.
                    if (changedAction == EnStreamSettingsChangedAction.ChannelChanged)
                    {
                        var changed = InPortStreamSettings[useIndex].ChannelStateMap.CompareSelectedHwIDs(args.StreamSettings.ChannelStateMap);
                        args.ChannelChangedActionInfo = new ChannelChangedActionInfo(changed.Item1, changed.Item2);
                    }
                    // The stored entry becomes a new copy built for this port from the incoming
                    // settings. The incoming object itself is never kept.
                    InPortStreamSettings[useIndex] = args.StreamSettings.CopyForNewPort(this, args.SourcePort, this.ID.ParentInstrument, args.SourcePort.OutPortStreamSettings);
                    break;
                default:
                    //default case does nothing special
                    break;
            }

            // pass the device id through on out port level
            foreach (DataOutPort outPort in ID.ParentInstrument.Ports.GetDataOutPorts())
            {
                // This runs for every action, including those the switch skipped. On disconnect
                // deviceID is null, so every out port's DeviceID is set to null.
                outPort.OutPortStreamSettings.DeviceID = deviceID;
            }

            // Always callback to instrument implementation
            bool inPortsModified;
            (ID.ParentInstrument as DataProcessingInstrument).HandleInPortStreamSettingsChanged(args, changedAction, out inPortsModified, isFromDeserialize, deviceID);

            // send the out port settings on if the instrument modified them
            if (inPortsModified)
            {
                // The instrument reports through its out flag whether it changed its ports. When
                // the flag is false nothing is republished, and downstream instruments keep their
                // earlier settings.
                foreach (DataOutPort outPort in ID.ParentInstrument.Ports.GetDataOutPorts())
                {
                    // The listed actions go downstream unchanged; every other action is sent as
                    // SettingsChanged. For example, an incoming ChannelChanged leaves as
                    // SettingsChanged, so the next in port skips its channel comparison and only
                    // replaces its copy.
                    switch (changedAction)
                    {
                        case EnStreamSettingsChangedAction.MeaLayoutChangedStart:
                        case EnStreamSettingsChangedAction.MeaLayoutChangedFinished:
                        case EnStreamSettingsChangedAction.ArrayIndexChanged:
                        case EnStreamSettingsChangedAction.GainsChanged:
                        case EnStreamSettingsChangedAction.ConnectionRemoved:
                        case EnStreamSettingsChangedAction.ConnectionAdded:
                        case EnStreamSettingsChangedAction.OffsetCorrectionChanged:
                            outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, changedAction));
                            break;
                        default:
                            outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.SettingsChanged));
                            break;
                    } 
                }
            }
        }

        /// <summary>
        /// The trigger's optional Guid is built only when Info holds at least one element.
        /// Otherwise it stays null in the TriggerEventArgs passed to the instrument.
        /// </summary>
        private void outPort_EvtTriggerTimestamps(TriggerTimestampsEventArgs obj)
        {
            Guid? guid = null;

            if (obj?.Event?.Info?.Length > 0)
            {
                guid = GuidConverter.GuidFromIntArray(obj.Event.Info);
            }

            var newargs = new TriggerEventArgs(obj.Event.TimeStamp, obj.StreamID, obj.Event.EventID, guid);
            ((DataProcessingInstrument)this.ID.ParentInstrument).OnEvtTriggerEvent(newargs);
        }

        private void outPort_EvtStreamSettingsChanged(StreamSettingsChangedEventArgs obj)
        {
            // Changes raised by an upstream port are never treated as deserialization. The device
            // ID comes from the source port's current settings.
            HandleStreamSettingsChanged(obj, obj.ChangedAction, false, obj.SourcePort.OutPortStreamSettings.DeviceID);
        }

        /// <summary>
        /// The data, timestamp, segment, sweep, average and progress handlers below forward their
        /// arguments unchanged to the instrument.
        /// </summary>
        private void outPort_EvtData(DataPacketEventArgs obj)
        {
            (this.ID.ParentInstrument as DataProcessingInstrument).OnEvtData(obj);
        }

        private void outPort_EvtStopPacket(StopPacketEventsArgs obj)
        {
            (this.ID.ParentInstrument as DataProcessingInstrument).OnEvtStopPacket(obj);
        }

        private void outPort_EvtSpikeTimestamps(SpikeTimestampsEventArgs obj)
        {
            (this.ID.ParentInstrument as DataProcessingInstrument).OnEvtSpikeTimestamps(obj);
        }

        private void outPort_EvtHeartbeatTimestamps(HeartbeatTimestampsEventArgs obj)
        {
            (this.ID.ParentInstrument as DataProcessingInstrument).OnEvtHeartbeatTimestamps(obj);
        }

        private void outPort_EvtEventTimestamps(EventTimestampsEventArgs obj)
        {
            (this.ID.ParentInstrument as DataProcessingInstrument).OnEvtTimestamps(obj);
        }

        private void outPort_EvtSegment(DataSegmentEventArgs obj)
        {
            (ID.ParentInstrument as DataProcessingInstrument).OnEvtDataSegment(obj);
        }

        private void outPort_EvtSweeps(DataSweepsEventArgs obj)
        {
            (ID.ParentInstrument as DataProcessingInstrument).OnEvtDataSweeps(obj);
        }

        private void outPort_EvtAverage(DataAverageEventArgs obj)
        {
            (ID.ParentInstrument as DataProcessingInstrument).OnEvtDataAverage(obj);
        }

        private void outPort_EvtFirstData(ProgressEventArgs obj)
        {
            (ID.ParentInstrument as DataProcessingInstrument).OnEvtFirstData(obj);
        }

        private void outPort_EvtProgress(ProgressEventArgs obj)
        {
            (ID.ParentInstrument as DataProcessingInstrument).OnEvtProgress(obj);
        }

        private void outPort_EvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs obj)
        {
            (ID.ParentInstrument as DataProcessingInstrument).OnEvtExplorerXAxisPosition(obj);
        }

        public override void HandleDisconnectFromOutPort(PortID outPort)
        {
            // Nothing happens unless a stored entry for this out port exists. Without one, the
            // count stays, no ConnectionRemoved is sent and the handlers stay subscribed.
            if (this.RemoveStreamSettingsForOutPort(outPort))
            {
                this.NumberOfConnections--;
                // The out port is found in its own instrument's port list by ID equality, so it
                // must still be registered there when this runs.
                DataOutPort port = outPort.ParentInstrument.Ports.GetDataOutPorts().Find((port1) => port1.ID.Equals(outPort));
                var sa = new StreamSettingsChangedEventArgs(port.OutPortStreamSettings, port, EnStreamSettingsChangedAction.ConnectionRemoved);
                // ConnectionRemoved is not in the refresh switch, so only the device-ID clearing
                // and the instrument callback run. The instrument already learned of the removed
                // entry through HandleRemovedDataInPortConnection.
                this.HandleStreamSettingsChanged(sa, EnStreamSettingsChangedAction.ConnectionRemoved, false, null);

                // Unsubscribing comes after the notification, so the handlers are still attached
                // while the instrument reacts to the removal.
                port.EvtData -= outPort_EvtData;
                port.EvtStopPacket -= outPort_EvtStopPacket;
                port.EvtExplorerDataPacket -= outPort_EvtExplorerDataPacket;
                port.EvtExplorerStarted -= outPort_EvtExplorerStarted;
                port.EvtExplorerFinished -= outPort_EvtExplorerFinished;
                port.EvtSpikeTimestamps -= outPort_EvtSpikeTimestamps;
                port.EvtHeartbeatTimestamps -= outPort_EvtHeartbeatTimestamps;
                port.EvtEventTimestamps -= outPort_EvtEventTimestamps;
                port.EvtDataSegments -= outPort_EvtSegment;
                port.EvtDataSweeps -= outPort_EvtSweeps;
                port.EvtDataAverage -= outPort_EvtAverage;
                port.EvtStreamSettingsChanged -= outPort_EvtStreamSettingsChanged;
                port.EvtDataAcquisitionCanceled -= outPort_EvtDataAcquisitionCanceled;
                port.EvtFirstData -= outPort_EvtFirstData;
                port.EvtProgress -= outPort_EvtProgress;
                port.EvtExplorerXAxisPosition -= outPort_EvtExplorerXAxisPosition;
                port.EvtTriggerTimestamps -= outPort_EvtTriggerTimestamps;
            }
        }

        /// <summary>
        /// Remove a subscribed stream settings for a port
        /// </summary>
        /// <param name="outPort"></param>
        /// <returns></returns>
        private bool RemoveStreamSettingsForOutPort(PortID outPort)
        {
            // Find returns only the first entry whose origin matches, so each call removes at most
            // one entry.
            StreamSettings streamSettingsToRemove = InPortStreamSettings.Find((settings) => settings.OriginPortID.Equals(outPort));

            if (streamSettingsToRemove != null)
            {
                // The entry is removed before the instrument is told, so the instrument sees
                // InPortStreamSettings without it.
                InPortStreamSettings.Remove(streamSettingsToRemove);
                (ID.ParentInstrument as DataProcessingInstrument).HandleRemovedDataInPortConnection(streamSettingsToRemove);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Retrieve the OutPort's stream settings for the destination instrument and for all blocks
        /// ahead of this one 
        /// </summary>
        /// <param name="outPort"></param>
        private void CopyStreamSettingsFromOutPort(DataOutPort outPort, IMultichannelSuiteInstrument inInstrument)
        {
            // The copy is made for the connecting instrument passed in, not for
            // ID.ParentInstrument, which the change handler uses when it replaces entries.
            StreamSettings copiedSetting = outPort.OutPortStreamSettings.CopyForNewPort(this, outPort, inInstrument, outPort.OutPortStreamSettings);

            // The entry is added before the instrument is notified, so
            // HandleAddedDataInPortConnection finds it in InPortStreamSettings.
            InPortStreamSettings.Add(copiedSetting);
            (ID.ParentInstrument as DataProcessingInstrument).HandleAddedDataInPortConnection(copiedSetting);
        }
    }
}
