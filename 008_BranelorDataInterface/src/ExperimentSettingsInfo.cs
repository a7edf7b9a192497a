/*
 * Collects InstrumentInfo entries in insertion order and answers queries over them. It returns the
 * unique and display name pairs, and the data-source info of the first instrument flagged as data
 * source.
 */
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataInterface {
    public class ExperimentSettingsInfo {
        private List<InstrumentInfo> InstrumentSettingsInfos { get; set; }

        public ExperimentSettingsInfo() {
            InstrumentSettingsInfos = new List<InstrumentInfo>();
        }

        /// <summary>
        /// Shares the other instance's list object rather than copying it, so instruments added
        /// through either instance appear in both.
        /// </summary>
        public ExperimentSettingsInfo(ExperimentSettingsInfo esi) {
            InstrumentSettingsInfos = esi.InstrumentSettingsInfos;
        }

        public void AddInstrumentSettingsInfo(InstrumentInfo isi) {
            InstrumentSettingsInfos.Add(isi);
        }

        public List<(string, string)> GetInstrumentNames() {
            List<(string, string)> names = new List<(string, string)>();
            foreach (var i in InstrumentSettingsInfos) {
                names.Add((i.UniqueName, i.DisplayName));
            }
            return names;
        }

        /// <summary>
        /// A struct, so AddInstrumentSettingsInfo stores a copy. Changing the caller's variable
        /// afterwards does not alter the stored entry.
        /// </summary>
        public struct InstrumentInfo {
            public string UniqueName { get; set; }
            public string DisplayName { get; set; }
            public int Instance { get; set; }
            public string UserDefinedName { get; set; }
            /// <summary>
            /// Indicates whether the selected instrument is declared as master device for the experiment
            /// </summary>
            public bool IsDataSource { get; set; }
            public DataSourceInfo DataSourceInfo { get; set; }
            public DataAcquisitionSettingsInfo DataAcquisitionSettingsInfo { get; set; }
        }

        public struct DataSourceInfo {
            public string DeviceName { get; set; }
            public string SerialNumber { get; set; }
            public decimal SampleRateElectrodes { get; set; }
            public int Tick { get; set; }
        }

        public struct DataAcquisitionSettingsInfo {
            public bool VideoSyncEnabled { get; set; }
        }

        /// <summary>
        /// True when at least one stored instrument has IsDataSource set.
        /// </summary>
        public bool HasDataSourceInfo() {
            return InstrumentSettingsInfos.Count(i => i.IsDataSource) > 0;
        }

        /// <summary>
        /// Returns the DataSourceInfo of the first flagged instrument in list order. When none is
        /// flagged, it returns a default struct with null strings and zero numbers.
        /// </summary>
        public DataSourceInfo GetDataSourceInfo() {
            var dataSourceInfo = new DataSourceInfo();
            if (HasDataSourceInfo()) {
                dataSourceInfo = InstrumentSettingsInfos.Where(i => i.IsDataSource).Select(i => i.DataSourceInfo).First();
            }
            return dataSourceInfo;
        }
    }
}
