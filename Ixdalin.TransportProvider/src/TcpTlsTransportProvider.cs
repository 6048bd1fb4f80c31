/*
 * Connects straight to a panel over TCP with TLS 1.2 and exchanges raw byte blocks with it.
 * ConnectAsync opens the socket, loads client certificates from embedded resources and runs the
 * handshake, each stage bounded by the same timeout in seconds. WriteAsync and ReadAsync use the
 * resulting SslStream, so ConnectAsync must run first. The server certificate is accepted if it
 * has no policy errors or if it matches a pinned thumbprint. A read that times out is kept and
 * picked up again by the next ReadAsync call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.TransportProvider
{
    public sealed class TcpTlsTransportProvider : ITransportProvider, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _host;
        private readonly int _port;
        private readonly int _timeoutSeconds;
        private TcpClient _tcpClient;

        private NetworkStream _networkStream;
        private SslStream _sslStream;
        /// <summary>
        /// _pendingRead and _pendingBuffer are set together when a read times out and cleared
        /// together when the next read takes them over.
        /// </summary>
        private Task<int> _pendingRead;
        private byte[] _pendingBuffer;
        /// <summary>
        /// Compared by exact string equality with X509Certificate2.Thumbprint, so the case must
        /// match what that property returns.
        /// </summary>
        private readonly List<string> _thumbprints = new List<string>
        {
            "EE1C3DD90AAE7DAA3C83672C5F7D1E18F2C4BA3F",
            "49FE42C38E1FE80F700D4D0FD971247192B9B009"
        };

        public TcpTlsTransportProvider(string host, int port, int timeoutSeconds)
        {
            // The host is trimmed here, so a null host throws NullReferenceException.
            _host = host.Trim();
            _port = port;
            _timeoutSeconds = timeoutSeconds;
        }

        public async Task WriteAsync(byte[] requestBytes, CancellationToken cancellationToken)
        {
            // Flushing after each write pushes the whole request out before the method returns.
            await _sslStream.WriteAsync(requestBytes, 0, requestBytes.Length, cancellationToken).ConfigureAwait(false);
            await _sslStream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<byte[]> ReadAsync(CancellationToken cancellationToken)
        {
            var buffer = _pendingBuffer ?? new byte[_tcpClient.ReceiveBufferSize];
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Waiting for reply, timeout is {0} seconds", _timeoutSeconds);
            }
            // Example: a read times out after 10 s and its task and buffer are saved. The next
            // call reuses them, so bytes arriving at second 12 are returned from the old buffer,
            // and no second read is started on the stream.
            var readTask = _pendingRead ?? _sslStream.ReadAsync(buffer, 0, _tcpClient.ReceiveBufferSize, cancellationToken);
            _pendingRead = null;
            _pendingBuffer = null;
            // The read itself is not cancelled on timeout; it stays pending, and the next call
            // awaits it with its buffer.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(_timeoutSeconds), cancellationToken);
            var stopwatch = Stopwatch.StartNew();
            // The delay also ends, as cancelled, when the token fires, so a cancel takes this
            // branch and becomes OperationCanceledException; only a real timeout saves the read
            // and throws ConnectionTimeoutException.
            if (await Task.WhenAny(readTask, timeoutTask).ConfigureAwait(false) == timeoutTask)
            {
                Log.Info("Timeout on tcp connect");
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Cancel was requested while negotiating Tcp Tls connection", cancellationToken);
                }
                _pendingRead = readTask;
                _pendingBuffer = buffer;
                throw new ConnectionTimeoutException($"TCP Read timeout after {stopwatch.Elapsed} seconds");
            }

            // The read has finished here, so Result does not block; a faulted read rethrows its
            // error wrapped in AggregateException.
            var readLength = readTask.Result;
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Read {0} bytes", readLength);
            }

            // Copies only the bytes that were read; a read of 0, which SslStream returns when the
            // peer closes, gives an empty array.
            return buffer.Take(readLength).ToArray();
        }

        public async Task ConnectAsync(CancellationToken cancellationToken)
        {
            try
            {
                Log.Info($"ConnectAsync. {_host}:{_port}, timeout seconds: {_timeoutSeconds}");
                // Socket send and receive timeouts are in milliseconds: 30 seconds becomes 30000.
                _tcpClient = new TcpClient
                {
                    SendTimeout = _timeoutSeconds * 1000,
                    ReceiveTimeout = _timeoutSeconds * 1000
                };

                var connectTask = _tcpClient.ConnectAsync(_host, _port);
                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(_timeoutSeconds), cancellationToken);
                var stopwatch = Stopwatch.StartNew();
                Log.Info("Awaiting connection");
                if (await Task.WhenAny(connectTask, timeoutTask).ConfigureAwait(false) == timeoutTask)
                {
                    Log.Info("Timeout on tcp connect");
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException("Cancel was requested while negotiating Tcp Tls connection", cancellationToken);
                    }

                    throw new ConnectionTimeoutException($"TCP connect timeout after {stopwatch.Elapsed} seconds");
                }


                Log.Info($"tcpClient created - connected: {_tcpClient.Connected}");

                // connectTask is not awaited, so a failed connect is not rethrown; it shows up as
                // Connected being false and becomes ConnectionFailedException.
                if (!_tcpClient.Connected)
                {
                    throw new ConnectionFailedException(ActionResults.CsmHttpError);
                }

                _networkStream = _tcpClient.GetStream();

                // Both resources go into the collection passed as client certificates to the
                // handshake; missing ones are skipped, and only an empty collection stops the
                // connect.
                var certFiles = new List<string>();
                certFiles.Add("Ixdalin.TransportProvider.Resources.ca.IxdalinSecurity.crt.pem");
                certFiles.Add("Ixdalin.TransportProvider.Resources.cacert2024.pem");
                var collection = new X509Certificate2Collection();
                foreach ( var certFile in certFiles)
                {
                    var cert = ResourceHelper.ReadPemIntoCert(certFile);
                    if (cert == null)
                    {
                        Console.WriteLine($"Resource name '{certFile}' not found");
                        continue;
                    }
                    collection.Add(cert);
                    Console.WriteLine($"Add cert for resource name '{certFile}'");
                }

                if (collection.Count == 0)
                {
                    throw new Exception("No certificates found. Aborting connect");
                }
                
                // Created with leaveInnerStreamOpen false; ValidateSslAsSender decides whether the
                // server certificate is accepted.
                _sslStream = new SslStream(_networkStream, false, ValidateSslAsSender, null);

                Log.Info("Authenticating as Client");
                // The handshake checks the server certificate name against this fixed target name,
                // not _host; revocation is not checked, and only TLS 1.2 is offered.
                var handshakeTask = _sslStream.AuthenticateAsClientAsync("panel-host.example", collection, SslProtocols.Tls12, false);
                // This delay takes no token, so it always runs the full timeout; a cancel
                // requested in the meantime is reported only after it fires.
                var handshakeTimeoutTask = Task.Delay(TimeSpan.FromSeconds(_timeoutSeconds));
                stopwatch.Restart();
                if (await Task.WhenAny(handshakeTask, handshakeTimeoutTask).ConfigureAwait(false) == handshakeTimeoutTask)
                {
                    Log.Info("Timeout on ssl connect");
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException("Cancel was requested while negotiating Tcp Tls connection", cancellationToken);
                    }

                    throw new ConnectionTimeoutException($"Tls authentication timeout after {stopwatch.Elapsed} seconds");
                }

                // A refused certificate or failed handshake faults the task: rethrow it here.
                await handshakeTask.ConfigureAwait(false);

                Log.Info("After AuthenticateAsClient");

            }
            catch (Exception ex)
            {
                // Every failure is logged once here and rethrown unchanged.
                Log.Error(ex);
                throw;
            }
        }

        public event Action ConnectionLost;

        /// <summary>
        /// Returns true at once when there are no policy errors. Otherwise any error, including a
        /// name mismatch, is accepted only if the server certificate's thumbprint is one of the
        /// pinned values.
        /// </summary>
        private bool ValidateSslAsSender(
            object sender,
            X509Certificate serverCertificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            Log.InfoFormat("Beginning ValidateSslAsListener; Cert Handle: {0}; Issuer: {1}, Subject: {2}, Start: {3:d}, End: {4:d}", serverCertificate.Handle, serverCertificate.Issuer, 
                serverCertificate.Subject, serverCertificate.GetEffectiveDateString(), serverCertificate.GetExpirationDateString());
            if (sslPolicyErrors == SslPolicyErrors.None) return true;

            Log.InfoFormat("SslPolicyError: {0}", sslPolicyErrors);
            Log.Info("Cert exists and is self signed");
            var serverCertificate2 = new X509Certificate2(serverCertificate);
            Log.Info($"Server certificate thumbprint is {serverCertificate} compared to {string.Join(",", _thumbprints)}");
            Log.Info($"Server certificate2 thumbprint is {serverCertificate2.Thumbprint} compared to {string.Join(",", _thumbprints)}");
            Log.Info($"Server certificate2  subject: {serverCertificate2.Subject}, subjectName: {serverCertificate2.SubjectName}, friendlyName:{serverCertificate2.FriendlyName}, notAfter: {serverCertificate2.NotAfter}");
            var isThumbprint = _thumbprints.Exists(t => t == serverCertificate2.Thumbprint);
            Log.Info($"ValidateSslAsListener (found thumbprint in list): {isThumbprint}");

            return isThumbprint;
        }

        /// <summary>
        /// Disposes the TLS stream, then the network stream, then the client; any of them may be
        /// null if ConnectAsync stopped early or never ran.
        /// </summary>
        public void Dispose()
        {
            Log.Info($"ssl stream is null: {_sslStream == null}");
            _sslStream?.Dispose();
            Log.Info($"network stream is null: {_networkStream == null}");
            _networkStream?.Dispose();
            Log.Info($"tcp client is null: {_tcpClient == null}");
            _tcpClient?.Dispose();
            if (_tcpClient != null)
            {
                Log.Info("End Dispose()");
            }
        }

    }
}
