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
            TestClient c = server.Connect();

            Assert.True(c.Sfs.IsConnected);
            Assert.False(string.IsNullOrEmpty(c.Sfs.SessionToken));
            Assert.Throws<ArgumentException>(() => new ElneRen().Connect(new ConfigData { Host = "", Port = 9933, Zone = StandIn.ZONE }));
        }
    }
}
