using Branelor.DataInterface;
using Branelor.DataStream;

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
    }
}
