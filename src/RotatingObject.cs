/*
 * Moves a sprite on a circle around BasePosition. Draw advances the angle and recomputes Position
 * and BoundingBox, so the object moves only while Draw is called. The converter lets a property
 * grid expand the object and show its centre as text.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyobonAction4 {
    /// <summary>
    /// Reports that it can convert to RotatingObject itself and formats a RotatingObject as its
    /// BasePosition; all other cases fall back to the expandable converter.
    /// </summary>
    public class RotatingObjectConverter : ExpandableObjectConverter {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            if (destinationType == typeof(RotatingObject)) {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
            if (destinationType == typeof(string) && value is RotatingObject) {
                var t = ((RotatingObject)value).BasePosition;

                // BasePosition (100, 50) shows as "X:100, Y: 50".
                return "X:" + Convert.ToString(t.X) + ", Y: " + Convert.ToString(t.Y);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
    public class RotatingObject {
        public string TextureName { get; set; }
        /// <summary>
        /// Comes from the first constructor or from LoadContent; Draw reads its size, so it must be
        /// set first.
        /// </summary>
        public Texture2D Texture;
        public Rectangle BoundingBox;
        public Vector2 Position;
        public Vector2 BasePosition;
        public float Speed { get; set; }
        public float Angle { get; set; }
        public float Radius { get; set; }
        public FaceDirection Rotation { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Speed is in degrees per second and Angle in degrees, both advanced in Draw; Rotation is
        /// not set here.
        /// </summary>
        public RotatingObject(int Speed, float Angle, int Radius, Texture2D Texture, Vector2 BasePosition) {
            this.Speed = Speed;
            this.Angle = Angle;
            this.Radius = Radius;
            this.Texture = Texture;
            this.BasePosition = BasePosition;
            this.Visible = true;
        }

        /// <summary>
        /// Sets only the texture path, so LoadContent(level) must run before Draw.
        /// </summary>
        public RotatingObject() {
            this.TextureName = @"Sprites/Fireball3/Idle";
            this.Visible = true;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch) {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The % keeps Angle between -360 and 360. 350 plus 90 degrees per second over 0.2 s
            // gives 368, which wraps to 8.
            Angle = (Angle + (Speed * elapsed)) % 360;

            // The other direction swaps sin and cos, which mirrors the path about the diagonal and
            // reverses the sense of travel. Radius 50 at angle 0 gives offset (50,0) for Right and
            // (0,50) otherwise.
            if (Rotation == FaceDirection.Right) {
                Position.X = Radius * (float)Math.Cos(DegreeToRadian(Angle)) + BasePosition.X;
                Position.Y = Radius * (float)Math.Sin(DegreeToRadian(Angle)) + BasePosition.Y;
            } else {
                Position.X = Radius * (float)Math.Sin(DegreeToRadian(Angle)) + BasePosition.X;
                Position.Y = Radius * (float)Math.Cos(DegreeToRadian(Angle)) + BasePosition.Y;
            }

            // The box is texture-sized and centred on Position; the half sizes use integer
            // division.
            BoundingBox = new Rectangle(
                (int)Math.Round(Position.X - Texture.Width / 2),
                (int)Math.Round(Position.Y - Texture.Height / 2),
                Texture.Width,
                Texture.Height);

            // A hidden object still moves and updates its box.
            if (Visible) {
                spriteBatch.Draw(Texture, new Vector2(Position.X - Texture.Width / 2, Position.Y - Texture.Height / 2), Color.White);
            }
        }
        private double DegreeToRadian(double angle) {
            return (Math.PI * angle / 180.0);
        }

        [Browsable(false)]
        public Texture2D WhiteTexture { get; set; }

        /// <summary>
        /// Creates the 1x1 white texture once and reuses it on later calls.
        /// </summary>
        public void SetWhiteTexture(SpriteBatch spriteBatch) {
            if (WhiteTexture == null) {
                WhiteTexture = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
                WhiteTexture.SetData(new Color[1] { Color.White });
            }
        }

        /// <summary>
        /// Outlines with four one-pixel lines. The bottom and right lines sit at Bottom and Right,
        /// just outside the rectangle, and the right line is one pixel longer to close the corner.
        /// </summary>
        public void DrawRectangle(Rectangle rectangle, Color color, SpriteBatch spriteBatch) {
            SetWhiteTexture(spriteBatch);

            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width, 1), color);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Bottom, rectangle.Width, 1), color);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Top, 1, rectangle.Height), color);
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Right, rectangle.Top, 1, rectangle.Height + 1), color);
        }

        public void LoadContent(Level level) {
            Texture = level.Content.Load<Texture2D>(TextureName);
        }
    }
}
