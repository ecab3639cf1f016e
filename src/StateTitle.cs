/*
 * Runs the title screen: an animated starfield with fading trails, two layers of title art, the
 * menu, a trial notice and the player and controller labels. The starfield uses two 1280x720
 * render targets in turn. DrawStarField moves the stars, draws them into the current target and
 * blends the other target over them; render then draws the current target to the screen and swaps
 * the index, so each frame builds on the last. init must create m_Rand before InitStarfield uses
 * it, and shutdown disposes both targets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;

namespace Xbox360Game2
{
    public class StateTitle : BaseGameState
    {
        /// <summary>
        /// Size of both starfield targets. Star positions and the respawn radius are in these
        /// pixels, not viewport pixels.
        /// </summary>
        const int m_iRTWidth = 1280;
        const int m_iRTHeight = 720;

        Texture2D m_TitleTexture;
        Texture2D m_TitleTextureAlpha;
        Texture2D m_White;

        Menu_system m_theMenu;
        /// <summary>
        /// Seconds since init; drives the circular wobble of the alpha title layer.
        /// </summary>
        float m_fTimer;
        /// <summary>
        /// Distance from the target center at which a star is respawned; InitStarfield sets it to
        /// the half diagonal.
        /// </summary>
        float m_fStarfieldRadius;
        float m_fStarfieldRotation;
        int m_iFPS;
        string m_szFPS;

        /// <summary>
        /// Used in turn: m_iCurrRT picks the target written this frame, and 1 - m_iCurrRT is the
        /// one written last frame.
        /// </summary>
        RenderTarget2D[] m_aStarfieldRT;
        int m_iCurrRT;

        public override void init()
        {
            m_iFPS = 0;

            m_TitleTexture = Game1.GetApp().Content.Load<Texture2D>("Gfx/TitleScreen");
            m_TitleTextureAlpha = Game1.GetApp().Content.Load<Texture2D>("Gfx/TitleScreenAlpha");

            m_theMenu = new Menu_system();
            m_White = Game1.GetApp().Content.Load <Texture2D>("Gfx/White");

            // Seeded from the clock, and created before InitStarfield because the first star
            // layout needs it.
            m_Rand = new Random((int)DateTime.Now.Ticks);

            m_fTimer = 0.0f;

            InitStarfield();
        }

        public override void shutdown()
        {
            ShutdownStarfield();
        }

        public override void update(GameTime gameTime)
        {
            // Frames per second from the last frame time. Example: 1/60 s gives 60, and on a
            // 1280x720 viewport the text becomes "60fps1280x720".
            m_iFPS = (int)(1.0f/(float)gameTime.ElapsedGameTime.TotalSeconds);
            m_szFPS = "";
            m_szFPS += m_iFPS;
            m_szFPS += "fps"; 
            m_szFPS += Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            m_szFPS += "x";
            m_szFPS += Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            m_fTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Menu input comes only from player one's controller.
            m_theMenu.updateSpecificController(Game1.GetApp().GetPlayerOneIndex());
        }

        public override void render(GameTime gameTime)
        {
            // Must run before the Clear and Begin below. It binds the star target, draws into it
            // and rebinds the earlier target, so the Clear reaches the screen and not the stars.
            DrawStarField (gameTime);

            Game1.GetApp().GetGraphicsDevice().Clear(Color.Black);
            Game1.GetApp().GetSpriteBatch().Begin();

            int iTVSafeWidth = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            int iTVSafeHeight = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            // The origin is the target's center, and the destination is centered on the viewport
            // at twice its size, so the stars are magnified 2x about the center. Example: on a
            // 1280x720 viewport, the middle 640x360 of the target fills the screen.
            Vector2 v2RotCenter = new Vector2 (m_iRTWidth/2, m_iRTHeight/2);
            Rectangle xRT2DDest = new Rectangle (iTVSafeWidth/2, iTVSafeHeight/2, 2*Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, 2*Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
            Color xRT2DTint = new Color (1.0f, 1.0f, 1.0f, 1.0f);
            Game1.GetApp().GetSpriteBatch().Draw(m_aStarfieldRT[m_iCurrRT], xRT2DDest, null, xRT2DTint, m_fStarfieldRotation, v2RotCenter, SpriteEffects.None, 0.5f);

            // Swap, so the next DrawStarField writes into the other target and uses this frame's
            // image as its trail.
            m_iCurrRT = 1 - m_iCurrRT;

            Game1.GetApp().GetSpriteBatch().End();

            // Additive blending adds the title art onto the stars, so black parts of the texture
            // leave the stars visible.
            Game1.GetApp().GetSpriteBatch().Begin(SpriteSortMode.BackToFront, BlendState.Additive);
            if (null != m_TitleTexture)
            {
                int x = 0;
                int y = 0;

                Rectangle rect = new Rectangle(x, y, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
                Game1.GetApp().GetSpriteBatch().Draw(m_TitleTexture, rect, Color.White);
            }
            Game1.GetApp().GetSpriteBatch().End();

            Game1.GetApp().GetSpriteBatch().Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            if (null != m_TitleTextureAlpha)
            {
                // Moves the alpha layer around a circle of radius 10 pixels, one turn per 2π
                // seconds of m_fTimer. The int casts truncate, so the offset steps in whole
                // pixels.
                float fOffsetX = 10f * (float)Math.Cos(m_fTimer);
                float fOffsetY = 10f * (float)Math.Sin(m_fTimer);

                int iXOffset = (int)fOffsetX;
                int iYOffset = (int)fOffsetY;

                Rectangle rect = new Rectangle(iXOffset, iYOffset, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
                Color Tint = Color.White;
                Tint.A = 254;
                Game1.GetApp().GetSpriteBatch().Draw(m_TitleTextureAlpha, rect, Tint);
            }
            Game1.GetApp().GetSpriteBatch().End();
          
            Game1.GetApp().GetSpriteBatch().Begin();
            m_theMenu.draw(gameTime);

            // Centered horizontally at 40% of the viewport height, using the full global font
            // scale rather than the half scale of the labels.
            if (Guide.IsTrialMode)
            {
                float fTVSafeWidth = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
                float fTVSafeHeight = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

                string sText = "Trial Version";
                Vector2 v2Dim = Game1.GetApp().GetGlobalFontScale() * Game1.GetApp().DDFont().MeasureString(sText);
                Vector2 v2TextPos = new Vector2(0.5f * fTVSafeWidth - 0.5f * v2Dim.X, 0.4f * fTVSafeHeight);

                Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), sText, v2TextPos, Color.Black, 0.0f, Vector2.Zero, Game1.GetApp().GetGlobalFontScale(), SpriteEffects.None, 0.5f);
            }

            DrawPlayerInfo ();

            Game1.GetApp().GetSpriteBatch().End();
        }

        /// <summary>
        /// xPos is an offset from xCenter, the target center, so its length is the star's distance
        /// from the center. xVel is a unit direction and fSpeed is in pixels per second.
        /// </summary>
        public struct Star
        {
            public const int MAX_STARS = 5000;

            public Vector2 xCenter;
            public Vector2 xPos;
            public Vector2 xVel;
            public float   fSpeed;
            public Color   xCol;
        }

        Star[]   theStars;
        Random m_Rand;

        void InitStarfield ()
        {
            // The render texture's dimensions.
            int iWidth = m_iRTWidth;
            int iHeight = m_iRTHeight;

            m_fStarfieldRotation = 0.0f;

            m_aStarfieldRT = new RenderTarget2D[2];

            m_aStarfieldRT[0] = new RenderTarget2D(Game1.GetApp().GetGraphicsDevice(), iWidth, iHeight);
            m_aStarfieldRT[1] = new RenderTarget2D(Game1.GetApp().GetGraphicsDevice(), iWidth, iHeight);

            m_iCurrRT = 0;
            int iHalfWidth = iWidth/2;
            int iHalfHeight = iHeight/2;

            // Half diagonal of the target: sqrt(640*640 + 360*360) ≈ 734.3.
            m_fStarfieldRadius = (float)Math.Sqrt (iHalfWidth*iHalfWidth + iHalfHeight*iHalfHeight);

            theStars= new Star [Star.MAX_STARS];

            Vector2 v2Center = new Vector2 (iHalfWidth, iHalfHeight);

            for (int i = 0; i < Star.MAX_STARS; i++)
            {
                theStars[i].xCenter = v2Center;
                // Start offsets are whole numbers from -734 to 733 on each axis, filling a square
                // around the center. Offsets in the square's corners lie past the radius and are
                // respawned on the first DrawStarField.
                theStars[i].xPos.X = m_Rand.Next((int)-m_fStarfieldRadius, (int)m_fStarfieldRadius);
                theStars[i].xPos.Y = m_Rand.Next((int)- m_fStarfieldRadius, (int)m_fStarfieldRadius);
                // Each star flies straight out from the center along its start offset.
                theStars[i].xVel = theStars[i].xPos;
                
                // A zero offset has no direction, so a random one is used, which keeps Normalize
                // from receiving a zero vector.
                if (0.0f == theStars[i].xVel.X && 0.0f == theStars[i].xVel.Y)
                {
                    theStars[i].xVel.X = -1.0f +(float)m_Rand.NextDouble ()*2.0f;
                    theStars[i].xVel.Y = -1.0f +(float)m_Rand.NextDouble ()*2.0f;
                }

                theStars[i].xVel.Normalize ();

                // Speed between 100 and 500 pixels per second.
                theStars[i].fSpeed = 100.0f+(float)m_Rand.NextDouble () * 400.0f;

                // Equal R, G and B give a gray from 10 to 199 at full opacity.
                theStars[i].xCol.R = (byte)m_Rand.Next (10,200);
                theStars[i].xCol.G = theStars[i].xCol.R;
                theStars[i].xCol.B = theStars[i].xCol.R;
                theStars[i].xCol.A = 255;
            }
        }

        void DrawStarField(GameTime gameTime)
        {
            // Keep track of the existing render target(s)
            RenderTargetBinding[] prevRTBindings = Game1.GetApp().GetGraphicsDevice().GetRenderTargets();

            // Set your custom render target
            Game1.GetApp().GetGraphicsDevice().SetRenderTarget(m_aStarfieldRT[m_iCurrRT]);
            // Each frame starts from black, so only the new stars and the blended trail appear.
            Game1.GetApp().GetGraphicsDevice().Clear(Color.Black);

            int iWidth = m_iRTWidth;
            int iHeight = m_iRTHeight;
            // Compared against LengthSquared below, which avoids a square root for every star.
            float fRadSquared = m_fStarfieldRadius*m_fStarfieldRadius;
            Vector2 v2CenterPoint = new Vector2(iWidth/2, iHeight/2);

            Game1.GetApp().GetSpriteBatch().Begin();

            for (int i = 0; i < Star.MAX_STARS; i++)
            {
                // Moves the star by elapsed seconds times direction times speed. Example: a speed
                // of 300 over 1/60 s moves it 5 pixels.
                theStars [i].xPos += (float)gameTime.ElapsedGameTime.TotalSeconds * theStars[i].xVel * theStars[i].fSpeed;

                float fCenterDistSquared = theStars[i].xPos.LengthSquared ();

                // Past the half diagonal, a star lies outside every part of the target. It
                // restarts at the center with a new random direction, speed and gray.
                if (fCenterDistSquared > fRadSquared)
                {
                    // Recreate the star.
                    theStars[i].xCenter = v2CenterPoint;
                    theStars[i].xPos.X = 0.0f;
                    theStars[i].xPos.Y = 0.0f;
                    theStars[i].xVel.X = -1.0f + (float)m_Rand.NextDouble() * 2.0f;
                    theStars[i].xVel.Y = -1.0f + (float)m_Rand.NextDouble() * 2.0f;
       
                    theStars[i].xVel.Normalize ();

                    theStars[i].fSpeed = 100.0f + (float)m_Rand.NextDouble () * 400.0f;

                    theStars[i].xCol.R = (byte)m_Rand.Next(10,200);
                    theStars[i].xCol.G = theStars[i].xCol.R;
                    theStars[i].xCol.B = theStars[i].xCol.R;
                    theStars[i].xCol.A = 255;
                }

                // Adds the center back to get target pixel coordinates; each star is a 1x1
                // rectangle of the white texture tinted with its gray.
                Vector2 v2StarPos = theStars[i].xPos + theStars[i].xCenter;
                
                Rectangle xStarRect = new Rectangle((int)v2StarPos.X, (int)v2StarPos.Y, 1, 1);
                Game1.GetApp().GetSpriteBatch().Draw(m_White, xStarRect, theStars[i].xCol);
            }

            Game1.GetApp().GetSpriteBatch().End();

            // The previous frame is added over the new stars, tinted toward blue at 0.85 alpha, so
            // older images come back weaker each frame and fade into trails.
            Game1.GetApp().GetSpriteBatch().Begin(SpriteSortMode.BackToFront, BlendState.Additive);

            Rectangle xRT2DDest = new Rectangle (0, 0, iWidth, iHeight);
            Color xRT2DTint = new Color (0.8f, 0.9f, 1.0f, 0.85f);

            // Origin and destination are both the viewport center at viewport size. On a 1280x720
            // viewport this matches the target size, so the previous image lines up pixel for
            // pixel.
            Vector2 v2RotCenter = new Vector2(Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width/2, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height/2);
            xRT2DDest = new Rectangle ((int)v2RotCenter.X, (int)v2RotCenter.Y, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
            float fTrailRotation = 0.0f;
            Game1.GetApp().GetSpriteBatch().Draw(m_aStarfieldRT[1 - m_iCurrRT], xRT2DDest, null, xRT2DTint, fTrailRotation, v2RotCenter, SpriteEffects.None, 0.5f);

            Game1.GetApp().GetSpriteBatch().End();

            // Rebinds the first target that was bound on entry, so later draws go back to where
            // they were headed.
            RenderTarget2D prevRT = (RenderTarget2D)prevRTBindings[0].RenderTarget;
            Game1.GetApp().GetGraphicsDevice().SetRenderTarget(prevRT);
        }

        /// <summary>
        /// Drops the star array and releases both targets; InitStarfield must run again before
        /// DrawStarField is used.
        /// </summary>
        void ShutdownStarfield()
        {
            theStars = null;
            m_aStarfieldRT[0].Dispose();
            m_aStarfieldRT[1].Dispose();
        }

        /// <summary>
        /// Asks the menu to rebuild, and skips the call when init has not yet created it.
        /// </summary>
        public void RecreateMenu()
        {
            if (null != m_theMenu)
                m_theMenu.Recreate(null);
        }

        void DrawPlayerInfo()
        {
            float fTVSafeWidth = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            float fTVSafeHeight = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            float fTextScale = 0.5f * Game1.GetApp().GetGlobalFontScale();
            string sPlayerOneSignedInText = "Player One";

            // The name is appended only once player one is set: the signed-in gamertag at that
            // controller index, or Guest when no gamer is signed in there.
            if (Game1.GetApp().GetPlayerOneSet())
            {
                SignedInGamer oSignedInGamer = Gamer.SignedInGamers[Game1.GetApp().GetPlayerOneIndex()];
                sPlayerOneSignedInText += ": ";

                if (null != oSignedInGamer)
                    sPlayerOneSignedInText += oSignedInGamer.Gamertag;
                else
                    sPlayerOneSignedInText += "Guest";
            }

            Vector2 v2Dim = fTextScale * Game1.GetApp().DDFont().MeasureString(sPlayerOneSignedInText);
            Vector2 v2TextPos = new Vector2(0.02f * fTVSafeWidth, 0.02f * fTVSafeHeight);

            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), sPlayerOneSignedInText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fTextScale, SpriteEffects.None, 0.5f);

            string sPlayerOneControllerText;
            
            // Example: with player one on the second controller, the line reads "Controller Two".
            if (!Game1.GetApp().GetPlayerOneSet())
                sPlayerOneControllerText = "Press Start";
            else
            {
                sPlayerOneControllerText = "Controller ";

                switch (Game1.GetApp().GetPlayerOneIndex())
                {
                    case PlayerIndex.One:
                        sPlayerOneControllerText += "One";
                        break;
                    case PlayerIndex.Two:
                            sPlayerOneControllerText += "Two";
                            break;
                    case PlayerIndex.Three:
                            sPlayerOneControllerText += "Three";
                            break;
                    case PlayerIndex.Four:
                            sPlayerOneControllerText += "Four";
                            break;
                    default :
                        break;
                }
            }

            v2Dim = fTextScale * Game1.GetApp().DDFont().MeasureString(sPlayerOneControllerText);
            v2TextPos.Y += 0.03f * fTVSafeHeight;

            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), sPlayerOneControllerText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fTextScale, SpriteEffects.None, 0.5f);
            
            // Player two's lines are hidden until player one is set.
            if (Game1.GetApp().GetPlayerOneSet())
            {
                string sPlayerTwoSignedInText = "Player Two";

                if (Game1.GetApp().GetPlayerTwoSet())
                {
                    SignedInGamer oSignedInGamer = Gamer.SignedInGamers[Game1.GetApp().GetPlayerTwoIndex()];
                    sPlayerTwoSignedInText += ": ";

                    if (null != oSignedInGamer)
                        sPlayerTwoSignedInText += oSignedInGamer.Gamertag;
                    else
                        sPlayerTwoSignedInText += "Guest";
                }
    
                v2Dim = fTextScale * Game1.GetApp().DDFont().MeasureString(sPlayerTwoSignedInText);
                // Right-aligned by subtracting the text width from 98% of the viewport width.
                // Example: on a 1280-wide viewport the text ends at x = 1254.4.
                v2TextPos = new Vector2(0.98f * fTVSafeWidth, 0.02f * fTVSafeHeight);
                v2TextPos.X -= v2Dim.X;

                Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), sPlayerTwoSignedInText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fTextScale, SpriteEffects.None, 0.5f);

                string sPlayerTwoControllerText;
            
                if (!Game1.GetApp().GetPlayerTwoSet())
                    sPlayerTwoControllerText = "Press Start";
                else
                {
                    sPlayerTwoControllerText = "Controller ";

                    switch (Game1.GetApp().GetPlayerTwoIndex())
                    {
                        case PlayerIndex.One:
                            sPlayerTwoControllerText += "One";
                            break;
                        case PlayerIndex.Two:
                                sPlayerTwoControllerText += "Two";
                                break;
                        case PlayerIndex.Three:
                                sPlayerTwoControllerText += "Three";
                                break;
                        case PlayerIndex.Four:
                                sPlayerTwoControllerText += "Four";
                                break;
                        default :
                            break;
                    }
                }

                v2Dim = fTextScale * Game1.GetApp().DDFont().MeasureString(sPlayerTwoControllerText);
                // X is recomputed because this line has its own width; Y is the name line's Y plus
                // 3% of the height.
                v2TextPos.X = 0.98f * fTVSafeWidth;
                v2TextPos.X -= v2Dim.X;
                v2TextPos.Y += 0.03f * fTVSafeHeight;

                Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), sPlayerTwoControllerText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fTextScale, SpriteEffects.None, 0.5f);            
            }
        }

    }
}
