/*
 * One shared static instance per preset, so changing a preset's fields affects every code path
 * that reads that field.
 */
using Zaltara.Client.BitSwarm.Rdp.Core;
using Zaltara.Client.BitSwarm.Rdp.Data;

namespace Zaltara.Client.BitSwarm.Rdp.QoS;

internal static class QoS
{
    public static TransportConfig FAST_DELIVERY = new FastDelivery();
    public static TransportConfig BEST_EFFORT = new BestEffort();
    public static TransportConfig RESILIENT = new Resilient();
    public static TransportConfig HIGH_RELIABILITY = new HighReliability();
}
