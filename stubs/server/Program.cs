// Stand-in for the tournament server, as a console program: serves data/ until SIGINT/SIGTERM.
// Usage: Server [port] [data dir]   (or env SERVER_PORT, SERVER_DATA; port 0 = a free port)
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace StandInServer
{
    internal static class ServerMain
    {
        static int Main(string[] args)
        {
            string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SERVER_PORT");
            string dataDir = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SERVER_DATA");
            int port = 0;
            if (!string.IsNullOrEmpty(portText) && (!int.TryParse(portText, out port) || port < 0 || port > 65535))
            {
                Console.Error.WriteLine("bad port: " + portText);
                return 2;
            }
            if (string.IsNullOrEmpty(dataDir)) dataDir = null;

            var done = new ManualResetEventSlim(false);
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); }))
            {
                port = TournamentServer.Start(port, dataDir);
                Console.WriteLine("listening " + TournamentServer.BaseUrl);
                Console.Out.Flush();
                done.Wait();
                TournamentServer.Stop();
            }
            return 0;
        }
    }
}
