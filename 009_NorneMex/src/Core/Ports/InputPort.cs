/*
 * Declares the connect and disconnect handlers each input port must supply; DataInPort implements
 * them with event subscriptions and settings copies.
 */
using Branelor.DeviceTools;
using NorneMex.Core.Instruments.Contracts;

namespace NorneMex.Core.Ports
{
    public abstract class InputPort : Port
    {
        public abstract void HandleConnectToOutPort(IMultichannelSuiteInstrument inInstrument, DataOutPort outPort, bool isFromDeserialize, DeviceID deviceID);
        public abstract void HandleDisconnectFromOutPort(PortID outPortID);       
    }
}
