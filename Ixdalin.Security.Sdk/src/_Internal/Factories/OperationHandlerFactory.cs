/*
 * Builds operation handlers from one set of dependencies supplied at construction. Each Create
 * method returns a new handler on every call, with no caching, so all handlers made by one factory
 * share the same request queue, reply queue factory and other injected services. Most handlers
 * receive only the command factory, request queue, cancellation token factory and reply queue
 * factory. The two subscription handlers also get the panel characteristics service factory, the
 * cycle-subscriptions handler additionally gets the tracker and the message bus, and the add-user
 * handler is given this factory itself.
 */
#region using

using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Operations;

#endregion

namespace Ixdalin.Security.Sdk._Internal.Factories
{
    internal class OperationHandlerFactory : IOperationHandlerFactory
    {
        /// <summary>
        /// These seven references are stored once and passed unchanged to every handler this
        /// factory builds.
        /// </summary>
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        /// <summary>
        /// In this factory, the tracker and the message bus reach only the cycle-subscriptions
        /// handler.
        /// </summary>
        private readonly ITracker _tracker;
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// This is passed only to the cycle-subscriptions and set-subscriptions handlers.
        /// </summary>
        private readonly IPanelCharacteristicsServiceFactory _panelCharacteristicsServiceFactory;

        /// <summary>
        /// Stores each dependency as it is given, without null checks, so a null is handed on to
        /// every handler that receives that dependency.
        /// </summary>
        public OperationHandlerFactory(ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory, ITracker tracker, IMessageBus messageBus, IPanelCharacteristicsServiceFactory panelCharacteristicsServiceFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
            _tracker = tracker;
            _messageBus = messageBus;
            _panelCharacteristicsServiceFactory = panelCharacteristicsServiceFactory;
        }

        /// <summary>
        /// This handler gets all seven dependencies, in the same order the constructor takes them.
        /// </summary>
        public IOperationHandler<CycleSubscriptionsOperation> CreateNewCycleSubscriptionsOperationHandler()
        {
            return new CycleSubscriptionsOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory, _tracker, _messageBus, _panelCharacteristicsServiceFactory);
        }

        /// <summary>
        /// Like most handlers below, this one is built from just the four core dependencies, as a
        /// new instance on each call.
        /// </summary>
        public IOperationHandler<AreaOperation> CreateNewAreaOperationHandler()
        {
            return new AreaOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<SetWatchModeStateOperation> CreateNewSetWatchModeStateOperationHandler()
        {
            return new SetWatchModeStateOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<DoorOperation> CreateNewDoorOperationHandler()
        {
            return new DoorOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<OutputOperation> CreateNewOutputOperationHandler()
        {
            return new OutputOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<BypassPointsOperation> CreateNewBypassPointsOperationHandler()
        {
            return new BypassPointsOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<UnbypassPointsOperation> CreateNewUnbypassPointsOperationHandler()
        {
            return new UnbypassPointsOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<SetTimeOperation> CreateNewSetTimeOperationHandler()
        {
            return new SetTimeOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<TerminateSessionOperation> CreateNewTerminateSessionOperationHandler()
        {
            return new TerminateSessionOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<SilenceBellsOperation> CreateNewSilenceBellsOperationHandler()
        {
            return new SilenceBellsOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<ActivateBellsOperation> CreateNewActivateBellsOperationHandler()
        {
            return new ActivateBellsOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<ResetSensorsOperation> CreateNewResetSensorsOperationHandler()
        {
            return new ResetSensorsOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<SendReportOperation> CreateNewSendReportOperationHandler()
        {
            return new SendReportOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<SetSubscriptionsOperation> CreateNewSetSubscriptionsOperationHandler()
        {
            // Adds the panel characteristics service factory to the four core dependencies;
            // besides the cycle-subscriptions handler, this is the only handler that gets it.
            return new SetSubscriptionsOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory, _panelCharacteristicsServiceFactory);
        }

        public IOperationHandler<AddPanelUserOperation> CreateNewAddPanelUserOperationHandler()
        {
            // Passes this factory as the last argument, so any handler that the add-user handler
            // obtains through it is built from the same shared dependencies.
            return new AddPanelUserOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory, this);
        }

        public IOperationHandler<UpdatePanelUserOperation> CreateNewUpdatePanelUserOperationHandler()
        {
            // Unlike the add-user handler, the update and delete handlers get no factory
            // reference, only the four core dependencies.
            return new UpdatePanelUserOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }

        public IOperationHandler<DeletePanelUserOperation> CreateNewDeletePanelUserOperationHandler()
        {
            return new DeletePanelUserOperationHandler(_commandFactory, _requestQueue, _cancellationTokenFactory,
                _replyQueueFactory);
        }
    }
}
