/*
 * Builds a list of point states by sending three commands in turn through the shared request
 * queue: configured points, then faulted points, then bypassed points. All three replies arrive on
 * one reply queue obtained for the call. A non-success action result, or an empty configured list,
 * ends the call early and returns the reply built from the first command. Otherwise the lists are
 * merged so that faulted outranks bypassed and the remaining configured points count as normal.
 * Each point also gets its status from the tracker, and the result is sorted by point number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrievePointStatesFunctionHandler: IFunctionHandler<RetrievePointStatesFunction, PointStatesReply>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RetrievePointStatesFunctionHandler).FullName);
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly ITracker _tracker;

        public RetrievePointStatesFunctionHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory, ITracker tracker)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
            _tracker = tracker;
        }

        public async Task<PointStatesReply> HandleAsync(RetrievePointStatesFunction function)
        {
            // Each ReceiveAsync comes right after its own SendAsync, so one command's reply is
            // read before the next command is sent on this shared queue.
            var replyQueue = _replyQueueFactory.GetReplyQueue();

            ICommand configuredPointsCommand = _commandFactory.MakeConfiguredPointsCommand();
            Log.Info($"[{function.TransactionId}]: <{configuredPointsCommand.SessionId}> Handle RetrievePointStatesFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            configuredPointsCommand.ReplyQueue = replyQueue;
            // The suffixes a, b and c tell the three commands apart in the logs while keeping the
            // function's transaction id as their common prefix.
            configuredPointsCommand.TransactionId = function.TransactionId + "a";
            Log.Info($"[{configuredPointsCommand.TransactionId}]: <{configuredPointsCommand.SessionId}> Sending to {configuredPointsCommand.CommandDescription} Request queue");
            await _requestQueue.SendAsync(configuredPointsCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // The variable is overwritten with the command that comes back on the reply queue, and
            // its ActionResult and DecodeReply are read from that returned object.
            configuredPointsCommand = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            // The reply is created from the first command's outcome before any check, so every
            // early return hands back this same object without NewPointStates being assigned here.
            var retVal = new PointStatesReply(configuredPointsCommand);
            if (configuredPointsCommand.ActionResult != ActionResults.Success)
            {
                return retVal;
            }
            var reply = await configuredPointsCommand.DecodeReply().ConfigureAwait(false) as ConfiguredItemsReply;

            List<int> configuredPoints = reply.ConfiguredItems;
            Log.Info($"[{configuredPointsCommand.TransactionId}]: <{configuredPointsCommand.SessionId}> Found configured points: {string.Join(",", configuredPoints)}");

            // With no configured points, the fault and bypass queries are skipped entirely.
            if (!configuredPoints.Any())
            {
                return retVal;
            }

            ICommand listFaultedPointsCommand = _commandFactory.MakeListFaultedPointsCommand();
            listFaultedPointsCommand.ReplyQueue = replyQueue;
            listFaultedPointsCommand.TransactionId = function.TransactionId + "b";
            Log.Info($"[{listFaultedPointsCommand.TransactionId}]: <{configuredPointsCommand.SessionId}> Sending to Request queue");
            await _requestQueue.SendAsync(listFaultedPointsCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            Log.Info($"[{listFaultedPointsCommand.TransactionId}]: <{configuredPointsCommand.SessionId}> Waiting for response");
            listFaultedPointsCommand = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // A failure here or at the bypass step returns the reply without point states, and any
            // lists already decoded are dropped.
            if (listFaultedPointsCommand.ActionResult != ActionResults.Success)
            {
                return retVal;
            }

            List<int> faultedPoints = await listFaultedPointsCommand.DecodeReply().ConfigureAwait(false) as List<int>;
            Log.Info($"[{listFaultedPointsCommand.TransactionId}]: <{configuredPointsCommand.SessionId}> Found faulted points: {string.Join(",", faultedPoints)}");

            ICommand listBypassedPointsCommand = _commandFactory.MakeListBypassedPointsCommand();
            listBypassedPointsCommand.ReplyQueue = replyQueue;
            listBypassedPointsCommand.TransactionId = function.TransactionId + "c";
            Log.Info($"[{listBypassedPointsCommand.TransactionId}]: <{configuredPointsCommand.SessionId}> Sending to Request queue");
            await _requestQueue.SendAsync(listBypassedPointsCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            Log.Info($"[{listBypassedPointsCommand.TransactionId}]: <{configuredPointsCommand.SessionId}> Waiting for response");
            listBypassedPointsCommand = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            if (listBypassedPointsCommand.ActionResult != ActionResults.Success)
            {
                return retVal;
            }

            List<int> bypassedPoints = await listBypassedPointsCommand.DecodeReply().ConfigureAwait(false) as List<int>;
            Log.Info($"[{listBypassedPointsCommand.TransactionId}]: <{configuredPointsCommand.SessionId}> Found bypassed points: {string.Join(",", bypassedPoints)}");

            // Only configured points are kept, and Intersect also removes duplicates. For example,
            // with configured {1,2,3,4}, faulted {2,9} and bypassed {2,3}, faulted becomes [2]
            // because 9 is not configured.
            var faulted = faultedPoints.Intersect(configuredPoints).ToList();
            // Faulted wins over bypassed, so in the example point 2 is removed and bypassed
            // becomes [3].
            var bypassed = bypassedPoints.Intersect(configuredPoints).Except(faulted).ToList();
            // Whatever is neither faulted nor bypassed is normal, which gives [1,4] in the
            // example.
            var normal = configuredPoints.Except(faulted.Concat(bypassed)).ToList();


            // The three groups are concatenated and then sorted by Number, so the example yields 1
            // Normal, 2 Faulted, 3 Bypassed and 4 Normal, each with its status from the tracker.
            retVal.NewPointStates = normal.Select(x => new PointState(x, PointFaultStates.Normal, _tracker.GetPointStatus(x)))
                .Concat(bypassed.Select(x => new PointState(x, PointFaultStates.Bypassed, _tracker.GetPointStatus(x))))
                .Concat(faulted.Select(x => new PointState(x, PointFaultStates.Faulted, _tracker.GetPointStatus(x))))
                .ToList().OrderBy(x => x.Number).ToList();
            return retVal;
        }
    }
}
