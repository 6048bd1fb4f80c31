// Stand-in for a panel (a device), used by tests and the example: the state of doors and outputs
// that the door and output commands change.
using System.Collections.Generic;

namespace Ixdalin.StandIns
{
    public partial class PanelState
    {
        // Door status bits as a panel reports them (the SDK's door-mode decoder reads these).
        public const byte DoorLocked = 0x00, DoorCycling = 0x02, DoorSecure = 0x40, DoorUnlocked = 0x80;

        /// <summary>
        /// Door number → its status; a door not listed is locked.
        /// </summary>
        public Dictionary<int, byte> DoorStatus { get; } = new Dictionary<int, byte>();

        public HashSet<int> OutputsOn { get; } = new HashSet<int>();
    }
}
