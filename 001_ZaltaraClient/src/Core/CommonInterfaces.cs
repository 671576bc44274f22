namespace Zaltara.Client.Core
{
    /// <summary>
    /// This delegate is called every time the ElneRen client receives a sigle callback from the server during the 
    /// execution of a particular process e.g. Join Room, Login, etc...<br/>
    /// <br/>
    /// This delegate will also be called for Server-side events e.g. SOLLAVOEvent::USER_ENTER_ROOM, etc... 
    /// </summary>
    public delegate void EventListenerDelegate(ApiEvent evt);

    /// <summary>
    /// Implemented by types that expose an EventDispatcher for registering listeners.
    /// </summary>
    interface IDispatchable
    {
        EventDispatcher Dispatcher { get; }

    }

    interface IReleasableEventParam
    {

        void Release();
    }
}
