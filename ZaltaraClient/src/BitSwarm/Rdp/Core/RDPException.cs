/*
 * Error raised for RDP limits, such as a full fragment buffer or too many fragments.
 */
namespace Zaltara.Client.BitSwarm.Rdp.Core;

internal class RDPException : Exception
{
    public RDPException() { }
    public RDPException(string message) : base(message) { }
}
