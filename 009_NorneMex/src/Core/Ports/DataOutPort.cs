using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;
using System;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Output side of a connection. It holds the settings it publishes and one event for each kind
    /// of data; events with no subscribers are dropped without error.
    /// </summary>
    public class DataOutPort : Port, IDataOutPort
    {
        public enum EnCancelReason
        {
            ManualStop,
            HardwareError
        }

        public StreamSettings OutPortStreamSettings { get; set; }

        #region Events

        // Notify about new Datapackets received from the instrument
        public event Action<DataPacketEventArgs> EvtData;


        // Notify when acquisition has finished, with events about the stopreason given.
        // This currently means that the acquisition is finished,
        // by us or remotely
        public event Action<StopPacketEventsArgs> EvtStopPacket;


        // Evenet about actualy acquisition of data in an exploration run
        public event Action<DataEventArgs> EvtExplorerDataPacket;
        /// <summary>
        /// DataInPort does not subscribe to this event, so it is not relayed from block to block by
        /// that class.
        /// </summary>
        public event Action<EventBundlesFromFileEventArgs> EvtExplorerEventBundlesFromFile;

        public event Action<long> EvtExplorerStarted;
        public event Action EvtExplorerFinished;

        // Event about spike timestamps (aggregations)
        public event Action<SpikeTimestampsEventArgs> EvtSpikeTimestamps;

        // Event about heartbeat timestamps (aggregations)
        public event Action<HeartbeatTimestampsEventArgs> EvtHeartbeatTimestamps;

        // Event about event timestamps (aggregations)
        public event Action<EventTimestampsEventArgs> EvtEventTimestamps;

        // Event about trigger timestamps
        public event Action<TriggerTimestampsEventArgs> EvtTriggerTimestamps;

        // event about data segmentation
        public event Action<DataSegmentEventArgs> EvtDataSegments;

        // Event about computed sweep segmentation
        public event Action<DataSweepsEventArgs> EvtDataSweeps;

        // Event about computed dataaverage
        public event Action<DataAverageEventArgs> EvtDataAverage;

        // Event about change of stream settings
        public event Action<StreamSettingsChangedEventArgs> EvtStreamSettingsChanged;

        // event when saving data was canceled inernally
        public event Action<EnCancelReason> EvtDataAcquisitionCanceled;

        // First datapacket in saving data was sent
        public event Action<ProgressEventArgs> EvtFirstData;

        // This data should be used for setting up a progrssbar
        public event Action<ProgressEventArgs> EvtProgress;

        // Update the xAxis to a new position
        public event Action<ExplorerXAxisPositionEventArgs> EvtExplorerXAxisPosition;

        #endregion //Events



        public DataOutPort(PortID portID, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            this.ID = portID;
            this.PortMultiplicity = multiplicity;
            OutPortStreamSettings = streamSettings;
            // streamSettings must not be null, because its stream name is read here.
            Description = streamSettings.StreamID.Name;
        }


        /// <summary>
        /// Nothing here checks the count, so calling this more times than connections were made
        /// drives it below zero.
        /// </summary>
        public void RemoveOutgoingConnection()
        { 
            this.NumberOfConnections--;
        }
        
        #region SendEvents
        // Convenience methods for sending each event.
        public void SendEvtNewData(DataPacketEventArgs args)
        {
            if (EvtData != null) EvtData(args);
        }

        public void SendEvtStopPacket(StopPacketEventsArgs args)
        {
            if (EvtStopPacket != null) EvtStopPacket(args);
        }

        public void SendEvtExplorerDatapacket(DataEventArgs args)
        {
            if (EvtExplorerDataPacket != null) EvtExplorerDataPacket(args);
        }

        public void SendEvtExplorerEventDataFromFile(EventBundlesFromFileEventArgs args)
        {
            if (EvtExplorerEventBundlesFromFile != null)
                EvtExplorerEventBundlesFromFile(args);
        }

        public void SendEvtExplorerStarted(long startTime)
        {
            if (EvtExplorerStarted != null)
                EvtExplorerStarted(startTime);
        }

        public void SendEvtExplorerFinished()
        {
            if (EvtExplorerFinished != null)
                EvtExplorerFinished();
        }

        public void SendEvtNewSpikeTimestamps(SpikeTimestampsEventArgs args)
        {
            if (EvtSpikeTimestamps != null) EvtSpikeTimestamps(args);
        }

        public void SendEvtNewHeartbeatTimestamps(HeartbeatTimestampsEventArgs args)
        {
            if (EvtHeartbeatTimestamps != null) EvtHeartbeatTimestamps(args);
        }

        public void SendEvtNewEventTimestamps(EventTimestampsEventArgs args)
        {
            if (EvtEventTimestamps != null) EvtEventTimestamps(args);
        }

        public void SendEvtNewTriggerTimestamps(TriggerTimestampsEventArgs args)
        {
            if (EvtTriggerTimestamps != null) EvtTriggerTimestamps(args);
        }

        public void SendEvtNewDataSegments(DataSegmentEventArgs args)
        {
            if (EvtDataSegments != null) EvtDataSegments(args);
        }

        public void SendEvtNewDataSweeps(DataSweepsEventArgs args)
        {
            if (EvtDataSweeps != null) EvtDataSweeps(args);
        }

        public void SendEvtNewDataAverage(DataAverageEventArgs args)
        {
            if (EvtDataAverage != null) EvtDataAverage(args);
        }

        public void SendEvtStreamSettingsChanged(StreamSettingsChangedEventArgs args)
        {
            if (EvtStreamSettingsChanged != null) EvtStreamSettingsChanged(args);
        }

        public void SendEvtDataAcquisitionCanceled(EnCancelReason cancelReason)
        {
            EvtDataAcquisitionCanceled?.Invoke(cancelReason);
        }

        public virtual void SendEvtFirstData(ProgressEventArgs obj)
        {
            EvtFirstData?.Invoke(obj);
        }

        public virtual void SendEvtProgress(ProgressEventArgs obj)
        {
            EvtProgress?.Invoke(obj);
        }

        public virtual void SendEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs obj)
        {
            EvtExplorerXAxisPosition?.Invoke(obj);
        }

        #endregion
    }
}
