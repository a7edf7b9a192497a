using System;


namespace Branelor.DataInterface {
    /// <summary>
    /// Describes an experiment file by its name, description, date and directory.
    /// </summary>
    public class ExperimentFileInfo {
        public String FileName { get; set; }
        public string Description { get; set; }
        public DateTime FileDate { get; set; }

        /// <summary>
        /// The directory where the file is located includes implicitly the host name.
        /// </summary>
        public string FileDirectory { get; set; }
    }
}
