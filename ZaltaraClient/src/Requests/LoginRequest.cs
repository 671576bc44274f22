/*
 * Logs the client into a zone. The constructor stores the user name, password, zone and params.
 * Validate refuses a client that is already logged in, and falls back to the configured zone when
 * none was given. Execute sends the zone and the user name, a hashed or empty password, and the
 * params when present. Validate must run before Execute, because it is what fills in the zone.
 */
using System.Collections.Generic;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Exceptions;
using Zaltara.Client.Util;

namespace Zaltara.Client.Requests
{
    public sealed class LoginRequest : BaseRequest
    {
        internal static readonly string KEY_ZONE_NAME = "zn";
        internal static readonly string KEY_USER_NAME = "un";
        internal static readonly string KEY_PASSWORD = "pw";
        internal static readonly string KEY_PARAMS = "p";
        internal static readonly string KEY_PRIVILEGE_ID = "pi";
        internal static readonly string KEY_ID = "id";
        internal static readonly string KEY_ROOMLIST = "rl";
        internal static readonly string KEY_RECONNECTION_SECONDS = "rs";

        /// <summary>
        /// Read inside the reply's params object, not the reply itself.
        /// </summary>
        internal static readonly string KEY_CLUSTER_SID = "sid";

        private readonly string userName;
        private readonly string password;
        private readonly ISFSObject parameters;
        /// <summary>
        /// Not readonly, because Validate may replace a null value with the configured zone.
        /// </summary>
        private string zoneName;

        /// <summary>
        /// A null zone name means the Zone of the client's config.
        /// </summary>
        public LoginRequest(string userName, string password = "", string zoneName = null, ISFSObject parameters = null) : base(BaseRequest.Login)
        {
            this.userName = userName;
            this.password = password;
            this.zoneName = zoneName;
            this.parameters = parameters;
        }

        internal override void Validate(ElneRen sollavo)
        {
            List<string> errors = new();

            // A login is refused while MySelf is set; a LogoutRequest must succeed first.
            if (sollavo.MySelf != null)
            {
                errors.Add("You are already logged in. Logout first");
            }

            // Only null triggers the config fallback: an explicit "" is kept and then rejected
            // below.
            if (zoneName == null)
            {
                zoneName = sollavo.Config.Zone;
            }

            // This also catches a config whose Zone is null or empty.
            if (zoneName == null || zoneName.Length == 0)
            {
                errors.Add("Missing Zone name");
            }

            if (errors.Count > 0)
            {
                throw new SOLLAVOValidationException("LoginRequest Error", errors);
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
            sfso.PutString(KEY_ZONE_NAME, zoneName);
            // A null user name is sent as an empty string.
            sfso.PutString(KEY_USER_NAME, userName ?? "");

            // The password never travels in clear: a non-empty one is sent as its SHA-256 hex
            // digest, an empty one as an empty string.
            sfso.PutString(KEY_PASSWORD, string.IsNullOrEmpty(password) ? "" : PasswordUtil.SHA256Password(password));

            if (parameters != null)
            {
                sfso.PutSOLLAVOObject(KEY_PARAMS, parameters);
            }
        }
    }
}
