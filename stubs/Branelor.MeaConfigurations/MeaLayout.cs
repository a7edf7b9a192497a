// Stand-in for the maker's Branelor.MeaConfigurations library, which can't be had here: MEA layouts (arrays and
// electrodes), their multiwell info, and loading a layout from the config folder. Layouts go to XML through YAXLib.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Branelor.Tools;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    public class Electrode
    {
        public int HardwareID { get; set; }
        public string Name { get; set; }
        public int ArrayIndex { get; set; }
        public bool IsRecording { get; set; }
    }

    public class MeaLayout
    {
        public string MeaName { get; set; }
        public string MeaID { get; set; }
        public string ArrayTypeName { get; set; }
        public List<string> ArrayNames { get; set; } = new List<string>();
        public List<Electrode> electrodes { get; set; } = new List<Electrode>();

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public MultiWellInfo MultiWellInfo { get; set; }

        [YAXDontSerialize]
        public bool HasValidMultiWellInfo => MultiWellInfo != null && MultiWellInfo.NumberOfElectrodes == electrodes.Count;

        public int GetNumberOfArrays() => ArrayNames.Count;

        public string GetArrayNameFromArrayIndex(int index) => ArrayNames[index];

        public int GetNumberOfRecordingElectrodes() => electrodes.Count(e => e.IsRecording);

        public int GetNumberOfAllElectrodes() => electrodes.Count;

        public string GetXmlString() => new YAXSerializer(typeof(MeaLayout)).Serialize(this);

        /// <summary>XML that is not a MeaLayout element gives a failed result, not an exception.</summary>
        public static ResultTuple FromXmlString(string xml, out MeaLayout layout)
        {
            layout = null;
            try
            {
                string root = XElement.Parse(xml).Name.LocalName;
                if (root != nameof(MeaLayout))
                    return ResultTuple.CreateFailTuple("Not a MeaLayout: <" + root + ">");
                layout = (MeaLayout)new YAXSerializer(typeof(MeaLayout), YAXExceptionHandlingPolicies.ThrowWarningsAndErrors).Deserialize(xml);
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception ex) when (ex is YAXException || ex is XmlException)
            {
                return ResultTuple.CreateFailTuple("Could not read MeaLayout: " + ex.Message);
            }
        }

        /// <summary>A linear layout of the given hardware IDs, split in order over the arrays, all recording.</summary>
        public static MeaLayout GetStandardValidLinearLayout(List<int> hardwareIDs, string meaName, string arrayName, int numberOfArrays)
        {
            var layout = new MeaLayout { MeaName = meaName, MeaID = meaName, ArrayTypeName = "Linear" };
            for (int a = 0; a < numberOfArrays; a++)
                layout.ArrayNames.Add(numberOfArrays == 1 ? arrayName : arrayName + (a + 1));
            for (int i = 0; i < hardwareIDs.Count; i++)
                layout.electrodes.Add(new Electrode { HardwareID = hardwareIDs[i], Name = hardwareIDs[i].ToString(), ArrayIndex = i * numberOfArrays / hardwareIDs.Count, IsRecording = true });
            layout.MultiWellInfo = MultiWellInfo.GetLinearLayoutInfo(hardwareIDs.Count, "Linear");
            layout.MultiWellInfo.RecreateChannelRoutingFromElectrodes(layout.electrodes);
            return layout;
        }
    }

    public class MultiWellInfo
    {
        public string Name { get; set; }
        public int NumberOfElectrodes { get; set; }

        /// <summary>Hardware ID to well (array) index; not stored in XML, rebuilt from the electrodes.</summary>
        [YAXDontSerialize]
        public Dictionary<int, int> ChannelRouting { get; set; } = new Dictionary<int, int>();

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public MultiLinearLayoutInfo MultiLinearLayoutInfo { get; set; }

        public void RecreateChannelRoutingFromElectrodes(List<Electrode> electrodes)
        {
            ChannelRouting = electrodes.ToDictionary(e => e.HardwareID, e => e.ArrayIndex);
            NumberOfElectrodes = electrodes.Count;
        }

        /// <summary>All electrodes 0..n-1 routed to one well.</summary>
        public static MultiWellInfo GetDummyInfo(int numberOfAllElectrodes, int wellIndex, string arrayTypeName)
        {
            return new MultiWellInfo
            {
                Name = arrayTypeName,
                NumberOfElectrodes = numberOfAllElectrodes,
                ChannelRouting = Enumerable.Range(0, numberOfAllElectrodes).ToDictionary(i => i, i => wellIndex)
            };
        }

        public static MultiWellInfo GetLinearLayoutInfo(int numberOfAllElectrodes, string name) => GetDummyInfo(numberOfAllElectrodes, 0, name);
    }

    public static class MultiWellTypes
    {
        public const int AllInOne = 1;
    }

    /// <summary>The serial numbers of several linear devices recorded together, one raw file each.</summary>
    public class MultiLinearLayoutInfo
    {
        public List<string> SerialNumbers { get; set; } = new List<string>();

        public List<string> GetSerialNumbers() => SerialNumbers;
    }

    public static class DataSourceMeaConfiguration
    {
        /// <summary>Reads the layout file &lt;pathToConfigFiles&gt;/&lt;name&gt;.xml (a MeaLayout element as GetXmlString writes it).</summary>
        public static ResultTuple LoadMeaLayoutFromConfigFiles(string pathToConfigFiles, string name, out MeaLayout layout)
        {
            string file = Path.Combine(pathToConfigFiles, name + ".xml");
            if (!File.Exists(file))
            {
                layout = null;
                return ResultTuple.CreateFailTuple("MEA configuration not found: " + file);
            }
            return MeaLayout.FromXmlString(File.ReadAllText(file), out layout);
        }
    }
}
