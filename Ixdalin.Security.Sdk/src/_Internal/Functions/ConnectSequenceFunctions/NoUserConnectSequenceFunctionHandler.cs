/*
 * Logs in to the panel, reads what is configured on it and returns the results in a ConnectedInfo.
 * It logs in with a mode-2 connection command using the user and password for the function's
 * transport type. It then reads configured areas, cameras and doors (each only when the feature
 * flags allow), outputs and points, and finally the panel time. Each command goes onto the shared
 * request queue, and its answer is awaited on one reply queue used for the whole sequence, so each
 * command is sent only after the previous reply has arrived. A missing or unsuccessful result at
 * any step throws and skips every later request.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions.ConnectSequenceFunctions
{
    /// <summary>
    /// Reads the configured items one command at a time; FunctionHandlerFactory makes it when the
    /// panel does not support batch commands.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    internal class NoUserConnectSequenceFunctionHandler : IFunctionHandler<ConnectSequenceFunction, ConnectedInfo>
    {
        private static readonly ILog Log = LogManager.GetLogger("NoUserConnectSequenceFunctionHandler");
        private readonly ICommandFactory _commandFactory;
        /// <summary>
        /// Commands are sent here; their replies come back on the reply queue set on each command,
        /// not through this queue.
        /// </summary>
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public NoUserConnectSequenceFunctionHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<ConnectedInfo> HandleAsync(ConnectSequenceFunction function)
        {
            // One reply queue and one token serve every command in this call, so taking each reply
            // straight after its send matches it to that command.
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var token = _cancellationTokenFactory.GetCancellationToken();

            Log.Info($"Handle ConnectSequenceFunction: {function} with ReplyQueue [{replyQueue}]");

            var connectedInfo = new ConnectedInfo();

            var connectCommand = _commandFactory.MakeMode2ConnectionCommand(function.ConnectData.GetConnectionUserForTransport(function.TransportType).Value,
                                                                            function.ConnectData.GetConnectionUserPasswordForTransport(function.TransportType));
            // The reply queue must be set before sending, since the reply is routed to it; what
            // comes back is a command whose DecodeReply gives the reply.
            connectCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(connectCommand, token).ConfigureAwait(false);
            connectCommand = await replyQueue.ReceiveAsync(token).ConfigureAwait(false);

            Log.Info("Decoding connect reply");
            var connectCommandReply = await connectCommand.DecodeReply().ConfigureAwait(false) as CommandReply;

            // A null reply, command or ActionResult is reported as SdKException. A non-success
            // result is reported as ConnectionFailedException carrying that result code.
            if (connectCommandReply?.Command?.ActionResult == null)
            {
                throw new SdKException("Failed to login to application protocol. ConnectReply is null");
            }

            if (connectCommandReply.Command.ActionResult != ActionResults.Success)
            {
                throw new ConnectionFailedException(connectCommandReply.Command.ActionResult.Value, "Failed to login to application protocol");
            }

            // ConfiguredItems
            connectedInfo.ConfiguredAreas = await GetConfiguredItems(_commandFactory.MakeConfiguredAreasCommand(), replyQueue, token).ConfigureAwait(false);
            // When a feature is not supported, its command is never sent and the property keeps
            // the value given by new ConnectedInfo().
            if (function.Features.SupportsCameras)
            {
                connectedInfo.ConfiguredCameras = await GetConfiguredItems(_commandFactory.MakeConfiguredCamerasCommand(), replyQueue, token).ConfigureAwait(false);
            }
            if (function.Features.SupportsDoors)
            {
                connectedInfo.ConfiguredDoors = await GetConfiguredItems(_commandFactory.MakeConfiguredDoorsCommand(), replyQueue, token).ConfigureAwait(false);
            }

            connectedInfo.ConfiguredOutputs = await GetConfiguredItems(_commandFactory.MakeConfiguredOutputsCommand(), replyQueue, token).ConfigureAwait(false);
            connectedInfo.ConfiguredPoints = await GetConfiguredItems(_commandFactory.MakeConfiguredPointsCommand(), replyQueue, token).ConfigureAwait(false);

            var getPanelTimeCommand = _commandFactory.MakeGetPanelTimeCommand();
            getPanelTimeCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(getPanelTimeCommand, token).ConfigureAwait(false);
            var getPanelTimeCommandReply = await replyQueue.ReceiveAsync(token);
            // The decoded value is unboxed straight to DateTime, so a null or non-DateTime value
            // throws a cast or null-reference exception rather than an SdKException.
            connectedInfo.PanelTimeAtLogin = (DateTime) await getPanelTimeCommandReply.DecodeReply().ConfigureAwait(false);

            return connectedInfo;
        }

        /// <summary>
        /// Runs one configured-item query in the same send, receive and decode pattern as the login
        /// and returns the reply's bit array.
        /// </summary>
        private async Task<BitArray> GetConfiguredItems(ICommand configuredItemCommand, IReplyQueue<ICommand> replyQueue, CancellationToken token)
        {
            configuredItemCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(configuredItemCommand, token).ConfigureAwait(false);

            configuredItemCommand = await replyQueue.ReceiveAsync(token).ConfigureAwait(false);

            // The as-cast yields null for any other reply type, so an unexpected reply type ends
            // up in the SdKException branch below.
            var configuredItemsReply = await configuredItemCommand.DecodeReply().ConfigureAwait(false) as ConfiguredItemsReply;

            if (configuredItemsReply == null || configuredItemsReply.Command.ActionResult == null)
            {
                throw new SdKException($"Invalid reply. reply = null: {configuredItemsReply == null}");
            }

            if (configuredItemsReply.Command.ActionResult != ActionResults.Success)
            {
                // The command's description goes into the exception, telling which configured-item
                // query failed.
                throw new OperationFailedException(configuredItemsReply.Command.ActionResult.Value, configuredItemCommand.CommandDescription);
            }

            return configuredItemsReply.ConfiguredItemsBitArray;
        }
    }
}
