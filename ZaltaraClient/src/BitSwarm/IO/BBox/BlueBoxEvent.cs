/*
 * Defines the event type names dispatched by the HTTP BlueBox client, with constructors that pass
 * an optional parameter map to ApiEvent and always pass false as its third argument.
 */
using Zaltara.Client.Core;
using System;
using System.Collections.Generic;

namespace Zaltara.Client.BitSwarm.IO.BBox
{
    class BlueBoxEvent : ApiEvent
    {
        public static readonly String CONNECTED = "bbConnected";
        public static readonly String DISCONNECTED = "bbDisconnected";
        public static readonly String DATA_RECEIVED = "bbDataReceived";

        public static readonly String ERROR = "bbError";

        public BlueBoxEvent(string type) : base(type, null, false)
        {
        }

        public BlueBoxEvent(String type, IDictionary<String, Object> parameters) : base(type, parameters, false)
        {
        }
    }
}
