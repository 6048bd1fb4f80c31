/*
 * Connects using tokens from a cancellation token factory, returns an action result, and
 * disconnects synchronously.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface ITransport {
        Task<ActionResults> ConnectAsync(ICancellationTokenFactory cancellationTokenFactory);
        void Disconnect();
    }
}
