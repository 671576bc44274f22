/*
 * Exposes an HTTP host and port together with a crypto key that can be read and replaced.
 */
using System;

namespace Zaltara.Client.BitSwarm
{
    interface ICryptoStorage
    {
        String HttpHost { get; }
        int HttpPort { get; }
        CryptoKey Key { get; set; }
    }
}
