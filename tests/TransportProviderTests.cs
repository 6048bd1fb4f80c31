using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.StandIns;
using Ixdalin.TransportProvider;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// The transports reach the panel stand-in, directly over TLS and through the cloud stand-in.
    /// Runs trust the test CA through SSL_CERT_FILE=stubs/certs/test-ca.pem.
    /// </summary>
    public class TransportProviderTests
    {
        // WhatAreYou, format 2: standard frame, length 2, command 0x01, format 0x02.
        private static readonly byte[] WhatAreYou = { 0x01, 0x02, 0x01, 0x02 };
        private const string CloudId = "panel-1";
        private const string Token = "dG9rZW4=";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own 30-second limit.
        /// </summary>
        private readonly CancellationToken _timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;

        private static ITransportProvider MakeNetwork(int port) =>
            new TransportProviderFactory().Make(TransportTypes.Network, new ConnectData
            {
                NetworkInfo = new NetworkInfo { Allowed = true, PanelIpAddress = "127.0.0.1", PanelPort = port, TimeoutSeconds = 5 }
            });

        private static ITransportProvider MakeCloud(CloudStandIn cloud, string cloudId = CloudId, string token = Token) =>
            new TransportProviderFactory().Make(TransportTypes.IntrusionCloud, new ConnectData
            {
                CloudInfo = new CloudInfo { Allowed = true, PanelCloudId = cloudId, PanelCloudToken = token, OverrideUri = cloud.Address }
            });

        /// <summary>
        /// Only the first four bytes are compared, so the rest of the 17-byte reply (two header
        /// bytes plus a length of 15) may hold anything.
        /// </summary>
        private async Task AssertWhatAreYouAnswered(ITransportProvider provider, PanelState panel)
        {
            await provider.WriteAsync(WhatAreYou, _timeout);
            var reply = await provider.ReadAsync(_timeout);
            // Standard reply, length 15, data response, then the product byte.
            Assert.Equal(new byte[] { 0x01, 0x0F, 0xFE, (byte)panel.Product }, reply[..4]);
        }

        [Fact]
        public async Task TcpTls_ConnectsAndExchangesFrames()
        {
            using var panel = new PanelStandIn();
            using var provider = MakeNetwork(panel.Port);
            await provider.ConnectAsync(_timeout);
            await AssertWhatAreYouAnswered(provider, panel.Panel.State);
        }

        [Fact]
        public async Task TcpTls_NothingListening_Fails()
        {
            // Binding to port 0 lets the OS pick a free port, and stopping the listener leaves
            // nothing there, so the connect is refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var provider = MakeNetwork(port);
            var e = await Assert.ThrowsAsync<ConnectionFailedException>(() => provider.ConnectAsync(_timeout));
            // A refused TCP connect is reported with CsmHttpError, the same result the cloud tests
            // expect for HTTP failures.
            Assert.Equal(ActionResults.CsmHttpError, e.ActionResult);
        }

        [Fact]
        public async Task TcpTls_UntrustedCertificate_IsRefused()
        {
            using var panel = new PanelStandIn(certificateName: "untrusted");
            using var provider = MakeNetwork(panel.Port);
            await Assert.ThrowsAsync<AuthenticationException>(() => provider.ConnectAsync(_timeout));
        }

        [Fact]
        public async Task Cbs_ConnectsThroughRelayAndExchangesFrames()
        {
            var panel = new PanelProtocol(PanelState.MakeDefault());
            using var cloud = new CloudStandIn(CloudId, Token, panel);
            using var provider = MakeCloud(cloud);
            await provider.ConnectAsync(_timeout);
            await AssertWhatAreYouAnswered(provider, panel.State);
        }

        [Theory]
        [InlineData(CloudId, "d3Jvbmc=")]
        [InlineData("unknown-panel", Token)]
        public async Task Cbs_WrongTokenOrUnknownPanel_FailsWithHttpError(string cloudId, string token)
        {
            using var cloud = new CloudStandIn(CloudId, Token, new PanelProtocol(PanelState.MakeDefault()));
            using var provider = MakeCloud(cloud, cloudId, token);
            var e = await Assert.ThrowsAsync<ConnectionFailedException>(() => provider.ConnectAsync(_timeout));
            Assert.Equal(ActionResults.CsmHttpError, e.ActionResult);
        }

        [Fact]
        public async Task Cbs_RelayClosed_RaisesConnectionLost()
        {
            using var cloud = new CloudStandIn(CloudId, Token, new PanelProtocol(PanelState.MakeDefault()));
            using var provider = MakeCloud(cloud);
            var lost = new TaskCompletionSource();
            // TrySetResult lets the event fire more than once without throwing.
            provider.ConnectionLost += () => lost.TrySetResult();
            await provider.ConnectAsync(_timeout);
            // Closing the relay from the cloud side must raise ConnectionLost, or the wait below
            // fails when the 30-second token runs out.
            await cloud.CloseRelaysAsync();
            await lost.Task.WaitAsync(_timeout);
        }

        [Fact]
        public async Task Cbs_ConnectTokenCancelledAfterConnect_RepliesStillArrive()
        {
            var panel = new PanelProtocol(PanelState.MakeDefault());
            using var cloud = new CloudStandIn(CloudId, Token, panel);
            using var provider = MakeCloud(cloud);
            // A separate source lets the connect token be cancelled afterwards, while the exchange
            // itself runs under _timeout; the reply must still arrive, so the connect token does
            // not limit the connection's life.
            using var connectTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            await provider.ConnectAsync(connectTimeout.Token);
            connectTimeout.Cancel();
            await AssertWhatAreYouAnswered(provider, panel.State);
        }

        [Fact]
        public async Task TcpTls_ReadAgainAfterReadTimeout_GetsTheReply()
        {
            using var panel = new PanelStandIn();
            using var provider = MakeNetwork(panel.Port);
            await provider.ConnectAsync(_timeout);
            // Nothing was written, so this read gets no reply and ends in
            // ConnectionTimeoutException. The next exchange must still get its own reply, so a
            // timed-out read leaves the connection usable.
            await Assert.ThrowsAsync<ConnectionTimeoutException>(() => provider.ReadAsync(_timeout));
            await AssertWhatAreYouAnswered(provider, panel.Panel.State);
        }

        [Fact]
        public async Task TcpTls_ConnectCancelled_DisposeClosesTheConnection()
        {
            using var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A name, not an address, so the connect is still resolving when the cancel ends it.
            var provider = new TcpTlsTransportProvider("localhost", ((IPEndPoint)listener.LocalEndpoint).Port, 5);
            // The token is already cancelled, so ConnectAsync throws at once.
            await Assert.ThrowsAsync<OperationCanceledException>(() => provider.ConnectAsync(new CancellationToken(true)));
            // The listener still gets a connection from the provider after the cancelled connect,
            // and the test then requires Dispose to close it.
            using var accepted = await listener.AcceptTcpClientAsync(_timeout);
            provider.Dispose();
            using var closed = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            // A read of 0 bytes means the peer closed; the 5-second source bounds the wait, so a
            // connection left open fails the test by cancellation.
            Assert.Equal(0, await accepted.GetStream().ReadAsync(new byte[1], closed.Token));
        }
    }
}
