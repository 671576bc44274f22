using System.Collections.Generic;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities.Managers
{
    /// <summary>
    /// The BuddyManager is the client side component that holds the Buddy List data.<br/>
    /// Using this manager it's possible to search for Buddies, get their status,
    /// and iterate the whole list, on-line or off-line Buddies.
    /// <br/>
    /// To access the entire BuddyList use ElneRenClient.BuddyList.
    /// Only accessible if the BuddyList is initialized
    /// </summary>
    public interface IBuddyManager
    {
        /// <summary>
        /// Indicates if the Buddy list has been successfully initialized
        /// </summary>
        public bool IsInited
        {
            // Check this first. The interface contract above makes the other members usable only
            // once the list is initialized.
            get;
        }


        /// <summary>
        /// Returns a list of Buddy objects that represents all the contacts of the current user. 
        /// If the current user has no buddies, then this method will return an empty list. 
        /// </summary>
        public IList<Buddy> BuddyList
        {
            get;
        }


        /// <summary>
        /// Returns a list of all the current user buddies that are currently offline. 
        /// </summary>
        public IList<Buddy> OfflineBuddies
        {
            get;
        }


        /// <summary>
        /// Returns a list of all the current user buddies that are currently online. 
        /// </summary>
        public IList<Buddy> OnlineBuddies
        {
            get;
        }


        /// <summary>
        /// Returns the list of valid states that can be used. 
        /// The valid states are defined by the server configuration file.
        /// It can be null if the server does not define any valid custom states.
        /// </summary>
        public IList<string> BuddyStates
        {
            // Unlike BuddyList, this may be null, so check it before iterating.
            get;
        }


        /// <summary>
        /// Returns the online state of the current user. Buddy instances have also the same method to read the state of any other user contact.
        /// </summary>
        public bool MyOnlineState
        {
            get;
        }


        /// <summary>
        /// Returns the nickname of the current user. Each buddy can call the Buddy.GetBuddyNickName() method to get his Buddy's nickname.
        /// </summary>
        public string MyNickname
        {
            get;
        }


        /// <summary>
        /// Returns the displayName of the current user. Each buddy can call the Buddy.GetBuddyDisplayName() method to get his Buddy's displayName.
        /// </summary>
        public string MyDisplayName
        {
            get;
        }


        /// <summary>
        /// Returns the current user's state. The state value could be any of the valid states stored in the buddyStates property. 
        /// If no valid state are available the state is null. Buddy instances have also the same method to read the state of any other user contact.
        /// </summary>
        public string MyState
        {
            // This is null when no valid states exist, so null-check it together with BuddyStates.
            get;
        }
        


        /// <summary>
        /// Returns true if the specified Buddy name is in the Buddy list.
        /// </summary>
        /// <param name="name">the Buddy name</param>
        public bool ContainsBuddy(string name);


        /// <summary>
        /// Returns the Buddy instance with the specified Id from the current buddy list.
        ///  If no buddy matching that Id is found, null is returned. 
        /// </summary>
        /// <param name="id">the id of the Buddy</param>
        public Buddy GetBuddyById(int id);


        /// <summary>
        /// Returns the Buddy instance with the specified name from the current buddy list.
        /// If no buddy matching that name is found, null is returned. 
        /// </summary>
        /// <param name="name">the name of the Buddy</param>
        public Buddy GetBuddyByName(string name);


        /// <summary>
        /// Returns the Buddy instance with the specified nickname from the current buddy list. 
        /// If no buddy matching that nickname is found, null is returned. The nickname must be defined on the server.
        /// </summary>
        public Buddy GetBuddyByNickname(string nickname);


        /// <summary>
        /// a BuddyVariable instance from the current client
        /// </summary>
        public BuddyVariable GetMyVariable(string varName);


        /// <summary>
        /// Returns a List containing all the Buddy Variables of the current client
        /// </summary>
        public IList<BuddyVariable> GetMyVariables();



    }
}
