/*
 * Wraps a command whose reply carries nothing beyond the command itself.
 */
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class CommandReply : IPanelReply
    {
        public CommandReply (ICommand command)
        {
            Command = command;
        }

        public ICommand Command { get; set; }
    }
}
