namespace NorneMex.Core.Streams
{
    /// <summary>
    /// The kind of data a stream carries. YAX writes and reads the member names.
    /// </summary>
    public enum EnStreamType
    {
        AnalogSource,
        DigitalSource,
        BlackrockNeuralSource,
        BlackrockSpikeSource,
        SegmentSource,
        SweepEvent,
        AveragedSweepEvent,
        OnlineStimulusEvent,
        GenericContinuous,
        GenericTriggered,
        CombinedTimestampsAndSegments,
        Raw,
        AnalogContinuous,
        Analog,
        Event,
        Segment
    }
}
