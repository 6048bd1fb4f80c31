/*
 * Clears the bypass on a list of point numbers by splitting the list into batches of at most 99
 * and sending one unbypass command per batch. All batches share a single reply queue, fetched once
 * per HandleAsync call. Each batch waits for its own reply before the next one is sent, so the
 * batches go out strictly in order. A failure in any batch throws out of HandleAsync, and later
 * batches are never sent, while earlier ones have already been sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class UnbypassPointsOperation
    {
        /// <summary>
        /// HandleAsync reads Count directly, so this list must be set. An empty list gives zero
        /// batches and zero rest, so no command is sent.
        /// </summary>
        public List<int> PointNumbers { get; set; }
    }

    /// <summary>
    /// Responsible for handling Unbypass point
    /// </summary>
    internal class UnbypassPointsOperationHandler : IOperationHandler<UnbypassPointsOperation>
    {
        // logger
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Operations.UnbypassPointsOperationHandler");

        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public UnbypassPointsOperationHandler(ICommandFactory commandFactory,
                                              IRequestQueue<ICommand> requestQueue,
                                              ICancellationTokenFactory cancellationTokenFactory,
                                              IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue; ;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        /// <summary>
        /// Handle the unbypass point.
        /// Due to limitation of ComProcessor the request is done in batches
        /// </summary>
        public async Task HandleAsync(UnbypassPointsOperation operation)
        {
            // reply queue
            var replyQueue = _replyQueueFactory.GetReplyQueue();

            // Worked example: 250 points give batches = 2 (points 0–98 and 99–197) and rest = 52
            // (points 198–249), so three commands go out in all. With exactly 198 points, rest is
            // 0 and only the two full batches are sent.
            var batches = operation.PointNumbers.Count / 99;
            var rest = operation.PointNumbers.Count % 99;

            // process all batches
            for (var i = 0; i < batches; i++)
            {
                // Awaiting inside the loop keeps only one command outstanding at a time. Each
                // receive on the shared reply queue therefore follows exactly one sent batch.
                await
                    ProcessBatch(operation.PointNumbers.Skip(i * 99).Take(99).ToList(),
                                 replyQueue).ConfigureAwait(false);
            }

            // process rest
            if (rest > 0)
                await
                    ProcessBatch(operation.PointNumbers.Skip(batches * 99).Take(rest).ToList(),
                                 replyQueue).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends one batch and waits for its reply. It throws if the reply has no action result or
        /// has a result other than Success.
        /// </summary>
        private async Task ProcessBatch(List<int> pointNumbers, IReplyQueue<ICommand> replyQueue)
        {
            var unbypassPointCommand = _commandFactory.MakeUnbypassPointsCommand(pointNumbers);
            {
                // send
                Log.Info($"<{unbypassPointCommand.SessionId}> Handle UnbypassPointsOperation with ReplyQueue [{replyQueue.QueueNumber}] points: {string.Join(",", pointNumbers)}");
                // The reply queue must be attached before sending, because the receive below reads
                // from this property.
                unbypassPointCommand.ReplyQueue = replyQueue;
                await _requestQueue.SendAsync(unbypassPointCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                // receive
                var replyCommand = await unbypassPointCommand.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                // The null check comes before the comparison so that the failure branch can use
                // ActionResult.Value.
                if (replyCommand.ActionResult == null)
                {
                    throw new System.Exception($"<{unbypassPointCommand.SessionId}> ActionResult not set.");
                }

                if (replyCommand.ActionResult != ActionResults.Success)
                {
                    // Unlike the silence-bells handler, this message names the operation with
                    // fixed text rather than the operation's ToString. The message does not say
                    // which batch or points failed, though the log entry above lists them.
                    throw new OperationFailedException(replyCommand.ActionResult.Value, $"<{unbypassPointCommand.SessionId}> UnbypassPoints");
                }
            }
        }
    }
}
