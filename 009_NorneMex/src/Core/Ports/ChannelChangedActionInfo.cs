/*
 * Holds two lists of channel numbers, those added to and those removed from a selection, exactly
 * as its creator passes them in.
 */
using System.Collections.Generic;

namespace NorneMex.Core.Ports
{
    public class ChannelChangedActionInfo
    {
        public List<int> SelectedChannelsAdded { get; private set; }
        public List<int> SelectedChannelsRemoved { get; private set; }

        public ChannelChangedActionInfo(List<int> selectedChannelsAdded, List<int> selectedChannelsRemoved)
        {
            // Stores the caller's list references rather than copies, so later edits to those
            // lists show here; null is accepted unchecked.
            SelectedChannelsAdded = selectedChannelsAdded;
            SelectedChannelsRemoved = selectedChannelsRemoved;
        }
    }
}
