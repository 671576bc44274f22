/*
 * Manages a UDP transport that sorts each received datagram by its header into ping handling or
 * one of three channels (raw, unreliable, reliable), and wraps outgoing data in a header before
 * handing it to the matching channel. Channels write bytes out through OutgoingDataHandler and
 * deliver data and errors through the other handler properties, which the owner must assign. Init
 * must be called before any traffic so the channel fields are set. Round-trip time comes from
 * ping/pong timing here and, when the reliable channel supports it, from its ACK timing. Traffic
 * counters sit in a single static Stats object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zaltara.Client.BitSwarm.Rdp.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm.Rdp.Core;

internal class RDPTransport : ITransport
{
    /// <summary>
    /// Sliding-window size for RTT averaging; ReliableChannel uses the same cap for its ACK-based
    /// samples.
    /// </summary>
    public static readonly int MAX_RTT_AVG_VALUES = 10;

    /// <summary>
    /// Static, so the counters add up traffic from every transport instance in the process; they
    /// are updated only through Interlocked.
    /// </summary>
    private static readonly Stats stats = new Stats();

    // log
    private readonly ILogger log;
    /// <summary>
    /// Pong round-trip samples in milliseconds, newest first; every read and write locks on the
    /// list itself.
    /// </summary>
    private readonly LinkedList<long> lastRTTValues;

    protected TransportConfig cfg;

    private long lastPingSendTime;
    protected BaseChannel rawChannel;
    protected BaseChannel reliableChannel;
    protected BaseChannel unreliableChannel;
    private const string VERSION = "1.0.40";

    public RDPTransport(TransportConfig cfg)
    {
        this.cfg = cfg;
        log = ServiceProvider.GetLogger(GetType());

        // The data and error handlers throw until the owner replaces them, so a missing hookup
        // fails on first use; the ping handler defaults to a no-op because getting a ping is
        // optional to handle.
        IncomingDataHandler = (_, _, _) =>
        {
            throw new InvalidOperationException("Must be overridden");
        };
        OutgoingDataHandler = (_, _, _) =>
        {
            throw new InvalidOperationException("Must be overridden");
        };
        ReliableErrorHandler = _ =>
        {
            throw new InvalidOperationException("Must be overridden");
        };
        IncomingPingHandler = _ =>
        {
        };
        lastRTTValues = new LinkedList<long>();
    }

    // ITransport
    public ITransport.TxpCallback IncomingDataHandler { get; set; }

    public ITransport.TxpCallback OutgoingDataHandler { get; set; }

    public ITransport.PingCallback IncomingPingHandler { get; set; }

    public ITransport.ReliableErrorCallback ReliableErrorHandler { get; set; }

    /// <summary>
    /// Must run before DataReceived, SendData or GetChannel, since the channel fields stay null
    /// until then.
    /// </summary>
    public void Init()
    {
        reliableChannel = initReliableChannel(cfg.reliableImpl);
        unreliableChannel = new UnreliableChannel(this);
        rawChannel = new RawChannel(this);
    }

    public void Destroy()
    {
        // Null-conditional calls let Destroy run even if Init never did.
        reliableChannel?.Destroy();
        unreliableChannel?.Destroy();
        rawChannel?.Destroy();
    }

    public void DataReceived(byte[] bytes, EndPoint sender)
    {
        var bb = ByteBuffer.Wrap(bytes);

        var udpHeader = PacketHeader.Decode(bb);
        var data = new UDPData(udpHeader, bb, sender);

        // Pings and pongs are dealt with here and never reach a channel.
        if (udpHeader.IsPing())
        {
            var ping = PingPacket.Decode(bb);
            handlePingPacket(ping, sender);

            return;
        }

        BaseChannel chan;

        // The raw flag is checked first, so a raw packet goes to the raw channel whatever its
        // reliable flag says.
        if (udpHeader.IsRaw())
        {
            chan = rawChannel;
        }
        else
        {
            chan = udpHeader.IsReliable() ? reliableChannel : unreliableChannel;
        }

        chan.DataReceived(data);
    }

    public void SendData(byte[] data, TxpMode mode, EndPoint dest)
    {
        // RELIABLE_ORDERED sets both flags, UNRELIABLE_ORDERED only the ordered flag, and RAW_UDP
        // neither.
        var isReliable = mode == TxpMode.RELIABLE_ORDERED;
        var isOrdered = mode == TxpMode.RELIABLE_ORDERED || mode == TxpMode.UNRELIABLE_ORDERED;

        var newHeader = new PacketHeader(isReliable, isOrdered, false, false, false);

        var packet = new RDPacket(newHeader, data);
        packet.SetEndPoint(dest);

        GetChannel(mode).SendData(packet);
    }

    public TransportConfig GetCfg()
    {
        return cfg;
    }

    // Watchdog
    public void SendPing(EndPoint dest)
    {
        var ping = PingPacket.GetEncodedPing();

        AddOutBytes(ping.Length);
        AddOutPacket();

        OutgoingDataHandler.Invoke(ping, dest, TxpMode.RAW_UDP);
        // The send time is taken after the handler returns; handlePingPacket measures the pong RTT
        // from it.
        lastPingSendTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public Channel GetChannel(TxpMode mode)
    {
        if (mode == TxpMode.RELIABLE_ORDERED)
        {
            return reliableChannel;
        }

        if (mode == TxpMode.UNRELIABLE_ORDERED)
        {
            return unreliableChannel;
        }

        if (mode == TxpMode.RAW_UDP)
        {
            return rawChannel;
        }

        // Any other mode yields null, so SendData would throw on it.
        return null;
    }

    /// <summary>
    /// Averages the reliable and ping RTTs when both exist, e.g. 40 and 60 give 50; -1 means no
    /// samples yet.
    /// </summary>
    public int GetAverageRTT()
    {
        if (reliableChannel.ProvidesRTT())
        {
            var relRTT = GetAverageReliableRTT();
            var unrelRTT = GetAverageUnreliableRTT();

            if (relRTT > -1 && unrelRTT > -1)
            {
                return (relRTT + unrelRTT) / 2;
            }

            if (relRTT > -1)
            {
                return relRTT;
            }

            return unrelRTT;
        }

        return GetAverageUnreliableRTT();
    }

    public int GetAverageReliableRTT()
    {
        if (reliableChannel.ProvidesRTT())
        {
            // The cast holds when ProvidesRTT is true, because only reliable channel types report
            // RTT.
            return (int)((BaseReliableChannel)reliableChannel).GetCurrentRTT();
        }

        return GetAverageUnreliableRTT();
    }

    public int GetAverageUnreliableRTT()
    {
        lock (lastRTTValues)
        {
            if (lastRTTValues.Count == 0)
            {
                return -1;
            }

            long rttSum = 0;
            foreach (var rtt in lastRTTValues)
            {
                rttSum += rtt;
            }

            // Integer mean over at most ten samples, e.g. 30, 45 and 50 give 41.
            return (int)(rttSum / lastRTTValues.Count);
        }
    }

    public long GetLastPingSendTime()
    {
        return lastPingSendTime;
    }

    public static long GetInPacketCount()
    {
        return stats.totPacketsIn;
    }

    public static long GetOutPacketCount()
    {
        return stats.totPacketsOut;
    }

    public static long GetInBytes()
    {
        return stats.totBytesIn;
    }

    public static long GetOutBytes()
    {
        return stats.totBytesOut;
    }

    public static long GetRtxCount()
    {
        return stats.rtxCount;
    }

    public static long GetRtxPercent()
    {
        // Guards the division; otherwise e.g. 5 retransmissions over 200 packets sent give 2
        // (integer percent).
        if (stats.totPacketsOut == 0)
        {
            return 0;
        }

        return stats.rtxCount * 100 / stats.totPacketsOut;
    }

    public void AddInBytes(long inBytes)
    {
        Interlocked.Add(ref stats.totBytesIn, inBytes);
    }

    public void AddOutBytes(long outBytes)
    {
        Interlocked.Add(ref stats.totBytesOut, outBytes);
    }

    public void AddInPacket()
    {
        Interlocked.Increment(ref stats.totPacketsIn);
    }

    public void AddOutPacket()
    {
        Interlocked.Increment(ref stats.totPacketsOut);
    }

    public void AddRtx()
    {
        Interlocked.Increment(ref stats.rtxCount);
    }

    public string Version()
    {
        return VERSION;
    }

    /// <summary>
    /// ACK_PASSIVE picks ReliableChannelV2, NACK_PASSIVE ReliableChannelV3, and any other value the
    /// default ReliableChannel.
    /// </summary>
    private BaseChannel initReliableChannel(int value)
    {
        if (value == TransportConfig.ReliableImpl.ACK_PASSIVE)
        {
            return new ReliableChannelV2(this);
        }

        if (value == TransportConfig.ReliableImpl.NACK_PASSIVE)
        {
            return new ReliableChannelV3(this);
        }

        return new ReliableChannel(this);
    }

    private void handlePingPacket(PingPacket packet, EndPoint sender)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        if (!packet.IsPing()) // -- pong
        {
            // A pong that arrives before any ping has been sent gives no sample; it only sets the
            // send time.
            if (lastPingSendTime > 0)
            {
                var rtt = now - lastPingSendTime;

                lock (lastRTTValues)
                {
                    // Drops the oldest sample so the window holds at most MAX_RTT_AVG_VALUES.
                    if (lastRTTValues.Count >= MAX_RTT_AVG_VALUES)
                    {
                        lastRTTValues.RemoveLast();
                    }

                    lastRTTValues.AddFirst(rtt);
                }
            }
            else
            {
                lastPingSendTime = now;
            }
        }
        else // -- ping
        {
            // The pong goes out before the owner's ping handler runs, so a slow or throwing
            // handler cannot delay or block the reply.
            sendPong(sender);
            IncomingPingHandler(sender);
        }
    }

    private void sendPong(EndPoint dest)
    {
        var pong = PingPacket.GetEncodedPong();

        AddOutBytes(pong.Length);
        AddOutPacket();

        OutgoingDataHandler.Invoke(pong, dest, TxpMode.RAW_UDP);
    }

    private class Stats
    {
        internal long rtxCount;
        internal long totBytesIn;
        internal long totBytesOut;
        internal long totPacketsIn;

        internal long totPacketsOut;
    }
}
