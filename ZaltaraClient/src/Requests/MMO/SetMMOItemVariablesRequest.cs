/*
 * Defines the short keys that name the room id, item id and variable list fields of an MMO
 * item-variables request.
 */
namespace Zaltara.Client.Requests.MMO
{
    internal class SetMMOItemVariablesRequest
    {
        public SetMMOItemVariablesRequest ()
        {
        }
        public static readonly string KEY_ROOM_ID = "r";
        public static readonly string KEY_ITEM_ID = "i";
        public static readonly string KEY_VAR_LIST = "v";
    }
}
