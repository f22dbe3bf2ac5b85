/*
 * Tests the network race: the game joins as player 1 through the Multiplayer menu, and its console
 * prompts are answered from a StringReader installed as Console.In. A TcpClient in the test acts
 * as player 2 and exchanges raw text lines. Join copies the race level into the shared folder,
 * answers the prompts and runs the body, then checks that a continue key returns to the main menu
 * and that the handler thread ends. Race adds a RaceServer and the second client. MPHandler state
 * is static and is polled between frames by Until, which runs a frame every 5 ms until a condition
 * holds or 5 seconds pass.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Syobon_NetLib;
using SyobonAction4.Stubs;
using Xunit;
using static SyobonAction4.Tests.GameHarness;

namespace SyobonAction4.Tests
{
    public class MultiplayerTests
    {
        [Fact]
        public void TwoPlayersJoinSeeEachOtherAndTheFirstAtTheExitWins()
        {
            Race((game, other, server) =>
            {
                // Player 2 reports the position (100, 300).
                Send(other, "POSITION;X=100;Y=300;Deaths=0;Score=0;");
                // A step, so the position differs from any the last race sent.
                Hold(Keys.Right);
                Frames(game, 3);
                Hold();
                // The game must list player 2 at that X, and player 2 must receive a POSITIONS
                // line that includes player 1.
                Until(game, () => MPHandler.Positions.Exists(p => p.ID == 2 && p.PosX == 100));
                ReadUntil(other, line => line.StartsWith("POSITIONS:") && line.Contains("<ID>1</ID>"));
                // The other player's ring is made once, not on every frame.
                Frames(game, 1);
                // The ring texture is a private field read by reflection, and the same instance
                // must still be there two frames later.
                Texture2D ring = Get<Texture2D>(Level(game), "mpPlayerTexture");
                Assert.NotNull(ring);
                Frames(game, 2);
                Assert.Same(ring, Get<Texture2D>(Level(game), "mpPlayerTexture"));

                Hold(Keys.Right);
                Until(game, () => Level(game).ReachedExit);
                Hold();
                // Reaching the exit must send GAME_END to the other client and leave the handler
                // Finished.
                ReadUntil(other, line => line == "GAME_END");
                Frames(game, 2);
                Assert.Equal(GameServerStatus.Finished, MPHandler.status);
            });
        }

        [Fact]
        public void WhenTheOtherPlayerWinsTheRaceIsLost()
        {
            Race((game, other, server) =>
            {
                // A GAME_WON line from the other player is enough to turn the status to Lost.
                Send(other, "GAME_WON");
                Until(game, () => MPHandler.status == GameServerStatus.Lost);
            });
        }

        [Fact]
        public void WhenTheServerDropsTheConnectionTheRaceIsLost()
        {
            Race((game, other, server) =>
            {
                server.Stop();
                // Jumps keep the position changing, so the next sends find the connection gone.
                Stopwatch watch = Stopwatch.StartNew();
                // Until can't be used here, because the loop has to tap Up while it waits; a 5 s
                // budget bounds it.
                while (MPHandler.status == GameServerStatus.Running)
                {
                    Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                    Tap(game, Keys.Up);
                    Frames(game, 20);
                }
                Assert.Equal(GameServerStatus.Lost, MPHandler.status);
            });
        }

        [Fact]
        public void APortalLoadsTheNamedLevelAndAReturnPortalWithoutAParentDoesNothing()
        {
            Race((game, other, server) =>
            {
                Level race = Level(game);
                // The empty name at column 0 is the return portal and "Stage2" is at column 1;
                // each goes on the row-13 tile, and x * 30 + 18 stands the player on column x.
                string[] targets = { "", "Stage2" };
                for (int x = 0; x < 2; x++)
                {
                    Event portal = new Event { ActivationArea = ActivationArea.KeyDownPressed };
                    portal.EventVectors.Add(new EventVector(targets[x], EventAction.PortToLevel));
                    race.tiles[x, 13].Event.Add(portal);
                    race.Player.Position = new Microsoft.Xna.Framework.Vector2(x * 30 + 18, 390);
                    Frames(game, 2);
                    // The portals fire on KeyDownPressed, so a Down tap triggers the one under the
                    // player.
                    Tap(game, Keys.Down);
                }
                Assert.NotSame(race, Level(game));
                Assert.Equal("Stage2", Get<string>(game, "level_loaded"));
                // Width 30 matches Stage2, so the named portal loaded it.
                Assert.Equal(30, Level(game).Width);
                // The race ends as a loss so that Join's closing checks can run.
                Send(other, "GAME_WON");
                Until(game, () => MPHandler.status == GameServerStatus.Lost);
            });
        }

        [Fact]
        public void PositionsAreSentAtMostOnceEveryFiftyPassesAndTheWinOnce()
        {
            // Port 0 lets the system pick a free port; a plain listener lets the test see every
            // line the game sends.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Join(((IPEndPoint)listener.LocalEndpoint).Port, game =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        client.ReceiveTimeout = 5000;
                        NetworkStream stream = client.GetStream();
                        // ID=1 comes from the last prompt answer given in Join.
                        ReadUntil(stream, line => line.StartsWith("CONNECTION_REQUEST;ID=1;"));
                        Send(stream, "GAME_STARTING");
                        Until(game, () => MPHandler.status == GameServerStatus.Running);
                        Stopwatch watch = Stopwatch.StartNew();
                        Hold(Keys.Right);
                        Until(game, () => Level(game).ReachedExit);
                        Hold();
                        long walked = watch.ElapsedMilliseconds;
                        // The handler closes the connection a second after the win.
                        int positions = 0, wins = 0;
                        // The loop ends when ReadStream returns null, once the handler has closed
                        // the connection.
                        for (string line; (line = Utils.ReadStream(stream, true)) != null;)
                        {
                            if (line.StartsWith("POSITION;")) positions++;
                            if (line == "GAME_WON") wins++;
                        }
                        // Each pass waits at least 5 ms for data, so 50 passes take 250 ms.
                        Assert.InRange(positions, 1, walked / 250 + 2);
                        Assert.Equal(1, wins);
                    }
                });
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AnEmptyAnswerAtThePromptReturnsToTheMainMenu()
        {
            // Five empty lines answer the prompts, and the first empty answer makes the game leave
            // without a current game.
            Console.SetIn(new StringReader("\n\n\n\n\n"));
            using (PlatformerGame game = Start())
            {
                // Down from "Start" selects "Multiplayer".
                Tap(game, Keys.Down);
                Tap(game, Keys.Enter);
                Assert.Null(frmMultiPlayer.currentGame);
                Assert.Equal("main_menu", State(game));
            }
        }

        /// <summary>
        /// Joins the game (player 1) and a raw client (player 2) to a stand-in server, waits for
        /// the start and runs the race.
        /// </summary>
        private static void Race(Action<PlatformerGame, NetworkStream, RaceServer> race)
        {
            // Port 0 picks a free port, read back through server.Port; the token must match the
            // one the client sends and the one the prompts give the game.
            RaceServer server = new RaceServer(0, "nettok", 2);
            server.Start();
            try
            {
                Join(server.Port, game =>
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", server.Port))
                    {
                        client.ReceiveTimeout = 5000;
                        NetworkStream other = client.GetStream();
                        Send(other, "CONNECTION_REQUEST;ID=2;TOKEN=nettok;");
                        // The game is checked for Running only after the client has seen
                        // GAME_STARTING.
                        ReadUntil(other, line => line == "GAME_STARTING");
                        Until(game, () => MPHandler.status == GameServerStatus.Running);

                        race(game, other, server);
                    }
                });
            }
            finally
            {
                // A race that already stopped the server calls Stop a second time here.
                server.Stop();
            }
        }

        /// <summary>
        /// Joins the game as player 1 to the server on the port, through the Multiplayer menu item
        /// and its prompts, runs the race and checks that a continue key then takes the game back
        /// to the main menu and ends the handler.
        /// </summary>
        private static void Join(int port, Action<PlatformerGame> race)
        {
            string levelFile = Path.Combine(LevelFolder, "netRaceTest.syobonlevel.xml");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Levels", "net_race.xml"), levelFile, true);
            // The answers are, in order, address, port, token, level name and 1; the level name
            // matches the file copied above.
            Console.SetIn(new StringReader("127.0.0.1\n" + port + "\nnettok\nnetRaceTest\n1\n"));
            try
            {
                using (PlatformerGame game = Start())
                {
                    Tap(game, Keys.Down);
                    Tap(game, Keys.Enter);
                    Assert.Equal("game_mp", State(game));

                    race(game);

                    // Space is a continue key, and after it the handler thread must end within 5
                    // seconds.
                    Tap(game, Keys.Space);
                    Assert.Equal("main_menu", State(game));
                    Assert.True(MPHandler.thread.Join(5000));
                }
            }
            finally
            {
                // Deleting in finally keeps the copied level from staying in the shared folder.
                File.Delete(levelFile);
            }
        }

        private static void Send(NetworkStream stream, string line)
        {
            // Each line is ASCII ended by CRLF.
            byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Lines that don't match are discarded; a null read, such as one after the connection is
        /// closed, fails the test.
        /// </summary>
        private static void ReadUntil(NetworkStream stream, Predicate<string> match)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string line;
            do
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                line = Utils.ReadStream(stream, true);
                Assert.NotNull(line);
            } while (!match(line));
        }

        private static void Until(PlatformerGame game, Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                game.RunOneFrame();
                // The 5 ms sleep gives the handler thread time to run between frames.
                System.Threading.Thread.Sleep(5);
            }
        }
    }
}
