/*
 * Turns every response sent to this controller into one EXTENSION_RESPONSE event, with no per-id
 * handler table. The event carries the command name, its parameter object and the transport type.
 * It also carries the matching room when the response names one.
 */
using System;
using System.Collections.Generic;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Invitation;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;

namespace Zaltara.Client.Controllers
{
    class ExtensionController : BaseController
    {
        public static readonly int CONTROLLER_ID = 1;
        private readonly ElneRen sollavo;

        public ExtensionController(BitSwarmClient bitSwarm) : base(CONTROLLER_ID, bitSwarm)
        {
            sollavo = bitSwarm.ElneRen;
        }

        public override void HandleMessage(IResponse resp)
        {

            var res = resp.Content;

            // Response params 
            IDictionary<String, object> args = new Dictionary<string, object>()
            {
                {EventParam.Cmd, res.GetString(ExtensionRequest.KEY_CMD)},
                {EventParam.ExtParams, res.GetSOLLAVOObject(ExtensionRequest.KEY_PARAMS)},
                {EventParam.TxType, resp.TransportType}
            };


            // Add room information, if available
            if (res.ContainsKey(ExtensionRequest.KEY_ROOM))
            {
                // The response carries only the room id. The Room object comes from the client's
                // RoomManager, so the event gets whatever that manager holds for this id.
                int roomId = res.GetInt(ExtensionRequest.KEY_ROOM).Value;
                args.Add(EventParam.Room, sollavo.RoomManager.GetRoomById(roomId));
            }

            sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.EXTENSION_RESPONSE, args));
        }
    }
}
