/*
 * Draws a parallax background from three textures loaded as basePath_0 to basePath_2. Two adjacent
 * textures are tiled horizontally, offset by the camera position scaled by the scroll rates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SyobonAction4 {
    public class Layer {
        public Texture2D[] Textures { get; set; }
        public double ScrollRateX { get; set; }
        public double ScrollRateY { get; set; }

        public string TextureName { get; set; }

        public Layer(ContentManager content, string basePath, double scrollRateX, double scrollRateY) {
            TextureName = basePath;
            this.Textures = new Texture2D[3];

            for (int i = 0; i < 3; i++) {
                Textures[i] = content.Load<Texture2D>(basePath + "_" + i);
            }

            this.ScrollRateX = scrollRateX;
            this.ScrollRateY = scrollRateY;
        }

        /// <summary>
        /// Leaves Textures null; Draw reads them, so they must be set first.
        /// </summary>
        public Layer() {

        }

        public void Draw(SpriteBatch spriteBatch, float cameraPositionX, float cameraPositionY, float levelHeight)
        {
            int textureWidth = Textures[0].Width;
            int textureHeight = Textures[0].Height;

            float offsetX = cameraPositionX * (float)ScrollRateX;
            // Measured from the level bottom: levelHeight minus camera Y minus 450, scaled by
            // ScrollRateY.
            float offsetY = (levelHeight - cameraPositionY - 450) * (float)ScrollRateY;

            // Counts the whole texture widths scrolled. With width 800 and offsetX 1000,
            // firstLayer is 1 and offsetX becomes -200, so texture 1 is drawn at -200 and texture
            // 2 at 600.
            int firstLayer = (int)Math.Floor(offsetX / textureWidth);
            int secondLayer = firstLayer + 1;

            offsetX = (offsetX / textureWidth - firstLayer) * -textureWidth;
            // A zero or negative ScrollRateY pins the layer to the top of the screen.
            if (ScrollRateY > 0)
            {
                spriteBatch.Draw(Textures[firstLayer % Textures.Length], new Vector2(offsetX, offsetY), Color.White);
                spriteBatch.Draw(Textures[secondLayer % Textures.Length], new Vector2(offsetX + textureWidth, offsetY), Color.White);
            }
            else
            {
                spriteBatch.Draw(Textures[firstLayer % Textures.Length], new Vector2(offsetX, 0), Color.White);
                spriteBatch.Draw(Textures[secondLayer % Textures.Length], new Vector2(offsetX + textureWidth, 0), Color.White);
            }
        }
    }
}
