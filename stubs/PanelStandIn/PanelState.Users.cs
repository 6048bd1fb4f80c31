// Stand-in for a panel (a device), used by tests and the example: what the in-memory panel keeps
// of its users beyond number, name, passcode and authority level.
using System.Collections.Generic;

namespace Ixdalin.StandIns
{
    public partial class PanelState
    {
        /// <summary>
        /// The areas a user has an authority level for: the product's area count (8 for the
        /// B9512G). The user frames carry one level per area.
        /// </summary>
        public int UserAuthorityAreas { get; set; } = 8;
    }

    public partial class PanelUser
    {
        public int Group { get; set; }

        /// <summary>
        /// Area → authority level; an area not in here has the user's AuthorityLevel.
        /// </summary>
        public Dictionary<int, int> AreaAuthorityLevels { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Card and access details, 13 bytes as the user-info frames carry them: language, RFID
        /// supervised, RFID (4, big-endian), card type, site code (3), card data (2), user-based
        /// remote access.
        /// </summary>
        public byte[] Info { get; set; } = new byte[13];
    }
}
