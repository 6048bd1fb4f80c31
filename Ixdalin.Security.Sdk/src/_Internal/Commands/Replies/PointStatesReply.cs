/*
 * Reply holding the new point states for the command it answers; the list starts empty, and the
 * constructor is only reachable inside the assembly.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class PointStatesReply : IPanelReply
    {
        internal PointStatesReply(ICommand command)
        {
            Command = command;
            NewPointStates = new List<PointState>();
        }

        public ICommand Command { get; private set; }

        public List<PointState> NewPointStates { get; set; }
    }
}
