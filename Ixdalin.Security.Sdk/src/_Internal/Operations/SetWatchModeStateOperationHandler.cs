/*
 * Sets the watch mode of a list of areas through one panel command and turns the panel's reply
 * into completion or an exception. The handler takes a fresh reply queue and attaches it to the
 * command. It queues the command for sending, then waits on that same queue for the result, with
 * both steps under the session's cancellation token.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    /// <summary>
    /// Sends one watch mode command for the listed areas and completes only on an Ok result.
    /// </summary>
    internal class SetWatchModeStateOperationHandler : IOperationHandler<SetWatchModeStateOperation>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SetWatchModeStateOperationHandler).FullName);

        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public SetWatchModeStateOperationHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task HandleAsync(SetWatchModeStateOperation operation)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakeSetWatchModeStateCommand(operation.WatchModeState, operation.AreaNumberList);
            Log.Info($"<{command.SessionId}> Handle SetWatchModeStateOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            command.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            var result = await command.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // A reply carrying no ActionResult at all raises a plain Exception, which keeps it
            // apart from a panel refusal.
            if (!result.ActionResult.HasValue)
            {
                throw new System.Exception($"<{command.SessionId}> ActionResult not set.");
            }

            // Any result other than Success throws OperationFailedException, carrying that
            // ActionResult and the operation's text.
            if (result.ActionResult != ActionResults.Success)
            {
                throw new OperationFailedException(result.ActionResult.Value, $"<{command.SessionId}> {operation}");
            }
        }
    }
}
