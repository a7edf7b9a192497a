/*
 * Describes one change to an output's stream settings: the settings themselves, the output port
 * that raised the change, and what kind of change it was. ToDebugString reads both the settings
 * and the source port.
 */
using System;

namespace NorneMex.Core.Ports
{
    public class StreamSettingsChangedEventArgs : EventArgs
    {
        public Streams.StreamSettings StreamSettings { get; private set; }

        public EnStreamSettingsChangedAction ChangedAction { get; private set; }

        /// <summary>
        /// Not set by the constructor; it stays null unless assigned afterwards.
        /// </summary>
        public ChannelChangedActionInfo ChannelChangedActionInfo { get; set; }

        public DataOutPort SourcePort { get; set; }

        public StreamSettingsChangedEventArgs(Streams.StreamSettings settings, DataOutPort sourcePort, EnStreamSettingsChangedAction a)
        {
            StreamSettings = settings;
            ChangedAction = a;
            SourcePort = sourcePort;
        }

        public string ToDebugString()
        {
            return $"Streamsettings: {StreamSettings.ToDebugString()}, source port: {SourcePort.ID.ToDebugString()}";
        }
    }
}
