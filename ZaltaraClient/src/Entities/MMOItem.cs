/*
 * Holds an item's id and its named variables. FromSOLLAVOArray reads the id and passes each
 * variable array through SetVariable, so a NULL variable in the first list is dropped just as in a
 * later update. Lookups return null for unknown names.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    public class MMOItem : BaseMMOItem
    {
        protected int id;
        /// <summary>
        /// Keyed by variable name, so a variable with a name already held replaces the old one.
        /// </summary>
        protected Dictionary<string, IMMOItemVariable> variables = new Dictionary<string, IMMOItemVariable>();

        public MMOItem(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Layout: [0] id INT, [1] variables SOLLAVO_ARRAY of MMOItem variable arrays (see
        /// MMOItemVariable.FromSOLLAVOArray), [2] AOI entry point (optional; read by the
        /// SetUserPosition handler through Vec3D.FromArray, not here).
        /// </summary>
        public static MMOItem FromSOLLAVOArray(ISFSArray sfsa)
        {
            MMOItem item = new MMOItem(sfsa.GetInt(0));

            ISFSArray vars = sfsa.GetSOLLAVOArray(1);
            for (int i = 0; i < vars.Size(); i++)
            {
                item.SetVariable(MMOItemVariable.FromSOLLAVOArray(vars.GetSOLLAVOArray(i)));
            }

            return item;
        }

        public override int Id
        {
            get { return id; }
        }

        /// <summary>
        /// FromSOLLAVOArray does not set this; it is assigned only through the internal setter.
        /// </summary>
        public override Vec3D AOIEntryPoint { get; internal set; }

        public override bool ContainsVariable(string varName)
        {
            return variables.ContainsKey(varName);
        }

        public override IMMOItemVariable GetVariable(string varName)
        {
            return variables.TryGetValue(varName, out IMMOItemVariable var) ? var : null;
        }

        public override IList<IMMOItemVariable> GetVariables()
        {
            // A new list, so callers can change it without touching the item's variables.
            return new List<IMMOItemVariable>(variables.Values);
        }

        /// <summary>
        /// A NULL variable deletes the variable of that name.
        /// </summary>
        internal override void SetVariable(IMMOItemVariable var)
        {
            if (var.IsNull)
            {
                variables.Remove(var.Name);
            }
            else
            {
                variables[var.Name] = var;
            }
        }

        internal override void SetVariables(IList<IMMOItemVariable> variables)
        {
            // Applied in list order, so a later entry of the same name wins; for example [x=1,
            // x=NULL] leaves x absent.
            foreach (IMMOItemVariable var in variables)
            {
                SetVariable(var);
            }
        }

        internal override void RemoveVariable(string varName)
        {
            variables.Remove(varName);
        }
    }
}
