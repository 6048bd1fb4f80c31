/*
 * An async reply queue identified by a number, where OutputAvailableAsync lets a reader wait
 * before ReceiveAsync and every call takes a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface IReplyQueue<T> {
        int QueueNumber { get; }
        Task<bool> OutputAvailableAsync(CancellationToken cancellationToken);
        Task<T> ReceiveAsync(CancellationToken cancellationToken);
        Task SendAsync(T data, CancellationToken cancellationToken);
    }
}
