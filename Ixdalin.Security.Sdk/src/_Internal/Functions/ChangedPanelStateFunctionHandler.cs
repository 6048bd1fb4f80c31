using System;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <summary>
    ///     The Handler that determines if the Panel State has changed and sends back the new state if it has
    /// </summary>
    internal class ChangedPanelStateFunctionHandler : IFunctionHandler<ChangedPanelStateFunction, PanelStateChangeReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.ChangedPanelStateFunctionHandler");

        /// <summary>
        ///     A Constructor for the Changed Panel State Function handler
        /// </summary>
        /// <param name="commandFactory"></param>
        /// <param name="requestQueue">The Queue that requests are sent to</param>
        /// <param name="cancellationTokenFactory"></param>
        /// <param name="replyQueueFactory"></param>
        public ChangedPanelStateFunctionHandler(ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        /// <summary>
        ///     Handles the Changed Panel State Function by creating a Command and a replyqueue
        ///     and then posting the Command to the requestqueue
        /// </summary>
        /// <param name="function">Containing the Current Panel State so we can send it back to the SDK </param>
        /// <returns>A Panel State Change Reply</returns>
        public async Task<PanelStateChangeReply> HandleAsync(ChangedPanelStateFunction function)
        {
            // A separate reply queue is taken for each call, so this call receives only the reply
            // to its own command.
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakePanelStatusCommand();

            Log.Info($"[{function.TransactionId}]: <{command.SessionId}> Handle ChangedPanelStateFunction with ReplyQueue [{replyQueue.QueueNumber}]");

            command.ReplyQueue = replyQueue;
            // The caller's transaction id is carried over so it shows up in the handler's log
            // lines and on the returned command.
            command.TransactionId = function.TransactionId;

            Log.Info($"<{command.SessionId}> Sending to Request queue");

            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken())
                .ConfigureAwait(false);

            Log.Info($"<{command.SessionId}> Waiting for response");

            // The command read from the reply queue replaces the one that was sent and holds the
            // panel's answer.
            command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken())
                .ConfigureAwait(false);

            Log.Info($"<{command.SessionId}> Building results");

            // The state the caller passed in is always returned as the previous state, whatever
            // the outcome.
            var result = new PanelStateChangeReply(command)
            {
                PreviousPanelState = function.CurrentPanelState
            };

            // On failure the new state equals the previous one, so callers comparing the two see
            // no change. On success, a decoded reply that is not a PanelState leaves the new state
            // null.
            if (command.ActionResult == ActionResults.Success)
                result.NewPanelState = await command.DecodeReply().ConfigureAwait(false) as PanelState;
            else
                result.NewPanelState = function.CurrentPanelState;

            Log.Info($"[{command.TransactionId}]: <{command.SessionId}> Action result: {command.ActionResult}");

            return result;
        }
    }
}
