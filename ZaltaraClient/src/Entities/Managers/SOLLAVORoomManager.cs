/*
 * Concrete room manager; its rooms, groups and locking come from BaseRoomManager.
 */
namespace Zaltara.Client.Entities.Managers
{
    internal class SOLLAVORoomManager : BaseRoomManager
    {
        public SOLLAVORoomManager(ElneRen sollavo) : base(sollavo)
        {
        }
    }
}
