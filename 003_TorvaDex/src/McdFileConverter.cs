using System.IO;
using Branelor.DataInterface;
using Branelor.RawDataFileIO;

namespace TorvaDex
{
    /// <summary>
    /// Holds the configuration and base data paths used for a conversion.
    /// </summary>
    public class McdFileConverter
    {
        #region public properties
        public static string ConfigFilePath { get; set; }
        public string BaseDataFilePath { get; set; }
        #endregion

        /// <summary>
        /// Reads the .mcd file into memory through MC_StreamNetLib and closes it again; throws
        /// ExcFileIO when it cannot be opened.
        /// </summary>
        public IRawDataReader OpenMcdFile(ExperimentFileInfo info)
        {
            McdRawDataReader reader = new McdRawDataReader();
            reader.FileOpen(Path.Combine(info.FileDirectory, Path.GetFileName(info.FileName)));
            return reader;
        }
    }
}
