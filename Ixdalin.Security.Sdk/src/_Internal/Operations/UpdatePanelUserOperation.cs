/*
 * A plain data holder whose settable properties describe one panel user's identity, credentials,
 * card details and per-area authority levels. It has no logic or validation, so any checks fall to
 * the code that consumes it.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class UpdatePanelUserOperation
    {
        public int UserNumber { get; set; }

        public string Name { get; set; }

        public string PinCode { get; set; }

        public int UserGroup { get; set; }

        public Languages Languages { get; set; }

        public bool RfidSupervised { get; set; }

        public uint Rfid { get; set; }

        public Sdk.Enumerations.IdCardTypes IdCardType { get; set; }

        public uint SiteCode { get; set; }

        public uint CardData { get; set; }

        public bool UserBasedRemoteAccess { get; set; }

        public List<AreaAuthorityLevel> AreaAuthorityLevels { get; set; }
    }
}
