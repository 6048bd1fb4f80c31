/*
 * Sends an ActivateBellsOperation to the panel side as a command and waits for its result. The
 * handler builds the command from the operation's area numbers, attaches a reply queue taken from
 * the reply queue factory, places the command on the shared request queue and then waits on that
 * reply queue for the single reply. A missing result and a non-success result both end in an
 * exception, so a normal return means the reply reported success.
 */
using System;
using System.Threading.Tasks;

using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;

using ServiceStack.Logging;

using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class ActivateBellsOperationHandler : IOperationHandler<ActivateBellsOperation>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public ActivateBellsOperationHandler(ICommandFactory commandFactory, 
            IRequestQueue<ICommand> requestQueue, 
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory
            )
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Operations.ActivateBellsOperationHandler");

        public async Task HandleAsync(ActivateBellsOperation operation)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();

            var command = _commandFactory.MakeActivateBellsCommand(operation.AreaNumberList);
            Log.Info($"<{command}> Handle ActivateBellsOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            // The reply queue is attached before sending, so the command already carries it when
            // it is read from the request queue.
            command.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // Waits on this command's own reply queue, not on the shared request queue; each wait
            // asks the factory for a cancellation token.
            var reply = await command.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);            
            // A reply without any result raises a plain Exception, while a reply with a
            // non-success result raises OperationFailedException carrying that result value.
            if (reply.ActionResult == null)
            {
                throw new Exception($"<{command.SessionId}> ActionResult not set.");
            }
            if (reply.ActionResult != ActionResults.Success)
            {
                throw new OperationFailedException(reply.ActionResult.Value, $"<{command.SessionId}> {operation}");
            }
        }
    }
}
