/*
 * Keeps an ordered list of per-stream export descriptions identified by stream Guid. Callers
 * either add fully described entries or replace the whole list with placeholder entries built from
 * bare Guids, then read the Guids back or look up one entry. Each entry fixes its Guid, name,
 * label and stream types at construction, while the source instrument and the sub-type fields can
 * still be set afterwards.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Linq;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace TorvaDex.Utilities
{
    public class ExportSettingsInfos
    {
        private List<ExportSettingsInfo> selectedExportSettingsInfos;

        public ExportSettingsInfos()
        {
            selectedExportSettingsInfos = new List<ExportSettingsInfo>();
        }

        public List<Guid> GetSelectedStreamGuids()
        {
            return selectedExportSettingsInfos.Select(x => x.Guid).ToList();
        }

        public ExportSettingsInfo GetInfosForGuid(Guid guid)
        {
            // First throws InvalidOperationException when no entry has this Guid; if the Guid
            // appears more than once, the earliest added entry is returned.
            return selectedExportSettingsInfos.First(x => x.Guid == guid);
        }

        public void AddExportSettingsInfo(ExportSettingsInfo info)
        {
            // There is no duplicate check, so the same Guid can appear twice and then comes back
            // twice from GetSelectedStreamGuids.
            selectedExportSettingsInfos.Add(info);
        }

        public void SetSelectedStreamGuids(List<Guid> guids)
        {
            // Replaces the list instead of merging into it: earlier entries, with their sub-types
            // and instrument, are discarded. Each new entry gets the name "N/A", an empty label
            // and analog continuous types.
            selectedExportSettingsInfos.Clear();
            foreach (Guid guid in guids)
            {
                var infos = new ExportSettingsInfo(guid, "N/A", "", EnStreamType.AnalogContinuous, EnStreamSpecificType.Analog);
                selectedExportSettingsInfos.Add(infos);
            }
        }
    }

    public class ExportSettingsInfo
    {
        public Guid Guid { get; }
        public string Name { get; }
        public string Label { get; }
        public EnStreamType StreamType { get; }
        public EnStreamSpecificType StreamSpecificType { get; }

        public InstrumentIdentifier SourceInstrumentID { get; set; }

        public enAnalogSubType AnalogSubType { get; set; }
        public enEventSubType EventSubType { get; set; }
        public enFrameSubType FrameSubType { get; set; }
        public enSegmentSubType SegmentSubType { get; set; }
        public enTimeStampSubType TimeStampSubType { get; set; }

        public ExportSettingsInfo(Guid guid, string name, string label, EnStreamType streamType, EnStreamSpecificType streamSpecificType)
        {
            Guid = guid;
            Name = name;
            Label = label;
            StreamType = streamType;
            StreamSpecificType = streamSpecificType;
        }
    }
}
