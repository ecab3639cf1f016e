/*
 * Plays the logo video full screen, then moves to the storage device state when playback stops or
 * a player skips with Start or Escape. Leaving the state disposes the video player and starts the
 * theme song on a loop. The music therefore begins at this hand-over, however the video ended.
 */
#pragma warning disable CS0436 // Video and VideoPlayer are the stand-ins in stubs/Video.cs
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace Xbox360Game2
{
    public class StateLogo : BaseGameState
    {
        Video video;
        VideoPlayer player;

        public override void init()
        {
            video           = Xbox360Game2.Game1.GetApp().Content.Load<Video>("ZensaToLogo");

            player          = new VideoPlayer();
            player.Play(video);
        }

        public override void shutdown()
        {
            // The player is created in init; the state machine calls init before any state becomes
            // current, so it exists here.
            player.Dispose();

            Song song = Xbox360Game2.Game1.GetApp().Content.Load<Song>("Audio/theme");
            MediaPlayer.Play(song);
            MediaPlayer.IsRepeating = true;
        }

        public override void update(GameTime gameTime)
        {
            // if the video has ended go to the storage device screen

            if(player.State == MediaState.Stopped || WasSkipped() == true)
            {
                // Stopping before the switch means the render later in this frame sees Stopped and
                // draws nothing, because the state change only happens on the next StateMachine
                // update.
                player.Stop();
                Xbox360Game2.Game1.GetApp().GetFSM().setState(Xbox360Game2.Game1.GetApp().GetFSM().GetStorageDeviceState);
            }
        }

        public override void render(GameTime gameTime)
        {
            Texture2D frame = null;

            // GetTexture is called only while the video is not stopped; once it stops, the screen
            // is left black as Game1 cleared it.
            if(player.State != MediaState.Stopped)
            {
                frame = player.GetTexture();

                Xbox360Game2.Game1.GetApp().GetSpriteBatch().Begin();
                Xbox360Game2.Game1.GetApp().GetSpriteBatch().Draw(frame,
                                                    new Rectangle(0,0,Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width,
                                                                      Xbox360Game2.Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height),
                                                    Color.White);
                Xbox360Game2.Game1.GetApp().GetSpriteBatch().End();
            }
        }


        private bool WasSkipped()
        {
            GamePadState xPad1State = GamePad.GetState(Xbox360Game2.Game1.GetApp().GetPlayerOneIndex());
            GamePadState xPad2State = GamePad.GetState(Xbox360Game2.Game1.GetApp().GetPlayerTwoIndex());

            if(xPad1State.IsConnected == true)
            {
                if(xPad1State.IsButtonDown(Buttons.Start) == true)
                {
                    return true;
                }
            }
            if(xPad2State.IsConnected == true)
            {
                if(xPad2State.IsButtonDown(Buttons.Start) == true)
                {
                    return true;
                }
            }

            // Escape on the keyboard skips whether or not any pad is connected.
            if(Keyboard.GetState().IsKeyDown(Keys.Escape) == true)
            {
                return true;
            }
            return false;
        }
    }

}
