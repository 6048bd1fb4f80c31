/*
 * Wraps a Dataflow BufferBlock as an async reply queue tagged with a number fixed at construction.
 * Each method forwards to the block with ConfigureAwait(false), so continuations do not return to
 * the caller's context.
 */
using System.Threading;
using System.Threading.Tasks.Dataflow;
using System.Threading.Tasks;

using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Queues
{
    internal class ReplyQueue<T> : IReplyQueue<T>
    {
        /// <summary>
        /// Created with default options, so the block has no capacity limit and SendAsync accepts
        /// an item straight away.
        /// </summary>
        private readonly BufferBlock<T> _queue = new BufferBlock<T>();

        public ReplyQueue(int queueNumber)
        {
            QueueNumber = queueNumber;
        }

        public int QueueNumber { get; }

        public async Task<bool> OutputAvailableAsync(CancellationToken cancellationToken)
        {
            return await _queue.OutputAvailableAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task SendAsync(T data, CancellationToken cancellationToken)
        {
            await _queue.SendAsync(data, cancellationToken).ConfigureAwait(false);
        }

        public async Task<T> ReceiveAsync(CancellationToken cancellationToken)
        {
            // Waits until an item is buffered; if the token is cancelled first, the wait ends with
            // an OperationCanceledException.
            return await _queue.ReceiveAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
