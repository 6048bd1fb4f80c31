/*
 * Tracks one panel session's settings and connection state, and moves that state in response to
 * whispers and events on a message bus that carry this session's id. The full constructor
 * subscribes handlers that switch the state between AttemptingConnection, Connected, Disconnecting
 * and Disconnected. On a lost connection, the handler shuts down the session's services and
 * publishes a close event. When Reconnect is set, a lost or disconnected session waits ten seconds
 * and then asks the bus to reconnect with the current RequestedEvents.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack.Logging;
using Autofac;
using Ixdalin.Core;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk._Internal.Messages;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk
{
    internal class SessionInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SessionInfo));

        #region Constructors
        /// <summary>
        /// This constructor and the id-only one subscribe to nothing, so ConnectionState keeps the
        /// enum's default value and never follows bus traffic.
        /// </summary>
        public SessionInfo()
        {
            ProfileMetadata = new SdkProfileMetadata();
        }

        public SessionInfo(int id)
        {
            Id = id;

            ProfileMetadata = new SdkProfileMetadata();
        }

        /// <summary>
        /// Subscriptions are made before Id is assigned, but each filter compares against the id
        /// parameter, and handlers read Id only when an event runs. The returned subscriptions are
        /// not kept, so nothing here unsubscribes them. The heartbeat interval is only stored.
        /// </summary>
        public SessionInfo(int id, ConnectData connectData, TransportTypes transportType, IxdalinVersion minimumSupportedAutomationProtocolVersion, IMessageBus messageBus, ISessionLog sessionLog, int heartbeatIntervalMilliseconds)
        {
            messageBus.GetEvent<ConnectionLostWhisper>()
                .Where(w => w.SessionId == id)
                .Subscribe(async x =>
                {
                    Log.Info($"Session <{Id}> - Heard ConnectionLostWhisper: {x.ActionResult} {x.Reason} {x.Exception}. State changed to Disconnected from {ConnectionState}. Publish SessionClosedEvent: ConnectionLost");
                    // When a user-started disconnect is underway or done, a lost connection is
                    // expected, so services are not stopped, no close event is published and no
                    // reconnect follows.
                    if (ConnectionState != ConnectionStates.Disconnecting && ConnectionState != ConnectionStates.Disconnected)
                    {
                        ConnectionState = ConnectionStates.Disconnected;

                        // Scope must already be set when a connection is lost, because
                        // IPanelSession is resolved from it here.
                        Scope.Resolve<IPanelSession>().ShutdownServices();
                        messageBus.Publish(new SessionClosedEvent(Id, SessionClosedReasons.ConnectionLost));

                        // The async lambda returns to the publisher at its first await, so the
                        // ten-second reconnect delay does not hold up the bus.
                        if (Reconnect)
                        {
                            await ReconnectToPanel(messageBus).ConfigureAwait(false);
                        }
                    }
                });

            messageBus.GetEvent<UserDisconnectedWhisper>()
                .Where(w => w.SessionId == id)
                .Subscribe(x =>
                {
                    Log.Info($"Session <{Id}> - Heard UserDisconnectedWhisper. State changed to Disconnected. Publish SessionClosedEvent: UserDisconnected");
                    // Unlike the lost-connection case, this sets Disconnected whatever the prior
                    // state was, and it never reconnects, even when Reconnect is set.
                    ConnectionState = ConnectionStates.Disconnected;
                    messageBus.Publish(new SessionClosedEvent(Id, SessionClosedReasons.UserDisconnected));
                });

            messageBus.GetEvent<ConnectingSessionWhisper>()
                .Where(w => w.SessionId == id)
                .Subscribe(x =>
                {
                    Log.Info($"Session <{Id}> - Heard ConnectingSessionWhisper. State changed to Connecting.");
                    ConnectionState = ConnectionStates.AttemptingConnection;
                });

            messageBus.GetEvent<UserDisconnectingSessionWhisper>()
                .Where(w => w.SessionId == id)
                .Subscribe(x =>
                {
                    Log.Info($"Session <{Id}> - Heard UserDisconnectingSessionWhisper. State changed to Disconnecting from {ConnectionState}.");
                    // Once in Disconnecting, a later ConnectionLostWhisper skips the service
                    // shutdown, the close event and the reconnect.
                    ConnectionState = ConnectionStates.Disconnecting;
                });

            messageBus.GetEvent<SessionDisconnectedWhisper>()
                .Where(w => w.SessionId == id)
                .Subscribe(async x =>
                {
                    Log.Info($"Session <{Id}> - Heard SessionDisconnectedWhisper. State changed to Disconnected.");
                    // This sets Disconnected without checking the prior state, shutting down
                    // services or publishing a close event, but it still reconnects when Reconnect
                    // is set.
                    ConnectionState = ConnectionStates.Disconnected;

                    if (Reconnect)
                    {
                        await ReconnectToPanel(messageBus).ConfigureAwait(false);
                    }
                });

            messageBus.GetEvent<SessionConnectedEvent>()
                .Where(w => w.SessionId == id)
                .Subscribe(x =>
                {
                    Log.Info($"Session <{Id}> - Heard SessionConnectedEvent. State changed to Connected.");
                    ConnectionState = ConnectionStates.Connected;
                });

            Id = id;
            ConnectData = connectData;
            TransportType = transportType;
            MinimumSupportedAutomationProtocolVersion = minimumSupportedAutomationProtocolVersion;
            SessionLog = sessionLog;
            HeartbeatIntervalMilliseconds = heartbeatIntervalMilliseconds;

            ProfileMetadata = new SdkProfileMetadata();
        }

        /// <summary>
        /// Waits a fixed ten seconds, not tied to CancellationToken, then publishes a
        /// ReconnectWhisper followed by a ReconnectingEvent. It does not change ConnectionState
        /// itself; that happens only when a later connecting whisper or connected event arrives.
        /// </summary>
        private async Task ReconnectToPanel(IMessageBus messageBus)
        {
            Log.Info($"<{Id}> - Attempt to reconnect in 10 seconds");

            await Task.Delay(TimeSpan.FromSeconds(10)).ConfigureAwait(false);

            Log.Info($"<{Id}> - Sending reconnect whisper");

            // RequestedEvents is read after the delay, so changes made during the wait are sent.
            messageBus.Publish(new ReconnectWhisper
            {
                SessionId = Id,
                RequestedEvents = RequestedEvents
            });

            messageBus.Publish(new ReconnectingEvent(Id));
        }
        #endregion // Constructors

        #region Properties
        public int Id { get; }

        public ConnectData ConnectData { get; }

        public TransportTypes TransportType { get; set; }

        public IxdalinVersion MinimumSupportedAutomationProtocolVersion { get; set; }

        public ISessionLog SessionLog { get; }

        public int HeartbeatIntervalMilliseconds { get; }

        public bool Reconnect { get; internal set; }

        public SdkProfileMetadata ProfileMetadata { get; internal set; }

        public ILifetimeScope Scope { get; internal set; }

        internal string UserPin { get; set; }

        /// <summary>
        /// Only the bus handlers in the full constructor can change this, through the private
        /// setter.
        /// </summary>
        public ConnectionStates ConnectionState { get; private set; }

        public CancellationToken CancellationToken { get; set; }

        public List<RequestedEvent> RequestedEvents { get; set; }

        #endregion // Properties

        public override string ToString()
        {
            // Every constructor creates ProfileMetadata, so PanelName can be read from the start.
            return $"Id: <{Id}>, Name: {ProfileMetadata.PanelName}, TransportType: {TransportType}, ConnectionState: {ConnectionState}";
        }
    }
}
