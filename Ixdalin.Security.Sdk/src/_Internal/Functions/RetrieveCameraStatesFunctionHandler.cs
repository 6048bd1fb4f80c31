/*
 * Retrieves the configured cameras by sending a configured-cameras command through the shared
 * request queue and awaiting the answer on a reply queue taken for this call. The received command
 * is wrapped in a CameraStatesReply. Only when the action result is Success is it decoded as a
 * ConfiguredItemsReply, with its items copied into ConfiguredCameras. Unlike the authority level
 * handler, nothing is caught here, so cancellation and decoding failures reach the caller.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrieveCameraStatesFunctionHandler : IFunctionHandler<RetrieveCameraStatesFunction, CameraStatesReply>
    {
        #region Private fields
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        /// <summary>
        /// Static logger shared by all instances of this handler.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.RetrieveCameraStatesFunctionHandler");
        #endregion

        public RetrieveCameraStatesFunctionHandler(ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
             IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<CameraStatesReply> HandleAsync(RetrieveCameraStatesFunction function)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();

            // Build command
            var command = _commandFactory.MakeConfiguredCamerasCommand();

            Log.Info($"[{function.TransactionId}]: <{command.SessionId}> Handle RetrieveCameraStatesFunction with ReplyQueue [{replyQueue.QueueNumber}]");

            // Setting the reply queue before sending lets the answer reach the queue awaited
            // below.
            command.ReplyQueue = replyQueue;
            command.TransactionId = function.TransactionId;

            Log.Info($"[{function.TransactionId}]: <{command.SessionId}> Sending {command.CommandDescription} to Request queue");

            // Send command and wait reply
            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // The send and the receive each obtain a token from the factory, so either wait can be
            // cancelled.
            command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            // The reply is built from the received command before its result is checked, so the
            // failure path and the success path return the same object.
            var result = new CameraStatesReply(command);
            // On a failed reply the result is returned without decoding, and ConfiguredCameras
            // stays empty.
            if (command.ActionResult != ActionResults.Success)
            {
                return result;
            }

            var configuredCamerasReply = await command.DecodeReply().ConfigureAwait(false) as ConfiguredItemsReply;
            // The decoded items are copied as they stand, with no filtering.
            result.ConfiguredCameras = configuredCamerasReply.ConfiguredItems;

            // The cameras are logged as one comma-separated list; for example, two items A and B
            // log as "A,B".
            Log.Info($"[{function.TransactionId}]: <{command.SessionId}> Found configured cameras: {string.Join(",", result.ConfiguredCameras)}");

            return result;
        }
    }
}
