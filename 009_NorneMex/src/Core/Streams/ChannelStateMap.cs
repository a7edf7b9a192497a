/*
 * Keeps a per-channel state for a set of hardware IDs, plus optional headstage records keyed by
 * integer, and turns both into XML through YaxSerialization. Maps are built from ID lists with
 * GenerateMapFromHwIDs or entry by entry with Add, then edited through the selection setters.
 * GenerateMapWithSelection folds another map's states into this one, and the two Compare methods
 * report key differences and selection differences between two maps. Copy and CopyForHardwareIDs
 * create new dictionaries and new headstage records, so editing a copy leaves the source
 * untouched.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.Tools;
using NorneMex.Utilities;
using YAXLib;

namespace NorneMex.Core.Streams
{
    /// <summary>
    /// The ChannelIDs setter is private, so outside code can change its entries but cannot swap the
    /// dictionary; YAX writes each entry as a ChannelState pair with HardwareID and State names.
    /// </summary>
    public class ChannelStateMap
    {
        // Key is hw-id, value is member of enum EnChannelState
        [YAXDictionary(EachPairName = "ChannelState", KeyName = "HardwareID", ValueName = "State")]
        public Dictionary<int, EnChannelState> ChannelIDs { get; private set; }

        /// <summary>
        /// If this element is absent from the XML, deserialization carries on instead of failing.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public Dictionary<int, HeadstageInfo> HeadstageInfos { get; set; }

        public ChannelStateMap()
        {
            ChannelIDs = new Dictionary<int, EnChannelState>();
            HeadstageInfos = new Dictionary<int, HeadstageInfo>();
        }

        /// <summary>
        /// Keeps only the channel entries whose key appears in hwIDs; IDs in hwIDs that this map
        /// lacks are not added. Every headstage entry is copied, whatever hwIDs holds.
        /// </summary>
        public ChannelStateMap CopyForHardwareIDs(List<int> hwIDs)
        {
            ChannelStateMap copy = new ChannelStateMap();

            Dictionary<int, EnChannelState> idSubset = new Dictionary<int, EnChannelState>();
            foreach (var id in ChannelIDs.Keys)
            {
                if (hwIDs.Contains(id))
                {
                    idSubset[id] = ChannelIDs[id];
                }
            }

            copy.ChannelIDs = idSubset;

            // copy.HeadstageInfos is always a new empty dictionary from the constructor, so a null
            // source leaves the copy with an empty one rather than null.
            if (HeadstageInfos != null)
            {
                foreach (var item in HeadstageInfos)
                {
                    copy.HeadstageInfos.Add(item.Key, item.Value.Copy());
                }
            }

            return copy;
        }

        public ChannelStateMap Copy()
        {
            ChannelStateMap copy = new ChannelStateMap();

            Dictionary<int, EnChannelState> idCopies = new Dictionary<int, EnChannelState>();
            foreach (var id in ChannelIDs.Keys)
            {
                idCopies[id] = ChannelIDs[id];
            }

            copy.ChannelIDs = idCopies;

            if (HeadstageInfos != null)
            {
                foreach (var item in HeadstageInfos)
                {
                    copy.HeadstageInfos.Add(item.Key, item.Value.Copy());
                }
            }

            return copy;
        }

        public void Add(int channelID, EnChannelState state)
        {
            // Overwrites an existing entry instead of throwing as Dictionary.Add would.
            ChannelIDs[channelID] = state;
        }

        public void SetChannelSelected(int hwid, bool selected)
        {
            // Adds the ID if it is absent; any other state, such as Disabled or Digital, is
            // replaced.
            ChannelIDs[hwid] = selected ? EnChannelState.Selected : EnChannelState.Unselected;
        }

        public ChannelStateMap SetAllChannelsSelected(bool selected)
        {
            // Taking a snapshot of the keys lets the loop write into the dictionary without
            // enumerating it at the same time. Returning this allows chaining.
            List<int> hwIDs = new List<int>(ChannelIDs.Keys);
            foreach (var hwid in hwIDs)
            {
                ChannelIDs[hwid] = selected ? EnChannelState.Selected : EnChannelState.Unselected;
            }

            return this;
        }
        
        /// <summary>
        /// Merges related portions of the given map into this one
        /// </summary>
        public void GenerateMapWithSelection(ChannelStateMap channelStateMapFromOutPort)
        {
            // Every key of this map must also be in the given map, or its indexer throws
            // KeyNotFoundException; extra keys in the given map are ignored. Per ID: a given
            // Unselected makes this Disabled; this Unselected stays Unselected unless the given
            // state is Disabled; otherwise this takes the given state. Example: this Selected and
            // given Disabled gives Disabled; this Unselected and given Selected stays Unselected.
            List<int> hwIDs = new List<int>(ChannelIDs.Keys);

            foreach (var hwID in hwIDs)
            {
                if (channelStateMapFromOutPort.ChannelIDs[hwID] == EnChannelState.Unselected)
                {
                    ChannelIDs[hwID] = EnChannelState.Disabled;
                }
                else if (ChannelIDs[hwID] == EnChannelState.Unselected)
                {
                    if (channelStateMapFromOutPort.ChannelIDs[hwID] == EnChannelState.Disabled)
                        ChannelIDs[hwID] = EnChannelState.Disabled;
                }
                else
                {
                    ChannelIDs[hwID] = channelStateMapFromOutPort.ChannelIDs[hwID];
                }
            }
        }

        public void GenerateMapFromHwIDs(List<int> allHwIDs, List<int> selectedHwIDs)
        {
            // Clearing first keeps IDs from an earlier call from lingering.
            ChannelIDs.Clear();
            foreach (var hwID in allHwIDs)
            {
                // Add throws ArgumentException if allHwIDs holds the same ID twice.
                ChannelIDs.Add(hwID, EnChannelState.Disabled);
            }

            foreach (var hwID in selectedHwIDs)
            {
                // Selected IDs missing from allHwIDs are still added here as Selected; every other
                // listed ID ends Disabled. Example: all {1,2,3} and selected {2,5} give 1
                // Disabled, 2 Selected, 3 Disabled, 5 Selected.
                ChannelIDs[hwID] = EnChannelState.Selected;
            }
        }

        /// <summary>
        /// Compares key sets only and ignores states. The first list holds IDs only the other map
        /// has, the second IDs only this map has; for this {1,2} and other {2,3} the result is
        /// ([3], [1]).
        /// </summary>
        public (List<int>, List<int>) CompareHwIDs(ChannelStateMap c)
        {
            List<int> myHwIDs = new List<int>(ChannelIDs.Keys);
            List<int> otherHwIDs = new List<int>(c.ChannelIDs.Keys);
            
            List<int> thisNotOther = myHwIDs.Except(otherHwIDs).ToList();
            List<int> otherNotThis = otherHwIDs.Except(myHwIDs).ToList();
            
            return (otherNotThis, thisNotOther);
        }
        
        /// <summary>
        /// Looks only at IDs present in both maps and asks whether each side is Selected; every
        /// other state counts as not selected. The first returned list holds IDs Selected in the
        /// other map but not here, the second IDs Selected here but not in the other, matching the
        /// order of CompareHwIDs. Example: this {1:Selected, 2:Unselected}, other {1:Disabled,
        /// 2:Selected} returns ([2], [1]).
        /// </summary>
        public (List<int>, List<int>) CompareSelectedHwIDs(ChannelStateMap c)
        {
            List<int> hWInOtherNotThis = new List<int>();
            List<int> hWInThisNotOther = new List<int>();

            foreach (var otherItem in c.ChannelIDs)
            {
                // Shared keys are matched by scanning, so the cost grows with the product of the
                // two map sizes.
                foreach (var thisItem in ChannelIDs)
                {
                    if (otherItem.Key == thisItem.Key)
                    {
                        if (otherItem.Value != EnChannelState.Selected && thisItem.Value == EnChannelState.Selected)
                            hWInOtherNotThis.Add(otherItem.Key);

                        if (otherItem.Value == EnChannelState.Selected && thisItem.Value != EnChannelState.Selected)
                            hWInThisNotOther.Add(otherItem.Key);
                    }
                }
            }

            return (hWInThisNotOther, hWInOtherNotThis);
        }

        // Helpers
        public int GetNumberOfChannels()
        {
            return ChannelIDs.Count;
        }

        public int GetNumberOfSelectedChannels()
        {
            int number = 0;

            foreach (var id in ChannelIDs)
            {
                // Only Selected counts; Digital and all other states are skipped.
                if (id.Value == EnChannelState.Selected)
                    number++;
            }

            return number;
        }

        public List<int> GetSelectedChannelIDs()
        {
            List<int> result = new List<int>();
            foreach (var id in ChannelIDs)
            {
                if (id.Value == EnChannelState.Selected)
                    result.Add(id.Key);
            }

            return result;
        }
        
        // Access
        public string GetXmlString()
        {
            // Serializes the whole map, headstage records included, in YAX's format.
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        /// The parameterless constructor leaves the serial null and both indexes zero.
        /// </summary>
        public class HeadstageInfo
        {
            public string HeadstageSerialNumber { get; set; }
            public int HeadstageConnectorIndex { get; set; }
            public int ConsecutiveHeadstageIndex { get; set; }

            public HeadstageInfo()
            {
            }

            public HeadstageInfo(string serial, int connectorIndex, int consecutiveIndex)
            {
                HeadstageSerialNumber = serial;
                HeadstageConnectorIndex = connectorIndex;
                ConsecutiveHeadstageIndex = consecutiveIndex;
            }

            public HeadstageInfo Copy()
            {
                // Strings are immutable, so sharing the serial keeps the copy independent.
                return new HeadstageInfo(HeadstageSerialNumber, HeadstageConnectorIndex, ConsecutiveHeadstageIndex);
            }
        }

        /// <summary>
        /// Reports YAX errors through the returned result instead of throwing; channelState stays
        /// null when parsing fails.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out ChannelStateMap channelState)
        {
            return YaxSerialization.FromXmlString(xmlString, out channelState);
        }

        /// <summary>
        /// Only Selected is counted by the helpers and compared by CompareSelectedHwIDs, while
        /// GenerateMapWithSelection gives Unselected and Disabled their own rules.
        /// </summary>
        public enum EnChannelState
        {
            Unknown,
            Disabled,
            Selected,
            Unselected,
            Digital
        }
    }
}
