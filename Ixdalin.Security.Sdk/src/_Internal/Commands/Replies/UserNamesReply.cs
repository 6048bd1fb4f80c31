/*
 * Reply holding a list of user summaries for the command it answers; the constructor starts the
 * list empty, and the Command reference cannot be reassigned.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class UserNamesReply : IPanelReply
    {
        public UserNamesReply(ICommand command)
        {
            Command = command;
            UserSummaries = new List<UserSummary>();
        }

        public ICommand Command { get; }

        public List<UserSummary> UserSummaries { get; set; }
    }
}
