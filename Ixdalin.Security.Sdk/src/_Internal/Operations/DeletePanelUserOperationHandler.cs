/*
 * Deletes a panel user by turning the operation into a command, posting it on the shared request
 * queue and awaiting the answer on a reply queue fetched for this call. The four collaborators
 * arrive through the constructor and are only read afterwards. Order matters in HandleAsync: the
 * reply queue is attached to the command before sending, and the reply is read only after the send
 * has completed. Failure comes out as an exception, never as a return value.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class DeletePanelUserOperationHandler : IOperationHandler<DeletePanelUserOperation>
    {
        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;

        private readonly IRequestQueue<ICommand> _requestQueue;

        private readonly ICommandFactory _commandFactory;

        public DeletePanelUserOperationHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
                                               ICancellationTokenFactory cancellationTokenFactory,
                                               IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }
        #region IOperationHandler<DeletePanelUserOperation> Members

        /// <summary>
        /// Sends the delete command and waits for the panel's reply. Throws if the reply carries no
        /// action result, or if the result is anything other than Success.
        /// </summary>
        public async Task HandleAsync(DeletePanelUserOperation operation)
        {
            // A new reply queue is fetched on every call rather than held in a field; its
            // QueueNumber goes into the log line next to the command's SessionId.
            IReplyQueue<ICommand> replyQueue = _replyQueueFactory.GetReplyQueue();
            var cmd = _commandFactory.MakeDeletePanelUserCommand(operation);

            Log.Info($"<{cmd.SessionId}> Handle DeletePanelUserOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            
            cmd.ReplyQueue = replyQueue;

            // Each await asks the factory for a token separately, so the send and the wait each
            // use whatever token the factory hands out at that moment.
            await _requestQueue.SendAsync(cmd, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            ICommand result = await cmd.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            // A reply without any ActionResult is reported with a plain Exception rather than
            // OperationFailedException, so callers catching only the latter will not see it.
            if (!result.ActionResult.HasValue)
                throw new Exception($"<{cmd.SessionId}> ActionResult not set.");

            if (result.ActionResult.Value != ActionResults.Success)
                throw new OperationFailedException(result.ActionResult.Value, $"<{cmd.SessionId}> {operation}");
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(DeletePanelUserOperationHandler));

        #endregion
    }
}
