/*
 * Concrete buddy manager; its state and behaviour all come from BaseBuddyManager.
 */
namespace Zaltara.Client.Entities.Managers
{
    internal class SOLLAVOBuddyManager : BaseBuddyManager
    {
        public SOLLAVOBuddyManager(ElneRen sollavo) : base(sollavo)
        {
        }
    }
}
