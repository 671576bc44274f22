/*
 * Event type for the BitSwarm dispatcher, adding only constructors and the string constants that
 * name each event. Both constructors pass false as the base's third argument. The one-argument
 * form passes null parameters and is used for CONNECTION_RETRY and CONNECTION_RESUME.
 */
using Zaltara.Client.Core;

namespace Zaltara.Client.BitSwarm;

internal class BitSwarmEvent : ApiEvent
{
    public BitSwarmEvent(string type) : base(type, null, false)
    {
    }

    public BitSwarmEvent(string type, IDictionary<string, object> parameters) : base(type, parameters, false)
    {
    }

    public static readonly string CONNECT             = "connect";
    public static readonly string DISCONNECT          = "disconnect";
    public static readonly string CONNECTION_RETRY    = "connectionRetry";
    public static readonly string CONNECTION_RESUME   = "connectionResume";
    public static readonly string IO_ERROR            = "ioError";
    public static readonly string SECURITY_ERROR      = "securityError";
    public static readonly string DATA_ERROR          = "dataError";
    public static readonly string INIT_CRYPTO         = "initCrypto";
    public static readonly string UDP_CONNECT         = "udpConnect";
    public static readonly string UDP_DISCONNECT      = "udpDisconnect";
}
