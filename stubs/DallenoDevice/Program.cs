// Stand-in for a discovery-answering instrument, written for this project.
// Usage: DallenoDevice [port (default 8001)] [bind address (default 127.0.0.1)]
using System;
using System.Net;
using System.Threading;

namespace DallenoDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8001;
            IPAddress address = args.Length > 1 ? IPAddress.Parse(args[1]) : IPAddress.Loopback;
            ManualResetEventSlim stopRequested = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopRequested.Set();
            };
            Thread enterWatcher = new Thread(() =>
            {
                // A closed input (null) leaves only Ctrl+C to stop the program.
                if (Console.ReadLine() != null)
                {
                    stopRequested.Set();
                }
            });
            enterWatcher.IsBackground = true;

            using (DiscoveryResponder responder = new DiscoveryResponder(new IPEndPoint(address, port)))
            {
                responder.Start();
                Console.WriteLine("Answering DALLENO on {0}:{1}. Press Enter or Ctrl+C to stop.", address, port);
                enterWatcher.Start();
                stopRequested.Wait();
            }
        }
    }
}
