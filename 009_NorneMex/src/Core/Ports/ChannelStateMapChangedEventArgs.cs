using System;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// An instance of this class encapsulates the arguments of a channel state map changed event.
    /// </summary>
    public class ChannelStateMapChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The port that raised the event.
        /// </summary>
        public DataOutPort SourcePort { get; set; }
        /// <summary>
        /// The HWID of the electrode for which the event was raised.
        /// </summary>
        public int HwId { get; set; }
        /// <summary>
        /// Indicates whether the electrode for which the event was raised has been enabled or disabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// All three values can be replaced later through the public setters.
        /// </summary>
        public ChannelStateMapChangedEventArgs(DataOutPort sourcePort, int hwid, bool enabled)
        {
            SourcePort = sourcePort;
            HwId = hwid;
            Enabled = enabled;
        }

        public string ToDebugString()
        {
            // Throws if SourcePort is null.
            return string.Format("ChannelStateMapChangedEvent: source port: {0}, HwId: {1}, Enabled: {2}",
                SourcePort.ID.ToDebugString(), HwId, Enabled);
        }
    }
}
