/*
 * Carries the settings for adding one panel user: number, name, group, PIN, language, RFID and
 * card fields, the remote access flag and per-area authority levels. It has no behaviour of its
 * own.
 */
using System.Collections.Generic;

using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
    internal class AddPanelUserOperation
    {
        public int UserNumber { get; set; }
        public string Name { get; set; }
        public int UserGroup { get; set; }
        public string PinCode { get; set; }
        public Languages Languages { get; set; }
        public bool RfidSupervised { get; set; }
        public uint Rfid { get; set; }
        public IdCardTypes IdCardType { get; set; }
        public uint SiteCode { get; set; }
        public uint CardData { get; set; }
        public bool UserBasedRemoteAccess { get; set; }

        /// <summary>
        /// With no initializer, this list is null until a caller assigns it.
        /// </summary>
        public List<AreaAuthorityLevel> AreaAuthorityLevels { get; set; }
    }
}
