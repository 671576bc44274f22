/*
 * Builds a call to a server extension command. The constructor fixes the target controller and the
 * transport, and replaces a null params object with an empty one. Validate checks only the command
 * string. Execute sends the command and params, plus a room id when a room was given.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.Controllers;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Calls a command of the server extension (controller 1), over the given transport. With a
    /// room, the room's extension is called.
    /// </summary>
    public class ExtensionRequest : BaseRequest
    {
        internal static readonly string KEY_CMD = "c";
        internal static readonly string KEY_PARAMS = "p";
        internal static readonly string KEY_ROOM = "r";

        private readonly string extCmd;
        private readonly ISFSObject parameters;
        private readonly Room room;

        public ExtensionRequest(string extCmd, ISFSObject parameters = null, Room room = null, TransportType txType = TransportType.TCP) : base(BaseRequest.CallExtension)
        {
            // The target controller is set to the extension controller's id, so this request is
            // handled by that controller rather than by the base request's own.
            targetController = ExtensionController.CONTROLLER_ID;
            TransportType = txType;

            this.extCmd = extCmd;
            // A missing params object is sent as an empty one.
            this.parameters = parameters ?? SOLLAVOObject.NewInstance();
            this.room = room;
        }

        internal override void Validate(ElneRen sollavo)
        {
            if (extCmd == null || extCmd.Length == 0)
            {
                throw new SOLLAVOValidationException("ExtensionCall request error", new List<string> { "Missing extension command" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutString(KEY_CMD, extCmd);
            // Params are always written, since the constructor made sure the field is never null.
            sfso.PutSOLLAVOObject(KEY_PARAMS, parameters);

            // Without a room no room key is sent.
            if (room != null)
            {
                sfso.PutInt(KEY_ROOM, room.Id);
            }
        }
    }
}
