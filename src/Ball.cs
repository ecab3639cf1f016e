/*
 * Holds one ball's state: position, radius, velocity, speed and boost, last hitter and previous
 * position.
 */
using Microsoft.Xna.Framework;

namespace Xbox360Game2
{
    public struct Ball
    {
        public const int MAX_BALLS = 500;
        public Vector2 xCenter;
        public float fRadius;
        public Vector2 xVelocity;
        public float fBallSpeed;
        public float fTempBoost;
        public int iLastHitBy;
        public Vector2 xPrevPos;
    }
}
