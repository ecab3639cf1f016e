using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game2
{
    /// <summary>
    /// Struct holding an array: copies share the same xPts2 points.
    /// </summary>
    public struct CollisionShape2
    {
        public Vector2[] xPts2;             //!< Original points that make up the collision shape
        /// <summary>
        /// Min and Max bound the points in xPts2.
        /// </summary>
        public Vector2 Min;                 //!< Min x and Y values
        public Vector2 Max;                 //!< Max x and y values
        public Vector2 Nml;                 //!< Normal of line
        public Vector2 xVel;                //!< Velocity of the shape
    }
}
