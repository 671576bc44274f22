using System.Collections.Generic;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities
{
    /// <summary>
    /// A contact in the current user's buddy list. It is the public surface of
    /// <see cref="BaseBuddy"/>; only the library changes its state.
    /// </summary>
    public interface Buddy
    {
        int Id
        {
            get;
        }

        string Name
        {
            get;
        }

        bool IsBlocked
        {
            get;
        }

        bool IsOnline
        {
            get;
        }

        bool IsTemp
        {
            get;
        }

        string State
        {
            get;
        }

        string Nickname
        {
            get;
        }

        string DisplayName
        {
            get;
        }

        bool ContainsVariable(string varName);

        BuddyVariable GetVariable(string varName);

        IList<BuddyVariable> GetVariables();

        IList<BuddyVariable> GetOfflineVariables();

        IList<BuddyVariable> GetOnlineVariables();
    }
}
