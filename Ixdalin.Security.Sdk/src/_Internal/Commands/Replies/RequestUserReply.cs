/*
 * Reply carrying one panel user's record, the same set of fields that AddPanelUserCommand sends,
 * plus the command it answers. The authority-level list starts empty, and every other field is
 * filled through setters after construction.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class RequestUserReply : IPanelReply
    {
        public RequestUserReply(ICommand command)
        {
            Command = command;
            AreaAuthorityLevels = new List<AreaAuthorityLevel>();
        }

        public int UserNumber { get; set; }
        public string Name { get; set; }
        public string PinCode { get; set; }
        public Languages Languages { get; set; }
        public bool RfidSupervised { get; set; }
        public uint Rfid { get; set; }
        public IdCardTypes IdCardType { get; set; }
        public uint SiteCode { get; set; }
        public uint CardData { get; set; }
        public bool UserBasedRemoteAccess { get; set; }
        public List<AreaAuthorityLevel> AreaAuthorityLevels { get; set; }
        public ICommand Command { get; }
        /// <summary>
        /// UserGroup is declared last but belongs with the user fields; Command is the only
        /// read-only property.
        /// </summary>
        public int UserGroup { get; set; }
    }
}
