// Stand-in for the enums of the maker's Branelor.DataStream library, which can't be had here: the member
// names the project's files use. Where two spellings name one thing they share one value; the first
// spelling is the one ToString gives.
namespace Branelor.DataStream
{
    public enum enStreamType
    {
        Undefined = 0,
        ANALOG = 1, Analog = ANALOG,
        Frame = 2,
        EVENT = 3, Event = EVENT, EventStream = EVENT,
        SEGMENT = 4, Segment = SEGMENT,
        TIMESTAMP = 5, TimeStamp = TIMESTAMP
    }

    public enum enAnalogSubType { Electric, Optical, Other, Auxilary, DataStreamContinuous, ExtendedHighResolution, Uint16Stream }

    public enum enEventSubType { Acquisition, DataBased, Alert, SpikeEvent, Trigger, TTL, BRANELOR, LightStimulus, Digital }

    public enum enSegmentSubType
    {
        Unknown = 0, Standard, Spike, Spikes, Sweep, AntiStimRecording,
        Average = 10, SEGMENT_AVERAGE = Average,
        EntityUnits = 11, SEGMENT_LABELED = EntityUnits
    }

    public enum enFrameSubType { Unknown }

    public enum enTimeStampSubType { Unknown }

    /// <summary>How the raw samples are stored; Int32 is plain signed 32-bit.</summary>
    public enum enRawDataType { Int32, UInt16, Converted }

    /// <summary>The physical unit; its name is printed as the unit symbol.</summary>
    public enum enUnit
    {
        None = 0, NONE = None,
        V = 1, Electr_PotentialDifference = V,
        s = 2, Seconds = s
    }
}
