// Stand-in for the game's race server, for local tests. It is not the real server (which is not
// ours); it is written from the client's side of the protocol in src/MPHandler.cs.
using Syobon_NetLib;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SyobonAction4.Stubs
{
    /// <summary>
    /// One race: waits for the given number of players with the right token, sends GAME_STARTING,
    /// sends everybody the positions every 200 ms and GAME_END when one player sends GAME_WON.
    /// </summary>
    public class RaceServer
    {
        private class Player
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public PlayerPosition Position;
        }

        private readonly string token;
        private readonly int playerCount;
        private readonly List<Player> players = new List<Player>();
        private readonly ManualResetEvent ended = new ManualResetEvent(false);
        private TcpListener listener;
        private bool started;

        /// <summary>
        /// The bound port; 0 given to the constructor picks a free one.
        /// </summary>
        public int Port { get; private set; }

        public RaceServer(int port, string token, int players)
        {
            Port = port;
            this.token = token;
            playerCount = players;
        }

        /// <summary>
        /// Binds the port and accepts players in the background.
        /// </summary>
        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Log("listening on 127.0.0.1:" + Port + ", waiting for " + playerCount + " player(s)");
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the listener and the players' connections.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (players)
            {
                foreach (Player p in players)
                    p.Client.Close();
            }
            ended.Set();
        }

        /// <summary>
        /// Waits until GAME_END was sent or the server was stopped.
        /// </summary>
        public bool WaitForEnd(int millisecondsTimeout = Timeout.Infinite)
        {
            return ended.WaitOne(millisecondsTimeout);
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Player player = new Player { Client = client, Stream = client.GetStream() };
                    new Thread(() => ReadLoop(player)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// The first line must be a CONNECTION_REQUEST with the token; then POSITION and GAME_WON.
        /// </summary>
        private void ReadLoop(Player player)
        {
            try
            {
                string line = Utils.ReadStream(player.Stream, true);
                if (line == null || !Join(player, line))
                {
                    player.Client.Close();
                    return;
                }
                while ((line = Utils.ReadStream(player.Stream, true)) != null)
                {
                    if (line.StartsWith("POSITION;"))
                        SetPosition(player, line);
                    else if (line.StartsWith("GAME_WON"))
                        Won(player);
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
        }

        private bool Join(Player player, string line)
        {
            Dictionary<string, string> fields = ParseFields(line);
            int id;
            string sentToken;
            if (!line.StartsWith("CONNECTION_REQUEST;") || !fields.TryGetValue("TOKEN", out sentToken) || sentToken != token
                || !fields.ContainsKey("ID") || !int.TryParse(fields["ID"], out id))
            {
                Log("rejected: \"" + line + "\"");
                return false;
            }
            lock (players)
            {
                if (started)
                    return false;
                player.Position = new PlayerPosition { ID = id, Name = id.ToString() };
                players.Add(player);
                Log("player " + id + " joined (" + players.Count + "/" + playerCount + ")");
                if (players.Count == playerCount)
                {
                    started = true;
                    SendToAll("GAME_STARTING\r\n");
                    new Thread(BroadcastLoop) { IsBackground = true }.Start();
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps the last X and Y; the client writes them with its current culture.
        /// </summary>
        private void SetPosition(Player player, string line)
        {
            Dictionary<string, string> fields = ParseFields(line);
            double value;
            lock (players)
            {
                if (fields.ContainsKey("X") && double.TryParse(fields["X"], out value))
                    player.Position.PosX = value;
                if (fields.ContainsKey("Y") && double.TryParse(fields["Y"], out value))
                    player.Position.PosY = value;
            }
        }

        private void Won(Player player)
        {
            lock (players)
            {
                if (ended.WaitOne(0))
                    return;
                Log("player " + player.Position.ID + " won");
                SendToAll("GAME_END\r\n");
                ended.Set();
            }
        }

        /// <summary>
        /// "POSITIONS:", one separator character and the list as one line of XML.
        /// </summary>
        private void BroadcastLoop()
        {
            while (!ended.WaitOne(200))
            {
                lock (players)
                {
                    List<PlayerPosition> list = players.ConvertAll(p => p.Position);
                    SendToAll("POSITIONS: " + Syobon_NetLib.XmlSerializer.Serialize(list) + "\r\n");
                }
            }
        }

        /// <summary>
        /// Call with the players list locked.
        /// </summary>
        private void SendToAll(string message)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(message);
            foreach (Player p in players)
            {
                try
                {
                    p.Stream.Write(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    // A player who left; its reader ends on its own.
                }
            }
        }

        private static Dictionary<string, string> ParseFields(string line)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string part in line.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    fields[part.Substring(0, eq)] = part.Substring(eq + 1);
            }
            return fields;
        }

        private static void Log(string message)
        {
            Console.WriteLine("[RaceServer] " + message);
        }
    }
}
