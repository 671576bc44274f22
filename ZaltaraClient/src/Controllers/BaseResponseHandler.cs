/*
 * Base class for response handlers. Subclasses implement HandleResponse and test the reply with
 * IsSuccess. When the reply is a failure, they call DispatchError, which turns the server's error
 * code and parameters into an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;

namespace Zaltara.Client.Controllers
{

    abstract class BaseResponseHandler : IResponseHandler
    {
        /// <summary>
        /// Named after the base type, so every handler logs under BaseResponseHandler rather than
        /// under its own class.
        /// </summary>
        protected readonly ILogger log = ServiceProvider.GetLogger(typeof(BaseResponseHandler));

        public abstract void HandleResponse(ElneRen sollavo, IResponse resp);

        protected bool IsSuccess(IResponse resp)
        {
            // Success means only that the error-code key is absent; the key's value is never
            // inspected.
            return !resp.Content.ContainsKey(BaseRequest.KEY_ERROR_CODE);

        }

        protected void DispatchError(ElneRen sollavo, String eventType, IResponse resp)
        {
            short errorCode = resp.Content.GetShort(BaseRequest.KEY_ERROR_CODE).Value;
            String message = SOLLAVOErrorCodes.GetErrorMessage(errorCode, resp.Content.GetStringArray(BaseRequest.KEY_ERROR_PARAMS).ToArray());


            // Create event
            IDictionary<String, object> evtArgs = new Dictionary<string, object>();
            evtArgs.Add(EventParam.ErrorMessage, message);
            evtArgs.Add(EventParam.ErrorCode, errorCode);
            sollavo.DispatchEvent(new SOLLAVOEvent(eventType, evtArgs));

        }

    }
}
