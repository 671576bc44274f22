/*
 * Applies a proximity update for an MMO room. The message carries four optional lists: users and
 * items leaving, and users and items entering, the area of interest. The handler removes and then
 * adds users, then does the same for items, before raising a single event listing all four
 * changes. Removals look up existing local objects and skip ids that are not present. Additions
 * fetch or build objects from their arrays and may attach an entry position.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Managers;
using Zaltara.Client.Requests.MMO;

namespace Zaltara.Client.Controllers.System
{
    internal class ResSetUserPosition : BaseResponseHandler
    {

        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            ISFSObject respObj = resp.Content;

            int roomId = (int)respObj.GetInt(SetUserPositionRequest.KEY_ROOM);

            // NOTES: user&item entries are status change messaging
            // If an object was in the plus-list, it's added,
            // if not, it's removed.
            // This saves on network resources, by utilizing these
            // "formulaic" event handling.

            ICollection<int>? userDelList = respObj.GetIntArray(SetUserPositionRequest.KEY_MINUS_USER_LIST);
            // Any of these four lists may be null, and each block below tests for that before
            // using it.
            ISFSArray? userAddList = respObj.GetSOLLAVOArray(SetUserPositionRequest.KEY_PLUS_USER_LIST);

            ICollection<int>? itemDelList = respObj.GetIntArray(SetUserPositionRequest.KEY_MINUS_ITEM_LIST);
            ISFSArray? itemAddList = respObj.GetSOLLAVOArray(SetUserPositionRequest.KEY_PLUS_ITEM_LIST);

            // The cast requires the client's user manager to be the global manager type, which
            // supplies GetOrCreateUser.
            SOLLAVOGlobalUserManager gm = (SOLLAVOGlobalUserManager) sollavo.BaseUserManager;

            BaseRoom room = (BaseRoom)sollavo.BaseRoomManager.GetRoomById(roomId);
            // An unknown room id ends handling before any list is touched, so no event is raised.
            if (room == null)
            {
                log.Warn("Target MMORoom is null: {0}", roomId);
                return;
            }

            List<User> addedUsers = new List<User>();
            List<User> removedUsers = new List<User>();

            List<IMMOItem> addedItems = new List<IMMOItem>();
            List<IMMOItem> removedItems = new List<IMMOItem>();


            // Proximity-list Removed users
            if (userDelList != null && userDelList.Count > 0)
            {

                // Ids not found in the room are skipped, so a user who is already gone appears
                // neither in the room nor in removedUsers.
                foreach (int uid in userDelList)
                {
                    User u = room.GetUserById(uid);
                    if (u != null)
                    {
                        room.RemoveUser(u);
                        removedUsers.Add(u);
                    }
                }
            }

            // Proximity-list Added users
            if (userAddList != null)
            {
                for (int i = 0; i < userAddList.Size(); i++)
                {
                    // Each element is an ISFSArray representing a single user
                    ISFSArray userData = userAddList.GetSOLLAVOArray(i);

                    // get or create a local user from the array
                    BaseUser u = gm.GetOrCreateUser(userData, room);

                    // Every entry is reported as added and put in the room, whether
                    // GetOrCreateUser found the user or built it.
                    addedUsers.Add(u);
                    room.AddUser(u);

                    // if an array element contains the user pos within the room, assign it
                    if (userData.Size() > 5)
                    {
                        // Index 5 is an optional sixth element. A five-element array leaves
                        // AOIEntryPoint unset.
                        SOLLAVODataWrapper uPos = userData.GetWrappedElementAt(5);
                        u.AOIEntryPoint = Vec3D.FromArray(uPos);
                    }
                }
            }

            // Items exist only on an MMORoom, so the room must be one. The cast throws otherwise,
            // by which point the user changes above have already been made.
            MMORoom mmoRoom = (MMORoom) room;

            // Proximity-list Removed items
            if (itemDelList != null)
            {
                foreach (int id in itemDelList)
                {
                    // The item is fetched before removal so that the removed object itself can be
                    // reported in the event.
                    IMMOItem im = mmoRoom.GetMMOItem(id);

                    if (im != null)
                    {
                        mmoRoom.RemoveMMOItem(id);
                        removedItems.Add(im);
                    }
                }
            }

            // Proximity-list Added items
            if (itemAddList != null)
            {
                for (int i = 0; i < itemAddList.Size(); i++)
                {
                    ISFSArray itemData = itemAddList.GetSOLLAVOArray(i);

                    // The decoded item is recorded and added to the room before any entry point is
                    // read.
                    IMMOItem im = MMOItem.FromSOLLAVOArray(itemData);
                    addedItems.Add(im);
                    mmoRoom.AddMMOItem(im);

                    // an array element may contain the entry point of the item
                    if (itemData.Size() > 2)
                    {
                        // For items the optional entry point sits at index 2, so an array of three
                        // or more elements carries one. The item is cast to MMOItem to set it.
                        SOLLAVODataWrapper itPos = itemData.GetWrappedElementAt(2);
                        ((MMOItem)im).AOIEntryPoint = Vec3D.FromArray(itPos);
                    }
                }
            }

            // All four lists are always present in the event, empty when nothing changed in that
            // category.
            IDictionary<string, object> evtParams = new Dictionary<string, object>();
            evtParams[EventParam.AddedItems] = addedItems;
            evtParams[EventParam.RemovedItems] = removedItems;
            evtParams[EventParam.RemovedUsers] = removedUsers;
            evtParams[EventParam.AddedUsers] = addedUsers;
            evtParams[EventParam.Room] = mmoRoom;
            sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.PROXIMITY_LIST_UPDATE, evtParams));
        }
    }
}
