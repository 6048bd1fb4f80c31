/*
 * Pairs a command with the door states reported as new, and starts that list empty so a parser can
 * add to it.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class DoorStatesReply : IPanelReply
    {
        public DoorStatesReply(ICommand command)
        {
            Command = command;
            NewDoorStates = new List<DoorState>();
        }

        public ICommand Command { get; private set; }
        public List<DoorState> NewDoorStates { get; set; }

        public override string ToString()
        {
            // Prints only the command description followed by a trailing ", ". The door states are
            // left out.
            return string.Format("Command: {0}, ", Command.CommandDescription);
        }

    }
}
