namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Interface for a transport provider factory.
    /// </summary>
    public interface ITransportProviderFactory
    {
        /// <summary>
        /// Makes the specified transport type.
        /// </summary>
        /// <param name="transportType">Type of the transport.</param>
        /// <param name="connectData">The information necessary to make a connection to the Intrusion panel</param>
        /// <returns>Connection for the type.</returns>
        ITransportProvider Make(TransportTypes transportType, ConnectData connectData);
    }
}
