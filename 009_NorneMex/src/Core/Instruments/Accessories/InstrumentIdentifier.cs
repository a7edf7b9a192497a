using System;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Identifies one instrument instance: unique name, display name, instance number and Guid.
    /// Two identifiers are equal when all four are equal.
    /// </summary>
    public class InstrumentIdentifier
    {
        public string UniqueName { get; set; }
        public string DisplayName { get; set; }
        public int Instance { get; set; }
        public Guid Guid { get; set; }

        public InstrumentIdentifier()
        {
        }

        public InstrumentIdentifier(string uniqueName, string displayName, int instance, Guid guid)
        {
            UniqueName = uniqueName;
            DisplayName = displayName;
            Instance = instance;
            Guid = guid;
        }

        public InstrumentIdentifier Copy()
        {
            return new InstrumentIdentifier(UniqueName, DisplayName, Instance, Guid);
        }

        public override bool Equals(object obj)
        {
            return obj is InstrumentIdentifier other && UniqueName == other.UniqueName && DisplayName == other.DisplayName
                   && Instance == other.Instance && Guid == other.Guid;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(UniqueName, DisplayName, Instance, Guid);
        }
    }

    public static class VisualAppearance
    {
        /// <summary>
        /// The colour theme of the user interface.
        /// </summary>
        public enum Theme
        {
            Light,
            Dark
        }
    }
}
