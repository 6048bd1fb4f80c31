/*
 * Holds one user's language, remote access flag and card details: the card type, RFID value, site
 * code and card data.
 */
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class UserInfo
    {
        public int UserNumber { get; set; }

        public Languages Languages { get; set; }

        public bool RfidSupervised { get; set; }

        public uint Rfid { get; set; }

        public IdCardTypes IdCardType { get; set; }

        public bool UserBasedRemoteAccess { get; set; }

        public uint SiteCode { get; set; }

        public uint CardData { get; set; }
    }
}
