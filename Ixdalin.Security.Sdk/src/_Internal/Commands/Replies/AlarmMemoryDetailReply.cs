/*
 * Pairs a command with the alarm memory details read for it, and starts the detail list empty so
 * that a parser can add entries straight away.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class AlarmMemoryDetailReply : IPanelReply
    {
        public AlarmMemoryDetailReply ( ICommand command )
        {
            Command = command;
            AlarmEventDetails = new List<AlarmMemoryDetail>();
        }

        public ICommand Command { get; }

        public List<AlarmMemoryDetail> AlarmEventDetails { get; set; }
    }
}
