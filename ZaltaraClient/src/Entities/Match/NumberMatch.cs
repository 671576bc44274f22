/*
 * A fixed set of numeric comparison operators, each a shared instance whose symbol and type 1 are
 * written into a MatchExpression condition. The private constructor limits callers to these six.
 */
namespace Zaltara.Client.Entities.Match
{
    /// <summary>
    /// Matchers for numeric values. The value of the expression is sent as a double.
    /// </summary>
    public class NumberMatch : IMatcher
    {
        internal const int TYPE = 1;

        public static readonly NumberMatch EQUALS = new NumberMatch("==");
        public static readonly NumberMatch NOT_EQUALS = new NumberMatch("!=");
        public static readonly NumberMatch GREATER_THAN = new NumberMatch(">");
        public static readonly NumberMatch GREATER_THAN_OR_EQUAL_TO = new NumberMatch(">=");
        public static readonly NumberMatch LESS_THAN = new NumberMatch("<");
        public static readonly NumberMatch LESS_THAN_OR_EQUAL_TO = new NumberMatch("<=");

        private readonly string symbol;

        private NumberMatch(string symbol)
        {
            this.symbol = symbol;
        }

        public string Symbol
        {
            get { return symbol; }
        }

        public int Type
        {
            get { return TYPE; }
        }
    }
}
