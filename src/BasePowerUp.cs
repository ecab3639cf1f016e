using System;
using System.Linq;

using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game2
{
    /// <summary>
    /// A power up placed at a random point near the screen centre, with a random type that picks
    /// its column in the sprite sheet.
    /// </summary>
    class BasePowerUp
    {
        public POWER_UP_TYPE eType;
        public Vector2 xPos;
        private float fDim;

        public BasePowerUp()
        {
            int iWidth  = Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            int iHeight = Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
            // Offsets stay within a third of the screen each way, e.g. 1920 wide gives up to 640
            // pixels either side of 960.
            int iMarginX= 2 * iWidth / 6;
            int iMarginY= 2 * iHeight / 6;
            int iX      = iWidth / 2;
            int iY      = iHeight / 2;

            // Seeded from the clock, so two power ups made within the same tick get the same
            // position and type.
            Random xRandom = new Random((int)(DateTime.Now.Ticks));
            
            iX += xRandom.Next(-iMarginX,iMarginX);
            iY += xRandom.Next(-iMarginY,iMarginY);

            xPos = new Vector2(iX,iY);

            // Size is 6% of screen height, e.g. 64 pixels at 1080.
            fDim = 0.06f * Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            // The upper bound is exclusive, so types 0 to 5; the enum order must match the sprite
            // sheet columns.
            eType = (POWER_UP_TYPE)xRandom.Next(0,(int)POWER_UP_TYPE.PWRUP_MAX);
        }

        public virtual void render(Texture2D xTexture)
        {
            int iSize       = (int)(fDim);
            // Each type is one 128 pixel column; the top row holds the icon and the second row the
            // shadow.
            int iTextureX   = (int)eType * 128; // textures from 0 - 5
            int iTextureY   = 0;
            int iTextureDim = 128;

            Rectangle xTexturePos = new Rectangle(iTextureX,iTextureY,iTextureDim,iTextureDim);

            Rectangle xRect = new Rectangle((int)(xPos.X - iSize/2), (int)(xPos.Y - iSize/2), iSize, iSize);

            Xbox360Game2.Game1.GetApp().GetSpriteBatch().Draw(xTexture, xRect, xTexturePos, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.5f);
        }

        public virtual void renderShadow(Texture2D xTexture)
        {
            int iSize       = (int)(fDim);
            int iTextureX   = (int)eType * 128; // textures from 0 - 5
            int iTextureY   = 128;
            int iTextureDim = 128;

            Rectangle xTexturePos = new Rectangle(iTextureX,iTextureY,iTextureDim,iTextureDim);

            // offset draw
            Vector2 xLightPos = new Vector2(Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width/2,Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height/2);

            // move the shadow to a small offset from the ball
            float fOffset = 7.2f;
            // apply a colour change to the shadow
            Color xShadowColour = new Color(0.0f,0.0f,0.0f,0.4f);
            // xPos = position of the ball
            Vector2 xShadowPos = xPos;

            // vector between ball and light source - should shadow
            // be rendered in the same place as ball, move it a few pixels
            // in the opposite direction - towards light
            Vector2 xBallToLight = xLightPos - xShadowPos;
            // scale down the length to create small offset
            xBallToLight = xBallToLight / fOffset;
            // get actual position of shadow
            xShadowPos   = xShadowPos + xBallToLight;

            // Dividing by 7.2 moves the shadow about 14% of the way toward screen centre, so a
            // power up at centre casts its shadow straight under itself.
            Rectangle xRect = new Rectangle((int)(xShadowPos.X - iSize/2), (int)(xShadowPos.Y - iSize/2), iSize, iSize);

            Xbox360Game2.Game1.GetApp().GetSpriteBatch().Draw(xTexture, xRect, xTexturePos, xShadowColour, 0, Vector2.Zero, SpriteEffects.None, 0.5f);
        }

        /// <summary>
        /// True when the circle of fRadius at xCenter overlaps the power up, treated as a circle of
        /// half its drawn size.
        /// </summary>
        public bool IsCollected(Vector2 xCenter, float fRadius)
        {
            Vector2 xDist   = xCenter - xPos;
            float fDist     = xDist.Length();
            
            return fDist < fRadius + 0.5f*fDim;
        }
    }
}
