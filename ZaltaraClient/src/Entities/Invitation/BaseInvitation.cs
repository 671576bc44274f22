/*
 * Abstract invitation contract whose Id only this assembly may set; every other member is
 * read-only.
 */
namespace Zaltara.Client.Entities.Invitation
{
    public abstract class BaseInvitation : Invitation
    {
        public abstract int Id { get; internal set; }
        public abstract User Inviter { get; }
        public abstract User Invitee { get; }
        public abstract int SecondsForAnswer { get; }
        public abstract Data.ISFSObject Params { get; }
    }
}
