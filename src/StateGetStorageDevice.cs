/*
 * Waits on a storage device before the title screen. init creates the save device, and update
 * polls it every frame until it is ready, then loads the saved options and queues the title state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using EasyStorage;


namespace Xbox360Game2
{
    // Make sure storage device has been selected on Xbox360
    public class StateGetStorageDevice : BaseGameState
    {
        public override void init()
        {
            Xbox360Game2.Game1.GetApp().SelectEasyStorageDevice();
        }
       
        public override void shutdown()
        {
        }

        public override void update(GameTime gameTime)
        {
            // Because setState only takes effect on the next StateMachine update, this branch runs
            // once.
            if(Xbox360Game2.Game1.GetApp().IsEasyStorageDeviceSelected() == true)
            {
                // load options
                Xbox360Game2.Game1.GetApp().LoadOptions();
                // advance state
                Xbox360Game2.Game1.GetApp().GetFSM().setState(Xbox360Game2.Game1.GetApp().GetFSM().TitleState);
            }
        }

        public override void render(GameTime gameTime)
        {
        }
    }
}
