namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// A stretch of data (µs) that an instrument works on: CurrentStart to CurrentStop, and the
    /// trigger that opened it (TriggerStart) and the time it closes (TriggerStop). -1 means not set.
    /// </summary>
    public class WorkingInterval
    {
        public long CurrentStart { get; set; } = -1;
        public long CurrentStop { get; set; } = -1;
        public long TriggerStart { get; set; } = -1;
        public long TriggerStop { get; set; } = -1;
    }
}
