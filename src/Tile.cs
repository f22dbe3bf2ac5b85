using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SyobonAction4
{
    [Serializable]
    public class Tile
    {
        public const int Width = 30;
        public const int Height = 30;

        /// <summary>
        /// Width of collision rectangle associated with a tile
        /// </summary>
        public const int CollWidth = 30;

        /// <summary>
        /// Height of collision rectangle associated with a tile
        /// </summary>
        public const int CollHeight = 30;


        // Size of tiles in pixels.
        public static readonly Vector2 Size = new Vector2(Width, Height);

        /// <summary>
        /// Whether this tile is for a level editor
        /// </summary>
        public bool isEditor;

        private Texture2D texture;
        /// <summary>
        /// Gets the texture Image of this Tile
        /// </summary>
        [Browsable(false)]
        public Texture2D Texture
        {
            get
            {
                // Hidden tiles draw nothing during play but stay visible in the level editor, so
                // they can still be placed and picked.
                if (Collision == TileCollision.Hidden && !isEditor)
                    return null;
                else
                    return texture;
            }
            set 
            {
                texture = value;
            }
        }

        [Browsable(false)]
        public String TextureName { get; set; }

        private TileCollision collision;
        /// <summary>
        /// Gets the collision of this tile
        /// </summary>
        [Description("Set the collision of the tile.")]
        public TileCollision Collision
        {
            get { return collision; }
            set { collision = value; }
        }

        /// <summary>
        /// Get the X position of this tile
        /// </summary>
        public int X;

        /// <summary>
        /// Get the Y position of this tile
        /// </summary>
        public int Y;

        public float ShiftY, ShiftX;
        /// <summary>
        /// Distance in pixels the tile slides before Update reports completion.
        /// </summary>
        public int MaxShift = 1000;
        public int ShiftVelocity = 100;
        public bool IsShifting = false;
        
        /// <summary>
        /// Gets the events of this tile
        /// </summary>
        [Description("Set the events of the tile.")]
        public List<Event> Event { get; set; }

        /// <summary>
        /// A Tile object that contains a Texture and Collision type
        /// </summary>
        /// <param name="texture">The Texture of this tile</param>
        /// <param name="collision">The collision of this tile</param>
        public Tile(Texture2D texture, TileCollision collision)
        {
            isEditor = false;
            this.texture = texture;
            this.collision = collision;
            Event = new List<Event>();
        }
        /// <summary>
        /// Creates an empty and impassable tile object.
        /// </summary>
        public Tile()
        {
            // The event list is created here so callers can add events without a null check.
            Event = new List<Event>();
            this.texture = null;
            isEditor = false;
            // A blank tile blocks movement unless its collision is changed.
            this.collision = TileCollision.Impassable;
        }

        public virtual bool Update(GameTime gameTime)
        {
            // Shifting only moves the tile down. ShiftY grows by ShiftVelocity pixels per second
            // of elapsed game time; ShiftX is left untouched here.
            if(IsShifting)
            {
                float t = (float)gameTime.ElapsedGameTime.TotalSeconds;
                ShiftY += t * ShiftVelocity;
                // Reports true once the tile has slid MaxShift pixels. With the defaults of 100
                // per second and 1000, that takes about 10 seconds. ShiftY keeps growing
                // afterwards, so every later call also returns true.
                if (ShiftY >= MaxShift)
                    return true;
                else
                    return false;
            }

            // A tile that is not shifting never reports that it has finished.
            return false;
        }

        /// <summary>
        /// Builds a new Tile with the same placement, shift state, collision, image and events.
        /// </summary>
        public virtual Tile Clone()
        {
            return new Tile
            {
                Collision = this.Collision,
                Event = this.Event,
                isEditor = this.isEditor,
                IsShifting = this.IsShifting,
                MaxShift = this.MaxShift,
                ShiftVelocity = this.ShiftVelocity,
                ShiftX = this.ShiftX,
                ShiftY = this.ShiftY,
                Texture = this.texture,
                TextureName = this.TextureName,
                X = this.X,
                Y = this.Y
            };
        }
    }
}
