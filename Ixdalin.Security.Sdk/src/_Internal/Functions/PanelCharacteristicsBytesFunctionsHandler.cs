/*
 * Asks the panel for its characteristics bytes by building a panel-characteristics command,
 * attaching a fresh reply queue to it, sending it through the shared request queue and awaiting
 * the answer on that reply queue. The reply queue has to be set on the command before the send,
 * because the receive waits on that same queue. Failure comes back as a value, not an exception.
 * When the action result is Success, the reply is decoded from the received command. Otherwise the
 * caller gets a reply that wraps the received command.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class PanelCharacteristicsBytesFunctionsHandler : IFunctionHandler<PanelCharacteristicsBytesFunction, PanelCharacteristicsBytesReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.PanelIdentityFunctionWithFeatureBitsHandler");
        
        public PanelCharacteristicsBytesFunctionsHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<PanelCharacteristicsBytesReply> HandleAsync(PanelCharacteristicsBytesFunction function)
        {
            // The queue is fetched before the command is made so that its number can appear in the
            // first log line.
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakePanelCharacteristicsCommand();
            Log.Info($@"<{command.SessionId}> Handle PanelCharacteristicsBytesFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            // Must happen before SendAsync, since ReceiveAsync below listens on this queue object.
            command.ReplyQueue = replyQueue;
            Log.Info($@"<{command.SessionId}> Sending to Request queue");
            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            Log.Info($@"<{command.SessionId}> Waiting for response");
            // Each wait asks the factory for a token, so the send and the receive may be cancelled
            // independently.
            // From here on the received command is used, so its session id and result reflect what
            // came back.
            command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // Built from the received command before the result is checked, so any non-Success
            // result, including a null ActionResult, still returns this wrapper.
            var reply = new PanelCharacteristicsBytesReply(command);
            Log.Info($@"<{command.SessionId}> Building results");
            if (command.ActionResult == ActionResults.Success)
            {
                // If DecodeReply yields some other type, `as` turns it into null, and that null is
                // what gets returned.
                reply = await command.DecodeReply() as PanelCharacteristicsBytesReply;
            }
            return reply;
        }
    }
}
