/*
 * A Room variable that adds private and persistent flags.
 */
namespace Zaltara.Client.Entities.Variables
{
    public interface RoomVariable : Variable
    {
        bool IsPrivate
        {
            get;
        }

        bool IsPersistent
        {
            get;
        }
    }
}
