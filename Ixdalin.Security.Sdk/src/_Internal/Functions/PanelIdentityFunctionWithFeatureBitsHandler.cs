/*
 * Requests the panel identity with feature bits and returns it as a characteristics-bytes reply.
 * It follows the same flow as the other handlers: a fresh reply queue goes on a new command, the
 * command is sent on the request queue, and the answer is awaited on that queue. Each await asks
 * the factory for its own cancellation token. The received command's action result is logged, and
 * only Success leads to decoding. Any other result, null included, is returned wrapped in a new
 * reply.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <summary>
    /// Serves the same function and reply types as PanelCharacteristicsBytesFunctionsHandler but
    /// sends the identity-with-feature-bits command, so the FunctionHandlerFactory method the caller
    /// uses decides which command runs.
    /// </summary>
    internal class PanelIdentityFunctionWithFeatureBitsHandler : IFunctionHandler<PanelCharacteristicsBytesFunction, PanelCharacteristicsBytesReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.PanelIdentityFunctionWithFeatureBitsHandler");
        
        public PanelIdentityFunctionWithFeatureBitsHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<PanelCharacteristicsBytesReply> HandleAsync(PanelCharacteristicsBytesFunction function)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakePanelIdentityWithFeatureBitCommand();
            Log.Info($@"<{command.SessionId}> Handle PanelCharacteristicsBytesFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            // Must be set before SendAsync, since ReceiveAsync below waits on this queue.
            command.ReplyQueue = replyQueue;
            Log.Info($@"<{command.SessionId}> Sending to Request queue");
            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            Log.Info($@"<{command.SessionId}> Waiting for response");
            // Reassigning the variable means the log line and the decode below act on the received
            // command and its session id.
            command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            Log.Info($@"<{command.SessionId}> Building results: {command.ActionResult}");
            // The wrapper is built only on the failure branch. A null ActionResult already fails
            // the equality test, and the explicit null check gives the same outcome. On success,
            // `as` yields null if DecodeReply returns another type.
            return command.ActionResult != null && command.ActionResult == ActionResults.Success ? await command.DecodeReply() as PanelCharacteristicsBytesReply : new PanelCharacteristicsBytesReply(command);
        }
    }
}
