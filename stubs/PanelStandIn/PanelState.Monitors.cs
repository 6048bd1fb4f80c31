// Stand-in for a panel (a device), used by tests and the example: what the status, text and
// authority-level queries of the session's monitors read beyond the areas, points, doors,
// outputs and users the other parts keep. A test changes these to have the next poll see it.
using System;
using System.Collections.Generic;
using Ixdalin.Core;

namespace Ixdalin.StandIns
{
    public partial class PanelState
    {
        // Panel status (01 01 20).
        public IxdalinVersion FirmwareVersion { get; set; } = new IxdalinVersion(3, 10, 0);
        public bool AcFailed { get; set; }
        public bool BatteryLow { get; set; }
        public bool BatteryMissing { get; set; }
        public bool EventLogOverThreshold { get; set; }
        public bool EventLogOverflow { get; set; }

        /// <summary>
        /// Authority level (1 to 15) → its 11 permission bytes, bit 1 the top bit of each byte, as
        /// the authority-level query answers them; a level not listed grants nothing.
        /// </summary>
        public Dictionary<int, byte[]> AuthorityLevelMaps { get; } = new Dictionary<int, byte[]>();

        /// <summary>
        /// Command code → the reply body (response type, then data) the panel gives in place of
        /// its own answer, e.g. a NAK or a reply too short to read.
        /// </summary>
        public Dictionary<byte, byte[]> Answers { get; } = new Dictionary<byte, byte[]>();

        /// <summary>
        /// Standard command code → how long the panel holds its next answer to that command (once),
        /// and the answers to the frames behind it meanwhile, as a busy panel does.
        /// </summary>
        public Dictionary<byte, TimeSpan> AnswerDelays { get; } = new Dictionary<byte, TimeSpan>();
    }

    public partial class Camera
    {
        /// <summary>
        /// Where the camera's pictures are fetched: its host and port, and the user name and
        /// password they are fetched with (none when empty).
        /// </summary>
        public string Host { get; set; } = "";
        public int Port { get; set; } = 80;
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
    }
}
