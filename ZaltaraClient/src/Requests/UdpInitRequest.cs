/*
 * Builds the UDP initialization message. The constructor writes a handshake flag of 1 and the
 * user's id into the payload, and Validate and Execute add nothing more.
 */
using Zaltara.Client.Entities;

namespace Zaltara.Client.Requests
{
    class UdpInitRequest : BaseRequest
    {
        internal static readonly string KEY_HANDSHAKE = "h";
        internal static readonly string KEY_RDP_CFG = "rc";
        internal static readonly string KEY_USER = "u";
        internal static readonly string KEY_MAX_IDLE_SECS = "ms";
        internal static readonly string KEY_UDP_KEEPALIVE = "uk";

        /// <summary>
        /// mySelf must be non-null, because its Id is read right away.
        /// </summary>
        public UdpInitRequest(User mySelf) : base(BaseRequest.UdpInit)
        {
            sfso.PutByte(KEY_HANDSHAKE, 1);
            sfso.PutInt(KEY_USER, mySelf.Id);
        }

        internal override void Execute(ElneRen sollavo)
        {
        }

        internal override void Validate(ElneRen sollavo)
        {
        }
    }
}
