using System.Collections.Generic;

namespace Zaltara.Client.Core
{
    /// <summary>
    /// Base class for SOLLAVO API events.
    /// </summary>
    public class ApiEvent
    {
        private IDictionary<string, object> parameters;
        /// <summary>
        /// When true, the dispatcher calls Release on every IReleasableEventParam value if the
        /// event reaches no listener. The flag is fixed at construction.
        /// </summary>
        private readonly bool hasReleasableParams;
        protected string type;
        protected object target;

        internal object Target { get => target; set => target = value; }
        internal bool HasReleasableParams => hasReleasableParams;

        /// <summary>
        /// Returns the type of the event.
        /// </summary>
        public string Type => type;

        public override string ToString()
        {
            // Throws if type is null. The count is of whatever dictionary Params currently holds.
            return $"{GetType().Name}.{type.ToUpper()} ({parameters.Count} params)";
        }

        internal ApiEvent Clone()
        {
            // The clone shares the same parameter dictionary and gets no Target. Adding or
            // removing a parameter through one is seen by the other.
            return new ApiEvent(type, parameters, hasReleasableParams);
        }

        internal ApiEvent(string type, IDictionary<string, object> parameters = null, bool hasReleasableParams = false)
        {
            this.type = type;
            // Null becomes an empty dictionary, so GetParam and ToString work on events created
            // without parameters.
            this.parameters = parameters ?? new Dictionary<string, object>();
            this.hasReleasableParams = hasReleasableParams;
        }

        /// <summary>
        /// Returns a collection of parameters associated with the event.
        /// </summary>
        public IDictionary<string, object> Params { get => parameters; internal set => parameters = value; }

        /// <summary>
        /// Returns the event parameter with the specified name.
        /// </summary>
        /// <param name="name">The name of the parameter to retrieve.</param>
        /// <returns>The value of the event parameter with the specified name, or null if the parameter does not exist.</returns>
        public object GetParam(string name)
        {
            // A missing name leaves value at its default, so the result is null, the same as for a
            // parameter stored with a null value.
            parameters.TryGetValue(name, out object value);
            return value;
        }
    }

    public class ClusterEvent : ApiEvent
    {
        public static readonly string CONNECTION_REQUIRED = "connectionRequired";
        public static readonly string LOAD_BALANCER_ERROR = "loadBalancerError";

        /// <summary>
        /// Cluster events never carry releasable parameters.
        /// </summary>
        internal ClusterEvent(string type, IDictionary<string, object> parameters) : base(type, parameters) { }
        internal ClusterEvent(string type) : base(type, null) { }
    }

    /// <summary>
    /// Defines constants for audio-related events.
    /// </summary>
    public class SOLLAVOAudioEvent : ApiEvent
    {
        public static readonly string INIT = "init";
        public static readonly string PERMISSION = "permission";
        public static readonly string STREAM_START = "streamStart";
        public static readonly string STREAM_STOP = "streamStop";
        public static readonly string OUTGOING_FRAME = "outgoingFrame";
        public static readonly string STREAM_ADD = "streamAdd";
        public static readonly string STREAM_REMOVE = "streamRemove";
        public static readonly string TOGGLE_MUTE = "toggleMute";
        public static readonly string ERROR = "audioError";

        internal SOLLAVOAudioEvent(string type, IDictionary<string, object> parameters, bool hasReleasableParams = false) : base(type, parameters, hasReleasableParams) { }
        internal SOLLAVOAudioEvent(string type) : base(type) { }
    }
}
