/*
 * Retrieves the alarm memory details of one alarm type page by page. The handler sends a first
 * command for the type and decodes an AlarmMemoryDetailGroup. While that group reports more items,
 * it builds the next command from the area and item numbers of the last detail gathered. Each page
 * is appended to one reply. Every request is sent and answered on the same per-call reply queue
 * before the next is built. Any non-success result ends the paging.
 */
using System.Linq;
using Ixdalin.Security.Sdk._Internal.AutoMapping;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using ServiceStack.Logging;
using ActionResults = Ixdalin.Security.Sdk.Interfaces.ActionResults;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    using System.Threading.Tasks;

    internal class RetrieveAlarmMemoryDetailFunction:IFunction<AlarmMemoryDetailReply>
    {
        /// <summary>
        /// Selects which alarm memory is queried; TransactionId is the base from which every page's
        /// transaction ID is built.
        /// </summary>
        public AlarmTypes AlarmType { get; set; }
        public string TransactionId { get; set; }
    }

    internal class RetrieveAlarmMemoryDetailFunctionHandler : IFunctionHandler<RetrieveAlarmMemoryDetailFunction, AlarmMemoryDetailReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        private static readonly ILog Log = LogManager.GetLogger(typeof(RetrieveDoorStatesFunctionHandler).FullName);

        public RetrieveAlarmMemoryDetailFunctionHandler(ICommandFactory commandFactory,
                                                        IRequestQueue<ICommand> requestQueue,
                                                        ICancellationTokenFactory cancellationTokenFactory,
                                                        IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task<AlarmMemoryDetailReply> HandleAsync(RetrieveAlarmMemoryDetailFunction function)
        {
            // One reply queue serves every page of this call, so each receive is taken as the
            // answer to the command just sent.
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var command = _commandFactory.MakeAlarmEventDetailCommand(function.AlarmType);
            Log.Info($"[{function.TransactionId}]: <{command.SessionId}> Handle RetrieveAlarmMemoryDetailFunction with ReplyQueue [{replyQueue.QueueNumber}]");

            command.ReplyQueue = replyQueue;

            var repliesCounter = 0;
            // The counter gives each request its own suffix: for a TransactionId of "T7", the
            // pages go out as "T7-1", "T7-2", "T7-3" and so on.
            command.TransactionId = $"{function.TransactionId}-{++repliesCounter}";

            Log.Info($"<{command.SessionId}> Sending {command.CommandDescription} to Request queue");
            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // The returned reply wraps this first command; if it failed, the reply comes back with
            // no details.
            var reply = new AlarmMemoryDetailReply(command);
            if (command.ActionResult != ActionResults.Success)
                return reply;

            var detailGroup = await command.DecodeReply().ConfigureAwait(false) as AlarmMemoryDetailGroup;
            reply.AlarmEventDetails.AddRange(detailGroup.AlarmMemoryDetails);

            // A single page with no further items ends the call here.
            if (!detailGroup.AdditionalItems)
                return reply;

            do
            {
                // The next page is keyed on the last detail gathered so far. Last() throws if the
                // list is empty, so at least one detail must have arrived before more items are
                // requested.
                var lastAlarm = reply.AlarmEventDetails.Last();
                command = _commandFactory.MakeAlarmEventDetailCommand(function.AlarmType, lastAlarm.AreaNumber, lastAlarm.ItemNumber);
                command.TransactionId = $"{function.TransactionId}-{++repliesCounter}";

                command.ReplyQueue = replyQueue;
                Log.Info($"<{command.SessionId}> Sending {command.CommandDescription} to Request queue");
                await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                // A failure mid-way returns the pages gathered so far in a reply holding the
                // failed command.
                if (command.ActionResult != ActionResults.Success)
                    return new AlarmMemoryDetailReply(command) { AlarmEventDetails = reply.AlarmEventDetails };

                // Each later page is decoded and logged before it is appended. The loop condition
                // below is re-read from this newest group.
                detailGroup = await command.DecodeReply().ConfigureAwait(false) as AlarmMemoryDetailGroup;
                Log.Info($"<{command.SessionId}> replyBytes: {command.ReplyBytes.ToFormattedString()}");
                Log.Info($"<{command.SessionId}> Decoded reply: {string.Join(";", detailGroup.AlarmMemoryDetails.Select(x => $"Area:{x.AreaNumber}, Point: {x.ItemNumber}"))}");

                reply.AlarmEventDetails.AddRange(detailGroup.AlarmMemoryDetails);
            }
            while (detailGroup.AdditionalItems);

            // Reached only when every page succeeded; the reply still wraps the first command, not
            // the last.
            return reply;
        }
    }
}
