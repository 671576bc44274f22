using System.Collections.Generic;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// The settings of a room to create. Only Name has no usable default.
    /// </summary>
    public class RoomSettings
    {
        public RoomSettings(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>
        /// An empty password makes a room without password.
        /// </summary>
        public string Password { get; set; } = "";
        public string GroupId { get; set; } = "default";
        public bool IsGame { get; set; }
        public int MaxUsers { get; set; } = 10;
        public int MaxSpectators { get; set; } = 0;
        public IList<RoomVariable> Variables { get; set; } = new List<RoomVariable>();
    }
}
