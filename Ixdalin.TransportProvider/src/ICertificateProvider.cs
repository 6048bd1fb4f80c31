/*
 * Source of the CA certificate bytes that CbsTransportProvider uses to validate servers.
 */
namespace Ixdalin.TransportProvider
{
    public interface ICertificateProvider
    {
        byte[] GetCbsCertificate();
    }
}
