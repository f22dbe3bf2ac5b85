/*
 * Moves a tile back and forth between two pixel bounds while it is active, along either the
 * vertical or the horizontal axis. Each Update adds elapsed seconds times ShiftVelocity to the
 * tile's shift offset. It reverses direction once the tile's pixel position (tile index times tile
 * size, plus the shift) passes StartPos or EndPos.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyobonAction4
{

    public class Elevator : Tile
    {
        public bool Active { get; set; }
        public ElevatorDirectionH DirectionH { get; set; }
        public ElevatorDirectionV DirectionV { get; set; }

        public TilePosition StartPos { get; set; }
        public TilePosition EndPos { get; set; }

        public override bool Update(GameTime gameTime)
        {
            if (this.Active)
            {
                // Flags the tile as shifting on every frame while it is active.
                IsShifting = true;

                var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                // A zero horizontal direction selects vertical travel; otherwise only the
                // horizontal axis moves.
                if (DirectionH == 0)
                {
                    switch (DirectionV)
                    {
                        case ElevatorDirectionV.Down:
                            // Math.Abs means only the enum's integer value sets the sign of the
                            // step. For example, 0.016 seconds at a ShiftVelocity of 100 moves the
                            // tile 1.6 pixels per frame.
                            ShiftY += ((int)DirectionV * Math.Abs(elapsed * ShiftVelocity));
                            // The turn needs both conditions: the pixel position is past
                            // StartPos.Y and the offset is positive.
                            if (((this.Y * Tile.Height) + this.ShiftY) > StartPos.Y && ShiftY > 0)
                            {
                                this.DirectionV = ElevatorDirectionV.Up;
                            }
                            break;
                        case ElevatorDirectionV.Up:
                            ShiftY += ((int)DirectionV * Math.Abs(elapsed * ShiftVelocity));
                            if (((this.Y * Tile.Height) + this.ShiftY) < EndPos.Y && ShiftY < 0)
                            {
                                this.DirectionV = ElevatorDirectionV.Down;
                            }
                            break;
                    }
                }
                else
                {
                    switch (DirectionH)
                    {
                        case ElevatorDirectionH.Right:
                            ShiftX += ((int)DirectionH * Math.Abs(elapsed * ShiftVelocity));
                            // This is the same bounce test as the vertical case, using tile width
                            // and the X bounds.
                            if (((this.X * Tile.Width) + this.ShiftX) > StartPos.X && ShiftX > 0)
                            {
                                this.DirectionH = ElevatorDirectionH.Left;
                            }
                            break;
                        case ElevatorDirectionH.Left:
                            ShiftX += ((int)DirectionH * Math.Abs(elapsed * ShiftVelocity));
                            if (((this.X * Tile.Width) + this.ShiftX) < EndPos.X && ShiftX < 0)
                            {
                                this.DirectionH = ElevatorDirectionH.Right;
                            }
                            break;
                    }
                }
            }
            // Returns false on every call, whether or not the tile moved.
            return false;
        }

        public Elevator(Texture2D texture, TileCollision collision)
        {
            this.isEditor = false;
            this.Texture = texture;
            this.Collision = collision;
            this.Event = new List<Event>();
            StartPos = new TilePosition();
            EndPos = new TilePosition();
        }

        /// <summary>
        /// Starts with no texture and Impassable collision; both constructors create an empty event
        /// list and new start and end positions.
        /// </summary>
        public Elevator()
        {
            this.Event = new List<Event>();
            this.Texture = null;
            this.isEditor = false;
            this.Collision = TileCollision.Impassable;
            StartPos = new TilePosition();
            EndPos = new TilePosition();
        }
    }
}
