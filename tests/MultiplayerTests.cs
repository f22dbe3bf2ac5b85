using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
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
            Race((game, other) =>
            {
                Send(other, "POSITION;X=100;Y=300;Deaths=0;Score=0;");
                // A step, so the position differs from any the last race sent.
                Hold(Keys.Right);
                Frames(game, 3);
                Hold();
                Until(game, () => MPHandler.Positions.Exists(p => p.ID == 2 && p.PosX == 100));
                ReadUntil(other, line => line.StartsWith("POSITIONS:") && line.Contains("<ID>1</ID>"));

                Hold(Keys.Right);
                Until(game, () => Level(game).ReachedExit);
                Hold();
                ReadUntil(other, line => line == "GAME_END");
                Frames(game, 2);
                Assert.Equal(GameServerStatus.Finished, MPHandler.status);
            });
        }

        [Fact]
        public void WhenTheOtherPlayerWinsTheRaceIsLost()
        {
            Race((game, other) =>
            {
                Send(other, "GAME_WON");
                Until(game, () => MPHandler.status == GameServerStatus.Lost);
            });
        }

        [Fact]
        public void AnEmptyAnswerAtThePromptReturnsToTheMainMenu()
        {
            Console.SetIn(new StringReader("\n\n\n\n\n"));
            using (PlatformerGame game = Start())
            {
                Tap(game, Keys.Down);
                Tap(game, Keys.Enter);
                Assert.Null(frmMultiPlayer.currentGame);
                Assert.Equal("main_menu", State(game));
            }
        }

        /// <summary>
        /// Joins the game (player 1, through the Multiplayer menu item and its prompts) and a raw
        /// client (player 2) to a stand-in server, waits for the start, runs the race and checks
        /// that a continue key then takes the game back to the main menu and ends the handler.
        /// </summary>
        private static void Race(Action<PlatformerGame, NetworkStream> race)
        {
            string levelFile = Path.Combine(LevelFolder, "netRaceTest.syobonlevel.xml");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Levels", "net_race.xml"), levelFile, true);
            RaceServer server = new RaceServer(0, "nettok", 2);
            server.Start();
            // Start() does not reset stop, which the last race left set.
            MPHandler.stop = false;
            Console.SetIn(new StringReader("127.0.0.1\n" + server.Port + "\nnettok\nnetRaceTest\n1\n"));
            try
            {
                using (PlatformerGame game = Start())
                using (TcpClient client = new TcpClient("127.0.0.1", server.Port))
                {
                    Tap(game, Keys.Down);
                    Tap(game, Keys.Enter);
                    Assert.Equal("game_mp", State(game));
                    client.ReceiveTimeout = 5000;
                    NetworkStream other = client.GetStream();
                    Send(other, "CONNECTION_REQUEST;ID=2;TOKEN=nettok;");
                    ReadUntil(other, line => line == "GAME_STARTING");
                    Until(game, () => MPHandler.status == GameServerStatus.Running);

                    race(game, other);

                    Tap(game, Keys.Space);
                    Assert.Equal("main_menu", State(game));
                    Assert.True(MPHandler.t.Join(5000));
                }
            }
            finally
            {
                server.Stop();
                File.Delete(levelFile);
            }
        }

        private static void Send(NetworkStream stream, string line)
        {
            byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
            stream.Write(data, 0, data.Length);
        }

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
                System.Threading.Thread.Sleep(5);
            }
        }
    }
}
