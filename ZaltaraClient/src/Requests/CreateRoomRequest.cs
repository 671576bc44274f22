/*
 * Turns a RoomSettings object into a room-creation payload. Validate and Execute call the static
 * ValidateSettings and PutSettings, which the cluster join-or-create request also calls, so both
 * requests check and encode settings the same way. ValidateSettings only adds messages to the
 * caller's list, and the caller decides whether to throw. Execute then adds the autoJoin flag.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Entities.Variables;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Creates a room from its settings; with autoJoin the server also joins the creator, and
    /// answers that join as a JoinRoom reply.
    /// </summary>
    public sealed class CreateRoomRequest : BaseRequest
    {
        internal static readonly string KEY_ROOM = "r";
        internal static readonly string KEY_NAME = "n";
        internal static readonly string KEY_PASSWORD = "p";
        internal static readonly string KEY_GROUP_ID = "g";
        internal static readonly string KEY_ISGAME = "ig";
        internal static readonly string KEY_MAXUSERS = "mu";
        internal static readonly string KEY_MAXSPECTATORS = "ms";
        internal static readonly string KEY_ROOMVARS = "rv";
        internal static readonly string KEY_AUTOJOIN = "aj";

        private readonly RoomSettings settings;
        private readonly bool autoJoin;

        public CreateRoomRequest(RoomSettings settings, bool autoJoin = false) : base(BaseRequest.CreateRoom)
        {
            this.settings = settings;
            this.autoJoin = autoJoin;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            ValidateSettings(settings, errors);

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("CreateRoom request error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            // The settings keys are written straight into this request's own payload, while the
            // cluster request nests them in a sub-object.
            PutSettings(sfso, settings);

            // The flag is always sent, so a false value is explicit and never absent.
            sfso.PutBool(KEY_AUTOJOIN, autoJoin);
        }

        /// <summary>
        /// Shared with the cluster request, which sends the same settings for the room it may
        /// create.
        /// </summary>
        internal static void ValidateSettings(RoomSettings settings, List<string> errors)
        {
            // A null settings object adds its own message and returns at once, so the checks below
            // never dereference null.
            if (settings == null)
            {
                errors.Add("RoomSettings cannot be null");
                return;
            }

            if (settings.Name == null || settings.Name.Length == 0)
            {
                errors.Add("Missing room name");
            }

            // MaxUsers of 0 is rejected, while MaxSpectators of 0 is accepted, so a room may allow
            // no spectators but needs at least one player slot.
            if (settings.MaxUsers < 1)
            {
                errors.Add("maxUsers must be > 0");
            }

            if (settings.MaxSpectators < 0)
            {
                errors.Add("maxSpectators must be >= 0");
            }
        }

        /// <summary>
        /// Writes every settings key unconditionally. It assumes ValidateSettings has already
        /// passed, since settings is dereferenced without a check.
        /// </summary>
        internal static void PutSettings(ISFSObject obj, RoomSettings settings)
        {
            obj.PutString(KEY_NAME, settings.Name);
            // A null password is sent as an empty string.
            obj.PutString(KEY_PASSWORD, settings.Password ?? "");
            obj.PutString(KEY_GROUP_ID, settings.GroupId);
            obj.PutBool(KEY_ISGAME, settings.IsGame);
            obj.PutInt(KEY_MAXUSERS, settings.MaxUsers);
            obj.PutInt(KEY_MAXSPECTATORS, settings.MaxSpectators);

            // The variables array is always written, and stays empty when Variables is null.
            ISFSArray vars = SOLLAVOArray.NewInstance();

            if (settings.Variables != null)
            {
                foreach (RoomVariable rv in settings.Variables)
                {
                    // Each RoomVariable must be a BaseVariable instance; any other implementation
                    // makes this cast throw InvalidCastException.
                    vars.AddSOLLAVOArray(((BaseVariable)rv).ToSOLLAVOArray());
                }
            }

            obj.PutSOLLAVOArray(KEY_ROOMVARS, vars);
        }
    }
}
