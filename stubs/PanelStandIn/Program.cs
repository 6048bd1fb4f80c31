// Stand-in for a panel (a device), used by tests and the example: run alone it serves the default
// in-memory panel over TLS on 127.0.0.1 until stopped, and can write a RAP for itself.
using System;
using System.Threading;

namespace Ixdalin.StandIns
{
    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/PanelStandIn -- [port] [rap-file]; port 0 or none picks a free
        /// one. With a rap-file, a RAP for 127.0.0.1, the port and the panel's passcode is written
        /// there. Prints the port.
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
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
