using System.Collections.Generic;
using Zaltara.Client.Entities.Variables;

namespace Zaltara.Client.Entities.Managers
{
    /// <summary>
    /// Holds the buddy list by buddy name (ids are looked up by scanning, since a buddy's id is
    /// refreshed when it goes online) and the current user's buddy variables. My online state,
    /// state and nickname are read from my reserved buddy variables (ReservedBuddyVariables).
    /// </summary>
    internal abstract class BaseBuddyManager : IBuddyManager
    {
        protected readonly ElneRen sollavo;
        protected readonly object locker = new object();
        protected readonly Dictionary<string, Buddy> buddiesByName = new Dictionary<string, Buddy>();
        protected readonly Dictionary<string, BuddyVariable> myVariables = new Dictionary<string, BuddyVariable>();

        protected BaseBuddyManager(ElneRen sollavo)
        {
            this.sollavo = sollavo;
        }

        public bool IsInited { get; internal set; }

        /// <summary>
        /// Null until the server sends the valid states.
        /// </summary>
        public IList<string> BuddyStates { get; internal set; }

        public IList<Buddy> BuddyList
        {
            get
            {
                lock (locker)
                {
                    return new List<Buddy>(buddiesByName.Values);
                }
            }
        }

        public IList<Buddy> OnlineBuddies
        {
            get
            {
                lock (locker)
                {
                    return buddiesByName.Values.Where(b => b.IsOnline).ToList();
                }
            }
        }

        public IList<Buddy> OfflineBuddies
        {
            get
            {
                lock (locker)
                {
                    return buddiesByName.Values.Where(b => !b.IsOnline).ToList();
                }
            }
        }

        /// <summary>
        /// False before the list is initialized; afterwards true unless my BV_ONLINE variable
        /// holds false. Setting it sets that variable.
        /// </summary>
        public bool MyOnlineState
        {
            get
            {
                if (!IsInited)
                    return false;

                BuddyVariable var = GetMyVariable(ReservedBuddyVariables.BV_ONLINE);
                return var == null || var.BoolValue == true;
            }
            internal set
            {
                SetMyVariable(new SOLLAVOBuddyVariable(ReservedBuddyVariables.BV_ONLINE, value));
            }
        }

        public string MyNickname
        {
            get { return GetMyVariable(ReservedBuddyVariables.BV_NICKNAME)?.StringValue; }
        }

        /// <summary>
        /// My nickname when there is one, otherwise my user name.
        /// </summary>
        public string MyDisplayName
        {
            get { return string.IsNullOrEmpty(MyNickname) ? sollavo.MySelf?.Name : MyNickname; }
        }

        public string MyState
        {
            get { return GetMyVariable(ReservedBuddyVariables.BV_STATE)?.StringValue; }
        }

        public bool ContainsBuddy(string name)
        {
            lock (locker)
            {
                return buddiesByName.ContainsKey(name);
            }
        }

        public Buddy GetBuddyById(int id)
        {
            lock (locker)
            {
                return buddiesByName.Values.FirstOrDefault(b => b.Id == id);
            }
        }

        public Buddy GetBuddyByName(string name)
        {
            lock (locker)
            {
                return buddiesByName.TryGetValue(name, out Buddy buddy) ? buddy : null;
            }
        }

        public Buddy GetBuddyByNickname(string nickname)
        {
            lock (locker)
            {
                return buddiesByName.Values.FirstOrDefault(b => b.Nickname == nickname);
            }
        }

        public BuddyVariable GetMyVariable(string varName)
        {
            lock (locker)
            {
                return myVariables.TryGetValue(varName, out BuddyVariable var) ? var : null;
            }
        }

        public IList<BuddyVariable> GetMyVariables()
        {
            lock (locker)
            {
                return new List<BuddyVariable>(myVariables.Values);
            }
        }

        /// <summary>
        /// Adds the buddy, replacing a buddy of the same name.
        /// </summary>
        internal void AddBuddy(Buddy buddy)
        {
            lock (locker)
            {
                buddiesByName[buddy.Name] = buddy;
            }
        }

        /// <returns>The removed buddy, or null if no buddy has that name</returns>
        internal Buddy RemoveBuddyByName(string name)
        {
            lock (locker)
            {
                return buddiesByName.Remove(name, out Buddy buddy) ? buddy : null;
            }
        }

        /// <summary>
        /// Empties the buddy list and my variables. BuddyStates are kept (a new init keeps them
        /// when it sends none).
        /// </summary>
        internal void ClearAll()
        {
            lock (locker)
            {
                buddiesByName.Clear();
                myVariables.Clear();
            }
        }

        /// <summary>
        /// A NULL variable deletes my variable of that name.
        /// </summary>
        internal void SetMyVariable(BuddyVariable var)
        {
            lock (locker)
            {
                if (var.IsNull)
                {
                    myVariables.Remove(var.Name);
                }
                else
                {
                    myVariables[var.Name] = var;
                }
            }
        }

        internal void SetMyVariables(IList<BuddyVariable> variables)
        {
            foreach (BuddyVariable var in variables)
            {
                SetMyVariable(var);
            }
        }
    }
}
