// Stand-in for the game's race server, for local tests. It is not the real server (which is not
// ours); it is written from the client's side of the protocol in src/MPHandler.cs.
// Usage: dotnet run --project stubs/RaceServer -- <port> <token> <players>
using System;

namespace SyobonAction4.Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: RaceServer <port> <token> <players>");
                return 2;
            }

            RaceServer server = new RaceServer(int.Parse(args[0]), args[1], int.Parse(args[2]));
            server.Start();
            server.WaitForEnd();
            // give the clients a moment to read GAME_END
            System.Threading.Thread.Sleep(500);
            server.Stop();
            return 0;
        }
    }
}
