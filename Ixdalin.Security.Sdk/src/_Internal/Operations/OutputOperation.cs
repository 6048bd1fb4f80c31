/*
 * Sets an output's state on the panel. OutputOperation pairs an output number with the command to
 * apply and formats itself for error messages. OutputOperationHandler turns it into a
 * set-output-state command, attaches a reply queue fetched for this call, sends the command and
 * waits for one reply. There are two failure paths: a reply with no action result, and a result
 * other than Success.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class OutputOperation
    {
        /// <summary>
        /// Output number.
        /// </summary>
        public int OutputNumber { get; set; }

        /// <summary>
        /// Command to send to the output.
        /// </summary>
        public OutputCommands OutputCommand { get; set; }

        /// <summary>
        /// Used inside the OperationFailedException message: the enum member's name comes first,
        /// then the number, so output 3 reads "&lt;command&gt; Output: 3".
        /// </summary>
        public override string ToString()
        {
            return $"{OutputCommand} Output: {OutputNumber}";
        }
    }

    internal class OutputOperationHandler : IOperationHandler<OutputOperation>
    {
        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;

        private readonly IRequestQueue<ICommand> _requestQueue;

        private readonly ICommandFactory _commandFactory;

        public OutputOperationHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
                                      ICancellationTokenFactory cancellationTokenFactory,
                                      IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        /// <summary>
        /// Throws if the reply has no action result, or OperationFailedException if the result is
        /// not Success.
        /// </summary>
        public async Task HandleAsync(OutputOperation operation)
        {

            IReplyQueue<ICommand> replyQueue = _replyQueueFactory.GetReplyQueue();
            var cmd = _commandFactory.MakeSetOutputStateCommand(operation.OutputCommand, operation.OutputNumber);

            Log.Info($"<{cmd.SessionId}> Handle OutputOperation with ReplyQueue [{replyQueue.QueueNumber}]");

            // Set before SendAsync, so the command already carries its reply queue when it enters
            // the request queue.
            cmd.ReplyQueue = replyQueue;

            await _requestQueue.SendAsync(cmd, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            // This token is obtained separately from the one used for sending; each comes from the
            // factory at the moment of its own call.
            ICommand result = await cmd.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            if (!result.ActionResult.HasValue)
                throw new System.Exception($"<{cmd.SessionId}> ActionResult not set.");

            // Only Success passes; any other ActionResults value goes to OperationFailedException
            // together with the session id and the operation text from ToString.
            if (result.ActionResult.Value != ActionResults.Success)
                throw new OperationFailedException(result.ActionResult.Value, $"<{cmd.SessionId}> {operation}");
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(OutputOperationHandler));
    }
}
