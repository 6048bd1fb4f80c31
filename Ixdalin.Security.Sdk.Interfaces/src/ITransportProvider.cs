using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Interface for a transport provider
    /// </summary>
    public interface ITransportProvider : IDisposable
    {
        /// <summary>
        /// Writes the specified data to the appliance asynchronously.
        /// </summary>
        /// <param name="request">data</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns>
        /// Task
        /// </returns>
        Task WriteAsync(byte[] request, CancellationToken cancellationToken);

        /// <summary>
        /// Reads the response from the appliance asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Task
        /// </returns>
        Task<byte[]> ReadAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Connect to the appliance asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Task
        /// </returns>
        Task ConnectAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Fires this event when connection with panel is lost.
        /// </summary>
        event Action  ConnectionLost; 
    }
}
