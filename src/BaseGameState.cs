using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Xbox360Game2
{
    /// <summary>
    /// The base state - defines init, shutdown and render
    /// </summary>
    public class BaseGameState
    {
        //=============================

        public virtual void init()
        {
        }
        //===============

        public virtual void shutdown()
        {
        }
        //===============

        public virtual void update(GameTime gameTime)
        {
        }
        //===============

        public virtual void render(GameTime gameTime)
        {
        }


        //=============================
    }
}
