using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using Zaltara.Client;
using Zaltara.Client.BitSwarm;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;
using Zaltara.Client.Util;

namespace ZaltaraClient.Tests.Jobs
{
    /// <summary>Jobs J2-J6: WebSocket, HTTP tunnel, encryption, compression, reconnection.</summary>
    public class TransportJobTests
    {
        /// <summary>An extension call the stand-in echoes: a round trip through whatever carries the session.</summary>
        private static string Echo(TestClient c, string text)
        {
            ISFSObject p = SOLLAVOObject.NewInstance();
            p.PutText("text", text);
            c.Sfs.Send(new ExtensionRequest("echo", p));
            return ((ISFSObject)c.Wait(SOLLAVOEvent.EXTENSION_RESPONSE).GetParam(EventParam.ExtParams)).GetText("text");
        }

        /// <summary>
        /// A loopback port that is bound but never listens, so it stays taken and refuses every
        /// connection while the tests run.
        /// </summary>
        private static readonly Socket Refusing = BindOnly();

        private static Socket BindOnly()
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return s;
        }

        private static int RefusedPort()
        {
            return ((IPEndPoint)Refusing.LocalEndPoint).Port;
        }

        [Fact]
        public void J2_WebSocketCarriesTheSession()
        {
            using StandIn server = new StandIn();
            ConfigData cfg = server.Config();
            cfg.UseWebSocket = true;
            cfg.Port = RefusedPort();

            TestClient c = server.Login("wendy", cfg);
            Assert.Equal(ConnectionMode.WEBSOCKET, c.Sfs.BitSwarm.ConnectionMode);
            Assert.Equal("over ws", Echo(c, "over ws"));

            // The open WebSocket refuses a second connect to its caller.
            Assert.Throws<InvalidOperationException>(() => c.Sfs.BitSwarm.SocketClient.Connect(cfg.Host, cfg.HttpPort));
        }

        [Fact]
        public void J3_HttpTunnelTakesOverWhenTcpIsRefused()
        {
            using StandIn server = new StandIn();
            ConfigData cfg = server.Config();
            cfg.Port = RefusedPort();
            cfg.BlueBox.IsActive = true;
            cfg.BlueBox.PollingRate = 50;

            TestClient c = server.Login("tina", cfg);
            Assert.Equal(ConnectionMode.HTTP, c.Sfs.BitSwarm.ConnectionMode);
            Assert.Equal("over http", Echo(c, "over http"));

            // The tunnel client just stops polling; the server then drops it like a lost TCP client.
            TestClient tom = server.Login("tom");
            c.Join("Chat");
            tom.Join("Chat");
            c.Sfs.Disconnect();
            Assert.Equal("tina", ((User)tom.Wait(SOLLAVOEvent.USER_EXIT_ROOM, TimeSpan.FromSeconds(20)).GetParam(EventParam.User)).Name);

            // A tunnel whose server goes away is lost at its next poll.
            TestClient tia = server.Login("tia", cfg);
            server.Server.Dispose();
            tia.Wait(SOLLAVOEvent.CONNECTION_LOST);

            // A reply that is not the tunnel's, such as an error page, fails the connection.
            TcpListener page = new TcpListener(IPAddress.Loopback, 0);
            page.Start();
            Task.Run(() =>
            {
                using TcpClient s = page.AcceptTcpClient();
                s.GetStream().Read(new byte[8192]);
                s.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 500 Internal Server Error\r\nContent-Length: 5\r\nConnection: close\r\n\r\nerror"));
            });
            cfg.HttpPort = ((IPEndPoint)page.LocalEndpoint).Port;
            TestClient e = new TestClient();
            e.Sfs.Connect(cfg);
            Assert.False((bool)e.Wait(SOLLAVOEvent.CONNECTION).GetParam(EventParam.Success));
            page.Stop();
        }

        [Fact]
        public void J4_EncryptionOverTcpAndWss()
        {
            using StandIn server = new StandIn();
            ConfigData cfg = server.Config();
            cfg.UseSSL = true;
            cfg.AllowUnsafeSSL = true;

            // TCP: key exchange over HTTPS, then every frame is AES-encrypted both ways.
            TestClient c = server.Login("eve", cfg);
            Assert.True(c.Sfs.BitSwarm.UseEncryption);
            Assert.Equal("sealed", Echo(c, "sealed"));

            // WebSocket: wss on the HTTPS port, TLS alone.
            cfg.UseWebSocket = true;
            TestClient w = server.Login("wes", cfg);
            Assert.False(w.Sfs.BitSwarm.UseEncryption);
            Assert.Equal("over wss", Echo(w, "over wss"));

            // Without AllowUnsafeSSL the self-signed certificate fails the key exchange.
            ConfigData strict = server.Config();
            strict.UseSSL = true;
            TestClient f = new TestClient();
            f.Sfs.Connect(strict);
            Assert.False((bool)f.Wait(SOLLAVOEvent.CONNECTION).GetParam(EventParam.Success));
        }

        [Fact]
        public void J5_LargeMessagesTravelCompressedBothWays()
        {
            // 160 KB of text is sent only if compression brings it under the 10000 bytes allowed.
            using StandIn server = new StandIn(s => { s.CompressionThreshold = 1024; s.MaxMessageSize = 10000; });
            TestClient c = server.Login("carl");
            string big = string.Concat(Enumerable.Repeat("zaltara ", 20000));

            Assert.Equal(1024, c.Sfs.BitSwarm.ConnSettings.CompressionThreshold);
            Assert.Equal(big, Echo(c, big));
        }

        [Fact]
        public void J6_ReconnectionResumesWithinTheWindowOnly()
        {
            using StandIn server = new StandIn(s => s.ReconnectionSeconds = 3);
            TestClient c = server.Login("ron");
            c.Join("Lobby");

            c.Sfs.KillConnection();
            c.Wait(SOLLAVOEvent.CONNECTION_RETRY);
            c.Wait(SOLLAVOEvent.CONNECTION_RESUME);
            c.Sfs.Send(new PublicMessageRequest("still here"));
            Assert.Equal("still here", c.Wait(SOLLAVOEvent.PUBLIC_MESSAGE).GetParam(EventParam.Message));

            // Nothing answers the retries any more: the window runs out.
            c.Sfs.KillConnection();
            c.Wait(SOLLAVOEvent.CONNECTION_RETRY);
            server.Server.Dispose();
            c.Wait(SOLLAVOEvent.CONNECTION_LOST);
            Assert.False(c.Gets(SOLLAVOEvent.CONNECTION_RESUME, 0));

            // A server that no longer knows the session refuses the retry; the client may then
            // connect anew.
            using StandIn first = new StandIn(s => s.ReconnectionSeconds = 3);
            TestClient d = first.Login("dan");
            int port = first.Settings.TcpPort;
            d.Sfs.KillConnection();
            d.Wait(SOLLAVOEvent.CONNECTION_RETRY);
            first.Server.Dispose();
            using StandIn restarted = new StandIn(s => { s.TcpPort = port; s.ReconnectionSeconds = 3; });
            Assert.Equal(ClientDisconnectionReason.RECONNECTION_FAILURE, d.Wait(SOLLAVOEvent.CONNECTION_LOST).GetParam(EventParam.DisconnectionReason));
            // The client clears its session half a second after the loss.
            Thread.Sleep(1000);
            d.Sfs.Connect(restarted.Config());
            Assert.True(SpinWait.SpinUntil(() => d.Sfs.IsConnected, TestClient.Timeout));
        }
    }
}
