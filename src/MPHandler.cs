/*
 * Runs the client side of a multiplayer race on a background thread, using a line-based text
 * protocol over TCP. Start opens the connection and launches Run. Run then loops through a status
 * state machine: READY sends the connection request, WAITING_FOR_START waits for GAME_STARTING,
 * RUNNING exchanges positions until GAME_END, and WIN reports the win once. Every member is
 * static, so the game thread and the network thread share the fields. The game writes PosX, PosY,
 * Deaths, Score and status, and reads Positions and status.
 */
using Syobon_NetLib;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace SyobonAction4
{
    public static class MPHandler
    {
        private static Game currentGame;
        public static int ID;
        private static TcpClient client;
        private static NetworkStream clientStream;
        /// <summary>
        /// Read and written by both the game thread and Run, which treats CLOSED as a signal to
        /// leave its loop.
        /// </summary>
        public static GameServerStatus status = GameServerStatus.CLOSED;
        public static bool stop = false;

        public static Thread thread;

        /// <summary>
        /// The value -1 marks that no position has been reported yet; Run sends nothing until PosX
        /// rises above it.
        /// </summary>
        public static double PosX = -1;
        public static double PosY = -1;

        /// <summary>
        /// The last values actually sent, used to skip sending when the player has not moved.
        /// </summary>
        private static double posX = -1;
        private static double posY = -1;

        public static int Deaths = 0;
        public static int Score = 0;

        public static List<PlayerPosition> Positions = null;

        /// <summary>
        /// Set after GAME_WON is written, so the WIN branch sends the message only once before Run
        /// exits.
        /// </summary>
        public static bool send = false;

        public static void Start()
        {
            currentGame = frmMultiPlayer.currentGame;

            // The TcpClient constructor connects immediately, so an unreachable server throws here
            // in the caller's thread, not inside Run.
            client = new TcpClient(currentGame.Server, currentGame.Port);
            clientStream = client.GetStream();

            Positions = new List<PlayerPosition>();
            // The last race left these set.
            stop = false;
            send = false;

            // Status must be READY before the thread starts, because Run's first pass sends the
            // connection request only in that state.
            status = GameServerStatus.READY;
            // start thread
            thread = new Thread(new ThreadStart(Run));

            thread.Start();

        }

        private static void Run()
        {
            try
            {
                int sendDelayCount = 0;


                while (!stop)
                {
                    String ReadString = Utils.ReadStream(clientStream, false);
                    // The counter cycles from 0 to 49, so a position is sent at most once every 50
                    // loop passes.
                    sendDelayCount = (sendDelayCount + 1) % 50;

                    // sent connection
                    if (status == GameServerStatus.READY)
                    {
                        byte[] buffer = Encoding.ASCII.GetBytes("CONNECTION_REQUEST;ID=" + frmMultiPlayer.ID + ";TOKEN=" + currentGame.Token + ";\r\n");
                        clientStream.Write(buffer, 0, buffer.Length);
                        ID = frmMultiPlayer.ID;

                        // The string read at the top of this same pass is then tested for
                        // GAME_STARTING in the next block.
                        status = GameServerStatus.WAITING_FOR_START;
                    }

                    if (status == GameServerStatus.WAITING_FOR_START)
                    {
                        if (ReadString.StartsWith("GAME_STARTING"))
                        {
                            status = GameServerStatus.RUNNING;
                            Console.WriteLine("GAME is starting now !");
                        }
                    }

                    if (status == GameServerStatus.RUNNING)
                    {
                        if (ReadString.StartsWith("GAME_END"))
                        {
                            status = GameServerStatus.END;
                            stop = true;
                            Console.WriteLine("GAME is over !");
                        }
                    }

                    if (status == GameServerStatus.WIN)
                    {
                        if (send)
                        {
                            stop = true;
                            break;
                        }

                        byte[] buffer = Encoding.ASCII.GetBytes("GAME_WON\r\n");
                        clientStream.Write(buffer, 0, buffer.Length);
                        Console.WriteLine("Game won!");
                        send = true;
                        // On the following pass send is true, so the loop breaks and the
                        // connection is closed below.
                        Thread.Sleep(1000);
                    }

                    if (status == GameServerStatus.RUNNING)
                    {  
                        // set positions
                        if (ReadString.StartsWith("POSITIONS:"))
                        {
                            // Removes the 10-character "POSITIONS:" prefix. The next line also
                            // drops the first character that follows it.
                            string substring = ReadString.Substring(10, ReadString.Length - 10);
                            try
                            {
                                substring = substring.Substring(1, substring.Length - 1);
                                Positions = XmlSerializer.Deserialize<List<PlayerPosition>>(substring);
                            }
                            catch (Exception)
                            {
                                // A reply that fails to deserialize clears the list rather than
                                // keeping stale positions.
                                Positions = new List<PlayerPosition>();
                            }
                        }
                    }

                    if (status == GameServerStatus.RUNNING)
                    { 
                        // position sending
                        if (PosX > -1)
                        {
                            if (sendDelayCount == 0)
                            {
                                // Changes in Deaths or Score alone do not trigger a send; only a
                                // change in X or Y does.
                                if (posX != PosX || posY != PosY)
                                {
                                    byte[] buffer = Encoding.ASCII.GetBytes("POSITION;X=" + PosX + ";Y=" + PosY + ";Deaths=" + Deaths + ";Score=" + Score + ";\r\n");
                                    clientStream.Write(buffer, 0, buffer.Length);
                                    clientStream.Flush();

                                    posX = PosX;
                                    posY = PosY;
                                }
                            }
                        }
                    }

                    if (status == GameServerStatus.CLOSED)
                    {
                        stop = true;
                    }
                }

                // Reached both when stop is set and after the WIN branch breaks out of the loop.
                client.Close();
            }
            catch (Exception)
            {
                // The connection failed: the race ends as lost, so the game shows it and continue
                // returns to the main menu.
                status = GameServerStatus.END;
                client.Close();
            }
        }
    }
}
