/*
 * Shows two full-screen help pages in turn, the controls and then the power-ups, and returns to
 * the title screen after the second. Skips are read from the A button on both players' pads and
 * from Escape or Space on the keyboard. Before each page accepts a skip, update waits until all of
 * those inputs are released. That way a press carried over from the menu, or from the first page,
 * does not skip straight through.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using EasyStorage;


namespace Xbox360Game2
{
    public class StateHelp : BaseGameState
    {
        Texture2D m_ControlsTexture;
        Texture2D m_PowerUpsTexture;
        
        /// <summary>
        /// Stays false until every skip input has been seen up, and is reset on each page change.
        /// </summary>
        bool m_bHaveReleasedButton;

        /// <summary>
        /// A value of 0 shows the controls page; any other value shows the power-ups page.
        /// </summary>
        int iState;
        
        public override void init()
        {
            iState                      = 0;
            m_ControlsTexture           = Xbox360Game2.Game1.GetApp().Content.Load<Texture2D>("Gfx/Controls");
            m_PowerUpsTexture           = Xbox360Game2.Game1.GetApp().Content.Load<Texture2D>("Gfx/Power Ups Help");
            
            m_bHaveReleasedButton       = false;
        }

        /// <summary>
        /// Drops the references only; init loads the textures again through Content on the next
        /// visit.
        /// </summary>
        public override void shutdown()
        {
            m_ControlsTexture           = null;
            m_PowerUpsTexture           = null;
        }

        public override void update(GameTime gameTime)
        {
            // wait for the player to release skip buttons, in case they came from another screen
            if(m_bHaveReleasedButton == false)
            {
                // No skip is tested in the frame the release is detected, so the player needs a
                // fresh press on a later frame.
                CheckReleasedButton();
                return;
            }

            bool bSkip                  = WasSkipped();

            if(bSkip == true)
            {
                // if on the first screen move onto the power ups
                if(iState == 0)
                {
                    iState ++;
                    // Clearing the flag makes the second page wait for the same press to be let
                    // go; without it, one held A would run through both pages on consecutive
                    // frames.
                    m_bHaveReleasedButton = false;
                    return;
                }
                // reset state
                Xbox360Game2.Game1.GetApp().GetFSM().setState(Xbox360Game2.Game1.GetApp().GetFSM().TitleState);
            }
        }

        public override void render(GameTime gameTime)
        {
            // Each page texture is stretched over the whole viewport, whatever the texture's own
            // size.
            Xbox360Game2.Game1.GetApp().GetSpriteBatch().Begin();

            if(iState == 0)
            {
                Xbox360Game2.Game1.GetApp().GetSpriteBatch().Draw(m_ControlsTexture,new Rectangle(0,0,Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width,
                                                                                              Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height),
                                                            Color.White);
            }
            else
            {
                Xbox360Game2.Game1.GetApp().GetSpriteBatch().Draw(m_PowerUpsTexture,new Rectangle(0,0,Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width,
                                                                                              Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height),
                                                            Color.White);
            }
            
            Xbox360Game2.Game1.GetApp().GetSpriteBatch().End();
        }


        private bool WasSkipped()
        {
            GamePadState xPad1State = GamePad.GetState(Xbox360Game2.Game1.GetApp().GetPlayerOneIndex());
            GamePadState xPad2State = GamePad.GetState(Xbox360Game2.Game1.GetApp().GetPlayerTwoIndex());

            // A pad is polled for A only when it is connected, and either player's pad can skip.
            if(xPad1State.IsConnected == true)
            {
                if(xPad1State.IsButtonDown(Buttons.A) == true)
                {
                    return true;
                }
            }
            if(xPad2State.IsConnected == true)
            {
                if(xPad2State.IsButtonDown(Buttons.A) == true)
                {
                    return true;
                }
            }
            
            KeyboardState xKeyboard = Keyboard.GetState();
            if(xKeyboard.IsKeyDown(Keys.Escape) == true || xKeyboard.IsKeyDown(Keys.Space) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns early while any skip input is still held; the flag is set only when none is
        /// down.
        /// </summary>
        private void CheckReleasedButton()
        {
            GamePadState xPad1State = GamePad.GetState(Xbox360Game2.Game1.GetApp().GetPlayerOneIndex());
            GamePadState xPad2State = GamePad.GetState(Xbox360Game2.Game1.GetApp().GetPlayerTwoIndex());

            // see if any buttons are still down
            if(xPad1State.IsButtonDown(Buttons.A) == true)
            {
                return;
            }
            if(xPad2State.IsButtonDown(Buttons.A) == true)
            {
                return;
            }
            
            KeyboardState xKeyboard = Keyboard.GetState();
            if(xKeyboard.IsKeyDown(Keys.Escape) == true || xKeyboard.IsKeyDown(Keys.Space) == true)
            {
                return;
            }
            
            m_bHaveReleasedButton       = true;
        }
    }
}
