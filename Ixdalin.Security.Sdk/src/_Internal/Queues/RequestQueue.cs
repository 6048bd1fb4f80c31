/*
 * Same BufferBlock wrapper as the reply queue, without a queue number but with a Count of waiting
 * items; items leave in the order they were sent.
 */
using System.Threading;
using System.Threading.Tasks.Dataflow;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Queues
{
    internal class RequestQueue<T> : IRequestQueue<T>
    {
        private readonly BufferBlock<T> _queue = new BufferBlock<T>();

        public async Task SendAsync(T data, CancellationToken cancellationToken)
        {
            await _queue.SendAsync(data, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A snapshot of items sent but not yet received; it can change as soon as it is read.
        /// </summary>
        public int Count => _queue.Count;

        public async Task<T> ReceiveAsync(CancellationToken cancellationToken)
        {
            return await _queue.ReceiveAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
