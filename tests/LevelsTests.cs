/*
 * Drives the game from its main menu, or from a level path argument, through the harness, then
 * checks level state through public members and reflected fields. Each test opens its own game in
 * a using block so it is disposed at the end. Tests run one at a time because the keyboard state
 * set by Hold is static. Level.Score is static too, so it is read before each action and never
 * compared with zero. ToExit teleports the player onto the exit tile, and Choose moves the main
 * menu selection down to a named item and presses Enter.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static SyobonAction4.Tests.GameHarness;

namespace SyobonAction4.Tests
{
    /// <summary>
    /// The shipped levels as a player reaches them: Start, Tutorial, Select Level, a level path on
    /// the command line, the pause menu and play. The stages are told apart by their widths.
    /// </summary>
    public class LevelsTests
    {
        // 22 by 15: start (1, 12), coins at columns 3 to 7, standing enemies at 12 and 16, exit (20, 12).
        static readonly string FlatLevel = Path.Combine(AppContext.BaseDirectory, "Levels", "levelsFlat.xml");

        [Fact]
        public void StartPlaysTheStagesInTurnTurnsTimeIntoScoreAndWrapsAfterTheLast()
        {
            using (PlatformerGame game = Start())
            {
                // The main menu opens on "Start", so Enter begins the story; Tap spends one frame
                // pressed and one released.
                Tap(game, Keys.Enter);
                // The five stages in order, then the first one again, because the story wraps back
                // after the last stage.
                int[] widths = { 26, 30, 32, 34, 36, 26 };
                // The loop has no upper bound: it ends at the break on index 5, after the five
                // exits have been checked.
                for (int i = 0; ; i++)
                {
                    Level level = GameHarness.Level(game);
                    Assert.Equal(widths[i], level.Width);
                    if (i == 5)
                        break;
                    ToExit(level);
                    // One frame lets the level's update see the teleported player standing on the
                    // exit.
                    game.RunOneFrame();
                    Assert.True(level.ReachedExit);
                    TimeSpan left = level.TimeRemaining;
                    int score = Level.Score;
                    // The 100 frames must be enough for the remaining time to count down to zero
                    // into the score.
                    Frames(game, 100);
                    Assert.Equal(TimeSpan.Zero, level.TimeRemaining);
                    // Each started second left is worth 5 points: 12.3 s left gives a ceiling of
                    // 13, so the score rises by 65.
                    Assert.Equal(score + 5 * (int)Math.Ceiling(left.TotalSeconds), Level.Score);
                    Tap(game, Keys.Enter);
                }
            }
        }

        [Fact]
        public void AnEnemyAFallOrKKillsAndContinueReloadsTheStageWithOneLifeLess()
        {
            using (PlatformerGame game = Start())
            {
                Tap(game, Keys.Enter);
                // One death per pass: holding K, standing on the first enemy, or dropping 40
                // pixels below the level's bottom edge (height times 30).
                Action<Level>[] deaths =
                {
                    level => Hold(Keys.K),
                    level => level.Player.Position = level.enemies[0].Position,
                    level => level.Player.Position = new Vector2(level.Player.Position.X, level.Height * 30 + 40),
                };
                Keys[] continueKeys = { Keys.Space, Keys.Enter, Keys.Up };
                for (int i = 0; i < 3; i++)
                {
                    Level level = GameHarness.Level(game);
                    deaths[i](level);
                    // Two frames let the death register, and Hold() then releases K so it isn't
                    // still down when the continue key is tapped.
                    Frames(game, 2);
                    Hold();
                    Assert.False(level.Player.IsAlive);
                    // Each pass uses a different continue key, so all three are covered.
                    Tap(game, continueKeys[i]);
                    Level reloaded = GameHarness.Level(game);
                    // Continuing builds a new Level object rather than resetting the old one.
                    Assert.NotSame(level, reloaded);
                    Assert.Equal(26, reloaded.Width);
                    Assert.True(reloaded.Player.IsAlive);
                    // The count goes 2, 1, 0 after the first, second and third death.
                    Assert.Equal(2 - i, game.PlayerLifes);
                }
            }
        }

        [Fact]
        public void TutorialOpensTheTutorialAndShowsItsTexts()
        {
            using (PlatformerGame game = Start())
            {
                Choose(game, "Tutorial");
                Level level = GameHarness.Level(game);
                Assert.Equal(34, level.Width);
                Assert.False(level.UsingTimeRemaining);
                Assert.Equal("Left/Right or A/D: move", level.Message);
                Hold(Keys.Right);
                // The loop stops as soon as the first message is replaced, with at most 60 frames
                // before the next assert fails.
                for (int i = 0; i < 60 && level.Message.StartsWith("Left"); i++)
                    game.RunOneFrame();
                Assert.Equal("Space, Up or W: jump", level.Message);
                Assert.True(level.MessageDuration > 0);
            }
        }

        [Fact]
        public void SelectLevelListsTheStagesAndSharedLevelsOpensTheChosenOneAndBackReturns()
        {
            // The process ID keeps the file name apart from that of any other process using the
            // same shared folder.
            string name = "levelsPick" + Environment.ProcessId;
            string file = Path.Combine(LevelFolder, name + ".syobonlevel.xml");
            // Overwrite is on, so a copy left over from an earlier run doesn't make File.Copy
            // throw.
            File.Copy(FlatLevel, file, true);
            try
            {
                using (PlatformerGame game = Start())
                {
                    Choose(game, "Select Level");
                    Menu menu = Get<Menu>(game, "main_Menu");
                    Assert.Equal("level_menu", State(game));
                    // The level menu opens on an entry above the stages, and each Down moves one
                    // stage further.
                    foreach (string stage in new[] { "firstImpression", "Stage2", "Stage3", "Stage4", "Stage5" })
                    {
                        Tap(game, Keys.Down);
                        Assert.Equal(stage, menu.GetSelectedName());
                    }
                    for (int i = 0; i < 5; i++)
                        Tap(game, Keys.Up);
                    // Five Ups return to the first entry, and Enter on it goes back to the main
                    // menu.
                    Tap(game, Keys.Enter);
                    Assert.Equal("main_menu", State(game));

                    Choose(game, "Select Level");
                    // The shared level is listed under its file name without the
                    // ".syobonlevel.xml" suffix.
                    Choose(game, name);
                    Assert.Equal("game", State(game));
                    Assert.Equal(22, GameHarness.Level(game).Width);
                }
            }
            finally
            {
                // Deleting in finally keeps a failed assertion from leaving the copy in the shared
                // folder.
                File.Delete(file);
            }
        }

        [Fact]
        public void ALevelPathArgumentStartsInThatLevelAndAfterItsExitStartPlaysTheStory()
        {
            using (PlatformerGame game = Start(FlatLevel))
            {
                Level level = GameHarness.Level(game);
                Assert.Equal("game", State(game));
                Assert.Equal(22, level.Width);
                ToExit(level);
                // Two frames register the exit; Enter then leads to the main menu instead of a
                // next stage, and a second Enter starts the story at its first stage.
                Frames(game, 2);
                Tap(game, Keys.Enter);
                Assert.Equal("main_menu", State(game));
                Tap(game, Keys.Enter);
                Assert.Equal(26, GameHarness.Level(game).Width);
            }
        }

        [Fact]
        public void EscapePausesBackToGameResumesAndExitReturnsToTheMainMenu()
        {
            using (PlatformerGame game = Start(FlatLevel))
            {
                Level level = GameHarness.Level(game);
                Hold(Keys.Right);
                // Ten frames of walking put the player in motion, so a frozen position after
                // Escape shows that pausing stops updates.
                Frames(game, 10);
                Tap(game, Keys.Escape);
                Assert.Equal("pause_menu", State(game));
                Vector2 at = level.Player.Position;
                Frames(game, 10);
                Assert.Equal(at, level.Player.Position);
                Tap(game, Keys.Enter);
                Assert.Equal("game", State(game));
                // Resuming keeps the same Level instance instead of reloading it.
                Assert.Same(level, GameHarness.Level(game));
                Tap(game, Keys.Escape);
                // The second pause entry leaves for the main menu.
                Tap(game, Keys.Down);
                Tap(game, Keys.Enter);
                Assert.Equal("main_menu", State(game));
            }
        }

        [Fact]
        public void ThePlayerWalksJumpsTakesCoinsStompsAndFiresACoinThatKillsAnEnemy()
        {
            using (PlatformerGame game = Start(FlatLevel))
            {
                Level level = GameHarness.Level(game);
                Vector2 start = level.Player.Position;
                int score = Level.Score;
                Hold(Keys.Right);
                // Walking right for 55 frames passes the five coins at columns 3 to 7, one point
                // each.
                Frames(game, 55);
                Assert.True(level.Player.Position.X > start.X);
                Assert.Empty(level.gems);
                Assert.Equal(score + 5, Level.Score);
                // Y grows downward, so after a jump the player is above its start.
                Hold(Keys.Up);
                Frames(game, 10);
                Assert.True(level.Player.Position.Y < start.Y);
                Hold();
                // With no keys held, 40 frames let the player land before the shot.
                Frames(game, 40);

                // The coin fired with RightControl takes the score back to its value before the
                // walk and kills one of the two enemies.
                Tap(game, Keys.RightControl);
                Frames(game, 45);
                Assert.Equal(score, Level.Score);
                Enemy left = Assert.Single(level.enemies);

                // The player is placed 60 pixels above the remaining enemy and falls onto it, so
                // the stomp removes the enemy and the player lives.
                level.Player.Position = left.Position - new Vector2(0, 60);
                Frames(game, 20);
                Assert.Empty(level.enemies);
                Assert.True(level.Player.IsAlive);
                Assert.True(level.TimeRemaining < TimeSpan.FromMinutes(1));
            }
        }

        [Fact]
        public void ACoinInsideThePlayerIsTakenAndALevelWithoutSoundsReachesItsExit()
        {
            // The relative path is resolved against the working directory.
            using (PlatformerGame game = Start(Path.Combine("Levels", "fx_particles.xml")))
            {
                Level level = GameHarness.Level(game);
                Frames(game, 2);
                // The coin's circle, 15 pixels in from its position, is centred in the player.
                Gem coin = new Gem(level, level.Player.BoundingRectangle.Center.ToVector2() - new Vector2(15, 15));
                level.gems.Add(coin);
                // A single frame is enough for the coin to be taken.
                Frames(game, 1);
                Assert.DoesNotContain(coin, level.gems);
                ToExit(level);
                Frames(game, 2);
                Assert.True(level.ReachedExit);
            }
        }

        private static void ToExit(Level level)
        {
            // The bottom centre of the exit tile's bounds puts the player's feet inside the exit
            // tile.
            level.Player.Position = level.GetBounds(level.ExitX, level.ExitY).GetBottomCenter();
        }

        private static void Choose(PlatformerGame game, string item)
        {
            Menu menu = Get<Menu>(game, "main_Menu");
            // Menus wrap, so up to 25 Downs reach any item of a menu with 25 entries or fewer; if
            // the item never appears, Enter is still pressed and a later assert fails.
            for (int i = 0; i < 25 && menu.GetSelectedName() != item; i++)
                Tap(game, Keys.Down);
            Tap(game, Keys.Enter);
        }
    }
}
