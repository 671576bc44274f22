using System.Collections.Generic;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// A room whose users and MMOItems are only those near the client (its proximity list), kept
    /// up to date by the SetUserPosition handler.
    /// </summary>
    public class MMORoom : SOLLAVORoom
    {
        protected Dictionary<int, IMMOItem> items = new Dictionary<int, IMMOItem>();

        public MMORoom(int id, string name, string groupId) : base(id, name, groupId)
        {
        }

        /// <summary>
        /// Returns the MMOItem with the given id, or null if it is not in the proximity list.
        /// </summary>
        public IMMOItem GetMMOItem(int id)
        {
            return items.TryGetValue(id, out IMMOItem item) ? item : null;
        }

        internal void AddMMOItem(IMMOItem item)
        {
            items[item.Id] = item;
        }

        internal void RemoveMMOItem(int id)
        {
            items.Remove(id);
        }
    }
}
