/*
 * Holds a batch command together with the commands it gathers. The list starts empty and is filled
 * before sending, and only code in this assembly can replace Command.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class BatchCommandReply : IPanelReply
    {
        public ICommand Command { get; internal set; }

        public BatchCommandReply ( ICommand command )
        {
            Command = command;
            BatchedCommands = new List<ICommand>();
        }

        /// <summary>
        /// The list of commands to batch up and send
        /// </summary>
        public List<ICommand> BatchedCommands { get; set; }

        public override string ToString()
        {
            // Counts only the gathered commands, so an empty batch prints "Command count: 0".
            return string.Format ( "Command count: {0}", BatchedCommands.Count );
        }
    }
}
