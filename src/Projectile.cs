/*
 * Moves a sprite under constant acceleration, where Velocity acts as the acceleration and Speed as
 * the rate of motion. Update adds Velocity times the elapsed seconds to Speed, then Speed times
 * the elapsed seconds to Position, and rebuilds a 10x10 BoundingBox from the new position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyobonAction4 {
    public class Projectile {
        public Vector2  Position { get; set; }
        public Vector2 Velocity { get; set; }
        public Texture2D Texture { get; set; }
        public Vector2 Speed { get; set; }
        public bool IsExplosive { get; set; }
        public bool IsFriendly { get; set; }
        public Rectangle BoundingBox { get; set; }

        /// <summary>
        /// Leaves Texture null, but Update and Draw read its size.
        /// </summary>
        public Projectile() {
        }

        public Projectile(Vector2 Position, Vector2 Velocity, Vector2 Speed, Texture2D Texture, bool IsExplosive, bool IsFriendly) {
            this.Position = Position;
            this.Velocity = Velocity;
            this.Texture = Texture;
            this.Speed = Speed;
            this.IsExplosive = IsExplosive;
            this.IsFriendly = IsFriendly;
            // The box is centred on the drawn sprite, as Update places it.
            this.BoundingBox = new Rectangle((int)
                Position.X - Texture.Width/2 - 5,
                (int)Position.Y - Texture.Height/2 - 5,
                10,
                10);
        }

        public void Update(GameTime gameTime) {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Speed changes before Position, so the new speed moves the sprite this frame.
            // Velocity (0,600), Speed (0,0) and 0.1 s give Speed (0,60) and a 6-pixel move.
            Speed += Velocity * elapsed;
            Position += Speed * elapsed;
            this.BoundingBox = new Rectangle(
                (int)Position.X - Texture.Width/2 - 5,
                (int)Position.Y - Texture.Height/2 - 5,
                10,
                10);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch) {
            // The destination is full texture size, with its top-left one texture width and height
            // up and left of Position.
            Rectangle Source = new Rectangle((int)Position.X - Texture.Width, (int)Position.Y - Texture.Height, this.Texture.Width, this.Texture.Height);
            spriteBatch.Draw(Texture, Source, Color.White);
        }
    }
}
