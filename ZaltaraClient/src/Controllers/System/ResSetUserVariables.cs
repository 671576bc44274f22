using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    /// <summary>
    /// Applies a server push of changed User Variables to a known user and reports which names
    /// changed.
    /// </summary>
    internal class ResSetUserVariables : BaseResponseHandler 
	{

        public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			ISFSObject par = resp.Content;
			int userId = (int)par.GetInt(SetUserVariablesRequest.KEY_USER);
			ISFSArray varList = par.GetSOLLAVOArray(SetUserVariablesRequest.KEY_VAR_LIST);

			BaseUser user = (BaseUser)sollavo.BaseUserManager.GetUserById(userId);

			List<string> names = new List<string>();

			// The lookup uses the global user manager, so the user only has to be known to the
			// client, not joined in a particular room.
			if (user != null)
			{
				for (int i = 0; i < varList.Size(); i++)
				{
					UserVariable uv = SOLLAVOUserVariable.FromSOLLAVOArray(varList.GetSOLLAVOArray(i));

					user.SetVariable(uv);

					// Keep the names of the updated variables
					names.Add(uv.Name);
				}

				IDictionary<string, object> evtParams = new Dictionary<string, object>();
				// Only the names received in this message are reported.
				evtParams[EventParam.ChangedVars] = names;
				evtParams[EventParam.User] = user;

				sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.USER_VARIABLES_UPDATE, evtParams));
			}
			else
			{
				// Notice: this can happen if the request is fired just before the user disconnects
				// In this case the server will continue to process the request, serialize the response and return a result
				log.Warn("UserVariablesUpdate: unknown user id: {0}", userId);
			}
		}
    }
}
