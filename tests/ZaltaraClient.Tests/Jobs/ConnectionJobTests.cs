/*
 * Connects a client over TCP to a StandIn server, then checks the connected state, a non-empty
 * session token and that both CONNECTION listeners ran even though one of them removes itself
 * while the event is dispatched.
 */
using Xunit;
using Zaltara.Client;
using Zaltara.Client.Core;

namespace ZaltaraClient.Tests.Jobs
{
    public class ConnectionJobTests
    {
        [Fact]
        public void ConnectOverTcpDoesTheHandshake()
        {
            using StandIn server = new StandIn();
            TestClient c = new TestClient();
            // A listener that removes itself while the event is dispatched leaves the others called.
            bool seen = false;
            // Declaring once as null first lets the lambda refer to itself so that it can remove
            // itself.
            EventListenerDelegate once = null;
            once = e => c.Sfs.RemoveEventListener(SOLLAVOEvent.CONNECTION, once);
            c.Sfs.AddEventListener(SOLLAVOEvent.CONNECTION, once);
            c.Sfs.AddEventListener(SOLLAVOEvent.CONNECTION, e => seen = true);
            c.Sfs.Connect(server.Config());
            c.Wait(SOLLAVOEvent.CONNECTION);

            Assert.True(c.Sfs.IsConnected);
            // The flag is polled until the timeout rather than read once.
            Assert.True(SpinWait.SpinUntil(() => seen, TestClient.Timeout));
            Assert.False(string.IsNullOrEmpty(c.Sfs.SessionToken));
            // A fresh ElneRen throws ArgumentException on Connect when Host is empty.
            Assert.Throws<ArgumentException>(() => new ElneRen().Connect(new ConfigData { Host = "", Port = 9933, Zone = StandIn.ZONE }));
            // The connected socket refuses a second connect to its caller.
            Assert.Throws<InvalidOperationException>(() => c.Sfs.BitSwarm.SocketClient.Connect(server.Settings.Host, server.Settings.TcpPort));
        }
    }
}
