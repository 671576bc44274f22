namespace Zaltara.Client.Entities.Variables
{
    /// <summary>
    /// Adds only IsPrivate to the Variable contract.
    /// </summary>
    public interface UserVariable : Variable
    {
        /// <summary>
        /// Indicates if the variable is private
        /// </summary>
		bool IsPrivate
        {
            get;
        }

    }
}
