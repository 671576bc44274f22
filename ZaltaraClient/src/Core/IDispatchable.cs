/*
 * Marks a type that exposes an EventDispatcher through its Dispatcher property.
 */
namespace Zaltara.Client.Core
{
    interface IDispatchable
    {
        EventDispatcher Dispatcher { get; }

    }
}
