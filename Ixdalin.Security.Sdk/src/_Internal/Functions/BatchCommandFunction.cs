/*
 * Runs a list of commands against the panel as one or more batch commands and collects their
 * results in order. BatchCommandFunction carries the commands, a description and a transaction id
 * that only tags log lines. BatchCommandFunctionHandler packs the commands that have no result yet
 * into a batch, sends it on the shared request queue, waits on its reply queue and appends the
 * decoded results. Each round starts again from the first command without a result, so if the
 * panel answers only part of a batch, the rest goes out in the next round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class BatchCommandFunction : IFunction<BatchCommandReply>
    {
        /// <summary>
        /// Gets or sets the Transaction id.
        /// </summary>
        /// <value>
        /// The Transaction id.
        /// </value>
        public string TransactionId { get; set; }

        /// <summary>
        /// Gets or sets the commands.
        /// </summary>
        /// <value>
        /// The commands.
        /// </value>
        public List<ICommand> Commands { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
    }

    /// <summary>
    /// One reply queue serves every round of a call, and the rounds run strictly one after another:
    /// send, then receive.
    /// </summary>
    internal class BatchCommandFunctionHandler : IFunctionHandler<BatchCommandFunction, BatchCommandReply>
    {
        private static readonly ILog Log = LogManager.GetLogger(nameof(BatchCommandFunctionHandler));
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public BatchCommandFunctionHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<BatchCommandReply> HandleAsync(BatchCommandFunction function)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();

            Log.Info($"[{function.TransactionId}] Handle BatchCommandFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            var batchedCommandReply = new BatchCommandReply(null);
            // The loop body advances i, not the header, and i counts the commands that have a
            // result. Example: with 10 commands, a first reply with 4 results sets i to 4, and the
            // next batch holds the last 6. With no commands the loop never runs, and the reply's
            // Command stays null.
            for (var i = 0; i < function.Commands.Count;)
            {
                batchedCommandReply.Command = _commandFactory.MakeBatchCommand(
                    function.Commands.Skip(i).ToList(),
                    function.Description
                );
                batchedCommandReply.Command.ReplyQueue = replyQueue;
                Log.Info($"[{function.TransactionId}] <{batchedCommandReply.Command.SessionId}> Sending to Request queue");
                await _requestQueue
                    .SendAsync(batchedCommandReply.Command,  _cancellationTokenFactory.GetCancellationToken())
                    .ConfigureAwait(false);

                Log.Info($"[{function.TransactionId}] <{batchedCommandReply.Command.SessionId}> Waiting for response");
                // The reply replaces the sent command, so Command ends up holding the last reply
                // received.
                batchedCommandReply.Command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

                Log.Info($"[{function.TransactionId}] <{batchedCommandReply.Command.SessionId}> Building results");
                // Each decoded result counts as one answered command. A reply that decodes to no
                // results, such as a refused batch, ends the loop with the results so far.
                var answered = i;
                // The decoded reply is cast to BatchCommandReply, and its results are appended in
                // the order they were decoded.
                foreach (var result in (await batchedCommandReply.Command.DecodeReply().ConfigureAwait(false) as BatchCommandReply).BatchedCommands)
                {
                    batchedCommandReply.BatchedCommands.Add(result);
                    i++;
                }

                if (i == answered)
                    break;
            }
            return batchedCommandReply;
        }
    }
}
