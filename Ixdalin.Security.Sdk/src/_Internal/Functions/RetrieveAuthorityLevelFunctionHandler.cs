/*
 * Fetches the authority level map for one level number by sending a command through the shared
 * request queue and awaiting its answer on a reply queue obtained for this call. The handler
 * builds the command from the factory and tags it with the reply queue and transaction id. It then
 * sends the command, receives the answered command and decodes it into an AuthorityLevelReply.
 * Cancellation, whether seen as a disposed token source or a canceled task, yields a reply marked
 * OperationCancelled that still carries the requested level. Any other failure is logged and
 * rethrown as SdKException.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrieveAuthorityLevelFunctionHandler : IFunctionHandler<RetrieveAuthorityLevelMapFunction, AuthorityLevelReply>
    {
        #region Private fields
        /// <summary>
        /// Builds the outgoing command, whose session id tags every log line below.
        /// </summary>
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        /// <summary>
        /// Static logger shared by all instances of this handler.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.RetrieveAuthorityLevelFunctionHandler");
        #endregion

        public RetrieveAuthorityLevelFunctionHandler(ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<AuthorityLevelReply> HandleAsync(RetrieveAuthorityLevelMapFunction function)
        {
            AuthorityLevelReply result = null;
            // Each call waits 100 ms before building the command, so this delay adds to the
            // latency of every request.
            await Task.Delay(100).ConfigureAwait(false);
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakeRequestAuthorityLevelMapCommand(function.LevelNumber);

            Log.Info($"[{function.TransactionId}]: <{command.SessionId}> Handle RetrieveAuthorityLevelFunctionHandler with ReplyQueue [{replyQueue.QueueNumber}]");

            // The reply queue is attached before sending because the answer is awaited on this
            // same queue instance, not on the request queue.
            command.ReplyQueue = replyQueue;
            command.TransactionId = function.TransactionId;
            try
            {
                Log.Info($"[{command.TransactionId}]: <{command.SessionId}> Sending to {command.CommandDescription} Request queue");
                await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                // The received command replaces the sent one, so the catch blocks below log
                // whichever of the two was current when the failure happened.
                command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                // If the decoded reply is not an AuthorityLevelReply, the as-cast yields null and
                // that null is returned.
                result = await command.DecodeReply().ConfigureAwait(false) as AuthorityLevelReply;
            }
            catch (ObjectDisposedException ode)
            {
                Log.Info("Cancellation token source disposed: " + ode.ObjectName);
                command.ActionResult = ActionResults.OperationCancelled;
                // The level from the request is echoed back so the caller can tell which level was
                // cancelled.
                result = new AuthorityLevelReply(command) { AuthorityLevel = new AuthorityLevel { LevelNumber = function.LevelNumber } };
            }
            catch (TaskCanceledException tce)
            {
                Log.Info($"<{command.SessionId}> Task canceled during HandleAsync; Level: '{function.LevelNumber}'", tce);
                command.ActionResult = ActionResults.OperationCancelled;
                result = new AuthorityLevelReply(command) { AuthorityLevel = new AuthorityLevel { LevelNumber = function.LevelNumber } };
            }
            catch (Exception e)
            {
                Log.Error($"<{command.SessionId}> Retrieving Authority Level map for level {function.LevelNumber}; replyBytes: {command.ReplyBytes}", e);
                // The original exception stays as the inner exception, and the session and reply
                // bytes are added to the message.
                throw new SdKException($"Session: {command.SessionId}; Retrieving Authority Level map for level {function.LevelNumber}; replyBytes: {command.ReplyBytes}", e);
            }
            return result;
        }
    }
}
