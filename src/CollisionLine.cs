/*
 * Holds a moving line segment: two end points and one velocity.
 */
using Microsoft.Xna.Framework;

namespace Xbox360Game2
{
    public struct CollisionLine
    {
        public Vector2 xStart;
        public Vector2 xEnd;
        public Vector2 xVel;
    }
}
