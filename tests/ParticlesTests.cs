/*
 * Tests the particle engines of the fx_particles level. The rain emitter follows the player and
 * the smoke plume stays fixed, until the Question block's event switches the rain and plume off
 * and the explosion and smoke on. WalkIntoTheBlock drives that event for both tests.
 */
using System.Collections;
using System.IO;
using AdvancedParticleEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SimpleParticleEngine;
using Xunit;
using static SyobonAction4.Tests.GameHarness;

namespace SyobonAction4.Tests
{
    public class ParticlesTests
    {
        static readonly string LevelPath = Path.Combine("Levels", "fx_particles.xml");

        // Pushes the player right into the Question block at (6, 12), whose Left event turns
        // "rain" and "plume" off and "boom" on.
        static void WalkIntoTheBlock(PlatformerGame game)
        {
            Hold(Keys.Right);
            // 60 frames to the right push the player into the block, and the extra frame after
            // release lets the event's effects apply.
            Frames(game, 60);
            Hold();
            Frames(game, 1);
        }

        [Fact]
        public void RainFollowsThePlayerUntilTheTileEventDisablesIt()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                Frames(game, 5);
                Level level = Level(game);
                ParticleEngine rain = level.ParticleEngines[0];
                Assert.True(rain.IsActive);
                // The particle list is private and is read by reflection; five frames have already
                // emitted some.
                Assert.NotEmpty(Get<IList>(rain, "particles"));
                // The emitter sits 15 pixels above the player's position.
                Assert.Equal(level.Player.Position - new Vector2(0, 15), rain.EmitterLocation);

                WalkIntoTheBlock(game);
                Assert.False(rain.IsActive);
            }
        }

        [Fact]
        public void SmokeStaysOnItsTileAndTheTileEventSwapsItForTheExplosion()
        {
            using (PlatformerGame game = Start(LevelPath))
            {
                Frames(game, 5);
                Level level = Level(game);
                SmokePlumeParticleSystem plume = level.SmokePlumes[0];
                Assert.True(plume.IsActive);
                Assert.Equal(new Vector2(315, 345), plume.Position);
                // The countdown to the plume's next action lies within one period.
                Assert.InRange(plume.TimeUntilAction, 0.0, plume.Period);
                Assert.False(level.Explosions[0].IsActive || level.Smoke[0].IsActive);

                WalkIntoTheBlock(game);
                Assert.False(plume.IsActive);
                double countdown = plume.TimeUntilAction;
                Assert.True(level.Explosions[0].IsActive && level.Smoke[0].IsActive);
                // The explosion takes the player's position before the player moves in a frame,
                // so the player comes to rest first.
                Frames(game, 10);
                // Once switched off, the plume's countdown stops changing.
                Assert.Equal(countdown, plume.TimeUntilAction);
                Assert.Equal(level.Player.Position - new Vector2(0, 15), level.Explosions[0].Position);
            }
        }
    }
}
