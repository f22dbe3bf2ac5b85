/*
 * Drives the game through events.xml by placing the player at pixel positions, holding keys for
 * some frames and then checking the level's objects, tiles, message, mode and music. Tile columns
 * are 30 pixels wide here, as x * 30 + 18 shows: tile 17 gives 528, a point inside that column.
 * Each test uses its own game, except the first, which plays twice to compare having the key with
 * not having it. The portal test writes two level files into the shared level folder under random
 * names and deletes them in finally.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static SyobonAction4.Tests.GameHarness;

namespace SyobonAction4.Tests
{
    // Events, checkpoints, portals and level objects in Levels/events.xml (start 1,12, floor row 13).
    public class EventsTests
    {
        static readonly string LevelPath = Path.Combine(AppContext.BaseDirectory, "Levels", "events.xml");

        /// <summary>
        /// Moves the player straight to a spot, then runs frames so touch events there can fire.
        /// The default is 2 frames; 0 only sets the position, leaving the next key press to act
        /// first.
        /// </summary>
        static void Put(PlatformerGame game, float x, float y, int frames = 2)
        {
            Level(game).Player.Position = new Vector2(x, y);
            Frames(game, frames);
        }

        /// <summary>
        /// Holds the key for the given number of frames, then releases all keys with Hold().
        /// </summary>
        static void Press(PlatformerGame game, Keys key, int frames)
        {
            Hold(key);
            Frames(game, frames);
            Hold();
        }

        [Fact]
        public void WalkingThroughTriggersHidesShowsDestroysDropsAndOnlyWithTheKeyOpensTheWall()
        {
            // Runs the same walk twice, once with the key gem and once without it, so the last
            // three asserts flip with withKey.
            foreach (bool withKey in new[] { true, false })
                using (PlatformerGame game = Start(LevelPath))
                {
                    Level level = Level(game);
                    if (!withKey) level.gems.RemoveAll(g => g.Name == "key");
                    Hold(Keys.Right);
                    // Walks right for at most 200 frames or until X reaches 510. Without the key
                    // the wall stops the player short of 510, which the last assert checks.
                    for (int i = 0; i < 200 && level.Player.Position.X < 510; i++) game.RunOneFrame();
                    Hold();
                    // SingleOrDefault returns null for names no longer in the lists, which is how
                    // the test checks that e2 and g3 were destroyed.
                    Func<string, Enemy> enemy = name => level.enemies.SingleOrDefault(e => e.Name == name);
                    Func<string, Gem> gem = name => level.gems.SingleOrDefault(g => g.Name == name);
                    Assert.False(enemy("e1").Visible);
                    Assert.True(gem("g1").Visible);
                    Assert.False(gem("g2").Visible);
                    // These results hold either way; only tile 16,12, enemy e4 and the player's X
                    // depend on the key.
                    Assert.Equal(TileCollision.Hidden, level.tiles[5, 12].Collision);
                    Assert.Null(enemy("e2"));
                    Assert.Null(gem("g3"));
                    Assert.Null(level.tiles[8, 9]);
                    Assert.Equal(TileCollision.Impassable, level.tiles[10, 9].Collision);
                    Assert.True(enemy("e3").Position.Y > 270);
                    Assert.True(level.tiles[14, 9].IsShifting);
                    Assert.Equal(withKey, level.tiles[16, 12].Collision == TileCollision.Hidden);
                    Assert.Equal(withKey, enemy("e4").Visible);
                    Assert.Equal(withKey, level.Player.Position.X >= 510);
                }
        }

        [Fact]
        public void WallSidesAndUndersideFireTheirOwnEvents()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                // Each side is tested by placing the player just outside the wall and pressing
                // toward it for a few frames; Message names the side whose event fired. The last
                // case holds Up for 15 frames from below to reach the underside.
                Put(game, 140, 390);
                Press(game, Keys.Right, 3);
                Assert.Equal("left", Level(game).Message);
                Put(game, 198, 390);
                Press(game, Keys.Left, 3);
                Assert.Equal("right", Level(game).Message);
                Put(game, 258, 390, 5);
                Press(game, Keys.Up, 15);
                Assert.Equal("bottom", Level(game).Message);
            }
        }

        [Fact]
        public void DownSpawnsAndShootsTriggersWriteTextSwitchPsychoModeAndMusicTopJumps()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                Level level = Level(game);
                // With 0 frames, the Down tap is the first frame at the new spot. It spawns a gem
                // and an enemy at fixed positions and fires one projectile.
                Put(game, 48, 390, 0);
                Tap(game, Keys.Down);
                Assert.Contains(level.gems, g => g.basePosition == new Vector2(270, 270));
                Assert.Contains(level.enemies, e => e.Position == new Vector2(360, 180));
                Assert.Single(level.shootMan.projectiles);
                Put(game, 108, 390);
                Assert.Equal("psycho", level.Message);
                Assert.True(level.PsychoMode);
                // MediaPlayer's queue is global, so the active song's name shows which track the
                // trigger at 108 started and which one the trigger at 138 switched to.
                Assert.Equal("retro", MediaPlayer.Queue.ActiveSong.Name);
                Put(game, 138, 390);
                Assert.False(level.PsychoMode);
                Assert.Equal("field", MediaPlayer.Queue.ActiveSong.Name);
                // The floor is at y 390, so a Y below 200 after 12 frames means the player was
                // thrown well upward from this spot.
                Put(game, 540, 355, 12);
                Assert.True(level.Player.Position.Y < 200);
            }
        }

        [Fact]
        public void DeathRestartsAtTheCheckpointAndF6StandsThePlayerWhereF5Saved()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                // F6 before anything is saved leaves the level as it is.
                File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "tmp.syobonlevel.xml"));
                Level first = Level(game);
                Press(game, Keys.F6, 1);
                Assert.Same(first, Level(game));
                Put(game, 378, 390);
                Assert.Equal("Checkpoint reached!", Level(game).Message);
                // K then Enter restarts after death. The new player stands at 375,390, not at the
                // 378 where the checkpoint was touched, so the position comes from the checkpoint.
                Press(game, Keys.K, 1);
                Tap(game, Keys.Enter);
                Assert.True(Level(game).Player.IsAlive);
                Assert.Equal(new Vector2(375, 390), Level(game).Player.Position);
                // F5 saves with the player at 258, and the player then moves to 48. Finding them
                // at 255 after F6 and 30 frames shows the saved state was loaded and the player
                // stayed alive.
                Put(game, 258, 390, 0);
                Press(game, Keys.F5, 1);
                Put(game, 48, 390, 0);
                Press(game, Keys.F6, 1);
                Frames(game, 30);
                Assert.True(Level(game).Player.IsAlive);
                Assert.Equal(new Vector2(255, 390), Level(game).Player.Position);
            }
        }

        [Fact]
        public void LockedPortalLeadsToTheGivenTileWithTheKeyAndTheWayBackResumesTheLevel()
        {
            // A random suffix keeps the file names unique in the shared folder. The sub name
            // replaces @SUB@ in the level text, so the portal in the written level names the other
            // file.
            string main = "events_main_" + Guid.NewGuid().ToString("N").Substring(0, 8), sub = main.Replace("main", "sub");
            string text = File.ReadAllText(LevelPath).Replace("@SUB@", sub);
            foreach (string name in new[] { main, sub })
                File.WriteAllText(Path.Combine(LevelFolder, name + ".syobonlevel.xml"), text);
            try
            {
                using (PlatformerGame game = Start())
                {
                    // Two Down presses and Enter open the level list; up to 50 more Down presses
                    // look for the written main level.
                    Tap(game, Keys.Down);
                    Tap(game, Keys.Down);
                    Tap(game, Keys.Enter);
                    for (int i = 0; i < 50 && Get<Menu>(game, "main_Menu").GetSelectedName() != main; i++)
                        Tap(game, Keys.Down);
                    Tap(game, Keys.Enter);
                    Level start = Level(game);
                    // Without the key, Down at the portal does nothing, so the Level instance
                    // stays the same.
                    Put(game, 18, 390, 0);
                    Tap(game, Keys.Down);
                    Assert.Same(start, Level(game));
                    // Walking right from 300 picks up the key, which is recorded by name in
                    // CollectedItems.
                    Put(game, 300, 390, 0);
                    Press(game, Keys.Right, 15);
                    Assert.Contains("key", start.CollectedItems);
                    // With the key, Down at the portal loads the sub level and stands the player
                    // at 300,390.
                    Put(game, 18, 390, 20);
                    Tap(game, Keys.Down);
                    Assert.Equal(sub, Get<string>(game, "level_loaded"));
                    Assert.Equal(new Vector2(300, 390), Level(game).Player.Position);
                    // Down again returns the very same Level instance, so the main level resumes
                    // instead of being reloaded.
                    Tap(game, Keys.Down);
                    Assert.Same(start, Level(game));
                    Assert.Equal(main, Get<string>(game, "level_loaded"));
                }
            }
            finally
            {
                foreach (string name in new[] { main, sub })
                    File.Delete(Path.Combine(LevelFolder, name + ".syobonlevel.xml"));
            }
        }

        [Fact]
        public void ElevatorsTurnAtTheirEndsAndTilesGemsAndRotatingNodesActOnThePlayer()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                Level level = Level(game);
                Elevator lift = (Elevator)level.tiles[15, 9];
                float low = 0, high = 0;
                // ShiftY is tracked at both ends over 150 frames. Ranges of about -32 to -30 and
                // 30 to 32 show the lift moves about one tile each way before turning.
                for (int i = 0; i < 150; i++)
                {
                    game.RunOneFrame();
                    low = Math.Min(low, lift.ShiftY);
                    high = Math.Max(high, lift.ShiftY);
                }
                Assert.InRange(low, -32, -30);
                Assert.InRange(high, 30, 32);
                // Down at 468 stops the lift; ShiftY must then stay fixed for ten frames.
                Put(game, 468, 390, 0);
                Tap(game, Keys.Down);
                float stopped = lift.ShiftY;
                Frames(game, 10);
                Assert.Equal(stopped, lift.ShiftY);

                // Jumping up into tiles 17, 19 and 21 from inside each column hits three kinds of
                // block: one turns solid, one is removed and one is pushed up, shown by a negative
                // ShiftY. The 30 frames between jumps let each block settle.
                foreach (int x in new[] { 17, 19, 21 })
                {
                    Put(game, x * 30 + 18, 390);
                    Press(game, Keys.Up, 12);
                    Frames(game, 30);
                }
                Assert.Equal(TileCollision.Impassable, level.tiles[17, 9].Collision);
                Assert.Null(level.tiles[19, 9]);
                Assert.True(level.tiles[21, 9].ShiftY < 0);
                // 618 is 20 * 30 + 18, so standing there on floor tile 20 must push it down,
                // giving a positive ShiftY.
                Put(game, 618, 390, 5);
                Assert.True(level.tiles[20, 13].ShiftY > 0);

                Put(game, 418, 390);
                Assert.Equal("touched", level.Message);
                Assert.Contains(level.gems, g => g.Name == "touch");
                // The player is put 15 pixels below the first rotating object's current position,
                // and touching it must kill them.
                Vector2 fireball = level.RotatingNodes[0].Objects[0].Position;
                Put(game, fireball.X, fireball.Y + 15);
                Assert.False(level.Player.IsAlive);
                Tap(game, Keys.Enter);
                // After the restart, the player at 265,345 touches the deadly gem named bad, which
                // kills them; the new level's gems no longer include bad.
                Put(game, 265, 345);
                Assert.False(Level(game).Player.IsAlive);
                Assert.DoesNotContain(Level(game).gems, g => g.Name == "bad");
            }
        }

        [Fact]
        public void BecomeFriendlyAndBecomeDeadlySwitchTheNamedGem()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                Level level = Level(game);
                Gem bad = level.gems.Single(g => g.Name == "bad");
                // An Event built in code with one vector targets @gem:bad. Changing that same
                // vector's action between BecomeFriendly and BecomeDeadly switches the gem's
                // Deadly flag both ways.
                Event e = new Event();
                e.EventVectors.Add(new EventVector("@gem:bad", EventAction.BecomeFriendly));
                level.Player.ExecuteEvent(e, null, new GameTime());
                Assert.False(bad.Deadly);
                e.EventVectors[0].EventAction = EventAction.BecomeDeadly;
                level.Player.ExecuteEvent(e, null, new GameTime());
                Assert.True(bad.Deadly);
            }
        }

        [Fact]
        public void EditorCopiesKeepAHiddenTilesImageAndTakeSpawnedEnemiesAndARotatingObjectShowsItsPlace()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                Level level = Level(game);
                // A floor tile made hidden is cloned, and the clone must still have a texture even
                // after it is made impassable.
                Tile tile = level.tiles[0, 13];
                tile.Collision = TileCollision.Hidden;
                Tile copy = tile.Clone();
                copy.Collision = TileCollision.Impassable;
                Assert.NotNull(copy.Texture);
                // As SpawnEnemy makes it, with no SpriteSet.
                Enemy spawned = new Enemy(level, new Vector2(360, 180), "Enemie2");
                // Clone(12, 6) must set tileX to 12 even though this enemy has no SpriteSet.
                Assert.Equal(12, spawned.Clone(12, 6).tileX);
                RotatingObject fireball = level.RotatingNodes[0].Objects[0];
                // The converter's text has no space after X: but one after Y:, and the assert
                // fixes that exact format.
                Assert.Equal("X:105, Y: 150", new RotatingObjectConverter().ConvertTo(fireball, typeof(string)));
            }
        }

        [Fact]
        public void SavedLevelLoadsBackTheSame()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                Level level = Level(game);
                string file = Path.Combine(Path.GetTempPath(), "events_" + Guid.NewGuid().ToString("N") + ".xml");
                try
                {
                    // Saves to a temp file, loads it into a new Level and checks one field of each
                    // kind of object. The player's position is copied first, so comparing the two
                    // levels' Save() output covers everything else apart from where the player
                    // stands.
                    new LevelReaderWriter(level).Save(file);
                    Level copy = new Level(game.Services, game);
                    new LevelReaderWriter(copy).Load(file);
                    Elevator lift = Assert.IsType<Elevator>(copy.tiles[15, 9]);
                    Assert.Equal(new[] { 300, 240 }, new[] { lift.StartPos.Y, lift.EndPos.Y });
                    Assert.Equal(EventAction.Hide, copy.enemies[0].Event[0].EventVectors[0].EventAction);
                    Assert.Equal("Backgrounds/Hills", copy.Layers[0].TextureName);
                    Assert.Equal(new Vector2(105, 150), copy.RotatingNodes[0].Position);
                    Assert.Equal("rain", copy.ParticleSettings[0].Name);
                    Assert.Equal("puff", copy.AdvancedParticleSettings[0].Name);
                    copy.Player.Position = level.Player.Position;
                    Assert.Equal(new LevelReaderWriter(level).Save(), new LevelReaderWriter(copy).Save());
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }
    }
}
