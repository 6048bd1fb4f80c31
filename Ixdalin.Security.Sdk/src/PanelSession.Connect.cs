/*
 * Connects a panel session in a fixed order: it connects the transport, reads the panel identity,
 * rejects the panel on protocol version, product type or busy flags, then builds the feature set
 * and runs the connect sequence. Next it sets the outstanding request threshold, checks the panel
 * time against the profile date range and starts events. Each failure throws
 * ConnectionFailedException with an ActionResults code, and progress is published at 10, 65, 70
 * and 100. A separate authority-level routine reads levels 1 to 15 from the panel, adds level 0
 * locally, and publishes changed and added levels through the message bus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.FeatureBits;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.Security.SDK.Messages;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Functions.ConnectSequenceFunctions;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Core.Enumerations;
using System.Threading;

namespace Ixdalin.Security.Sdk
{
    internal partial class PanelSession : IPanelSession
    {
        

        /// <summary>
        /// Builds a list of 16 levels, lets the tracker compare it, and publishes one event per
        /// changed level and one per new level.
        /// </summary>
        private async Task MonitorAuthorityLevelsAsync()
        {
            var authorityLevels = new List<AuthorityLevel>();
            // Level 0 is never requested from the panel; only levels 1 through 15 are fetched by
            // the loop.
            authorityLevels.Add(new AuthorityLevel { LevelNumber = 0 });
            for (var number = 1; number < 16; number++)
            {
                // Each level is awaited before the next is requested, so the panel sees one
                // request at a time.
                var authorityLevel = await MakeAuthorityLevelAsync(number).ConfigureAwait(false);
                authorityLevels.Add(authorityLevel);
            }

            var authorityLevelChangeSet = _tracker.DetermineChangedAuthorityLevels(authorityLevels);

            // Parallel.ForEach returns only after every publish finishes, so all change events go
            // out before any added event, though order within each set is not fixed.
            System.Threading.Tasks.Parallel.ForEach(authorityLevelChangeSet.ChangedAuthorityLevels, change =>
            {
                Log.Info($"<{_sessionId}> - Raising AuthorityLevelChanged: {change}");
                _messageBus.Publish(new AuthorityLevelChangedEvent(_sessionId, change));
            });

            Log.Info($"<{_sessionId}> - New authority levels: {string.Join(",", authorityLevelChangeSet.NewAuthorityLevels.Select(x => x.LevelNumber))}");

            System.Threading.Tasks.Parallel.ForEach(authorityLevelChangeSet.NewAuthorityLevels, newLevel =>
            {
                _messageBus.Publish(new AuthorityLevelAddedEvent(_sessionId, newLevel));
            });
        }

        private async Task<AuthorityLevel> MakeAuthorityLevelAsync(int levelNumber)
        {
            const string METHOD_NAME = "MakeAuthorityLevel";

            Log.Info($"<{_sessionId}> - {METHOD_NAME}; Number = {levelNumber}");

            var retrieveAuthorityLevelMapFunction = new RetrieveAuthorityLevelMapFunction
            {
                LevelNumber = levelNumber
            };
            // A new handler is created for every level, and the reply's AuthorityLevel is returned
            // unchanged.
            var reply = await _functionHandlerFactory.CreateNewRetrieveAuthorityLevelMapFunctionHandler().HandleAsync(retrieveAuthorityLevelMapFunction).ConfigureAwait(false);

            return reply.AuthorityLevel;
        }

        public async Task<SessionConnected> ConnectAsync(List<RequestedEvent> requestedEvents, CancellationToken cancellationToken)
        {
            // Stored before any step runs, so the list is kept even when the connect later throws.
            _requestedEvents = requestedEvents;

            _messageBus.Publish(new ConnectionProgressEvent(_sessionId, ConnectionPhases.EstablishingTransport, 10, ActionResults.Success));

            //The moment the session is created, drive the transport to connect
            Log.Info($"<{_sessionId}> - Connecting transport {SessionInfo}");

            var transportResult = await ConnectTransportAsync().ConfigureAwait(false);

            // Cancellation is only checked between steps; the transport connect itself uses the
            // session's token factory, not this token.
            cancellationToken.ThrowIfCancellationRequested();

            if (transportResult != ActionResults.Success)
            {
                throw new ConnectionFailedException(transportResult);
            }

            Log.Info($"<{_sessionId}> - Transport connected. Getting panelIdentity");

            _messageBus.Publish(new ConnectionProgressEvent(_sessionId, ConnectionPhases.IdentifyingPanel, 65, ActionResults.Success));
            _panelCharacteristicsService = await _panelCharacteristicsServiceFactory.Make();

            // Shares the freshly made service with the session info provider before any check uses
            // it.
            _sessionInfoProvider.PanelCharacteristicsService = _panelCharacteristicsService;

            var panelInfo = _panelCharacteristicsService.GetPanelInfo();

            Log.Info($"<{_sessionId}> - Retrieved panel identity: ProductID: {panelInfo.ProductId}; Automation Version: {panelInfo.IntrusionProtocolVersion}");

            cancellationToken.ThrowIfCancellationRequested();
            //verify the protocol
            if (panelInfo.IntrusionProtocolVersion < SessionInfo.MinimumSupportedAutomationProtocolVersion)
            {
                var message = $"Panel automation protocol version is {panelInfo.IntrusionProtocolVersion}, which is less" +
                              $" than the minimum supported version, {SessionInfo.MinimumSupportedAutomationProtocolVersion}";
                throw new ConnectionFailedException(ActionResults.InvalidPanelProtocolVersion, message);
            }

            if (panelInfo.ProductId != SessionInfo.ConnectData.ProductId)
            {
                var message = $"The connection information specifies that the panel should be of type {SessionInfo.ConnectData.ProductId}, but the panel identifies it as type {panelInfo.ProductId}";
                throw new ConnectionFailedException(ActionResults.InvalidConnectionData, message);
            }

            // The connection user depends on the transport type, and it selects which busy flag
            // below can refuse the connection.
            var connectionUser = (Mode2ConnectionUsers)SessionInfo.ConnectData.GetConnectionUserForTransport(SessionInfo.TransportType);

            // Only the flag matching this connection user counts; for example, an application
            // connection is refused when BusyWithApplication is set, even if BusyWithAutomation is
            // clear.
            if ((connectionUser == Mode2ConnectionUsers.RemoteAutomationConnection && panelInfo.BusyWithAutomation) ||
                (connectionUser == Mode2ConnectionUsers.RemoteApplicationConnection && panelInfo.BusyWithApplication) ||
                (connectionUser == Mode2ConnectionUsers.RemoteReceiverProgramationConnection && panelInfo.BusyWithRps))
            {
                throw new ConnectionFailedException(ActionResults.PanelNotAvailable, $"<{_sessionId}> Panel refused connection because it reached the maximum number of connections");
            }

            Log.Info($"<{_sessionId}> - BuildingPanelFeatures");

            // Features must exist before the handler and function below are created, since both
            // receive them.
            _features = BuildPanelFeatures(panelInfo.IntrusionProtocolVersion, SessionInfo.ConnectData.ProductId);

            _messageBus.Publish(new FeaturesEvent(_sessionId, _features));
            var connectSequenceFunctionHandler = _functionHandlerFactory.CreateNewConnectSequenceFunctionHandler(_features, connectionUser);

            var connectSequenceFunction = new ConnectSequenceFunction
            {
                ConnectData = SessionInfo.ConnectData,
                TransportType = SessionInfo.TransportType,
                UserPin = SessionInfo.UserPin,
                Features = _features
            };

            _messageBus.Publish(new ConnectionProgressEvent(_sessionId, ConnectionPhases.ValidatingApplicationProtoccol, 70, ActionResults.Success));

            ConnectedInfo connectedInfo = await connectSequenceFunctionHandler.HandleAsync(connectSequenceFunction).ConfigureAwait(false);

            // Default of 5; it drops to 1 only when PanelTypeB5512 is on and PanelType421O is off,
            // so a panel with both bits on keeps 5.
            _features.OutstandingPanelRequestThreshold = 5;

            if (_panelCharacteristicsService.IsFeatureOn(Ixdalin.FeatureBits.FeatureCodes.PanelTypeB5512) &&
                !_panelCharacteristicsService.IsFeatureOn(Ixdalin.FeatureBits.FeatureCodes.PanelType421O))
            {
                _features.OutstandingPanelRequestThreshold = 1;
            }
            Log.Info($"OutstandingPanelRequestThreshold set to {_features.OutstandingPanelRequestThreshold}");

            _messageBus.Publish(new OutstandingRequestsThresholdChangedEvent(_sessionId, _features.OutstandingPanelRequestThreshold));

            cancellationToken.ThrowIfCancellationRequested();
            var currentTime = connectedInfo.PanelTimeAtLogin;

            // Both bounds are inclusive: a panel time equal to StartDate or ExpirationDate passes,
            // and only times outside the range throw.
            if (currentTime < SessionInfo.ConnectData.StartDate || currentTime > SessionInfo.ConnectData.ExpirationDate)
            {
                var message = $"The profile is not valid at this time: Valid date range is {SessionInfo.ConnectData.StartDate:yyyy-MM-dd} " +
                              $"- {SessionInfo.ConnectData.ExpirationDate:yyyy-MM-dd}. Panel time is {currentTime:yyyy-MM-dd hh:mm:ss}.";
                throw new ConnectionFailedException(ActionResults.ProfileExpiredOrNotYetActive, message);
            }

            // Completion at 100 is published before events are started, so a failure in
            // StartEventsAsync throws after completion was reported.
            _messageBus.Publish(new ConnectionProgressEvent(_sessionId, ConnectionPhases.ConnectionComplete, 100, ActionResults.Success));

            //register for events
            await StartEventsAsync(requestedEvents).ConfigureAwait(false);

            // A cancellation here discards the result even though the connection and event
            // registration have already completed.
            cancellationToken.ThrowIfCancellationRequested();

            //return a populated SessionConnected object to complete the task
            return new SessionConnected
            {
                Features = _features,
                PanelTimeAtLogin = currentTime,
                AutomationProtocolVersion = panelInfo.IntrusionProtocolVersion
            };
        }

        /// <summary>
        /// Returns the transport's result as is; ConnectAsync turns any value other than Success
        /// into a ConnectionFailedException.
        /// </summary>
        public async Task<ActionResults> ConnectTransportAsync()
        {
            return await _transport.ConnectAsync(_cancellationTokenFactory).ConfigureAwait(false);
        }
    }
}
