/*
 * Panel command that applies one DoorCommands value to a door number. ToString prints both, for
 * example "DoorNumber: 2, DoorCommand: " followed by the command name.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk.Messages
{
    public class SetDoorModeCommand : PanelMessageBase
    {
        public int DoorNumber { get; set; }
        public DoorCommands DoorCommand { get; set; }

        public SetDoorModeCommand(int sessionId, int doorNumber, DoorCommands doorCommand) : base(sessionId)
        {
            DoorNumber = doorNumber;
            DoorCommand = doorCommand;
        }

        public override string ToString()
        {
            return $"DoorNumber: {DoorNumber}, DoorCommand: {DoorCommand}";
        }
    }
}
