/*
 * Sends one area command for a list of areas to the panel and waits for its reply. If the
 * operation asks to force, a supported command is swapped for its force variant before the command
 * is built, and the swap is written back into the operation object. The command carries the
 * operation's tracking id and a reply queue from the factory. Any reply whose ActionResult is
 * missing or not Success ends in an exception.
 */
namespace Ixdalin.Security.Sdk._Internal.Operations
{
    using System.Threading.Tasks;
    using Ixdalin.Security.Sdk.Enumerations;
    using Ixdalin.Security.Sdk.Exceptions;
    using _Internal.Commands;
    using _Internal.Interfaces;
    using ServiceStack.Logging;
    using Task = System.Threading.Tasks.Task;

    internal class AreaOperationHandler : IOperationHandler<AreaOperation>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AreaOperationHandler).FullName);

        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public AreaOperationHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task HandleAsync(AreaOperation operation)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            // Forcing is chosen before sending, not after a failed attempt; this handler makes no
            // retry.
            if (operation.TryForceIfFails)
            {
                AreaCommands force;
                // For example, AllOnDelay with TryForceIfFails set becomes ForceAllOnDelay in the
                // operation itself, so later ToString output and equality reflect the forced
                // command.
                if (TryConvertToForceArmCommand(operation.AreaCommand, out force))
                    operation.AreaCommand = force;
            }
            var command = _commandFactory.MakeAreaArmCommand(operation.AreaCommand, operation.AreaNumberList);
            Log.Info($"<{command.SessionId}> Handle AreaOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            // Copies the operation's tracking id onto the command so the command can be matched
            // back to the operation.
            command.TrackingId = operation.TrackingId;
            command.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            var result = await command.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            if (!result.ActionResult.HasValue)
            {
                throw new System.Exception($"<{command.SessionId}> ActionResult not set.");
            }

            // The failure message uses the operation's ToString, which by now shows the forced
            // command if a swap happened.
            if (result.ActionResult != Ixdalin.Security.Sdk.Interfaces.ActionResults.Success)
            {
                throw new OperationFailedException(result.ActionResult.Value, $"<{command.SessionId}> {operation}");
            }
        }

        /// <summary>
        /// Maps each of the six arm commands listed below to its force counterpart and returns
        /// true. Callers use the result only when true, and the out value is always assigned.
        /// </summary>
        internal static bool TryConvertToForceArmCommand(AreaCommands from, out AreaCommands to)
        {
            switch(from)
            {
                case AreaCommands.AllOnDelay:
                {
                    to = AreaCommands.ForceAllOnDelay;
                    return true;
                }
                case AreaCommands.AllOnInstant:
                    {
                        to = AreaCommands.ForceAllOnInstant;
                        return true;
                    }
                case AreaCommands.PartOnDelay:
                    {
                        to = AreaCommands.ForcePartOnDelay;
                        return true;
                    }
                case AreaCommands.PartOnInstant:
                    {
                        to = AreaCommands.ForcePartOnInstant;
                        return true;
                    }
                case AreaCommands.StayOneArm:
                    {
                        to = AreaCommands.ForceStayOneArm;
                        return true;
                    }
                case AreaCommands.AwayArm:
                    {
                        to = AreaCommands.ForceAwayArm;
                        return true;
                    }

                    // Any other command, including one that is already a force command, is
                    // returned unchanged with false, so the handler keeps the operation's command
                    // as it is.
                    default:
                    {
                        to = from;
                        return false;
                    }
            }
        }
    }
}
