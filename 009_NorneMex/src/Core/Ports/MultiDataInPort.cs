using Branelor.Tools;

namespace NorneMex.Core.Ports
{
	/// <summary>
	/// a port that can be connected multiple times
	/// </summary>
	internal class MultiDataInPort : DataInPort
	{
		public MultiDataInPort(PortID portID, EnPortMultiplicity multiplicity) : base(portID, multiplicity)
        {
        }

		/// <summary>
		/// Only allow a max of one connection between two ports
		/// </summary>
		/// <param name="outPort"></param>
		/// <returns></returns>
		public override ResultTuple CanConnectToOutPort(Port outPort)
		{
			// Compares origin port IDs, so a second connection from the same out port is refused
			// while connections from other ports are allowed.
			foreach (var inPortStreamSetting in InPortStreamSettings)
			{
				if (inPortStreamSetting.OriginPortID.Equals(outPort.ID))
				{
					return ResultTuple.CreateFailTuple("Cannot connect to the same port twice");
				}
			}
			return ResultTuple.CreateOkTuple();
		}
    }
}
