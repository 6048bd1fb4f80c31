/*
 * Reply that holds only the command it answers and carries no data of its own.
 */
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class PanelIdentityByteReply : IPanelReply
    {
        public PanelIdentityByteReply(ICommand command) => Command = command;

        public ICommand Command { get; }
    }
}
