/*
 * Pairs a command with the area states that a reply reports as new. The list starts empty, and
 * ToString summarises the command's result together with the numbers of those areas.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    /// <summary>
    /// The responses from the panel when <see cref="ICommand"/> is sent
    /// </summary>
    internal class AreaStatesReply : IPanelReply
    {
        public AreaStatesReply ( ICommand command )
        {
            Command = command;
            NewAreaStates = new List<AreaState>();
        }

        public ICommand Command { get; private set; }

        public List<AreaState> NewAreaStates { get; set; }

        public override string ToString()
        {
            // Joins the area numbers with commas. For example, a successful reply carrying areas 1
            // and 3 prints "Command results: Success, Areas with new states: 1,3". A null
            // ActionResult prints as an empty string.
            return string.Format ( "Command results: {0}, Areas with new states: {1}", Command.ActionResult, string.Join ( ",", NewAreaStates.Select ( x => x.AreaNumber ) ) );
        }
    }
}
