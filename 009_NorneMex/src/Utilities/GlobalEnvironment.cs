/*
 * Holds process-wide settings: program identity, instance counts, mode flags, theme, trace level,
 * edition and a list of third-party vendor names. Name, version and processor architecture are
 * fixed at construction and the rest are settable; Copy builds a new instance whose vendor list is
 * separate from the source's.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace NorneMex.Utilities
{
    public class GlobalEnvironment
    {
        public string ProgramName { get; }
        public Version ProgramVersion { get; }
        /// <summary>
        /// Read from the current culture on each access, so it follows culture changes.
        /// </summary>
        public string CultureName => System.Globalization.CultureInfo.CurrentCulture.Name;

        public int InstanceIndex { get; set; }
        public int MaxInstanceCount { get; set; }

        public bool DebugMode { get; set; }
        public bool TestMode { get; set; }
        public bool ExperimentalMode { get; set; }
        public bool SimulationMode { get; set; }
        public bool ReplayUntilStop { get; set; }
        public bool GrapheneOffsetCorrection { get; set; }
        public bool MultipleStimulationElectrodes { get; set; }

        public Core.Instruments.Accessories.VisualAppearance.Theme Theme { get; set; }

        public TraceLevel TraceLevel { get; set; }
        public ProcessorArchitecture ProcessorArchitecture { get; }

        public ThirdPartyVendors ThirdPartyVendor { get; set; }

        public EnEdition Edition { get; set; }

        public GlobalEnvironment(string programName, Version programVersion, ProcessorArchitecture processorArchitecture)
        {
            ThirdPartyVendor = new ThirdPartyVendors();
            ProgramName = programName;
            ProgramVersion = programVersion;
            ProcessorArchitecture = processorArchitecture;
            // Edition starts as Standard; the flags start false and the counts zero.
            Edition = EnEdition.Standard;
        }

        public GlobalEnvironment Copy()
        {
            // InstanceIndex is not carried over and is 0 in the copy; Theme is assigned as is,
            // while ThirdPartyVendor gets its own list.
            return new GlobalEnvironment(ProgramName, ProgramVersion, ProcessorArchitecture)
            {
                Edition = Edition,
                MaxInstanceCount = MaxInstanceCount,
                DebugMode = DebugMode,
                TestMode = TestMode,
                ExperimentalMode = ExperimentalMode,
                SimulationMode = SimulationMode,
                ReplayUntilStop = ReplayUntilStop,
                GrapheneOffsetCorrection = GrapheneOffsetCorrection,
                MultipleStimulationElectrodes = MultipleStimulationElectrodes,
                TraceLevel = TraceLevel,
                Theme = Theme,
                ThirdPartyVendor = new ThirdPartyVendors(ThirdPartyVendor)
            };
        }

        public enum EnEdition
        {
            Standard,
            BetaScreen,
            Amperometry
        }

        public class ThirdPartyVendors
        {
            private readonly List<string> vendors;

            public ThirdPartyVendors(ThirdPartyVendors other)
            {
                // GetRange copies the list of names, so adding to either object leaves the other
                // unchanged; other must not be null.
                vendors = other.vendors.GetRange(0, other.vendors.Count);
            }

            public ThirdPartyVendors()
            {
                vendors = new List<string>();
            }

            public void Add(string tpv)
            {
                // Duplicates and null are accepted.
                vendors.Add(tpv);
            }

            /// <summary>
            /// This check and the next use List.Contains, an exact, case-sensitive match against
            /// the stored names.
            /// </summary>
            public bool IsTormera()
            {
                return vendors.Contains("Tormera");
            }

            public bool IsVelvomex()
            {
                return vendors.Contains("Velvomex");
            }
            
            public IReadOnlyList<string> GetVendorList()
            {
                // Returns the live list rather than a snapshot, so later Add calls show through
                // it.
                return vendors;
            }
        }
    }
}
