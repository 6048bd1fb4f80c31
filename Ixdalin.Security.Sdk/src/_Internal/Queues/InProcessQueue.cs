/*
 * Wraps a Dataflow BufferBlock as an in-process FIFO queue with async send and receive, with no
 * capacity limit set.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Queues
{
    internal class InProcessQueue<T> : IInProcessQueue<T>
    {
        public async Task SendAsync(T data, CancellationToken cancellationToken)
        {
            await _queue.SendAsync(data, cancellationToken).ConfigureAwait(false);
        }

        public int Count
        {
            get { return _queue.Count; }
        }

        public void Clear()
        {
            // Clear replaces the block rather than draining it. Items in the old block are
            // dropped, and a receive already waiting stays attached to the old block.
            _queue = new BufferBlock<T>();
        }

        public async Task<T> ReceiveAsync(CancellationToken cancellationToken)
        {
            return await _queue.ReceiveAsync(cancellationToken).ConfigureAwait(false);
        }

        private BufferBlock<T> _queue = new BufferBlock<T>();
    }
}
