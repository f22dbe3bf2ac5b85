using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyobonAction4;

namespace AdvancedParticleEngine
{
    /// <summary>
    /// The kinds of advanced particle effects a level can hold.
    /// </summary>
    public enum ParticleType
    {
        Smoke,
        Explosion
    }

    /// <summary>
    /// A time-based particle system with a fixed pool: each effect is a burst of particles, and
    /// the pool holds enough for howManyEffects full bursts at once; a burst that finds the pool
    /// full is cut short. Update only runs the continuous emitter. The particles age in Draw,
    /// which Level calls every frame whether or not the system is active, so bursts fired with
    /// FireAction animate and fade out even while the system is inactive.
    /// </summary>
    public abstract class ParticleSystem
    {
        protected class Particle
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public Vector2 Acceleration;
            public float Lifetime;
            public float Age;
            public float Size;
            public float Rotation;
            public float RotationSpeed;
        }

        private readonly int howManyEffects;
        private readonly int minParticles;
        private readonly int maxParticles;
        private readonly BlendState blendState;
        private Particle[] particles;
        private Vector2 origin;

        public Texture2D texture;

        public string Name { get; set; }
        public bool IsContinous { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// Seconds between two effects of a continuous system.
        /// </summary>
        public double Period { get; set; }

        /// <summary>
        /// Seconds left until a continuous system fires its next effect at Position.
        /// </summary>
        public double TimeUntilAction { get; set; }

        /// <summary>
        /// Size factor of the particles. Level settings leave it at 0 when unset, so a value of 0
        /// or less means 1.
        /// </summary>
        public double Scale { get; set; }

        public Vector2 Position { get; set; }

        protected ParticleSystem(int howManyEffects, int minParticles, int maxParticles, BlendState blendState)
        {
            this.howManyEffects = howManyEffects;
            this.minParticles = minParticles;
            this.maxParticles = maxParticles;
            this.blendState = blendState;
        }

        /// <summary>
        /// Takes the particle origin from the texture, which must be set before.
        /// </summary>
        public void LoadContent()
        {
            this.origin = new Vector2(this.texture.Width / 2f, this.texture.Height / 2f);
        }

        /// <summary>
        /// Creates the particle pool, all particles dead.
        /// </summary>
        public void Initialize()
        {
            this.particles = new Particle[this.howManyEffects * this.maxParticles];
            for (int i = 0; i < this.particles.Length; i++)
            {
                this.particles[i] = new Particle();
            }
        }

        /// <summary>
        /// Counts down to the next effect of a continuous system and fires it at Position.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (this.IsContinous)
            {
                this.TimeUntilAction -= gameTime.ElapsedGameTime.TotalSeconds;
                if (this.TimeUntilAction <= 0)
                {
                    this.FireAction(this.Position);
                    this.TimeUntilAction = this.Period;
                }
            }
        }

        /// <summary>
        /// Fires one effect at once at the given world position.
        /// </summary>
        public void FireAction(Vector2 where)
        {
            float scale = this.Scale > 0 ? (float)this.Scale : 1f;
            int count = PlatformerGame.randomize.Next(this.minParticles, this.maxParticles + 1);
            foreach (Particle particle in this.particles)
            {
                if (count == 0)
                {
                    break;
                }
                if (particle.Age < particle.Lifetime)
                {
                    continue;
                }
                particle.Position = where;
                particle.Age = 0f;
                particle.Rotation = RandomBetween(0f, MathHelper.TwoPi);
                this.InitializeParticle(particle);
                particle.Size *= scale;
                count--;
            }
        }

        /// <summary>
        /// Ages the particles by the frame time and draws the live ones, fading them out as they
        /// age. Level has begun the SpriteBatch with its own settings and the camera transform;
        /// this restarts it with the system's blend state and leaves it begun as Level had it.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Matrix transform)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            bool anyAlive = false;
            foreach (Particle particle in this.particles)
            {
                if (particle.Age < particle.Lifetime)
                {
                    particle.Velocity += particle.Acceleration * elapsed;
                    particle.Position += particle.Velocity * elapsed;
                    particle.Rotation += particle.RotationSpeed * elapsed;
                    particle.Age += elapsed;
                    anyAlive |= particle.Age < particle.Lifetime;
                }
            }

            if (!anyAlive)
            {
                return;
            }

            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, this.blendState, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, null, transform);
            foreach (Particle particle in this.particles)
            {
                if (particle.Age < particle.Lifetime)
                {
                    float t = particle.Age / particle.Lifetime;
                    spriteBatch.Draw(this.texture, particle.Position, null, Color.White * (1f - t), particle.Rotation,
                        this.origin, particle.Size * (0.75f + 0.5f * t), SpriteEffects.None, 0f);
                }
            }
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp,
                DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, transform);
        }

        /// <summary>
        /// Sets a new particle's Velocity, Acceleration, Lifetime (seconds), Size and
        /// RotationSpeed; Position, Age and Rotation are already set.
        /// </summary>
        protected abstract void InitializeParticle(Particle particle);

        protected static float RandomBetween(float min, float max)
        {
            return min + (float)PlatformerGame.randomize.NextDouble() * (max - min);
        }

        /// <summary>
        /// A unit vector in a random direction.
        /// </summary>
        protected static Vector2 RandomDirection()
        {
            float angle = RandomBetween(0f, MathHelper.TwoPi);
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }
    }

    /// <summary>
    /// A slow plume of smoke that rises and spreads.
    /// </summary>
    public class SmokePlumeParticleSystem : ParticleSystem
    {
        public SmokePlumeParticleSystem(int howManyEffects)
            : base(howManyEffects, 3, 5, BlendState.AlphaBlend)
        {
        }

        protected override void InitializeParticle(Particle particle)
        {
            particle.Velocity = new Vector2(RandomBetween(-15f, 15f), -RandomBetween(30f, 60f));
            particle.Acceleration = new Vector2(RandomBetween(-10f, 10f), 0f);
            particle.Lifetime = RandomBetween(2f, 4f);
            particle.Size = RandomBetween(0.5f, 1f);
            particle.RotationSpeed = RandomBetween(-0.5f, 0.5f);
        }
    }

    /// <summary>
    /// The fiery part of an explosion: a quick additive burst flying outward and slowing down.
    /// </summary>
    public class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem(int howManyEffects)
            : base(howManyEffects, 20, 25, BlendState.Additive)
        {
        }

        protected override void InitializeParticle(Particle particle)
        {
            particle.Velocity = RandomDirection() * RandomBetween(40f, 160f);
            particle.Lifetime = RandomBetween(0.5f, 1f);
            particle.Acceleration = -particle.Velocity / particle.Lifetime;
            particle.Size = RandomBetween(0.3f, 0.6f);
            particle.RotationSpeed = RandomBetween(-1f, 1f);
        }
    }

    /// <summary>
    /// The smoke left by an explosion: slower and longer-lived than the fire, drifting upward.
    /// </summary>
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(int howManyEffects)
            : base(howManyEffects, 8, 12, BlendState.AlphaBlend)
        {
        }

        protected override void InitializeParticle(Particle particle)
        {
            particle.Velocity = RandomDirection() * RandomBetween(20f, 60f);
            particle.Lifetime = RandomBetween(1f, 2.5f);
            particle.Acceleration = -particle.Velocity / particle.Lifetime + new Vector2(0f, -15f);
            particle.Size = RandomBetween(0.6f, 1.2f);
            particle.RotationSpeed = RandomBetween(-0.5f, 0.5f);
        }
    }
}
