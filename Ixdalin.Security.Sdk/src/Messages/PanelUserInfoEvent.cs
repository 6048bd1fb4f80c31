/*
 * Mutable panel message holding one user's details: number, name, PIN, group, language, RFID and
 * card fields, a remote-access flag and per-area authority levels. The constructor sets only the
 * session id and an empty authority list. Every other property keeps its default until assigned.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class PanelUserInfoEvent : PanelMessageBase
    {
        public PanelUserInfoEvent(int sessionId) : base(sessionId)
        {
            // Starting with an empty list lets callers add entries without a null check first.
            AreaAuthorityLevels = new List<AreaAuthorityLevel>();
        }

        public int UserNumber { get; set; }

        public string Name { get; set; }

        public string PinCode { get; set; }

        public int UserGroup { get; set; }

        public Languages Languages { get; set; }

        public bool RfidSupervised { get; set; }

        public uint Rfid { get; set; }

        public uint SiteCode { get; set; }

        public uint CardData { get; set; }

        public IdCardTypes IdCardType { get; set; }

        public bool UserBasedRemoteAccess { get; set; }

        public List<AreaAuthorityLevel> AreaAuthorityLevels { get; set; }
    }
}
