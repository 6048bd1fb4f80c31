/*
 * Pairs a command with the single authority level read for it, and leaves the level null until a
 * parser sets it.
 */
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class AuthorityLevelReply : IPanelReply
    {
        public AuthorityLevelReply ( ICommand command )
        {
            Command = command;
        }

        public ICommand Command { get; private set; }
        public AuthorityLevel AuthorityLevel { get; set; }
    }
}
