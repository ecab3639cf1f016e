/*
 * Shows the name of a collected power-up as a label that grows and fades at the spot where it was
 * picked up. The constructor takes the label and position from a BasePowerUp. update advances a
 * timer and raises bShouldDelete once it passes two seconds, and render draws the label from that
 * same timer. render needs a sprite batch already begun by the caller, and it leaves a default
 * batch begun in its place.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Xbox360Game2
{
    class PowerUpText
    {
        public string m_Text;       // which power up
        public float m_fTimer;      // how long the text has been alive
        private Vector2 xPos;       // where text appears
        public bool bShouldDelete;  // should power have stopped being active

        public PowerUpText(BasePowerUp thePowerUp)
        {
            bShouldDelete   = false;
            m_fTimer        = 0.0f;
            
            // Maps the power-up type to its label; a type with no case leaves m_Text unset.
            switch(thePowerUp.eType)
            {
                case POWER_UP_TYPE.PWRUP_INVISIBALL:   m_Text = "INVISIBALL";    break;
                case POWER_UP_TYPE.PWRUP_IMPOSSIBALL:  m_Text = "IMPOSSIBALL";   break;
                case POWER_UP_TYPE.PWRUP_SPEED_UP:     m_Text = "SPEED UP";      break;
                case POWER_UP_TYPE.PWRUP_LONGER_BAT:   m_Text = "LENGTHEN";      break;
                case POWER_UP_TYPE.PWRUP_INVERSION:    m_Text = "INVERSION";     break;
                case POWER_UP_TYPE.PWRUP_SLOW:         m_Text = "SLOW DOWN";     break;
            }

            xPos            = thePowerUp.xPos;
        }

        // =======================================================

        public void update(GameTime gameTime)
        {
            m_fTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Two seconds is the same span render uses to normalise t, so the flag is raised once
            // the label has reached full size and its alpha has reached zero.
            if (m_fTimer > 2.0f)
            {
                bShouldDelete = true;
            }
        }

        public void render()
        {
            // Closes the caller's batch and reopens it with additive blending, so the text
            // brightens whatever lies under it; the caller's own sort and blend settings are not
            // restored afterwards.
            Xbox360Game2.Game1.GetApp().GetSpriteBatch().End();
            Xbox360Game2.Game1.GetApp().GetSpriteBatch().Begin(SpriteSortMode.Immediate, BlendState.Additive);

            float t     = m_fTimer / 2.0f;              // 0 to 1

            // get current scale
            float fMin  = 0.1f;
            float fMax  = 1.0f;
            // For example, at 1 second t is 0.5, which gives a scale of 0.55 before the font scale
            // is applied, and an alpha of 0.25 below.
            float fScale= fMin + t*(fMax-fMin);     // [0.1,1]
            fScale      *= Xbox360Game2.Game1.GetApp().GetGlobalFontScale();

            // position
            Vector2 fStrDim = fScale * Xbox360Game2.Game1.GetApp().DDFont().MeasureString(m_Text);
            // Subtracting half the scaled string size centres the text on the power-up position.
            Vector2 xCorner = xPos - 0.5f*fStrDim;

            float fAlpha = 1.0f - t;
            // stretch the alpha wave so it stays visible for longer
            fAlpha *= fAlpha;

            Color xColor= new Color(1.0f,1.0f,1.0f,fAlpha);

            Xbox360Game2.Game1.GetApp().GetSpriteBatch().DrawString(Xbox360Game2.Game1.GetApp().DDFont(), 
                                                                    m_Text,xCorner, xColor, 
                                                                    0.0f, Vector2.Zero,fScale, 
                                                                    SpriteEffects.None, 0.5f);

            Xbox360Game2.Game1.GetApp().GetSpriteBatch().End();
            Xbox360Game2.Game1.GetApp().GetSpriteBatch().Begin();
        }
    }
}
