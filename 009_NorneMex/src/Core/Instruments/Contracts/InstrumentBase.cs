using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// Base of all instruments: identity, data ports and sync ports. Sync messages from a connected out port
    /// arrive at HandleSyncOutportMessage, answers of a connected in port at HandleSyncInportMessage;
    /// an instrument that acts on them overrides these.
    /// </summary>
    public abstract class InstrumentBase : IMultichannelSuiteInstrument
    {
        public InstrumentIdentifier ID { get; protected set; }

        public DataPorts Ports { get; private set; }

        public SynchronizationPorts SyncPorts { get; private set; }

        protected InstrumentBase()
        {
            ID = new InstrumentIdentifier();
            Ports = new DataPorts();
            SyncPorts = new SynchronizationPorts();
        }

        public virtual void HandleSyncOutportMessage(SyncMessageEventArgs syncMessageEventArgs)
        {
        }

        public virtual void HandleSyncInportMessage(SyncMessageEventArgs syncMessageEventArgs)
        {
        }
    }
}
