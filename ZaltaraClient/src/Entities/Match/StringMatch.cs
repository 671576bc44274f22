/*
 * A fixed set of string operators, each a shared instance. MatchExpression writes its symbol and
 * type 2 into a condition, and the private constructor allows no others.
 */
namespace Zaltara.Client.Entities.Match
{
    /// <summary>
    /// Matchers for string values. The value of the expression is sent as a string.
    /// </summary>
    public class StringMatch : IMatcher
    {
        /// <summary>
        /// MatchExpression handles this type in its default branch, which casts the value to
        /// string, so a value that is not a string throws there.
        /// </summary>
        internal const int TYPE = 2;

        public static readonly StringMatch EQUALS = new StringMatch("==");
        public static readonly StringMatch NOT_EQUALS = new StringMatch("!=");
        public static readonly StringMatch CONTAINS = new StringMatch("contains");
        public static readonly StringMatch STARTS_WITH = new StringMatch("startsWith");
        public static readonly StringMatch ENDS_WITH = new StringMatch("endsWith");

        private readonly string symbol;

        private StringMatch(string symbol)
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
