// Stand-in for the game's race server, for local tests. It is not the real server (which is not
// ours); it is written from the client's side of the protocol in src/MPHandler.cs.
// Usage: dotnet run --project stubs/RaceServer -- <port> <token> <players> [bind address]
using System;
using System.Net;

namespace SyobonAction4.Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            int players;
            IPAddress address = IPAddress.Loopback;
            if (args.Length < 3 || args.Length > 4
                || !int.TryParse(args[0], out port) || port < 0 || port > 65535
                || !int.TryParse(args[2], out players) || players < 1
                || (args.Length == 4 && !IPAddress.TryParse(args[3], out address)))
            {
                Console.Error.WriteLine("usage: RaceServer <port> <token> <players> [bind address, default 127.0.0.1]");
                return 2;
            }

            RaceServer server = new RaceServer(port, args[1], players, address);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                server.Stop();
            };

            server.Start();
            server.WaitForEnd();
            // give the clients a moment to read GAME_END
            System.Threading.Thread.Sleep(500);
            server.Stop();
            return 0;
        }
    }
}
