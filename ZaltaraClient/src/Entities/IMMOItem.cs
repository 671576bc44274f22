using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;
using System.Collections.Generic;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// Identified by Id and carries its own set of IMMOItemVariable values.
    /// </summary>
    public interface IMMOItem
    {
        /// <summary>
        /// The unique ID of this MMOItem
        /// </summary>
        public int Id
        {
            get;
        }


        /// <summary>
        /// The AOI entrypoint of this MMOItem
        /// </summary>
        public Vec3D AOIEntryPoint
        {
            get;
        }


        /// <summary>
        /// Lets callers test whether a variable exists without fetching it.
        /// </summary>
        public bool ContainsVariable(string varName);


        /// <summary>
        /// Returns the MMOItem variable with the specified name
        /// </summary>
        public IMMOItemVariable GetVariable(string varName);


        /// <summary>
        /// Returns all variables owned by this MMOItem instance
        /// </summary>
        public IList<IMMOItemVariable> GetVariables();



    }
}
