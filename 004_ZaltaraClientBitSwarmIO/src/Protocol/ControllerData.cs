/*
 * Immutable pair of a one-byte controller id and a 16-bit action id.
 * ProtocolUtils.DecodeControllerData builds it, and ToString formats both values for logs.
 */
namespace Zaltara.Client.BitSwarm.IO.Protocol
{
	internal class ControllerData
	{
		private readonly byte controllerId;
		private readonly short actionId;

		public ControllerData(byte controllerId, short actionId)
		{
			this.controllerId = controllerId;
			this.actionId = actionId;
		}

		public byte ControllerId
		{
			get { return controllerId; }
		}

		public short ActionId
		{
			get { return actionId; }
		}

		/// <summary>
		/// Used for debug purposes
		/// </summary>
		public override string ToString()
		{
			return $"[CtrlId: {controllerId}, ActionId: {actionId}]";
		}
	}
}
