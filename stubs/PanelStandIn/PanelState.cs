// Stand-in for a panel (a device), used by tests and the example: the in-memory panel that
// commands change and queries read.
using System;
using System.Collections.Generic;
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;

namespace Ixdalin.StandIns
{
    public class PanelState
    {
        public ProductIds Product { get; set; } = ProductIds.B9512G;
        public IxdalinVersion RpsProtocolVersion { get; set; } = new IxdalinVersion(5, 46, 0);
        public IxdalinVersion AutomationProtocolVersion { get; set; } = new IxdalinVersion(5, 46, 0);
        public IxdalinVersion ExecuteProtocolVersion { get; set; } = new IxdalinVersion(5, 46, 0);
        public string Name { get; set; } = "Stand-in panel";

        public List<Area> Areas { get; } = new List<Area>();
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

        /// <summary>
        /// A small panel: two areas with two points each, a door, two outputs and two users.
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

    public class PanelUser
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public string Passcode { get; set; }
        public int AuthorityLevel { get; set; }
    }
}
