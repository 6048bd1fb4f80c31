using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.RemoteAccessProfileConverter;
using Ixdalin.RSC.Certificates;
using Ixdalin.Security.Sdk;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.StandIns;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// A session on the panel stand-in, composed as ClientSession composes it, whose connect the
    /// profile-date check has refused after login; the session goes on from there.
    /// </summary>
    internal sealed class RefusedSession : IDisposable
    {
        private RefusedSession(PanelState state, PanelStandIn panel, ClientSession client, SessionInfo sessionInfo)
        {
            State = state;
            Panel = panel;
            Client = client;
            SessionInfo = sessionInfo;
        }

        public PanelState State { get; }
        public PanelStandIn Panel { get; }
        public ClientSession Client { get; }
        public SessionInfo SessionInfo { get; }
        public int SessionId => SessionInfo.Id;
        public IMessageBus Bus => Client.MessageBus;
        public IPanelSession Session => SessionInfo.Scope.Resolve<IPanelSession>();

        public static async Task<RefusedSession> OpenAsync(PanelState state = null, List<RequestedEvent> requestedEvents = null)
        {
            state ??= PanelState.MakeDefault();
            requestedEvents ??= new List<RequestedEvent>();
            var panel = new PanelStandIn(panel: new PanelProtocol(state));
            var profile = new RapConverter(new Cryptographer()).ConvertToSdkConnectProfile(RapWriter.Encrypt(RapWriter.MakeRap(state, panel.Port)));
            var client = new ClientSession();
            var sessionInfo = client.CreateSessionInfo(client.ReadProfile(profile), TransportTypes.Network, requestedEvents);
            var panelSession = client.BeginSession(sessionInfo);

            var refused = await Assert.ThrowsAsync<ConnectionFailedException>(() => panelSession.ConnectAsync(requestedEvents, CancellationToken.None));
            Assert.Equal(ActionResults.ProfileExpiredOrNotYetActive, refused.ActionResult);
            return new RefusedSession(state, panel, client, sessionInfo);
        }

        /// <summary>
        /// Publishes the message and returns the first T of this session heard after it.
        /// </summary>
        public async Task<T> PublishAndHearAsync<T>(object message, int timeoutSeconds = 10) where T : PanelMessageBase
        {
            var heard = Bus.GetEvent<T>().Where(e => e.SessionId == SessionId).FirstAsync().Timeout(TimeSpan.FromSeconds(timeoutSeconds)).ToTask();
            Bus.Publish(message);
            return await heard;
        }

        /// <summary>
        /// Publishes a command, which publishes nothing when the panel accepts it, and waits until
        /// the stand-in's state shows it done; an OperationFailedEvent or SdkErrorEvent of the
        /// session fails the wait.
        /// </summary>
        public async Task PublishAndAwaitAsync(object command, Func<PanelState, bool> done)
        {
            var failures = new ConcurrentQueue<PanelMessageBase>();
            using var failed = Bus.GetEvent<OperationFailedEvent>().Where(e => e.SessionId == SessionId).Subscribe(failures.Enqueue);
            using var errors = Bus.GetEvent<SdkErrorEvent>().Where(e => e.SessionId == SessionId).Subscribe(failures.Enqueue);

            Bus.Publish(command);
            for (var i = 0; i < 100 && failures.IsEmpty && !Read(done); i++)
            {
                await Task.Delay(100);
            }

            Assert.Empty(failures);
            Assert.True(Read(done));
        }

        /// <summary>
        /// Reads the stand-in's state under its lock.
        /// </summary>
        public T Read<T>(Func<PanelState, T> read)
        {
            lock (State) return read(State);
        }

        public void Dispose()
        {
            Client.Dispose();
            Panel.Dispose();
        }
    }
}
