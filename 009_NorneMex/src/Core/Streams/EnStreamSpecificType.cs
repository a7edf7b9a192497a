namespace NorneMex.Core.Streams
{
    /// <summary>
    /// The specific kind of data inside a stream of a given EnStreamType. YAX writes and reads the
    /// member names.
    /// </summary>
    public enum EnStreamSpecificType
    {
        DontCare,
        Electrode,
        Analog,
        Gyroscope,
        Acceleration,
        OptoStim,
        Digital,
        Quality,
        TbsiQuality,
        Sideband,
        ScuSidebandData,
        FirstProcessFirstChannelDetector,
        FirstProcessCrossChannelCrossingDetector,
        AccumulatedTimestamps,
        ChannelHeartbeatTimestamps,
        Cutouts,
        RawTimeEvent,
        TimeEventAveraged,
        BRANELORHistory,
        BRANELORNetworkSpike,
        BRANELORNetworkBurstCh,
        ThresholdCrossings,
        StimulationCurrent,
        BranelorActiveMap,
        BranelorLocalField,
        NetworkBurstRef1,
        NILM,
        PCADim,
        PCASubStream,
        PCAWFrms,
        PCAWaveform,
        ElectricActiveMea,
        ElectricStimAdjustedMea,
        ElectricStimAdjustedMeaFromExperimenter
    }
}
