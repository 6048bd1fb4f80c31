/*
 * Connects to a panel through a cloud relay. ConnectAsync first reads the panel's IP address from
 * the REST service, then asks the service for a relay WebSocket address, opens that socket and
 * waits until it reports open. After that, binary frames from the socket are queued in _replyQueue
 * and handed out one per ReadAsync call in arrival order, while WriteAsync sends each request as
 * one frame. When the socket closes, IsConnected goes false and ConnectionLost is raised.
 * WriteAsync needs the socket that ConnectAsync creates.
 */
using Ixdalin.Security.Sdk.Interfaces;
using RestSharp;
using ServiceStack.Logging;
using System;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ServiceStack;
using System.Threading.Tasks.Dataflow;
using System.Threading.Tasks;
using WebSocket4Net;

namespace Ixdalin.TransportProvider
{
    public class CbsTransportProvider : ITransportProvider, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string _cloudId;
        private readonly string _token;

        /// <summary>
        /// Holds received frames until ReadAsync takes them; a BufferBlock created without options
        /// has no capacity limit.
        /// </summary>
        private readonly BufferBlock<byte[]> _replyQueue = new BufferBlock<byte[]>();
        private readonly string _serviceAddress;
        private WebSocket _wsclient;
        private CancellationToken _cancellationToken;

        public event Action ConnectionLost;

        private readonly ICertificateProvider _certificateProvider;

        /// <summary>
        /// Only stores its arguments; no network work happens until ConnectAsync. serviceAddress is
        /// the base URI, and '/rest/intrusion' is appended to it.
        /// </summary>
        public CbsTransportProvider(string cloudId, string token, string serviceAddress)
        {
            _cloudId = cloudId;
            _token = token;
            _serviceAddress = serviceAddress;
            IsConnected = false;

            _certificateProvider = new CertificateProvider();
        }


        public async Task ConnectAsync(CancellationToken cancellationToken)
        {
            Log.Info($"ConnectAsync. {_cloudId}, uri: {_serviceAddress}");
            IsConnected = false;

            _cancellationToken = cancellationToken;
            var certificateAuthorityBytes = _certificateProvider.GetCbsCertificate();
            var client = new RestClient($"{_serviceAddress}/rest/intrusion");
            client.Authenticator = new CbsAuthenticator(_token);

            Log.Info($"Creating CbsConnection: _cbsPanelId: {{_cloudId}}; _authenticationToken: {{_token}}; _serviceAddress: {{_serviceAddress}}");

            // The callback is set on the static ServicePointManager, so it applies to the whole
            // process and is replaced on each ConnectAsync. A chain error on its own is checked
            // again against the bundled CA: the chain is rebuilt with that CA as an extra store,
            // unknown roots allowed and revocation unchecked. It passes only if the last chain
            // element is that CA. Any other mix of errors, such as chain errors plus a name
            // mismatch, fails because the test is equality.
            ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) =>
            {
                Log.Info($"Validating Server Certificate: {certificate}");
                var isOk = sslPolicyErrors == SslPolicyErrors.None;
                // If there are errors in the certificate chain, check the chain against the certificate authority.
                if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    var ourChain = new X509Chain();
                    ourChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    // Chain created form the certificate authority certificates
                    var authority = new X509Certificate2(certificateAuthorityBytes);
                    ourChain.ChainPolicy.ExtraStore.Add(authority);
                    ourChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                    if (certificate is X509Certificate2 x509)
                    {
                        // Build the chain
                        isOk = ourChain.Build(x509)
                               && ourChain.ChainElements[ourChain.ChainElements.Count - 1].Certificate.Thumbprint == authority.Thumbprint;
                    }
                    else
                    {
                        isOk = false;
                    }
                }

                return isOk;
            };

            Log.Info("Get Panel Info");
            try
            {
                var panelRequest = new RestRequest($"/v1/panels/{_cloudId}", Method.GET);
                var tokenSource = new CancellationTokenSource();
                var response = await client.ExecuteTaskAsync<PanelResponse>(panelRequest, tokenSource.Token);
                if (HttpError(response.StatusCode))
                {
                    Log.Error($"Unable to retrieve panel information. {response.StatusCode} - {response.ErrorMessage}");
                    throw new ConnectionFailedException(ActionResults.CsmHttpError, $"{response.StatusCode} - {response.ErrorMessage}");
                }

                PanelAddress = response.Data.PanelIp;
            }
            catch (Exception e)
            {
                // The ConnectionFailedException thrown for an HTTP error also lands here and is
                // wrapped again, so every failure in this step reaches the caller as CsmHttpError
                // with the original exception inside.
                Log.Error("Unable to retrieve panel information", e);
                throw new ConnectionFailedException(ActionResults.CsmHttpError,e.Message,e);
            }

            Log.Info("Requesting relay address");
            PanelConnectionResponse panelConnectionResponse = null;
            try
            {
                var panelConnectionRequest = new RestRequest($"/v1/panels/{_cloudId}/connections", Method.POST);
                // Asks for a relay connection; the JSON body carries relayProtocol set to "RSC",
                // the only field of PanelConnectionGet.
                panelConnectionRequest.AddJsonBody(new PanelConnectionGet { relayProtocol = "RSC" });
                var tokenSource = new CancellationTokenSource();
                var response = await client.ExecuteTaskAsync<PanelConnectionResponse>(panelConnectionRequest, tokenSource.Token);
                if (HttpError(response.StatusCode))
                {
                    Log.Error($"Unable to retrieve relay address. {response.StatusCode} - {response.ErrorMessage}");
                    throw new ConnectionFailedException(ActionResults.CsmHttpError, $"{response.StatusCode} - {response.ErrorMessage}");
                }

                Log.Info("RelayAddress {panelConnectionResponse.RelayAddress}");
                panelConnectionResponse = response.Data;
            }
            catch (Exception e)
            {
                Log.Error("Unable to retrieve relay address", e);
                throw new ConnectionFailedException(ActionResults.CsmHttpError, "Unable to retrieve relay address", e);
            }

            // A missing response object and a blank address are treated alike: both end up as an
            // empty or blank string here and fail.
            if (string.IsNullOrWhiteSpace(panelConnectionResponse?.RelayAddress ?? ""))
            {
                Log.Error("No relay address");
                throw new ConnectionFailedException(ActionResults.CsmHttpError, "Web service did not provide relay address");
            }

            // The relay address is used as given, with the query '?type=mode2' appended.
            var connstr = $"{panelConnectionResponse.RelayAddress}?type=mode2";
            
            _wsclient = new WebSocket(connstr);


            _wsclient.Opened += (sender, args) =>
            {
                Log.Info("Opened");
                IsConnected = true;
            };

            _wsclient.Error += (sender, args) =>
            {
                Log.Info($"Error: {args.Exception}");
            };

            // Unsubscribing here stops later frames from reaching _replyQueue; frames already
            // queued can still be read.
            _wsclient.Closed += (sender, args) =>
            {
                Log.Info("Closed");
                _wsclient.DataReceived -= WsclientOnDataReceived;
                IsConnected = false;
                ConnectionLost?.Invoke();
            };

            _wsclient.DataReceived += WsclientOnDataReceived;

            _wsclient.Open();

            // Polls every 100 ms until the Opened handler sets IsConnected. The only other way out
            // is cancelling the token, which makes Task.Delay throw; socket errors are only logged
            // and do not end the wait.
            while (!IsConnected)
                await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken);
        }
            
        public bool IsConnected { get; set; }
        public string PanelAddress { get; set; }

        public async Task WriteAsync(byte[] request, CancellationToken cancellationToken)
        {
            _wsclient.Send(request, 0, request.Length);
            await Task.Delay(TimeSpan.FromMilliseconds(1), cancellationToken);
        }

        public async Task<byte[]> ReadAsync(CancellationToken cancellationToken)
        {
            // Waits until a frame is queued, or throws if the token is cancelled; each frame is
            // returned once.
            return await _replyQueue.ReceiveAsync(cancellationToken);
        }

        public void Dispose()
        {
            _wsclient?.Close();
        }

        /// <summary>
        /// Accepts only 2xx codes: 200 and 299 pass, while 199, 300 and 404 fail, and a status of 0
        /// also counts as an error.
        /// </summary>
        private bool HttpError(HttpStatusCode httpStatusCode)
        {
            var statusCode = (int)httpStatusCode;

            return (statusCode < 200) || (statusCode >= 300);
        }

        private void WsclientOnDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The returned task is not awaited; an unbounded block accepts the frame at once.
            _replyQueue.SendAsync(e.Data);
        }
    }
}
