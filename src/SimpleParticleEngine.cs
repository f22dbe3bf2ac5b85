using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyobonAction4;

namespace SimpleParticleEngine
{
    /// <summary>
    /// How the particles of a ParticleEngine are placed and move.
    /// </summary>
    public enum ParticleType
    {
        /// <summary>Falls over a view-sized area centred on the emitter.</summary>
        Rain,
        /// <summary>Bursts out from the emitter in every direction.</summary>
        Centered,
        /// <summary>Drops from the emitter.</summary>
        Falling,
        /// <summary>Climbs from the emitter.</summary>
        Rising
    }

    /// <summary>
    /// A sprite particle emitter that works in update steps: each particle lives a fixed number
    /// of Update calls and is drawn in world coordinates inside the caller's SpriteBatch.
    /// </summary>
    public class ParticleEngine
    {
        /// <summary>
        /// Size of the view in pixels; rain is spawned over an area this size around the emitter.
        /// </summary>
        private const int ViewWidth = 660;
        private const int ViewHeight = 450;

        private class Particle
        {
            public Texture2D Texture;
            public Vector2 Position;
            public Vector2 Velocity;
            public Color Color;
            public int TTL;
        }

        private readonly List<Texture2D> textures;
        private readonly List<Particle> particles = new List<Particle>();
        // numberParticles is the most particles alive at once and increaseParticles how many new
        // ones are emitted per Update (fewer when that would pass numberParticles).
        private readonly int numberParticles;
        private readonly int increaseParticles;
        private readonly int ttl;
        private readonly bool changingColor;
        private readonly ParticleType type;
        private bool stopped;

        public string Name { get; }
        public bool IsActive { get; set; }
        public Vector2 EmitterLocation { get; set; }

        public ParticleEngine(List<Texture2D> textures, Vector2 location, int numberParticles, int increaseParticles,
            int ttl, bool changingColor, ParticleType type, string name)
        {
            this.textures = textures;
            this.EmitterLocation = location;
            this.numberParticles = numberParticles;
            this.increaseParticles = increaseParticles;
            this.ttl = ttl;
            this.changingColor = changingColor;
            this.type = type;
            this.Name = name;
        }

        /// <summary>
        /// Moves and ages the particles, removes the dead ones and emits new ones unless stopped.
        /// </summary>
        public void Update()
        {
            for (int i = this.particles.Count - 1; i >= 0; i--)
            {
                Particle particle = this.particles[i];
                particle.Position += particle.Velocity;
                if (--particle.TTL <= 0)
                {
                    this.particles.RemoveAt(i);
                }
            }

            if (this.stopped || this.textures.Count == 0)
            {
                return;
            }

            for (int i = 0; i < this.increaseParticles && this.particles.Count < this.numberParticles; i++)
            {
                this.particles.Add(this.CreateParticle());
            }
        }

        /// <summary>
        /// Ends the emission for good; the particles already alive live out their TTL.
        /// </summary>
        public void Stop()
        {
            this.stopped = true;
        }

        /// <summary>
        /// Draws the particles. The SpriteBatch must already be begun with the camera transform.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (Particle particle in this.particles)
            {
                Vector2 origin = new Vector2(particle.Texture.Width / 2f, particle.Texture.Height / 2f);
                spriteBatch.Draw(particle.Texture, particle.Position, null, particle.Color, 0f, origin, 1f,
                    SpriteEffects.None, 0f);
            }
        }

        private Particle CreateParticle()
        {
            Random random = PlatformerGame.randomize;
            Vector2 position = this.EmitterLocation;
            Vector2 velocity;
            switch (this.type)
            {
                case ParticleType.Rain:
                    position += new Vector2(random.Next(-ViewWidth / 2, ViewWidth / 2), random.Next(-ViewHeight / 2, ViewHeight / 2));
                    velocity = new Vector2(RandomBetween(random, -0.5f, 0.5f), RandomBetween(random, 6f, 10f));
                    break;
                case ParticleType.Centered:
                    double angle = random.NextDouble() * MathHelper.TwoPi;
                    velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * RandomBetween(random, 1f, 3f);
                    break;
                case ParticleType.Falling:
                    velocity = new Vector2(RandomBetween(random, -0.5f, 0.5f), RandomBetween(random, 1f, 3f));
                    break;
                default:
                    velocity = new Vector2(RandomBetween(random, -0.5f, 0.5f), -RandomBetween(random, 1f, 3f));
                    break;
            }

            return new Particle
            {
                Texture = this.textures[random.Next(this.textures.Count)],
                Position = position,
                Velocity = velocity,
                Color = this.changingColor ? PlatformerGame.GetRandomColor() : Color.White,
                TTL = this.ttl
            };
        }

        private static float RandomBetween(Random random, float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }
}
