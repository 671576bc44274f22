using Zaltara.Client.Logging;
using Zaltara.Client.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Zaltara.Client.Core
{
    /// <summary>
    /// A utility class for handling event dispatching and listeners.
    /// </summary>
    /// <remarks>
    /// The EventDispatcher class provides the basic functionality for dealing with event listeners and dispatching events. 
    /// It allows for adding, removing, and checking event listeners, as well as dispatching events to registered listeners.
    /// </remarks>
    internal class EventDispatcher
    {
        /// <summary>
        /// There is one list per event type. Lists are created and changed only inside syncLock,
        /// and an emptied list stays in the map.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<EventListenerDelegate>> listeners;
        private readonly object target;
        private readonly ILogger log;
        private readonly object syncLock = new();

        public EventDispatcher(object target)
        {
            this.target = target;
            listeners = new ConcurrentDictionary<string, List<EventListenerDelegate>>();
            log = ServiceProvider.GetLogger(GetType());
        }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            lock (syncLock)
            {
                listeners.TryGetValue(eventType, out var functionList);
                if (functionList == null)
                {
                    functionList = new List<EventListenerDelegate>();
                    // Created on the first listener for a type. The lock keeps two callers from
                    // installing different lists.
                    listeners.TryAdd(eventType, functionList);
                }

                // Adding the same delegate twice is ignored, so it runs at most once per dispatch.
                if (!functionList.Contains(listener))
                {
                    functionList.Add(listener);
                }
            }
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            lock (syncLock)
            {
                listeners.TryGetValue(eventType, out var functionList);
                if (functionList == null)
                {
                    // Removing from an unknown type does nothing.
                    return;
                }

                functionList.Remove(listener);
            }
        }

        public bool HasEventListener(string eventType)
        {
            // Count is checked because removing the last listener leaves an empty list behind.
            return listeners.TryGetValue(eventType, out var functionList) && functionList.Count > 0;
        }

        public void DispatchEvent(ApiEvent evt)
        {
            listeners.TryGetValue(evt.Type, out var functionList);
            if (functionList == null || functionList.Count == 0)
            {
                // Only this path releases anything, since with no listener nobody can retain the
                // value. When listeners exist, the dispatcher releases nothing.
                if (evt.HasReleasableParams)
                {
                    // If there are no listeners, we need to release any releasable parameters
                    foreach (var p in evt.Params.Values)
                    {
                        (p as IReleasableEventParam)?.Release();
                    }
                }
                return;
            }

            // Set the event target
            evt.Target = this.target;

            // Listeners added or removed meanwhile, by a listener or another thread, change the
            // list and not this copy.
            lock (syncLock)
                functionList = new List<EventListenerDelegate>(functionList);

            // Call all listeners
            try
            {
                // The try wraps the whole loop, so a listener that throws skips the ones after it.
                // The error is logged, not rethrown.
                for (int i = 0; i < functionList.Count; i++)
                {
                    functionList[i].Invoke(evt);
                }
            }
            catch (Exception ex)
            {
                log.Exception(LogLevel.ERROR, $"Error dispatching event {evt.Type}", ex);
            }
        }

        public void RemoveAllEventListeners()
        {
            // Later AddEventListener calls recreate lists as needed.
            lock (syncLock)
                listeners.Clear();
        }
    }
}
