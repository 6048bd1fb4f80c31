/*
 * Builds a silence-bells command from the operation's area number list, sends it on the shared
 * request queue and waits for the answer on a reply queue fetched for this call. The reply queue
 * is attached to the command before sending, and the answer is then read from that same queue.
 * Both the send and the receive use a token from the cancellation token factory. A reply with no
 * action result raises a plain exception, and any result other than Success raises
 * OperationFailedException carrying that result.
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
    /// Responsible for handling slient bell operation
    /// </summary>
    internal class SilenceBellsOperationHandler : IOperationHandler<SilenceBellsOperation>
    {
        // logger
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Operations.SilenceBellsOperationHandler");
        
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public SilenceBellsOperationHandler(ICommandFactory commandFactory,
                                            IRequestQueue<ICommand> requestQueue,
                                            ICancellationTokenFactory cancellationTokenFactory,
                                            IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue; ;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task HandleAsync(SilenceBellsOperation operation)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var silenceBellsCommand = _commandFactory.MakeSilenceBellsCommand(operation.AreaNumberList);
            {
                // send
                Log.Info($"<{silenceBellsCommand.SessionId}> Handle SilenceBellsOperation with ReplyQueue [{replyQueue.QueueNumber}]");
                // This has to happen before SendAsync, because the receive below reads the reply
                // from this same property.
                silenceBellsCommand.ReplyQueue = replyQueue;
                await _requestQueue.SendAsync(silenceBellsCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                // receive
                var replyCommand = await silenceBellsCommand.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                // ActionResult is nullable, and the null check comes first so that the failure
                // branch can read .Value.
                if (replyCommand.ActionResult == null)
                {
                    throw new System.Exception($"<{silenceBellsCommand.SessionId}> ActionResult not set.");
                }

                if (replyCommand.ActionResult != ActionResults.Success)
                {
                    // The failure carries the raw result plus the session id and the operation's
                    // string form, so log entries and exceptions for one exchange can be matched.
                    throw new OperationFailedException(replyCommand.ActionResult.Value, $"<{silenceBellsCommand.SessionId}> {operation}");
                }
            }
        }
    }
}
