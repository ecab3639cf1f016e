/*
 * Holds one instance of each game state and runs whichever state is current. setState only queues
 * the next state. The switch happens at the start of the next update, which shuts the old state
 * down, inits the new one and updates it in the same call. render just forwards to the current
 * state, and does nothing until the first update has made one current.
 */
using Microsoft.Xna.Framework;

namespace Xbox360Game2
{
    public class StateMachine
    {
        // these are the states
        public StateLogo                        LogoState;
        public StateTitle                       TitleState;
        public StateMain                        MainState;
        public StateHelp                        HelpState;      // control screen
        public StateGetStorageDevice            GetStorageDeviceState;
        public StateScreenSize                  ScreenSizeState;

        private BaseGameState                   m_CurrentState;
        /// <summary>
        /// This is the queued target; if setState is called twice before an update, only the last
        /// state is entered.
        /// </summary>
        private BaseGameState                   m_NextState;

        // ===================================================
        
        public StateMachine()
        {
            m_CurrentState                      = null;
            m_NextState                         = null;

            LogoState                           = new StateLogo();
            TitleState                          = new StateTitle();
            MainState                           = new StateMain();
            HelpState                           = new StateHelp();
            GetStorageDeviceState               = new StateGetStorageDevice();
            ScreenSizeState                     = new StateScreenSize();
        }

        // ===================================================

        public void setState(BaseGameState newState)
        {
            // Passing the current state re-enters it, running shutdown and then init again.
            m_NextState = newState;
        }

        public BaseGameState getState()
        {
            return m_CurrentState;
        }

        // ===================================================

        // do the switching here
        public void update(GameTime gameTime)
        {
            if (m_NextState != null)
            {
                if (m_CurrentState != null)
                {
                    m_CurrentState.shutdown();
                    m_CurrentState = null;
                }

                // Each state instance is reused on every visit, so init has to reset any fields
                // the state relies on.
                m_CurrentState = m_NextState;
                m_CurrentState.init();
                m_NextState = null;
            }

            if (m_CurrentState != null)
            {
                m_CurrentState.update(gameTime);
            }
        }

        public void render(GameTime gameTime)
        {
            if (m_CurrentState != null)
            {
                m_CurrentState.render(gameTime);
            }
        }


        // ===================================================
    }
}
