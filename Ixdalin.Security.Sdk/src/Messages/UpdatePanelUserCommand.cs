/*
 * Mutable command carrying a full set of user details to write: number, name, PIN, group,
 * language, RFID and card fields, remote-access flag and per-area authority levels. Only the
 * session id and an empty authority list are set at construction. Other fields keep their defaults
 * until assigned.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class UpdatePanelUserCommand : PanelMessageBase
    {
        public UpdatePanelUserCommand(int sessionId) : base(sessionId)
        {
            // An empty list here means callers append levels without first creating the
            // collection.
            AreaAuthorityLevels = new List<AreaAuthorityLevel>();
        }

        public int UserNumber { get; set; }

        public string Name { get; set; }

        public string PinCode { get; set; }

        public int UserGroup { get; set; }

        public Languages Languages { get; set; }

        public bool RfidSupervised { get; set; }

        public uint Rfid { get; set; }

        public IdCardTypes IdCardType { get; set; }

        public uint SiteCode { get; set; }

        public uint CardData { get; set; }

        public bool UserBasedRemoteAccess { get; set; }

        public List<AreaAuthorityLevel> AreaAuthorityLevels { get; set; }
    }
}
