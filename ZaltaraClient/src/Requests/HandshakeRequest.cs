namespace Zaltara.Client.Requests
{
    /// <summary>
    /// The first request on every new connection. ElneRen sends it without Validate and Execute,
    /// so the payload is packed at construction.
    /// </summary>
    class HandshakeRequest : BaseRequest
    {
        internal static readonly string KEY_API = "api";
        internal static readonly string KEY_CLIENT_TYPE = "cl";

        /// <summary>
        /// A string token in the request; in the reply a bool telling whether the session was
        /// resumed.
        /// </summary>
        internal static readonly string KEY_RECONNECTION_TOKEN = "rt";
        internal static readonly string KEY_SESSION_TOKEN = "tk";
        internal static readonly string KEY_COMPRESSION_THRESHOLD = "ct";
        internal static readonly string KEY_MAX_MESSAGE_SIZE = "ms";
        internal static readonly string KEY_AUDIO_STREAMING_ENABLED = "ae";

        public HandshakeRequest(string apiVersion, string reconnectionToken, string clientDetails) : base(BaseRequest.Handshake)
        {
            sfso.PutString(KEY_API, apiVersion);
            sfso.PutString(KEY_CLIENT_TYPE, clientDetails);

            // Only a reconnection carries the token of the session to resume.
            if (reconnectionToken != null)
            {
                sfso.PutString(KEY_RECONNECTION_TOKEN, reconnectionToken);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
        }

        internal override void Validate(ElneRen sollavo)
        {
        }
    }
}
