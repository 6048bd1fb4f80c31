/*
 * Turns encrypted SDK profiles into panel sessions and tracks them by integer id in a concurrent
 * map. ConnectAsync decrypts the profile and registers a SessionInfo, then builds a per-session
 * Autofac lifetime scope whose PanelSession performs the connect. Success or failure is published
 * on the shared message bus rather than thrown. A ReconnectWhisper from the bus disposes the old
 * scope and connects the same session again in a fresh one. EndSession is the single exit: it
 * removes the session from the map first, so whichever of Disconnect, a failed connect or Dispose
 * comes first does the teardown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Core;
using Ixdalin.Cryptography.Interfaces;
using Ixdalin.RSC.Certificates;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Logging;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Factories;
using Ixdalin.Security.Sdk._Internal.Messages;
using Ixdalin.Security.Sdk._Internal.Queues;
using Ixdalin.Security.Sdk._Internal.Services;
using Ixdalin.Security.Sdk._Internal.Trackers;
using Ixdalin.Security.Sdk._Internal.Transport;
using Ixdalin.TransportProvider;
using Newtonsoft.Json;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk
{
    /// <summary>
    /// The SDK's way in: opens panel sessions from SDK profiles and carries their commands and
    /// events on one message bus. Each session has its own scope of the classes that serve it.
    /// </summary>
    public class ClientSession : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ClientSession));

        /// <summary>
        /// The key the profile bytes are decrypted with; Cryptographer uses it as the
        /// StringCryptographer salt.
        /// </summary>
        private const string SdkProfileKey = "<sdk-profile-encryption-key>";
        /// <summary>
        /// 30000 ms, so every SessionInfo is handed a 30 second heartbeat interval.
        /// </summary>
        private const int HeartbeatIntervalMilliseconds = 30000;
        private static readonly IxdalinVersion MinimumSupportedAutomationProtocolVersion = new IxdalinVersion(4, 0, 0);

        private readonly MessageBus _messageBus = new MessageBus();
        private readonly ICryptographer _cryptographer = new Cryptographer();
        /// <summary>
        /// Live sessions by id. An entry exists from CreateSessionInfo until EndSession removes it,
        /// and that removal decides which caller performs the teardown.
        /// </summary>
        private readonly ConcurrentDictionary<int, SessionInfo> _sessions = new ConcurrentDictionary<int, SessionInfo>();
        private readonly IContainer _container;
        private readonly IDisposable _reconnectSubscription;
        /// <summary>
        /// The last id handed out; incremented atomically, so ids run 1, 2, 3 and so on within this
        /// instance.
        /// </summary>
        private int _lastSessionId;

        public ClientSession()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_messageBus).As<IMessageBus>();
            builder.RegisterType<TransportProviderFactory>().As<ITransportProviderFactory>();
            // The root container holds only the bus and the transport provider factory; everything
            // per session is registered in the child scope from BeginSessionScope.
            _container = builder.Build();

            // Subscribe does not await the async handler, so a reconnect runs alongside later bus
            // events instead of holding up the publisher.
            _reconnectSubscription = _messageBus.GetEvent<ReconnectWhisper>()
                .Subscribe(async x => await ReconnectAsync(x).ConfigureAwait(false));
        }

        public IMessageBus MessageBus => _messageBus;

        /// <summary>
        /// Opens a session on the panel that the profile names, over the given transport, and
        /// returns its id. The outcome is published: SessionConnectedEvent, or
        /// SessionConnectFailedEvent after which the session is ended.
        /// </summary>
        public async Task<int> ConnectAsync(byte[] sdkConnectProfile, TransportTypes transportType, List<RequestedEvent> requestedEvents, CancellationToken cancellationToken = default)
        {
            // ReadProfile throws InvalidSdkConnectionProfileException before any id is taken or
            // session stored, so a bad profile leaves no session behind.
            var sessionInfo = CreateSessionInfo(ReadProfile(sdkConnectProfile), transportType, requestedEvents);
            // Connect errors do not escape here: ConnectSessionAsync publishes them, so the id is
            // returned even when the session has already ended.
            await ConnectSessionAsync(sessionInfo, cancellationToken).ConfigureAwait(false);
            return sessionInfo.Id;
        }

        public void Disconnect(int sessionId)
        {
            // An id that was never issued, or was already removed by EndSession, throws; a second
            // Disconnect for the same id therefore fails.
            if (!_sessions.TryGetValue(sessionId, out var sessionInfo))
            {
                throw new InstanceNotFoundException($"No session with id {sessionId}");
            }

            Log.Info($"<{sessionId}> - Disconnect requested");
            // Cleared before teardown, undoing the true set after a successful connect.
            sessionInfo.Reconnect = false;
            EndSession(sessionInfo);
            _messageBus.Publish(new UserDisconnectedWhisper(sessionId));
        }

        internal ConnectData ReadProfile(byte[] sdkConnectProfile)
        {
            try
            {
                // Decrypts with the fixed key, then deserializes. A JSON null deserializes to null
                // and is turned into the empty-profile exception.
                return JsonConvert.DeserializeObject<ConnectData>(_cryptographer.DecryptFromBytes(sdkConnectProfile, SdkProfileKey))
                       ?? throw new InvalidSdkConnectionProfileException("The SDK connection profile is empty");
            }
            catch (Exception e) when (!(e is InvalidSdkConnectionProfileException))
            {
                // Any decrypt or JSON failure is wrapped with the original as the inner exception;
                // the filter lets the empty-profile exception through unwrapped.
                throw new InvalidSdkConnectionProfileException("Unable to read the SDK connection profile", e);
            }
        }

        internal SessionInfo CreateSessionInfo(ConnectData connectData, TransportTypes transportType, List<RequestedEvent> requestedEvents)
        {
            // Interlocked keeps ids distinct when several ConnectAsync calls run at once.
            var id = Interlocked.Increment(ref _lastSessionId);
            var sessionInfo = new SessionInfo(id, connectData, transportType, MinimumSupportedAutomationProtocolVersion, _messageBus,
                new NullSessionLogger { SessionId = id }, HeartbeatIntervalMilliseconds)
            {
                RequestedEvents = requestedEvents
            };
            // Stored before connecting, so a ReconnectWhisper or Disconnect can find the session
            // while its connect is still running.
            _sessions[id] = sessionInfo;
            return sessionInfo;
        }

        /// <summary>
        /// The classes that serve one session, each made once in the session's scope.
        /// </summary>
        private ILifetimeScope BeginSessionScope(SessionInfo sessionInfo, ITransportProvider transportProvider)
        {
            // These registrations exist only in this child scope. InstancePerLifetimeScope makes
            // each type a single instance per session, so the IPanelSession that EndSession
            // resolves later is the same one that connected.
            return _container.BeginLifetimeScope(builder =>
            {
                builder.Register(c => new SessionInfoProvider(sessionInfo, sessionInfo.RequestedEvents)).As<ISessionInfoProvider>().InstancePerLifetimeScope();
                builder.RegisterInstance(transportProvider).As<ITransportProvider>();
                builder.RegisterInstance(sessionInfo.SessionLog).As<ISessionLog>();
                // One request at a time until the connect has read the panel's own limit.
                builder.RegisterInstance(new TransportThresholds { OutstandingPanelRequestsThreshold = 1 });
                builder.RegisterType<Transport>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<Tracker>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<Mode2CommandFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<RequestQueue<ICommand>>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<ReplyQueueFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<CancellationTokenFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<CrcCalculator>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<TextChangedService>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<FunctionHandlerFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<OperationHandlerFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<PanelCharacteristicsServiceFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<PanelInitiatedEventParser>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<EventGroupProcessor>().AsImplementedInterfaces().InstancePerLifetimeScope();
                builder.RegisterType<PanelSession>().AsImplementedInterfaces().InstancePerLifetimeScope();
            });
        }

        /// <summary>
        /// Makes the session's transport provider, which the profile must allow, and its scope, and
        /// tells the session it is connecting.
        /// </summary>
        internal IPanelSession BeginSession(SessionInfo sessionInfo)
        {
            // Make receives the profile's connect data and may throw. It runs before Scope is
            // assigned, so a failure here reaches EndSession with a null Scope.
            var transportProvider = _container.Resolve<ITransportProviderFactory>().Make(sessionInfo.TransportType, sessionInfo.ConnectData);
            sessionInfo.Scope = BeginSessionScope(sessionInfo, transportProvider);
            // Published before the PanelSession is resolved, so listeners learn the session is
            // connecting before any of its services exist.
            _messageBus.Publish(new ConnectingSessionWhisper(sessionInfo.Id));
            return sessionInfo.Scope.Resolve<IPanelSession>();
        }

        private async Task ConnectSessionAsync(SessionInfo sessionInfo, CancellationToken cancellationToken)
        {
            var id = sessionInfo.Id;
            try
            {
                // BeginSession and the panel connect share one try, so a failure in either is
                // published as SessionConnectFailedEvent and ends the session.
                var connected = await BeginSession(sessionInfo).ConnectAsync(sessionInfo.RequestedEvents, cancellationToken).ConfigureAwait(false);
                // Set only after a successful connect; the event carries the panel time, features,
                // firmware version and protocol version that the connect returned.
                sessionInfo.Reconnect = true;
                _messageBus.Publish(new SessionConnectedEvent(id, connected.PanelTimeAtLogin, connected.Features, connected.PanelFirmwareVersion, connected.AutomationProtocolVersion));
            }
            catch (Exception e)
            {
                Log.Error($"<{id}> - Connect failed", e);
                // Example: a ConnectionFailedException reports its own ActionResult, while a
                // timeout or any other exception is reported as ActionResults.Exception.
                var actionResult = (e as ConnectionFailedException)?.ActionResult ?? ActionResults.Exception;
                _messageBus.Publish(new SessionConnectFailedEvent(id, actionResult, e.Message, e));
                // Ending removes the session from the map, so later ReconnectWhispers for this id
                // are ignored.
                EndSession(sessionInfo);
            }
        }

        /// <summary>
        /// A session whose connection was lost opens again in a new scope.
        /// </summary>
        private async Task ReconnectAsync(ReconnectWhisper whisper)
        {
            // A session already ended by Disconnect or a failed connect is not reopened.
            if (!_sessions.TryGetValue(whisper.SessionId, out var sessionInfo))
            {
                return;
            }

            Log.Info($"<{whisper.SessionId}> - Reconnecting");
            // The old scope's services are disposed and the reference dropped; Scope stays null
            // until BeginSession assigns the new one.
            sessionInfo.Scope?.Dispose();
            sessionInfo.Scope = null;
            // The whisper's requested events replace the ones given at the first connect.
            sessionInfo.RequestedEvents = whisper.RequestedEvents;
            // CancellationToken.None is passed because no caller waits on a reconnect.
            await ConnectSessionAsync(sessionInfo, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Ends the session at the panel and closes its scope; the session is disconnecting from
        /// here on, so the loss of its link is no connection loss.
        /// </summary>
        private void EndSession(SessionInfo sessionInfo)
        {
            // A session ends once, whoever ends it first.
            if (!_sessions.TryRemove(sessionInfo.Id, out _))
            {
                return;
            }

            // Published before the panel is told to terminate, so listeners see the disconnect
            // before the link drops.
            _messageBus.Publish(new UserDisconnectingSessionWhisper(sessionInfo.Id));
            // A session whose transport the profile does not allow has no scope.
            if (sessionInfo.Scope == null)
            {
                return;
            }

            // Order matters. The session is terminated at the panel while the transport is still
            // open, then ShutdownServices closes the transport and cancels, and last the scope
            // disposes the per-session instances.
            var panelSession = sessionInfo.Scope.Resolve<IPanelSession>();
            panelSession.TerminateSession();
            panelSession.ShutdownServices();
            sessionInfo.Scope.Dispose();
        }

        public void Dispose()
        {
            // Unsubscribed first so no reconnect starts while the sessions are being disconnected.
            _reconnectSubscription.Dispose();
            // ConcurrentDictionary.Keys returns a snapshot, so Disconnect removing entries does
            // not disturb this loop.
            foreach (var sessionId in _sessions.Keys)
            {
                Disconnect(sessionId);
            }
            _container.Dispose();
        }
    }
}
