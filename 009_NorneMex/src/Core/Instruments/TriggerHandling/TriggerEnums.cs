namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// What starts or stops a recording or opens a trigger window.
    /// </summary>
    public enum EnTriggerType
    {
        EventStart,
        EventStartStop,
        EventDuration,
        EventSweep,
        EventStop,
        TimerStart,
        TimerStop
    }

    /// <summary>
    /// How a trigger configuration works: by hand, on events, by timer, or not at all.
    /// </summary>
    public enum EnTriggerMode
    {
        Manual,
        Event,
        Timer,
        Off
    }
}
