// Stand-in for a panel (a device), used by tests and the example: the state of areas and points
// that the area commands (arming, bells, sensors, watch mode, report) and the bypass commands
// change.
using System.Collections.Generic;

namespace Ixdalin.StandIns
{
    public partial class PanelState
    {
        // Area arming states as a panel reports them.
        public const byte PartOnInstant = 0x02, Disarmed = 0x04, AllOnExitDelay = 0x07,
            PartOnExitDelay = 0x08, AllOnInstant = 0x09;

        /// <summary>
        /// Area number → its arming state; an area not listed is disarmed.
        /// </summary>
        public Dictionary<int, byte> AreaArming { get; } = new Dictionary<int, byte>();

        /// <summary>
        /// Faulted points keep their area from a plain arm unless bypassed; a forced arm arms it.
        /// </summary>
        public HashSet<int> FaultedPoints { get; } = new HashSet<int>();
        public HashSet<int> BypassedPoints { get; } = new HashSet<int>();

        public HashSet<int> AreasWithBellsOn { get; } = new HashSet<int>();
        public HashSet<int> AreasInWatchMode { get; } = new HashSet<int>();

        /// <summary>
        /// Area number → how many times its sensors were reset.
        /// </summary>
        public Dictionary<int, int> SensorResets { get; } = new Dictionary<int, int>();

        /// <summary>
        /// The reports sent, in order: 0x00 a test report, 0x01 a status report.
        /// </summary>
        public List<byte> ReportsSent { get; } = new List<byte>();
    }
}
