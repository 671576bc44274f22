/*
 * Tracks one reconnection cycle: the parameterless constructor makes it pending, stamps it with
 * the current Unix milliseconds and sets the counter to 1, which IncCounter raises once per
 * attempt.
 */
namespace Zaltara.Client.BitSwarm;

internal class ReconnectionState(bool isPending, long firstAttemptTime, int counter)
{
    public ReconnectionState() : this(true, DateTimeOffset.Now.ToUnixTimeMilliseconds(), 1)
    {
    }

    public bool IsPending => isPending;

    public long FirstAttemptTime => firstAttemptTime;

    public int Counter => counter;

    public void IncCounter() => counter++;

    public override string ToString() => $"[ Pending: {isPending}, Counter: {counter} ]";
}
