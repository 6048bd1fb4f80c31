/*
 * Splits the point numbers of a bypass-points operation into batches of at most 99. Each batch is
 * sent as a command through the request queue, and the handler waits for that batch's reply before
 * sending the next. All batches share one reply queue taken at the start. A reply with no action
 * result, or with any result other than success, throws and stops the remaining batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class BypassPointsOperationHandler : IOperationHandler<BypassPointsOperation>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BypassPointsOperationHandler));

        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;


        public BypassPointsOperationHandler(ICommandFactory commandFactory,
                                            IRequestQueue<ICommand> requestQueue,
                                            ICancellationTokenFactory cancellationTokenFactory,
                                            IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }


        public async Task HandleAsync(BypassPointsOperation operation)
        {
            IReplyQueue<ICommand> replyQueue = _replyQueueFactory.GetReplyQueue();

            // This single-point command is never sent; it only supplies the SessionId used in the
            // log lines.
            ICommand command = _commandFactory.MakeBypassPointsCommand(new List<int> { 1 });

            Log.Info($"<{command.SessionId}> Handle BypassPointsOperation with ReplyQueue [{replyQueue.QueueNumber}]");

            // With 250 points this gives 2 full runs (indices 0–98 and 99–197) and 52 remaining
            // (198–249). An empty list gives zero of both, so nothing is sent.
            int numberOfFullRuns = operation.PointNumbers.Count / 99;
            int remainingPoints = operation.PointNumbers.Count % 99;

            for (int i = 0; i < numberOfFullRuns; ++i)
            {
                Log.Info($"<{command.SessionId}> Bypassing points batch {i}");

                await ProcessBatch(operation.PointNumbers.Skip(i * 99).Take(99).ToList(), replyQueue).ConfigureAwait(false);
            }

            if (remainingPoints > 0)
            {
                Log.Info($"<{command.SessionId}> Bypassing points last batch");
                await ProcessBatch(operation.PointNumbers.Skip(numberOfFullRuns * 99).Take(remainingPoints).ToList(), replyQueue).ConfigureAwait(false);
            }
        }


        private async Task ProcessBatch(List<int> pointNumbers, IReplyQueue<ICommand> replyQueue)
        {
            ICommand bypassPointsCommand = _commandFactory.MakeBypassPointsCommand(pointNumbers);
            // The reply queue is attached before sending so that the reply read below arrives on
            // the queue shared by every batch.
            bypassPointsCommand.ReplyQueue = replyQueue;

            // The factory is asked for a cancellation token separately for the send and for the
            // receive.
            await _requestQueue.SendAsync(bypassPointsCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            ICommand reply = await bypassPointsCommand.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            // Throwing here leaves earlier batches already sent; this method does not undo them.
            if (!reply.ActionResult.HasValue)
                throw new Exception($"<{bypassPointsCommand.SessionId}> ActionResult not set.");

            // all return values has to be 0xFF == 255, which means OK
            if (reply.ActionResult.Value != Sdk.Interfaces.ActionResults.Success)
            {
                throw new OperationFailedException(reply.ActionResult.Value, $"<{bypassPointsCommand.SessionId}> BypassPoints");
            }
        }
    }
}
