namespace Zaltara.Client.Core
{
    /// <summary>
    /// Represents a delegate that handles SOLLAVO API events.
    /// </summary>
    /// <param name="evt">The event object containing information about the event.</param>
    public delegate void EventListenerDelegate(ApiEvent evt);
}
