using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Commands.Replies
{
    internal class OutputStateReply : IPanelReply
    {
        /// <summary>
        /// Both lists start null until the reply is decoded.
        /// </summary>
        internal OutputStateReply(ICommand command)
        {
            Command = command;
        }

        /// <summary>
        /// Gets or sets the list of Newly Updated configured <see cref="OutputState"/> 
        /// </summary>
        public List<OutputState> NewOutputStates { get; set; }

        /// <summary>
        /// Gets or sets the numbers of the configured outputs.
        /// </summary>
        public List<int> NewConfiguredOutputs { get; set; }

        /// <summary>
        /// The command that the reply is for
        /// </summary>
        public ICommand Command { get; set; }

        public override string ToString()
        {
            // The list prints its type name here, not its contents.
            return string.Format("NewOutputStates: {0}, Command: {1}", NewOutputStates, Command);
        }
    }
}
