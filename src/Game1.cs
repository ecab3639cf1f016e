using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using EasyStorage;


namespace Xbox360Game2
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Set in the constructor, so GetApp is null until the game object exists.
        /// </summary>
        static Game1            s_This;               // singleton

        private GraphicsDeviceManager           graphics;
        private RenderTarget2D                  m_MainRT;
        private SpriteBatch                     spriteBatch;
        private StateMachine                    StateMachine;

        private SpriteFont                      ZensaToFont;

        private AudioEngine                     m_AudioEngine;          // sound
        private WaveBank                        m_WaveBank;             // sound
        private SoundBank                       m_SoundBank;            // sound

        private IAsyncSaveDevice                saveDevice;
        private int                             m_iSoundVol;
        private int                             m_iMusicVol;
        private bool                            m_bVibrationOn;

        /// <summary>
        /// Serialised as XML; bump CURR_VERSION whenever fields change, because a mismatched save
        /// is ignored entirely.
        /// </summary>
        public struct SaveGameData
        {
            public const int CURR_VERSION = 5;

            public int      iVersion;           // data version
            public int      iMusicVol;          // [0,100]
            public int      iSoundVol;          // [0,100]
            public bool     bVibration;         // true
            public Vector2  xScreenPosUnit;     // [0,1]
            public Vector2  xScreenDimUnit;     // [0,1]
            public int      iNumPlayersSelection;
            public int      iAISelection;
            public int      iPowerUpSelection;
            public int      iScoreSelection;
        };
        
        private float                           m_fTimer;

        private Vector2                         m_xScreenPosUnit;           // bottom left corner of the game unit. default (0,0)
        private Vector2                         m_xScreenDimUnit;           // % of screen used - (0,0) to (1,1). default (1,1)

        // selections in menu
        private int                             m_iNumPlayerSelection;      // 0 - "1 PLAYER", 1 - "2 PLAYERS"
        private int                             m_iAISelection;             // 0 - "NORMAL", 1 - "HARD", 2 - "SUPERHUMAN"
        private int                             m_iPowerUpSelection;        // 0 - "OFF", 1 - "ON"
        private int                             m_iScoreSelection;          // 0 - "OFF", 1 - "ON"

        // Player one and player indices
        private PlayerIndex                     m_ePlayerOne    = PlayerIndex.One;
        private bool                            m_bPlayerOneSet = false;
        private PlayerIndex                     m_ePlayerTwo    = PlayerIndex.Two;
        private bool                            m_bPlayerTwoSet = false;

        // special bits
        private bool                            m_bHaveBeenInactive;                // set while inactive so the title menu is recreated on return

        // =====================================================

        public Game1()
        {
            s_This              = this;
            graphics            = new GraphicsDeviceManager(this);
            // Preferred size only; layout code reads the real viewport size rather than these
            // numbers.
            graphics.PreferredBackBufferWidth   = 1920;
            graphics.PreferredBackBufferHeight  = 1080;

            StateMachine        = new StateMachine();
            Content.RootDirectory               = "Content";
            
            // give us access top trialmode states
            Components.Add(new GamerServicesComponent(this));

        }

        // =====================================================

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            m_fTimer                    = 0.0f; // game timer


            int iWidth  = GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            int iHeight = GetApp().GetGDM().GraphicsDevice.Viewport.Height;
            
            // set up where on screen the game is scaled into
            m_xScreenPosUnit = new Vector2(0,0);
            // Full screen by default; the menu can shrink or shift the drawn area later.
            m_xScreenDimUnit = new Vector2(1,1);

            // create a render target and set it and its corresponding function to main

            m_MainRT = new RenderTarget2D(GraphicsDevice, iWidth, iHeight);

            // set initial state
            StateMachine.setState(StateMachine.LogoState);
            m_bHaveBeenInactive = false;

            base.Initialize();
        }

        // =====================================================

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch     = new SpriteBatch(GraphicsDevice);

            ZensaToFont     = Content.Load<SpriteFont>("ZensaToPong");
            

            m_AudioEngine   = new AudioEngine("Content\\Audio\\Xact.xgs");
            m_WaveBank      = new WaveBank(m_AudioEngine, "Content\\Audio\\Wave Bank.xwb");
            m_SoundBank     = new SoundBank(m_AudioEngine, "Content\\Audio\\Sound Bank.xsb");

            // Defaults before any save is read; LoadOptions runs later and overwrites them if a
            // matching save exists.
            SetVibrationOn(true);
            SetSoundVol(100);
            SetMusicVol(100);

            SetNumPlayersSelection(0);
            SetAISelection(1);
            SetPowerUpSelection(0);
            SetScoreSelection(1);
            
        }

        // =====================================================
        
        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        // =====================================================


        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // catch the game coming in off being inactive (e.g. pressing the xbox button, or a gamer
            // signing in)
            if (!IsActive)
            {
                // Menus are rebuilt once the game becomes active again, so the title can reflect
                // sign-in changes made meanwhile.
                m_bHaveBeenInactive = true;
            }
            else if (m_bHaveBeenInactive == true)
            {
                // recreate the title menu
                StateMachine.TitleState.RecreateMenu();
                m_bHaveBeenInactive = false;
            }
            
            m_fTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // XACT needs Update every frame for cues to advance.
            m_AudioEngine.Update();

            StateMachine.update(gameTime);
            
            base.Update(gameTime);
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // set this as render target
            GraphicsDevice.SetRenderTarget(m_MainRT);
            // Clearing the render target first stops the previous frame showing through where a
            // state draws nothing.
            GraphicsDevice.Clear(Color.Black);

            // render everything
            StateMachine.render(gameTime);

            // back to back buffer
            GraphicsDevice.SetRenderTarget(null);
            // Clears the border left when the game area is smaller than the screen.
            GraphicsDevice.Clear(Color.Black);

            // render out the render target, stretched to fit screen
            int iScreenX        = (int) (m_xScreenPosUnit.X * GetApp().GetGDM().GraphicsDevice.Viewport.Width);
            int iScreenY        = (int) (m_xScreenPosUnit.Y * GetApp().GetGDM().GraphicsDevice.Viewport.Height);
            int iScreenDimX     = (int) (m_xScreenDimUnit.X * GetApp().GetGDM().GraphicsDevice.Viewport.Width);
            int iScreenDimY     = (int) (m_xScreenDimUnit.Y * GetApp().GetGDM().GraphicsDevice.Viewport.Height);

            Rectangle      xBackBufferPos = new Rectangle(iScreenX,iScreenY,iScreenDimX,iScreenDimY);

            GetApp().GetSpriteBatch().Begin();
            GetApp().GetSpriteBatch().Draw(m_MainRT, xBackBufferPos, null, Color.White);
            GetApp().GetSpriteBatch().End();

            base.Draw(gameTime);
        }

        // =====================================================
        // =====================================================

        #region global access methods
        // Return singleton
        public static Game1 GetApp() 
        { 
            return s_This; 
        } 

        // Get sprite batch
        public SpriteBatch GetSpriteBatch() 
        { 
            return spriteBatch; 
        }

        // Get Graphics Device Manager
        public GraphicsDeviceManager GetGDM()
        {
            return graphics;
        }

        // Get Graphics Device
        public GraphicsDevice GetGraphicsDevice()
        {
            return GraphicsDevice;
        }

        // Get Finite State Machine
        public StateMachine GetFSM()
        {
            return StateMachine;
        }

        #endregion



        // game font
        public SpriteFont DDFont() 
        { 
            return ZensaToFont; 
        }

        #region audio

        // Music and sound volume 0-100. Set it or request it

        public int GetMusicVol()
        {
            return m_iMusicVol;
        }
        public int GetSoundVol()
        {
            return m_iSoundVol;
        }
        public bool GetVibrationOn()
        {
            return m_bVibrationOn;
        }

        // ======================================

        public void SetMusicVol(int iVol)
        {
            // set new volume
            float fVol                          = (float)iVol / 100.0f;
            // Squared for a more even volume curve; 50 maps to 0.25.
            fVol                                *= fVol;

            MediaPlayer.Volume                  = fVol;
            
            // update members
            m_iMusicVol                         = iVol;
        }
        public void SetSoundVol(int iVol)
        {
            m_iSoundVol                         = iVol;
            // Only the XACT category named "Default" is scaled; cues in other categories keep
            // their own volume.
            m_AudioEngine.GetCategory("Default").SetVolume(GetSoundVolumeFlt());
        }
        public void SetVibrationOn(bool bOn)
        {
            m_bVibrationOn                      = bOn;
        }

        // ======================================

        public float GetSoundVolumeFlt()
        {
            // map to [0,1]
            float fVol                          = (float)m_iSoundVol / 100.0f;
            // Same squaring as music, so 50 gives 0.25.
            fVol                                *= fVol;
            return fVol;
        }
        #endregion

        #region Save and Load

        // these do the actual save and loading
        public void SaveFileAction(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));

            SaveGameData saveGameData;
            saveGameData.iVersion                   = SaveGameData.CURR_VERSION;
            saveGameData.iMusicVol                  = m_iMusicVol;
            saveGameData.iSoundVol                  = m_iSoundVol;
            saveGameData.bVibration                 = m_bVibrationOn;
            saveGameData.xScreenPosUnit             = m_xScreenPosUnit;
            saveGameData.xScreenDimUnit             = m_xScreenDimUnit;
            saveGameData.iNumPlayersSelection       = m_iNumPlayerSelection;
            saveGameData.iAISelection               = m_iAISelection;
            saveGameData.iPowerUpSelection          = m_iPowerUpSelection;
            saveGameData.iScoreSelection            = m_iScoreSelection;

            serializer.Serialize(stream, saveGameData);
        }
        public void LoadFileAction(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));

            // This is where we'd do something useful with the loaded settings.
            SaveGameData loadedGameData = (SaveGameData)serializer.Deserialize(stream);

            int iVersion                            = loadedGameData.iVersion;
            // Saves from another version are skipped and the current settings stay as they are.
            if(iVersion == SaveGameData.CURR_VERSION)
            {
                SetMusicVol(loadedGameData.iMusicVol);
                SetSoundVol(loadedGameData.iSoundVol);
                SetVibrationOn(loadedGameData.bVibration);
                SetScreenPosUnit(loadedGameData.xScreenPosUnit);
                SetScreenDimUnit(loadedGameData.xScreenDimUnit);

                SetNumPlayersSelection(loadedGameData.iNumPlayersSelection);
                SetAISelection(loadedGameData.iAISelection);
                SetPowerUpSelection(loadedGameData.iPowerUpSelection);
                SetScoreSelection(loadedGameData.iScoreSelection);
            }  
        }

        // these just manage the data trigger save / loading
        public void SaveOptions()
        {
            // Make sure the device is ready.
            if ((saveDevice == null) || (!saveDevice.IsReady))
                return;

            // Call SaveDevice to save the file asynchronously.  
            // SaveDevice will call SaveFileAction when it's ready.
            saveDevice.Save("QuadaFen", "ObnoRel.sav", SaveFileAction);
        }
        /// <summary>
        /// Does nothing if no device is ready or no save exists yet, leaving defaults in place.
        /// </summary>
        public void LoadOptions()
        {
            if ((saveDevice == null) || (!saveDevice.IsReady))
                return;

            if (saveDevice.FileExists("QuadaFen", "ObnoRel.sav"))
                saveDevice.Load("QuadaFen", "ObnoRel.sav", LoadFileAction);
        }

        #endregion

        #region Game Specific Stuff

        
        // scale used to draw font - to support large screens etc.
        public float GetGlobalFontScale()
        {
            int iHeight = GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            // Smaller text on low resolution screens: under 500 rows gives half size, under 800
            // gives 0.8.
            if(iHeight < 500) 
            {
                return 0.5f;
            }
            else if (iHeight < 800)
            {
                return 0.8f;
            }

            return 1.0f;
        }
        

        // screen position and size of the game area
        public Vector2 GetScreenPosUnit()
        {
            return m_xScreenPosUnit;
        }
        public Vector2 GetScreenDimUnit()
        {
            return m_xScreenDimUnit;
        }

        public void SetScreenPosUnit(Vector2 xPos)
        {
            m_xScreenPosUnit = xPos;
        }
        public void SetScreenDimUnit(Vector2 xDim)
        {
            m_xScreenDimUnit = xDim;
        }

        #endregion

        #region Controllers

        // for playing sounds
        public Cue GetCue(string szName)
        {
            return m_SoundBank.GetCue(szName);
        }

        // for playing sounds
        public void PlaySound(string szName)
        {
            Cue sfx = GetCue(szName);
            if(sfx == null)
            {
                return;
            }
            sfx.Play();
        }
        
        // returns the index of the controller for a player
        public PlayerIndex GetPlayerOneIndex()
        {
            return m_ePlayerOne;
        }

        public bool GetPlayerOneSet()
        {
            return m_bPlayerOneSet;
        }
        public bool GetPlayerTwoSet()
        {
            return m_bPlayerTwoSet;
        }

        // sets the controller for a player
        public void SetPlayerOneIndex(PlayerIndex ePlayer)
        {
            // Marks the player as assigned so later code can tell a chosen controller from the
            // default.
            m_ePlayerOne        = ePlayer;
            m_bPlayerOneSet     = true;
        }

        public void SetPlayerTwoIndex(PlayerIndex ePlayer)
        {
            m_ePlayerTwo        = ePlayer;
            m_bPlayerTwoSet     = true;
        }

        public PlayerIndex GetPlayerTwoIndex()
        {
            return m_ePlayerTwo;
        }

        // returns the index of the controller for a player - 0 = player one, 1 = player two
        public PlayerIndex GetPlayerIndex(int iPlayer)
        {
            // Any value other than 0 returns player two.
            if(iPlayer == 0)
            {
                return GetPlayerOneIndex();
            }
            return GetPlayerTwoIndex();
        }

        #endregion

        #region Gets and Sets

        public int GetNumPlayersSelection()
        {
            return m_iNumPlayerSelection;
        }

        public int GetAISelection()
        {
            // Trial mode always uses AI level 1, whatever was stored.
            if(Guide.IsTrialMode == true)
            {
                return 1;
            }
            
            return m_iAISelection;
        }

        public int GetPowerUpSelection()
        {
            // Trial mode turns power ups off regardless of the stored choice.
            if(Guide.IsTrialMode == true)
            {
                return 0;
            }

            return m_iPowerUpSelection;
        }

        public int GetScoreSelection()
        {
            // Trial mode turns the score option off regardless of the stored choice.
            if(Guide.IsTrialMode == true)
            {
                return 0;
            }

            return m_iScoreSelection;
        }

        public void SetNumPlayersSelection(int iVal)
        {
            m_iNumPlayerSelection = iVal;
        }

        public void SetAISelection(int iVal)
        {
            m_iAISelection = iVal;
        }

        public void SetPowerUpSelection(int iVal)
        {
            m_iPowerUpSelection = iVal;
        }

        public void SetScoreSelection(int iVal)
        {
            m_iScoreSelection = iVal;
        }

        #endregion

        #region Save Storage

        // make sure one of the save devices is selected
        public void SelectEasyStorageDevice()
        {
            // Replaces any earlier device each time it is called.
            saveDevice = new IsolatedStorageSaveDevice();
        }
        public bool IsEasyStorageDeviceSelected()
        {
            // Make sure the device is ready.
            if(saveDevice == null) 
            {
                return false;
            }
            if(saveDevice.IsReady == false)
            {
                return false;
            }

            return true;
        } 
        #endregion



    };


}
