/*
 * Builds the transport for a connection request after checking that the certificate data allows
 * that transport type. Network gives a TcpTlsTransportProvider built from NetworkInfo, and
 * IntrusionCloud gives a CbsTransportProvider built from CloudInfo.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.TransportProvider
{
    public class TransportProviderFactory : ITransportProviderFactory
    {
        public ITransportProvider Make(TransportTypes transportType, ConnectData connectData)
        {
            if (!ConnectionTypeAllowed(transportType, connectData))
            {
                throw new ConnectionFailedException(ActionResults.CsmCertNotEnabled, 
                    $"{transportType} is not allowed with this certificate");
            }

            switch (transportType)
            {
                case TransportTypes.Network:
                    NetworkInfo networkInfo = connectData.NetworkInfo;
                    return new TcpTlsTransportProvider(networkInfo.PanelIpAddress, networkInfo.PanelPort, networkInfo.TimeoutSeconds);
                case TransportTypes.IntrusionCloud:
                    CloudInfo cloudInfo = connectData.CloudInfo;
                    return new CbsTransportProvider(cloudInfo.PanelCloudId, cloudInfo.PanelCloudToken, cloudInfo.OverrideUri);
                default:
                    // Cell ends up here: it can pass the allowed check but has no provider, so an
                    // allowed Cell request fails with FailedNoTransport, while a disallowed one
                    // fails earlier with CsmCertNotEnabled.
                    throw new ConnectionFailedException(ActionResults.FailedNoTransport, $"{transportType} is not supported at this time");
            }
        }
        private bool ConnectionTypeAllowed(TransportTypes transportType, ConnectData connectData)
        {
            // Any type not listed below stays false, so it is refused as not allowed before Make
            // reaches its default case.
            var isAllowed = false;
            switch (transportType)
            {
                case TransportTypes.IntrusionCloud:
                    isAllowed = connectData.CloudInfo.Allowed;
                    break;
                case TransportTypes.Network:
                    isAllowed = connectData.NetworkInfo.Allowed;
                    break;
                case TransportTypes.Cell:
                    isAllowed = connectData.WylessInfo.Allowed;
                    break;
            }

            return isAllowed;
        }
    }
}
