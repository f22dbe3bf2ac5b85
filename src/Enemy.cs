/*
 * Moves a level enemy across the tile grid and draws it. Update turns Position into tile indices
 * and picks one of several modes: flying up and down between two rows, flying sideways, walking
 * with edge checks, or walking under gravity. In the gravity mode, ApplyPhysics and
 * HandleCollisions run first and push the enemy out of solid tiles. After that, the patrol step
 * adds its own horizontal move. At walls and edges a countdown in waitTime pauses the enemy and
 * then reverses it, and Draw shows the idle animation during that pause. Level must be set before
 * LoadContent, Update or Draw, because all of them read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyobonAction4;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System.ComponentModel;

namespace SyobonAction4
{
    public class Enemy
    {
        /// <summary>
        /// Clone sets this to the level tile at the cell the copy was placed in; nothing else here
        /// writes it.
        /// </summary>
        public Tile startTile;
        
        [Browsable(false)]
        public Level Level { get; set; }
        public int Life { get; set; }
        [Browsable(false)]
        public Vector2 Position { get; set; }
        /// <summary>
        /// The sprite origin is subtracted from Position to get the frame's top-left, and
        /// localBounds is then added to it. Example: Position (100,200), origin (20,40) and
        /// localBounds (2,5,35,35) give the rectangle (82,165,35,35).
        /// </summary>
        [Browsable(false)]
        public Rectangle BoundingRectangle
        {
            get
            {
				int left = (int)System.Math.Round(Position.X - sprite.Origin.X)+ localBounds.X;
                int top = (int)System.Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;
                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }
        }

        [Browsable(true)]
        public string TextureName { get; set; }
        [Browsable(false)]
        public string SpriteSet { get; set; }

        /// <summary>
        /// All enemies have their own x/y index values in the Tiles[,]-array.
        /// </summary>
        public int tileX = -1;
        /// <summary>
        /// Both indices stay -1 unless Clone stores the grid cell the enemy was placed in.
        /// </summary>
        public int tileY = -1;

        [CategoryAttribute("Appearance"),
        Description("If true, the enemy will be visible, either not.")]
        public bool Visible { get; set; }

        [CategoryAttribute("Movement"),
        Description("Set the direction of the enemy. Left direction: enemy moves leftwards, Right direction: enemy moves rightwards. When the enemy hits a wall, the FaceDirection will be inverted.")]
        public FaceDirection FaceDirection { get; set; }

        [CategoryAttribute("Movement"),
        Description("Set the timespan, the enemy will wait to invert its FaceDirection after hitting a wall.")]
        public float MaxWaitTime { get; set; }

        [CategoryAttribute("Movement"),
        Description("Set the speed of the enemy (x-axis).")]
        public float MoveSpeed { get; set; }

        /// <summary>
        /// A negative value moves up, because screen Y decreases upward. Any non-zero value sends
        /// Update into the vertical flying branch instead of walking. The sign flips at each
        /// vertical turn.
        /// </summary>
        [CategoryAttribute("Movement"),
        Description("Set the speed of the enemy (y-axis). You have to set EndPosY and StartPosY and NotOnGround = true to make this working.")]
        public float MoveSpeed_Y { get; set; }

        /// <summary>
        /// Update compares these rows with enemyTileY. Moving down turns when enemyTileY equals
        /// StartPosY, and moving up turns when enemyTileY - 1 equals EndPosY.
        /// </summary>
        [CategoryAttribute("Movement"),
        Description("If MoveSpeed_Y is set, this value marks the lower grid row to which the enemy will fly.")]
        public int StartPosY { get; set; }

        [CategoryAttribute("Movement"),
        Description("If MoveSpeed_Y is set, this value marks the upper grid row to which the enemy will fly.")]
        public int EndPosY { get; set; }

        [CategoryAttribute("Movement"),
        Description("Set this to change the internal collision control -> true: enemy will 'fly', false: enemy's collision control will behave normally.")]
        public bool NotOnGround { get; set; }

        [CategoryAttribute("Movement"),
        Description("Set to change the collision control of the enemy. If true it won't invert its FaceDirection on an abyss and will also fall down when flying around. ")]
        public bool FollowsGravity { get; set; }

        [CategoryAttribute("General"),
        Description("Set to make the enemy killable when jumping on it.")]
        public bool Killable { get; set; }

        [CategoryAttribute("General"),
        Description("Set the name of the enemey to make it easier to identify.")]
        public string Name { get; set; }

        [CategoryAttribute("General"),
        Description("Set the events of the enemy")]
        public List<Event> Event { get; set; }

        /// <summary>
        /// Only ApplyPhysics uses this. X is rebuilt from MoveSpeed on every call, while Y carries
        /// gravity over from frame to frame.
        /// </summary>
        Vector2 velocity = Vector2.Zero;
        Animation runAnimation;
        Animation idleAnimation;
        AnimationPlayer sprite;
        /// <summary>
        /// Hitbox relative to the frame's top-left, set by LoadContent. If no idle animation is
        /// loaded it stays empty, so BoundingRectangle has zero size.
        /// </summary>
        Rectangle localBounds;
        public Texture2D editorTexture;
        public SoundEffect killSound;
        /// <summary>
        /// Countdown in seconds. While it is positive, Update makes no patrol move and Draw plays
        /// the idle animation; when it reaches zero the enemy reverses.
        /// </summary>
        float waitTime;
        /// <summary>
        /// Unlike the other two constructors, this one leaves MaxWaitTime and MoveSpeed at zero, so
        /// the enemy makes no horizontal move until they are set.
        /// </summary>
        public Enemy(Level level, Vector2 position, string spriteSet)
        {
            this.Event = new List<Event>();
            Level = level;
            Position = position;

            Killable = true;
            MoveSpeed_Y = 0;
            StartPosY = 0;
            EndPosY = 0;
            NotOnGround = false;
            Visible = true;
            Life = 1;
            LoadContent(spriteSet);
        }

        /// <summary>
        /// Same setup as the parameterless constructor, plus a level, a position and loaded
        /// content. It keeps editorTexture, which Clone passes on to every copy.
        /// </summary>
        public Enemy(Level level, Vector2 position, string spriteSet, Texture2D editorTexture)
        {
            this.Event = new List<Event>();
            Level = level;
            Position = position;

            MaxWaitTime = 0.5f;
            MoveSpeed = 64.0f;
            MoveSpeed_Y = 0;
            StartPosY = 0;
            EndPosY = 0;
            waitTime = 0.0f;
            NotOnGround = false;

            Killable = true;
            Visible = true;
            Life = 1;
            LoadContent(spriteSet);
            this.editorTexture = editorTexture;
        }

        /// <summary>
        /// Sets no Level and loads no content; Level has to be assigned before any other method
        /// runs.
        /// </summary>
        public Enemy()
        {
            this.Event = new List<Event>();
            MaxWaitTime = 0.5f;
            MoveSpeed = 64.0f;
            MoveSpeed_Y = 0;
            StartPosY = 0;
            EndPosY = 0;
            waitTime = 0.0f;
            NotOnGround = false;

            Killable = true;
            Visible = true;
            Life = 1;
        }

        /// <summary>
        /// For a sprite set named S, the Run and Idle textures load from Sprites/S/ through the
        /// level's content manager, along with a kill sound shared by all enemies. The hitbox is
        /// then sized from the idle animation.
        /// </summary>
        public void LoadContent(string spriteSet)
        {
            if (spriteSet != null && Level.Content != null)
            {
                spriteSet = "Sprites/" + spriteSet + "/";

                // Load animated textures.
                runAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Run"), 0.1f, true, false);
                idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), 0.15f, true, false);
                killSound = Level.Content.Load<SoundEffect>("Sounds/humi");
                sprite.PlayAnimation(idleAnimation);
            }

            // Without a sprite set or a content manager there is no animation to size the hitbox
            // from, so localBounds stays as it is.
            if (idleAnimation == null)
                return;

            // Example: a 40x40 frame gives width 35, left (40-35)/2 = 2 by integer division,
            // height 35 and top 5. The hitbox is centred horizontally and sits on the frame's
            // bottom edge.
            int width = idleAnimation.FrameWidth - 5;
            int left = (idleAnimation.FrameWidth - width) / 2;

            int height = idleAnimation.FrameWidth - 5;
            int top = idleAnimation.FrameHeight - height;

            localBounds = new Rectangle(left, top, width, height);
        }

        public void Update(GameTime gameTime)
        {
            if (Visible)
            {
                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Column holding Position itself; the vertical flying checks test this column.
                int centerTileX = (int)Math.Floor(Position.X / Tile.Width);
                // Moves half the hitbox width toward the facing side; the code uses
                // (int)FaceDirection as a signed step. Example: X 100, hitbox width 35, step +1
                // gives 100 + 17 = 117, since 35/2 is 17 in integer division.
                float enemyOriginX = Position.X + localBounds.Width / 2 * (int)FaceDirection;
                // One step is subtracted here, so enemyTileX + step, which the checks below use,
                // is the column holding the leading edge. With 40-pixel tiles, 117 falls in column
                // 2: enemyTileX is 1 and the checked column is 2. The checks treat row enemyTileY
                // as the ground row and enemyTileY - 1 as the body row.
                int enemyTileX = (int)Math.Floor(enemyOriginX / Tile.Width) - (int)FaceDirection;
                int enemyTileY = (int)Math.Floor(Position.Y / Tile.Height);

                // Runs before the patrol logic, so a gravity enemy moves horizontally twice per
                // frame: once by the dragged velocity and once by the patrol step below.
                if (FollowsGravity)
                {
                    ApplyPhysics(gameTime);
                }

                if (waitTime > 0)
                {
                    // Wait for some amount of time.
                    waitTime = Math.Max(0.0f, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                    if (waitTime <= 0.0f)
                    {
                        // Then turn around.
                        FaceDirection = (FaceDirection)(-(int)FaceDirection);
                        // The walking branches start a wait only while MoveSpeed_Y is 0, so for
                        // them this negation leaves it at 0.
                        MoveSpeed_Y = -MoveSpeed_Y;
                    }
                }
                else
                {
                    // If we're moving up or down  ...
                    if (MoveSpeed_Y != 0)
                    {
                        // fly into the direction
                        // if something is above or below, switch the fly direction
                        // then position the enemy
                        if ((MoveSpeed_Y < 0 && Level.GetCollision(centerTileX, enemyTileY - 1) == TileCollision.Impassable)
                            || (MoveSpeed_Y > 0 && Level.GetCollision(centerTileX, enemyTileY) == TileCollision.Impassable)
                            || (MoveSpeed_Y < 0 && enemyTileY - 1 == EndPosY)
                            || (MoveSpeed_Y > 0 && enemyTileY == StartPosY)
                        )
                        {
                            // The check uses the body row above or the ground row below, or the
                            // boundary rows. Example: moving up with EndPosY 3, the turn comes
                            // when enemyTileY is 4. The frame that turns makes no move.
                            MoveSpeed_Y = -MoveSpeed_Y;
                        }
                        else
                        {
                            Vector2 move = new Vector2(0.0f, MoveSpeed_Y * elapsed);
                            Position = Position + move;
                        }
                    }
                    else
                    {
                        // ... otherwise we are walking. 
                        if (!NotOnGround)
                        {
                            // If we're about to run into a wall or off a cliff, start waiting.
                            if (FollowsGravity)
                            {

                                // Body-row wall in front. An IsShifting tile counts as stairs and
                                // is walked through. A null or non-shifting tile starts the wait,
                                // and return ends this Update call.
                                if (Level.GetCollision(enemyTileX + (int)FaceDirection, enemyTileY - 1) == TileCollision.Impassable)
                                {
                                    // wall infront, two block high
                                    var tile = Level.GetTile(enemyTileX + (int)FaceDirection, enemyTileY - 1);
                                    if (tile == null)
                                    {
                                        waitTime = MaxWaitTime; //wall infront
                                        return;
                                    }

                                    if (!tile.IsShifting)
                                    {
                                        waitTime = MaxWaitTime; // no stairs

                                        return;
                                    }
                                    else
                                    {
                                        // move up the stairs
                                        Vector2 move = new Vector2((int)FaceDirection * MoveSpeed * elapsed, MoveSpeed_Y * elapsed);
                                        Position = Position + move;
                                    }

                                }
                                else
                                {
                                    // This gravity mode has no cliff check: the enemy walks off
                                    // edges, and ApplyPhysics makes it fall.
                                    Vector2 move = new Vector2((int)FaceDirection * MoveSpeed * elapsed, MoveSpeed_Y * elapsed);
                                    Position = Position + move;
                                }
                            }
                            else
                            {
                                // Without gravity, the enemy waits at a solid body-row tile ahead
                                // or at a Passable ground-row tile ahead, so it never walks off an
                                // edge.
                                if (Level.GetCollision(enemyTileX + (int)FaceDirection, enemyTileY - 1) == TileCollision.Impassable || Level.GetCollision(enemyTileX + (int)FaceDirection, enemyTileY) == TileCollision.Passable)
                                {
                                    waitTime = MaxWaitTime;
                                }
                                else
                                {
                                    Vector2 move = new Vector2((int)FaceDirection * MoveSpeed * elapsed, MoveSpeed_Y * elapsed);
                                    Position = Position + move;
                                }
                            }
                        }
                        else
                        {
                            // Same tests as walking, but only cells holding a non-null tile entry
                            // count, so empty cells never turn a flyer.
                            if ((Level.GetCollision(enemyTileX + (int)FaceDirection, enemyTileY - 1) == TileCollision.Impassable && Level.tiles[enemyTileX + (int)FaceDirection, enemyTileY - 1] != null)
                                || (Level.GetCollision(enemyTileX + (int)FaceDirection, enemyTileY) == TileCollision.Passable && Level.tiles[enemyTileX + (int)FaceDirection, enemyTileY] != null))
                            {
                                waitTime = MaxWaitTime;
                            }
                            else
                            {
                                // move the enemy flying into the specified FaceDirection
                                Vector2 move = new Vector2((int)FaceDirection * MoveSpeed * elapsed, MoveSpeed_Y * elapsed);
                                Position = Position + move;
                            }
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Chooses the animation and mirroring each frame. In debug mode the hitbox is outlined
        /// after the sprite, even for an invisible enemy.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (Visible)
            {
                // Idle while the player is dead, after the exit is reached, or during a
                // turn-around pause; run otherwise.
                if (!Level.Player.IsAlive || Level.ReachedExit ||
                    waitTime > 0)
                {
                    sprite.PlayAnimation(idleAnimation);
                }
                else
                {
                    sprite.PlayAnimation(runAnimation);
                }

                // Flip the sprite to face the way we are moving.
                SpriteEffects flip = SpriteEffects.None;

                // Mirrored horizontally when facing the positive direction and not flying
                // vertically.
                if ((int)FaceDirection > 0 && MoveSpeed_Y == 0)
                {
                    flip = (int)FaceDirection > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                }

                // Moving down flips the sprite vertically and replaces any horizontal flip.
                if (MoveSpeed_Y > 0)
                {
                    flip = SpriteEffects.FlipVertically;
                }

                sprite.Draw(gameTime, spriteBatch, Position, flip, false);
            }

            if(Level.DEBUG_MODE)
                DrawRectangle(BoundingRectangle, Color.Red, spriteBatch);
        }

        [Browsable(false)]
        public Texture2D WhiteTexture { get; set; }
        /// <summary>
        /// The 1x1 white texture is created on the first call and reused afterwards; DrawRectangle
        /// tints it to draw lines.
        /// </summary>
        public void SetWhiteTexture(SpriteBatch spriteBatch)
        {
            if (WhiteTexture == null)
            {
                WhiteTexture = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
                WhiteTexture.SetData(new Color[] { Color.White });
            }
        }

        /// <summary>
        /// Draws four one-pixel lines. The right line is one pixel taller so it reaches the bottom
        /// line at rectangle.Bottom. Example: (10,20,30,40) puts the bottom line at y 60, and the
        /// right line at x 40 covers y 20 to 60.
        /// </summary>
        public void DrawRectangle(Rectangle rectangle, Color color, SpriteBatch spriteBatch)
        {
            SetWhiteTexture(spriteBatch);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width, 1), color);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Bottom, rectangle.Width, 1), color);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Top, 1, rectangle.Height), color);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Right, rectangle.Top, 1, rectangle.Height + 1), color);
        }

        /// <summary>
        /// Builds a velocity, moves by it, and then lets HandleCollisions push the enemy out of
        /// tiles. IsOnGround from the previous call chooses the drag, and the current call updates
        /// it.
        /// </summary>
        public void ApplyPhysics(GameTime gameTime)
        {
            if (Visible)
            {
                float MaxRunSpeed = 1750.0f;
                float GroundDragFactor = 0.48f;
                float AirDragFactor = 0.5f;

                float GravityAcceleration = 3200.0f;
                float MaxFallSpeed = 550.0f;

                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                Vector2 previousPosition = Position;
                // Base velocity is a combination of horizontal movement control and
                // acceleration downward due to gravity.
                velocity.X = MoveSpeed * (int)FaceDirection;
                // Gravity builds up over frames. Example: at 1/60 s per frame, Y speed grows by
                // about 53.3 per frame and reaches the 550 cap after about 10 frames.
                velocity.Y = MathHelper.Clamp(velocity.Y + GravityAcceleration * elapsed, -MaxFallSpeed, MaxFallSpeed);

                // Apply pseudo-drag horizontally.
                if (IsOnGround)
                    velocity.X *= GroundDragFactor;
                else
                    velocity.X *= AirDragFactor;

                // Prevent the enemy from running faster than its top speed.            
                velocity.X = MathHelper.Clamp(velocity.X, -MaxRunSpeed, MaxRunSpeed);

                // Apply velocity.
                Position += velocity * elapsed;
                // Position is snapped to whole pixels, so each frame's step is rounded.
                Position = new Vector2((float)Math.Round(Position.X), (float)Math.Round(Position.Y));

                // If the collision stopped us from moving, reset the velocity to zero.
                HandleCollisions();

                // When standing, Y is reset once collisions have held the enemy in place, so
                // gravity starts again from zero instead of building up while grounded.
                if (IsOnGround)
                {
                    if (Position.X == previousPosition.X)
                        velocity.X = 0;

                    if (Position.Y == previousPosition.Y)
                        velocity.Y = 0;
                }
            }
            else
            {
                // A hidden enemy keeps no momentum, so it starts again from rest when it becomes
                // visible.
                velocity.X = 0;
                velocity.Y = 0;
            }
        }

        /// <summary>
        /// Written only by HandleCollisions and read by the next ApplyPhysics call.
        /// </summary>
        private bool IsOnGround;
        /// <summary>
        /// Bottom of the hitbox after the last resolution. It tells a landing from above apart from
        /// a side hit.
        /// </summary>
        private float previousBottom;


        /// <summary>
        /// Scans every tile the hitbox overlaps and pushes the enemy out of each one in turn.
        /// </summary>
        private void HandleCollisions()
        {
            // Get the enemy's bounding rectangle and find neighboring tiles.
            Rectangle bounds = BoundingRectangle;
            int leftTile = (int)Math.Floor((float)bounds.Left / Tile.Width);
            // Subtracting 1 after the ceiling keeps an edge that lies exactly on a tile boundary
            // from pulling in the next tile. Example with 40-pixel tiles: Right 115 and Right 120
            // both give column 2.
            int rightTile = (int)Math.Ceiling(((float)bounds.Right / Tile.Width)) - 1;
            int topTile = (int)Math.Floor((float)bounds.Top / Tile.Height);
            int bottomTile = (int)Math.Ceiling(((float)bounds.Bottom / Tile.Height)) - 1;

            // Reset flag to search for ground collision.
            IsOnGround = false;

            // For each potentially colliding tile,
            for (int y = topTile; y <= bottomTile; ++y)
            {
                for (int x = leftTile; x <= rightTile; ++x)
                {
                    // If this tile is collidable,
                    TileCollision collision = Level.GetCollision(x, y);
                    if (collision != TileCollision.Passable)
                    {
                        // Determine collision depth (with direction) and magnitude.
                        Rectangle tileBounds = Level.GetBounds(x, y);
                        Vector2 depth = bounds.GetIntersectionDepth(tileBounds);
                        if (depth != Vector2.Zero)
                        {
                            // Each overlap is resolved along its shallower axis. Y is used when
                            // absDepthY is smaller or the tile is a Platform; otherwise X, and
                            // only for Impassable tiles. A landing counts when the last bottom was
                            // at or above the tile's top. Platforms push back only on a landing,
                            // so the enemy passes up through them. After each push, bounds is
                            // recomputed so later tiles see the moved rectangle.
                            float absDepthX = Math.Abs(depth.X);
                            float absDepthY = Math.Abs(depth.Y);

                            // Any vertical overlap with a Hidden tile clears the ground flag and
                            // skips the rest of that row.
                            if (collision == TileCollision.Hidden && absDepthY > 0)
                            {
                                IsOnGround = false;
                                break;
                            }

                            // Resolve the collision along the shallow axis.
                            if (absDepthY < absDepthX || collision == TileCollision.Platform)
                            {
                                // If we crossed the top of a tile, we are on the ground.
                                if (previousBottom <= tileBounds.Top)
                                    IsOnGround = true;

                                // Ignore platforms, unless we are on the ground.
                                if (collision == TileCollision.Impassable || IsOnGround)
                                {
                                    // Resolve the collision along the Y axis.
                                    Position = new Vector2(Position.X, Position.Y + depth.Y);

                                    // Perform further collisions with the new bounds.
                                    bounds = BoundingRectangle;
                                }
                            }
                            else if (collision == TileCollision.Impassable) // Ignore platforms.
                            {
                                // Resolve the collision along the X axis.
                                Position = new Vector2(Position.X + depth.X, Position.Y);

                                // Perform further collisions with the new bounds.
                                bounds = BoundingRectangle;
                            }
                        }
                    }

                }
            }

            // Save the new bounds bottom.
            previousBottom = bounds.Bottom;
        }

        /// <summary>
        /// Makes a new enemy at a grid cell through the content-loading constructor, using this
        /// enemy's SpriteSet. Only the settings assigned below carry over; FaceDirection,
        /// FollowsGravity, Name and Event keep the constructor defaults.
        /// </summary>
        public Enemy Clone(int cellX, int cellY)
        {
            // Cell indices are converted to pixels; with 40-pixel tiles, cell (3,5) becomes
            // (120,200).
            Enemy e = new Enemy(Level, new Vector2(cellX * Tile.Width, cellY * Tile.Height), this.SpriteSet, this.editorTexture);

            e.tileX = cellX;
            e.tileY = cellY;
            e.EndPosY = this.EndPosY;
            e.StartPosY = this.StartPosY;
            e.startTile = Level.tiles[cellX, cellY];
            e.killSound = this.killSound;
            e.Killable = this.Killable;
            e.MaxWaitTime = this.MaxWaitTime;
            e.MoveSpeed = this.MoveSpeed;
            e.MoveSpeed_Y = this.MoveSpeed_Y;
            e.NotOnGround = this.NotOnGround;
            e.Visible = this.Visible;

            return e;
        }
    }
}
