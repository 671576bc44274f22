using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Managers
{
    /// <summary>
    /// The zone-wide user manager: one User object per user id, shared by every room it is in.
    /// </summary>
    internal class SOLLAVOGlobalUserManager : BaseUserManager
    {
        public SOLLAVOGlobalUserManager(ElneRen sollavo) : base(sollavo)
        {
        }

        /// <summary>
        /// Returns the held user with the id of the array (see SOLLAVOUser.FromSOLLAVOArray for the
        /// layout), or builds and registers it, then sets its player id in the room from the array.
        /// </summary>
        internal BaseUser GetOrCreateUser(ISFSArray userArr, BaseRoom room)
        {
            lock (locker)
            {
                BaseUser user = (BaseUser)GetUserById(userArr.GetInt(0));

                if (user == null)
                {
                    user = SOLLAVOUser.FromSOLLAVOArray(userArr);
                    user.UserManager = this;
                    AddUser(user);
                }

                user.SetPlayerId(userArr.GetShort(3), room);
                return user;
            }
        }
    }
}
