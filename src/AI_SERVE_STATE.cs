/*
 * Names the stages of an AI-controlled bat's serve, which each Bat keeps in its m_eServeState
 * field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace Xbox360Game2
{
    public enum AI_SERVE_STATE
    {
        AISS_GO_TO_CENTER,
        AISS_WAIT_FOR_NEXT_BALL,
        AISS_TURN_BAT,
        AISS_MOVE_TO_WALL,
        AISS_MOVE_AWAY_FROM_WALL,

        /// <summary>
        /// Set apart after the five stages, so its integer value is five.
        /// </summary>
        AISS_DONE
    }
}
