/*
 * Collects user summaries by paging through the configured user-number range, one request and
 * reply per batch. Each batch command comes from the command factory and is tagged with a shared
 * reply queue and a numbered transaction id. The command is sent on the request queue, and the
 * handler awaits its reply on that reply queue before building the next batch. The next start
 * number is one past the last user number returned. A non-success reply ends the loop and returns
 * a reply built from that failed command alone.
 */
namespace Ixdalin.Security.Sdk._Internal.Functions
{
    using Ixdalin.Security.Sdk._Internal.Commands;
    using Ixdalin.Security.Sdk._Internal.Commands.Replies;
    using Ixdalin.Security.Sdk._Internal.Interfaces;
    using Ixdalin.Security.Sdk.Dtos;
    using Ixdalin.Security.Sdk.Interfaces;
    using ServiceStack.Logging;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Handles the request for user names. Loops until all user names have been retrieved.
    /// </summary>
    internal class RetrieveUserNamesFunctionHandler : IFunctionHandler<RetrieveUserNamesFunction, UserNamesReply>
    {
        #region Private Members

        private static readonly ILog Log =
            LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.RetrieveUserNamesFunctionHandler");

        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        #endregion Private Members

        #region Constructors

        public RetrieveUserNamesFunctionHandler(
            ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory 
            )
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        #endregion Constructors

        #region Public Methods

        public async Task<UserNamesReply> HandleAsync(RetrieveUserNamesFunction function)
        {
            // One reply queue serves every batch; each send is followed by its own receive, so
            // replies are consumed in order.
            var queue = _replyQueueFactory.GetReplyQueue();

            var batchNumber = 0;
            // Built with start 0 only so its SessionId can be logged before the loop; each pass
            // replaces it.
            ICommand command = _commandFactory.MakeUserNamesCommand(0);

            Log.Info($"[{function.TransactionId}]: <{command.SessionId}> Handle RetrieveUserNamesFunction with ReplyQueue [{queue.QueueNumber}]");

            // ConfiguredUserNumbers must not be empty, since First throws on an empty sequence.
            var userNumber = function.ConfiguredUserNumbers.First();

            List<UserSummary> userSummaries = new List<UserSummary>();
            // The bound is inclusive, so a request is sent while the next start is at or below the
            // last configured number; a single configured number sends one request.
            while (userNumber <= function.ConfiguredUserNumbers.Last())
            {
                command = _commandFactory.MakeUserNamesCommand(userNumber);

                command.ReplyQueue = queue;
                // Pre-increment numbers batches from 1, so transaction "T" yields "T-1", "T-2",
                // and so on.
                command.TransactionId = function.TransactionId + $"-{++batchNumber}";

                Log.Info($"<{command.SessionId}> Sending {command.CommandDescription} starting at user {userNumber} to Request queue");

                await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

                // The reply overwrites command, so the final UserNamesReply wraps the last
                // received reply.
                command = await queue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

                if (command.ActionResult != ActionResults.Success)
                {
                    return new UserNamesReply(command);
                }

                var userNamesList = await command.DecodeReply().ConfigureAwait(false) as List<UserSummary>;

                Log.Info($"<{command.SessionId}> Received {userNamesList.Count} user names");

                // An empty batch means no users remain past this start number, so paging stops
                // early.
                if (userNamesList.Count == 0)
                {
                    break;
                }

                userSummaries.AddRange(userNamesList);

                // A batch ending at user 17 makes the next request start at 18.
                userNumber = userNamesList.Last().UserNumber + 1;
            }

            // Whether the loop ends by break or by passing the last configured number, the
            // summaries from all batches are returned together.
            return new UserNamesReply(command)
            {

                UserSummaries = userSummaries,
            };
        }
        
        #endregion Public Methods
    }
}
