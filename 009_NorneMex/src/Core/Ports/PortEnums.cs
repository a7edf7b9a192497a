namespace NorneMex.Core.Ports
{
    /// <summary>
    /// How many links a port accepts: Single one, Multiple, or Dual (two kinds of source on one
    /// continuous in port). Unknown marks a port that is not initialized.
    /// </summary>
    public enum EnPortMultiplicity
    {
        Unknown,
        Single,
        Multiple,
        Dual
    }

    /// <summary>
    /// What changed on a source port when its stream settings are sent on.
    /// </summary>
    public enum EnStreamSettingsChangedAction
    {
        SettingsChanged,
        MeaLayoutChanged,
        MeaLayoutChangedStart,
        MeaLayoutChangedFinished,
        DacqSettingsChanged,
        ChannelChanged,
        EventChannelChanged,
        ConnectionAdded,
        ConnectionRemoved,
        GainsChanged,
        OffsetCorrectionChanged,
        DetectSearchIntervalsChanged,
        ArrayIndexChanged
    }

    /// <summary>
    /// The command a sync message carries from one instrument's sync port to another's.
    /// </summary>
    public enum EnSyncMessageAction
    {
        Start,
        Stop
    }

    /// <summary>
    /// A port that receives data from out ports.
    /// </summary>
    public interface IDataInPort
    {
    }

    /// <summary>
    /// A port that publishes data to in ports.
    /// </summary>
    public interface IDataOutPort
    {
    }
}
