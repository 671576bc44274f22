namespace Zaltara.Client.Entities.Variables
{
    /// <summary>
    /// Adds only IsOffline to the Variable contract.
    /// </summary>
    public interface BuddyVariable : Variable
    {
        /// <summary>
        /// Indicated if the variable is a 'Offline' buddy variable.
        /// </summary>
		bool IsOffline
        {
            get;
        }

    }
}
