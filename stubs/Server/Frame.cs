// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;

namespace Zaltara.Server
{
    /// <summary>
    /// One decoded message: controller, action, and either a params object or raw bytes.
    /// ReplyVia, when a transport other than the session's own stream set it (UDP), sends
    /// replies back the way the message came.
    /// </summary>
    internal sealed class Frame
    {
        public int Controller;
        public int Action;
        public ISFSObject Params;
        public byte[] Raw;
        public Action<int, int, ISFSObject> ReplyVia { get; set; }

        public bool IsRaw
        {
            get { return Raw != null; }
        }
    }
}
