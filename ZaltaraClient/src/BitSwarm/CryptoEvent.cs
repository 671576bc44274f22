/*
 * Event raised by CryptoInitializer with INIT as its type and the success or failure details in
 * its parameters.
 */
using Zaltara.Client.Core;

namespace Zaltara.Client.BitSwarm;

internal class CryptoEvent : ApiEvent
{
    public CryptoEvent(string type, IDictionary<string, object> parameters) : base(type, parameters, false)
    {
    }

    public CryptoEvent(string type) : base(type, null, false)
    {
    }

    public static readonly string INIT = "InitCrypto";
}
