using System.Collections.Generic;
using Zaltara.Client.Exceptions;

namespace Zaltara.Client.Requests
{
    /// <summary>
    /// Sends no parameters; the reply carries the name of the zone that was left.
    /// </summary>
    public sealed class LogoutRequest : BaseRequest
    {
        internal static readonly string KEY_ZONE_NAME = "zn";

        public LogoutRequest() : base(BaseRequest.Logout)
        {
        }

        internal override void Validate(ElneRen sollavo)
        {
            if (sollavo.MySelf == null)
            {
                throw new SOLLAVOValidationException("LogoutRequest Error", new List<string> { "You are not logged in at the moment!" });
            }
        }

        internal override void Execute(ElneRen sollavo)
        {
        }
    }
}
