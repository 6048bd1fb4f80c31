/*
 * Carries a door command and a door number to the panel and waits for the result. DoorOperation
 * only holds the two values. DoorOperationHandler builds a door-state command from them, attaches
 * a freshly fetched reply queue, sends the command on the request queue and waits asynchronously
 * until one reply arrives on that queue.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    /// <summary>
    /// Has no ToString override, so the failure message built in HandleAsync shows the type's full
    /// name rather than the door number or command.
    /// </summary>
    internal class DoorOperation
    {
        public int DoorNumber { get; set; }

        public DoorCommands DoorCommand { get; set; }
    }

    internal class DoorOperationHandler : IOperationHandler<DoorOperation>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public DoorOperationHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
                                    ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task HandleAsync(DoorOperation operation)
        {
            IReplyQueue<ICommand> replyQueue = _replyQueueFactory.GetReplyQueue();
            // Only the two fields reach the factory, not the operation object itself.
            var cmd = _commandFactory.MakeDoorSendStateCommand(operation.DoorCommand, operation.DoorNumber);
            
            Log.Info($"<{cmd.SessionId}> Handle DoorOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            
            cmd.ReplyQueue = replyQueue;

            await _requestQueue.SendAsync(cmd, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            // The reply is read from cmd.ReplyQueue, the same queue assigned just above, so this
            // must come after that assignment.
            ICommand result = await cmd.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            if (!result.ActionResult.HasValue)
                throw new Exception($"<{cmd.SessionId}> ActionResult not set.");

            if (result.ActionResult.Value != ActionResults.Success)
                throw new OperationFailedException(result.ActionResult.Value, $"<{cmd.SessionId}> {operation}");
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(DoorOperationHandler));
    }
}
