/*
 * Builds every menu of the front end and the pause screen, decides which one is shown, and turns
 * each frame's gamepad and keyboard state into menu calls and game changes. update or
 * updateSpecificController reads one gamepad, and internalUpdate adds the keyboard, compares
 * against the previous frame to find fresh presses, and passes them to the current Menu.
 * handleSelection, handleLeftRight and handleBack then copy chosen values into Game1, switch menus
 * or change the game state machine. Recreate must run before input is read, and it leaves input
 * blocked until the A button and Space are released.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;


namespace Xbox360Game2
{
    class Menu_system
    {
        /// <summary>
        /// Static, so only the first Recreate in the process opens on the start screen; every later
        /// one opens on the main menu.
        /// </summary>
        static bool s_bFirstTime = true;
        /// <summary>
        /// Menu that choosing 'no' on the confirmation menu returns to.
        /// </summary>
        private Menu m_LastSelectedMenu;

        Menu currentMenu;

        Menu startMenu;
        Menu mainMenu;
        Menu gameMenu;
        Menu optionsMenu;
        Menu areYouSureMenu;
        Menu pauseMenu;

        /// <summary>
        /// Set when up, down, select, back or start is acted on, blocking further input until none
        /// of those is reported.
        /// </summary>
        bool inputLastFrame;
        /// <summary>
        /// While set, internalUpdate only waits for A and Space to be released and handles no other
        /// input.
        /// </summary>
        bool m_bWaitingForKeyRelease;

        GamePadState m_PrevPadState;
        GamePadState m_NewPadState;
        KeyboardState m_PrevKeyState;
        KeyboardState m_NewKeyState;

        /// <summary>
        /// Last gamepad whose Start button UserInputStart saw held; keyboard starts do not change
        /// it.
        /// </summary>
        PlayerIndex m_eControllerUsed;

        public Menu_system()
        {
            Recreate(null);
        }

        // ability to recreate this menu world
        public void Recreate(Menu pFirstMenu)
        {
            // Input stays blocked until WaitForKeyRelease sees A and Space up.
            m_bWaitingForKeyRelease = true;
            inputLastFrame = false;

            // Every menu is rebuilt, so earlier highlights and temporary names are discarded and
            // option values are read fresh from Game1.
            startMenu = new Menu();
            startMenu.addItem("Press START To Play", menu_IDs.menu_pressStart);

            mainMenu = new Menu();
            mainMenu.addItem("start", menu_IDs.menu_start);
            mainMenu.addItem("options", menu_IDs.menu_options);
            mainMenu.addItem("help", menu_IDs.menu_help);

            // Trial mode adds a buy entry between help and exit.
            if (Guide.IsTrialMode)
            {
                mainMenu.addItem("buy now", menu_IDs.menu_buy);
            }

            mainMenu.addItem("exit", menu_IDs.menu_exit);

            gameMenu = new Menu();

            Menu_item playerMenu = gameMenu.addMultiItem("players", menu_IDs.menu_num_players);
            playerMenu.multiItems = new System.Collections.Generic.List<string>();
            playerMenu.multiItems.Add("1");
            playerMenu.multiItems.Add("2");
            // Multi-choice indices come straight from Game1 and must fall inside each list, for
            // example 0 or 1 for players.
            playerMenu.iCurrMultiItem = Game1.GetApp().GetNumPlayersSelection();

            Menu_item aiDiff = gameMenu.addMultiItem("ai difficulty", menu_IDs.menu_ai_difficulty);
            aiDiff.multiItems = new System.Collections.Generic.List<string>();
            aiDiff.multiItems.Add("easy");
            aiDiff.multiItems.Add("normal");
            aiDiff.multiItems.Add("hard");
            aiDiff.iCurrMultiItem = Game1.GetApp().GetAISelection();
            // AI difficulty is only usable when the players index is 0, the single '1' option.
            aiDiff.bEnabled = (0 == Game1.GetApp().GetNumPlayersSelection());

            Menu_item powerUps = gameMenu.addMultiItem("power-ups", menu_IDs.menu_powerups_on_off);
            powerUps.multiItems = new System.Collections.Generic.List<string>();
            powerUps.multiItems.Add("on");
            powerUps.multiItems.Add("off");
            powerUps.iCurrMultiItem = Game1.GetApp().GetPowerUpSelection();

            Menu_item scoreLimit = gameMenu.addMultiItem("score limit", menu_IDs.menu_score_limit);
            scoreLimit.multiItems = new System.Collections.Generic.List<string>();
            scoreLimit.multiItems.Add("1000");
            scoreLimit.multiItems.Add("3000");
            scoreLimit.multiItems.Add("5000");
            scoreLimit.multiItems.Add("10000");
            scoreLimit.iCurrMultiItem = Game1.GetApp().GetScoreSelection();

            gameMenu.addItem("begin", menu_IDs.menu_go);

            if (Guide.IsTrialMode)
            {
                float fHeight = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
                Menu_item buyNowText = gameMenu.addItem("(buy full version to unlock options)", menu_IDs.menu_trial_message);
                // The space above is a tenth of the viewport height, for example 72 pixels at a
                // height of 720.
                buyNowText.fSpaceAbove = fHeight/10.0f;     // 10%
                // Disabled so navigation skips it, but with ghosting off it is still drawn in the
                // normal grey.
                buyNowText.bEnabled = false;
                buyNowText.bAllowGhosting = false;

                // Trial mode locks every game option except the player count.
                gameMenu.enableItem(menu_IDs.menu_ai_difficulty, false);
                gameMenu.enableItem(menu_IDs.menu_powerups_on_off, false);
                gameMenu.enableItem(menu_IDs.menu_score_limit, false);
            }

            optionsMenu = new Menu();
            // Options and pause each get their own volume entries, so a change made in one shows
            // in the other only after Recreate.
            optionsMenu.addVolumeItem("music volume", menu_IDs.menu_music, Game1.GetApp().GetMusicVol());
            optionsMenu.addVolumeItem("sound volume", menu_IDs.menu_SFX, Game1.GetApp().GetSoundVol());
            optionsMenu.addItem("screen settings", menu_IDs.menu_screen);
            optionsMenu.addOnOffItem("vibration", menu_IDs.menu_vibration,  Game1.GetApp().GetVibrationOn());
            optionsMenu.addItem("back", menu_IDs.menu_back);

            areYouSureMenu = new Menu();
            // The text line makes 'no' both the first highlighted entry and the topmost selectable
            // one.
            areYouSureMenu.addText("are you sure?", menu_IDs.menu_ignore);
            areYouSureMenu.addItem("no", menu_IDs.menu_no);
            areYouSureMenu.addItem("yes", menu_IDs.menu_yes);

            pauseMenu = new Menu();
            pauseMenu.addItem("resume", menu_IDs.menu_resume);
            pauseMenu.addVolumeItem("music volume", menu_IDs.menu_music, Game1.GetApp().GetMusicVol());
            pauseMenu.addVolumeItem("sound volume", menu_IDs.menu_SFX, Game1.GetApp().GetSoundVol());
            pauseMenu.addOnOffItem("vibration", menu_IDs.menu_vibration, Game1.GetApp().GetVibrationOn());
            pauseMenu.addItem("exit", menu_IDs.menu_goto_title); 

            // Pad and keyboard states start at their defaults, so the first comparison treats
            // every input as previously released.
            m_PrevPadState = new GamePadState();
            m_NewPadState = new GamePadState();
            m_PrevKeyState = new KeyboardState();
            m_NewKeyState = new KeyboardState();

            m_LastSelectedMenu = null;

            // figure out which menu do we use
            if (s_bFirstTime)
            {
                currentMenu = startMenu;
                m_LastSelectedMenu = startMenu;
                s_bFirstTime = false; 
            }
            else
            {
                currentMenu = mainMenu;
                m_LastSelectedMenu = mainMenu;
            }
        }

        /// <summary>
        /// Reads the given controller's gamepad instead of player one's, then runs the shared input
        /// handling.
        /// </summary>
        public void updateSpecificController(PlayerIndex ePlayer)
        {
            //
            // get the states
            //
            m_NewPadState = GamePad.GetState(ePlayer);
            internalUpdate(ePlayer);
        }

        /// <summary>
        /// Reads player one's gamepad as currently set in Game1.
        /// </summary>
        public void update()
        {
            //
            // get the states
            //
            m_NewPadState = GamePad.GetState(Game1.GetApp().GetPlayerOneIndex());
            internalUpdate(Game1.GetApp().GetPlayerOneIndex());
        }

        /// <summary>
        /// Shared per-frame input step; it expects m_NewPadState to be filled by the caller and
        /// reads the keyboard itself.
        /// </summary>
        private void internalUpdate(PlayerIndex ePlayer)
        {
            m_NewKeyState = Keyboard.GetState();

            //
            // one time flag to make sure all keys are up when we move from one menu to this
            //
            if (m_bWaitingForKeyRelease)
            {
                // While waiting, previous states are not saved, so the first frame after the wait
                // compares against the last saved states.
                WaitForKeyRelease();
                return;
            }

            // process inputs
            if (!inputLastFrame)
            {
                // Up and down exclude each other; up wins when both are new this frame.
                if (UserInputUp())
                {
                    currentMenu.selectPrevious();
                    inputLastFrame = true;
                }
                else if (UserInputDown())
                {
                    currentMenu.selectNext();
                    inputLastFrame = true;
                }

                // Left and right are checked even on a frame where up or down moved the highlight,
                // and they do not set inputLastFrame, so a held direction keeps changing volume
                // entries on every update while nothing else holds the gate.
                if (UserInputLeft())
                {
                    currentMenu.inputLeft();
                    handleLeftRight();
                }
                else if (UserInputRight())
                {
                    currentMenu.inputRight();
                    handleLeftRight();
                }
                else if (UserInputSelect())
                {
                    // Menu applies the select first, so handleSelection sees the already cycled
                    // multi-choice value.
                    currentMenu.inputSelect();
                    handleSelection(ePlayer);
                    inputLastFrame = true;
                }
                else if (currentMenu == startMenu && UserInputStart())
                {
                    // Only reached on the start screen when select did not fire, so a pad Start
                    // press makes that pad player one; Space and Enter are taken by select first
                    // and leave the player index unchanged.
                    Game1.GetApp().SetPlayerOneIndex(m_eControllerUsed);
                    handleSelection(ePlayer);
                    inputLastFrame = true;
                }
                else if (Game1.GetApp().GetPlayerOneSet() && !Game1.GetApp().GetPlayerTwoSet() && UserInputStart()
                    && m_eControllerUsed != Game1.GetApp().GetPlayerOneIndex())
                {
                    // Start from any other pad while only player one is set registers that pad as
                    // player two; inputLastFrame is not set here.
                    Game1.GetApp().SetPlayerTwoIndex(m_eControllerUsed);
                }
                else if (UserInputBack())
                {
                    handleBack();
                    inputLastFrame = true;
                }
                else
                {
                    // No left, right, select, start or back this frame, so the highlighted entry
                    // may accept its next multi-choice change.
                    currentMenu.clearInput();
                }
            }

            //
            // ready for input again?
            //
            if (!UserInputUp() && !UserInputDown() && !UserInputSelect() && !UserInputBack() && !UserInputStart())
            {
                // The edge-checked inputs are only true on their first frame, so this usually
                // clears the flag on the next frame; a Start held on any connected pad keeps it
                // set.
                inputLastFrame = false;
            }
                
            //
            // save current pad state for next time
            //
            m_PrevPadState = m_NewPadState;
            m_PrevKeyState = m_NewKeyState;
        }

        /// <summary>
        /// Copies the highlighted multi-choice value into Game1 after a left or right change; other
        /// IDs, including volume entries that Menu already applied, fall through.
        /// </summary>
        private void handleLeftRight()
        {
            Menu_item currItem = currentMenu.getSelectedItem();
            switch (currItem.ID)
            {
                default:
                    break;

                case menu_IDs.menu_num_players:
                    Game1.GetApp().SetNumPlayersSelection(currentMenu.getSelectedItem().iCurrMultiItem);

                    // if this is trial mode, the ai always plays
                    if (Guide.IsTrialMode)
                    {
                        currentMenu.enableItem(menu_IDs.menu_ai_difficulty, false);
                    }
                    else
                    {
                        // With index 0 (one player) AI difficulty becomes selectable; with index 1
                        // it is disabled.
                        currentMenu.enableItem(menu_IDs.menu_ai_difficulty, (0 == currentMenu.getSelectedItem().iCurrMultiItem));
                    }
                    break;

                case menu_IDs.menu_ai_difficulty:
                    Game1.GetApp().SetAISelection(currentMenu.getSelectedItem().iCurrMultiItem);
                    break;

                case menu_IDs.menu_powerups_on_off:
                    Game1.GetApp().SetPowerUpSelection(currentMenu.getSelectedItem().iCurrMultiItem);
                    break;

                case menu_IDs.menu_score_limit:
                    Game1.GetApp().SetScoreSelection(currentMenu.getSelectedItem().iCurrMultiItem);
                    break;
            }
        }

        /// <summary>
        /// Back only acts on the game and options menus, saving options and returning to the main
        /// menu; on any other menu it is ignored.
        /// </summary>
        private void handleBack()
        {
            if (currentMenu == gameMenu)
            {
                Game1.GetApp().SaveOptions();
                currentMenu = mainMenu;
                m_LastSelectedMenu = currentMenu;
            }
            else if (currentMenu == optionsMenu)
            {
                Game1.GetApp().SaveOptions();
                currentMenu = mainMenu;
                m_LastSelectedMenu = currentMenu;
            }
        }

        /// <summary>
        /// Acts on the highlighted entry after select or start; getSelected also plays the select
        /// sound.
        /// </summary>
        private void handleSelection(PlayerIndex ePlayer)
        {
            menu_IDs opt = currentMenu.getSelected();
            switch (opt)
            {
                default:
                    break;

                case menu_IDs.menu_pressStart:
                    currentMenu = mainMenu;
                    break;

                case menu_IDs.menu_start:
                    // Opening the game menu always highlights 'begin' first.
                    gameMenu.selectItemByID(menu_IDs.menu_go);
                    currentMenu = gameMenu;
                    break;

                case menu_IDs.menu_options:
                    currentMenu = optionsMenu;
                    m_LastSelectedMenu = currentMenu;
                    break;

                case menu_IDs.menu_help:
                    Game1.GetApp().GetFSM().setState(Game1.GetApp().GetFSM().HelpState);
                    break;

                case menu_IDs.menu_buy:
                    {
                        // The marketplace only opens when a gamer is signed in on the controller
                        // being read.
                        SignedInGamer gamer = Gamer.SignedInGamers[ePlayer];
                        if (gamer != null)
                        {
                            Guide.ShowMarketplace(ePlayer);
                        }
                    }
                    break;

                case menu_IDs.menu_exit:
                    // Remember the menu to come back to if the answer is 'no'.
                    m_LastSelectedMenu = currentMenu;
                    currentMenu = areYouSureMenu;
                    break;

                case menu_IDs.menu_no:
                    currentMenu = m_LastSelectedMenu;
                    break;

                case menu_IDs.menu_yes:
                    // On the title state 'yes' saves and quits; elsewhere it switches the state
                    // machine to the title state and points 'no' at the main menu.
                    if (Game1.GetApp().GetFSM().TitleState == Game1.GetApp().GetFSM().getState())
                    {
                        Game1.GetApp().SaveOptions();
                        Game1.GetApp().Exit();
                    }
                    else
                    {
                        m_LastSelectedMenu = mainMenu;
                        Game1.GetApp().GetFSM().setState(Game1.GetApp().GetFSM().TitleState);
                    }
                    break;

                case menu_IDs.menu_screen:
                    Game1.GetApp().GetFSM().setState(Game1.GetApp().GetFSM().ScreenSizeState);
                    break;

                case menu_IDs.menu_vibration:
                {
                    // toggleSelected flips the entry's own state first, then the new value goes to
                    // Game1.
                    bool bNewState = currentMenu.toggleSelected();
                    Game1.GetApp().SetVibrationOn(bNewState);
                    break;
                }
                
                case menu_IDs.menu_back:
                {
                    Game1.GetApp().SaveOptions();
                    currentMenu = mainMenu;
                    m_LastSelectedMenu = currentMenu;
                    break;
                }

                case menu_IDs.menu_resume:
                    Game1.GetApp().SaveOptions();
                    // Resume saves options and unpauses the main state; the current menu stays the
                    // pause menu.
                    Game1.GetApp().GetFSM().MainState.Unpause();
                    break;

                case menu_IDs.menu_goto_title:
                    m_LastSelectedMenu = currentMenu;
                    currentMenu = areYouSureMenu;
                    break;

                // Same handling as handleLeftRight, needed because select also cycles multi-choice
                // entries.
                case menu_IDs.menu_num_players:
                    Game1.GetApp().SetNumPlayersSelection(currentMenu.getSelectedItem().iCurrMultiItem);

                    // if this is trial mode, the ai always plays
                    if (Guide.IsTrialMode)
                    {
                        currentMenu.enableItem(menu_IDs.menu_ai_difficulty, false);
                    }
                    else
                    {
                        currentMenu.enableItem(menu_IDs.menu_ai_difficulty, (0 == currentMenu.getSelectedItem().iCurrMultiItem));
                    }
                    break;

                case menu_IDs.menu_ai_difficulty:
                    Game1.GetApp().SetAISelection(currentMenu.getSelectedItem().iCurrMultiItem);
                    break;

                case menu_IDs.menu_powerups_on_off:
                    Game1.GetApp().SetPowerUpSelection(currentMenu.getSelectedItem().iCurrMultiItem);
                    break;

                case menu_IDs.menu_score_limit:
                    Game1.GetApp().SetScoreSelection(currentMenu.getSelectedItem().iCurrMultiItem);
                    break;

                case menu_IDs.menu_go:
                {
                    if (CanStartGame())
                    {
                        // scorelimit
                        int iScoreLimit = 1000; // default
                        // The score index maps 0 to 1000, 1 to 3000, 2 to 5000 and 3 to 10000; any
                        // other index falls back to 1000.
                        switch (Game1.GetApp().GetScoreSelection())
                        {
                            default:
                            case 0:
                                iScoreLimit = 1000;
                                break;

                            case 1:
                                iScoreLimit = 3000;
                                break;

                            case 2:
                                iScoreLimit = 5000;
                                break;

                            case 3:
                                iScoreLimit = 10000;
                                break;
                        }

                        // Player count is the index plus one, so the '2' option at index 1 starts
                        // two players.
                        Game1.GetApp().GetFSM().MainState.SetNumPlayers(Game1.GetApp().GetNumPlayersSelection() + 1);
                        Game1.GetApp().GetFSM().MainState.SetScoreLimit(iScoreLimit);
                        Game1.GetApp().GetFSM().MainState.SetAIDifficulty(Game1.GetApp().GetAISelection());
                        // Index 0 is the 'on' option, so power-ups are on only when it is
                        // selected.
                        Game1.GetApp().GetFSM().MainState.SetPowerUpsOn(0 == Game1.GetApp().GetPowerUpSelection());
                        Game1.GetApp().SaveOptions();
                        Game1.GetApp().GetFSM().setState(Game1.GetApp().GetFSM().MainState);
                    }
                    else
                    {
                        // Without a second controller, 'begin' shows this text for two seconds of
                        // drawn frames instead of starting.
                        currentMenu.getSelectedItem().szTempNameChange = "Press Start on second controller";
                        currentMenu.getSelectedItem().fTempNameChange = 2.0f;
                    }
                }
                    break;

                case menu_IDs.menu_trial_message:
                    break;

                case menu_IDs.menu_music:
                    break;

                case menu_IDs.menu_SFX:
                    break;
            }
        }

        /// <summary>
        /// A single-player selection can always start; two players also need player two registered
        /// through a Start press on another pad.
        /// </summary>
        private bool CanStartGame()
        {
            // if one player only, let them go
            if (Game1.GetApp().GetNumPlayersSelection() == 0)
            {
                return true;
            }

            // if two players, need second controller to hit start
            if (Game1.GetApp().GetPlayerTwoSet())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ends and restarts the shared sprite batch with default settings before drawing, so the
        /// batch must already be begun and is left begun for the caller.
        /// </summary>
        public void draw(GameTime gameTime)
        {
            Game1.GetApp().GetSpriteBatch().End();
            Game1.GetApp().GetSpriteBatch().Begin();

            currentMenu.draw(gameTime);
        }

        /// <summary>
        /// Fresh press only: the stick counts only at exactly full deflection, 1.0, that was not
        /// there last frame; the D-pad, Up and W count on their first pressed frame.
        /// </summary>
        private bool UserInputUp()
        {
            // gamepad
            if (m_NewPadState.ThumbSticks.Left.Y == 1.0f)
            {
                if (m_PrevPadState.ThumbSticks.Left.Y != 1.0f)
                {
                    return true;
                }
            }
            if (m_NewPadState.DPad.Up == ButtonState.Pressed)
            {
                if (m_PrevPadState.DPad.Up != ButtonState.Pressed)
                {
                    return true;
                }
            }

            // keyboard
            if (m_NewKeyState.IsKeyDown(Keys.Up) && !m_PrevKeyState.IsKeyDown(Keys.Up))
            {
                return true;
            }
            if (m_NewKeyState.IsKeyDown(Keys.W) && !m_PrevKeyState.IsKeyDown(Keys.W))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of UserInputUp for downward input: stick at exactly -1.0, D-pad down, Down or S.
        /// </summary>
        private bool UserInputDown()
        {
            // gamepad
            if (m_NewPadState.ThumbSticks.Left.Y == -1.0f)
            {
                if (m_PrevPadState.ThumbSticks.Left.Y != -1.0f)
                {
                    return true;
                }
            }
            if (m_NewPadState.DPad.Down == ButtonState.Pressed)
            {
                if (m_PrevPadState.DPad.Down != ButtonState.Pressed)
                {
                    return true;
                }
            }

            // keyboard
            if (m_NewKeyState.IsKeyDown(Keys.Down) && !m_PrevKeyState.IsKeyDown(Keys.Down))
            {
                return true;
            }
            if (m_NewKeyState.IsKeyDown(Keys.S) && !m_PrevKeyState.IsKeyDown(Keys.S))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// B on the pad being read or Escape, each only on its first pressed frame.
        /// </summary>
        private bool UserInputBack()
        {
            // gamepad
            if (m_NewPadState.Buttons.B == ButtonState.Pressed)
            {
                if (m_PrevPadState.Buttons.B != ButtonState.Pressed)
                {
                    return true;
                }
            }

            // keyboard
            if (m_NewKeyState.IsKeyDown(Keys.Escape) && !m_PrevKeyState.IsKeyDown(Keys.Escape))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks all four pads directly, not just the one being read, and by held state rather
        /// than a fresh press; the first connected pad holding Start is stored in
        /// m_eControllerUsed.
        /// </summary>
        private bool UserInputStart()
        {
            // gamepad - any controller might have pressed start
            for (int i = 0; i < 4; i++)
            {
                GamePadState state = GamePad.GetState((PlayerIndex)i);
                if (state.IsConnected)
                {
                    if (state.Buttons.Start == ButtonState.Pressed)
                    {
                        m_eControllerUsed = (PlayerIndex)i;
                        return true;
                    }
                }
            }

            // keyboard
            if (m_NewKeyState.IsKeyDown(Keys.Space) && !m_PrevKeyState.IsKeyDown(Keys.Space))
            {
                return true;
            }
            if (m_NewKeyState.IsKeyDown(Keys.Enter) && !m_PrevKeyState.IsKeyDown(Keys.Enter))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A on the pad being read, or Space or Enter; these keys also count as start, and
        /// internalUpdate checks select first.
        /// </summary>
        private bool UserInputSelect()
        {
            // gamepad
            if (m_NewPadState.Buttons.A == ButtonState.Pressed)
            {
                if (m_PrevPadState.Buttons.A != ButtonState.Pressed)
                {
                    return true;
                }
            }

            // keyboard
            if (m_NewKeyState.IsKeyDown(Keys.Space) && !m_PrevKeyState.IsKeyDown(Keys.Space))
            {
                return true;
            }
            if (m_NewKeyState.IsKeyDown(Keys.Enter) && !m_PrevKeyState.IsKeyDown(Keys.Enter))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// No fresh-press check: returns true on every frame the stick is fully left, the D-pad
        /// left, or Left or A held, so volumes keep stepping, for example 100 steps in about 1.7
        /// seconds at 60 updates a second.
        /// </summary>
        private bool UserInputLeft()
        {
            // gamepad
            if (m_NewPadState.ThumbSticks.Left.X == -1.0f)
            {
                return true;
            }
            if (m_NewPadState.DPad.Left == ButtonState.Pressed)
            {
                return true;
            }

            // keyboard
            if (m_NewKeyState.IsKeyDown(Keys.Left))
            {
                return true;
            }
            if (m_NewKeyState.IsKeyDown(Keys.A))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of UserInputLeft: stick at exactly 1.0, D-pad right, Right or D, also read as
        /// held state.
        /// </summary>
        private bool UserInputRight()
        {
            // gamepad
            if (m_NewPadState.ThumbSticks.Left.X == 1.0f)
            {
                return true;
            }
            if (m_NewPadState.DPad.Right == ButtonState.Pressed)
            {
                return true;
            }

            // keyboard
            if (m_NewKeyState.IsKeyDown(Keys.Right))
            {
                return true;
            }
            if (m_NewKeyState.IsKeyDown(Keys.D))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the wait flag only on a frame where A on the pad being read, if connected, and
        /// Space are both up; other keys are not checked.
        /// </summary>
        private void WaitForKeyRelease()
        {
            if (m_NewPadState.IsConnected && m_NewPadState.IsButtonDown(Buttons.A))
            {
                return;
            }

            if (m_NewKeyState.IsKeyDown(Keys.Space))
            {
                return;
            }

            m_bWaitingForKeyRelease = false;
        }

        /// <summary>
        /// Shows the pause menu without resetting its highlight or the release wait.
        /// </summary>
        public void SetPauseMenu()
        {
            currentMenu = pauseMenu;
        }
    }
}
