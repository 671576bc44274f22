namespace Zaltara.Client.Entities.Match
{
    /// <summary>
    /// A matcher used to compare values inside a match expression
    /// </summary>
    public interface IMatcher
    {
        /// <summary>
        /// The symbol of the matcher
        /// </summary>
        string Symbol
        {
            get;
        }

        /// <summary>
        /// The type of value the matcher applies to
        /// </summary>
        int Type
        {
            // Type is an int code, not a .NET type, so matchers are grouped by number.
            get;
        }

    }
}
