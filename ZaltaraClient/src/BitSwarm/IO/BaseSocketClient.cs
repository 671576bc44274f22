/*
 * Shared base for socket clients. It holds a logger, the owning client, an event dispatcher and
 * the socket state, and hands listener registration to that dispatcher. Subclasses implement
 * connecting, disconnecting, killing and writing, and set socketState, which IsConnected and
 * SocketState read.
 */
using Zaltara.Client.Core;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;
using System;

namespace Zaltara.Client.BitSwarm.IO
{
    internal abstract class BaseSocketClient : ISocketClient, IDispatchable
    {
        protected readonly ILogger log;

        protected readonly BitSwarmClient bitSwarm;
        protected readonly EventDispatcher evtDispatcher;
        /// <summary>
        /// Written only by subclasses. IsConnected is true solely for SocketState.Connected, so
        /// every other value reads as not connected.
        /// </summary>
        protected SocketState socketState;

        public BaseSocketClient(BitSwarmClient bitSwarm)
        {
            log = ServiceProvider.GetLogger(GetType());

            this.bitSwarm = bitSwarm;
            // The dispatcher is given this instance, and Dispatcher exposes it to satisfy
            // IDispatchable.
            evtDispatcher = new EventDispatcher(this);
        }

        /// <summary>
        /// Init and Destroy do nothing by default; subclasses override them when they need setup or
        /// teardown.
        /// </summary>
        public virtual void Init(object parameters) { }

        public virtual void Destroy(object parameters = null) { }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            evtDispatcher.AddEventListener(eventType, listener);
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            evtDispatcher.RemoveEventListener(eventType, listener);
        }

        public void RemoveAllEventListeners()
        {
            evtDispatcher.RemoveAllEventListeners();
        }

        public EventDispatcher Dispatcher { get => evtDispatcher; }

        public bool IsConnected => socketState == SocketState.Connected;

        public SocketState SocketState => socketState;


        public abstract void Connect(String adr, int port);

        public abstract void Connect(String adr, int port, int timeoutMillis);

        public abstract void Disconnect();

        public abstract void Disconnect(string reason, string errMessage);

        public abstract void Kill();

        public abstract void Write(byte[] data);

        public abstract void Write(byte[] data, TransportType txType);
    }
}
