/*
 * Fetches the panel identity with a what-are-you command. It uses the same path as the
 * characteristics handlers: take a reply queue, attach it, send on the request queue, then await
 * the reply on that queue. Unlike those handlers, it reports every failure by throwing. A
 * non-Success action result becomes a ConnectionFailedException, and a decoded reply of the wrong
 * type becomes an InvalidCastException. Callers therefore get either a non-null
 * PanelIdentityByteReply or an exception.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class PanelIdentityFunctionHandler : IFunctionHandler<PanelIdentityFunction, PanelIdentityByteReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.PanelIdentityFunctionHandler");

        public PanelIdentityFunctionHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<PanelIdentityByteReply> HandleAsync(PanelIdentityFunction function)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakeWhatAreYouCommand();
            Log.Info($@"<{command.SessionId}> Handle PanelIdentityFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            // Attached before the send because the receive below waits on this same queue.
            command.ReplyQueue = replyQueue;
            Log.Info($@"<{command.SessionId}> Sending to Request queue");
            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            Log.Info($@"<{command.SessionId}> Waiting for response");
            // The received command is kept in a separate variable, so the later log lines and the
            // cast error still show the sent command's session id.
            var result = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            Log.Info($@"<{command.SessionId}> Building results");
            if (result.ActionResult != ActionResults.Success)
            {
                // ActionResult is nullable, so a null result also lands here, and
                // GetValueOrDefault passes the enum's default value in that case.
                throw new ConnectionFailedException(result.ActionResult.GetValueOrDefault(), "Error retrieving panel identity");
            }
            var data = await result.DecodeReply().ConfigureAwait(false) as PanelIdentityByteReply;
            // Null here means DecodeReply returned null or an object that is not a
            // PanelIdentityByteReply, which the `as` cast turned into null.
            if (data == null)
            {
                throw new InvalidCastException($@"<{command.SessionId} > Couldn't cast reply to {nameof(PanelIdentityByteReply)}");
            }
            return data;
        }
    }
}
