/*
 * Gem is a level object drawn at a base position plus a vertical bounce offset, which can be
 * collected, can kill the player and plays a sound. The first constructor loads content at once.
 * The texture constructor reuses an already loaded texture. The level-only constructor needs
 * TextureName set and LoadContent called before Update or Draw. Clone builds a copy at a tile cell
 * through the texture constructor and shares this gem's Event list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace SyobonAction4 {
    public class Gem {
        [Category("General")]
        [Description("Set the name of the object to make it easier to identify.")]
        public string Name { get; set; }

        [Browsable(false)]
        public string TextureName { get; set; }
        /// <summary>
        /// Must be set, by LoadContent or the texture constructor, before Update or Draw, since
        /// both read it.
        /// </summary>
        public Texture2D texture;
        /// <summary>
        /// Set only by LoadContent, as the texture size minus 30 on each axis, so a 40x40 texture
        /// gives (10,10). Gems built with a passed-in texture, clones included, keep a zero origin.
        /// </summary>
        private Vector2 origin;

        [Browsable(false)]
        public Level Level {
            get;
            set;
        }

        #region items

        private SoundEffect collectedSound;

        [Category("Collect")]
        [Description("The sound played when collected this object (becomes important when Collectable is true).")]
        public string CollectedSoundName { get; set; }

        /// <summary>
        /// Resting position. Position adds Bounce to its Y.
        /// </summary>
        public Vector2 basePosition;
        private int pointValue = 1;
        public readonly Color Color = Color.Yellow;

        [Category("Collect")]
        [Description("Amount of points earned while collecting this object.")]
        public int PointValue {
            get {
                return pointValue;
            }

            set {
                pointValue = value;
            }
        }

        [Category("Appearance")]
        [Description("The frequency of bouncing (becomes important wehen NoBounce is false).")]
        public float Bounce { get; set; }

        [Category("Appearance")]
        [Description("If true, the object will be visible, either not.")]
        public bool Visible { get; set; }

        [Category("Appearance")]
        [Description("Set if the objects bounces up and down.")]
        public bool NoBounce { get; set; }

        [Category("Collect")]
        [Description("Set the dangerousness of the object, when true the player will die while hitting the object.")]
        public bool Deadly { get; set; }

        [Category("General")]
        [Description("Set the events for this object.")]
        public List<Event> Event { get; set; }

        [Category("Collect")]
        [Description("Set if the objects is a collectable object (like a coin)")]
        public bool Collectable { get; set; }

        /// <summary>
        /// Bounce moves only Y, so Position.X always equals basePosition.X.
        /// </summary>
        [Browsable(false)]
        public Vector2 Position => basePosition + new Vector2(0, Bounce);

        /// <summary>
        /// The centre sits 15 pixels right of and below Position, with radius 10, and follows the
        /// bounce. Position (100,50) gives centre (115,65).
        /// </summary>
        [Browsable(false)]
        public Circle BoundingCircle => new Circle(new Vector2(Position.X + 15, Position.Y + 15), 10);
        /// <summary>
        /// Stays -1 unless Clone assigns the cell coordinates.
        /// </summary>
        public int tileX = -1;
        public int tileY = -1;
        public Tile startTile;

        #endregion
        /// <summary>
        /// Loads the coin texture and the collected sound at once through Level.Content.
        /// </summary>
        public Gem(Level level, Vector2 position, bool nobounce = true, bool deadly = false) {
            this.Event = new List<Event>();
            this.TextureName = "Sprites/Coin";
            this.CollectedSoundName = "Sounds/coin";
            this.Level = level;
            this.basePosition = position;
            this.NoBounce = nobounce;
            this.Deadly = deadly;
            this.Collectable = true;
            this.Visible = true;
            this.LoadContent();
        }

        public Gem(Level level, Vector2 position, Texture2D texture, bool nobounce = true, bool deadly = false) {
            this.Event = new List<Event>();
            this.CollectedSoundName = "Sounds/coin";
            this.Level = level;
            this.basePosition = position;
            this.NoBounce = nobounce;
            this.Deadly = deadly;
            this.texture = texture;
            this.Collectable = true;
            this.Visible = true;
        }

        /// <summary>
        /// Loads nothing and leaves TextureName null, so TextureName must be set before
        /// LoadContent.
        /// </summary>
        public Gem(Level level) {
            this.Event = new List<Event>();
            this.CollectedSoundName = "Sounds/coin";
            this.Level = level;
            this.Collectable = true;
            this.Visible = true;
        }

        /// <summary>
        /// The sound loads only when CollectedSoundName is non-empty; otherwise collectedSound
        /// stays null and OnCollected skips it.
        /// </summary>
        public void LoadContent() {
            texture = Level.Content.Load<Texture2D>(TextureName);
            origin = new Vector2(texture.Width - 30, texture.Height - 30);
            if (!string.IsNullOrEmpty(CollectedSoundName)) {
                collectedSound = Level.Content.Load<SoundEffect>(CollectedSoundName);
            }
        }

        /// <summary>
        /// Reloads texture and sound but does not recompute origin.
        /// </summary>
        public void LoadContentAgain() {
            texture = Level.Content.Load<Texture2D>(TextureName);
            collectedSound = Level.Content.Load<SoundEffect>(CollectedSoundName);
        }

        public void Update(GameTime gameTime) {
            if (!NoBounce) {
                // The phase runs at 2 radians per second and shifts with X, so gems at different X
                // bounce out of step.
                double time = gameTime.TotalGameTime.TotalSeconds * 2 + Position.X * -.75f;
                // The offset swings within ±0.18 of the texture height; a 32-pixel texture gives
                // up to about ±5.76 pixels.
                Bounce = (float)Math.Sin(time) * .18f * texture.Height;
            }
        }

        /// <summary>
        /// A deadly gem kills the collecting player before the sound plays. PointValue and Visible
        /// are not touched here.
        /// </summary>
        public void OnCollected(Player collectedBy) {
            if (Deadly) {
                collectedBy.OnKilled(this);
            }
            collectedSound?.Play();
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch) {
            if (Visible) {
                spriteBatch.Draw(texture, Position, null, Color, 0.0f, origin, 1.0f, SpriteEffects.None, 0.0f);
            }
        }

        /// <summary>
        /// Places the copy at the cell's top-left pixel, (cellX * Tile.Width, cellY * Tile.Height),
        /// and reuses this texture without loading content. The initializer overrides the
        /// constructor's nobounce and deadly arguments. The Event list is shared, so edits to one
        /// gem's events show on the other. The cell must lie within Level.tiles.
        /// </summary>
        public Gem Clone(int cellX, int cellY) {
            return new Gem(Level, new Vector2(cellX * Tile.Width, cellY * Tile.Height), texture, true, false) {
                Collectable = this.Collectable,
                Bounce = this.Bounce,
                CollectedSoundName = this.CollectedSoundName,
                Deadly = this.Deadly,
                Event = this.Event,
                PointValue = this.PointValue,
                NoBounce = this.NoBounce,
                Visible = this.Visible,
                tileX = cellX,
                tileY = cellY,
                startTile = Level.tiles[cellX, cellY]
            };
        }
    }
}
