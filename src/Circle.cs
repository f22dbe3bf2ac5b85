/*
 * A circle given by its centre and radius that can test whether it overlaps an axis-aligned
 * rectangle.
 */
using Microsoft.Xna.Framework;

namespace SyobonAction4
{
    public struct Circle
    {
        public Vector2 Center;
        public float Radius;

        public Circle(Vector2 position, float radius)
        {
            Center = position;
            Radius = radius;
        }

        public bool Intersects(Rectangle rectangle)
        {
            // Clamping the centre into the rectangle gives the rectangle's nearest point. For
            // example, centre (0,0) with radius 5 and a rectangle starting at x=3 gives (3,0);
            // distance squared 9 < 25, so they intersect.
            Vector2 v = new Vector2(MathHelper.Clamp(Center.X, rectangle.Left, rectangle.Right),
                                  MathHelper.Clamp(Center.Y, rectangle.Top, rectangle.Bottom));

            Vector2 direction = Center - v;
            // Comparing squared values needs no square root. Because the test is strict, a circle
            // that only touches an edge does not intersect.
            float distanceSquared = direction.LengthSquared();

            // A centre inside the rectangle gives a distance of zero, which intersects too.
            return distanceSquared < Radius * Radius;
        }
    }
}
