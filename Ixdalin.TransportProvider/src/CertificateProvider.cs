/*
 * Supplies the CA certificate bytes stored as the incloudcert project resource.
 */
using Ixdalin.TransportProvider.Properties;

namespace Ixdalin.TransportProvider
{

    public class CertificateProvider : ICertificateProvider
    {
        public byte[] GetCbsCertificate()
        {
            return Resources.incloudcert;
        }
    }
}
