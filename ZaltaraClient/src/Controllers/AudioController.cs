/*
 * Routes each audio response to a handler class chosen by its response id. The constructor fills
 * an id-to-class-name table once. HandleMessage looks up the id, creates the named handler by
 * reflection on first use, caches it by class name, and passes it the ElneRen instance taken from
 * the BitSwarmClient together with the response. Errors while creating or running a handler are
 * caught and logged instead of being thrown to the caller.
 */
using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Controllers.Audio;
using Zaltara.Client.Requests;
using System;
using System.Collections.Generic;

namespace Zaltara.Client.Controllers
{
    /// <summary>
    /// Handles Audio-related requests and responses between client and server.
    /// </summary>
    class AudioController : BaseController
    {
        public static readonly int CONTROLLER_ID = 3;
        private readonly ElneRen sollavo;

        // Package where response handlers are located
        private static readonly String RES_HANDLERS_PACKAGE = "Zaltara.Client.Controllers.Audio.";

        // Maps responses ids with actions to be executed
        private readonly IDictionary<int, String> responseHandlers;

        // Response handlers cache
        private readonly IDictionary<String, IResponseHandler> responseHandlerCache;

        public AudioController(BitSwarmClient bitSwarm) : base(CONTROLLER_ID, bitSwarm)
        {
            sollavo = bitSwarm.ElneRen;

            // Response handlers
            responseHandlers = new Dictionary<int, String>();
            responseHandlerCache = new Dictionary<String, IResponseHandler>();

            // Must run after both dictionaries exist, because it writes into responseHandlers.
            InitRequestHandlers();
        }

        /// <summary>
        /// Binds response IDs with specific actions
        /// </summary>
        private void InitRequestHandlers()
        {
            // Only the simple class name is stored. HandleMessage puts the Audio namespace in
            // front of it, so a handler class outside Zaltara.Client.Controllers.Audio would not
            // resolve.
            responseHandlers.Add(BaseRequest.InitAudio, typeof(ResInitAudio).Name);
            responseHandlers.Add(BaseRequest.StartAudioStream, typeof(ResStartAudioStream).Name);
            // SystemController's table also uses these ids. Each controller owns its own
            // dictionary, so 1000 selects ResAudioStreamAdd only for responses delivered to this
            // controller.
            responseHandlers.Add(1000, typeof(ResAudioStreamAdd).Name);
            responseHandlers.Add(1001, typeof(ResAudioStreamRemove).Name);
            responseHandlers.Add(1002, typeof(ResAudioStreamData).Name);
            responseHandlers.Add(1003, typeof(ResAudioStreamMuteToggle).Name);
        }

        public override void HandleMessage(IResponse resp)
        {

            // Get Request handler name
            String handlerClass;

            if (responseHandlers.TryGetValue(resp.Id, out handlerClass) && handlerClass != null)
            {
                try
                {
                    // Get from cache or instantiate runtime and cache
                    IResponseHandler handler;

                    if (responseHandlerCache.ContainsKey(handlerClass))
                        responseHandlerCache.TryGetValue(handlerClass, out handler);
                    else
                    {
                        // Type.GetType with a name that is not assembly-qualified searches only
                        // the calling assembly and the core library. If it returns null,
                        // CreateInstance throws ArgumentNullException, and the catch below reports
                        // it. Nothing is cached when creation fails, so the next response with
                        // this id tries again.
                        handler = (IResponseHandler)Activator.CreateInstance(Type.GetType(RES_HANDLERS_PACKAGE + handlerClass));
                        responseHandlerCache.Add(handlerClass, handler);
                    }

                    if (handler != null)
                        handler.HandleResponse(sollavo, resp);
                }
                catch (Exception e)
                {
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
                log.Warn("Unknown request id: {0}", resp.Id);
            }
        }
    }
}
