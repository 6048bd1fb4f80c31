/*
 * Retrieves door state with a single command. The command is sent on the request queue and its
 * reply is awaited on a reply queue obtained for this call. At most one decoded DoorState is added
 * to the reply, and only when the command succeeds.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using ServiceStack.Logging;
using ActionResults = Ixdalin.Security.Sdk.Interfaces.ActionResults;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <summary>
    /// Represents the <see cref="RetrieveDoorStatesFunction"/> Handler.
    /// </summary>
    internal class RetrieveDoorStatesFunctionHandler : IFunctionHandler<RetrieveDoorStatesFunction, DoorStatesReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        /// <summary>
        /// The factories are kept rather than their results, so each call gets its own reply queue
        /// and a token fetched at each send and receive.
        /// </summary>
        private readonly IReplyQueueFactory _replyQueueFactory;

        private static readonly ILog Log = LogManager.GetLogger(typeof(RetrieveDoorStatesFunctionHandler).FullName);

        public RetrieveDoorStatesFunctionHandler(ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }


        public async Task<DoorStatesReply> HandleAsync(RetrieveDoorStatesFunction function)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakeDoorStateCommand();

            Log.Info($"[{function.TransactionId}]: <{command.SessionId}> Handle RetrieveDoorStatesFunction with ReplyQueue [{replyQueue.QueueNumber}]");

            // The function's transaction ID is passed through unchanged.
            command.TransactionId = function.TransactionId;
            // A fresh session ID replaces the one the factory assigned, so the first log line
            // shows the factory's ID and later lines show the new one.
            command.SessionId = SessionId.Create();
            command.ReplyQueue = replyQueue;

            Log.Info($"<{command.SessionId}> Sending {command.CommandDescription} to Request queue");

            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            var reply = new DoorStatesReply(command);
            // On any result other than Success, nothing is decoded and no door state is added to
            // the reply.
            if (command.ActionResult == ActionResults.Success)
            {
                var doorState = await command.DecodeReply().ConfigureAwait(false);
                // Only a decoded DoorState is added; a value of any other type leaves the reply's
                // list unchanged.
                if (doorState is DoorState)
                {
                    reply.DoorStates.Add(doorState as DoorState);
                }
            }

            return reply;
        }
    }
}
