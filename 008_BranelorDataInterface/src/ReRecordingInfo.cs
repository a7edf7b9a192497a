namespace Branelor.DataInterface {
    /// <summary>
    /// One re-recording of a session, listed in DataFileInfo.ReRecordingInfos. No member of it is
    /// read; YAXLib builds it through the parameterless constructor.
    /// </summary>
    public class ReRecordingInfo {
    }
}
