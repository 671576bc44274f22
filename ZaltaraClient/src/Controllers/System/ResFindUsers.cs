/*
 * Builds a user list from search results and dispatches USER_FIND_RESULT with it, without a
 * success check.
 */
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Requests;
using System.Collections.Generic;

namespace Zaltara.Client.Controllers.System
{
    class ResFindUsers : BaseResponseHandler
    {
        public override void HandleResponse(ElneRen sollavo, IResponse resp)
        {
            // Create users from list
            var res = resp.Content;

            var arr = res.GetSOLLAVOArray(FindUsersRequest.KEY_FILTERED_USERS);
            IList<User> users = new List<User>();

            User mySelf = sollavo.MySelf;

            for (int i = 0; i < arr.Size(); i++)
            {
                BaseUser user = SOLLAVOUser.FromSOLLAVOArray(arr.GetSOLLAVOArray(i));

                // The entry for the client's own user is replaced by the local MySelf object, so
                // listeners get that instance. Every other entry is a new object built from the
                // reply.
                if (user.Id == mySelf.Id)
                    user = (BaseUser)mySelf;

                users.Add(user);
            }

            IDictionary<string, object> args = new Dictionary<string, object> { { EventParam.UserList, users } };
            sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.USER_FIND_RESULT, args));
        }
    }
}
