/*
 * Routes each incoming generic message by its type byte to one of six private handlers. Each
 * handler reads the sender, the text and an optional extra-parameters object from the same
 * response object and dispatches one event. Public, private and object messages look the sender up
 * by id in the local user manager, and buddy messages look up a buddy. Moderator and admin
 * messages share one builder that always creates the sender from serialized sender data. Public
 * messages for an unknown room and private messages with no resolvable sender are logged and
 * dropped.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;
using Zaltara.Client.Core;

namespace Zaltara.Client.Controllers.System
{
	/// <summary>
	/// @exclude
	/// </summary>
	internal class ResGenericMessage : BaseResponseHandler
	{
		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			ISFSObject sfso = resp.Content;

			// The type arrives as a byte and is widened to int to match the MessageType cases; a
			// type matching no case is ignored without any log entry.
			int messageType = sfso.GetByte(GenericMessageRequest.KEY_MESSAGE_TYPE).Value;

			switch (messageType)
			{
				case MessageType.PublicMessage:
					HandlePublicMessage(sollavo, sfso);
					break;

				case MessageType.PrivateMessage:
					HandlePrivateMessage(sollavo, sfso);
					break;

				case MessageType.BuddyMessage:
					HandleBuddyMessage(sollavo, sfso);
					break;

				case MessageType.ModeratorMessage:
					HandleModMessage(sollavo, sfso);
					break;

				case MessageType.AdminMessage:
					HandleAdminMessage(sollavo, sfso);
					break;

				case MessageType.Objectmessage:
					HandleObjectMessage(sollavo, sfso);
					break;
			}
		}

		/// <summary>
		/// The target room must be known locally. The sender is looked up by id but not checked, so
		/// listeners can receive a null Sender when that user is not in the local user manager.
		/// </summary>
		private void HandlePublicMessage(ElneRen sollavo, ISFSObject sfso)
		{
			int roomId = sfso.GetInt(GenericMessageRequest.KEY_ROOM_ID).Value;
			Room room = sollavo.BaseRoomManager.GetRoomById(roomId);

			if (room != null)
			{
				IDictionary<string, object> evtParams = new Dictionary<string, object>();
				evtParams[EventParam.Room] = room;
				evtParams[EventParam.Sender] = sollavo.BaseUserManager.GetUserById(sfso.GetInt(GenericMessageRequest.KEY_USER_ID).Value);
				evtParams[EventParam.Message] = sfso.GetString(GenericMessageRequest.KEY_MESSAGE);
				evtParams[EventParam.Data] = sfso.GetSOLLAVOObject(GenericMessageRequest.KEY_XTRA_PARAMS);

				sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.PUBLIC_MESSAGE, evtParams));
			}
			else
			{
				log.Warn("Unexpected; public message target room doesn't exist. Room id: {0}", roomId);
			}
		}

		/// <summary>
		/// A private message can come from a user the local user manager does not hold. In that
		/// case a standalone user object is built from the serialized sender data and is not added
		/// to the manager.
		/// </summary>
		private void HandlePrivateMessage(ElneRen sollavo, ISFSObject sfso)
		{
			int senderId = sfso.GetInt(GenericMessageRequest.KEY_USER_ID).Value;
			User sender = sollavo.BaseUserManager.GetUserById(senderId);

			// If instanced user, we have privilege data, in that case we create the user anyway
			if (sender == null)
			{
				if (!sfso.ContainsKey(GenericMessageRequest.KEY_SENDER_DATA))
				{
					log.Warn("Unexpected; private message has no sender details");
					// With neither a known user nor sender data there is no sender to report, so
					// no event fires.
					return;
				}
				else
				{
					sender = SOLLAVOUser.FromSOLLAVOArray(sfso.GetSOLLAVOArray(GenericMessageRequest.KEY_SENDER_DATA));
				}
			}

			// Dispatch event
			IDictionary<string, object> evtParams = new Dictionary<string, object>();
			evtParams[EventParam.Sender] = sender;
			evtParams[EventParam.Message] = sfso.GetString(GenericMessageRequest.KEY_MESSAGE);
			evtParams[EventParam.Data] = sfso.GetSOLLAVOObject(GenericMessageRequest.KEY_XTRA_PARAMS);

			sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.PRIVATE_MESSAGE, evtParams));
		}

		private void HandleBuddyMessage(ElneRen sollavo, ISFSObject sfso)
		{
			int senderId = sfso.GetInt(GenericMessageRequest.KEY_USER_ID).Value;

			Buddy buddy = sollavo.BaseBuddyManager.GetBuddyById(senderId);

			// Dispatch event
			IDictionary<string, object> evtParams = new Dictionary<string, object>();
			// True when the sender id equals the local user's id, so listeners can tell their own
			// buddy message from a buddy's. The buddy lookup result is passed on without a null
			// check.
			evtParams[EventParam.IsItMe] = (sollavo.MySelf.Id == senderId);
			evtParams[EventParam.Buddy] = buddy;
			evtParams[EventParam.Message] = sfso.GetString(GenericMessageRequest.KEY_MESSAGE);
			evtParams[EventParam.Data] = sfso.GetSOLLAVOObject(GenericMessageRequest.KEY_XTRA_PARAMS);

			sollavo.DispatchEvent(new SOLLAVOBuddyEvent(SOLLAVOBuddyEvent.BUDDY_MESSAGE, evtParams));
		}

		private void HandleModMessage(ElneRen sollavo, ISFSObject sfso)
		{
			HandleModMessage(sollavo, sfso, SOLLAVOEvent.MODERATOR_MESSAGE);
		}

		private void HandleAdminMessage(ElneRen sollavo, ISFSObject sfso)
		{
			HandleModMessage(sollavo, sfso, SOLLAVOEvent.ADMIN_MESSAGE);
		}

		/// <summary>
		/// Shared by moderator and admin messages, which differ only in the event name. The sender
		/// is always rebuilt from the serialized sender data and never looked up by id.
		/// </summary>
		private void HandleModMessage(ElneRen sollavo, ISFSObject sfso, string evt)
		{
			IDictionary<string, object> evtParams = new Dictionary<string, object>();
			evtParams[EventParam.Sender] = SOLLAVOUser.FromSOLLAVOArray(sfso.GetSOLLAVOArray(GenericMessageRequest.KEY_SENDER_DATA));
			evtParams[EventParam.Message] = sfso.GetString(GenericMessageRequest.KEY_MESSAGE);
			evtParams[EventParam.Data] = sfso.GetSOLLAVOObject(GenericMessageRequest.KEY_XTRA_PARAMS);

			sollavo.DispatchEvent(new SOLLAVOEvent(evt, evtParams));
		}

		private void HandleObjectMessage(ElneRen sollavo, ISFSObject sfso)
		{
			int senderId = sfso.GetInt(GenericMessageRequest.KEY_USER_ID).Value;

			// Dispatch event
			IDictionary<string, object> evtParams = new Dictionary<string, object>();
			evtParams[EventParam.Sender] = sollavo.BaseUserManager.GetUserById(senderId);
			// Object messages carry no text: the Message parameter holds the extra-parameters
			// object itself, and no Data parameter is set.
			evtParams[EventParam.Message] = sfso.GetSOLLAVOObject(GenericMessageRequest.KEY_XTRA_PARAMS);

			sollavo.DispatchEvent(new SOLLAVOEvent(SOLLAVOEvent.OBJECT_MESSAGE, evtParams));
		}
	}
}
