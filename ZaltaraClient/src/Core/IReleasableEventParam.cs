namespace Zaltara.Client.Core
{
    /// <summary>
    /// Marks an event parameter as a resource that should not remain alive after event dispatching.
    /// </summary>
    /// <remarks>
    /// Internal use only: must be defined in the Core namespace because it's used also in the internal EventDispatcher class.
    /// </remarks>
    public interface IReleasableEventParam
    {
        /// <summary>
        /// Explicitly triggers the destruction of the parameter if it's not used in any listener.
        /// </summary>
        public void Release();
    }
}
