using System;
using System.Globalization;
using System.Linq;
using Ixdalin.Core.Enumerations;
using Ixdalin.RSC.Certificates;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.TransportProvider;
using Xunit;

namespace Ixdalin.Tests
{
    public class PartsTests
    {
        [Fact]
        public void StringCryptographer_round_trip_and_its_null_rules()
        {
            var cryptographer = new StringCryptographer("some-salt");

            Assert.Equal("secret text", cryptographer.Decrypt(cryptographer.Encrypt("secret text")));
            // Encrypt refuses an empty string as well as null, both with ArgumentNullException,
            // while Decrypt of null returns an empty string instead of throwing.
            Assert.Throws<ArgumentNullException>(() => cryptographer.Encrypt(""));
            Assert.Throws<ArgumentNullException>(() => cryptographer.Encrypt(null));
            Assert.Equal(string.Empty, cryptographer.Decrypt(null));
            Assert.Throws<ArgumentNullException>(() => new StringCryptographer(null));
        }

        /// <summary>
        /// The caller picks which of the three transports are allowed. Each section carries its own
        /// passcode ("n", "c", "w"), so the lookups below can tell which section was read.
        /// </summary>
        private static ConnectData Data(bool network, bool cloud, bool cell) => new ConnectData
        {
            NetworkInfo = new NetworkInfo { Allowed = network, PanelIpAddress = " 127.0.0.1 ", PanelPort = 1, TimeoutSeconds = 1, ConnectionPasscode = "n", Mode2ConnectionUser = Mode2ConnectionUsers.RemoteAutomationConnection },
            CloudInfo = new CloudInfo { Allowed = cloud, PanelCloudId = "id", PanelCloudToken = "t", OverrideUri = "http://127.0.0.1:1", ConnectionPasscode = "c", Mode2ConnectionUser = Mode2ConnectionUsers.RemoteApplicationConnection },
            WylessInfo = new WylessInfo { Allowed = cell, ConnectionPasscode = "w" }
        };

        [Fact]
        public void TransportProviderFactory_makes_the_allowed_provider_and_refuses_the_rest()
        {
            var factory = new TransportProviderFactory();

            // With only its own section allowed, Network yields a TcpTlsTransportProvider and
            // IntrusionCloud a CbsTransportProvider.
            Assert.IsType<TcpTlsTransportProvider>(factory.Make(TransportTypes.Network, Data(true, false, false)));
            Assert.IsType<CbsTransportProvider>(factory.Make(TransportTypes.IntrusionCloud, Data(false, true, false)));
            // IntrusionCloud with the cloud section disallowed fails with CsmCertNotEnabled even
            // though network and cell are allowed.
            Assert.Equal(ActionResults.CsmCertNotEnabled, Assert.Throws<ConnectionFailedException>(() => factory.Make(TransportTypes.IntrusionCloud, Data(true, false, true))).ActionResult);
            // Cell fails with FailedNoTransport even though the cell section is allowed.
            Assert.Equal(ActionResults.FailedNoTransport, Assert.Throws<ConnectionFailedException>(() => factory.Make(TransportTypes.Cell, Data(false, false, true))).ActionResult);
        }

        [Fact]
        public void ConnectData_gives_user_and_passcode_per_transport()
        {
            var data = Data(true, true, true);

            Assert.Equal((Mode2ConnectionUsers.RemoteAutomationConnection, "n"), (data.GetConnectionUserForTransport(TransportTypes.Network).Value, data.GetConnectionUserPasswordForTransport(TransportTypes.Network)));
            Assert.Equal((Mode2ConnectionUsers.RemoteApplicationConnection, "c"), (data.GetConnectionUserForTransport(TransportTypes.IntrusionCloud).Value, data.GetConnectionUserPasswordForTransport(TransportTypes.IntrusionCloud)));
            // The cell section has no connection user, so the lookup gives null while the passcode
            // "w" is still returned.
            Assert.Equal((null, "w"), (data.GetConnectionUserForTransport(TransportTypes.Cell), data.GetConnectionUserPasswordForTransport(TransportTypes.Cell)));
            // A transport value outside the enumeration gives a null passcode instead of an
            // exception.
            Assert.Null(data.GetConnectionUserPasswordForTransport((TransportTypes)9));
        }

        [Fact]
        public void ResourceHelper_finds_the_embedded_certificates()
        {
            Assert.NotNull(ResourceHelper.ReadPemIntoCert("Ixdalin.TransportProvider.Resources.ca.IxdalinSecurity.crt.pem"));
            Assert.NotNull(ResourceHelper.ReadPemIntoCert("Ixdalin.TransportProvider.Resources.cacert2024.pem"));
            // A missing resource name gives null rather than throwing.
            Assert.Null(ResourceHelper.ReadPemIntoCert("Ixdalin.TransportProvider.Resources.missing.pem"));

            var names = ResourceHelper.GetResourceNames(typeof(TransportProviderFactory).Assembly, CultureInfo.InvariantCulture);
            // Names are sorted ordinally because their order from the assembly is not fixed. Dots
            // become underscores and the ".pem" ending is dropped, so "cacert2024.pem" is listed
            // as "cacert2024".
            Assert.Equal(new[] { "ca_IxdalinSecurity_crt", "cacert2024", "incloudcert", "test" }, names.OrderBy(n => n, StringComparer.Ordinal));
            Assert.NotEmpty(new CertificateProvider().GetCbsCertificate());
        }
    }
}
