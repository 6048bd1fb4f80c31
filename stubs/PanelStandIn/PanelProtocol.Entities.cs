// Stand-in for a panel (a device), used by tests and the example: the door, output and set-clock
// commands.
using System;
using System.Linq;

namespace Ixdalin.StandIns
{
    public partial class PanelProtocol
    {
        partial void AddEntityCommands()
        {
            _standardCommands[0x11] = SetPanelTime;
            _standardCommands[0x2D] = SetDoorMode;
            _standardCommands[0x32] = SetOutputState;
        }

        /// <summary>
        /// 01 06 11 month day year-2000 hour minute: sets the panel's clock; answered with an ACK.
        /// </summary>
        private byte[] SetPanelTime(byte[] data)
        {
            State.Clock = new DateTime(2000 + data[2], data[0], data[1], data[3], data[4], 0);
            return new[] { Ack };
        }

        /// <summary>
        /// 01 03 2D door command: 0 no action, 1 cycle, 2 unlock, 3 end unlock, 4 secure, 5 end
        /// secure. A door the panel doesn't have is refused with DataOutOfRange.
        /// </summary>
        private byte[] SetDoorMode(byte[] data)
        {
            if (State.Doors.All(x => x.Number != data[0]))
            {
                return NakBody(DataOutOfRange);
            }

            switch (data[1])
            {
                case 1: State.DoorStatus[data[0]] = PanelState.DoorCycling; break;
                case 2: State.DoorStatus[data[0]] = PanelState.DoorUnlocked; break;
                case 4: State.DoorStatus[data[0]] = PanelState.DoorSecure; break;
                case 3:
                case 5: State.DoorStatus[data[0]] = PanelState.DoorLocked; break;
            }

            return new[] { Ack };
        }

        /// <summary>
        /// 01 03 32 output command (0 off, 1 on), or 01 04 32 outputHi outputLo command. An output
        /// the panel doesn't have is refused with DataOutOfRange.
        /// </summary>
        private byte[] SetOutputState(byte[] data)
        {
            var number = data.Length == 3 ? data[0] * 256 + data[1] : data[0];
            if (State.Outputs.All(x => x.Number != number))
            {
                return NakBody(DataOutOfRange);
            }

            if (data.Last() == 1) State.OutputsOn.Add(number);
            else State.OutputsOn.Remove(number);
            return new[] { Ack };
        }
    }
}
