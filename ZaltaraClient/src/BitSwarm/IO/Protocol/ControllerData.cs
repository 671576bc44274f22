/*
 * Immutable pair of a one-byte controller id and a 16-bit action id, as read from a packet by
 * ProtocolUtils.DecodeControllerData; ToString gives, for example, "[CtrlId: 1, ActionId: 12]".
 */
namespace Zaltara.Client.BitSwarm.IO.Protocol
{
    /// <summary>
    /// Bodily Controller Package
    /// </summary>
    class ControllerData
    {
        /// <summary>
        /// Both ids are set once in the constructor and have no setters.
        /// </summary>
        private readonly byte controllerId;
        private readonly short actionId;

        public ControllerData(byte controllerId, short actionId)
        {
            this.controllerId = controllerId;
            this.actionId = actionId;
        }
        public byte ControllerId
        {
            get
            {
                return controllerId;
            }		
        }

        public short ActionId
        {
            get
            {
                return actionId;
            }
        }
        public override string ToString()
        {
            return string.Format("[CtrlId: {0}, ActionId: {1}]", controllerId, actionId);
        }
    }
}
