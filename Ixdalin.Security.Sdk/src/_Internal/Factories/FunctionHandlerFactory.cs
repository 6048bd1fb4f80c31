/*
 * Creates a fresh handler object for each panel function the SDK can run, and hands every handler
 * the same command factory, request queue, cancellation-token factory and reply-queue factory
 * injected through the constructor. Each Create method only constructs one concrete handler and
 * returns it through the shared IFunctionHandler<TFunction, TResult> shape, so callers depend on
 * the function and result types and never on the handler class. Two handlers also receive an extra
 * service: the tracker for point states and the text-changed service for text updates. The connect
 * sequence method is the only one that chooses its handler, based on the panel's reported
 * features. The factory keeps nothing after construction, so its Create methods can be called in
 * any order and any number of times.
 */
using System;
using System.Collections.Generic;

using Ixdalin.Security.Sdk;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Functions.ConnectSequenceFunctions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Core.Enumerations;

using Ixdalin.Security.Sdk._Internal.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Factories
{
    /// <summary>
    /// Exposed to the rest of the SDK only through IFunctionHandlerFactory, so callers never name
    /// the concrete handler classes built below.
    /// </summary>
    internal class FunctionHandlerFactory : IFunctionHandlerFactory
    {
        /// <summary>
        /// The same instance of each service is passed to every handler this factory builds, so all
        /// handlers share one request queue and one reply-queue factory rather than each owning its
        /// own.
        /// </summary>
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        /// <summary>
        /// Passed only to the handler that finds entities needing a text update.
        /// </summary>
        private readonly ITextChangedService _textChangedService;
        /// <summary>
        /// Passed only to the point states handler.
        /// </summary>
        private readonly ITracker _tracker;
        private readonly ISessionInfoProvider _sessionInfoProvider;

        /// <summary>
        /// Stores each dependency as given, without null checks, so a null argument is not rejected
        /// here.
        /// </summary>
        public FunctionHandlerFactory(
            ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory,
            ITextChangedService textChangedService,
            ITracker tracker,
            ISessionInfoProvider sessionInfoProvider)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
            _textChangedService = textChangedService;
            _tracker = tracker;
            _sessionInfoProvider = sessionInfoProvider;
        }

        /// <summary>
        /// No handler is cached: every call builds a new instance, and the caller owns it.
        /// </summary>
        public IFunctionHandler<PanelIdentityFunction, PanelIdentityByteReply> CreateNewPanelIdentityFunctionHandler()
        {
            return new PanelIdentityFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        /// <summary>
        /// Returns the same generic interface type as the characteristics-bytes handler below but
        /// builds a different class, so the caller chooses the behaviour by which method it calls,
        /// not by the types.
        /// </summary>
        public IFunctionHandler<PanelCharacteristicsBytesFunction, PanelCharacteristicsBytesReply> CreateNewPanelIdentityWithFeatureBitsFunctionHandler()
        {
            return new PanelIdentityFunctionWithFeatureBitsHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        /// <summary>
        /// Same function and reply types as the feature-bits handler above, backed by its own
        /// handler class.
        /// </summary>
        public IFunctionHandler<PanelCharacteristicsBytesFunction, PanelCharacteristicsBytesReply> CreateNewPanelCharacteristicsBytesFunctionsHandler()
        {
            return new PanelCharacteristicsBytesFunctionsHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IFunctionHandler<CameraAddressFunction, CameraAddressReply> CreateNewCameraAddressFunctionHandler()
        {
            return new CameraAddressFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        /// <summary>
        /// The constructor arguments are split across lines but are the same four shared
        /// dependencies, in the same order, as the other handlers.
        /// </summary>
        public IFunctionHandler<RetrieveAlarmMemoryDetailFunction, AlarmMemoryDetailReply> CreateNewRetrieveAlarmMemoryDetailFunctionHandler()
        {
            return new RetrieveAlarmMemoryDetailFunctionHandler(_commandFactory, _requestQueue,
                _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IFunctionHandler<RetrieveAreaStatesFunction, AreaStatesReply> CreateNewRetrieveAreaStatesFunctionHandler()
        {
            return new RetrieveAreaStatesFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IFunctionHandler<GetPanelUserFunction, RequestUserReply> CreateNewGetPanelUserFunctionHandler()
        {
            return new GetPanelUserFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IFunctionHandler<RetrieveConfiguredUsersFunction, ConfiguredUsersReply> CreateNewRetrieveConfiguredUsersFunctionHandler()
        {
            return new RetrieveConfiguredUsersFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IFunctionHandler<RetrieveUserNamesFunction, UserNamesReply> CreateNewRetrieveUserNamesFunctionHandler()
        {
            return new RetrieveUserNamesFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IFunctionHandler<RetrieveDoorStatesFunction, DoorStatesReply> CreateNewRetrieveDoorStatesFunctionHandler()
        {
            return new RetrieveDoorStatesFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IFunctionHandler<RetrieveOutputStatesFunction, OutputStateReply> CreateNewRetrieveOutputStatesFunctionHandler()
        {
            return new RetrieveOutputStatesFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IFunctionHandler<ChangedPanelStateFunction, PanelStateChangeReply> CreateNewChangedPanelStateFunctionHandler()
        {
            return new ChangedPanelStateFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        /// <summary>
        /// Point states is the one query handler given the tracker, passed as a fifth argument
        /// after the four shared dependencies.
        /// </summary>
        public IFunctionHandler<RetrievePointStatesFunction, PointStatesReply> CreateNewRetrievePointStatesFunctionHandler()
        {
            return new RetrievePointStatesFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory, _tracker);
        }

        /// <summary>
        /// The result type is DateTime itself rather than a reply object, so the handler must turn
        /// the panel's reply into a time value.
        /// </summary>
        public IFunctionHandler<GetTimeFunction, DateTime> CreateNewGetTimeFunctionHandler()
        {
            return new GetTimeFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        /// <summary>
        /// Builds RetrieveAuthorityLevelFunctionHandler for the authority level map function; its
        /// result is an AuthorityLevelReply.
        /// </summary>
        public IFunctionHandler<RetrieveAuthorityLevelMapFunction, AuthorityLevelReply> CreateNewRetrieveAuthorityLevelMapFunctionHandler()
        {
            return new RetrieveAuthorityLevelFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory, _replyQueueFactory);
        }

        public IFunctionHandler<RetrieveCameraStatesFunction, CameraStatesReply> CreateNewRetrieveCameraStatesFunctionHandler()
        {
            return new RetrieveCameraStatesFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory, _replyQueueFactory);
        }

        /// <summary>
        /// Builds the batch connect sequence when the panel supports batch commands, else the one
        /// that reads the configured items one command at a time.
        /// </summary>
        public IFunctionHandler<ConnectSequenceFunction, ConnectedInfo> CreateNewConnectSequenceFunctionHandler(Features features, Mode2ConnectionUsers mode2ConnectionUsers)
        {
            // Both branches return the same interface and receive the same four dependencies, so
            // callers can run either connect sequence in the same way. Example: features with
            // SupportsBatchCommands set to false produce NoUserConnectSequenceFunctionHandler, and
            // true produces BatchNoUserConnectSequenceFunctionHandler.
            if (!features.SupportsBatchCommands)
                return new NoUserConnectSequenceFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory, _replyQueueFactory);
            return new BatchNoUserConnectSequenceFunctionHandler(
                _commandFactory,
                _requestQueue,
                _cancellationTokenFactory,
                _replyQueueFactory);
        }

        /// <summary>
        /// One handler type serves the function for configured entities in general and returns a
        /// ConfiguredItemsReply.
        /// </summary>
        public IFunctionHandler<RetrieveConfiguredEntitiesFunction, ConfiguredItemsReply> CreateNewRetrieveConfiguredEntityFunctionHandler()
        {
            return new RetrieveConfiguredEntityFunctionHandler(
                _commandFactory,
                _requestQueue,
                _cancellationTokenFactory,
                _replyQueueFactory);
        }

        /// <summary>
        /// Builds the handler that runs an EntityTextFunction; its result is an EntityTextReply.
        /// </summary>
        public IFunctionHandler<EntityTextFunction, EntityTextReply> CreateNewEntityTextFunctionHandler()
        {
            return new EntityTextFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory, _replyQueueFactory);
        }

        /// <summary>
        /// The result is a plain List&lt;int&gt; rather than a reply object. This is the only
        /// handler given the text-changed service, passed as a fifth argument.
        /// </summary>
        public IFunctionHandler<EntitiesNeedingTextUpdateFunction, List<int>> CreateNewEntitiesNeedingTextUpdateFunctionHandler()
        {
            return new EntitiesNeedingTextUpdateFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory, _replyQueueFactory, _textChangedService);
        }

        /// <summary>
        /// Built with only the four shared dependencies, like most handlers here; its result is a
        /// PointsInAreasReply.
        /// </summary>
        public IFunctionHandler<PointsInAreaFunction, PointsInAreasReply> CreateNewPointsInAreaFunctionHandler()
        {
            return new PointsInAreaFunctionHandler(_commandFactory, _requestQueue, _cancellationTokenFactory, _replyQueueFactory);
        }
    }
}
