// Stand-in for a panel (a device), used by tests and the example: the in-memory panel that
// commands change and queries read.
using System;
using System.Collections.Generic;
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;
using Ixdalin.FeatureBits;

namespace Ixdalin.StandIns
{
    public partial class PanelState
    {
        public ProductIds Product { get; set; } = ProductIds.B9512G;
        public IxdalinVersion RpsProtocolVersion { get; set; } = new IxdalinVersion(5, 46, 0);
        public IxdalinVersion AutomationProtocolVersion { get; set; } = new IxdalinVersion(5, 46, 0);
        public IxdalinVersion ExecuteProtocolVersion { get; set; } = new IxdalinVersion(5, 46, 0);
        public string Name { get; set; } = "Stand-in panel";

        /// <summary>
        /// The passcode a connection user logs in with (the same for every connection user).
        /// </summary>
        public string Passcode { get; set; } = "StandIn-2580";

        /// <summary>
        /// Busy flags reported by WhatAreYou: a connection of that kind is already in use.
        /// </summary>
        public bool BusyWithRps { get; set; }
        public bool BusyWithAutomation { get; set; }
        public bool BusyWithApplication { get; set; }

        /// <summary>
        /// The WhatAreYou formats the panel answers: 2 (identity) and 7 (panel characteristics);
        /// any other is refused with UnsupportedFormatVersion.
        /// </summary>
        public HashSet<int> WhatAreYouFormats { get; } = new HashSet<int> { 2, 7 };

        /// <summary>
        /// Panel characteristics (WhatAreYou format 7): the formats each command supports, and the
        /// features and panel-initiated events the panel has. The defaults are those the SDK assumes
        /// for a panel with automation protocol 5.46.
        /// </summary>
        public Dictionary<CommandCodes, int[]> CommandFormats { get; } = new Dictionary<CommandCodes, int[]>
        {
            [CommandCodes.RequestSubscriptions] = new[] { 6 },
            [CommandCodes.AREX_COMMAND_REGISTER_FOR_INDICATIONS] = new[] { 1, 2 }
        };
        public HashSet<FeatureCodes> Features { get; } = new HashSet<FeatureCodes> { FeatureCodes.PanelTypeB5512, FeatureCodes.PanelType421O };
        public HashSet<PieCodes> Pies { get; } = new HashSet<PieCodes> { PieCodes.Points8000Full };

        public List<Area> Areas { get; } = new List<Area>();
        public List<Camera> Cameras { get; } = new List<Camera>();
        public List<Point> Points { get; } = new List<Point>();
        public List<Door> Doors { get; } = new List<Door>();
        public List<Output> Outputs { get; } = new List<Output>();
        public List<PanelUser> Users { get; } = new List<PanelUser>();

        /// <summary>
        /// The panel's clock runs on from whatever it was last set to.
        /// </summary>
        private TimeSpan _clockOffset;
        public DateTime Clock
        {
            get => DateTime.Now + _clockOffset;
            set => _clockOffset = value - DateTime.Now;
        }

        // What happened, for tests to read (lock the state while reading during a session).

        /// <summary>
        /// The code of every command received, in order; the commands of a batch each count.
        /// </summary>
        public List<byte> ReceivedCommands { get; } = new List<byte>();

        /// <summary>
        /// The connection user of the last accepted login; null before it and after a terminate.
        /// </summary>
        public Mode2ConnectionUsers? LoggedInAs { get; set; }
        public bool LoggedIn => LoggedInAs != null;
        public int RefusedLogins { get; set; }
        public bool SessionTerminated { get; set; }

        /// <summary>
        /// A small panel: two areas with two points each, a door, two outputs, two users and no
        /// cameras.
        /// </summary>
        public static PanelState MakeDefault()
        {
            var state = new PanelState();
            state.Areas.Add(new Area { Number = 1, Text = "Area 1" });
            state.Areas.Add(new Area { Number = 2, Text = "Area 2" });
            state.Points.Add(new Point { Number = 1, Area = 1, Text = "Front door" });
            state.Points.Add(new Point { Number = 2, Area = 1, Text = "Hall motion" });
            state.Points.Add(new Point { Number = 3, Area = 2, Text = "Back door" });
            state.Points.Add(new Point { Number = 4, Area = 2, Text = "Store motion" });
            state.Doors.Add(new Door { Number = 1, Text = "Main door" });
            state.Outputs.Add(new Output { Number = 1, Text = "Siren" });
            state.Outputs.Add(new Output { Number = 2, Text = "Light" });
            state.Users.Add(new PanelUser { Number = 0, Name = "Installer", Passcode = "123", AuthorityLevel = 1 });
            state.Users.Add(new PanelUser { Number = 1, Name = "User 1", Passcode = "2580", AuthorityLevel = 2 });
            return state;
        }
    }

    public class Area
    {
        public int Number { get; set; }
        public string Text { get; set; }
    }

    public partial class Camera
    {
        public int Number { get; set; }
        public string Text { get; set; }
    }

    public class Point
    {
        public int Number { get; set; }
        public int Area { get; set; }
        public string Text { get; set; }
    }

    public class Door
    {
        public int Number { get; set; }
        public string Text { get; set; }
    }

    public class Output
    {
        public int Number { get; set; }
        public string Text { get; set; }
    }

    public partial class PanelUser
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public string Passcode { get; set; }
        public int AuthorityLevel { get; set; }
    }
}
