/*
 * Writes a panel user in two steps. The first step sends the user record built from the operation:
 * number, area authority levels, name, PIN and group. The second sends the extra user info:
 * languages, RFID, card data, site code and remote access. Each command is sent on the request
 * queue and its reply is awaited before going on, so the user info is sent only after the user
 * update has succeeded. A reply without an action result raises a plain Exception, and any result
 * other than Success raises OperationFailedException carrying that result. If the second step
 * fails, nothing here undoes the first.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;
using User = Ixdalin.Security.Sdk._Internal.Dtos.User;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class UpdatePanelUserOperationHandler : IOperationHandler<UpdatePanelUserOperation>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UpdatePanelUserOperationHandler).FullName);
        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICommandFactory _commandFactory;

        public UpdatePanelUserOperationHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        /// <summary>
        /// Set User.
        ///
        /// </summary>
        /// <exception cref="OperationFailedException"></exception>
        public async Task HandleAsync(UpdatePanelUserOperation operation)
        {
            var user = new User
            {
                UserNumber = operation.UserNumber,
                AreaAuthorityLevels = operation.AreaAuthorityLevels,
                Name = operation.Name,
                PinCode = operation.PinCode,
                UserGroup = operation.UserGroup

            };
            // Both commands get this reply queue before they are sent, and each reply is read from
            // it in turn.
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var updateUserCommand = _commandFactory.MakeUpdatePanelUserCommand(user);
            Log.Info(
                $"<{updateUserCommand.SessionId}> Handle UpdatePanelUserOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            updateUserCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(updateUserCommand, _cancellationTokenFactory.GetCancellationToken())
                .ConfigureAwait(false);
            var replyCommand = await updateUserCommand.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            if (replyCommand.ActionResult == null)
                throw new Exception($"<{updateUserCommand.SessionId}> ActionResult not set.");
            // ActionResult is nullable. Null is treated as a malformed reply, and any other value
            // that is not Success as a failure reported with that value.
            if (replyCommand.ActionResult != ActionResults.Success)
                throw new OperationFailedException(replyCommand.ActionResult.Value, $"<{updateUserCommand.SessionId}> {user}");

            // This runs only after the user update has succeeded. UserNumber is repeated so the
            // info applies to the same user.
            var userInfo = new UserInfo
            {
                UserNumber = operation.UserNumber,
                Languages = operation.Languages,
                RfidSupervised = operation.RfidSupervised,
                Rfid = operation.Rfid,
                IdCardType = operation.IdCardType,
                CardData = operation.CardData,
                SiteCode = operation.SiteCode,
                UserBasedRemoteAccess = operation.UserBasedRemoteAccess
            };
            var setUserInfoCommand = _commandFactory.MakeSetUserInfoCommand(userInfo);
            setUserInfoCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(setUserInfoCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            var replyCommandUserInfo = await setUserInfoCommand.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // Errors for this second reply are tagged with the first command's session id. On
            // failure, the message includes the whole operation instead of just the user record.
            if (replyCommandUserInfo.ActionResult == null)
                throw new Exception($"<{updateUserCommand.SessionId}> ActionResult not set.");
            if (replyCommandUserInfo.ActionResult != ActionResults.Success)
                throw new OperationFailedException(replyCommandUserInfo.ActionResult.Value, $"<{updateUserCommand.SessionId}> {operation}");
        }
    }
}
