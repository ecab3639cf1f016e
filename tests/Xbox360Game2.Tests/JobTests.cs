/*
 * Walks through each job in JOBS.md on a live Game1, driven only through Play as a player would
 * drive it. Each test makes a new Play, which deletes the save unless told to keep it, resets
 * trial mode and the menu's first-time flag, builds the game and runs one frame. Keys are set with
 * Hold or pressed with Press, frames run with Frame, Until or Seconds, and results are read from
 * the state machine's states and menus by reflection. Time limits in Until are wall-clock seconds,
 * not frame counts.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Xbox360Game2.Tests
{
    /// <summary>
    /// One test for each job in JOBS.md, pressing keys through the real Game1.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Job01_StartSkipsLogoLoadsOptionsPlaysThemeAndOpensTitle()
        {
            // The save is written before the game exists, so the game loads it at start; keepSave
            // stops Play from deleting it, and the 37 read back later proves the load happened.
            Play.WriteSave(Game1.SaveGameData.CURR_VERSION, 37);
            using (Play play = new Play(keepSave: true))
            {
                // The constructor ran one frame, which leaves the game in the logo state. The stub
                // VideoPlayer reports Playing while its clock is under the clip's duration.
                Assert.Same(play.Fsm.LogoState, play.State);
                // The player field is read as a plain object, and dynamic then reads its State
                // without the test naming the player's type.
                dynamic logoPlayer = Play.Get<object>(play.Fsm.LogoState, "player");
                Assert.Equal(MediaState.Playing, (MediaState)logoPlayer.State);

                // Press holds Escape for two frames and releases it for two.
                play.Press(Keys.Escape);

                Assert.True(play.Until(() => play.State == play.Fsm.TitleState, 2));
                Assert.True(play.Game.IsEasyStorageDeviceSelected());
                Assert.Equal(37, play.Game.GetMusicVol());
                // The theme is playing and set to repeat once the title is reached.
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                Assert.True(MediaPlayer.IsRepeating);
                // Two more frames pass before the selected row is read, as ToTitle also does after
                // the title is reached.
                play.Frame(2);
                Assert.Equal("Press START To Play", play.Selected.label);
            }
        }

        [Fact]
        public void Job02_TitleMenuOpensAndMovesWithUpDownAndWS()
        {
            using (Play play = new Play())
            {
                play.ToTitle();
                // Enter leaves the press-start row here; ToMainMenu uses Space for the same step.
                play.Press(Keys.Enter);

                foreach (menu_IDs id in new[] { menu_IDs.menu_start, menu_IDs.menu_options, menu_IDs.menu_help, menu_IDs.menu_buy, menu_IDs.menu_exit })
                    Assert.NotNull(play.Menu.getItemByID(id));
                Assert.Equal(menu_IDs.menu_start, play.Selected.ID);
                // Down and S each move the cursor one row down, and W and Up each move it one row
                // up, so from Help, W then Up lands back on Start.
                play.Press(Keys.Down);
                Assert.Equal(menu_IDs.menu_options, play.Selected.ID);
                play.Press(Keys.S);
                Assert.Equal(menu_IDs.menu_help, play.Selected.ID);
                play.Press(Keys.W);
                play.Press(Keys.Up);
                Assert.Equal(menu_IDs.menu_start, play.Selected.ID);
            }
        }

        [Fact]
        public void Job03_GameSetupStoresChoicesLocksTrialRowsAndWaitsForSecondController()
        {
            using (Play play = new Play())
            {
                play.ToMainMenu();
                // Choose presses Down up to eight times, then Up up to eight times, until the row
                // is selected, then presses Space on it.
                play.Choose(menu_IDs.menu_start);

                Assert.Equal(menu_IDs.menu_go, play.Selected.ID);
                // Play sets trial mode on, so these setup rows are locked and a trial message row
                // is added.
                Assert.False(play.Menu.getItemByID(menu_IDs.menu_ai_difficulty).bEnabled);
                Assert.False(play.Menu.getItemByID(menu_IDs.menu_powerups_on_off).bEnabled);
                Assert.False(play.Menu.getItemByID(menu_IDs.menu_score_limit).bEnabled);
                Assert.NotNull(play.Menu.getItemByID(menu_IDs.menu_trial_message));

                play.Press(Keys.Up);
                Assert.Equal(menu_IDs.menu_num_players, play.Selected.ID);
                // Right moves the players row to selection 1, the choice that needs a second
                // controller below.
                play.Press(Keys.Right);
                Assert.Equal(1, play.Game.GetNumPlayersSelection());

                // With no second player joined, Go does not start a match. The game stays on the
                // title and shows a timed message on the Go row.
                play.Choose(menu_IDs.menu_go);
                play.Frame(5);
                Assert.Same(play.Fsm.TitleState, play.State);
                Assert.Equal("Press Start on second controller", play.Selected.szTempNameChange);
                Assert.True(play.Selected.fTempNameChange > 0.0f);

                // Escape backs out of setup to the main menu with Start selected.
                play.Press(Keys.Escape);
                Assert.Equal(menu_IDs.menu_start, play.Selected.ID);
                // ReadSave reads the file straight from isolated storage, so by now the setup
                // choice has been written to disk.
                Assert.Equal(1, Play.ReadSave().iNumPlayersSelection);
            }
        }

        [Fact]
        public void Job04_MatchAgainstTheAiRunsToGameOverAndReturnsToTitle()
        {
            using (Play play = new Play())
            {
                // With a fresh save and only the keyboard, BeginMatch starts one human bat against
                // the AI.
                play.BeginMatch();
                Bat[] bats = play.Main<Bat[]>("theBats");
                Assert.True(bats[0].bHumanControled);
                Assert.False(bats[1].bHumanControled);
                Assert.True(play.Main<bool>("m_bCountdown"));

                // Hold keeps the keys down until the next Hold. W raises bat 0, which makes its Y
                // smaller, and D tilts it.
                float fStartY = bats[0].xCenter.Y;
                play.Hold(Keys.W, Keys.D);
                play.Frame(5);
                Assert.True(bats[0].xCenter.Y < fStartY);
                float fFullTilt = bats[0].fAngle;
                // Adding Left Shift to D gives a tilt still above zero but below the angle reached
                // with D alone.
                play.Hold(Keys.D, Keys.LeftShift);
                play.Frame(3);
                Assert.True(bats[0].fAngle > 0.0f && bats[0].fAngle < fFullTilt);
                // An empty Hold releases every key.
                play.Hold();

                Assert.True(play.Until(() => !play.Main<bool>("m_bCountdown"), 5));
                // In trial the difficulty and score limit are forced to the values checked here.
                Assert.Equal(AI_DIFFICULTY.AI_NORMAL, play.Main<AI_DIFFICULTY>("m_eAiDifficulty"));
                Assert.True(play.Until(() => bats[1].m_eServeState != AI_SERVE_STATE.AISS_GO_TO_CENTER, 5));
                // The ball count falling below MAX_BALLS shows that a ball has been scored and
                // taken out.
                Assert.True(play.Until(() => play.Main<int>("m_iNumBalls") < Ball.MAX_BALLS, 10));
                Assert.Equal(1000, play.Main<int>("m_iScoreLimit"));
                // A lower limit than the menu's lowest, so the match ends within seconds.
                play.Fsm.MainState.SetScoreLimit(150);
                Assert.True(play.Until(() => play.Main<bool>("m_bGameOver"), 60));
                int[] scores = play.Main<int[]>("m_aiPlayerScores");
                Assert.True(Math.Max(scores[0], scores[1]) >= 150);

                // After game over the match screen stays up for at least two seconds and then
                // returns to the title within three more.
                play.Seconds(2);
                Assert.Same(play.Fsm.MainState, play.State);
                Assert.True(play.Until(() => play.State == play.Fsm.TitleState, 3));
            }
        }

        [Fact]
        public void Job05_PowerUpAppearsIsCollectedAndApplies()
        {
            using (Play play = new Play())
            {
                play.BeginMatch();
                // Both lists are held by reference, so the lambdas below see them change as frames
                // run.
                List<BasePowerUp> pickups = play.Main<List<BasePowerUp>>("m_PowerUps");
                List<PowerUpText> texts = play.Main<List<PowerUpText>>("m_PowerUpText");
                // A slow frame runs several updates, so a pickup may appear and be collected in one.
                Assert.True(play.Until(() => pickups.Count == 1 || texts.Count > 0, 12));
                // A text appears only when a pickup is collected; it may take up to 60 seconds of
                // play.
                Assert.True(play.Until(() => texts.Count > 0, 60));

                // The text names what the hitting bat now holds; a speed-up goes to the balls instead.
                Bat[] bats = play.Main<Bat[]>("theBats");
                BasePowerUp held = new BasePowerUp();
                // PWRUP_MAX stands for an empty slot, so whichever bat holds something gives the
                // expected type.
                held.eType = POWER_UP_TYPE.PWRUP_MAX != bats[0].m_ePowerUp ? bats[0].m_ePowerUp : bats[1].m_ePowerUp;
                if (POWER_UP_TYPE.PWRUP_MAX == held.eType)
                    held.eType = POWER_UP_TYPE.PWRUP_SPEED_UP;
                // A PowerUpText built from the same type gives the text that the game should have
                // shown.
                Assert.Equal(new PowerUpText(held).m_Text, texts[0].m_Text);
            }
        }

        [Fact]
        public void Job06_SecondPlayerJoinedMakesBothBatsHuman()
        {
            using (Play play = new Play())
            {
                play.ToTitle();
                // The first pad made becomes PlayerIndex.One and the second becomes
                // PlayerIndex.Two. The nested usings dispose them in reverse order, as VirtualPad
                // requires.
                using (VirtualPad one = new VirtualPad())
                using (VirtualPad two = new VirtualPad())
                {
                    play.PressStart(one);
                    Assert.True(play.Game.GetPlayerOneSet());
                    play.Choose(menu_IDs.menu_start);

                    // Player one's own Start does not join them a second time.
                    play.PressStart(one);
                    Assert.False(play.Game.GetPlayerTwoSet());

                    // Start on the second pad joins it as player two on PlayerIndex.Two.
                    play.PressStart(two);
                    Assert.True(play.Game.GetPlayerTwoSet());
                    Assert.Equal(PlayerIndex.Two, play.Game.GetPlayerTwoIndex());
                }
                // The pads are gone by now. Up then Right sets the players row to selection 1, as
                // in Job03, and this time Go starts the match.
                play.Press(Keys.Up, Keys.Right);
                play.Choose(menu_IDs.menu_go);
                Assert.True(play.Until(() => play.State == play.Fsm.MainState, 2));

                Bat[] bats = play.Main<Bat[]>("theBats");
                Assert.True(bats[0].bHumanControled && bats[1].bHumanControled);
                float fStartY = bats[1].xCenter.Y;
                // With two humans, the keyboard's W moves bats[1], where in Job04 it moved
                // bats[0].
                play.Hold(Keys.W);
                play.Frame(5);
                Assert.True(bats[1].xCenter.Y < fStartY);
            }
        }

        [Fact]
        public void Job07_PauseOffersResumeAndExitToTitle()
        {
            using (Play play = new Play())
            {
                play.BeginMatch();
                // Space pauses the match. While the game is in MainState, Play's Menu reads the
                // pause menu rather than the title menu.
                play.Press(Keys.Space);
                Assert.True(play.Main<bool>("m_bPaused"));
                foreach (menu_IDs id in new[] { menu_IDs.menu_resume, menu_IDs.menu_music, menu_IDs.menu_SFX, menu_IDs.menu_vibration, menu_IDs.menu_goto_title })
                    Assert.NotNull(play.Menu.getItemByID(id));

                play.Choose(menu_IDs.menu_resume);
                Assert.False(play.Main<bool>("m_bPaused"));

                play.Press(Keys.Space);
                // Going to the title asks first, with a text row reading "are you sure?" above the
                // yes and no rows.
                play.Choose(menu_IDs.menu_goto_title);
                Assert.Equal("are you sure?", play.Menu.getItemByID(menu_IDs.menu_ignore).label);
                play.Choose(menu_IDs.menu_yes);
                Assert.True(play.Until(() => play.State == play.Fsm.TitleState, 2));
            }
        }

        [Fact]
        public void Job08_OptionsChangeVolumesAndVibrationAndBackSaves()
        {
            using (Play play = new Play())
            {
                play.ToMainMenu();
                play.Choose(menu_IDs.menu_options);
                Assert.Equal(menu_IDs.menu_music, play.Selected.ID);

                // Left is held over ten frames and then released, which lowers the music from its
                // fresh value of 100.
                play.Hold(Keys.Left);
                play.Frame(10);
                play.Hold();
                int iMusic = play.Game.GetMusicVol();
                Assert.True(iMusic < 100);
                Assert.Equal(iMusic, play.Selected.iVolume);
                // Music volume is applied as the square of the fraction: 80 gives 0.64. The
                // comparison is to three decimals.
                Assert.Equal((iMusic / 100.0f) * (iMusic / 100.0f), MediaPlayer.Volume, 3);

                // Down moves to the sound row and a single Left lowers it.
                play.Press(Keys.Down, Keys.Left);
                int iSound = play.Game.GetSoundVol();
                Assert.True(iSound < 100);
                // The sound volume is read from the Default category's private _volume field and
                // is squared the same way: 90 gives 0.81.
                AudioCategory category = Play.Get<AudioEngine>(play.Game, "m_AudioEngine").GetCategory("Default");
                Assert.Equal((iSound / 100.0f) * (iSound / 100.0f), Play.Get<float[]>(category, "_volume")[0], 3);

                // Selecting the vibration row toggles it, and here it ends up off.
                play.Choose(menu_IDs.menu_vibration);
                Assert.False(play.Game.GetVibrationOn());

                // Back returns to the parent menu with Options selected and writes all three
                // settings to the save.
                play.Choose(menu_IDs.menu_back);
                Assert.Equal(menu_IDs.menu_options, play.Selected.ID);
                Game1.SaveGameData saved = Play.ReadSave();
                Assert.Equal(iMusic, saved.iMusicVol);
                Assert.Equal(iSound, saved.iSoundVol);
                Assert.False(saved.bVibration);
            }
        }

        [Fact]
        public void Job09_ScreenSettingsMoveAndResizeThePictureAndSave()
        {
            using (Play play = new Play())
            {
                play.ToMainMenu();
                play.Choose(menu_IDs.menu_options);
                play.Choose(menu_IDs.menu_screen);
                Assert.True(play.Until(() => play.State == play.Fsm.ScreenSizeState, 2));

                // For a second, D and S push the picture's position right and down while Left and
                // Up shrink its size.
                play.Hold(Keys.D, Keys.S, Keys.Left, Keys.Up);
                play.Seconds(1);
                play.Hold();
                Vector2 pos = play.Game.GetScreenPosUnit();
                Vector2 dim = play.Game.GetScreenDimUnit();
                Assert.True(pos.X > 0.0f && pos.Y > 0.0f);
                Assert.True(dim.X < 1.0f && dim.Y < 1.0f);

                // The red wall on the picture's left edge is drawn where the setting puts it.
                int iWidth = play.Game.GraphicsDevice.Viewport.Width, iHeight = play.Game.GraphicsDevice.Viewport.Height;
                // The back buffer is read to check where the picture was drawn. For example, with
                // a 1280-wide viewport and pos.X of 0.05, iLeft is 64, so pixels 62 and 65 of the
                // middle row are checked.
                Color[] pixels = new Color[iWidth * iHeight];
                play.Game.GraphicsDevice.GetBackBufferData(pixels);
                int iLeft = (int)(pos.X * iWidth);
                Assert.Equal(Color.Black, pixels[iHeight / 2 * iWidth + iLeft - 2]);
                Assert.Equal(Color.Red, pixels[iHeight / 2 * iWidth + iLeft + 1]);

                // Space leaves screen settings for the title and saves the position and size.
                play.Press(Keys.Space);
                Assert.True(play.Until(() => play.State == play.Fsm.TitleState, 2));
                Game1.SaveGameData saved = Play.ReadSave();
                Assert.Equal(pos, saved.xScreenPosUnit);
                Assert.Equal(dim, saved.xScreenDimUnit);
            }
        }

        [Fact]
        public void Job10_HelpShowsTwoPagesThenReturnsToTitle()
        {
            using (Play play = new Play())
            {
                play.ToMainMenu();
                play.Choose(menu_IDs.menu_help);
                Assert.True(play.Until(() => play.State == play.Fsm.HelpState, 2));
                // iState counts the help pages: 0 is the first and 1 the second.
                Assert.Equal(0, Play.Get<int>(play.Fsm.HelpState, "iState"));

                // Space turns to the second page without leaving help.
                play.Press(Keys.Space);
                Assert.Equal(1, Play.Get<int>(play.Fsm.HelpState, "iState"));
                Assert.Same(play.Fsm.HelpState, play.State);

                play.Press(Keys.Escape);
                Assert.True(play.Until(() => play.State == play.Fsm.TitleState, 2));
            }
        }

        [Fact]
        public void Job11_OptionsAreKeptForTheNextStart()
        {
            // Declared outside the first game so that the second game can compare against it.
            int iMusic;
            using (Play play = new Play())
            {
                play.ToMainMenu();
                play.Choose(menu_IDs.menu_options);
                // Two Lefts on the music row, then Escape, which leaves options and saves.
                play.Press(Keys.Left, Keys.Left, Keys.Escape);
                iMusic = play.Game.GetMusicVol();
                Assert.True(iMusic < 100);
            }
            // keepSave leaves the file in place, and the constructor resets the statics, so this
            // behaves like a new start of the game that loads the save.
            using (Play play = new Play(keepSave: true))
            {
                play.ToTitle();
                Assert.Equal(iMusic, play.Game.GetMusicVol());
            }
        }

        [Fact]
        public void Job12_ExitAsksFirstThenSavesAndCloses()
        {
            using (Play play = new Play())
            {
                bool bExited = false;
                // The Exiting event is the only sign that the game has closed.
                play.Game.Exiting += (sender, args) => bExited = true;
                play.ToMainMenu();
                play.Choose(menu_IDs.menu_exit);
                // Exit asks first, with No selected by default.
                Assert.Equal(menu_IDs.menu_no, play.Selected.ID);

                // No returns to the main menu with Exit still selected and does not close the
                // game.
                play.Choose(menu_IDs.menu_no);
                Assert.Equal(menu_IDs.menu_exit, play.Selected.ID);
                Assert.False(bExited);

                play.Choose(menu_IDs.menu_exit);
                // Yes closes the game and writes a save with the current version.
                play.Choose(menu_IDs.menu_yes);
                Assert.True(bExited);
                Assert.Equal(Game1.SaveGameData.CURR_VERSION, Play.ReadSave().iVersion);
            }
        }

        [Fact]
        public void Job13_BuyNowInTrialBuysNothing()
        {
            using (Play play = new Play())
            {
                play.ToMainMenu();
                // The stub store shows nothing and sells nothing, and only a test can change
                // IsTrialMode. So Buy leaves the game in trial, on the title, with Buy still
                // selected.
                play.Choose(menu_IDs.menu_buy);
                play.Frame(3);
                Assert.True(Guide.IsTrialMode);
                Assert.Same(play.Fsm.TitleState, play.State);
                Assert.Equal(menu_IDs.menu_buy, play.Selected.ID);
            }
        }
    }
}
