/*
 * Runs a login over a shared request queue and a single reply queue. It sends a mode-2 connect
 * command with the transport's connection user and password, then repeated batch configured-item
 * requests, then a panel time request. Each command is sent and its reply awaited before the next
 * goes out. The results fill one ConnectedInfo, and a missing or unsuccessful connect reply
 * throws, which stops the sequence. Every send and receive uses the token from the injected
 * cancellation token factory, so cancelling that shared source interrupts whichever step is
 * waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
    internal class BatchNoUserConnectSequenceFunctionHandler : IFunctionHandler<ConnectSequenceFunction, ConnectedInfo>
    {
        private static readonly ILog Log =
            LogManager.GetLogger(
                "Ixdalin.Security.Sdk._Internal.Functions.ConnectSequenceFunctions.BatchNoUserConnectSequenceFunctionHandler");

        private readonly ICommandFactory _commandFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;

        public BatchNoUserConnectSequenceFunctionHandler(ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<ConnectedInfo> HandleAsync(ConnectSequenceFunction function)
        {
            // One reply queue is fetched once and attached to every command in the sequence, so
            // each receive must follow its own send before the next command is sent, or replies
            // would be read against the wrong step.
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var connectedInfo = new ConnectedInfo();

            //------------------------------------------------------
            // Connect
            //----------------------------------------------------
            var connectCommand = _commandFactory.MakeMode2ConnectionCommand(
                function.ConnectData.GetConnectionUserForTransport(function.TransportType).Value,
                function.ConnectData.GetConnectionUserPasswordForTransport(function.TransportType));
            Log.Info(String.Format("<{0}> Handle ConnectSequenceFunction: {1} with ReplyQueue [{2}]", connectCommand.SessionId, function, replyQueue.QueueNumber));

            connectCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(connectCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            var receivedCommand = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            Log.Info(String.Format("<{0}> Decoding connect reply", receivedCommand.SessionId));
            // The as cast yields null when the decoded reply is not a CommandReply, and the check
            // below turns that into an SdKException.
            var connectReply = await receivedCommand.DecodeReply().ConfigureAwait(false) as CommandReply;

            if (connectReply == null || connectReply.Command == null || !connectReply.Command.ActionResult.HasValue)
            {
                throw new SdKException(String.Format("<{0}> Failed to login to application protocol. ConnectReply is null", receivedCommand.SessionId));
            }

            var actionResult = connectReply.Command.ActionResult;
            // Any result other than Success ends the sequence here, so configured items and panel
            // time are never requested.
            if (actionResult.Value != ActionResults.Success)
            {
                throw new ConnectionFailedException(actionResult.Value, "Failed to login to application protocol");
            }

            var configuredItems = await GetConfiguredItems(replyQueue).ConfigureAwait(false);

            // These indexes need the decoded list to hold at least five BitArrays in the order
            // areas, cameras, doors, outputs, points. Fewer entries throw
            // ArgumentOutOfRangeException, and a null list from the as cast in GetConfiguredItems
            // throws NullReferenceException.
            connectedInfo.ConfiguredAreas = configuredItems[0];
            connectedInfo.ConfiguredCameras = configuredItems[1];
            connectedInfo.ConfiguredDoors = configuredItems[2];
            connectedInfo.ConfiguredOutputs = configuredItems[3];
            connectedInfo.ConfiguredPoints = configuredItems[4];

            //-------------------------------------------------------
            // Get Panel Time
            //-----------------------------------------------------
            var panelTimeCommand = _commandFactory.MakeGetPanelTimeCommand();
            panelTimeCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(panelTimeCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            receivedCommand = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // This is an unboxing cast, so a decoded reply that is not a DateTime throws
            // InvalidCastException, and a null reply throws NullReferenceException.
            connectedInfo.PanelTimeAtLogin = (DateTime)(await receivedCommand.DecodeReply().ConfigureAwait(false));
            return connectedInfo;
        }

        /// <summary>
        /// Sends a batch configured-item command starting at 0 and keeps issuing new ones while the
        /// latest reply reports fewer than 5 responses. Each new command starts at the previous
        /// response count and carries the reply bytes gathered so far. For example, a first reply
        /// reporting 2 leads to a command made with 2, and a reply reporting 5 ends the loop. The
        /// last command's reply is then decoded into the list.
        /// </summary>
        internal async Task<List<BitArray>> GetConfiguredItems(IReplyQueue<ICommand> replyQueue)
        {
            //-------------------------------------------------------
            // Get Configured Items  
            //----------------------------------------------------
            var cancellationToken = _cancellationTokenFactory.GetCancellationToken();

            var batchCommand = _commandFactory.MakeBatchConfiguredItemCommand(0);
            batchCommand.ReplyQueue = replyQueue;
            await _requestQueue.SendAsync(batchCommand, cancellationToken).ConfigureAwait(false);
            Log.Info(String.Format("Waiting for {0}", batchCommand));
            batchCommand = await replyQueue.ReceiveAsync(cancellationToken).ConfigureAwait(false);

            while (batchCommand.NumberOfResponses < 5)
            {
                // The accumulated bytes are copied into a fresh array, so the new command gets its
                // own copy instead of sharing the previous command's array.
                var previousReplyBytes = new byte[batchCommand.ReplyBytes.Length];
                batchCommand.ReplyBytes.CopyTo(previousReplyBytes, 0);
                batchCommand = _commandFactory.MakeBatchConfiguredItemCommand(batchCommand.NumberOfResponses);
                batchCommand.ReplyQueue = replyQueue;
                batchCommand.ReplyBytes = previousReplyBytes;
                await _requestQueue.SendAsync(batchCommand, cancellationToken).ConfigureAwait(false);
                Log.Info(String.Format("Waiting for {0}", batchCommand));
                batchCommand = await replyQueue.ReceiveAsync(cancellationToken).ConfigureAwait(false);
            }

            // The as cast returns null when the decoded reply is not a List<BitArray>, and
            // HandleAsync then fails when it indexes that result.
            return await batchCommand.DecodeReply().ConfigureAwait(false) as List<BitArray>;
        }
    }
}
