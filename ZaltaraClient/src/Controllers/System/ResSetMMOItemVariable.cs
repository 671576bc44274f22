/*
 * Applies variable updates to one item in an MMO room and fires an MMO-item variables-update event
 * naming the changed variables. The room found by id is cast to MMORoom, so the id must name an
 * MMO room. An unknown room or item is ignored without any event or log entry.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Requests.MMO;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResSetMMOItemVariable : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			ISFSObject sfso = resp.Content;
			int roomId = sfso.GetInt(SetMMOItemVariablesRequest.KEY_ROOM_ID).Value;
			int itemId = sfso.GetInt(SetMMOItemVariablesRequest.KEY_ITEM_ID).Value;
			ISFSArray varList = sfso.GetSOLLAVOArray(SetMMOItemVariablesRequest.KEY_VAR_LIST);

			MMORoom room = (MMORoom)sollavo.BaseRoomManager.GetRoomById(roomId);
			List<string> changedNames = new List<string>();

			// Update the item
			if (room != null)
			{
				BaseMMOItem item = (BaseMMOItem)room.GetMMOItem(itemId);

				if (item != null)
				{
					// Update MMOItem variables
					for (int i = 0; i < varList.Size(); i++)
					{
						IMMOItemVariable variable = MMOItemVariable.FromSOLLAVOArray(varList.GetSOLLAVOArray(i));
						item.SetVariable(variable);
						changedNames.Add(variable.Name);
					}

					// Fire event
					IDictionary<string, object> evtParams = new Dictionary<string, object>();
					evtParams[EventParam.ChangedVars] = changedNames;
					evtParams[EventParam.MMOItem] = item;
					evtParams[EventParam.Room] = room;

					sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.MMOITEM_VARIABLES_UPDATE, evtParams));
				}
			}
		}
	}
}
