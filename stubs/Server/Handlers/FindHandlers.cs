// A stand-in for the game server, not the real one.
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Match;
using Zaltara.Client.Requests;

namespace Zaltara.Server
{
    /// <summary>Find rooms and find users, by evaluating the match expression on their variables.</summary>
    public sealed partial class GameServer
    {
        private void RegisterFindHandlers()
        {
            On(0, BaseRequest.FindRooms, OnFindRooms);
            On(0, BaseRequest.FindUsers, OnFindUsers);
        }

        private void OnFindRooms(Session s, Frame f)
        {
            ISFSArray expr = f.Params.GetSOLLAVOArray(FindRoomsRequest.KEY_EXPRESSION);
            IEnumerable<ZoneRoom> found = Zone.Rooms.Values.Where(r => Matches(expr, r.Variables));

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutSOLLAVOArray(FindRoomsRequest.KEY_FILTERED_ROOMS, RoomList(found));
            Reply(s, f, BaseRequest.FindRooms, o);
        }

        private void OnFindUsers(Session s, Frame f)
        {
            ISFSArray expr = f.Params.GetSOLLAVOArray(FindUsersRequest.KEY_EXPRESSION);
            IEnumerable<ZoneUser> found = Zone.Users.Values
                .Where(u => u.DroppedAt == null && Matches(expr, u.Variables.Where(v => !IsFlagSet(v.Value, 3)).ToDictionary(v => v.Key, v => v.Value)));

            ISFSObject o = SOLLAVOObject.NewInstance();
            o.PutSOLLAVOArray(FindUsersRequest.KEY_FILTERED_USERS, UserList(found, null, s.User));
            Reply(s, f, BaseRequest.FindUsers, o);
        }

        /// <summary>
        /// Evaluates the array of MatchExpression.ToSOLLAVOArray: conditions
        /// [name, matcher type, symbol, value, ("AND"|"OR" from the second on)], left to right
        /// without precedence, against variable arrays. A missing variable does not match.
        /// </summary>
        private static bool Matches(ISFSArray expr, Dictionary<string, ISFSArray> vars)
        {
            bool result = true;

            for (int i = 0; i < expr.Size(); i++)
            {
                ISFSArray c = expr.GetSOLLAVOArray(i);
                bool value = vars.TryGetValue(c.GetString(0), out ISFSArray v) && Compare(c, v.GetWrappedElementAt(2).Data);

                if (i == 0)
                    result = value;
                else if (c.GetString(4) == "OR")
                    result = result || value;
                else
                    result = result && value;
            }

            return result;
        }

        private static bool Compare(ISFSArray cond, object actual)
        {
            string symbol = cond.GetString(2);

            switch (cond.GetByte(1))
            {
                case BoolMatch.TYPE:
                    return actual is bool b && (symbol == "==") == (b == cond.GetBool(3));

                case NumberMatch.TYPE:
                    if (actual is not (byte or short or int or long or float or double))
                        return false;

                    int cmp = Convert.ToDouble(actual).CompareTo(cond.GetDouble(3));
                    return symbol switch
                    {
                        "==" => cmp == 0,
                        "!=" => cmp != 0,
                        ">" => cmp > 0,
                        ">=" => cmp >= 0,
                        "<" => cmp < 0,
                        _ => cmp <= 0
                    };

                default:
                    if (actual is not string a)
                        return false;

                    string e = cond.GetString(3);
                    return symbol switch
                    {
                        "==" => a == e,
                        "!=" => a != e,
                        "contains" => a.Contains(e),
                        "startsWith" => a.StartsWith(e),
                        _ => a.EndsWith(e)
                    };
            }
        }
    }
}
