using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// An instrument that processes the data arriving at its in ports, started, stopped,
    /// suspended and resumed by its host.
    /// </summary>
    public interface IDataProcessingInstrument
    {
        ResultTuple StartDataProcessing(bool startQueue, StartDataProcessingEventArgs args);
        ResultTuple StopDataProcessing(bool miniRecordingFinished);
        ResultTuple SuspendDataProcessing();
        ResultTuple ResumeDataProcessing(long currentTimeStampInNanoSeconds);
    }
}
