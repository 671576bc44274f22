/*
 * Abstract base for MMO items. Callers can read the id, the AOI entry point and the variables, but
 * the entry point setter and every variable mutator are internal, so only code in this assembly
 * can change an item's state.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// <see cref="BaseMMOItem"/> is the main class for representing MMOItems in ElneRenServer.
    /// </summary>
    public abstract class BaseMMOItem : IMMOItem
    {
        public abstract int Id { get; }
        public abstract Vec3D AOIEntryPoint { get; internal set; }
        public abstract bool ContainsVariable(string varName);
        public abstract IMMOItemVariable GetVariable(string varName);
        public abstract IList<IMMOItemVariable> GetVariables();
        internal abstract void SetVariable(IMMOItemVariable var);
        internal abstract void SetVariables(IList<IMMOItemVariable> variables);
        internal abstract void RemoveVariable(string varName);
    }
}
