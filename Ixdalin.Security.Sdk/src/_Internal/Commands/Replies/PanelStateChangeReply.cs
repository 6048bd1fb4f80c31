/*
 * Reply to a command holding the panel state before and after a change; both states are assigned
 * through public setters after construction.
 */
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class PanelStateChangeReply : IPanelReply
    {
        public PanelStateChangeReply(ICommand command) => Command = command;

        public ICommand Command { get; private set; }

        public PanelState PreviousPanelState { get; set; }
        public PanelState NewPanelState { get; set; }
    }
}
