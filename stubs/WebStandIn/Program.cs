// Stand-in for the remote servers (feed sites, Twitter API v1, video watch pages, stats error server): the command line.
// Usage: dotnet run --project stubs/WebStandIn -- PORT DATAFOLDER   (listens on 127.0.0.1:PORT until Ctrl+C / SIGTERM)
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace WebStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > 65535)
            {
                Console.Error.WriteLine("usage: WebStandIn PORT DATAFOLDER   (PORT 0 picks a free port)");
                return 2;
            }

            using (var stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            using (var server = new Server(args[1]))
            {
                int bound = server.Start(port);
                Console.WriteLine("WebStandIn listening on http://127.0.0.1:{0}/ serving {1}", bound, server.DataFolder);
                stop.Wait();
                Console.WriteLine("WebStandIn stopped");
            }
            return 0;
        }
    }
}
