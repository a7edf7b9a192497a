using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// An instrument of the data-flow graph: its identity, its data ports and its sync ports.
    /// </summary>
    public interface IMultichannelSuiteInstrument
    {
        InstrumentIdentifier ID { get; }
        DataPorts Ports { get; }
        SynchronizationPorts SyncPorts { get; }
    }
}
