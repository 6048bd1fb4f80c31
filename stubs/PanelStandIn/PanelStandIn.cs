// Stand-in for a panel (a device), used by tests and the example: a TLS server on 127.0.0.1 that
// answers command frames from the in-memory panel, writes the events the panel pushes to each
// connection that subscribed, and can drop its connections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.StandIns
{
    public sealed class PanelStandIn : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly X509Certificate2 _certificate;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly List<PanelLink> _links = new List<PanelLink>();

        /// <param name="port">0 picks a free port.</param>
        /// <param name="certificateName">panel-host (issued by the test CA) or untrusted (self-signed).</param>
        public PanelStandIn(int port = 0, PanelProtocol panel = null, string certificateName = "panel-host")
        {
            Panel = panel ?? new PanelProtocol(PanelState.MakeDefault());
            _certificate = LoadCertificate(certificateName);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _ = AcceptAsync();
        }

        public PanelProtocol Panel { get; }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// SslStream on Linux needs the key in a PKCS12 container, so the PEM pair is re-exported.
        /// </summary>
        public static X509Certificate2 LoadCertificate(string name)
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "certs");
            using var pem = X509Certificate2.CreateFromPemFile(Path.Combine(folder, name + ".pem"), Path.Combine(folder, name + ".key"));
            return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
        }

        private async Task AcceptAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stop.Token);
                }
                catch (Exception)
                {
                    return;
                }

                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream(), false))
            {
                var drop = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
                var link = new PanelLink(frame => ssl.WriteAsync(frame, drop.Token).AsTask(), drop.Cancel);
                try
                {
                    await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                    {
                        ServerCertificate = _certificate,
                        EnabledSslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13
                    }, drop.Token);
                    Open(link, true);

                    byte[] frame;
                    while ((frame = await PanelProtocol.ReadFrameAsync(ssl, drop.Token)) != null)
                    {
                        var answer = Panel.Answer(frame, link);
                        await Task.Delay(Panel.TakeAnswerDelay(frame), drop.Token);
                        await link.WriteAsync(answer);
                    }
                }
                catch (Exception e) when (e is IOException || e is AuthenticationException || e is OperationCanceledException)
                {
                    // The client went away, refused the certificate, or the link was dropped.
                }
                finally
                {
                    Open(link, false);
                }
            }
        }

        private void Open(PanelLink link, bool open)
        {
            lock (Panel.State)
            {
                if (open) Panel.State.Links.Add(link);
                else Panel.State.Links.Remove(link);
            }
            lock (_links)
            {
                if (open) _links.Add(link);
                else _links.Remove(link);
            }
        }

        /// <summary>
        /// Drops every open connection, as a panel does when it goes off the network.
        /// </summary>
        public void CloseConnections()
        {
            List<PanelLink> links;
            lock (_links) links = new List<PanelLink>(_links);
            links.ForEach(link => link.Close());
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Stop();
        }
    }
}
