using Xunit;
using Zaltara.Client;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

namespace ZaltaraClient.Tests.Jobs
{
    /// <summary>Job J24: UDP through ElneRen against the stand-in's UDP side.</summary>
    public class UdpJobTests
    {
        /// <summary>Sends an extension call on that transport; returns the echoed params and the transport the answer came on.</summary>
        private static (ISFSObject Params, TransportType TxType) Echo(TestClient c, TransportType txType, ISFSObject p = null)
        {
            c.Sfs.Send(new ExtensionRequest("echo", p, txType: txType));
            ApiEvent e = c.Wait(SOLLAVOEvent.EXTENSION_RESPONSE);
            return ((ISFSObject)e.GetParam(EventParam.ExtParams), (TransportType)e.GetParam(EventParam.TxType));
        }

        [Fact]
        public void UdpConnectsAnswersOnEachKindAndDisconnects()
        {
            using StandIn server = new StandIn();
            TestClient c = server.Login("udp");

            c.Sfs.ConnectUdp();
            Assert.True((bool)c.Wait(SOLLAVOEvent.UDP_CONNECTION).GetParam(EventParam.Success));

            foreach (TransportType t in new[] { TransportType.UDP, TransportType.UDP_RELIABLE, TransportType.UDP_UNRELIABLE })
                Assert.Equal(t, Echo(c, t).TxType);

            // Larger than the 1380-byte MTU both ways (random bytes do not compress): split into fragments, rebuilt whole.
            byte[] big = new byte[5000];
            new Random(6).NextBytes(big);
            ISFSObject p = SOLLAVOObject.NewInstance();
            p.PutByteArray("big", big);
            var reply = Echo(c, TransportType.UDP_RELIABLE, p);
            Assert.Equal(TransportType.UDP_RELIABLE, reply.TxType);
            Assert.Equal(big, reply.Params.GetByteArray("big"));

            c.Sfs.DisconnectUdp();
            c.Wait(SOLLAVOEvent.UDP_CONNECTION_LOST);
            Assert.False(c.Sfs.IsUdpConnected);
        }

        [Fact]
        public void UdpNeedsLoginAndFallsBackToTcpWithoutIt()
        {
            using StandIn server = new StandIn();
            TestClient c = server.Connect();

            Assert.Throws<InvalidOperationException>(() => c.Sfs.ConnectUdp());

            c.Sfs.Send(new LoginRequest("noudp"));
            c.Wait(SOLLAVOEvent.LOGIN);
            Assert.Equal(TransportType.TCP, Echo(c, TransportType.UDP_RELIABLE).TxType);
        }
    }
}
