using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Controllers;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Requests
{
    /**
     * Base class for all API requests
     * <para></para>
     * Every message request inherits this class because of a common core contract with ElneRenServer.
     * Each request in fact is composed of an ID which identifies the operation context on the server, and a set of params which is passed
     * within a standard SOLLAVOObject class instance.
     */
    public abstract class BaseRequest : IClientRequest
    {
        /// <summary>
        /// Command id sent with each request. The number identifies the operation on the server, so
        /// a value must not change on the client alone.
        /// </summary>
        internal static readonly int Handshake = 0;
        internal static readonly int Login = 1;
        internal static readonly int Logout = 2;
        internal static readonly int GetRoomList = 3;
        internal static readonly int JoinRoom = 4;
        internal static readonly int AutoJoin = 5;
        internal static readonly int CreateRoom = 6;
        internal static readonly int GenericMessage = 7;
        internal static readonly int ChangeRoomName = 8;
        internal static readonly int ChangeRoomPassword = 9;
        internal static readonly int ObjectMessage = 10;
        internal static readonly int SetRoomVariables = 11;
        internal static readonly int SetUserVariables = 12;
        internal static readonly int CallExtension = 13;
        internal static readonly int LeaveRoom = 14;
        internal static readonly int SubscribeRoomGroup = 15;
        internal static readonly int UnsubscribeRoomGroup = 16;
        internal static readonly int SpectatorToPlayer = 17;
        internal static readonly int PlayerToSpectator = 18;
        internal static readonly int ChangeRoomCapacity = 19;
        internal static readonly int PublicMessage = 20;
        internal static readonly int PrivateMessage = 21;
        internal static readonly int ModeratorMessage = 22;
        internal static readonly int AdminMessage = 23;
        internal static readonly int KickUser = 24;
        internal static readonly int BanUser = 25;
        internal static readonly int ManualDisconnection = 26;
        internal static readonly int FindRooms = 27;
        internal static readonly int FindUsers = 28;
        internal static readonly int PingPong = 29;
        internal static readonly int SetUserPosition = 30;
        internal static readonly int QuickJoinOrCreateRoom = 31;
        internal static readonly int UdpInit = 32;
        internal static readonly int BanUsersFromRoom = 33;
        internal static readonly int UnbanUsersFromRoom = 34;

        internal static readonly int InitBuddyList = 200;
        internal static readonly int AddBuddy = 201;
        internal static readonly int BlockBuddy = 202;
        internal static readonly int RemoveBuddy = 203;
        internal static readonly int SetBuddyVariables = 204;
        internal static readonly int GoOnline = 205;

        internal static readonly int InviteUser = 300;
        internal static readonly int InvitationReply = 301;
        internal static readonly int CreateSOLLAVOGame = 302;
        internal static readonly int QuickJoinGame = 303;
        internal static readonly int JoinRoomInvite = 304;

        /// <summary>
        /// These audio ids reuse the values 0 to 4 that are also used above.
        /// </summary>
        internal static readonly int InitAudio = 0;
        internal static readonly int StartAudioStream = 1;
        internal static readonly int StopAudioStream = 2;
        internal static readonly int AudioStreamData = 3;
        internal static readonly int ToggleAudioStreamMute = 4;

        internal static readonly int ClusterJoinOrCreateRequest = 500;
        internal static readonly int ClusterInviteUsers = 502;

        internal static readonly int GameServerConnectionRequired = 600;

        /**
         * Keys or Error code require standard conversion
         * This list contains that common/standard keys.
         */
        internal static readonly string KEY_ERROR_CODE = "ec";
        internal static readonly string KEY_ERROR_PARAMS = "ep";

        /// <summary>
        /// Subclasses write their parameters into this object in Execute. It is what the Request
        /// property sends.
        /// </summary>
        protected ISFSObject sfso;

        protected int targetController;

        private int id;

        private bool isEncrypted;

        private TransportType txType;

        /**
         * Inner validation of the request must be implemented in each request
         *
         * @param sollavo
         *
         * @throws  SOLLAVOValidationException
         */
        internal abstract void Validate(ElneRen sollavo);

        /**
         * Request execution, takes care of collecting input and filling the core ISFSObject that will travel over the socket
         *
         * @param sollavo - ElneRenClient instance is passed in the internal execution thus giving access to ALL the API
         */
        internal abstract void Execute(ElneRen sollavo);

        /// <summary>
        /// Each request starts with an empty SOLLAVOObject, controller 0 and no encryption. txType
        /// keeps its enum default until set.
        /// </summary>
        internal BaseRequest(int id)
        {
            this.sfso = SOLLAVOObject.NewInstance();
            this.targetController = SystemController.CONTROLLER_ID;
            this.isEncrypted = false;
            this.id = id;
        }

        /// <summary>
        /// Protected setter lets a subclass change the command id after construction. Request reads
        /// the current value.
        /// </summary>
        protected int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public TransportType TransportType
        {
            get { return txType; }
            internal set { txType = value; }
        }

        /// <summary>
        /// Every read builds a new Request that holds this same sfso, not a copy. Values put after
        /// a read still show up in that Request.
        /// </summary>
        public IRequest Request
        {
            get
            {
                return new BitSwarm.IO.Request(targetController, id)
                {
                    IsEncrypted = isEncrypted,
                    Content = sfso,
                    Transport = txType
                };
            }
        }

        /// <summary>
        /// Only the library can retarget a request. The value goes to the Request as its
        /// controller.
        /// </summary>
        public int TargetController
        {
            get { return targetController; }
            internal set { targetController = value; }
        }
    }
}
