/*
 * Checks that the B key toggles debug mode on the particle effects level. With it on, walking
 * right writes event messages to the console and gives the level, the player and the first enemy a
 * white texture for their outlines; with it off, more walking writes nothing. Console output goes
 * into a StringWriter for the test, and the finally block puts the old writer back even when an
 * assertion fails.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static SyobonAction4.Tests.GameHarness;

namespace SyobonAction4.Tests
{
    public class DebugModeTests
    {
        /// <summary>
        /// Holds the right arrow for the given number of frames, then calls Hold with no keys so
        /// the next Tap or Frames call starts with no key down.
        /// </summary>
        static void PushRight(PlatformerGame game, int frames)
        {
            Hold(Keys.Right);
            Frames(game, frames);
            Hold();
        }

        [Fact]
        public void BShowsTheDebugViewAndLogsEventsUntilPressedAgain()
        {
            TextWriter stdout = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                using (PlatformerGame game = Start(Path.Combine("Levels", "fx_particles.xml")))
                {
                    Level level = Level(game);
                    Tap(game, Keys.B);
                    Assert.True(level.DEBUG_MODE);
                    PushRight(game, 60);
                    Assert.Contains("Event triggered!", log.ToString());
                    // The outlines of the hidden tile, the player and the enemy were drawn.
                    Assert.NotNull(level.WhiteTexture);
                    Assert.NotNull(level.Player.WhiteTexture);
                    Assert.NotNull(level.enemies[0].WhiteTexture);
                    // The game's own outline keeps its one white texture too.
                    SpriteBatch batch = Get<SpriteBatch>(game, "spriteBatch");
                    batch.Begin();
                    game.DrawRectangle(new Rectangle(0, 0, 10, 10), Color.Red, batch);
                    Texture2D white = game.WhiteTexture;
                    game.DrawRectangle(new Rectangle(0, 0, 10, 10), Color.Red, batch);
                    batch.End();
                    Assert.Same(white, game.WhiteTexture);

                    Tap(game, Keys.B);
                    Assert.False(level.DEBUG_MODE);
                    // The length of the captured text marks how much was logged. Ten more frames
                    // of walking with debug mode off must leave that length unchanged.
                    int logged = log.ToString().Length;
                    PushRight(game, 10);
                    Assert.Equal(logged, log.ToString().Length);
                    Assert.Equal("game", State(game));
                }
            }
            finally
            {
                Console.SetOut(stdout);
            }
        }
    }
}
