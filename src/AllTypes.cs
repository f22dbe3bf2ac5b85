using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
namespace SyobonAction4
{
    /// <summary>
    /// Rotating SawBlade Thing defined as a node.
    /// </summary>
    public class RotationNode
    {
        /// <summary>
        /// Midpoint backing field. Set it through Position so the attached objects and BoundingBox
        /// follow it.
        /// </summary>
        Vector2 position;
        public int TileX;
        public int TileY;
        /// <summary>
        /// Midpoint of this node.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Vector2 Position
        {
            get { return position; }
            set
            {

                // Every object is rebased onto the new midpoint, so objects hold positions
                // relative to this node only through BasePosition.
                position = value;
                foreach (RotatingObject r in objects)
                {
                    r.BasePosition = value;
                }
                // A 1000 by 1000 square centred on the midpoint, used as a cheap first test. For
                // example, a midpoint of (600, 200) gives a box at (100, -300).
                BoundingBox = new Rectangle((int)Math.Round(position.X - 500), (int)Math.Round(position.Y - 500), 1000, 1000);
            }
        }
        public Rectangle BoundingBox;
        List<RotatingObject> objects;
        /// <summary>
        /// A list of everything rotating in this node
        /// </summary>
        public List<RotatingObject> Objects
        {
            get { return objects; }
            set
            {
                // Replacing the list rebases every object in it onto the current midpoint. Objects
                // added to the list later are not rebased.
                objects = value;
                foreach (RotatingObject r in objects)
                {
                    r.BasePosition = position;
                }
            }
        }
        public RotationNode()
        {
            objects = new List<RotatingObject>();
        }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            foreach (RotatingObject r in objects)
            {
                r.Draw(gameTime, spriteBatch);
            }
        }
        /// <summary>
        /// Check if the rotating SawBlade Thing collided with the Player
        /// </summary>
        /// <param name="player">Player object to check</param>
        /// <returns>Returns whether the collision occured</returns>
        public bool CheckCollision(Player player)
        {
            // The per-object tests run only while the player overlaps the node's square. An object
            // reaching beyond 500 units from the midpoint is not tested until then.
            if (player.BoundingRectangle.Intersects(BoundingBox))
                foreach (RotatingObject r in objects)
                {
                    if (player.BoundingRectangle.Intersects(r.BoundingBox))
                        return true;
                }
            return false;
        }
    }

    /// <summary>
    /// Represents the static animation data for an image that is divided into equal sized tiles horizontally.
    /// It is also determines when the frames "advance" which indicates when an entity will move.
    /// </summary>
    class Animation
    {
        Texture2D texture;
        float frameTime;
        bool isLooping;
        bool isPlayer;
        public Texture2D Texture
        {
            get { return texture; }
        }
        public float FrameTime
        {
            get { return frameTime; }
        }
        public bool IsLooping
        {
            get { return isLooping; }
        }
        /// <summary>
        /// How many frames we have in our texture. If there is only one it's 1.
        /// </summary>
        public int FrameCount
        {
            // Never returns 0. A texture narrower than FrameWidth counts as one frame.
            get { if (Texture.Width / FrameWidth == 0) return 1; else return Texture.Width / FrameWidth; }
        }
        /// <summary>
        /// The size of each "rectangle" in our image. If it only has one frame, it's the width of the image.
        /// </summary>
        public int FrameWidth
        {
            // The first matching rule wins, so order matters. Player sheets are always 25 wide. A
            // square texture is a single frame. A 64-high, 256-wide sheet gives 64, so FrameCount
            // is 4. A 32 by 8 sheet gives 16, so it has two frames.
            get
            {
                if (this.isPlayer)
                    return 25;
                else if (Texture.Height == Texture.Width)
                    return Texture.Height;
                else if (Texture.Height < 40 && Texture.Width / 25 > 1)
                    return 30; // 30x30 doesn't seem to want to work, so we need to make an exception for it
                else if (Texture.Height == 80)
                    return 70; // 70x80
                else if (Texture.Height == 64 && Texture.Width % 64 == 0)
                    return 64; // 64x64
                else if (Texture.Height == 73 && Texture.Width % 50 == 0)
                    return 50;
                else if (Texture.Height == 8 && Texture.Width == 32)
                    return 16;
                else return Texture.Width;
            }
        }
        /// <summary>
        /// How high each rectangle of the image is.
        /// </summary>
        public int FrameHeight
        {
            get { return Texture.Height; }
        }
        /// <summary>
        /// Constructs a new animation
        /// </summary>
        /// <param name="frameTime">How long each Frame will last.</param>
        /// <param name="isLooping">Whether the animation loops.</param>
        /// <param name="isPlayer">Whether this animation is of a player</param>
        public Animation(Texture2D texture, float frameTime, bool isLooping, bool isPlayer = false)
        {
            this.texture = texture;
            this.frameTime = frameTime;
            this.isLooping = isLooping;
            this.isPlayer = isPlayer;
        }
    }

    /// <summary>
    /// Controls the frame logic for a sprite sheet ie. iterating through the image
    /// calculating when to change frame etc.
    /// </summary>
    struct AnimationPlayer
    {
        /// <summary>
        /// This is a struct, so a copy carries its own frame index and time. Calling PlayAnimation
        /// or Draw on a copy leaves the original unchanged.
        /// </summary>
        Animation animation;
        int frameIndex;
        float time;
        /// <summary>
        /// Animation of this AnimationPlayer
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Animation Animation
        {
            get { return animation; }

        }
        /// <summary>
        /// The Animation Frame this Animation is at currently.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int FrameIndex
        {
            get { return frameIndex; }
        }
        /// <summary>
        /// Current origin of this AnimationPlayer
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Vector2 Origin
        {
            get
            {
                // Bottom-centre of the frame. A 64 by 64 frame gives (32, 64). With no animation
                // it is (0, 0).
                if (this.Animation != null)
                    return new Vector2((float)this.Animation.FrameWidth / 2, this.Animation.FrameHeight);
                else
                    return new Vector2();
            }
        }
        /// <summary>
        /// Begins or continues playback of an animation.
        /// </summary>
        public void PlayAnimation(Animation animation)
        {
            // If this animation is already running, do not restart it.
            if (this.Animation == animation)
                return;

            // Start the new animation.
            this.animation = animation;
            // The frame and time reset only when a different Animation instance is given. Passing
            // the same one keeps playback going.
            this.frameIndex = 0;
            this.time = 0.0f;
        }
        /// <summary>
        /// Draw's our animation to the appropiate location
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, bool isPlayer = false)
        {
            // PlayAnimation must be called before the first Draw.
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            // Process passing time.
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Draw also advances time, so each call moves playback forward. A long tick can skip
            // several frames. With a FrameTime of 0.1 and 0.25 s elapsed, playback moves two
            // frames and 0.05 s is carried over.
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;

                // Advance the frame index; looping or clamping as appropriate.
                if (Animation.IsLooping)
                {
                    // Looping wraps from the last frame back to 0.
                    frameIndex = (frameIndex + 1) % Animation.FrameCount;
                }
                else
                {
                    // Non-looping animations stay on the last frame.
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }
            // With isPlayer set, the source width is always 25, whatever Animation.FrameWidth
            // returns.
            Rectangle source;
            // Calculate the source rectangle of the current frame.
            if (isPlayer)
                source = new Rectangle(FrameIndex * 25, 0, 25, Animation.Texture.Height);
            else
                source = new Rectangle(FrameIndex * Animation.FrameWidth, 0, Animation.FrameWidth, Animation.Texture.Height);

            // Draw the current frame.
            spriteBatch.Draw(Animation.Texture, position, source, Color.White, 0.0f, Origin, 1f, spriteEffects, 0.0f);
        }
    }
    /// <summary>
    /// Serializes and Deserializes Objects.
    /// </summary>
    public static class SerializeHandler
    {
        /// <summary>
        /// Serializer for any class
        /// </summary>
        public static System.Xml.Serialization.XmlSerializer serializer;
        /// <summary>
        /// Filestream for the serialized file
        /// </summary>
        public static System.IO.FileStream stream;
        /// <summary>
        /// Takes in an object and location to Serialize it in Xml.
        /// </summary>
        public static void SerializeObject(object obj, string file)
        {
            // The caller must set serializer for the object's type first. A failure is thrown to
            // the caller. FileMode.Create overwrites an existing file.
            stream = new System.IO.FileStream(file, System.IO.FileMode.Create);
            try
            {
                serializer.Serialize(stream, obj);
            }
            finally
            {
                // Closes the file whether or not serialising succeeds.
                stream.Close();
            }
        }
        /// <summary>
        /// Deserializes a Level from an xml file.
        /// </summary>
        public static Level DeserializeObject(Level obj, string file)
        {
            // Returns null if the file is missing, unreadable or not a Level, and also if
            // serializer is unset.
            try
            {
                stream = new System.IO.FileStream(file, System.IO.FileMode.Open);
                try
                {
                    return (Level)SerializeHandler.serializer.Deserialize(CreateSafeReader(stream));
                }
                finally
                {
                    // Closes the file whether or not deserialising succeeds.
                    stream.Close();
                }
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// Deserializes a DownloadContainer from downloads xml.
        /// </summary>
        public static DownloadContainer DeserializeObject(DownloadContainer obj, string download)
        {
            try
            {
                // download is the XML text itself, not a file path.
                System.IO.TextReader stream = new System.IO.StringReader(download);
                return (DownloadContainer)serializer.Deserialize(CreateSafeReader(stream));
            }
            catch (Exception)
            {
                return null;
            }
        }
        static System.Xml.XmlReader CreateSafeReader(System.IO.Stream input)
        {
            return System.Xml.XmlReader.Create(input, CreateSafeSettings());
        }
        static System.Xml.XmlReader CreateSafeReader(System.IO.TextReader input)
        {
            return System.Xml.XmlReader.Create(input, CreateSafeSettings());
        }
        static System.Xml.XmlReaderSettings CreateSafeSettings()
        {
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            // A document containing a DTD fails to read, so these loaders return null for it.
            settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
            // No resolver means external entities and schemas are never fetched.
            settings.XmlResolver = null;
            return settings;
        }
    }
}
