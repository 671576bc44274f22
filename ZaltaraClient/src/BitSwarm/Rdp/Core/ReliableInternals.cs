/*
 * Exposes diagnostics of a reliable transport: buffer sizes, text dumps of the packet, fragment
 * and unacknowledged buffers, unacknowledged ids and the current round trip time.
 */
using System;
using System.Collections.Generic;

namespace Zaltara.Client.BitSwarm.Rdp.Core
{
    interface ReliableInternals
    {
        int GetPacketBufferSize();

        int GetFragBufferSize();

        List<String> GetBufferDump();

        List<String> GetFragBufferDump();

        List<String> GetUnAckedDump();

        List<int> GetUnAckedIds();

        long GetCurrentRTT();

    }
}
