/*
 * Brings the session's tracked points and areas in line with the panel, then resets the panel's
 * subscriptions. HandleAsync first gathers configured-item bit arrays through GetConfiguredItems.
 * It drops tracked points and areas no longer found in those arrays and publishes a removal event
 * for each one. It then reads the current subscription bytes, sets every bit of the fourth byte
 * and writes the bytes back. Every command goes out on the shared request queue, and its reply is
 * awaited on one reply queue taken per call, so sends and receives must alternate in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.FeatureBits;
using Ixdalin.Security.Sdk._Internal.AutoMapping;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using ServiceStack.Logging;


namespace Ixdalin.Security.Sdk._Internal.Operations
{
	/// <summary>
	/// Handle a Cycle Subscriptions operation
	/// </summary>
	internal class CycleSubscriptionsOperationHandler : IOperationHandler<CycleSubscriptionsOperation>
	{
		private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.CycleSubscriptionsOperationHandler");

		private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly ITracker _tracker;
        private readonly IMessageBus _messageBus;
	    private readonly IPanelCharacteristicsServiceFactory _panelCharacteristicsServiceFactory;

	    /// <summary>
		/// Create a cycle subscriptions operation handler
        /// </summary>
	    public CycleSubscriptionsOperationHandler(
	        ICommandFactory commandFactory, 
            IRequestQueue<ICommand> requestQueue, 
            ICancellationTokenFactory cancellationTokenFactory,
	        IReplyQueueFactory replyQueueFactory,
            ITracker tracker,
	        IMessageBus messageBus,
	        IPanelCharacteristicsServiceFactory panelCharacteristicsServiceFactory)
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
        /// Handles the Cycle Subscriptions operation for a point or area
        /// </summary>
        /// <param name="operation">CycleSubscriptionsOperation to handle</param>
        public async Task HandleAsync(CycleSubscriptionsOperation operation)
		{
            IReplyQueue<ICommand> replyQueue = null;
		    ICommand getSubscriptions = null;
            try
            {
                // One reply queue serves the whole operation. Each command below carries it so its
                // reply lands here, and each send is matched by exactly one receive before the
                // next send.
                replyQueue = _replyQueueFactory.GetReplyQueue();
                Log.Info($"<{operation.SessionId}> Handle CycleSubscriptionsOperation with ReplyQueue [{replyQueue.QueueNumber}]");
                var configuredItems = await GetConfiguredItems(replyQueue).ConfigureAwait(false);

                // remove missing points and areas
                var pointsChangeset = _tracker.RemoveMissingConfiguredPoints(configuredItems[4].PositiveIndexes());
                // Points are checked against the bit array at index 4 of the decoded list and
                // areas against index 0. The tracker returns which numbers it dropped.
                var areasChangeset = _tracker.RemoveMissingConfiguredAreas(configuredItems[0].PositiveIndexes());

                // Each removed number gets one event, published only after both removals. An empty
                // changeset logs an empty list and publishes nothing.
                Log.Info($"<{operation.SessionId}> Publishing PointRemovedEvent for points {string.Join(",", pointsChangeset.RemovedPointNumbers)}");
                foreach (var point in pointsChangeset.RemovedPointNumbers)
                {
                    _messageBus.Publish(new PointRemovedEvent(operation.SessionId, point));
                }

                Log.Info($"<{operation.SessionId}> Publishing AreaRemovedEvent for areas {string.Join(",", areasChangeset.RemovedAreaNumbers)}");
                foreach (var area in areasChangeset.RemovedAreaNumbers)
                {
                    _messageBus.Publish(new AreaRemovedEvent(operation.SessionId, area));
                }

                // reset subscriptions
                var panelCharacteristicsService = await _panelCharacteristicsServiceFactory.Make();
                // Uses the highest format number the panel supports for this command; for example,
                // supported formats 1, 2 and 4 give 4. An empty list makes Max throw, which ends
                // in the SdKException below.
                var formatNumber = panelCharacteristicsService.GetSupportedFormatsForCommand(CommandCodes.RequestSubscriptions).Max(x => x.FormatNumber);

                Log.Info($"RequestSubbcriiptions using format #: {formatNumber}");
                getSubscriptions = _commandFactory.MakeRequestSubscriptionsCommand(formatNumber);
                getSubscriptions.ReplyQueue = replyQueue;
                getSubscriptions.TransactionId = "CycleSubs.a";
                Log.Info($"<{operation.SessionId}> {getSubscriptions.CommandDescription}: Sending to Request queue");
                await _requestQueue.SendAsync(getSubscriptions, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

                Log.Info($"<{operation.SessionId}> {getSubscriptions.CommandDescription}: Waiting on Reply queue");
                // ReceiveAsync hands back the command with its reply filled in, so the variable is
                // replaced before DecodeReply runs on it.
                getSubscriptions = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                Log.Info($"<{operation.SessionId}> {getSubscriptions.CommandDescription} result: {getSubscriptions.ActionResult}");

                var beforeCycle = (await getSubscriptions.DecodeReply().ConfigureAwait(false)) as SubscriptionsReply;
                Log.Info($"<{operation.SessionId}> Current subscription bytes: {string.Join(",", beforeCycle.SubscriptionBytes)}");

                // now set all bits of the fourth subscription byte
                beforeCycle.SubscriptionBytes[3] = 0xFF;
                // The modified bytes go into a set command together with the fourth byte of the
                // request command's CommandBytes.
                var setWithEverything = _commandFactory.MakeSetSubscriptionCommand(beforeCycle.SubscriptionBytes, getSubscriptions.CommandBytes[3]);
                setWithEverything.ReplyQueue = replyQueue;
                setWithEverything.TransactionId = "CycleSubs.b";

                Log.Info($"<{operation.SessionId}> {setWithEverything.CommandDescription}: Sending to Request queue; {string.Join(",", beforeCycle.SubscriptionBytes)}");
                await _requestQueue.SendAsync(setWithEverything, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

                setWithEverything = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                Log.Info($"<{operation.SessionId}> {setWithEverything.CommandDescription} result: {setWithEverything.ActionResult}");

                await setWithEverything.DecodeReply().ConfigureAwait(false);

                replyQueue = null;
            }
            catch (TaskCanceledException e)
            {
                // Cancellation is logged and swallowed, so the caller's task completes normally,
                // possibly before the set step ran.
                Log.Info($"<{operation.SessionId}> Task canceled during Cycling Subscriptions", e);
            }
            catch (Exception e)
            {
                Log.Error($"<{operation.SessionId}> Cycling Subscriptions", e);
                // Any other failure is logged and rethrown wrapped with the session id, keeping
                // the original as the inner exception.
                throw new Exceptions.SdKException($"<{operation.SessionId}> Cycling Subscriptions", e);
            }
        }

        /// <summary>
        /// Collects configured-item data in batches. The first request starts at 0, and while the
        /// reply reports fewer than five responses, another request is made starting at the
        /// reported count. One cancellation token covers every round trip.
        /// </summary>
        internal async Task<List<BitArray>> GetConfiguredItems(IReplyQueue<ICommand> replyQueue)
        {
            var cancellationToken = _cancellationTokenFactory.GetCancellationToken();

            var batchCommand = _commandFactory.MakeBatchConfiguredItemCommand(0);
            batchCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(batchCommand, cancellationToken).ConfigureAwait(false);

            Log.Info($"Waiting for {batchCommand}");
            batchCommand = await replyQueue.ReceiveAsync(cancellationToken).ConfigureAwait(false);

            while (batchCommand.NumberOfResponses < 5)
            {
                // The reply bytes gathered so far are copied and attached to the next command, so
                // the final command holds the accumulated bytes that DecodeReply turns into the
                // list. For example, a reply reporting 2 responses leads to a request starting at
                // 2.
                var previousReplyBytes = new byte[batchCommand.ReplyBytes.Length]; 
                batchCommand.ReplyBytes.CopyTo(previousReplyBytes, 0);
                batchCommand = _commandFactory.MakeBatchConfiguredItemCommand(batchCommand.NumberOfResponses);
                batchCommand.ReplyQueue = replyQueue;
                batchCommand.ReplyBytes = previousReplyBytes;
                await _requestQueue.SendAsync(batchCommand, cancellationToken).ConfigureAwait(false);

                Log.Info($"Waiting for {batchCommand}");
                batchCommand = await replyQueue.ReceiveAsync(cancellationToken).ConfigureAwait(false);
            }

            // The as cast yields null if the decoded reply is not a List<BitArray>.
            return (await batchCommand.DecodeReply().ConfigureAwait(false)) as List<BitArray>;
        }
    }
}
