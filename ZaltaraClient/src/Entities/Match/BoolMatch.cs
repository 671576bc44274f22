namespace Zaltara.Client.Entities.Match
{
    /// <summary>
    /// Matchers for bool values. The value of the expression is sent as a bool.
    /// </summary>
    public class BoolMatch : IMatcher
    {
        internal const int TYPE = 0;

        public static readonly BoolMatch EQUALS = new BoolMatch("==");
        public static readonly BoolMatch NOT_EQUALS = new BoolMatch("!=");

        private readonly string symbol;

        private BoolMatch(string symbol)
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
