/*
 * Reads the panel's clock in a single round trip. A get-panel-time command is sent on the shared
 * request queue, its answer is awaited on a reply queue obtained from the factory for this call,
 * and the decoded reply is returned as a DateTime. Unlike the user lookup, there is no
 * ActionResult check, so whatever DecodeReply yields goes straight to the cast.
 */
using Ixdalin.Security.Sdk._Internal.Extensions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using ServiceStack.Logging;
using System;
using System.Threading.Tasks;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <inheritdoc />
    internal class GetTimeFunctionHandler :
        IFunctionHandler<GetTimeFunction, DateTime>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetTimeFunctionHandler).FullName);
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<Commands.ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commandFactory"></param>
        /// <param name="requestQueue"></param>
        /// <param name="cancellationTokenFactory"></param>
        /// <param name="replyQueueFactory"></param>
        public GetTimeFunctionHandler(ICommandFactory commandFactory,
           IRequestQueue<Commands.ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        /// <inheritdoc />
        public async Task<DateTime> HandleAsync(GetTimeFunction function)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakeGetPanelTimeCommand();

            Log.Info($"[{function.TransactionId}] <{command.SessionId}> Handle GetTimeFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            // The command carries its reply queue so that the panel's answer arrives on the queue
            // this call reads below.
            command.ReplyQueue = replyQueue;

            Log.Info($"<{command.SessionId}> Sending to Request queue");
            await _requestQueue
                    .SendAsync(command, _cancellationTokenFactory.GetCancellationToken())
                    .ConfigureAwait(false);

            Log.Info($"<{command.SessionId}> Waiting for response");
            // The received object replaces the sent command and is what gets decoded. Each send
            // and receive asks the token factory for its own cancellation token.
            command = await replyQueue
                    .ReceiveAsync(_cancellationTokenFactory.GetCancellationToken())
                    .ConfigureAwait(false);

            Log.Info($"<{command.SessionId}> Building results");
            // The cast unboxes the decoded object. A null result throws NullReferenceException and
            // any other type throws InvalidCastException, rather than a default DateTime being
            // returned.
            return (DateTime)await command.DecodeReply().ConfigureAwait(false);
        }
    }
}
