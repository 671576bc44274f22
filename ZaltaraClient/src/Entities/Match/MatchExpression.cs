using System;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Entities.Match
{
    /// <summary>
    /// A condition on a variable or property, optionally chained to the conditions before it with
    /// And or Or. The chain is evaluated from left to right, without precedence.
    /// </summary>
    public class MatchExpression
    {
        internal static readonly string AND = "AND";
        internal static readonly string OR = "OR";

        private readonly string varName;
        private readonly IMatcher condition;
        private readonly object value;

        // The expression this one is chained to, and the operator joining them; both null for the
        // first condition of a chain.
        private MatchExpression previous;
        private string logicOp;

        public MatchExpression(string varName, IMatcher condition, object value)
        {
            this.varName = varName;
            this.condition = condition;
            this.value = value;
        }

        /// <summary>
        /// Returns a new expression for the whole chain; this one is left unchanged.
        /// </summary>
        public MatchExpression And(string varName, IMatcher condition, object value)
        {
            return new MatchExpression(varName, condition, value) { previous = this, logicOp = AND };
        }

        public MatchExpression Or(string varName, IMatcher condition, object value)
        {
            return new MatchExpression(varName, condition, value) { previous = this, logicOp = OR };
        }

        /// <summary>
        /// One element per condition, first condition first. Each element is an array of
        /// [name, matcher type (byte), matcher symbol, value], followed by the operator that joins
        /// it to the conditions before it ("AND" or "OR") on every element but the first.
        /// </summary>
        internal ISFSArray ToSOLLAVOArray()
        {
            ISFSArray arr = previous != null ? previous.ToSOLLAVOArray() : SOLLAVOArray.NewInstance();

            ISFSArray cond = SOLLAVOArray.NewInstance();
            cond.AddString(varName);
            cond.AddByte((byte)condition.Type);
            cond.AddString(condition.Symbol);

            // A value that does not fit the matcher type throws here.
            switch (condition.Type)
            {
                case BoolMatch.TYPE:
                    cond.AddBool((bool)value);
                    break;

                case NumberMatch.TYPE:
                    cond.AddDouble(Convert.ToDouble(value));
                    break;

                default:
                    cond.AddString((string)value);
                    break;
            }

            if (logicOp != null)
            {
                cond.AddString(logicOp);
            }

            arr.AddSOLLAVOArray(cond);
            return arr;
        }
    }
}
