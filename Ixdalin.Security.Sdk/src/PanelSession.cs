/*
 * Runs one panel session: the constructor stores its injected services, takes the session id and a
 * cancellation token from the session info, and then subscribes to the message bus. Most command
 * subscriptions keep only messages whose SessionId matches this session and pass each one to a
 * matching operation or handler method. A few refresh commands and the connection event are taken
 * from any session. Each subscription handle is kept in one list, and the configured-number
 * properties read straight from the tracker on every get.
 */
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
    using Ixdalin.Security.Sdk.Exceptions;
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
        /// <summary>
        /// These dependencies are readonly, so they are set only in the constructor and stay fixed
        /// for the session's lifetime.
        /// </summary>
        private readonly IOperationHandlerFactory _operationHandlerFactory;
        private readonly IFunctionHandlerFactory _functionHandlerFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly ITransport _transport;
        private readonly _Internal.Interfaces.ITracker _tracker;
        private readonly IMessageBus _messageBus;
        private readonly ISessionInfoProvider _sessionInfoProvider;
        private readonly IPanelCharacteristicsServiceFactory _panelCharacteristicsServiceFactory;
        private readonly int _sessionId;
        /// <summary>
        /// Holds the handle from every Subscribe call in RegisterForEvents; disposing a handle
        /// stops that delivery to this session.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// Static, so one value is shared by every PanelSession instance rather than kept per
        /// session.
        /// </summary>
        private static int _configuredEntityChangesTransactionNumber;
        private Features _features;
        private int _getPanelUserTransactionId;
        private List<RequestedEvent> _requestedEvents;
        private IPanelCharacteristicsService _panelCharacteristicsService;
        private CancellationToken _cancellationToken;
        private DateTime _currentPanelTime;

        /// <summary>
        /// Every field that the subscription filters and handlers read is assigned before
        /// RegisterForEvents runs, so no message can reach a half-built session.
        /// </summary>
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
            // Cached once here; the message filters compare against this copy, not against
            // SessionInfo.Id.
            _sessionId = sessionInfoProvider.SessionInfo.Id;
            // Reads _nextInstanceNumber and then increments it, so each construction gets the next
            // number; for session 7 with a counter of 3 the id is "7 - 3" and the counter moves to
            // 4.
            InstanceId = $"{_sessionId} - {_nextInstanceNumber++}";
            _cancellationToken = cancellationTokenFactory.GetCancellationToken();
            // Writes the token back into the shared SessionInfo, so code that holds SessionInfo
            // sees the same token this session uses.
            SessionInfo.CancellationToken = _cancellationToken;
            RegisterForEvents();
            Log.Info($"<{_sessionId}> - PanelSession constructed");
        }

        private void RegisterForEvents()
        {
            // Every subscription below adds its handle to _subscriptions, so they can all be
            // disposed together.
            Log.Info($"<{_sessionId}> - Register for events");

            // register for all events used in this session
            _subscriptions.Add(_messageBus.GetEvent<ArmAreasCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnAreaAsync(y)));
            _subscriptions.Add(_messageBus.GetEvent<SetDoorModeCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnDoorAsync(y)));
            _subscriptions.Add(_messageBus.GetEvent<ControlOutputCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnOutputAsync(y)));
            // Bypass and unbypass commands both go to OperationOnPointsAsync, which receives the
            // specific command object.
            _subscriptions.Add(_messageBus.GetEvent<BypassPointsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnPointsAsync(y)));
            _subscriptions.Add(_messageBus.GetEvent<UnbypassPointsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnPointsAsync(y)));
            // Silence and activate commands both go to OperationOnBellsAsync in the same way.
            _subscriptions.Add(_messageBus.GetEvent<SilenceBellsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnBellsAsync(y)));
            _subscriptions.Add(_messageBus.GetEvent<ActivateBellsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnBellsAsync(y)));
            _subscriptions.Add(_messageBus.GetEvent<ResetSensorsCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnSensorsAsync(y)));
            _subscriptions.Add(_messageBus.GetEvent<SetWatchModeStateCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnWatchModeAsync(y)));
            _subscriptions.Add(_messageBus.GetEvent<SendReportCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OperationOnReportAsync(y)));
            // Only the session filter uses the command; RetrievePanelTimeAsync is called with no
            // arguments, as is SettingPanelTimeAsync for the sync command below.
            _subscriptions.Add(_messageBus.GetEvent<GetPanelTimeCommand>()
                .Where(x => x.SessionId == _sessionId)
                .Subscribe(y => RetrievePanelTimeAsync()));
            _subscriptions.Add(_messageBus.GetEvent<SyncPanelTimeCommand>()
                .Where(x => x.SessionId == _sessionId)
                .Subscribe(y => SettingPanelTimeAsync()));
            _subscriptions.Add(_messageBus.GetEvent<AddPanelUserCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OnAddPanelUserCommand(y)));
            _subscriptions.Add(_messageBus.GetEvent<UpdatePanelUserCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OnUpdatePanelUserCommand(y)));
            _subscriptions.Add(_messageBus.GetEvent<DeletePanelUserCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OnDeletePanelUserCommand(y)));
            _subscriptions.Add(_messageBus.GetEvent<GetPanelUserCommand>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OnGetPanelUserCommand(y)));

            // any events sourced in the ClientSession that this session cares about
            _subscriptions.Add(_messageBus.GetEvent<SessionConnectedEvent>()
               .Subscribe(y =>
               {
                   // This subscription has no session filter, so each instance logs every
                   // SessionConnectedEvent on the bus, including those for other sessions.
                   Log.Info($"Instance {InstanceId}: <{_sessionId}> - Connection established");
               }));

            // events coming from within this PanelSession, or from any other system components associated with this session
            _subscriptions.Add(_messageBus.GetEvent<ConfigurationChangedWhisper>()
               .Where(x => x.SessionId == _sessionId)
               .Subscribe(y => OnConfigurationChangedWhisper()));
            // These refresh subscriptions have no SessionId filter, so every live session receives
            // every such command and passes it to its handler.
            _subscriptions.Add(_messageBus.GetEvent<RefreshOutputTextCommand>()
               .Subscribe(y => RefreshOutputText(y)));
            _subscriptions.Add(_messageBus.GetEvent<RefreshUserNamesCommand>()
               .Subscribe(y => RefreshUsers(y)));
            _subscriptions.Add(_messageBus.GetEvent<RefreshDoorTextCommand>()
               .Subscribe(y => RefreshDoorText(y)));
            _subscriptions.Add(_messageBus.GetEvent<RefreshCameraMetadataCommand>()
               .Subscribe(y => CheckForCameraMetadataCommand(y)));
            // The lambda awaits MonitorAuthorityLevelsAsync and discards the command content.
            _subscriptions.Add(_messageBus.GetEvent<RefreshAuthorityLevelsCommand>()
               .Subscribe(async y => await MonitorAuthorityLevelsAsync()));
        }

        /// <summary>
        /// Get-only and taken from the provider in the constructor; its CancellationToken is set to
        /// this session's token there.
        /// </summary>
        public SessionInfo SessionInfo { get; }
        public PanelProtocolVersions ProtocolVersions { get; internal set; }

        /// <summary>
        /// Reads through _features, so _features must be assigned before this property is read.
        /// </summary>
        public int OutstandingPanelRequestThreshold => _features.OutstandingPanelRequestThreshold;

        /// <summary>
        /// Each get calls the tracker again and returns whatever list it builds at that moment, so
        /// later tracker changes show up on the next read.
        /// </summary>
        public List<int> ConfiguredAreasList => _tracker.GetConfiguredAreaNumbers();
        public List<int> ConfiguredDoorsList => _tracker.GetConfiguredDoorNumbers();
        public List<int> ConfiguredPointsList => _tracker.GetConfiguredPointNumbers();
        public List<int> ConfiguredOutputsList => _tracker.GetConfiguredOutputNumbers();
        /// <summary>
        /// Set only from inside the assembly through its internal setter.
        /// </summary>
        public DateTime PanelTimeAtLogin { get; internal set; }
        public string InstanceId { get; }
        /// <summary>
        /// Public setter, so any caller holding the session can change this value.
        /// </summary>
        public string PanelHostAddress { get; set; }
    }
}
