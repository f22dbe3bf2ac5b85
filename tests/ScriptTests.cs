/*
 * Tests the ExecuteScript events of the fx_script level: one fired by touching the tile at (6, 12)
 * during play, and one given source that fails to compile, run by calling Player.ExecuteEvent
 * directly.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static SyobonAction4.Tests.GameHarness;

namespace SyobonAction4.Tests
{
    public class ScriptTests
    {
        static readonly string LevelPath = Path.Combine("Levels", "fx_script.xml");

        [Fact]
        public void TouchingTheScriptTileRunsItsScriptOnce()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                Level level = Level(game);
                EventVector ev = level.GetTile(6, 12).Event[0].EventVectors[0];
                Tile brick = level.GetTile(12, 9);

                // The player leans on the tile for many frames; each one runs its event.
                Hold(Keys.Right);
                Frames(game, 90);
                Hold();

                // Although the event runs on many frames, Executed is set and only one script is
                // registered.
                Assert.True(ev.Executed);
                Assert.Single(level.Scripts);
                Assert.Equal("Script started", level.Message);
                // A negative ShiftY means the script has lifted the brick at (12, 9).
                Assert.True(brick.ShiftY < 0);
            }
        }

        [Fact]
        public void AScriptThatDoesNotCompileThrowsTheCompilerMessages()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                Level level = Level(game);
                EventVector ev = new EventVector(null, EventAction.ExecuteScript)
                {
                    ScriptEvent = "public class Broken : SyobonAction4.ScriptClass { }"
                };
                Event e = new Event("broken");
                e.EventVectors.Add(ev);

                Exception ex = Assert.ThrowsAny<Exception>(() => level.Player.ExecuteEvent(e, null, new GameTime()));
                Assert.Contains("CS0534", ex.Message);
                // A failed compile neither marks the vector executed nor adds a script.
                Assert.False(ev.Executed);
                Assert.Empty(level.Scripts);
            }
        }
    }
}
