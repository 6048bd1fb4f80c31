/*
 * Command telling the panel to apply one output command to one numbered output.
 */
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class ControlOutputCommand : PanelMessageBase
    {
        public int OutputNumber { get; set; }
        public OutputCommands OutputCommand { get; set; }

        public ControlOutputCommand(int sessionId, int outputNumber, OutputCommands outputCommand) : base(sessionId)
        {
            OutputNumber = outputNumber;
            OutputCommand = outputCommand;
        }

        /// <summary>
        /// For output 4 the text reads "OutputNumber: 4, OutputCommand: " followed by the command's
        /// enum name.
        /// </summary>
        public override string ToString()
            => $"OutputNumber: {OutputNumber}, OutputCommand: {OutputCommand}";
    }
}
