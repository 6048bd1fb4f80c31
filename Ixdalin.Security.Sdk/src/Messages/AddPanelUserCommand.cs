/*
 * Command object holding the fields needed to add a user to the panel: identity, PIN, user group,
 * language, card and RFID data, a remote-access flag and per-area authority levels.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class AddPanelUserCommand : PanelMessageBase
    {
        /// <summary>
        ///     Optional, leave 0 to add at next available FreeUserId.
        /// </summary>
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

        public AddPanelUserCommand(int sessionId)
            : base(sessionId)
        {
            // Starts the authority-level list empty rather than null, so callers can add entries
            // directly after construction.
            AreaAuthorityLevels = new List<AreaAuthorityLevel>();
        }
    }
}
