// A stand-in for the game server, not the real one.
namespace Zaltara.Server
{
    /// <summary>
    /// Action ids and keys of the server pushes. The client keeps these in private constants of
    /// its handlers (Controllers/System/ResUserEnterRoom.cs, ResUserCountChange.cs, ResUserLost.cs,
    /// ResRoomLost.cs, ResUserExitRoom.cs, ResClientDisconnect.cs, ResGameServerConnectionRequired.cs)
    /// and in the ids of SystemController.InitRequestHandlers, so they cannot be shared; these must
    /// match them.
    /// </summary>
    internal static class PushKeys
    {
        public const int UserEnterRoom = 1000;
        public const int UserCountChange = 1001;
        public const int UserLost = 1002;
        public const int RoomLost = 1003;
        public const int UserExitRoom = 1004;
        public const int ClientDisconnect = 1005;
        public const int SetMMOItemVariable = 1007;
        public const int LoadBalancerError = 1600;

        public const string ROOM_ID = "r";
        public const string USER = "u";
        public const string USER_COUNT = "uc";
        public const string SPECTATOR_COUNT = "sc";
        public const string DISCONNECT_REASON = "dr";
        public const string HOST = "h";
        public const string ACCESS_TOKEN = "at";
        public const string ZONE_NAME = "z";
    }
}
