using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;
using Ixdalin.RemoteAccessProfileConverter;
using Ixdalin.RSC.Certificates;
using Ixdalin.RSC.CertificatesV2;
using Ixdalin.Security.Sdk;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.StandIns;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// Connects through ClientSession to the panel stand-in with profiles made from RAPs whose
    /// validity window lies in the past, so every connect ends at the profile-date check.
    /// </summary>
    public class ClientSessionTests
    {
        /// <summary>
        /// Every connect requests area and point state changes only.
        /// </summary>
        private static readonly List<RequestedEvent> RequestedEvents = new List<RequestedEvent> { new RequestedEvent { PanelEvent = PanelEvents.AreaAndPointStateChanges } };

        private static async Task<List<object>> ConnectAsync(PanelState state, TransportTypes transportType, Action<SecurityCertificate> editRap)
        {
            using var panel = new PanelStandIn(panel: new PanelProtocol(state));
            var rap = RapWriter.MakeRap(state, panel.Port);
            editRap?.Invoke(rap);
            var profile = new RapConverter(new Cryptographer()).ConvertToSdkConnectProfile(RapWriter.Encrypt(rap));

            using var client = new ClientSession();
            var heard = new List<object>();
            // Every bus message is recorded as an object, under a lock, because the handler may
            // run on another thread than the final copy.
            client.MessageBus.GetEvent<object>().Subscribe(m => { lock (heard) heard.Add(m); });
            await client.ConnectAsync(profile, transportType, RequestedEvents);
            // the terminate that ends the refused session may reach the stand-in a little later
            for (var i = 0; i < 50 && !Commands(state).Contains((byte)0x05); i++)
            {
                // The wait polls up to 50 times, 100 ms apart, for about five seconds in all, for
                // command 0x05. If that command never comes, the loop just ends and the test's
                // asserts decide the outcome.
                await Task.Delay(100);
            }
            // A copy, so that messages arriving later cannot change what the asserts see.
            lock (heard) return heard.ToList();
        }

        private static byte[] Commands(PanelState state)
        {
            lock (state) return state.ReceivedCommands.ToArray();
        }

        [Fact]
        public async Task A_connect_runs_up_to_the_profile_date_check()
        {
            var state = PanelState.MakeDefault();

            var heard = await ConnectAsync(state, TransportTypes.Network, null);

            // The phases stop at validating the application protocol; the profile-date check
            // follows them and fails.
            Assert.Equal(new[] { ConnectionPhases.EstablishingTransport, ConnectionPhases.IdentifyingPanel, ConnectionPhases.ValidatingApplicationProtoccol },
                heard.OfType<ConnectionProgressEvent>().Select(e => e.ConnectionPhase));
            var features = Assert.Single(heard.OfType<FeaturesEvent>()).Features;
            Assert.Equal(new IxdalinVersion(5, 46, 0), features.AutomationProtocolVersion);
            Assert.True(features.SupportsBatchCommands);
            // The RAP is valid only within 2020, so the single failure is
            // ProfileExpiredOrNotYetActive, and no connected event follows it.
            Assert.Equal(ActionResults.ProfileExpiredOrNotYetActive, Assert.Single(heard.OfType<SessionConnectFailedEvent>()).ActionResult);
            Assert.Empty(heard.OfType<SessionConnectedEvent>());
            // login, the configured items in one batch, the panel time, then the terminate
            Assert.Equal(new byte[] { 0x06, 0x24, 0x56, 0x2B, 0x30, 0x35, 0x12, 0x05 }, Commands(state).SkipWhile(c => c != 0x06));
            // The terminate that ends the sequence also marks the session as terminated in the
            // state.
            lock (state) Assert.True(state.SessionTerminated);
        }

        [Fact]
        public async Task A_wrong_passcode_is_refused_at_login()
        {
            var state = PanelState.MakeDefault();

            // With the wrong passcode, the login is the last command before the terminate.
            var heard = await ConnectAsync(state, TransportTypes.Network, rap => rap.NetworkConnection.ConnectionPasscode = "wrong");

            Assert.Equal(ActionResults.ProtocolLoginFailed, Assert.Single(heard.OfType<SessionConnectFailedEvent>()).ActionResult);
            Assert.Equal(new byte[] { 0x06, 0x05 }, Commands(state).SkipWhile(c => c != 0x06));
        }

        [Fact]
        public async Task A_panel_of_another_product_is_refused()
        {
            // The RAP names a D9412GV4, while the panel reports a B9512G.
            var heard = await ConnectAsync(PanelState.MakeDefault(), TransportTypes.Network, rap => rap.ProductId = ProductIds.D9412GV4);

            Assert.Equal(ActionResults.InvalidConnectionData, Assert.Single(heard.OfType<SessionConnectFailedEvent>()).ActionResult);
        }

        [Fact]
        public async Task A_connect_through_the_cloud_reaches_the_profile_date_check()
        {
            var state = PanelState.MakeDefault();
            using var cloud = new CloudStandIn("panel-7", "dG9rZW4=", new PanelProtocol(state));

            var heard = await ConnectAsync(state, TransportTypes.IntrusionCloud, rap =>
            {
                // With the network connection disallowed, the connect can only go through the
                // cloud, at OverrideUri.
                rap.NetworkConnection.Allowed = false;
                rap.IntrusionCloudConnection = new IntrusionCloudConnection
                {
                    Allowed = true, PanelCloudId = "panel-7", PanelCloudToken = "dG9rZW4=", OverrideUri = cloud.Address,
                    ConnectionPasscode = state.Passcode, Mode2ConnectionUser = Mode2ConnectionUsers.RemoteApplicationConnection
                };
            });

            Assert.Equal(ActionResults.ProfileExpiredOrNotYetActive, Assert.Single(heard.OfType<SessionConnectFailedEvent>()).ActionResult);
            // The state's passcode is the same for every connection user, so the application
            // connection user logs in without a refusal.
            lock (state) Assert.Equal(0, state.RefusedLogins);
            Assert.Equal(new byte[] { 0x06, 0x24, 0x56, 0x2B, 0x30, 0x35, 0x12, 0x05 }, Commands(state).SkipWhile(c => c != 0x06));
        }

        [Fact]
        public async Task A_transport_the_profile_does_not_allow_fails_the_connect()
        {
            var state = PanelState.MakeDefault();

            var heard = await ConnectAsync(state, TransportTypes.IntrusionCloud, null);

            Assert.Equal(ActionResults.CsmCertNotEnabled, Assert.Single(heard.OfType<SessionConnectFailedEvent>()).ActionResult);
            Assert.Empty(Commands(state));
        }

        [Fact]
        public async Task Bad_profiles_and_unknown_sessions_are_refused()
        {
            using var client = new ClientSession();

            // Three bytes cannot be read as an encrypted profile.
            await Assert.ThrowsAsync<InvalidSdkConnectionProfileException>(() => client.ConnectAsync(new byte[] { 1, 2, 3 }, TransportTypes.Network, RequestedEvents));
            // Session 42 was never connected.
            Assert.Throws<InstanceNotFoundException>(() => client.Disconnect(42));
        }
    }
}
