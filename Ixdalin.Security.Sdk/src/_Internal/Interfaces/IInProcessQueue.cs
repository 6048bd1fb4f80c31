/*
 * Asynchronous queue used within the process: senders add items and receivers await the next one,
 * both cancellable by token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Security.Sdk._Internal.Interfaces
{
    internal interface IInProcessQueue<T>
    {
        Task<T> ReceiveAsync(CancellationToken cancellationToken);
        Task SendAsync(T data, CancellationToken cancellationToken);
        int Count { get; }
        void Clear();
    }
}
