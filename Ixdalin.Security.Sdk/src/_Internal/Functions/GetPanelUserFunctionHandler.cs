/*
 * Fetches one panel user by number in two round trips: a user request, then a user-info request.
 * Both go out on the shared request queue, and both answers come back on one reply queue taken
 * from the factory for this call. The two decoded replies are merged into a single
 * RequestUserReply. A failed user reply ends the call before the second request is sent.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Extensions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <inheritdoc />
    internal class GetPanelUserFunctionHandler :
        IFunctionHandler<GetPanelUserFunction, RequestUserReply>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetPanelUserFunctionHandler).FullName);

        /// <summary>
        /// These collaborators come from the constructor, and the handler keeps no other state;
        /// each HandleAsync call asks the factories for its reply queue and commands.
        /// </summary>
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
        public GetPanelUserFunctionHandler(ICommandFactory commandFactory, 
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
        public async Task<RequestUserReply> HandleAsync(GetPanelUserFunction function)
        {
            // One reply queue serves both commands. The second request is only sent after the
            // first reply has been read, so the next item received is taken as the answer to the
            // command just sent.
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            // Both commands are built up front from the same user number, but the info command is
            // only sent once the user reply has succeeded.
            var requestCommand = _commandFactory.MakeRequestUserCommand(function.UserNumber);
            var requestInfoCommand = _commandFactory.MakeRequestUserInfoCommand(function.UserNumber);

            Log.Info($"[{function.TransactionId}] <{requestCommand.SessionId}> Handle GetPanelUserFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            // The chained assignment gives both commands the same reply queue object.
            requestCommand.ReplyQueue = requestInfoCommand.ReplyQueue = replyQueue;
            // The suffixes keep the two commands apart in the logs while keeping the caller's id.
            // For example, transaction id T7 gives T7a for the user request and T7b for the info
            // request.
            requestCommand.TransactionId = function.TransactionId + "a";
            requestInfoCommand.TransactionId = function.TransactionId + "b";

            Log.Info($"[{requestCommand.TransactionId}]: <{requestCommand.SessionId}> Sending to {requestCommand.CommandDescription} Request queue");

            Log.Info($"[{requestCommand.TransactionId}]: <{requestCommand.SessionId}> Sending to Request queue");
            await _requestQueue
                    .SendAsync(requestCommand, _cancellationTokenFactory.GetCancellationToken())
                    .ConfigureAwait(false);

            Log.Info($"[{requestCommand.TransactionId}]: <{requestCommand.SessionId}>  for response");
            // The received command replaces the one that was sent, so ActionResult and DecodeReply
            // below read the panel's answer.
            requestCommand = await replyQueue
                    .ReceiveAsync(_cancellationTokenFactory.GetCancellationToken())
                    .ConfigureAwait(false);

            Log.Info($"[{requestCommand.TransactionId}]: <{requestCommand.SessionId}> Decoding results");
            // A failed user request, e.g. for a number the panel doesn't have, returns a reply
            // holding that failed command; the user-info request is then not sent.
            if (requestCommand.ActionResult != ActionResults.Success)
                return new RequestUserReply(requestCommand);
            var user = await requestCommand.DecodeReply().ConfigureAwait(false) as Dtos.User;

            Log.Info($"[{requestInfoCommand.TransactionId}]: <{requestCommand.SessionId}> Sending to {requestInfoCommand.CommandDescription} Request queue");

            Log.Info($"[{requestInfoCommand.TransactionId}]: <{requestCommand.SessionId}> Sending to Request queue");
            await _requestQueue
                    .SendAsync(requestInfoCommand, _cancellationTokenFactory.GetCancellationToken())
                    .ConfigureAwait(false);

            Log.Info($"[{requestInfoCommand.TransactionId}]: <{requestCommand.SessionId}> Waiting for response");
            requestInfoCommand = await replyQueue
                .ReceiveAsync(_cancellationTokenFactory.GetCancellationToken())
                .ConfigureAwait(false);

            Log.Info($"[{requestInfoCommand.TransactionId}]: <{requestCommand.SessionId}> Decoding results");
            // User number 0 skips decoding and uses an empty UserInfo. Even so, the info request
            // was still sent and its reply read off the queue above, so that reply is consumed
            // rather than left behind.
            var userInfo = (user.UserNumber == 0)
                ? new Dtos.UserInfo()
                : await requestInfoCommand.DecodeReply().ConfigureAwait(false) as Dtos.UserInfo;
            // A failed user-info request decodes to null and returns a reply holding that failed
            // command.
            if (userInfo == null)
                return new RequestUserReply(requestInfoCommand);

            Log.Info($"[{function.TransactionId}]: <{requestCommand.SessionId}> Building reply");
            // The reply is built around the user-request command. User fields come from the first
            // reply, and the language, RFID, card and remote-access settings come from the second.
            return new RequestUserReply(requestCommand)
            {
                UserNumber = user.UserNumber,
                Name = user.Name,
                UserGroup = user.UserGroup,
                PinCode = user.PinCode,
                AreaAuthorityLevels = user.AreaAuthorityLevels,
                Languages = userInfo.Languages,
                RfidSupervised = userInfo.RfidSupervised,
                Rfid = userInfo.Rfid,
                IdCardType = userInfo.IdCardType,
                SiteCode = userInfo.SiteCode,
                CardData = userInfo.CardData,
                UserBasedRemoteAccess = userInfo.UserBasedRemoteAccess,
            };
        }
    }
}
