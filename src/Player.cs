/*
 * Drives the player character each frame: it turns keyboard, gamepad, touch and accelerometer
 * input into a movement value and a jump flag, moves the player with gravity, drag and a timed
 * jump curve, then pushes the player out of the level's tiles and fires the tile events the player
 * touches. Update calls GetInput and then ApplyPhysics, which calls DoJump and then
 * HandleCollisions. The input fields movement and isJumping are cleared at the end of Update, so
 * they last for only one frame. HandleCollisions passes matching tile events to ExecuteEvent,
 * which changes the shared Level: its tiles, enemies, gems, particle systems, music, scripts and
 * checkpoint data.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using System.ComponentModel;
using System.Drawing;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using SyobonAction4;
using SimpleParticleEngine;
using AdvancedParticleEngine;
using CSScriptLibrary;
#endregion
namespace SyobonAction4
{
    /// <summary>
    /// Our fearless adventurer!
    /// </summary>
    public class Player
    {
        #region Movement
        /// <summary>
        /// Multiplies the left thumbstick X before the 0.5 dead zone in GetInput; at 1.0 the stick
        /// range of -1..1 passes through unchanged.
        /// </summary>
        private const float MoveStickScale = 1.0f;
        /// <summary>
        /// The tilt reading is scaled by this and clamped to -1..1, so a tilt of 0.4 gives 0.6 and
        /// any tilt beyond about 0.67 gives full speed.
        /// </summary>
        private const float AccelerometerScale = 1.5f;
        /// <summary>
        /// Gamepad button that GetInput checks alongside Space, Up, W and any touch to set
        /// isJumping.
        /// </summary>
        private const Buttons JumpButton = Buttons.A;

        /// <summary>
        /// ApplyPhysics adds movement * MoveAcceleration * elapsed to velocity.X; with 13000 and a
        /// 1/60 s frame, full input adds about 216.7 px/s before drag is applied.
        /// </summary>
        [Category("Ground")]
        [Description("Acceleration while pressing Left or Right Key.")]
        public float MoveAcceleration { get; set; }

        /// <summary>
        /// Clamp applied to velocity.X after drag. With the default drag and a 60 fps step, ground
        /// speed levels off near 200 px/s, well below the 1750 set by the constructors.
        /// </summary>
        [Category("Ground")]
        [Description("Maximum amount of the movement speed reachable with the MoveAcceleration.")]
        public float MaxMoveSpeed { get; set; }

        /// <summary>
        /// Multiplies velocity.X on every frame that starts on the ground. Full input settles where
        /// v = (v + 216.7) * 0.48, which gives v ≈ 200 px/s at 60 fps.
        /// </summary>
        [Category("Ground")]
        [Description("Slowing down factor (friction) on the ground.")]
        public float GroundDragFactor { get; set; }

        /// <summary>
        /// Multiplies velocity.X on every frame spent in the air; at 0.5 and 60 fps, full input
        /// settles at about 216.7 px/s.
        /// </summary>
        [Category("Air")]
        [Description("Slowing down factor (friction) in the air.")]
        public float AirDragFactor { get; set; }

        /// <summary>
        /// Length in seconds of the ascent during which DoJump replaces the Y velocity; once
        /// jumpTime passes it, jumpTime returns to zero and gravity takes over.
        /// </summary>
        [Category("Jump")]
        [Description("Mamimum amount of time until the jump will be canceled.")]
        public float MaxJumpTime { get; set; }

        /// <summary>
        /// Negative because screen Y grows downward; DoJump scales it by a curve that falls from 1
        /// toward 0 over MaxJumpTime.
        /// </summary>
        [Category("Jump")]
        [Description("Amount of velocity the player get leaving the ground.")]
        public float JumpLaunchVelocity { get; set; }

        /// <summary>
        /// Added per second to velocity.Y before it is clamped to ±MaxFallSpeed; at 3200 and 1/60 s
        /// that is about 53.3 px/s per frame.
        /// </summary>
        [Category("Air")]
        [Description("Acceleration done by the physical gravity.")]
        public float GravityAcceleration { get; set; }

        /// <summary>
        /// Bounds velocity.Y to -MaxFallSpeed..MaxFallSpeed before DoJump runs, so the jump curve
        /// can still set a larger upward speed afterward.
        /// </summary>
        [Category("Air")]
        [Description("Maximum amount of the fall speed.")]
        public float MaxFallSpeed { get; set; }

        /// <summary>
        /// Exponent of the jump curve. With 0.14, one frame into a 0.35 s jump gives (0.0476)^0.14
        /// ≈ 0.653, so velocity ≈ -3500 * 0.347 ≈ -1214. Event jumps use ten times this exponent:
        /// (0.0476)^1.4 ≈ 0.014, giving about -3451.
        /// </summary>
        [Category("Jump")]
        [Description("Amount of the power generated wehen pessing Jump Key.")]
        public float JumpControlPower { get; set; }

        [Category("Jump")]
        [Description("Maximum amount of jumps processing in one movement.")]
        public int MaxJumpCount { get; set; }

        #endregion

        #region Animations

        /// <summary>
        /// Idle and run, as well as celebrate and die, load the same CatRun texture and differ only
        /// in frame time and flags; jump uses CatJump.
        /// </summary>
        [Browsable(false)]
        private Animation idleAnimation;
        private Animation runAnimation;
        private Animation jumpAnimation;
        private Animation celebrateAnimation;
        private Animation dieAnimation;
        /// <summary>
        /// Draw sets this from the sign of Velocity.X and leaves it unchanged at zero speed, so the
        /// player keeps facing the last direction moved.
        /// </summary>
        public SpriteEffects flip;
        /// <summary>
        /// Plays one animation at a time; the last PlayAnimation call in a frame decides what is
        /// shown.
        /// </summary>
        AnimationPlayer sprite;
        /// <summary>
        /// The event that last saved a checkpoint; ExecuteEvent compares by reference so standing
        /// on the same checkpoint tile does not save again on every frame.
        /// </summary>
        Event lastCheckPoint;

        #endregion

        #region Sounds

        /// <summary>
        /// Set to true whenever a contact event fires, and on any collision while the Down/Y press
        /// edge is active; nothing in this class sets it back to false.
        /// </summary>
        public bool Rumble;
        /// <summary>
        /// Played by OnKilled when there is a killer, and always by the parameterless OnKilled.
        /// </summary>
        SoundEffect killedSound;
        SoundEffect jumpSound;
        /// <summary>
        /// Played by the Enemy and Gem OnKilled overloads when they are given null.
        /// </summary>
        SoundEffect fallSound;
        /// <summary>
        /// Played when a Hidden tile is struck from below and becomes Impassable.
        /// </summary>
        SoundEffect blockSound;
        /// <summary>
        /// Played when a Destructible tile is struck from below and removed from the grid.
        /// </summary>
        SoundEffect destroySound;

        #endregion

        #region State

        /// <summary>
        /// Wraps the same level field that the rest of the class uses directly.
        /// </summary>
        [Browsable(false)]
        public Level Level
        {
            get { return level; }
            set { level = value; }
        }
        Level level;

        /// <summary>
        /// Only Reset sets this to true; the OnKilled overloads set it to false.
        /// </summary>
        [Browsable(false)]
        public bool IsAlive
        {
            get { return isAlive; }
        }
        bool isAlive;

        /// <summary>
        /// World position in pixels of the sprite origin. ApplyPhysics rounds it to whole pixels
        /// each frame and keeps X at 0 or more.
        /// </summary>
        [Browsable(false)]
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        Vector2 position;

        /// <summary>
        /// Bottom edge of the bounding box at the end of the last HandleCollisions. A tile counts
        /// as ground only if the player was at or above its top in the previous frame.
        /// </summary>
        float previousBottom;

        /// <summary>
        /// Pixels per second; ApplyPhysics multiplies it by elapsed seconds to get the frame's
        /// displacement.
        /// </summary>
        [Browsable(false)]
        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        Vector2 velocity;

        /// <summary>
        /// Recomputed inside HandleCollisions, so the drag choice and DoJump earlier in
        /// ApplyPhysics read the previous frame's value.
        /// </summary>
        [Browsable(false)]
        public bool IsOnGround
        {
            get { return isOnGround; }
        }
        bool isOnGround;

        /// <summary>
        /// Current user movement input.
        /// </summary>
        float movement;
        /// <summary>
        /// Gets whether or not the player's jump button is currently pressed.
        /// </summary>
        bool isJumping;

        /// <summary>
        /// True only on the frame where Down or Y goes from released to pressed; HandleCollisions
        /// uses it for KeyDownPressed events.
        /// </summary>
        public bool isKeyDownPressed;

        /// <summary>
        /// Set by a Jump event; it makes DoJump jump with the steeper curve and is cleared when the
        /// ascent ends or vertical movement stops.
        /// </summary>
        bool isEventJumping;
        /// <summary>
        /// Down/Y state from the previous GetInput, kept for press-edge detection.
        /// </summary>
        bool wasContinuePressed;

        /// <summary>
        /// Gets whether or not the player's jump button was pressed last frame.
        /// </summary>
        bool wasJumping;

        /// <summary>
        /// Gets how long the Jump button has currently been held.
        /// </summary>
        float jumpTime;

        int jumpCount;

        /// <summary>
        /// Gets the bounding rectangle of the player in world space.
        /// </summary>
        [Browsable(false)]
        public Rectangle BoundingRectangle
        {
            // The box is placed from the rounded position minus the sprite origin, plus the local
            // hitbox offset. For example, position X 100.4 with origin X 32 and localBounds.X 31
            // gives left = 68 + 31 = 99.
            get
            {
                int left = (int)Math.Round(Position.X - sprite.Origin.X) + localBounds.X;
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }
        }
        /// <summary>
        /// Hitbox in frame-local pixels, built once in LoadContent from the idle animation's frame
        /// size.
        /// </summary>
        Rectangle localBounds;
 
        #endregion

        #region Initialization
        /// <summary>
        /// Loads content and places the player before the tuning values are set; Reset reads none
        /// of them. MaxFallSpeed here is 1000, while the other two constructors use 550.
        /// </summary>
        public Player(Level level, Vector2 position)
        {
            this.Level = level;
            LoadContent();
            Reset(position);
            //Settings

            this.MoveAcceleration = 13000.0f;
            this.MaxMoveSpeed = 1750.0f;
            this.GroundDragFactor = 0.48f;
            this.AirDragFactor = 0.5f;
            this.MaxJumpTime = 0.35f;
            this.JumpLaunchVelocity = -3500.0f;
            this.GravityAcceleration = 3200.0f;
            this.MaxFallSpeed = 1000f;
            this.JumpControlPower = 0.14f;
            this.MaxJumpCount = 1;
        }

        /// <summary>
        /// Sets only tuning values. Level must be assigned, and LoadContent and Reset called,
        /// before Update or Draw, because those use the level grid, sounds, animations and hitbox
        /// loaded there.
        /// </summary>
        public Player()
        {

            this.MoveAcceleration = 13000.0f;
            this.MaxMoveSpeed = 1750.0f;
            this.GroundDragFactor = 0.48f;
            this.AirDragFactor = 0.5f;
            this.MaxJumpTime = 0.35f;
            this.JumpLaunchVelocity = -3500.0f;
            this.GravityAcceleration = 3200.0f;
            this.MaxFallSpeed = 550.0f;
            this.JumpControlPower = 0.14f;
            this.MaxJumpCount = 1;
        }

        /// <summary>
        /// The position field still holds its default here, so Reset puts the player at (0, 0)
        /// until Position is assigned.
        /// </summary>
        public Player(Level level)
        {
            this.Level = level;
            LoadContent();

            Reset(position);

            //Settings

            this.MoveAcceleration = 13000.0f;
            this.MaxMoveSpeed = 1750.0f;
            this.GroundDragFactor = 0.48f;
            this.AirDragFactor = 0.5f;
            this.MaxJumpTime = 0.35f;
            this.JumpLaunchVelocity = -3500.0f;
            this.GravityAcceleration = 3200.0f;
            this.MaxFallSpeed = 550f;
            this.JumpControlPower = 0.14f;
            this.MaxJumpCount = 1;
        }

        /// <summary>
        /// Loads the player sprite sheet and sounds.
        /// </summary>
        public void LoadContent()
        {
            // Loads through Level.Content, so Level must be set before this call.
            idleAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/CatRun"), 0.1f, true, false);
            runAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/CatRun"), 0.2f, true, true);
            jumpAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/CatJump"), 0.1f, false, false);
            celebrateAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/CatRun"), 0.1f, false, false);
            dieAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/CatRun"), 0.1f, false, false);
            // Calculate bounds within texture size.
            int width = 30;
            // Places the 30-pixel-wide box 3 pixels in from the frame's right edge; a 64-wide
            // frame gives left 31 and right 61.
            int left = (idleAnimation.FrameWidth - width) - 3;
            // Height comes from the frame width plus 5, and top is chosen so the box bottom meets
            // the frame bottom. A 64x64 frame gives height 69 and top -5, so the box rises 5
            // pixels above the frame.
            int height = idleAnimation.FrameWidth + 5;
            int top = idleAnimation.FrameHeight - height;
            localBounds = new Rectangle(left, top, width, height);


            //Sounds

            killedSound = Level.Content.Load<SoundEffect>("Sounds/death");
            jumpSound = Level.Content.Load<SoundEffect>("Sounds/jump");
            fallSound = Level.Content.Load<SoundEffect>("Sounds/PlayerFall");
            blockSound = Level.Content.Load<SoundEffect>("Sounds/jumpBlock");
            destroySound = Level.Content.Load<SoundEffect>("Sounds/brockbreak");
        }

        /// <summary>
        /// Resets the player to life.
        /// </summary>
        /// <param name="position">The position to come to life at.</param>
		public void Reset(Vector2 position)
		{
            // Only position, velocity, the alive flag and the animation are reset; jump timers,
            // ground state and previousBottom keep their earlier values.
            Position = position;
            Velocity = Vector2.Zero;
            isAlive = true;
            sprite.PlayAnimation(idleAnimation);
		}
        #endregion

        #region Update

        /// <summary>
        /// Handles input, performs physics, and animates the player sprite.
        /// </summary>
        /// <remarks>
        /// We pass in all of the input states so that our game is only polling the hardware
        /// once per frame. We also pass the game's orientation because when using the accelerometer,
        /// we need to reverse our motion when the orientation is in the LandscapeRight orientation.
        /// </remarks>
		public void Update(
            GameTime gameTime, 
            KeyboardState keyboardState, 
            GamePadState gamePadState, 
            TouchCollection touchState,
            AccelerometerState accelState,
            DisplayOrientation orientation)
        {
            // Order matters: physics reads the input fields set here, and collision runs inside
            // ApplyPhysics after the move.
            GetInput(keyboardState, gamePadState, touchState, accelState, orientation);

            ApplyPhysics(gameTime);

            // DoJump may already have chosen the jump animation this frame; on the ground this
            // replaces it with run or idle, so the jump animation shows only in the air.
            if (IsAlive && IsOnGround)
            {
                // ApplyPhysics sets velocity.X to zero whenever the rounded X position does not
                // change, so a slowing player does reach the idle branch.
                if (Math.Abs(Velocity.X) - 0.02f > 0)
                {
                    sprite.PlayAnimation(runAnimation);
                }
                else
                {
                    sprite.PlayAnimation(idleAnimation);
                }
            }

            // Clear input.
            movement = 0.0f;
            isJumping = false;
        }

        /// <summary>
        /// Gets player horizontal movement and jump commands from input.
        /// </summary>
        private void GetInput(
            KeyboardState keyboardState, 
            GamePadState gamePadState, 
            TouchCollection touchState, 
            AccelerometerState accelState,
            DisplayOrientation orientation)
        {
            // Get analog horizontal movement.
            bool contPressed = keyboardState.IsKeyDown(Keys.Down) || gamePadState.IsButtonDown(Buttons.Y);
            // Dead zone: a stick value of 0.3 becomes 0, while 0.7 stays 0.7.
            movement = gamePadState.ThumbSticks.Left.X * MoveStickScale;
            if (Math.Abs(movement) < 0.5f)
            {
                movement = 0;
            }
            // If any digital horizontal movement input is found, override the analog movement.
            if (Math.Abs(accelState.Acceleration.Y) > 0.10f)
            {
                movement = MathHelper.Clamp(-accelState.Acceleration.Y * AccelerometerScale, -1f, 1f);
                if (orientation == DisplayOrientation.LandscapeRight)
                    movement = -movement;
            }

            // Left is tested first, so holding both directions moves left.
            if (gamePadState.IsButtonDown(Buttons.DPadLeft) ||
                keyboardState.IsKeyDown(Keys.Left) ||
                keyboardState.IsKeyDown(Keys.A))
            {
                movement = -1.0f;
            }
            else if (gamePadState.IsButtonDown(Buttons.DPadRight) ||
                     keyboardState.IsKeyDown(Keys.Right) ||
                     keyboardState.IsKeyDown(Keys.D))
            {
                movement = 1.0f;
            }

            // Check if the player wants to jump.
            isJumping = gamePadState.IsButtonDown(JumpButton) ||
                        keyboardState.IsKeyDown(Keys.Space) ||
                        keyboardState.IsKeyDown(Keys.Up) ||
                        keyboardState.IsKeyDown(Keys.W) ||
                        touchState.AnyTouch();
            // The test matches contPressed, so this is true only when the input is down now and
            // was up last frame.
            isKeyDownPressed =
                (keyboardState.IsKeyDown(Keys.Down) || gamePadState.IsButtonDown(Buttons.Y)) &&
                (wasContinuePressed != contPressed);

            // Must be stored after the comparison above, or the edge would never be seen.
            wasContinuePressed = contPressed;
        }

        /// <summary>
        /// Updates the player's velocity and position based on input, gravity, etc.
        /// </summary>
        public void ApplyPhysics(GameTime gameTime)
        {
            // Every rate in this method is per second and is scaled by this frame step.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Kept so that axes blocked during collision resolution can be detected afterward.
            Vector2 previousPosition = Position;

            // Base velocity is a combination of horizontal movement control and
            // acceleration downward due to gravity.
            velocity.X += movement * MoveAcceleration * elapsed;
            // Gravity is clamped symmetrically, so upward speed from earlier frames is also capped
            // at MaxFallSpeed.
            velocity.Y = MathHelper.Clamp(velocity.Y + GravityAcceleration * elapsed, -MaxFallSpeed, MaxFallSpeed);

            // Runs after gravity so that during an ascent the jump curve fully replaces the
            // gravity result.
            velocity.Y = DoJump(velocity.Y, gameTime);

            //Physik
            if (IsOnGround)
                velocity.X *= GroundDragFactor;
            else
                velocity.X *= AirDragFactor;

            // Applied after drag, so the cap limits the speed that remains after friction.
            velocity.X = MathHelper.Clamp(velocity.X, -MaxMoveSpeed, MaxMoveSpeed);

            // The new position is rounded to whole pixels and X is kept non-negative. For example,
            // X 10.4 plus -900/60 = -15 gives -4.6, which rounds to -5 and is then raised to 0.
            Position += velocity * elapsed;
            Position = new Vector2((float)Math.Max(0, Math.Round(Position.X)), (float)Math.Round(Position.Y));

            // If the player is now colliding with the level, separate them.
            HandleCollisions(gameTime);

            // If the collision stopped us from moving, reset the velocity to zero.
            if (Position.X == previousPosition.X)
                velocity.X = 0;

            // No vertical change means the player landed, hit a ceiling or is held in place;
            // resetting jumpTime ends any ascent, so a blocked jump cannot continue.
            if (Position.Y == previousPosition.Y)
            {
                velocity.Y = 0;
                jumpTime = 0;
                isEventJumping = false;
            }
        }

        /// <summary>
        /// Calculates the Y velocity accounting for jumping and
        /// animates accordingly.
        /// </summary>
        /// <remarks>
        /// During the accent of a jump, the Y velocity is completely
        /// overridden by a power curve. During the decent, gravity takes
        /// over. The jump velocity is controlled by the jumpTime field
        /// which measures time into the accent of the current jump.
        /// </remarks>
        /// <param name="velocityY">
        /// The player's current velocity along the Y axis.
        /// </param>
        /// <returns>
        /// A new Y velocity if beginning or continuing a jump.
        /// Otherwise, the existing Y velocity.
        /// </returns>
        private float DoJump(float velocityY, GameTime gameTime)
        {
            // If the player wants to jump
            if (isJumping || isEventJumping)
            {
                // Begin or continue a jump
                if (!wasJumping && IsOnGround || jumpTime > 0.0f)
                {
                    // By && precedence, a jump starts only on the frame the button goes down while
                    // on the ground, or continues while jumpTime > 0. The sound plays once,
                    // because jumpTime is zero only on the first frame. wasJumping tracks only the
                    // button, so an event jump also needs the ground.
                    if (jumpTime == 0.0f)
                        jumpSound.Play();

                    // jumpTime feeds the curve below. Once it passes MaxJumpTime, or if it stayed
                    // zero because no jump could start, the else branch resets it.
                    jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // Update replaces this with run or idle if the player ends the frame on the
                    // ground.
                    sprite.PlayAnimation(jumpAnimation);
                }

                // If we are in the ascent of the jump
                if ((0.0f < jumpTime) && (jumpTime <= MaxJumpTime))
                {
                    // Fully override the vertical velocity with a power curve that gives players more control over the top of the jump
                    if (!isEventJumping)
                        velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(jumpTime / MaxJumpTime, JumpControlPower));
                    else
                        velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(jumpTime / MaxJumpTime, JumpControlPower * 10));
                }
                else
                {
                    //Reached MaxJumpTime
                    jumpTime = 0.0f;
                    // An event jump ends with its ascent, so it cannot repeat until another Jump
                    // event fires.
                    isEventJumping = false;
                }
            }
            else
            {
                // Continues not jumping or cancels a jump in progress
                jumpTime = 0.0f;
            }
            // Recorded after the checks so that the next frame can detect a fresh press.
            wasJumping = isJumping;

            // Returns the value it was given when no ascent is active, leaving the gravity result
            // in place.
            return velocityY;
        }
        #endregion

		#region Collision Detection and Response

        /// <summary>
        /// Detects and resolves all collisions between the player and his neighboring
        /// tiles. When a collision is detected, the player is pushed away along one
        /// axis to prevent overlapping. There is some special logic for the Y axis to
        /// handle platforms which behave differently depending on direction of movement.
        /// </summary>
		private void HandleCollisions(GameTime gameTime)
		{
			// Get the player's bounding rectangle and find neighboring tiles.
            Rectangle bounds = BoundingRectangle;
            // The box's right and bottom edges are exclusive, hence Ceiling - 1. With 40-pixel
            // tiles, a box spanning x 40..80 covers columns 1..1 and not column 2.
            int leftTile = (int)Math.Floor((float)bounds.Left / Tile.Width);
            int rightTile = (int)Math.Ceiling(((float)bounds.Right / Tile.Width)) - 1;
            int topTile = (int)Math.Floor((float)bounds.Top / Tile.Height);
            int bottomTile = (int)Math.Ceiling(((float)bounds.Bottom / Tile.Height)) - 1;

            // A box reaching exactly one column past the grid is clamped back to the last column
            // and given a small leftward velocity.
            if (rightTile == level.tiles.GetLength(0))
            {
                rightTile = level.tiles.GetLength(0) - 1;
                this.velocity.X = -10;
            }

            // Reset flag to search for ground collision.
            isOnGround = false;

            //Shifting Tiles einzeln berechnen
            foreach (Tile tile in level.tiles)
            {
                // Scans the whole grid each frame, so this cost grows with level size, unlike the
                // neighborhood loop below.
                if (tile != null)
                    if (tile.IsShifting || tile.Collision == TileCollision.Evading || tile.Collision == TileCollision.Unstable)
                    {
                        Rectangle tileBounds = Level.GetBounds(tile);

                        // The overlap is used as the amount by which Evading and Unstable tiles
                        // shift below.
                        Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, tileBounds);
                        float absDepthX = Math.Abs(depth.X);

                        // Evading tiles move up by the horizontal overlap while the player rises;
                        // Unstable tiles move down by it while the player falls or stands.
                        if (tile.Collision == TileCollision.Evading)
                        {
                            if (this.velocity.Y < 0)
                                tile.ShiftY -= absDepthX;
                        }
                        else if (tile.Collision == TileCollision.Unstable)
                        {
                            if (this.velocity.Y >= 0)
                                tile.ShiftY += absDepthX;
                        }
                        else if (tileBounds.Intersects(bounds))
                        {
                            // Overlapping a shifting tile counts as standing on it.
                            isOnGround = true;
                            if (IsOnGround)
                            {
                                // Moves the player out by the vertical overlap plus 3 extra pixels
                                // upward, then rebuilds bounds so later tests use the new box.
                                this.Position = new Vector2(this.Position.X, this.Position.Y + depth.Y - 3);

                                //Neue Kolision nach PositionsÄnderung
                                bounds = BoundingRectangle;
                            }
                            // Updated here as well, so the grid loop below judges landing from the
                            // position after this lift.
                            previousBottom = bounds.Bottom;
                        }
                    }
            }

			// Collision Detection mit der Level-Geometrie 
			for (int y = topTile; y <= bottomTile; ++y)
			{
				for (int x = leftTile; x <= rightTile; ++x)
				{
                    // Columns are clamped into the grid and rows are only raised to 0. When
                    // clamping folds several x values onto one column, that tile is processed more
                    // than once.
                    int newX = Math.Min(Math.Max(0, x), level.tiles.GetLength(0) - 1);
                    int newY = Math.Max(0, y);
					// If this tile is collidable,
                    TileCollision collision = Level.GetCollision(newX, newY);
					// Only non-passable tiles collide; passable tiles in range reach the final
					// else and can still fire Always events.
					if (collision != TileCollision.Passable)
					{
                            
						// Determine collision depth (with direction) and magnitude.
                        Rectangle tileBounds = Level.GetBounds(newX, newY);
                        Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, tileBounds);
                        // A zero depth means the tile only touches the box; such tiles fire Always
                        // events in the else branch further down.
                        if (depth != Vector2.Zero)
                        {
                            float absDepthX = Math.Abs(depth.X);
                            float absDepthY = Math.Abs(depth.Y);

                            if (newX >= 0 && newY >= 0)
                            {
                                // A tile in the left column and the second row of the box touches
                                // the player's left side, so it fires events marked for its Right
                                // face or Always.
                                if ((newX == leftTile) && (newY == topTile + 1) && absDepthX >= 0 && this.level.tiles[newX, newY] != null)
                                {
                                    foreach (Event e in this.level.tiles[newX, newY].Event)
                                    {
                                        if (e.ActivationArea == ActivationArea.Right || e.ActivationArea == ActivationArea.Always)
                                        {
                                            ExecuteEvent(e, level.tiles[newX, newY], gameTime);
                                            Rumble = true;
                                        }
                                    }
                                }
                                // The same test for the right column, which fires events marked
                                // for the tile's Left face.
                                if ((newX == rightTile) && (newY == topTile + 1) && absDepthX >= 0 && this.level.tiles[newX, newY] != null)
                                {
                                    foreach (Event e in this.level.tiles[newX, newY].Event)
                                    {
                                        if (e.ActivationArea == ActivationArea.Left || e.ActivationArea == ActivationArea.Always)
                                        {
                                            ExecuteEvent(e, level.tiles[newX, newY], gameTime);
                                            Rumble = true;
                                        }
                                    }
                                }
                                // Any tile in the top row is hit by the player's head, so it fires
                                // Bottom-face events.
                                if ((newY == topTile) && absDepthY >= 0 && this.level.tiles[newX, newY] != null)
                                {
                                    foreach (Event e in this.level.tiles[newX, newY].Event)
                                    {
                                        if (e.ActivationArea == ActivationArea.Bottom || e.ActivationArea == ActivationArea.Always)
                                        {
                                            ExecuteEvent(e,level.tiles[newX, newY], gameTime);
                                            Rumble = true;
                                        }
                                    }
                                }
                                // A tile in the bottom row and the second column is under the
                                // player's feet, so it fires Top-face events. These fire on every
                                // frame the contact lasts.
                                if ((newY == bottomTile) && (newX == leftTile + 1) && absDepthY >= 0 && this.level.tiles[newX, newY] != null)
                                {
                                    foreach (Event e in this.level.tiles[newX, newY].Event)
                                    {
                                        if (e.ActivationArea == ActivationArea.Top || e.ActivationArea == ActivationArea.Always)
                                        {
                                            ExecuteEvent(e,level.tiles[newX, newY], gameTime);
                                            Rumble = true;
                                        }
                                    }
                                }
                                // Any collision on the frame Down/Y is first pressed sets Rumble.
                                if (isKeyDownPressed)
                                {
                                    Rumble = true;
                                }
                                // On that press frame, tiles under the player fire their
                                // KeyDownPressed events, such as toggling an elevator through
                                // Show.
                                if (isKeyDownPressed && (newY == bottomTile) && absDepthY >= 0 && this.level.tiles[newX, newY] != null)
                                {
                                    foreach (Event e in this.level.tiles[newX, newY].Event)
                                    {
                                        if (e.ActivationArea == ActivationArea.KeyDownPressed)
                                        {
                                            ExecuteEvent(e, level.tiles[newX, newY], gameTime);
                                            Rumble = true;
                                        }
                                    }
                                }
                            }

                            // A Hidden tile struck from below while rising turns solid. The local
                            // collision value stays Hidden for the rest of this pass.
                            if (collision == TileCollision.Hidden && newY == topTile && absDepthY > 0 && this.velocity.Y < 0)
                            {
                                level.SetCollision(newX, newY, TileCollision.Impassable);
                                blockSound.Play();
                            }
                            //First Destructable
                            if (collision == TileCollision.Destructible && (newY == topTile) && absDepthY > 0 && this.velocity.Y < 0)
                            {
                                // A Destructible tile struck from below while rising is removed
                                // from the grid; no push-out is done for it in this pass.
                                level.tiles[newX, newY] = null;
                                destroySound.Play();
                            }
                            else if (collision == TileCollision.Evading && (newY == topTile) && absDepthY > 0 && this.velocity.Y < 0)
                            {
                                // An Evading tile struck from below moves up by the vertical
                                // overlap instead of stopping the player.
                                this.level.tiles[newX, newY].ShiftY -= absDepthY;
                            }
                            else
                            {
                                // A deep sideways overlap with a Hidden tile beyond the left
                                // column clears the ground flag, and break abandons the rest of
                                // this row only.
                                if (newX > leftTile && collision == TileCollision.Hidden && absDepthY > 0 && absDepthX > 10)
                                {
                                    //head on hidden so not on ground
                                    isOnGround = false;
                                    break;
                                }
                                //PhysicOn
                                // Resolve the collision along the shallow axis.
                                if (absDepthY < absDepthX || collision == TileCollision.Platform)
                                {
                                    //on ground?
                                    if (previousBottom <= tileBounds.Top)
                                    {
                                        // Ground counts only if last frame's bottom was at or
                                        // above the tile top, for example previousBottom 200 and
                                        // tile top 200. Hidden tiles never count as ground.
                                        if (collision != TileCollision.Hidden)
                                            isOnGround = true;
                                    }


                                    // Impassable and Destructible tiles always push the player out
                                    // vertically. Other kinds, such as Platform and Hidden, push
                                    // only when standing, so continue lets the player pass up
                                    // through them.
                                    switch (collision)
                                    {
                                        case TileCollision.Impassable:
                                        case TileCollision.Destructible:
                                            break;
                                        default:
                                            if (!IsOnGround)
                                                continue;
                                            // After this the player moves by depth.Y and bounds is
                                            // rebuilt. Deeper-Y overlaps are pushed sideways only
                                            // for Impassable and Destructible tiles, so platforms
                                            // never block horizontally.
                                            break;
                                    }
                                    // Y
                                    this.Position = new Vector2(this.Position.X, this.Position.Y + depth.Y);

                                    //Neue Kolision nach PositionsÄnderung
                                    bounds = BoundingRectangle;
                                }
                                else if (collision == TileCollision.Impassable || collision == TileCollision.Destructible) // Ignore platforms.
                                {
                                    // X
                                    this.Position = new Vector2(this.Position.X + depth.X, this.Position.Y);

                                    //Neue Kolision nach PositionsÄnderung
                                    bounds = BoundingRectangle;
                                }

                            }
                        }
                        else if (this.level.tiles[newX, newY] != null)
                        {
                            // Tiles that touch the box without overlapping still fire their Always
                            // events.
                            foreach (Event e in this.level.tiles[newX, newY].Event)
                            {
                                if (e.ActivationArea == ActivationArea.Always)
                                {
                                    ExecuteEvent(e, level.tiles[newX, newY], gameTime);
                                }
                            }
                        }

					}
                    else if (newX < this.level.tiles.GetLength(0) && newY < this.level.tiles.GetLength(1) && this.level.tiles[newX, newY] != null)
                    {
                        // Passable tiles inside the box fire Always events. The upper bounds are
                        // checked because newY is never clamped to the grid height.
                        foreach (Event e in this.level.tiles[newX, newY].Event)
                        {
                            if (e.ActivationArea == ActivationArea.Always)
                            {
                                ExecuteEvent(e, level.tiles[newX, newY], gameTime);
                            }
                        }
                    }
				}
			}
                
            // Saved for the landing test in the next frame.
            previousBottom = bounds.Bottom;
		}

        /// <summary>
        /// Called when the player has been killed.
        /// </summary>
        /// <param name="killedBy">
        /// The enemy who killed the player. This parameter is null if the player was
        /// not killed by an enemy (fell into a hole).
        /// </param>
		public void OnKilled(Enemy killedBy)
		{
			// Marks death here; respawning relies on a later Reset call.
			isAlive = false;

			if (killedBy != null)
            {
                killedSound.Play();
                // Reveals the enemy that caused the death.
                killedBy.Visible = true;
            }
			else
            {
                fallSound.Play();
            }

            // Stops the level music on death, whatever the cause.
            MediaPlayer.Stop();

			sprite.PlayAnimation(dieAnimation);
		}

        public void OnKilled(Gem killedBy)
        {
            // Same as the Enemy overload, except that the gem's visibility is left unchanged.
            isAlive = false;

            if (killedBy != null)
                killedSound.Play();
            else
                fallSound.Play();

            MediaPlayer.Stop();

            sprite.PlayAnimation(dieAnimation);
        }

        public void OnKilled()
        {
            isAlive = false;

            // Always plays the kill sound, never the fall sound.
            killedSound.Play();

            MediaPlayer.Stop();

            sprite.PlayAnimation(dieAnimation);
        }

        /// <summary>
        /// Called when this player reaches the level's exit.
        /// </summary>
        public void OnReachedExit()
        {
            // Leaves IsAlive unchanged; only the music and the animation change.
            MediaPlayer.Stop();
            
            sprite.PlayAnimation(celebrateAnimation);
        }
        #endregion

		#region Draw

        /// <summary>
        /// Draws the animated player.
        /// </summary>
		public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
            // Positive X velocity flips the sprite; zero keeps the current flip.
            if (Velocity.X > 0)
                flip = SpriteEffects.FlipHorizontally;
            else if (Velocity.X < 0)
                flip = SpriteEffects.None;
			sprite.Draw(gameTime, spriteBatch, Position, flip, true);

            // In debug mode the collision box is outlined over the sprite.
            if (this.level.DEBUG_MODE)
                DrawRectangle(BoundingRectangle, Color.White, spriteBatch);
		}

        [Browsable(false)]
        public Texture2D WhiteTexture { get; set; }

        /// <summary>
        /// Creates a 1x1 white pixel once, on the SpriteBatch's device, and reuses it for every
        /// outline.
        /// </summary>
        public void SetWhiteTexture(SpriteBatch spriteBatch)
        {
            if(WhiteTexture == null)
            { 
                WhiteTexture = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
                WhiteTexture.SetData(new[] { Color.White });
            }
        }

         /// <summary>
         /// Draws four 1-pixel lines. The bottom and right lines sit on the exclusive edges, and
         /// the right line is one pixel taller so the bottom-right corner is filled in; a 10x10 box
         /// at (0,0) draws lines at y 10 and x 10.
         /// </summary>
         public void DrawRectangle(Rectangle rectangle, Color color, SpriteBatch spriteBatch)
        {
            SetWhiteTexture(spriteBatch);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width, 1), color);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Bottom, rectangle.Width, 1), color);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Top, 1, rectangle.Height), color);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Right, rectangle.Top, 1, rectangle.Height + 1), color);
        }

        #endregion

        /// <summary>
        /// Returns the horizontal input, which is -1..1 during an update and 0 once Update has
        /// finished.
        /// </summary>
        public float GetOrientation()
        {
            return movement;
        }

        #region Events

        /// <summary>
        /// Case-insensitive name search that returns the first match, or null when nothing matches;
        /// the three lookups below work the same way.
        /// </summary>
        private SimpleParticleEngine.ParticleEngine GetSimpleParticleEngine(String name)
        {
            foreach (SimpleParticleEngine.ParticleEngine p in this.level.ParticleEngines)
            {
                if (p.Name.ToLower().Equals(name.ToLower()))
                    return p;
            }
            return null;
        }

        private SmokePlumeParticleSystem GetPlumeParticles(String name)
        {
            foreach (SmokePlumeParticleSystem p in this.level.SmokePlumes)
            {
                if (p.Name.ToLower().Equals(name.ToLower()))
                    return p;
            }
            return null;
        }

        private ExplosionParticleSystem GetExplosionParticles(String name)
        {
            foreach (ExplosionParticleSystem p in this.level.Explosions)
            {
                if (p.Name.ToLower().Equals(name.ToLower()))
                    return p;
            }
            return null;
        }

        private ExplosionSmokeParticleSystem GetExplosionSmokeParticles(String name)
        {
            foreach (ExplosionSmokeParticleSystem p in this.level.Smoke)
            {
                if (p.Name.ToLower().Equals(name.ToLower()))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Runs each vector of the event in list order; a single trigger can chain several actions.
        /// </summary>
        public void ExecuteEvent(Event e, Object o, GameTime gameTime)
        {
            // Only logs to the console; it has no effect on the game.
            if (this.level.DEBUG_MODE)
                Console.WriteLine("Event triggered!");
            foreach (EventVector ev in e.EventVectors)
            {
                switch (ev.EventAction)
                {
                    #region PsychoMode
                    case EventAction.PsychoMode:
                        // Sets the level's flag; no music is changed here.
                        this.level.PsychoMode = true;
                        break;
                    #endregion
                    #region StopPsychoMode
                    // Restarts the level's own song, loaded by its asset name.
                    case EventAction.StopPsychoMode:
                        this.level.PsychoMode = false;
                        MediaPlayer.Stop();
                        MediaPlayer.Play(Level.Content.Load<Song>(this.level.LevelSound));
                        break;
                    #endregion
                    #region PlaySound
                    case EventAction.PlaySound:
                        // Runs only when no item is required, or when the required item is in
                        // CollectedItems; the other gated actions check the same way.
                        if (String.IsNullOrWhiteSpace(ev.RequiresObject) || this.level.CollectedItems.Contains(ev.RequiresObject))
                        {
                            if (!String.IsNullOrEmpty(ev.Object))
                            {
                                // Object is a content asset name, loaded on each trigger.
                                this.Level.Content.Load<SoundEffect>(ev.Object).Play();
                            }
                        }
                        break;
                    #endregion
                    #region PlayMusic
                    case EventAction.PlayMusic:
                        if (String.IsNullOrWhiteSpace(ev.RequiresObject) || this.level.CollectedItems.Contains(ev.RequiresObject))
                        {
                            if (!String.IsNullOrEmpty(ev.Object))
                            {
                                MediaPlayer.Stop();
                                // Stops the current song before starting the one named by Object.
                                MediaPlayer.Play(Level.Content.Load<Song>(ev.Object));
                            }
                        }
                        break;
                    #endregion
                    #region Destroy
                    // Object names a target as "@enemy:" or "@gem:" followed by its exact name,
                    // compared case-sensitively. An empty Object removes the grid tile at
                    // TileX,TileY instead.
                    case EventAction.Destroy:
                        if (String.IsNullOrWhiteSpace(ev.RequiresObject) || this.level.CollectedItems.Contains(ev.RequiresObject))
                        {
                            if (!String.IsNullOrEmpty(ev.Object))
                            {
                                foreach (Enemy en in level.enemies)
                                {
                                    if (String.Format("@enemy:{0}", en.Name).Equals(ev.Object))
                                    {
                                        // Leaves the loop right after Remove, so enumeration does
                                        // not continue over the changed collection; only the first
                                        // match is removed.
                                        this.level.enemies.Remove(en);
                                        break;
                                    }
                                }
                                foreach (Gem gem in level.gems)
                                {
                                    if (String.Format("@gem:{0}", gem.Name).Equals(ev.Object))
                                    {
                                        this.level.gems.Remove(gem);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                level.tiles[ev.TileX, ev.TileY] = null;
                            }
                        }
                        break;
                    #endregion
                    #region ExecuteEvent
                    // Both branches simply move on to the next vector; this action does nothing
                    // further here.
                    case EventAction.ExecuteEvent:
                        if (String.IsNullOrEmpty(ev.Object))
                        {
                            continue;
                        }
                        break;
                    #endregion
                    #region ExecuteScript
                    // Compiles ev.ScriptEvent with CS-Script against the entry assembly and the
                    // MonoGame.Framework.dll next to it, then creates an instance of the script's
                    // type. Only a ScriptClass instance is registered and initialized, and only
                    // then is Executed set; otherwise the code is compiled again on every trigger.
                    case EventAction.ExecuteScript:
                        if (!ev.Executed)
                        {
                            dynamic script = CSScriptLibrary.CSScript.LoadCode(ev.ScriptEvent, System.Reflection.Assembly.GetEntryAssembly().Location, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "MonoGame.Framework.dll")).CreateObject("*");
                            if (script is ScriptClass)
                            {
                                this.Level.Scripts.Add(script);
                                script.Initalize(this.level);
                                ev.Executed = true;
                            }
                        }
                        break;
                    #endregion
                    #region CheckPoint
                    case EventAction.CheckPoint:
                        // Saves only the first time this event is reached, until a different
                        // checkpoint event fires.
                        if (this.lastCheckPoint != e)
                        {
                            this.level.LoadFromCheckpoint = true;
                            // The start tile comes from integer division of the player's pixel
                            // position, one row up. With 40x32 tiles, position (450, 320) gives
                            // StartX 11 and StartY 9.
                            this.level.StartX = (int)this.level.Player.Position.X / Tile.Width;
                            this.level.StartY = (int)this.level.Player.Position.Y / Tile.Height - 1;

                            LevelReaderWriter levelReader = new LevelReaderWriter(this.level);
                            // Writes the whole level state to a fixed file under the user's
                            // application data folder.
                            levelReader.Save(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "tmp.syobonlevel.xml"));
                            this.lastCheckPoint = e;
                            this.level.WriteText("Checkpoint reached!", 2);
                            if (this.level.DEBUG_MODE)
                                Console.WriteLine("New check point activated!");
                        }
                        break;
                    #endregion
                    #region Show
                    // Reveals named enemies and gems, then acts on the tile at TileX,TileY: an
                    // elevator is toggled for KeyDownPressed events and switched on otherwise, and
                    // any other tile becomes Impassable.
                    case EventAction.Show:
                        if (String.IsNullOrWhiteSpace(ev.RequiresObject) || this.level.CollectedItems.Contains(ev.RequiresObject))
                        {
                            foreach (Enemy enemy in level.enemies)
                            {
                                if (String.Format("@enemy:{0}", enemy.Name).Equals(ev.Object))
                                {
                                    enemy.Visible = true;
                                    break;
                                }
                            }
                            foreach (Gem g in level.gems)
                            {
                                if (String.Format("@gem:{0}", g.Name).Equals(ev.Object))
                                {
                                    g.Visible = true;
                                    break;
                                }
                            }
                            if (this.level.tiles[ev.TileX, ev.TileY] != null && this.level.tiles[ev.TileX, ev.TileY] is Elevator)
                            {
                                if (e.ActivationArea == ActivationArea.KeyDownPressed)
                                    ((Elevator)this.level.tiles[ev.TileX, ev.TileY]).Active = !((Elevator)this.level.tiles[ev.TileX, ev.TileY]).Active;
                                else
                                    ((Elevator)this.level.tiles[ev.TileX, ev.TileY]).Active = true;
                            }
                            else if (this.level.tiles[ev.TileX, ev.TileY] != null)
                            {
                                this.level.tiles[ev.TileX, ev.TileY].Collision = TileCollision.Impassable;
                            }
                        }
                        break;
                    #endregion
                    #region Hide
                    // Mirrors Show: named targets are hidden, an elevator at the tile is switched
                    // off, and any other tile there becomes Hidden.
                    case EventAction.Hide:
                        if (String.IsNullOrWhiteSpace(ev.RequiresObject) || this.level.CollectedItems.Contains(ev.RequiresObject))
                        {
                            foreach (Enemy enemy in level.enemies)
                            {
                                if (String.Format("@enemy:{0}", enemy.Name).Equals(ev.Object))
                                {
                                    enemy.Visible = false;
                                    break;
                                }
                            }
                            foreach (Gem g in level.gems)
                            {
                                if (String.Format("@gem:{0}", g.Name).Equals(ev.Object))
                                {
                                    g.Visible = false;
                                    break;
                                }
                            }
                            if (this.level.tiles[ev.TileX, ev.TileY] != null && this.level.tiles[ev.TileX, ev.TileY] is Elevator)
                            {
                                ((Elevator)this.level.tiles[ev.TileX, ev.TileY]).Active = false;
                            }else if (this.level.tiles[ev.TileX, ev.TileY] != null)
                            {
                                this.level.tiles[ev.TileX, ev.TileY].Collision = TileCollision.Hidden;
                            }
                        }
                        break;
                    #endregion
                    #region FallDown
                    case EventAction.FallDown:
                        // TileX and TileY both zero select the enemy named by Object, so grid tile
                        // (0,0) cannot be made to fall.
                        if (ev.TileX == 0 && ev.TileY == 0)
                        {
                            foreach (Enemy enemy in level.enemies)
                            {
                                if (String.Format("@enemy:{0}", enemy.Name).Equals(ev.Object))
                                {
                                    enemy.FollowsGravity = true;
                                    break;
                                }
                            }
                            break;
                        }
                        else if (this.level.tiles[ev.TileX, ev.TileY] != null)
                        {
                            this.level.tiles[ev.TileX, ev.TileY].IsShifting = true;
                        }
                        break;
                    #endregion
                    #region Jump
                    case EventAction.Jump:
                        // Read by DoJump on the next physics step.
                        this.isEventJumping = true;
                        break;
                    #endregion
                    #region SpawnObject
                    case EventAction.SpawnObject:
                        // Both coordinates must be positive, so row 0 and column 0 cannot spawn.
                        // Object is the texture asset, and the world position is the tile index
                        // times the tile size.
                        if (ev.TileX > 0 && ev.TileY > 0)
                        {
                            Gem spawningObject = new Gem(this.level, new Vector2(ev.TileX * Tile.Width, ev.TileY * Tile.Height), this.Level.Content.Load<Texture2D>(ev.Object), true, false);
                            spawningObject.tileX = ev.TileX;
                            spawningObject.tileY = ev.TileY;
                            level.gems.Add(spawningObject);
                        }
                        break;
                    #endregion
                    #region SpawnEnemy
                    case EventAction.SpawnEnemy:
                        // Spawns at the tile's pixel position; Object is passed to the Enemy
                        // constructor.
                        if (ev.TileX > 0 && ev.TileY > 0 && !String.IsNullOrEmpty(ev.Object))
                        {
                            Enemy spawningEnemy = new Enemy(this.level, new Vector2(ev.TileX * Tile.Width, ev.TileY * Tile.Height), ev.Object);
                            level.enemies.Add(spawningEnemy);
                        }
                        break;
                    #endregion
                    #region PortToLevel
                    case EventAction.PortToLevel:
                        // Both branches set the same fields; the level performs the actual move to
                        // PortLevel.
                        if (String.IsNullOrWhiteSpace(ev.RequiresObject))
                        {
                            this.level.PortToLevel = true;
                            this.level.PortLevel = ev.Object;
                            this.level.PortLevelPosX = ev.TileX;
                            this.level.PortLevelPosY = ev.TileY;
                        }
                        else if (this.level.CollectedItems.Contains(ev.RequiresObject))
                        {
                            this.level.PortToLevel = true;
                            this.level.PortLevel = ev.Object;
                            this.level.PortLevelPosX = ev.TileX;
                            this.level.PortLevelPosY = ev.TileY;
                        }
                        break;
                    #endregion
                    #region BecomeDeadly
                    case EventAction.BecomeDeadly:
                        // Affects only the first enemy and the first gem whose "@enemy:"/"@gem:"
                        // name matches; there is no item gate.
                        foreach (Enemy en in level.enemies)
                        {
                            if (String.Format("@enemy:{0}", en.Name).Equals(ev.Object))
                            {
                                en.Killable = false;
                                break;
                            }
                        }
                        foreach (Gem gem in level.gems)
                        {
                            if (String.Format("@gem:{0}", gem.Name).Equals(ev.Object))
                            {
                                gem.Deadly = true;
                                break;
                            }
                        }
                        break;
                    #endregion
                    #region BecomeFriendly
                    case EventAction.BecomeFriendly:
                        // The reverse of BecomeDeadly: the first matching enemy becomes killable
                        // and the first matching gem harmless.
                        foreach (Enemy en in level.enemies)
                        {
                            if (String.Format("@enemy:{0}", en.Name).Equals(ev.Object))
                            {
                                en.Killable = true;
                                break;
                            }
                        }
                        foreach (Gem gem in level.gems)
                        {
                            if (String.Format("@gem:{0}", gem.Name).Equals(ev.Object))
                            {
                                gem.Deadly = false;
                                break;
                            }
                        }
                        break;
                    #endregion
                    #region WriteText
                    case EventAction.WriteText:
                        if (!String.IsNullOrEmpty(ev.Object))
                        {
                            // A positive TileX is passed as WriteText's second argument; otherwise
                            // 10 is used, while checkpoints use 2.
                            if (ev.TileX > 0)
                            {
                                level.WriteText(ev.Object, ev.TileX);
                            }
                            else
                            {
                                level.WriteText(ev.Object, 10);
                            }
                        }
                        break;
                    #endregion
                    #region ActivateParticles
                    // Tries a simple engine, then a smoke plume, then an explosion with the same
                    // name, and activates only the first kind found. An explosion is switched on
                    // together with the explosion-smoke system of the same name.
                    case EventAction.ActivateParticles:
                        if (!String.IsNullOrWhiteSpace(ev.Object))
                        {
                            SimpleParticleEngine.ParticleEngine simpleParticle = GetSimpleParticleEngine(ev.Object);
                            if (simpleParticle == null)
                            {
                                SmokePlumeParticleSystem plume = GetPlumeParticles(ev.Object);
                                if (plume == null)
                                {
                                    ExplosionParticleSystem explosion = GetExplosionParticles(ev.Object);
                                    if (explosion == null)
                                        break;
                                    ExplosionSmokeParticleSystem explosionsmoke = GetExplosionSmokeParticles(ev.Object);
                                    explosion.IsActive = true;
                                    explosionsmoke.IsActive = true;
                                }
                                else
                                    plume.IsActive = true;
                            }
                            else
                            {
                                simpleParticle.IsActive = true;
                            }
                        }
                        break;
                    #endregion
                    #region DisableParticles
                    // Uses the same lookup order as ActivateParticles and switches off the first
                    // kind found.
                    case EventAction.DisableParticles:
                        if (!String.IsNullOrWhiteSpace(ev.Object))
                        {
                            SimpleParticleEngine.ParticleEngine simpleParticle = GetSimpleParticleEngine(ev.Object);
                            if (simpleParticle == null)
                            {
                                SmokePlumeParticleSystem plume = GetPlumeParticles(ev.Object);
                                if (plume == null)
                                {
                                    ExplosionParticleSystem explosion = GetExplosionParticles(ev.Object);
                                    if (explosion == null)
                                        break;
                                    ExplosionSmokeParticleSystem explosionsmoke = GetExplosionSmokeParticles(ev.Object);
                                    explosion.IsActive = false;
                                    explosionsmoke.IsActive = false;
                                }
                                else
                                    plume.IsActive = false;
                            }
                            else
                            {
                                simpleParticle.IsActive = false;
                            }
                        }
                        break;
                    #endregion
                    #region Shoot
                    // If Object is "Player", shots start at the player's position; any other
                    // non-blank Object starts them at (0, 0), and a blank Object uses the tile's
                    // pixel position.
                    case EventAction.Shoot:
                        char[] delimiterChars = { ';' };
                        Vector2 shootPos;
                        if (!String.IsNullOrWhiteSpace(ev.Object))
                        {
                            if(ev.Object.Equals("Player"))
                                shootPos = position;
                            else
                                shootPos = new Vector2();
                        }
                        else
                        {
                            shootPos = new Vector2(ev.TileX * Tile.Width, ev.TileY * Tile.Height);
                        }
                        // RequiresObject holds seven semicolon-separated fields here: velocity
                        // x;y, speed x;y, texture asset, explosive and friendly. For example,
                        // "1;0;300;0;<asset>;true;false" gives velocity (1,0) and speed (300,0).
                        // Convert throws if a number or boolean field does not parse.
                        string[] requireslist = ev.RequiresObject.Split(delimiterChars);
                        Vector2 shootVelocity = new Vector2(Convert.ToInt32(requireslist[0]), Convert.ToInt32(requireslist[1]));
                        Vector2 shootSpeed = new Vector2(Convert.ToInt32(requireslist[2]), Convert.ToInt32(requireslist[3]));
                        Texture2D ShootTexture = this.Level.Content.Load<Texture2D>(requireslist[4]);
                        bool isExplosive = Convert.ToBoolean(requireslist[5]);
                        bool isFriendly = Convert.ToBoolean(requireslist[6]);
                        this.level.shootMan.Shoot(shootPos, shootVelocity, shootSpeed, ShootTexture, isExplosive, isFriendly);
                        break;
                    #endregion
                    #region FireParticles
                    // Any non-blank Object fires at the player's position; a blank one fires at
                    // the tile's pixel position. Object also names the system, tried first as a
                    // plume and then as an explosion paired with its smoke.
                    case EventAction.FireParticles:
                        Vector2 firePos;
                        if (!String.IsNullOrWhiteSpace(ev.Object))
                        {
                            firePos = this.position;
                        }
                        else
                        {
                            firePos = new Vector2(ev.TileX * Tile.Width, ev.TileY * Tile.Height);
                        }
                        SmokePlumeParticleSystem plumeParticle = GetPlumeParticles(ev.Object);
                        if (plumeParticle == null)
                        {
                            ExplosionParticleSystem explosionParticle = GetExplosionParticles(ev.Object);
                            if (explosionParticle != null)
                            {
                                ExplosionSmokeParticleSystem explosionSmokeParticle = GetExplosionSmokeParticles(ev.Object);
                                explosionSmokeParticle.FireAction(firePos);
                                explosionParticle.FireAction(firePos);
                            }
                        }
                        else
                        {
                            plumeParticle.FireAction(firePos);
                        }
                        break;
                    #endregion
                }
            }
        }

        #endregion

    }
}
