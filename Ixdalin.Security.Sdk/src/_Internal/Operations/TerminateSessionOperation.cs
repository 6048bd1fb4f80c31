/*
 * Defines an empty operation type and the handler that ends a session by sending a
 * terminate-session command and waiting for its reply. Unlike the other handlers shown, it bounds
 * the send and the receive with its own five-second timeout instead of the factory's cancellation
 * token. A timeout, a missing action result or a non-Success result inside that exchange is caught
 * and logged at info level rather than rethrown. Failures in the send and receive therefore do not
 * reach the caller, and HandleAsync completes normally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    /// <summary>
    /// Has no members; its type alone identifies the request for the handler below.
    /// </summary>
    internal class TerminateSessionOperation
    {
        public TerminateSessionOperation()
        {
            
        }
    }

    /// <summary>
    /// Responsible for handling termination of a session
    /// </summary>
    internal class TerminateSessionOperationHandler : IOperationHandler<TerminateSessionOperation>
    {
        // logger
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Operations.TerminateSessionOperationHandler");

        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public TerminateSessionOperationHandler(ICommandFactory commandFactory,
                                                IRequestQueue<ICommand> requestQueue,
                                                ICancellationTokenFactory cancellationTokenFactory,
                                                IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue; ;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task HandleAsync(TerminateSessionOperation operation)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var terminateSessionCommand = _commandFactory.MakeTerminateSessionCommand();
            {
                // send
                Log.Info($"<{terminateSessionCommand.SessionId}> Handle TerminateSessionOperation with ReplyQueue [{replyQueue.QueueNumber}]");
                terminateSessionCommand.ReplyQueue = replyQueue;
                // The using declaration disposes the source when the enclosing block exits, which
                // is after both awaits have finished.
                using var tokenSourceTimeOut = new CancellationTokenSource();
                try
                {
                    // One deadline covers the send and the receive together. For example, if the
                    // send takes 3 seconds, only about 2 seconds remain for the reply.
                    tokenSourceTimeOut.CancelAfter(TimeSpan.FromSeconds(5.0));

                    await
                        _requestQueue
                        .SendAsync(terminateSessionCommand, tokenSourceTimeOut.Token)
                        .ConfigureAwait(false);

                    // receive
                    var replyCommand =
                        await
                            terminateSessionCommand
                                .ReplyQueue.ReceiveAsync(tokenSourceTimeOut.Token)
                                .ConfigureAwait(false);

                    // This throw and the one below are caught by the general catch further down
                    // and only logged.
                    if (replyCommand.ActionResult == null)
                        throw new SdKException(
                            $"<{terminateSessionCommand.SessionId}> ActionResult not set.");

                    if (replyCommand.ActionResult != ActionResults.Success)
                        throw new OperationFailedException(replyCommand.ActionResult.Value,
                                                            operation.ToString());
                }
                catch (OperationCanceledException)
                {
                    // A timeout from CancelAfter surfaces as OperationCanceledException
                    // (TaskCanceledException derives from it), so it is logged separately from
                    // other errors.
                    Log.Info(
                        $"<{terminateSessionCommand.SessionId}> Cancel occurred while terminating session");
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown, including the SdKException and
                    // OperationFailedException thrown above. A failed termination therefore shows
                    // up only in the log.
                    Log.Info($"<{terminateSessionCommand.SessionId}> Handle TerminateSessionOperation", ex);
                }


            }
        }
    }
}
