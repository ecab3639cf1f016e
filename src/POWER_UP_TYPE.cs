/*
 * Names the power-up kinds a bat can carry in its m_ePowerUp field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game2
{
    public enum POWER_UP_TYPE
    {
        PWRUP_INVISIBALL,
        PWRUP_IMPOSSIBALL,
        PWRUP_SPEED_UP,
        PWRUP_LONGER_BAT,
        PWRUP_INVERSION,
        PWRUP_SLOW,

        /// <summary>
        /// Value six, one past the last kind, so it equals their count.
        /// </summary>
        PWRUP_MAX
    };
}
