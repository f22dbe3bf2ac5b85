// Stand-in for the game's race server, for local tests. It is not the real server (which is not
// ours); it is written from the client's side of the protocol in src/MPHandler.cs.
using Syobon_NetLib;
using System;
using System.Collections.Generic;
using System.Globalization;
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
        /// <summary>
        /// Character written between "POSITIONS:" and the XML; the client skips it.
        /// </summary>
        public const char Separator = ' ';

        /// <summary>
        /// Milliseconds between two POSITIONS lines.
        /// </summary>
        public const int PositionInterval = 200;

        private class Player
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public int ID;
            public bool Joined;
            public bool HasPosition;
            public double PosX;
            public double PosY;
        }

        private readonly int requestedPort;
        private readonly string token;
        private readonly int playerCount;
        private readonly object sync = new object();
        private readonly List<Player> players = new List<Player>();
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private readonly ManualResetEvent ended = new ManualResetEvent(false);
        private TcpListener listener;
        private bool started;
        private bool stopped;

        /// <summary>
        /// Actual bound port once Start has run (port 0 picks a free one).
        /// </summary>
        public int Port { get; private set; }

        public RaceServer(int port, string token, int players)
        {
            requestedPort = port;
            this.token = token;
            playerCount = players;
        }

        /// <summary>
        /// Binds the port and starts accepting players in the background.
        /// </summary>
        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Log("listening on 127.0.0.1:" + Port + ", waiting for " + playerCount + " player(s)");

            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
        }

        /// <summary>
        /// Closes the listener and all connections.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                if (stopped)
                    return;
                stopped = true;
                foreach (TcpClient c in connections)
                    c.Close();
                connections.Clear();
                players.Clear();
            }
            listener?.Stop();
            ended.Set();
            Log("stopped");
        }

        /// <summary>
        /// Waits until the race has ended (GAME_END sent) or the server was stopped.
        /// </summary>
        public bool WaitForEnd(int millisecondsTimeout = Timeout.Infinite)
        {
            return ended.WaitOne(millisecondsTimeout);
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                lock (sync)
                {
                    if (stopped)
                    {
                        client.Close();
                        return;
                    }
                    connections.Add(client);
                }
                client.NoDelay = true;
                client.SendTimeout = 2000;
                Player player = new Player { Client = client, Stream = client.GetStream() };
                Thread reader = new Thread(() => ReadLoop(player));
                reader.IsBackground = true;
                reader.Start();
            }
        }

        private void ReadLoop(Player player)
        {
            string endpoint = "?";
            try
            {
                endpoint = player.Client.Client.RemoteEndPoint.ToString();
                string line;
                while ((line = Utils.ReadStream(player.Stream, true)) != null)
                {
                    if (!player.Joined)
                    {
                        if (!Join(player, line, endpoint))
                            break;
                    }
                    else if (line.StartsWith("POSITION;"))
                    {
                        SetPosition(player, line);
                    }
                    else if (line.StartsWith("GAME_WON"))
                    {
                        Won(player);
                    }
                    else
                    {
                        Log("player " + player.ID + ": ignored \"" + line + "\"");
                    }
                }
            }
            catch (Exception)
            {
            }

            lock (sync)
            {
                connections.Remove(player.Client);
                if (players.Remove(player))
                {
                    Log("player " + player.ID + " left");
                    if (started && players.Count == 0)
                        ended.Set();
                }
            }
            player.Client.Close();
        }

        private bool Join(Player player, string line, string endpoint)
        {
            Dictionary<string, string> fields = ParseFields(line);
            int id;
            string sentToken;
            if (!line.StartsWith("CONNECTION_REQUEST;")
                || !fields.TryGetValue("TOKEN", out sentToken) || sentToken != token
                || !fields.ContainsKey("ID") || !int.TryParse(fields["ID"], out id))
            {
                Log(endpoint + " rejected: \"" + line + "\"");
                return false;
            }

            lock (sync)
            {
                if (started || stopped)
                {
                    Log(endpoint + " rejected: race already started");
                    return false;
                }

                player.ID = id;
                player.Joined = true;
                players.Add(player);
                Log("player " + id + " joined from " + endpoint + " (" + players.Count + "/" + playerCount + ")");

                if (players.Count == playerCount)
                {
                    started = true;
                    Log("GAME_STARTING");
                    SendToAll("GAME_STARTING\r\n");

                    Thread broadcast = new Thread(BroadcastLoop);
                    broadcast.IsBackground = true;
                    broadcast.Start();
                }
            }
            return true;
        }

        private void SetPosition(Player player, string line)
        {
            Dictionary<string, string> fields = ParseFields(line);
            string text;
            double value;
            lock (sync)
            {
                // the client writes the numbers with its current culture
                if (fields.TryGetValue("X", out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                {
                    player.PosX = value;
                    player.HasPosition = true;
                }
                if (fields.TryGetValue("Y", out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                {
                    player.PosY = value;
                }
            }
        }

        private void Won(Player player)
        {
            lock (sync)
            {
                if (!started || ended.WaitOne(0))
                    return;
                Log("player " + player.ID + " won, GAME_END");
                SendToAll("GAME_END\r\n");
                ended.Set();
            }
        }

        private void BroadcastLoop()
        {
            while (!ended.WaitOne(PositionInterval))
            {
                lock (sync)
                {
                    List<PlayerPosition> list = new List<PlayerPosition>();
                    foreach (Player p in players)
                    {
                        if (p.HasPosition)
                            list.Add(new PlayerPosition { ID = p.ID, Name = p.ID.ToString(), PosX = p.PosX, PosY = p.PosY });
                    }
                    SendToAll("POSITIONS:" + Separator + Syobon_NetLib.XmlSerializer.Serialize(list) + "\r\n");
                }
            }
        }

        /// <summary>
        /// Call with sync held.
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
                    // the reader thread notices the broken connection and removes the player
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
            Console.WriteLine("[RaceServer " + DateTime.Now.ToString("HH:mm:ss.fff") + "] " + message);
        }
    }
}
