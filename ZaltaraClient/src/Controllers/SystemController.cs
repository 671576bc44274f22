/*
 * Routes system-level responses to handler classes chosen by response id. The constructor fills an
 * id-to-class-name table once. HandleMessage looks up the id, creates the named handler by
 * reflection the first time, caches it by class name, and passes it the ElneRen instance from the
 * BitSwarmClient along with the response. Errors from creating or running a handler are caught and
 * logged here instead of being thrown to the caller.
 */
using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Controllers.System;
using Zaltara.Client.Requests;
using System;
using System.Collections.Generic;

namespace Zaltara.Client.Controllers
{

    /// <summary>
    /// Handles System level request and responses between client and server.
    /// </summary>
    class SystemController : BaseController
    {

        /// <summary>
        /// Zero is passed to BaseController and becomes this controller's Id.
        /// </summary>
        public static readonly int CONTROLLER_ID = 0;
        private readonly ElneRen sollavo;

        // Package where response handlers are located
        private static readonly String RES_HANDLERS_PACKAGE = "Zaltara.Client.Controllers.System.";

        // Maps responses ids with actions to be executed
        private readonly IDictionary<int, String> responseHandlers;

        // Response handlers cache
        private readonly IDictionary<String, IResponseHandler> responseHandlerCache;

        public SystemController(BitSwarmClient bitSwarm) : base(CONTROLLER_ID, bitSwarm)
        {
            sollavo = bitSwarm.ElneRen;

            // Response handlers
            responseHandlers = new Dictionary<int, String>();
            // Both tables must exist before InitRequestHandlers runs below, because it writes into
            // responseHandlers.
            responseHandlerCache = new Dictionary<string, IResponseHandler>();

            InitRequestHandlers();
        }

        /// <summary>
        /// Binds response IDs with specific actions
        /// </summary>
        private void InitRequestHandlers()
        {
            // The value is the simple class name; HandleMessage prefixes RES_HANDLERS_PACKAGE, so
            // every handler must live in Zaltara.Client.Controllers.System. Dictionary.Add throws on
            // a repeated id, so two request ids sharing a value would fail construction.
            responseHandlers.Add(BaseRequest.Handshake, typeof(ResHandshake).Name);
            responseHandlers.Add(BaseRequest.Login, typeof(ResLogin).Name);
            responseHandlers.Add(BaseRequest.Logout, typeof(ResLogout).Name);
            responseHandlers.Add(BaseRequest.JoinRoom, typeof(ResJoinRoom).Name);
            responseHandlers.Add(BaseRequest.CreateRoom, typeof(ResCreateRoom).Name);
            responseHandlers.Add(BaseRequest.GenericMessage, typeof(ResGenericMessage).Name);
            responseHandlers.Add(BaseRequest.ChangeRoomName, typeof(ResChangeRoomName).Name);
            responseHandlers.Add(BaseRequest.ChangeRoomPassword, typeof(ResChangeRoomPassword).Name);
            responseHandlers.Add(BaseRequest.ChangeRoomCapacity, typeof(ResChangeRoomCapacity).Name);
            responseHandlers.Add(BaseRequest.SetRoomVariables, typeof(ResSetRoomVariables).Name);
            responseHandlers.Add(BaseRequest.SetUserVariables, typeof(ResSetUserVariables).Name);
            responseHandlers.Add(BaseRequest.SubscribeRoomGroup, typeof(ResSubscribeRoomGroup).Name);
            responseHandlers.Add(BaseRequest.UnsubscribeRoomGroup, typeof(ResUnsubscribeRoomGroup).Name);
            responseHandlers.Add(BaseRequest.SpectatorToPlayer, typeof(ResSpectatorToPlayer).Name);
            responseHandlers.Add(BaseRequest.PlayerToSpectator, typeof(ResPlayerToSpectator).Name);
            responseHandlers.Add(BaseRequest.InitBuddyList, typeof(ResInitBuddyList).Name);
            responseHandlers.Add(BaseRequest.AddBuddy, typeof(ResAddBuddy).Name);
            responseHandlers.Add(BaseRequest.RemoveBuddy, typeof(ResRemoveBuddy).Name);
            responseHandlers.Add(BaseRequest.BlockBuddy, typeof(ResBlockBuddy).Name);
            responseHandlers.Add(BaseRequest.GoOnline, typeof(ResGoOnline).Name);
            responseHandlers.Add(BaseRequest.SetBuddyVariables, typeof(ResSetBuddyVariables).Name);
            responseHandlers.Add(BaseRequest.FindRooms, typeof(ResFindRooms).Name);
            responseHandlers.Add(BaseRequest.FindUsers, typeof(ResFindUsers).Name);
            responseHandlers.Add(BaseRequest.InviteUser, typeof(ResInviteUsers).Name);
            responseHandlers.Add(BaseRequest.InvitationReply, typeof(ResInvitationReply).Name);
            responseHandlers.Add(BaseRequest.QuickJoinGame, typeof(ResQuickJoinGame).Name);
            responseHandlers.Add(BaseRequest.PingPong, typeof(ResPingPong).Name);
            responseHandlers.Add(BaseRequest.SetUserPosition, typeof(ResSetUserPosition).Name);
            responseHandlers.Add(BaseRequest.UdpInit, typeof(ResUdpInit).Name);
            responseHandlers.Add(BaseRequest.GameServerConnectionRequired, typeof(ResGameServerConnectionRequired).Name);

            // Ids from 1000 upward are listed as plain numbers. AudioController maps 1000 to 1003
            // to other handlers, which works because each controller has its own table.
            responseHandlers.Add(1000, typeof(ResUserEnterRoom).Name);
            responseHandlers.Add(1001, typeof(ResUserCountChange).Name);
            responseHandlers.Add(1002, typeof(ResUserLost).Name);
            responseHandlers.Add(1003, typeof(ResRoomLost).Name);
            responseHandlers.Add(1004, typeof(ResUserExitRoom).Name);
            responseHandlers.Add(1005, typeof(ResClientDisconnect).Name);
            responseHandlers.Add(1007, typeof(ResSetMMOItemVariable).Name);

            // Any id not in this table, such as 1006, reaches the unknown-id warning in
            // HandleMessage.
            responseHandlers.Add(1600, typeof(ResLoadBalancerError).Name);
        }

        public override void HandleMessage(IResponse resp)
        {
            // Get Request handler name
            String handlerClass;

            // A missing id and an entry holding null both take the unknown-id branch.
            if (responseHandlers.TryGetValue(resp.Id, out handlerClass) && handlerClass != null)
            {
                // The check skips the Debug call entirely when debug logging is off.
                if (log.IsDebugEnabled)
                    log.Debug("System Request: {0} {1}", handlerClass, resp);

                try
                {
                    // Get from cache or instantiate runtime and cache
                    IResponseHandler handler;

                    // After the first successful creation, one handler instance per class name
                    // serves every later response mapped to that name.
                    if (responseHandlerCache.ContainsKey(handlerClass))
                        responseHandlerCache.TryGetValue(handlerClass, out handler);
                    else
                    {
                        // Type.GetType with a name that is not assembly-qualified searches only
                        // the calling assembly and the core library. A null result makes
                        // CreateInstance throw ArgumentNullException, which is handled below.
                        // Nothing is cached when creation fails, so the next response with this id
                        // tries again.
                        handler = (IResponseHandler)Activator.CreateInstance(Type.GetType(RES_HANDLERS_PACKAGE + handlerClass));
                        // Cached under the simple class name, the same key the lookup above uses.
                        responseHandlerCache.Add(handlerClass, handler);
                    }

                    if (handler != null)
                        handler.HandleResponse(sollavo, resp);
                }
                catch (Exception e)
                {
                    // These types cover failures from Type.GetType and Activator.CreateInstance,
                    // including TargetInvocationException when a constructor throws. The test
                    // looks only at the exception type, so one of these thrown from inside
                    // HandleResponse is logged with the same cannot-instantiate message.
                    if (e is ArgumentNullException || e is ArgumentException || e is NotSupportedException || e is global::System.Reflection.TargetInvocationException || e is MethodAccessException || e is MemberAccessException || e is TypeLoadException)
                    {
                        log.Warn("Cannot instantiate handler for event id: {0}, {1}, Class: {2}{3}", resp.Id, handlerClass, RES_HANDLERS_PACKAGE, handlerClass);
                        log.Exception(Logging.LogLevel.WARN, e);
                    }
                    else
                        log.Exception(Logging.LogLevel.WARN, "Error in handling event: " + e.Message, e);
                }
            }
            else
            {
                // Unmatched ids are only logged; the response is not passed on to the base
                // HandleMessage.
                log.Warn("Unknown request id: {0}", resp.Id);
            }
        }
    }
}
