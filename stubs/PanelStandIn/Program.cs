// Stand-in for a panel (a device), used by tests and the example: run alone it serves the default
// in-memory panel over TLS on 127.0.0.1 until stopped.
using System;
using System.Threading;

namespace Ixdalin.StandIns
{
    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/PanelStandIn -- [port]; port 0 or none picks a free one.
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using var panel = new PanelStandIn(port);
            Console.WriteLine(panel.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
