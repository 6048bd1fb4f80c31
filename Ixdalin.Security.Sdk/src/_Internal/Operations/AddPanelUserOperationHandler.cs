/*
 * Adds a user to the panel in two steps. The first command creates the user with number, name,
 * PIN, group and area authority levels. The second command sets further details such as languages,
 * RFID and card data. Each command goes out on the shared request queue, and its reply is awaited
 * on one reply queue taken once per call. If the second step fails, the user created by the first
 * step is deleted through a handler from the handler factory before the exception is thrown.
 */
namespace Ixdalin.Security.Sdk._Internal.Operations
{
    using Ixdalin.Security.Sdk.Exceptions;
    using System;
    using System.Threading.Tasks;
    using _Internal.Commands;
    using _Internal.Dtos;
    using _Internal.Interfaces;
    using ServiceStack.Logging;
    using Task = System.Threading.Tasks.Task;

    internal class AddPanelUserOperationHandler : IOperationHandler<AddPanelUserOperation>
    {
        private static readonly ILog Log = LogManager.GetLogger(
            typeof(AddPanelUserOperationHandler).FullName);

        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly IOperationHandlerFactory _operationHandlerFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICommandFactory _commandFactory;

        public AddPanelUserOperationHandler(
            ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory,
            IOperationHandlerFactory operationHandlerFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
            _operationHandlerFactory = operationHandlerFactory;
        }


        public async Task HandleAsync(AddPanelUserOperation operation)
        {
            // Only the fields the add command carries go here; the rest of the operation's fields
            // are sent later in the user-info command.
            var user = new User()
            {
                UserNumber = operation.UserNumber,
                AreaAuthorityLevels = operation.AreaAuthorityLevels,
                Name = operation.Name,
                PinCode = operation.PinCode,
                UserGroup = operation.UserGroup,
            };

            // Obtained once and attached to both commands, so both replies arrive on this queue;
            // each reply is read straight after its own command is sent.
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakeAddPanelUserCommand(user);

            Log.Info($"<{command.SessionId}> Handle AddPanelUserOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            command.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            var result = await command.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // A reply without an ActionResult is raised as a plain Exception, kept apart from a
            // panel-reported failure.
            if (!result.ActionResult.HasValue)
            {
                throw new Exception($"<{command.SessionId}> ActionResult not set.");
            }

            // Any result other than Success throws OperationFailedException with the panel's
            // result code; no user-info command is sent and nothing needs deleting, since the user
            // was not created.
            if (result.ActionResult != Ixdalin.Security.Sdk.Interfaces.ActionResults.Success)
            {
                throw new OperationFailedException(result.ActionResult.Value, $"<{command.SessionId}> {operation}");
            }

            var userInfo = new UserInfo()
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

           

            var secondCommand = _commandFactory.MakeSetUserInfoCommand(userInfo);
            secondCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(secondCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            var resultOfSecond = await secondCommand.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // From here on the user exists on the panel, so both failure paths delete it first; if
            // that delete throws, its exception propagates instead of the one below.
            if (!resultOfSecond.ActionResult.HasValue)
            {
                await DeleteUser(operation.UserNumber).ConfigureAwait(false);
                throw new Exception($"<{command.SessionId}> ActionResult not set.");
            }

            if (resultOfSecond.ActionResult != Ixdalin.Security.Sdk.Interfaces.ActionResults.Success)
            {
                await DeleteUser(operation.UserNumber).ConfigureAwait(false);
                throw new OperationFailedException(resultOfSecond.ActionResult.Value, $"<{command.SessionId}> user");
            }

        }

        /// <summary>
        /// Undoes the first step by running a fresh delete handler with just the user number, and
        /// waits for it to finish before the caller throws.
        /// </summary>
        private async Task DeleteUser(int operationUserNumber)
        {
            var handler = _operationHandlerFactory.CreateNewDeletePanelUserOperationHandler();
            await handler.HandleAsync(new DeletePanelUserOperation() { UserNumber = operationUserNumber }).ConfigureAwait(false);
        }
    }
}
