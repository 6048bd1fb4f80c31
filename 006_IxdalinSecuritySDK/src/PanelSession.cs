namespace Ixdalin.Security.Sdk
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    using Ixdalin.FeatureBits;
    using Ixdalin.Security.SDK.Messages;
    using Ixdalin.Security.Sdk.Dtos;
    using Ixdalin.Security.Sdk.Enums;
    using Ixdalin.Security.Sdk.Exceptions;
    using Ixdalin.Security.Sdk.Functions;
    using Ixdalin.Security.Sdk.Messages;
    using Ixdalin.Security.Sdk._Internal;
    using Ixdalin.Security.Sdk._Internal.Dtos;
    using Ixdalin.Security.Sdk._Internal.Functions;
    using Ixdalin.Security.Sdk._Internal.Interfaces;
    using Ixdalin.Security.Sdk._Internal.Messages;
    using Ixdalin.Security.Sdk.Interfaces;

    using Newtonsoft.Json;

    using ServiceStack.Logging;

    internal partial class PanelSession : IPanelSession
    {
        private readonly IOperationHandlerFactory _operationHandlerFactory;
        private readonly IFunctionHandlerFactory _functionHandlerFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly ITransport _transport;
        private readonly _Internal.Interfaces.ITracker _tracker;
        private readonly IMessageBus _messageBus;
        private readonly ISessionInfoProvider _sessionInfoProvider;
        private readonly IPanelCharacteristicsServiceFactory _panelCharacteristicsServiceFactory;
        private readonly int _sessionId;
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private static int _configuredEntityChangesTransactionNumber;
        private Features _features;
        private int _getPanelUserTransactionId;
        private List<RequestedEvent> _requestedEvents;
        private IPanelCharacteristicsService _panelCharacteristicsService;
        private CancellationToken _cancellationToken;
        private DateTime _currentPanelTime;

        public PanelSession(IOperationHandlerFactory operationHandlerFactory, IFunctionHandlerFactory functionHandlerFactory, ICancellationTokenFactory cancellationTokenFactory, ITransport transport, _Internal.Interfaces.ITracker tracker,IMessageBus messageBus, ISessionInfoProvider sessionInfoProvider, IPanelCharacteristicsServiceFactory panelCharacteristicsServiceFactory)
        {
            SessionInfo = sessionInfoProvider.SessionInfo;
            _operationHandlerFactory = operationHandlerFactory;
            _functionHandlerFactory = functionHandlerFactory;
            _cancellationTokenFactory = cancellationTokenFactory;
            _transport = transport;
            _tracker = tracker;
            _messageBus = messageBus;
            _sessionInfoProvider = sessionInfoProvider;
            _panelCharacteristicsServiceFactory = panelCharacteristicsServiceFactory;
            _sessionId = sessionInfoProvider.SessionInfo.Id;
            // The instance number keeps rising across sessions with the same id; for example, a
            // reconnect of session 7 gives "7 - 0" and then "7 - 1", which keeps their log lines
            // apart.
            InstanceId = $"{_sessionId} - {_nextInstanceNumber++}";
            _cancellationToken = cancellationTokenFactory.GetCancellationToken();
            // The session token is shared through SessionInfo so that handlers given only
            // SessionInfo can see this session's cancellation.
            SessionInfo.CancellationToken = _cancellationToken;
            // Subscriptions are made in the constructor, so commands for this session id are
            // routed as soon as the object exists, even before ConnectAsync has run.
            RegisterForEvents();
            Log.Info($"<{_sessionId}> - PanelSession constructed");
        }

        private void RegisterForEvents()
        {
            Log.Info($"<{_sessionId}> - Register for events");

            // register for all events used in this session
            _subscriptions.Add(_messageBus.GetEvent<ArmAreasCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.ArmAreaCommandHandler.ProcessAreaArmingCommandAsync(_sessionInfoProvider.SessionInfo, y.AreasToArm, y.ArmingType, y.BypassFaultedPoints, y.PerformForceArming, y.DoNotUseEntryDelay, y.DoNotUseExitDelay)));
            _subscriptions.Add(_messageBus.GetEvent<SetDoorModeCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.SetDoorModeCommandHandler.ProcessDoorModeCommandAsync(_sessionInfoProvider.SessionInfo, y.DoorNumber, y.Mode, y.Duration)));
            _subscriptions.Add(_messageBus.GetEvent<ControlOutputCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.ControlOutputCommandHandler.ProcessControlOutputCommandAsync(_sessionInfoProvider.SessionInfo, y.Outputs, y.ActivationState, y.ActivationTime, y.RecurrenceEnum, y.RecurrencePeriod, y.OutputSchedule)));
            _subscriptions.Add(_messageBus.GetEvent<BypassPointsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.BypassPointsCommandHandler.ProcessBypassPointsAsync(_sessionInfoProvider.SessionInfo, y.PointNumbers)));
            _subscriptions.Add(_messageBus.GetEvent<UnbypassPointsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.UnbypassPointsCommandHandler.ProcessUnbypassPointsAsync(_sessionInfoProvider.SessionInfo, y.PointNumbers)));
            _subscriptions.Add(_messageBus.GetEvent<SilenceBellsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.SilenceBellsCommandHandler.ProcessSilenceBellsCommandAsync(_sessionInfoProvider.SessionInfo, y.AreasToSilence)));
            _subscriptions.Add(_messageBus.GetEvent<ActivateBellsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.ActivateBellsCommandHandler.ProcessActivateBellsCommandAsync(_sessionInfoProvider.SessionInfo, y.AreasToActivate)));
            _subscriptions.Add(_messageBus.GetEvent<ResetSensorsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.ResetSensorsCommandHandler.ProcessResetSensorsCommandAsync(_sessionInfoProvider.SessionInfo, y.AreasToReset)));
            _subscriptions.Add(_messageBus.GetEvent<SendReportCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.SendReportCommandHandler.ProcessSendReportCommandAsync(_sessionInfoProvider.SessionInfo, y.ReportsToSend, y.DestinationAddress, y.AreasToReport, y.MessageToSend)));
            _subscriptions.Add(_messageBus.GetEvent<GetPanelTimeCommand>()
                .Where(x => x.SessionId == _sessionId)
                .Subscribe(async y => await _operationHandlerFactory.GetPanelTimeCommandHandler.GetTimeAsync(_sessionInfoProvider.SessionInfo)));
            _subscriptions.Add(_messageBus.GetEvent<SyncPanelTimeCommand>()
                .Where(x => x.SessionId == _sessionId)
                .Subscribe(async y => await _operationHandlerFactory.SyncPanelTimeCommandHandler.SyncTimeAsync(_sessionInfoProvider.SessionInfo)));
            _subscriptions.Add(_messageBus.GetEvent<AddPanelUserCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.AddPanelUserCommandHandler.AddPanelUser(_sessionInfoProvider.SessionInfo, y.PanelSession, y.Name, y.AccessCode, y.DuressCode, y.UserMenuLanguage, y.AuthorityLevel, y.Areas, y.DoorNumber, y.AllowedArmTypes, y.OverrideMode, y.GroupNumbers, y.GetObserveFunc)));
            _subscriptions.Add(_messageBus.GetEvent<UpdatePanelUserCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.UpdatePanelUserCommandHandler.UpdatePanelUser(_sessionInfoProvider.SessionInfo, y.UserNumber, y.Name, y.AccessCode, y.DuressCode, y.Language, y.AuthorityLevel, y.Areas, y.DoorNumber, y.AllowedArmTypes, y.OverrideMode, y.Groups, y.PreviousState)));
            _subscriptions.Add(_messageBus.GetEvent<DeletePanelUserCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.DeletePanelUserCommandHandler.DeletePanelUser(_sessionInfoProvider.SessionInfo, y.UserNumber, y.TakeAction)));
            _subscriptions.Add(_messageBus.GetEvent<GetPanelUserCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await _operationHandlerFactory.GetPanelUserCommandHandler.GetPanelUser(_sessionInfoProvider.SessionInfo, y.UserNumber, y.Action)));

            // any events sourced in the ClientSession that this session cares about
            _subscriptions.Add(_messageBus.GetEvent<SessionConnectedEvent>()
               .Subscribe(y =>
               {
                   Log.Info($"Instance {InstanceId}: <{_sessionId}> - Connection established");
               }));

            // events coming from within this PanelSession, or from any other system components associated with this session
            _subscriptions.Add(_messageBus.GetEvent<ConfigurationChangedWhisper>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(async y => await ProcessConfigurationChange()));
            // The refresh commands below have no session filter, so a single refresh message sent
            // on the bus is acted on by every live session.
            _subscriptions.Add(_messageBus.GetEvent<RefreshOutputTextCommand>()
               .Subscribe(async y => await CheckForAreaChanges()));
            _subscriptions.Add(_messageBus.GetEvent<RefreshUserNamesCommand>()
               .Subscribe(async y => await ProcessTransactionPanelUsersComplete()));
            _subscriptions.Add(_messageBus.GetEvent<RefreshDoorTextCommand>()
               .Subscribe(async y => await CheckAndProcessDoorStateChanges()));
            _subscriptions.Add(_messageBus.GetEvent<RefreshCameraMetadataCommand>()
               .Subscribe(async y => await CheckForCameraChanges()));
            _subscriptions.Add(_messageBus.GetEvent<RefreshAuthorityLevelsCommand>()
               .Subscribe(async y => await UpdateAuthorityLevels()));
        }

        private async Task CheckForUserChangesAsync()
        {
            Log.Info($"<{_sessionId}> - PanelSession.CheckForUserChanges()");

            var userFunction = _functionHandlerFactory.WrapFunctionHandler(_sessionInfoProvider.SessionInfo, new GetTransactionPanelUsersFunction());
            await RetrieveUserNamesAsync(userFunction);

            // the definitive data will be in the database now, so we can query it
            _tracker.UpdatePanelUsersWithUserNames();

            // get latest door information for all configured doors
            var doorFunction = _functionHandlerFactory.WrapFunctionHandler(_sessionInfoProvider.SessionInfo, new GetRawDoorsTextFunction { DoorsList = new List<int>(_tracker.GetConfiguredDoorNumbers()) });

            // The user and door functions are batched only when both know the panel type;
            // otherwise neither is sent, but the completion message below still goes out.
            if (userFunction.KnowsPanelType && doorFunction.KnowsPanelType)
            {
                var backgroundFunctions = new FunctionHandlerCreationHelper[] { userFunction, doorFunction };
                _functionHandlerFactory.ProcessFunctionBatch(_sessionInfoProvider.SessionInfo, backgroundFunctions);
            }

            // let everyone else know that we have updated all the panel user names in the database
            _messageBus.Send(new RetrievePanelUserNamesCompleted { SessionId = _sessionId });
        }

        private async Task CheckForAreaChanges()
        {
            var outputFunction = new GetRecordsListFunction { AreasRecordSorter = RecordSortOrder.ByNumberLowToHigh };
            var wrappedOutputFunction = _functionHandlerFactory.WrapFunctionHandler(_sessionInfoProvider.SessionInfo, outputFunction);
            _functionHandlerFactory.ProcessFunction(_sessionInfoProvider.SessionInfo, wrappedOutputFunction);
        }

        private async Task CheckForAuthorityLevelChangesAsync()
        {
            var function = _functionHandlerFactory.WrapFunctionHandler(_sessionInfoProvider.SessionInfo, new GetAuthorityLevelsFunction());
            var levels = await UpdateAuthorityLevels();

            List<AuthorityLevel> authorityLevelToUpdate = new List<AuthorityLevel>();
            List<AuthorityLevel> authorityLevelToDelete = new List<AuthorityLevel>();
            foreach (var item in levels)
            {
                // Each level the tracker holds is read again from the panel; a null result leaves
                // that level unchanged.
                var resultLevel = await MakeAuthorityLevelAsync(item.LevelNumber);
                if (resultLevel != null)
                {
                    // A deleted level goes only into the delete list and skips the timing and rule
                    // checks.
                    if (resultLevel.IsDeleted())
                    {
                        authorityLevelToDelete.Add(resultLevel);
                        continue;
                    }

                    // Any change in one of the four time slots marks the level for update, and the
                    // access rules are not compared.
                    if (item.Time1 != resultLevel.Time1 || item.Time2 != resultLevel.Time2 || item.Time3 != resultLevel.Time3 || item.Time4 != resultLevel.Time4)
                    {
                        authorityLevelToUpdate.Add(resultLevel);
                        continue;
                    }

                    // Access rules are compared only when both lists have the same count; if the
                    // counts differ, this check does not mark the level for update.
                    if (item.AccessRules.Count == resultLevel.AccessRules.Count)
                    {
                        if (!Helper.Compare(item.AccessRules, resultLevel.AccessRules))
                        {
                            // The cached level takes the panel's rules before the update is sent,
                            // so the in-memory copy matches what listeners receive.
                            item.AccessRules = resultLevel.AccessRules;
                            authorityLevelToUpdate.Add(resultLevel);
                            continue;
                        }
                    }
                }
            }

            if (authorityLevelToUpdate.Count > 0)
            {
                foreach (var item in authorityLevelToUpdate)
                {
                    // The change whisper is sent before the tracker is updated, so a subscriber
                    // that reads the tracker straight away may still see the old level.
                    _messageBus.Send(new AuthorityLevelEntityChangeWhisper { SessionId = _sessionId, Level = item });
                    _tracker.UpdateAuthorityLevel(item);
                }
            }

            if (authorityLevelToDelete.Count > 0)
            {
                foreach (var item in authorityLevelToDelete)
                {
                    // Deletions use the same whisper type as updates, so listeners have to look at
                    // the level itself to tell a delete from an update.
                    _messageBus.Send(new AuthorityLevelEntityChangeWhisper { SessionId = _sessionId, Level = item });
                    _tracker.DeleteUserAuthorityLevel(item.LevelNumber);
                }
            }
        }

        /// <summary>
        /// Retrieves the panel user names, repeating the function until it is done.
        /// </summary>
        /// <param name="userFunction">User function.</param>
        private async Task RetrieveUserNamesAsync(RetrieveUserNamesFunction userFunction)
        {
            // The function sets IsDone itself once the panel has returned every user; until then
            // each pass sends the same request again with only the transaction number changed.
            while (userFunction.IsDone == false)
            {
                // update the most recent transaction number in the function's request
                var obj = JsonConvert.DeserializeObject<JsonMessageInternal>(userFunction.Request);
                // If the request text does not deserialize, the null object is serialized back as
                // it stands and the loop still sends it, so nothing here stops a request with no
                // valid transaction number.
                if (obj != null)
                {
                    // Each pass stamps the request with a new transaction number; the counter
                    // lives on the session, so numbers keep rising across calls and are never
                    // reused within one session.
                    obj.ObjectResponseModel.TransactionNumber = _getPanelUserTransactionId++;
                }

                userFunction.Request = JsonConvert.SerializeObject(obj);
                await _functionHandlerFactory.ProcessFunctionAsync(_sessionInfoProvider.SessionInfo, userFunction);
            }
        }

        public SessionInfo SessionInfo { get; }
        public PanelProtocolVersions ProtocolVersions { get; internal set; }

        public int OutstandingPanelRequestThreshold => _features.OutstandingPanelRequestThreshold;

        public List<int> ConfiguredAreasList => _tracker.GetConfiguredAreaNumbers();
        public List<int> ConfiguredDoorsList => _tracker.GetConfiguredDoorNumbers();
        public List<int> ConfiguredPointsList => _tracker.GetConfiguredPointNumbers();
        public List<int> ConfiguredOutputsList => _tracker.GetConfiguredOutputNumbers();
        public DateTime PanelTimeAtLogin { get; internal set; }
        public string InstanceId { get; }
        public string PanelHostAddress { get; set; }

        public async Task<SessionConnected> ConnectAsync(List<RequestedEvent> requestedEvents, CancellationToken cancellationToken)
        {
            Log.Info($"Instance {InstanceId}: <{SessionInfo.Id}> ConnectAsync()");

            // default to connection failure
            var connected = SessionConnected.CreateFailed();

            // connect the transport host and check for success
            var result = await ConnectTransportAsync();
            if (result.ActionResult == TransportResult.Success)
            {
                // The requested events are kept only after the transport connects, so a failed
                // attempt leaves the earlier list in place.
                _requestedEvents = requestedEvents;
                var notice = $"Instance {InstanceId}: <{SessionInfo.Id}> - Successfully connected to Panel.";

                // Features and the characteristics service are built only once the transport is
                // up, because they are derived from SessionInfo values that the connection fills
                // in; OutstandingPanelRequestThreshold reads _features and must not be used before
                // this line has run.
                _features = PanelSpecificFeatures.GetPanelSpecificFeatures(SessionInfo.Features, SessionInfo.PanelSC, SessionInfo.MapViewTableSizeFromEeprom);
                _panelCharacteristicsService = _panelCharacteristicsServiceFactory.Create(_features, SessionInfo.PanelSC, SessionInfo.SubModel, SessionInfo.PanelConstants);
                Log.Info($"Instance {InstanceId}: <{SessionInfo.Id}> - This panel type is <{_features.PanelCharacteristics.Name}>");

                var userFunction = _functionHandlerFactory.WrapFunctionHandler(_sessionInfoProvider.SessionInfo, new GetTransactionPanelUsersFunction());

                // this function must be repeated until we've retrieved all of the user names
                await RetrieveUserNamesAsync(userFunction);

                // these functions can be called in the background
                var getLevelsFunction = _functionHandlerFactory.WrapFunctionHandler(_sessionInfoProvider.SessionInfo, new GetAuthorityLevelsFunction());

                var backgroundFunctions = new FunctionHandlerCreationHelper[]
                {
                    getLevelsFunction,
                };
                _functionHandlerFactory.ProcessFunctionBatch(_sessionInfoProvider.SessionInfo, backgroundFunctions);

                // we're connected and running because the data stream has started dumping events from the panel. However, at this point we haven't (necessarily) retrieved any of the configured entity data.
                // so now we're going to go retrieve all the different configured entity types from the panel
                var entityTypes = requestedEvents.Join(_features.EntityTypes, r => r.EntityType, e => e, (requestedEvent, entity) => entity).ToList();
                // Success depends only on the configured-entity retrieval; the user names were
                // fetched earlier and the authority levels run as a background batch, so neither
                // can turn the result into a failure.
                if (await RetrieveConfiguredEntities(entityTypes, cancellationToken))
                {
                    connected = SessionConnected.CreateSucceeded(notice);
                }
                else
                {
                    connected = SessionConnected.CreateFailed();
                    Log.Info($"Instance {InstanceId}: <{SessionInfo.Id}> - Failed to retrieve configuration.");
                }

                // These limits are written even when configuration retrieval fails, because they
                // depend only on the panel characteristics and not on the entity data.
                SessionInfo.MaxItemsPerPageFromIrq = _panelCharacteristicsService.GetMaxNoOfItemsInPage();
                SessionInfo.MaxHistoryItems = _panelCharacteristicsService.GetAuthorisedLogSize();
                SessionInfo.PanelCharacteristicsService = _panelCharacteristicsService;
            }
            else
            {
                if (!cancellationToken.IsCancellationRequested)
                    Log.Info($"Instance {InstanceId}: <{SessionInfo.Id}> - {result.NextActionReason}");
                // Reached only when the transport connect did not succeed; the failure reason is
                // logged only when no cancellation was requested, so a deliberate cancel does not
                // log the reason as a failure.
                _transport.TransportConnectFailedWantToStop();
            }

            return connected;
        }

        public async Task<ActionResults> ConnectTransportAsync()
        {
            Log.Info($"<{SessionInfo.Id}> - PanelSession.ConnectTransportAsync()");

            // start consumer task(s) - need to do this first so the producers of these (already queued) events don't block when sending them
            _operationHandlerFactory.StartNetworkEventHandlers(SessionInfo);

            var options = _sessionInfoProvider.SessionInfo.ConnectionOptions;

            // try to connect to the panel
            var s = options.IsDirectSerialConnection ? "via serial" : $"to {options.Host}:{options.Port}";
            Log.Info($"<{SessionInfo.Id}> - {s}");

            // The session-wide token from the cancellation factory is used here, not the token
            // passed to ConnectAsync, so cancelling that caller's token does not abort the
            // transport connect.
            var actionResults = await _transport.Connect(_sessionInfoProvider.SessionInfo, _cancellationToken);
            if (actionResults.ActionResult == TransportResult.Success)
            {
                // create the network event watcher initially
                _transport.ListenForQueuedDataFromPanel(SessionInfo);

                // create the callback --> event transcriber thread
                _operationHandlerFactory.CreateCallbackEventTranscriber(_sessionInfoProvider.SessionInfo, _cancellationToken);
            }

            return actionResults;
        }
    }
}
