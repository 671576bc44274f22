/*
 * Turns the server's UDP initialization reply into transport settings. It deserializes the RDP
 * configuration bytes, adds the maximum idle time and keep-alive flag, and hands all three to the
 * socket layer as a UdpHandshake event.
 */
using System.Collections.Generic;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.BitSwarm.Rdp.Core;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace Zaltara.Client.Controllers.System
{
    internal class ResUdpInit : BaseResponseHandler {
        public override void HandleResponse(ElneRen sollavo, IResponse resp) 
        {
            ISFSObject resObj = resp.Content;

            // Build the RDP config object
            byte[] rdpByteCfg = resObj.GetByteArray(UdpInitRequest.KEY_RDP_CFG);
            TransportConfig rdpCfg = TransportConfig.Deserialize(rdpByteCfg);

            // The IsDebugEnabled check avoids building the configuration string when debug logging
            // is off.
            if (log.IsDebugEnabled) log.Debug("RDP Transport cfg: {0}\n", rdpCfg.ToString());

            // The values are boxed into the dictionary as read, and the socket layer reads them
            // back by these SysParam keys.
            Dictionary<string, object> evtParams = new Dictionary<string, object>();
            evtParams[SysParam.RdpCfg] = rdpCfg;
            evtParams[SysParam.MaxUdpIdleSecs] = resObj.GetByte(UdpInitRequest.KEY_MAX_IDLE_SECS);
            evtParams[SysParam.UdpKeepAlive] = resObj.GetBool(UdpInitRequest.KEY_UDP_KEEPALIVE);


            // Forward params to BitSwarm
            SocketEvent evt = new SocketEvent(SocketEvent.UdpHandshake, evtParams);
            // This goes to the BitSwarm dispatcher, not to the ElneRen event listeners.
            sollavo.BitSwarm.Dispatcher.DispatchEvent(evt);
        }
    }
}
