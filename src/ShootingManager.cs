/*
 * Owns a list of projectiles. Shoot appends a new projectile, Update and Draw pass the call to
 * each one in list order, and Clear empties the list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace SyobonAction4 {
    public class ShootingManager {
        public List<Projectile> projectiles;
        public DateTime lastShot;

        public ShootingManager() {
            projectiles = new List<Projectile>();
        }

        public void Update(GameTime gameTime) {
            // Nothing here removes a projectile, so the list keeps every shot until Clear.
            foreach (Projectile projectile in projectiles) {
                projectile.Update(gameTime);
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch) {
            foreach (Projectile projectile in projectiles) {
                projectile.Draw(gameTime, spriteBatch);
            }
        }

        public void Shoot(Vector2 Position, Vector2 Velocity, Vector2 Speed, Texture2D Texture, bool IsExplosive, bool IsFriendly) {
            // The new projectile builds its bounding box at once, so Texture must not be null.
            projectiles.Add(new Projectile(Position, Velocity, Speed, Texture, IsExplosive, IsFriendly));
        }

        public void Clear() {
            projectiles.Clear();
        }
    }
}
