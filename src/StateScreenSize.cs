/*
 * Lets the player move and resize the drawn screen area, which is stored as fractions of the
 * viewport. The left stick or WASD moves it and the right stick or the arrow keys resize it. Each
 * update reads the first player's pad into m_GamePadState, which GetPosChange, GetDimChange,
 * UserExit and WaitForKeyRelease then read, so update must refresh it before they run. Input is
 * ignored until A and Space are both released; after that, A or Space returns to the title state.
 * render draws a red frame on the viewport edges, the instructions and the current values in
 * pixels, and shutdown calls the app's SaveOptions.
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
    public class StateScreenSize : BaseGameState
    {
        /// <summary>
        /// Pad snapshot for the current frame, written at the top of update and read by every input
        /// helper below.
        /// </summary>
        GamePadState m_GamePadState;
        Texture2D m_White;
        /// <summary>
        /// While true, update does nothing but wait for A and Space to be released; init sets it
        /// and WaitForKeyRelease clears it.
        /// </summary>
        bool m_bHaveLetGoOfKey;

        public override void init()
        {
            // Plain texture stretched and tinted red to draw the border bars in render.
            m_White = Game1.GetApp().Content.Load <Texture2D>("Gfx/White");
            // Starts in the waiting phase, so an A or Space press already held when this state
            // begins cannot count as an exit.
            m_bHaveLetGoOfKey = true;
        }

        public override void shutdown()
        {
            // Runs on leaving the state, after update has stored the final clamped position and
            // size through SetScreenPosUnit and SetScreenDimUnit.
            Game1.GetApp().SaveOptions();
        }

        public override void update(GameTime gameTime)
        {
            // Read before the release check because WaitForKeyRelease and every later helper test
            // this snapshot.
            m_GamePadState = GamePad.GetState(Game1.GetApp().GetPlayerOneIndex());

            if (m_bHaveLetGoOfKey)
            {
                WaitForKeyRelease();
                return;
            }

            float fElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector2 v2CurrentPos = Game1.GetApp().GetScreenPosUnit ();
            Vector2 v2CurrentDim = Game1.GetApp().GetScreenDimUnit ();

            // The stored values are fractions of the viewport; scaling them to pixels lets the
            // speed below be a pixel rate. Example: a position of 0.1 on a 1280-wide viewport
            // becomes 128.
            v2CurrentPos.X  = v2CurrentPos.X * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            v2CurrentPos.Y  = v2CurrentPos.Y * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
            v2CurrentDim.X = v2CurrentDim.X * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            v2CurrentDim.Y = v2CurrentDim.Y * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            Vector2 v2PosChange = GetPosChange();
            Vector2 v2DimChange = GetDimChange();

            const float PixelsPerSecond = 30.0f;

            // Input from -1 to 1 moves 30 pixels per second. Example: full right stick for 1/60 s
            // adds 0.5 pixels, about 0.00039 of a 1280-wide viewport once divided back below.
            v2CurrentPos += fElapsedTime * v2PosChange * PixelsPerSecond;
            v2CurrentDim += fElapsedTime * v2DimChange * PixelsPerSecond;

            // Back to fractions, so the clamps and setters don't depend on the viewport size.
            v2CurrentPos.X /= Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            v2CurrentPos.Y /= Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
            v2CurrentDim.X /= Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            v2CurrentDim.Y /= Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            // Position may range from the top-left corner to 20% of the viewport along each axis.
            const float ScreenMinPos = 0.0f;
            const float ScreenMaxPos = .2f;

            if (v2CurrentPos.X < ScreenMinPos)
                v2CurrentPos.X = ScreenMinPos;
            else if (v2CurrentPos.X > ScreenMaxPos)
                v2CurrentPos.X = ScreenMaxPos;

            if (v2CurrentPos.Y < ScreenMinPos)
                v2CurrentPos.Y = ScreenMinPos;
            else if (v2CurrentPos.Y > ScreenMaxPos)
                v2CurrentPos.Y = ScreenMaxPos;

            // Size may range from 80% to 100% of the viewport. Position and size are clamped
            // separately, so a position of 0.2 with a size of 1.0 is accepted.
            const float ScreenMinDim = .8f;
            const float ScreenMaxDim = 1.0f;

            if (v2CurrentDim.X < ScreenMinDim)
                v2CurrentDim.X = ScreenMinDim;
            else if (v2CurrentDim.X > ScreenMaxDim)
                v2CurrentDim.X = ScreenMaxDim;

            if (v2CurrentDim.Y < ScreenMinDim)
                v2CurrentDim.Y = ScreenMinDim;
            else if (v2CurrentDim.Y > ScreenMaxDim)
                v2CurrentDim.Y = ScreenMaxDim;

            // Both values are written every frame, even with no input, and before the exit check,
            // so the state left behind is the clamped one.
            Game1.GetApp().SetScreenPosUnit (v2CurrentPos);
            Game1.GetApp().SetScreenDimUnit (v2CurrentDim);

            // Tests the same A and Space inputs that WaitForKeyRelease waited on, so an exit needs
            // a full release and then a new press.
            if (UserExit())
                Game1.GetApp().GetFSM().setState(Game1.GetApp().GetFSM().TitleState);        
        }

        public override void render(GameTime gameTime)
        {
            // Bar thickness in pixels. The four bars sit inside the viewport edges and are drawn
            // top, right, bottom, then left.
            const int WallSize = 5;

            int iTVSafeWidth = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            int iTVSafeHeight = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            Game1.GetApp().GetSpriteBatch().Begin();

            Rectangle xRect = new Rectangle (0, 0, iTVSafeWidth, WallSize);
            Game1.GetApp().GetSpriteBatch().Draw(m_White, xRect, Color.Red);

            xRect = new Rectangle (iTVSafeWidth-WallSize, 0, WallSize, iTVSafeHeight);
            Game1.GetApp().GetSpriteBatch().Draw(m_White, xRect, Color.Red);

            xRect = new Rectangle (0, iTVSafeHeight-WallSize, iTVSafeWidth, WallSize);
            Game1.GetApp().GetSpriteBatch().Draw(m_White, xRect, Color.Red);

            xRect = new Rectangle(0, 0, WallSize, iTVSafeHeight);
            Game1.GetApp().GetSpriteBatch().Draw(m_White, xRect, Color.Red);
            
            // All text is half the app's global font scale. Rows are spaced fScale*90 pixels
            // apart, measured down from a base at 20% of the viewport height.
            float fScale = 0.5f * Game1.GetApp().GetGlobalFontScale();
            // Example: on a 1280x720 viewport the base point is (640, 144). Rows use multiples 0,
            // 1, 2, 4 to 7 and 9 of fScale*90, leaving blank rows at 3 and 8.
            Vector2 v2TextMidPoint = new Vector2(iTVSafeWidth/2, (2*iTVSafeHeight)/10);
            string sText = "Red Border Should Be Visible";
            Vector2 v2Dim = fScale * Game1.GetApp().DDFont().MeasureString(sText);
            Vector2 v2TextPos = v2TextMidPoint;
            v2TextPos.X -= 0.5f * v2Dim.X; // centers text on screen
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), sText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fScale, SpriteEffects.None, 0.5f);

            sText = "Use left stick to position screen";
            v2Dim = fScale * Game1.GetApp().DDFont().MeasureString (sText);
            v2TextPos = v2TextMidPoint;
            v2TextPos.X -= 0.5f*v2Dim.X; // centers text on screen
            v2TextPos.Y += fScale * 90;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont  (), sText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fScale, SpriteEffects.None, 0.5f);

            sText = "Use right stick to resize screen";
            v2Dim = fScale * Game1.GetApp().DDFont().MeasureString (sText);
            v2TextPos = v2TextMidPoint;
            v2TextPos.X -= 0.5f*v2Dim.X; // centers text on screen
            v2TextPos.Y += 2f*fScale * 90;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont  (), sText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fScale, SpriteEffects.None, 0.5f);

            // Get screen position and dimension
            Vector2 v2CurrentPos = Game1.GetApp().GetScreenPosUnit ();
            Vector2 v2CurrentDim = Game1.GetApp().GetScreenDimUnit ();

            // Same fraction-to-pixel conversion as update, so the figures shown are pixels,
            // truncated toward zero by the int casts below.
            v2CurrentPos.X = v2CurrentPos.X * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            v2CurrentPos.Y = v2CurrentPos.Y * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
            v2CurrentDim.X = v2CurrentDim.X * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            v2CurrentDim.Y = v2CurrentDim.Y * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            sText = "Current X Position: ";
            sText += ((int)v2CurrentPos.X);
            v2Dim = fScale * Game1.GetApp().DDFont().MeasureString(sText);
            v2TextPos = new Vector2(v2TextMidPoint.X, v2TextMidPoint.Y);
            v2TextPos.X -= 0.5f * v2Dim.X; // centers text on screen
            v2TextPos.Y += 4f*fScale*90;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), sText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fScale, SpriteEffects.None, 0.5f);

            sText = "Current Y Position: ";
            sText += ((int)v2CurrentPos.Y);
            v2Dim = fScale * Game1.GetApp().DDFont().MeasureString(sText);
            v2TextPos = new Vector2(v2TextMidPoint.X, v2TextMidPoint.Y);
            v2TextPos.X -= 0.5f*v2Dim.X; // centers text on screen
            v2TextPos.Y += 5f * fScale * 90;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont()  , sText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fScale, SpriteEffects.None, 0.5f);

            sText = "Current Width: ";
            sText += ((int)v2CurrentDim.X);
            v2Dim = fScale * Game1.GetApp().DDFont().MeasureString(sText);
            v2TextPos = new Vector2(v2TextMidPoint.X, v2TextMidPoint.Y);
            v2TextPos.X -= 0.5f*v2Dim.X; // centers text on screen
            v2TextPos.Y += 6f * fScale * 90;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont()  , sText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fScale, SpriteEffects.None, 0.5f);

            sText = "Current Height: ";
            sText += ((int)v2CurrentDim.Y);
            v2Dim = fScale * Game1.GetApp().DDFont().MeasureString(sText);
            v2TextPos = new Vector2(v2TextMidPoint.X, v2TextMidPoint.Y);
            v2TextPos.X -= 0.5f*v2Dim.X; // centers text on screen
            v2TextPos.Y += 7f * fScale * 90;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont()  , sText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fScale, SpriteEffects.None, 0.5f);

            sText = "Press A to exit";
            v2Dim = fScale * Game1.GetApp().DDFont().MeasureString(sText);
            v2TextPos = new Vector2(v2TextMidPoint.X, v2TextMidPoint.Y);
            v2TextPos.X -= 0.5f*v2Dim.X; // centers text on screen
            v2TextPos.Y += 9f * fScale * 90;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont()  , sText, v2TextPos, Color.White, 0.0f, Vector2.Zero, fScale, SpriteEffects.None, 0.5f);

            Game1.GetApp().GetSpriteBatch().End();
        }

        /// <summary>
        /// Returns position input per axis from -1 to 1. Stick values are taken first, then a held
        /// key replaces that axis with -1 or 1, so keys win over the stick; W beats S and A beats D
        /// when both are held.
        /// </summary>
        Vector2 GetPosChange()
        {
            Vector2 v2Return = new Vector2(0.0f, 0.0f);

            if (m_GamePadState.IsConnected)
            {
                v2Return.X = m_GamePadState.ThumbSticks.Left.X;
                // Stick Y is positive when pushed up while screen Y grows downward, so the value
                // is negated to make up move the screen up.
                v2Return.Y = -m_GamePadState.ThumbSticks.Left.Y;
            }

            KeyboardState xKeyboardState = Keyboard.GetState ();

            if (xKeyboardState.IsKeyDown(Keys.W))
                v2Return.Y = -1.0f;
            else if (xKeyboardState.IsKeyDown(Keys.S))
                v2Return.Y = 1.0f;

            if (xKeyboardState.IsKeyDown(Keys.A))
                v2Return.X = -1.0f;
            else if (xKeyboardState.IsKeyDown(Keys.D))
                v2Return.X = 1.0f;
                
            return v2Return;
        }

        /// <summary>
        /// Same scheme as GetPosChange, using the right stick and the arrow keys. Positive values
        /// grow the size, so pushing the stick up or pressing Up gives -1 on Y and shrinks the
        /// height.
        /// </summary>
        Vector2 GetDimChange()
        {
            Vector2 v2Return = new Vector2(0.0f, 0.0f);

            if (m_GamePadState.IsConnected)
            {
                v2Return.X = m_GamePadState.ThumbSticks.Right.X;
                v2Return.Y = -m_GamePadState.ThumbSticks.Right.Y;
            }

            KeyboardState xKeyboardState = Keyboard.GetState ();

            if (xKeyboardState.IsKeyDown(Keys.Up))
                v2Return.Y = -1.0f;
            else if (xKeyboardState.IsKeyDown(Keys.Down))
                v2Return.Y = 1.0f;

            if (xKeyboardState.IsKeyDown(Keys.Left))
                v2Return.X = -1.0f;
            else if (xKeyboardState.IsKeyDown(Keys.Right))
                v2Return.X = 1.0f;

            return v2Return;
        }


        /// <summary>
        /// True when A is held on a connected pad or Space is held on the keyboard; checked at the
        /// end of each update once the wait phase is over.
        /// </summary>
        bool UserExit ()
        {
		    if (m_GamePadState.IsConnected && m_GamePadState.IsButtonDown(Buttons.A))
			    return true;

            if (Keyboard.GetState().IsKeyDown(Keys.Space)) 
                return true;

		    return false;
        }

        /// <summary>
        /// Leaves the wait phase only on a frame where neither A nor Space is held; a disconnected
        /// pad counts as released.
        /// </summary>
        void WaitForKeyRelease ()
        {
		    if (m_GamePadState.IsConnected && m_GamePadState.IsButtonDown(Buttons.A))
			    return;

            if (Keyboard.GetState().IsKeyDown(Keys.Space)) 
                return;

            m_bHaveLetGoOfKey = false;
        }

    }
}
