/*
 * Turns a server request to connect elsewhere into a ClusterEvent.CONNECTION_REQUIRED event; this
 * handler opens no connection itself.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Client.Controllers.System
{
	class ResGameServerConnectionRequired : BaseResponseHandler
	{
		private static readonly string KEY_HOST = "h";
        private static readonly string KEY_ACCESS_TOKEN = "at";
		private static readonly string KEY_ZONE_NAME = "z";

		public override void HandleResponse(ElneRen sollavo, IResponse resp)
		{
			var m = resp.Content;

			// Host ip/address
			string host = m.GetString(KEY_HOST);
				
			// Security token for game server
			string accessToken = m.GetString(KEY_ACCESS_TOKEN);

			// Zone name
			string zoneName = m.GetString(KEY_ZONE_NAME);

			// Only the host and zone come from the reply. The port is taken from the current
			// config and used for both Port and UdpPort.
			int port = sollavo.Config.Port;
			var clusterCfg = new ConfigData
			{
				Host = host,
				Port = port,
				UdpPort = port,
				Zone = zoneName
			};


			// Setup event params
			IDictionary<string, object> args = new Dictionary<string, object>()
			{
				{ EventParam.ClusterConfigData, clusterCfg},
				{ EventParam.ClusterUserName, sollavo.MySelf.Name},
				{ EventParam.ClusterPassword, accessToken}
            };

			// The access token is passed as the password, and the current user's name as the user
			// name, for the new connection.
			sollavo.DispatchEvent(new ClusterEvent(ClusterEvent.CONNECTION_REQUIRED, args));

        }
	}
}
