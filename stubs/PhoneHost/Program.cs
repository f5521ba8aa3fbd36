// The start (stand-in for the phone that runs the app) for one run:
//   dotnet run --project stubs/PhoneHost -- CONFIGURATION SECONDS
// CONFIGURATION is a plain configuration file; the app runs for SECONDS before it is closed.
using System;
using System.Threading;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int seconds;
            if (args.Length != 2 || !int.TryParse(args[1], out seconds))
            {
                Console.Error.WriteLine("usage: PhoneHost CONFIGURATION SECONDS");
                return 2;
            }

            Phone.Start(args[0]);
            Phone.Launch();
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            Phone.Print(Console.Out);
            Phone.Close();
            return 0;
        }
    }
}
