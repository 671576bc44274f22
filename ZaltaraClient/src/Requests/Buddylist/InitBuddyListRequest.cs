namespace Zaltara.Client.Requests.Buddylist
{
    /// <summary>
    /// Sends no parameters. The reply carries the buddy list, my buddy variables and the buddy
    /// states; a repeated init replaces the list.
    /// </summary>
    public sealed class InitBuddyListRequest : BaseRequest
    {
        internal static readonly string KEY_BLIST = "bl";
        internal static readonly string KEY_BUDDY_STATES = "bs";
        internal static readonly string KEY_MY_VARS = "mv";

        public InitBuddyListRequest() : base(BaseRequest.InitBuddyList)
        {
        }

        internal override void Validate(ElneRen sollavo)
        {
        }

        internal override void Execute(ElneRen sollavo)
        {
        }
    }
}
