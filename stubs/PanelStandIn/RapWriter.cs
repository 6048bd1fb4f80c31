// Stand-in for a panel (a device), used by the example: writes a remote access profile (RAP) for
// the panel stand-in, as the tool that issues RAPs would: a V2 certificate as JSON, encrypted
// with the RAP key. Its validity window lies in the past, as that of every RAP made here.
using System;
using System.IO;
using System.Linq;
using Ixdalin.Core.Enumerations;
using Ixdalin.RSC.Certificates;
using Ixdalin.RSC.CertificatesV2;
using Newtonsoft.Json;

namespace Ixdalin.StandIns
{
    public static class RapWriter
    {
        /// <summary>
        /// The key as the RAP converter names it.
        /// </summary>
        private const string RapKey = "<rap-decryption-key>";

        public static SecurityCertificate MakeRap(PanelState state, int port) => new SecurityCertificate
        {
            CertificateVersion = "V2",
            CertificateGuid = Guid.NewGuid(),
            CertificateType = "Remote",
            StartDate = new DateTime(2020, 1, 1),
            ExpirationDate = new DateTime(2021, 1, 1),
            PanelName = state.Name,
            ProductId = state.Product,
            NetworkConnection = new NetworkConnection
            {
                Allowed = true,
                PanelIpAddress = "127.0.0.1",
                PanelPort = port,
                TimeoutSeconds = 15,
                ConnectionPasscode = state.Passcode,
                Mode2ConnectionUser = Mode2ConnectionUsers.RemoteAutomationConnection
            },
            IntrusionCloudConnection = new IntrusionCloudConnection { Allowed = false },
            WylessConnection = new WylessConnection { Allowed = false },
            AuthorizedUsers = state.Users.Select(x => new AuthorizedUser { UserIndex = x.Number, UserName = x.Name }).ToList(),
            DealerInfo = new DealerInfo
            {
                Name = "Stand-in dealer",
                PhoneNumber = "555 0100",
                Address = "1 Test Street",
                Email = "dealer@example.com",
                Website = "example.com",
                ContactName = "Stand-in contact",
                LogoByteArray = new byte[0]
            },
            AreaInfoList = state.Areas.Select(x => new EntityInfo { Number = x.Number, Text = x.Text }).ToList(),
            DoorInfoList = state.Doors.Select(x => new EntityInfo { Number = x.Number, Text = x.Text }).ToList(),
            OutputInfoList = state.Outputs.Select(x => new EntityInfo { Number = x.Number, Text = x.Text }).ToList()
        };

        public static byte[] Encrypt(SecurityCertificate rap) =>
            new StringCryptographer(RapKey).Encrypt(JsonConvert.SerializeObject(rap));

        public static void Write(PanelState state, int port, string path) =>
            File.WriteAllBytes(path, Encrypt(MakeRap(state, port)));
    }
}
