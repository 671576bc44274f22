/*
 * Fetches the session's encryption key over HTTPS and stores it on the BitSwarmClient. The
 * constructor throws when a key is already set. Init then starts CryptoInitRunner without awaiting
 * it, so the caller returns at once. The runner posts the session token and decodes the reply into
 * a CryptoKey, which it writes through DefaultCryptoKeyStorage. It reports the outcome as a
 * CryptoEvent.INIT on this object's dispatcher: Success true plus the session token, or Success
 * false plus an error message.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using Zaltara.Client.BitSwarm.IO;
using Zaltara.Client.Core;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Logging;
using Zaltara.Client.Util;

namespace Zaltara.Client.BitSwarm;

internal class CryptoInitializer : IDispatchable
{
    public CryptoInitializer(BitSwarmClient bitSwarmClient)
    {
        bitSwarm   = bitSwarmClient;
        dispatcher = new EventDispatcher(this);
        storage    = new DefaultCryptoKeyStorage(bitSwarm);

        if (storage.Key != null)
            throw new InvalidOperationException("Cryptography is already initialized!");
    }

    /// <summary>
    /// Reads and writes the key directly on the BitSwarmClient, so setting Key here makes
    /// UseEncryption true there.
    /// </summary>
    private sealed class DefaultCryptoKeyStorage(BitSwarmClient bitSwarm) : ICryptoStorage
    {
        public CryptoKey? Key
        {
            get => bitSwarm.CryptoKey;
            set => bitSwarm.CryptoKey = value;
        }

        public string HttpHost => bitSwarm.ConfigData.Host;
        /// <summary>
        /// Returns the configured HTTPS port, in line with the https scheme the runner builds its
        /// address with.
        /// </summary>
        public int    HttpPort => bitSwarm.ConfigData.HttpsPort;
    }

    private class CryptoInitRunner(BitSwarmClient bitSwarm, ICryptoStorage storage, EventDispatcher dispatcher)
    {
        private readonly ILogger log = ServiceProvider.GetLogger(typeof(CryptoInitRunner));

        public async Task RunAsync()
        {
            var targetUri          = "https://" + storage.HttpHost + ":" + storage.HttpPort + TargetServlet;
            var httpClientHandler = bitSwarm.ConfigData.AllowUnsafeSSL ? new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, sslPolicyErrors) =>
                {
                    return true;
                }
            } : null;
            if (bitSwarm.ConfigData.AllowUnsafeSSL)
                log.Warn("SSL certificate validation is disabled in configuration ({0} flag); DO NOT USE IN PRODUCTION ENVIRONMENT", 
                    nameof(ConfigData.AllowUnsafeSSL));

            using var httpClient = httpClientHandler != null
                ? new HttpClient(httpClientHandler)
                : new HttpClient();
            // The full address becomes BaseAddress, so PostAsync with an empty path posts to it
            // unchanged.
            httpClient.BaseAddress = new Uri(targetUri);

            try
            {
                // Send SessionToken via HTTP POST request
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>(KEY_SESSION_TOKEN, bitSwarm.ElneRen.SessionToken!)
                });
                // A non-success status throws from EnsureSuccessStatusCode and ends in
                // OnHttpError, just like a network failure.
                var response = await httpClient.PostAsync("", content);
                response.EnsureSuccessStatusCode();
                var responseContent = await response.Content.ReadAsStringAsync();

                // Runs inside this try, so parse failures that OnHttpResponse does not catch
                // itself, such as bad base64, still end in OnHttpError.
                OnHttpResponse(responseContent);
            }
            catch (Exception e)
            {
                // Reports the inner exception's message when there is one, and the outer message
                // otherwise.
                if (e.InnerException != null)
                    OnHttpError(e.InnerException.Message);
                else
                    OnHttpError(e.Message);
            }
        }

        private void OnHttpResponse(string response)
        {
            try
            {
                // Response body is base64 text of a binary SOLLAVOObject holding the key bytes and the
                // session token.
                var resObj   = SOLLAVOObject.NewFromBinaryData(Convert.FromBase64String(response));
                var cryptKey = resObj.GetByteArray(KEY_BINARY_KEYS);
                var sessTok  = resObj.GetString(KEY_SESSION_TOKEN);

                // The key is stored before the event fires, so listeners already see UseEncryption
                // as true.
                storage.Key = new CryptoKey(cryptKey!);

                var evtArgs = new Dictionary<string, object>
                {
                    { EventParam.Success, true },
                    { SysParam.SessionToken, sessTok }
                };
                dispatcher.DispatchEvent(new CryptoEvent(CryptoEvent.INIT, evtArgs));
            }
            catch (IOException ioErr)
            {
                OnHttpError(ioErr.Message);
            }
        }

        private void OnHttpError(string message)
        {
            log.Warn("SSL Init Error: {0}", message);

            var evtArgs = new Dictionary<string, object>
            {
                { EventParam.Success, false },
                { EventParam.ErrorMessage, message }
            };
            dispatcher.DispatchEvent(new CryptoEvent(CryptoEvent.INIT, evtArgs));
        }
    }

    public void Init()
    {
        // The task is discarded, and results reach callers as a CryptoEvent on the dispatcher
        // rather than through the task.
        var initRunner = new CryptoInitRunner(bitSwarm, storage, dispatcher);
        _ = initRunner.RunAsync();
    }

    public EventDispatcher Dispatcher => dispatcher;

    private readonly EventDispatcher      dispatcher;
    private readonly ILogger              log        = ServiceProvider.GetLogger(typeof(CryptoInitializer));
    private readonly BitSwarmClient       bitSwarm;
    private readonly ICryptoStorage       storage;

    private static readonly string        KEY_SESSION_TOKEN = "SessToken";
    private static readonly string        KEY_BINARY_KEYS   = "BinKeys";
    private const string TargetServlet = "/WebServices/CryptoManager";
}
