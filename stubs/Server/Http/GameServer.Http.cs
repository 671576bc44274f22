// A stand-in for the game server, not the real one.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Zaltara.Client.Entities.Data;

namespace Zaltara.Server
{
    /// <summary>
    /// The HTTP side: Kestrel on Settings.HttpPort (plain) and Settings.HttpsPort (TLS with a
    /// self-signed certificate), serving the WebSocket, the HTTP tunnel (GameServer.BlueBox.cs)
    /// and the crypto key exchange. A port of 0 picks a free one, written back into the settings.
    /// </summary>
    public sealed partial class GameServer
    {
        // The field names the client's CryptoInitializer reads.
        private static readonly string KEY_SESSION_TOKEN = "SessToken";
        private static readonly string KEY_BINARY_KEYS = "BinKeys";

        /// <summary>Made once per process, at the first start.</summary>
        private static readonly Lazy<X509Certificate2> certificate = new Lazy<X509Certificate2>(MakeCertificate);

        private WebApplication web;

        private void StartHttp()
        {
            IPAddress address = IPAddress.Parse(Settings.Host);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(address, Settings.HttpPort);
                k.Listen(address, Settings.HttpsPort, l => l.UseHttps(certificate.Value));
            });

            web = builder.Build();
            web.UseWebSockets();
            web.Run(OnHttpRequest);
            web.Start();

            foreach (string url in web.Urls)
            {
                Uri uri = new Uri(url);

                if (uri.Scheme == Uri.UriSchemeHttps)
                    Settings.HttpsPort = uri.Port;
                else
                    Settings.HttpPort = uri.Port;
            }

            Log("http on " + Settings.Host + ":" + Settings.HttpPort + ", https on " + Settings.Host + ":" + Settings.HttpsPort);
        }

        private void StopHttp()
        {
            web?.StopAsync().Wait();
            web = null;
        }

        private async Task OnHttpRequest(HttpContext ctx)
        {
            switch (ctx.Request.Path.Value)
            {
                case "/WebServices/websocket" when ctx.WebSockets.IsWebSocketRequest:
                    WebSocketSession ws = new WebSocketSession(this, ctx, await ctx.WebSockets.AcceptWebSocketAsync());
                    AddSession(ws);
                    await ws.Run();
                    break;

                case "/WebServices/BlueBox.do" when ctx.Request.HasFormContentType:
                    IFormCollection tunnelForm = await ctx.Request.ReadFormAsync();
                    await ctx.Response.WriteAsync(OnBlueBox(tunnelForm[KEY_TUNNEL_FIELD].ToString()));
                    break;

                case "/WebServices/CryptoManager" when ctx.Request.IsHttps && ctx.Request.HasFormContentType:
                    IFormCollection cryptoForm = await ctx.Request.ReadFormAsync();
                    string reply = OnCryptoManager(cryptoForm[KEY_SESSION_TOKEN].ToString());

                    if (reply == null)
                        ctx.Response.StatusCode = StatusCodes.Status403Forbidden;
                    else
                        await ctx.Response.WriteAsync(reply);
                    break;

                default:
                    ctx.Response.StatusCode = StatusCodes.Status404NotFound;
                    break;
            }
        }

        /// <summary>
        /// The key exchange: the session holding that token gets a new AES key (16 bytes key, then
        /// 16 bytes IV) and a new token. Its frames are decrypted with the key from now on, and
        /// encrypted once the client's first encrypted frame shows that it holds the key (see
        /// FrameCodec). The reply is the base64 text of an object with both. Null: no such session,
        /// or it has a key already.
        /// </summary>
        private string OnCryptoManager(string token)
        {
            lock (Zone)
            {
                Session s = SessionsSnapshot().FirstOrDefault(x => x.HandshakeDone && x.Token == token && x.Codec.CryptoKey == null);

                if (s == null)
                    return null;

                s.Codec.CryptoKey = RandomNumberGenerator.GetBytes(32);
                s.Token = Guid.NewGuid().ToString("N");

                ISFSObject o = SOLLAVOObject.NewInstance();
                o.PutByteArray(KEY_BINARY_KEYS, s.Codec.CryptoKey);
                o.PutString(KEY_SESSION_TOKEN, s.Token);
                Log("crypto key set for a session");
                return Convert.ToBase64String(o.ToBinary());
            }
        }

        private static X509Certificate2 MakeCertificate()
        {
            using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);

                using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    // A PFX round trip gives a key that TLS can use on every platform.
                    return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
                }
            }
        }
    }
}
