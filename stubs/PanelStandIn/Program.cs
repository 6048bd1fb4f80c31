// Stand-in for a panel (a device), used by tests and the example: run alone it serves the default
// in-memory panel over TLS on 127.0.0.1 until stopped, can write a RAP for itself, and takes
// console lines that change the panel as its sensors would.
using System;
using System.Threading;

namespace Ixdalin.StandIns
{
    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/PanelStandIn -- [port] [rap-file]; port 0 or none picks a free
        /// one. With a rap-file, a RAP for 127.0.0.1, the port and the panel's passcode is written
        /// there. Prints the port, then reads lines: arm area, disarm area, fault point,
        /// restore point, alarm point, drop (closes the connections).
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using var panel = new PanelStandIn(port);
            if (args.Length > 1)
            {
                RapWriter.Write(panel.Panel.State, panel.Port, args[1]);
            }

            Console.WriteLine(panel.Port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine(Apply(panel, line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }

            Thread.Sleep(Timeout.Infinite);
        }

        private static string Apply(PanelStandIn panel, string[] words)
        {
            var state = panel.Panel.State;
            if (words.Length == 1 && words[0] == "drop")
            {
                panel.CloseConnections();
                return "connections dropped";
            }

            if (words.Length == 2 && int.TryParse(words[1], out var number))
            {
                switch (words[0])
                {
                    case "arm": state.ArmArea(number, PanelState.AllOnInstant); return $"area {number} armed";
                    case "disarm": state.ArmArea(number, PanelState.Disarmed); return $"area {number} disarmed";
                    case "fault": state.FaultPoint(number); return $"point {number} faulted";
                    case "restore": state.FaultPoint(number, false); return $"point {number} restored";
                    case "alarm" when state.Points.Exists(p => p.Number == number): state.RaiseAlarm(number); return $"alarm at point {number}";
                }
            }

            return "? arm|disarm area, fault|restore|alarm point, drop";
        }
    }
}
