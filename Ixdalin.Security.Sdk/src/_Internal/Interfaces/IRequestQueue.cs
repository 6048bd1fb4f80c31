/*
 * An async request queue with cancellable send and receive, plus a count of the items it holds.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface IRequestQueue<T> {
        Task<T> ReceiveAsync(CancellationToken cancellationToken);
        Task SendAsync(T data, CancellationToken cancellationToken);
        int Count { get; }
    }
}
