/*
 * Resets sensors for a list of areas. ResetSensorsOperation holds the area numbers and defines
 * value equality over them: Equals and GetHashCode both work on the list's contents in order, so
 * two operations built with the same areas compare equal and hash alike.
 * ResetSensorsOperationHandler passes the list to the command factory, attaches a reply queue
 * fetched for this call, sends the command and awaits one reply. It throws when the result is
 * missing or not Success.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Extensions;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class ResetSensorsOperation
    {
        /// <summary>
        /// May be null; ToString and GetHashCode both handle that case.
        /// </summary>
        public List<int> AreaNumberList { get; set; }

        public override string ToString()
        {
            // A null list prints as an empty one; areas 1, 2 and 5 give "Reset sensors Areas
            // 1,2,5".
            return $"Reset sensors Areas {string.Join(",", AreaNumberList ?? new List<int>())}";
        }

        /// <summary>
        /// Equality compares the area numbers in order; two null lists count as equal, a null list
        /// and a non-null list do not.
        /// </summary>
        protected bool Equals(ResetSensorsOperation other)
        {
            // Dereferences other without a null check; the public Equals below filters out null
            // and other types before calling this.
            return AreaNumberList.ContentEquals(other.AreaNumberList);
        }


        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires an exact type match, so an instance of a derived class never equals a base
            // instance, even with the same areas.
            if (obj.GetType() != GetType())
                return false;
            return Equals((ResetSensorsOperation)obj);
        }

        /// <summary>
        /// Hashes the area numbers in order, so operations with the same areas get the same code.
        /// A null list gives 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (AreaNumberList == null)
                return 0;
            return AreaNumberList.ContentHash();
        }
    }

    internal class ResetSensorsOperationHandler : IOperationHandler<ResetSensorsOperation>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public ResetSensorsOperationHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
                                            ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        public async Task HandleAsync(ResetSensorsOperation operation)
        {

            IReplyQueue<ICommand> replyQueue = _replyQueueFactory.GetReplyQueue();
            // The list reference is passed straight through here, without a copy or a null check.
            var cmd = _commandFactory.MakeResetSensorsCommand(operation.AreaNumberList);
            
            Log.Info($"<{cmd.SessionId}> Handle ResetSensorsOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            
            cmd.ReplyQueue = replyQueue;

            await _requestQueue.SendAsync(cmd, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            ICommand result = await cmd.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            // A missing ActionResult throws a plain Exception, not OperationFailedException.
            if (!result.ActionResult.HasValue)
                throw new System.Exception($"<{cmd.SessionId}> ActionResult not set.");

            if (result.ActionResult.Value != ActionResults.Success)
                throw new OperationFailedException(result.ActionResult.Value, $"<{cmd.SessionId}> {operation}");
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(ResetSensorsOperationHandler));
    }
}
