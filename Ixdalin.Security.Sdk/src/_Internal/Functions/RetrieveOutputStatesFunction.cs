/*
 * Retrieves output states in two round trips over a shared request queue. It first asks for the
 * configured outputs, and then, only if some are configured, asks for the states of those outputs.
 * Both replies are read from one reply queue taken at the start of the call. Each stage returns
 * early with an OutputStateReply that carries the failure or the empty output list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrieveOutputStatesFunction : IFunction<OutputStateReply>
    {
        /// <summary>
        /// Base id for the call; the handler appends "a" and "b" to it so the two requests carry
        /// distinct ids.
        /// </summary>
        public string TransactionId { get; set; }

    }

    internal class RetrieveOutputStatesFunctionHandler : IFunctionHandler<RetrieveOutputStatesFunction, OutputStateReply>
    {
        public RetrieveOutputStatesFunctionHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<OutputStateReply> HandleAsync(RetrieveOutputStatesFunction function)
        {
            // Both requests name this queue as their ReplyQueue, and each ReceiveAsync below takes
            // the next reply from it.
            var replyQueue = _replyQueueFactory.GetReplyQueue();

            Log.Info($"[{function.TransactionId}]: Handle RetrieveOutputStatesFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            var configuredOutputsCommand = _commandFactory.MakeConfiguredOutputsCommand();
            configuredOutputsCommand.ReplyQueue = replyQueue;
            // Suffix "a" marks the configured-outputs request, so a TransactionId of "T1" becomes
            // "T1a".
            configuredOutputsCommand.TransactionId = function.TransactionId + "a";
            Log.Info($"[{configuredOutputsCommand.TransactionId}]: Sending to {configuredOutputsCommand.CommandDescription} Request queue");
            await _requestQueue.SendAsync(configuredOutputsCommand, _cancellationTokenFactory.GetCancellationToken())
                .ConfigureAwait(false);

            var replyFromFirstRequest =
                await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);


            // The first reply is wrapped before checking it, so a failure can be returned without
            // sending a second request.
            var outputStateReply = new OutputStateReply(replyFromFirstRequest);

            //if error just return
            if (replyFromFirstRequest.ActionResult != ActionResults.Success)
                return outputStateReply;

            var decodedFirstReply =
                (await replyFromFirstRequest.DecodeReply()) as ConfiguredItemsReply;

            var configuredOutputs = decodedFirstReply.ConfiguredItems;
            Log.Info($"[{configuredOutputsCommand.TransactionId}]: Found configured outputs: {string.Join(",", configuredOutputs)}");
            // The outputs are set before the empty check, so an empty list still reaches the
            // caller in NewConfiguredOutputs.
            outputStateReply.NewConfiguredOutputs = configuredOutputs;
            if (!configuredOutputs.Any())
                return outputStateReply;

            // The bit array from the first reply selects which outputs the state request covers.
            var commandForConfiguredOutputs =
                _commandFactory.MakeOutputStatesCommand(decodedFirstReply.ConfiguredItemsBitArray);
            commandForConfiguredOutputs.ReplyQueue = replyQueue;
            commandForConfiguredOutputs.TransactionId = function.TransactionId + "b";
            Log.Info($"[{commandForConfiguredOutputs.TransactionId}]: Sending to Request queue");
            await
                _requestQueue.SendAsync(commandForConfiguredOutputs, _cancellationTokenFactory.GetCancellationToken())
                    .ConfigureAwait(false);
            Log.Info($"[{commandForConfiguredOutputs.TransactionId}]: Waiting for response");
            var replyFromOutputStates =
                await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            Log.Info($"[{commandForConfiguredOutputs.TransactionId}]: Building results");
            // A new reply is built from the second answer, and the configured outputs found in the
            // first stage are copied onto it.
            var result = new OutputStateReply(replyFromOutputStates);
            result.NewConfiguredOutputs = outputStateReply.NewConfiguredOutputs;

            if (replyFromOutputStates.ActionResult == ActionResults.Success)
            {
                // The as cast yields null whenever the decoded value is not a List<OutputState>.
                result.NewOutputStates = await replyFromOutputStates.DecodeReply().ConfigureAwait(false) as List<OutputState>;

                //if convert fails, update the status
                if (result.NewOutputStates == null)
                {
                    // The raw reply is marked as failed, and the log line below reports this
                    // changed status.
                    replyFromOutputStates.ActionResult = ActionResults.ReceiveReplyFailed;
                }
            }
            Log.Info($"[{commandForConfiguredOutputs.TransactionId}]: Action result: {replyFromOutputStates.ActionResult}");
            return result;
        }

        private readonly ICommandFactory _commandFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        /// <summary>
        /// Static logger, shared by every handler instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("RetrieveOutputStatesFunctionHandler");
    }
}
