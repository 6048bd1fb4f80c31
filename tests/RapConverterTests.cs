/*
 * Tests RapConverter by feeding it a RAP certificate that has been serialized to JSON and
 * encrypted with StringCryptographer under RapKey, as an issued RAP would be. The profile from
 * ConvertToSdkConnectProfile is decrypted with Cryptographer under SdkProfileKey and read back as
 * ConnectData. RetrieveDealerInfo and RetrieveMetadata return objects that are checked field by
 * field. MakeRap gives a fully filled V2 RAP, and each test changes only the fields it is about
 * before encrypting, plus checks for unsupported versions and for bytes that are not a RAP.
 */
using System;
using System.Collections.Generic;
using Ixdalin.Core.Enumerations;
using Ixdalin.RemoteAccessProfileConverter;
using Ixdalin.RSC.Certificates;
using Ixdalin.RSC.CertificatesV2;
using Ixdalin.Security.Sdk.Interfaces;
using Newtonsoft.Json;
using Xunit;

namespace Ixdalin.Tests
{
    public class RapConverterTests
    {
        // The keys as the converter names them; the RAP issuer encrypts with the first.
        private const string RapKey = "<rap-decryption-key>";
        /// <summary>
        /// Used only to decrypt the profile the converter returns, never to build input.
        /// </summary>
        private const string SdkProfileKey = "<sdk-profile-encryption-key>";

        /// <summary>
        /// xUnit creates a new test class instance for each test, so each test gets its own
        /// converter.
        /// </summary>
        private readonly RapConverter _converter = new RapConverter(new Cryptographer());

        /// <summary>A V2 RAP whose validity window lies in the past, as every RAP of ours does.</summary>
        internal static SecurityCertificate MakeRap() => new SecurityCertificate
        {
            CertificateVersion = "V2",
            CertificateGuid = Guid.NewGuid(),
            CertificateType = "Remote",
            StartDate = new DateTime(2020, 1, 1),
            ExpirationDate = new DateTime(2021, 1, 1),
            PanelName = "Shop",
            ProductId = ProductIds.B9512G,
            NetworkConnection = new NetworkConnection
            {
                Allowed = true, PanelIpAddress = "127.0.0.1", PanelPort = 7700, TimeoutSeconds = 5,
                ConnectionPasscode = "net-pass", DataLockCode = "1234", EncryptionKey = "ek",
                Mode2ConnectionUser = Mode2ConnectionUsers.RemoteAutomationConnection
            },
            IntrusionCloudConnection = new IntrusionCloudConnection
            {
                Allowed = true, PanelCloudId = "cloud-1", PanelCloudToken = "token", OverrideUri = "http://127.0.0.1:1",
                ConnectionPasscode = "cloud-pass", Mode2ConnectionUser = Mode2ConnectionUsers.RemoteApplicationConnection
            },
            WylessConnection = new WylessConnection { Allowed = false, PanelIpAddress = "127.0.0.2", PanelPort = 7701, ConnectionPasscode = "cell-pass" },
            AuthorizedUsers = new List<AuthorizedUser> { new AuthorizedUser { UserIndex = 1, UserName = "Ann" }, new AuthorizedUser { UserIndex = 3, UserName = "Bob" } },
            DealerInfo = new DealerInfo { Name = "Dealer", PhoneNumber = "555", Address = "Street 1", Email = "d@example.com", Website = "example.com", ContactName = "Carl", LogoByteArray = new byte[] { 1, 2 } },
            AreaInfoList = new List<EntityInfo> { new EntityInfo { Number = 1, Text = "Front" } },
            DoorInfoList = new List<EntityInfo> { new EntityInfo { Number = 2, Text = "Gate" } },
            OutputInfoList = new List<EntityInfo> { new EntityInfo { Number = 3, Text = "Siren" } }
        };

        /// <summary>
        /// Mirrors how a RAP is issued: the certificate is serialized to JSON and encrypted under
        /// RapKey, giving bytes the converter can read.
        /// </summary>
        internal static byte[] Encrypt(SecurityCertificate rap) => new StringCryptographer(RapKey).Encrypt(JsonConvert.SerializeObject(rap));

        [Fact]
        public void ConvertToSdkConnectProfile_maps_the_rap_into_connect_data()
        {
            var rap = MakeRap();
            // A data lock code that is not a number, to show how the converter maps it.
            rap.NetworkConnection.DataLockCode = "not a number";

            var profile = _converter.ConvertToSdkConnectProfile(Encrypt(rap));

            // The returned profile is encrypted under a different key than its input, so it is
            // decrypted with SdkProfileKey before being read as ConnectData.
            var data = JsonConvert.DeserializeObject<ConnectData>(new Cryptographer().DecryptFromBytes(profile, SdkProfileKey));
            Assert.Equal(rap.CertificateGuid, data.CertificateGuid);
            Assert.Equal(rap.ExpirationDate, data.ExpirationDate);
            Assert.Equal(ProductIds.B9512G, data.ProductId);
            // The last element, 0, shows that the non-numeric data lock code set above becomes 0
            // instead of failing the conversion.
            Assert.Equal(("127.0.0.1", 7700, 5, "net-pass", "ek", 0), (data.NetworkInfo.PanelIpAddress, data.NetworkInfo.PanelPort, data.NetworkInfo.TimeoutSeconds, data.NetworkInfo.ConnectionPasscode, data.NetworkInfo.EncryptionKey, data.NetworkInfo.DataLockCode));
            Assert.Equal(("cloud-1", "token", "http://127.0.0.1:1", "cloud-pass"), (data.CloudInfo.PanelCloudId, data.CloudInfo.PanelCloudToken, data.CloudInfo.OverrideUri, data.CloudInfo.ConnectionPasscode));
            Assert.False(data.WylessInfo.Allowed);
            // The cell section is disallowed, yet its address and port are still copied into the
            // connect data.
            Assert.Equal(("127.0.0.2", 7701), (data.WylessInfo.PanelIpAddress, data.WylessInfo.PanelPort));
            // Authorized users keep their index, name and order, so the list reads "1:Ann",
            // "3:Bob".
            Assert.Equal(new[] { "1:Ann", "3:Bob" }, data.PanelUsers.ConvertAll(u => u.UserIndex + ":" + u.UserName));
            Assert.DoesNotContain("token", data.ToString()); // the connect data is logged: no secret in its text
        }

        [Fact]
        public void Numeric_data_lock_code_is_kept()
        {
            var data = JsonConvert.DeserializeObject<ConnectData>(new Cryptographer().DecryptFromBytes(_converter.ConvertToSdkConnectProfile(Encrypt(MakeRap())), SdkProfileKey));
            // A numeric data lock code such as "1234" is kept as the number 1234.
            Assert.Equal(1234, data.NetworkInfo.DataLockCode);
        }

        [Theory]
        [InlineData("v2")]
        [InlineData(null)]
        public void Other_versions_are_not_supported(string version)
        {
            var rap = MakeRap();
            // Lowercase "v2" is refused like null, so the version must match "V2" exactly, letter
            // case included.
            rap.CertificateVersion = version;
            var bytes = Encrypt(rap);

            // Each of the three entry points checks the version before doing anything else with
            // the RAP.
            Assert.Throws<NotSupportedException>(() => _converter.ConvertToSdkConnectProfile(bytes));
            Assert.Throws<NotSupportedException>(() => _converter.RetrieveDealerInfo(bytes));
            Assert.Throws<NotSupportedException>(() => _converter.RetrieveMetadata(bytes));
        }

        [Fact]
        public void Bytes_that_are_no_rap_are_refused()
        {
            // Sixteen arbitrary bytes that do not decrypt to a RAP.
            var bytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            Assert.Throws<InvalidOperationException>(() => _converter.ConvertToSdkConnectProfile(bytes));
            Assert.Throws<InvalidOperationException>(() => _converter.RetrieveMetadata(bytes));
        }

        [Fact]
        public void RetrieveDealerInfo_reads_every_field()
        {
            var dealer = _converter.RetrieveDealerInfo(Encrypt(MakeRap()));

            Assert.Equal(("Dealer", "555", "Street 1", "d@example.com", "example.com", "Carl"), (dealer.Name, dealer.PhoneNumber, dealer.Address, dealer.Email, dealer.Website, dealer.ContactName));
            // The logo bytes come through unchanged.
            Assert.Equal(new byte[] { 1, 2 }, dealer.LogoByteArray);
        }

        [Fact]
        public void RetrieveDealerInfo_without_dealer_section_fails()
        {
            var rap = MakeRap();
            // With no dealer section, RetrieveDealerInfo fails with InvalidOperationException
            // rather than returning an empty dealer.
            rap.DealerInfo = null;
            Assert.Throws<InvalidOperationException>(() => _converter.RetrieveDealerInfo(Encrypt(rap)));
        }

        [Fact]
        public void RetrieveMetadata_lists_texts_and_only_allowed_connections()
        {
            var rap = MakeRap();
            var metadata = _converter.RetrieveMetadata(Encrypt(rap));

            Assert.Equal(("Shop", ProductIds.B9512G, "Remote"), (metadata.PanelName, metadata.ProductId, metadata.CertificateType));
            Assert.Equal((rap.StartDate, rap.ExpirationDate), (metadata.StartDate, metadata.ExpirationDate));
            Assert.Equal("Front", Assert.Single(metadata.AreaText).Text);
            Assert.Equal(2, Assert.Single(metadata.DoorText).Number);
            Assert.Equal("Siren", Assert.Single(metadata.OutputText).Text);
            // PanelUserText is empty even though the RAP lists two authorized users.
            Assert.Empty(metadata.PanelUserText);
            // The cell section is disallowed, so only Network and IntrusionCloud are listed, in
            // that order.
            Assert.Equal(new[] { TransportTypes.Network, TransportTypes.IntrusionCloud }, metadata.EnabledConnections.Keys);
            Assert.Equal("127.0.0.1: 7700", metadata.EnabledConnections[TransportTypes.Network]);

            rap.IntrusionCloudConnection.Allowed = false;
            rap.NetworkConnection.Allowed = false;
            // Once both remaining sections are disallowed, no connection is listed at all.
            Assert.Empty(_converter.RetrieveMetadata(Encrypt(rap)).EnabledConnections);
        }
    }
}
