/*
 * Runs one match of a two-bat ball game: init loads textures and sets up both bats, the ball pool,
 * timers and the pause menu, then the host calls update and render once per frame. During play,
 * update runs the AI, moves the bats from human or AI input, moves every live ball against the
 * walls and the bats, and spawns and collects power-ups. A four-second countdown with voice
 * samples comes first, and pause, controller loss and game over each cut the frame short. Each
 * frame the bats are rebuilt as four collision lines and one quad shape, and the ball pass uses
 * that geometry. A scored ball is swapped out of the live range of the pool, and Reset refills the
 * pool when the last one goes. A power-up is stored on the bat that collected it and is read by
 * input handling, collision, AI and drawing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Xbox360Game2
{
    public class StateMain : BaseGameState
    {
        /// <summary>
        /// Seconds a timed power-up lasts, and the delay before a new pickup spawns. The
        /// Impossiball wobble uses this minus the remaining timer, which is the number of seconds
        /// since collection.
        /// </summary>
        const float DEFAULT_POWER_UP_TIME = 5.0f;

        /// <summary>
        /// Shadows and glows are moved toward the screen centre by 1/7.2 of the distance to it. For
        /// example, a left bat at x = 64 on a 1280-wide screen moves (640 - 64) / 7.2 = 80 px
        /// right.
        /// </summary>
        const float SHADOW_DIVIDER = 7.2f;

        /// <summary>
        /// Starting bounds for an empty shape: the minimum is above any point and the maximum below
        /// any point, so the first point added sets both.
        /// </summary>
        const float FLT_MAX = 100000000;

        Texture2D m_BckgTexture;
        Texture2D m_BatTexture;
        Texture2D m_BallTexture;
        Texture2D m_PowerUpTexture;
        Texture2D m_White;
        Texture2D m_Lighting;

        /// <summary>
        /// Seeded from the clock in init. It drives serve directions, AI error, Invisiball jitter
        /// and the Impossiball parameters.
        /// </summary>
        Random m_Rand;
        int m_iInitX;

        /// <summary>
        /// Pad states for bats 0 and 1, read at the top of update from the player-one and
        /// player-two indices, so an array index is also a bat index.
        /// </summary>
        GamePadState[] m_aControllerState;

        KeyboardState m_OldKeyboardState;
        /// <summary>
        /// Every input query reads this state. The old state is stored only at the end of an
        /// active, unpaused frame.
        /// </summary>
        KeyboardState m_NewKeyboardState;

        /// <summary>
        /// Index 0 is the left bat and index 1 the right bat. PointScored increments the scorer,
        /// and reaching m_iScoreLimit ends the game.
        /// </summary>
        int[] m_aiPlayerScores;

        bool m_bGameOver;
        bool m_bPaused;
        bool m_bCountdown;
        /// <summary>
        /// Bat index whose connected pad can unpause with Start. m_PausePlayerActual is the
        /// matching PlayerIndex that drives the pause menu.
        /// </summary>
        int m_iPausePlayerIndex;
        PlayerIndex m_PausePlayerActual;
        /// <summary>
        /// While set, update does nothing but wait until Start on both pads and Space are all
        /// released. This stops one held press from pausing and then unpausing on following frames.
        /// </summary>
        bool m_bWaitForKeyRelease;

        CollisionLine[] m_aCollisionLines;
        /// <summary>
        /// Scratch geometry rebuilt in every UpdateBall. Two bats give 8 lines and 2 shapes, out of
        /// 32 slots each.
        /// </summary>
        CollisionShape2[] m_aCollisionShapes;

        Menu_system m_PauseMenu;
        /// <summary>
        /// Set in init when the pad was connected at match start. Only such pads cause a reconnect
        /// pause when they drop.
        /// </summary>
        bool m_bWantControllerOne;
        bool m_bWantControllerTwo;
        bool m_bPleaseReconnectPlayerOne;
        bool m_bPleaseReconnectPlayerTwo;

        /// <summary>
        /// Pool of Ball.MAX_BALLS. Entries [0, m_iNumBalls) are live; PointScored swaps a scored
        /// ball past that range.
        /// </summary>
        Ball[] theBalls;
        Bat[] theBats;
        int m_iNumBalls;

        float m_fGameOverTimer;
        float m_fCountdownTimer;
        /// <summary>
        /// Whole seconds left on the countdown at the previous frame. A change of the truncated
        /// timer plays the next voice sample.
        /// </summary>
        int m_iPrevCountdown;

        /// <summary>
        /// A new pickup is added only when this list is empty, so it holds at most one BasePowerUp.
        /// </summary>
        List<BasePowerUp> m_PowerUps;
        List<PowerUpText> m_PowerUpText;
        /// <summary>
        /// Counts down only while no pickup is on the field. It is reset to DEFAULT_POWER_UP_TIME
        /// on collection and on Reset.
        /// </summary>
        float m_fPowerUpDelayTimer;
        public int m_iNumPlayers;

        /// <summary>
        /// Nearest ball heading toward each bat, with its velocity, refreshed by UpdateBall and
        /// read by the AI on the next frame. The flags tell whether any such ball was found.
        /// </summary>
        Vector2 m_ClosestBallLeft;
        Vector2 m_ClosestBallRight;
        Vector2 m_ClosestBallVelLeft;
        Vector2 m_ClosestBallVelRight;
        bool m_bIsBallComingLeft;
        bool m_bIsBallComingRight;
        /// <summary>
        /// Seconds since each sound last played, used as cooldowns. They start at 999 so the first
        /// sound plays at once.
        /// </summary>
        float m_fTimeSinceLastMissSoundLHS;
        float m_fTimeSinceLastMissSoundRHS;
        float m_fTimeSinceLastHitSoundLHS;
        float m_fTimeSinceLastHitSoundRHS;
        /// <summary>
        /// Remaining rumble seconds per pad. When a timer runs out, UpdatePlayers stops the rumble
        /// if m_abVibrationOn is set.
        /// </summary>
        float[] m_afControllerVibrateTimers;
        bool[] m_abVibrationOn;
        float m_fTimeSinceLastWallSound;
        /// <summary>
        /// True from Reset until an AI bat's serve sequence reaches AISS_DONE. While true, the AI
        /// runs the serve steps instead of tracking balls.
        /// </summary>
        bool m_bIsServe;
        /// <summary>
        /// Makes sure the "lastball" sample plays once per Reset.
        /// </summary>
        bool m_bPlayedLastBallSample;
        int m_iScoreLimit;
        bool m_bPowerUpsOn;

        AI_DIFFICULTY m_eAiDifficulty;

        public override void init()
        {
            // Asset paths are relative to the content root. All six textures load before any
            // drawing.
            m_BckgTexture = Game1.GetApp().Content.Load<Texture2D>("Gfx/testbckg2");
            m_BatTexture = Game1.GetApp().Content.Load<Texture2D>("Gfx/bat8");
            m_BallTexture = Game1.GetApp().Content.Load<Texture2D>("Gfx/Whiteball");
            m_PowerUpTexture = Game1.GetApp().Content.Load<Texture2D>("Gfx/PowerUps");
            m_White = Game1.GetApp().Content.Load<Texture2D>("Gfx/White");
            m_Lighting = Game1.GetApp().Content.Load<Texture2D>("Gfx/Lighting");

            m_aiPlayerScores = new int[2];
            m_aCollisionLines = new CollisionLine[32];
            m_aControllerState = new GamePadState[2];

            m_OldKeyboardState = new KeyboardState();
            m_NewKeyboardState = new KeyboardState();
            m_aCollisionShapes = new CollisionShape2[32];
            // Each shape gets its own four-corner array. The bounds start inverted via FLT_MAX,
            // although AddPtToColShape rewrites them each frame.
            for (int i = 0; i < 32; i++)
            {
                m_aCollisionShapes[i].xPts2 = new Vector2[4];
                m_aCollisionShapes[i].Min = new Vector2(FLT_MAX, FLT_MAX);
                m_aCollisionShapes[i].Max = new Vector2(-FLT_MAX, -FLT_MAX);
            }

            m_bGameOver = false;
            m_bPaused = false;
            m_iPausePlayerIndex = 0;

            // Default owner of the pause menu until EnterPause records who paused.
            m_PausePlayerActual = Game1.GetApp().GetPlayerOneIndex();

            theBalls = new Ball[Ball.MAX_BALLS];
            theBats = new Bat[2];
            m_iNumBalls = Ball.MAX_BALLS;

            m_aiPlayerScores[0] = 0;
            m_aiPlayerScores[1] = 0;

            m_bGameOver = false;
            m_bPaused = false;
            // Holds the match until the Start or Space press that began it is released, so that
            // press cannot pause the game on the first frame.
            m_bWaitForKeyRelease = true;

            // Bat 0 is human with at least one player, and bat 1 only with two. With zero players
            // both bats are AI.
            theBats[0].bHumanControled = (m_iNumPlayers > 0);
            // The left bat is centred at 5% of the width and half the height, for example (64,
            // 360) on 1280x720.
            theBats[0].xCenter.X = 0.05f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            theBats[0].xCenter.Y = 0.5f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
            theBats[0].xPrevCenter = theBats[0].xCenter;
            theBats[0].fAngle = 0.0f;
            // The previous corners are seeded to the centre. UpdateBall overwrites them with the
            // real corners on its first pass.
            theBats[0].xPrevTL = theBats[0].xCenter;
            theBats[0].xPrevTR = theBats[0].xCenter;
            theBats[0].xPrevBR = theBats[0].xCenter;
            theBats[0].xPrevBL = theBats[0].xCenter;
            theBats[0].fPrevAngle = 0.0f;
            // PWRUP_MAX serves as "no power-up" throughout: timers skip it and every effect checks
            // for a specific type.
            theBats[0].m_ePowerUp = POWER_UP_TYPE.PWRUP_MAX;
            theBats[0].m_fPowerUpTimer = 0.0f;
            theBats[0].m_iHitsDuringPowerUp = 0;
            // Large, so the first Longer Bat hit always passes BatHitBall's one-second gap.
            theBats[0].m_fTimeSinceLastIncrementedHitsDuringPowerUp = 9999.0f;
            theBats[0].fUpDnAI = 0.0f;
            theBats[0].bFineCtrlAI = false;
            theBats[0].fRotLerpAI = 0.0f;
            theBats[0].fPrevUpDnAI = 0.0f;
            theBats[0].fPrevRotLerpAI = 0.0f;
            theBats[0].xAiDest = Vector2.Zero;
            theBats[0].m_eAmIInvertedState = AI_INVERT_STATE.AIIS_NOT_INVERTED;
            theBats[0].m_fAiInvertTimer = 0.0f;
            theBats[0].m_bChooseTop = false;
            theBats[0].m_fCurrError = 0.0f;
            theBats[0].m_fErrorTimer = 0.0f;

            theBats[1].bHumanControled = (m_iNumPlayers > 1);
            // The right bat mirrors the left at 95% of the width, for example x = 1216 on a
            // 1280-wide screen.
            theBats[1].xCenter.X = 0.95f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            theBats[1].xCenter.Y = 0.5f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
            theBats[1].xPrevCenter = theBats[1].xCenter;
            theBats[1].fAngle = 0.0f;
            theBats[1].xPrevTL = theBats[1].xCenter;
            theBats[1].xPrevTR = theBats[1].xCenter;
            theBats[1].xPrevBR = theBats[1].xCenter;
            theBats[1].xPrevBL = theBats[1].xCenter;
            theBats[1].fPrevAngle = 0.0f;
            theBats[1].m_ePowerUp = POWER_UP_TYPE.PWRUP_MAX;
            theBats[1].m_fPowerUpTimer = 0.0f;
            theBats[1].m_iHitsDuringPowerUp = 0;
            theBats[1].m_fTimeSinceLastIncrementedHitsDuringPowerUp = 9999.0f;
            theBats[1].fUpDnAI = 0.0f;
            theBats[1].bFineCtrlAI = false;
            theBats[1].fRotLerpAI = 0.0f;
            theBats[1].fPrevUpDnAI = 0.0f;
            theBats[1].fPrevRotLerpAI = 0.0f;
            theBats[1].xAiDest = Vector2.Zero;
            theBats[1].m_eAmIInvertedState = AI_INVERT_STATE.AIIS_NOT_INVERTED;
            theBats[1].m_fAiInvertTimer = 0.0f;
            theBats[1].m_bChooseTop = false;
            theBats[1].m_fCurrError = 0.0f;
            theBats[1].m_fErrorTimer = 0.0f;

            // Bats are 2% of the width by 12% of the height, for example 25.6 x 86.4 px on
            // 1280x720. Both bats share the size.
            theBats[0].xDim.X = 0.02f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            theBats[0].xDim.Y = 0.12f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
            theBats[1].xDim = theBats[0].xDim;

            m_PowerUps = new List<BasePowerUp>();
            m_PowerUpText = new List<PowerUpText>();
            // The clock seed gives a different serve and AI sequence each match.
            m_Rand = new Random((int)DateTime.Now.Ticks);
            m_iInitX = m_Rand.Next(0, 1);
            m_PauseMenu = new Menu_system();
            m_PauseMenu.SetPauseMenu();

            // Reset needs m_Rand, theBalls and theBats to exist, so it runs after they are
            // created. It places every ball at the centre with a random direction.
            Reset();
            m_fGameOverTimer = 0.0f;
            m_fPowerUpDelayTimer = DEFAULT_POWER_UP_TIME;

            // The timer starts at 4 s and the previous count at 4. The first frame truncates to 3
            // and plays "Three"; 2, 1 and "Go" follow a second apart, and play starts once the
            // timer drops below zero.
            m_fCountdownTimer = 4.0f;
            m_iPrevCountdown = 4;
            m_bCountdown = true;

            m_fTimeSinceLastMissSoundLHS = 999.0f;
            m_fTimeSinceLastMissSoundRHS = 999.0f;
            m_fTimeSinceLastHitSoundLHS = 999.0f;
            m_fTimeSinceLastHitSoundRHS = 999.0f;
            m_fTimeSinceLastWallSound = 999.0f;
            m_afControllerVibrateTimers = new float[2];
            m_afControllerVibrateTimers[0] = 0.0f;
            m_afControllerVibrateTimers[1] = 0.0f;
            m_abVibrationOn = new bool[2];
            m_abVibrationOn[0] = false;
            m_abVibrationOn[1] = false;
            m_bWantControllerOne = false;
            m_bWantControllerTwo = false;
            m_bPleaseReconnectPlayerOne = false;
            m_bPleaseReconnectPlayerTwo = false;

            // Records which pads were present at the start. Only those trigger the reconnect pause
            // in update, so a one-player game never waits for a second pad.
            if (0 < m_iNumPlayers)
            {
                GamePadState one_state = GamePad.GetState(Game1.GetApp().GetPlayerOneIndex());
                if (one_state.IsConnected)
                    m_bWantControllerOne = true;

                if (1 < m_iNumPlayers)
                {
                    GamePadState two_state = GamePad.GetState(Game1.GetApp().GetPlayerTwoIndex());
                    if (two_state.IsConnected)
                        m_bWantControllerTwo = true;
                }
            }
        }

        public override void shutdown()
        {
        }

        public override void update(GameTime gameTime)
        {
            // Input is sampled once per frame. Every later query in this frame, AI and pause
            // checks included, reads these states.
            m_NewKeyboardState = Keyboard.GetState();
            m_aControllerState[0] = GamePad.GetState(Game1.GetApp().GetPlayerOneIndex());
            m_aControllerState[1] = GamePad.GetState(Game1.GetApp().GetPlayerTwoIndex());

            // After game over, nothing moves or reacts to input. After 3 s the FSM switches to the
            // title state, and the return runs on every game-over frame.
            if (m_bGameOver)
            {
                m_fGameOverTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fGameOverTimer >= 3.0f)
                {
                    Game1.GetApp().GetFSM().setState(Game1.GetApp().GetFSM().TitleState);
                }

                return;
            }


            // The sound cooldowns advance before the wait and pause returns, so they keep counting
            // while the game is halted.
            m_fTimeSinceLastMissSoundLHS += (float)gameTime.ElapsedGameTime.TotalSeconds;
            m_fTimeSinceLastMissSoundRHS += (float)gameTime.ElapsedGameTime.TotalSeconds;
            m_fTimeSinceLastHitSoundLHS += (float)gameTime.ElapsedGameTime.TotalSeconds;
            m_fTimeSinceLastHitSoundRHS += (float)gameTime.ElapsedGameTime.TotalSeconds;
            m_fTimeSinceLastWallSound += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Nothing else runs while a key is still held, not even the countdown.
            if (m_bWaitForKeyRelease)
            {
                WaitForKeyRelease();
                return;
            }

            // The pause branch stops rumble every frame. It clears at most one reconnect flag, or
            // unpauses on Start from the pausing pad, then lets the pause menu read its
            // controller.
            if (m_bPaused)
            {
                StopVibration(0);
                StopVibration(1);

                if (m_bPleaseReconnectPlayerOne && m_aControllerState[0].IsConnected)
                {
                    m_bPleaseReconnectPlayerOne = false;
                }
                else if (m_bPleaseReconnectPlayerTwo && m_aControllerState[1].IsConnected)
                {
                    m_bPleaseReconnectPlayerTwo = false;
                }
                else if (m_aControllerState[m_iPausePlayerIndex].IsConnected
                    && m_aControllerState[m_iPausePlayerIndex].IsButtonDown(Buttons.Start))
                {
                    Unpause();
                }

                m_PauseMenu.updateSpecificController(m_PausePlayerActual);

                return;
            }

            // Opening the system guide or losing a wanted pad pauses the game. There is no return,
            // so the rest of this frame still runs once before the pause branch takes over.
            if (Guide.IsVisible)
                EnterPause(0);
            else if (m_bWantControllerOne && !m_aControllerState[0].IsConnected)
            {
                m_bPleaseReconnectPlayerOne = true;
                EnterPause(0);
            }
            else if (m_bWantControllerTwo && !m_aControllerState[1].IsConnected)
            {
                m_bPleaseReconnectPlayerTwo = true;
                EnterPause(1);
            }

            // During the countdown the AI makes no new decisions and the balls do not move, but
            // bats still respond to input. A human can position the bat before "Go".
            if (!m_bCountdown)
            {
                UpdateAI(gameTime);
            }

            // UpdatePlayers must run before UpdateBall, because the ball pass takes each bat's
            // velocity from this frame's move (xCenter minus xPrevCenter).
            UpdatePlayers(gameTime);

            if (!m_bCountdown)
            {
                UpdateBall(gameTime);
                UpdatePowerUps(gameTime);
                UpdatePowerUpText(gameTime);
            }


            // The pause check comes after the simulation, so a Start or Space press still lets
            // this frame finish.
            CheckForPause();
            m_OldKeyboardState = m_NewKeyboardState;


            // The countdown ends on the frame its timer drops below zero, and that frame returns
            // before any voice sample.
            if (m_bCountdown)
            {
                m_fCountdownTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (m_fCountdownTimer < 0.0f)
                {
                    m_bCountdown = false;
                    return;
                }

                // Truncation maps each second of the timer to one digit, for example 2.7 to 2 and
                // 0.4 to 0, which plays "Go".
                int iCtdwn = (int)m_fCountdownTimer;
                if (iCtdwn != m_iPrevCountdown)
                {
                    switch (iCtdwn)
                    {
                        case 3:
                            Game1.GetApp().PlaySound("Three");
                            break;

                        case 2:
                            Game1.GetApp().PlaySound("Two");
                            break;

                        case 1:
                            Game1.GetApp().PlaySound("One");
                            break;

                        case 0:
                            Game1.GetApp().PlaySound("Go");
                            break;
                    }


                }
                m_iPrevCountdown = iCtdwn;
            }
        }

        /// <summary>
        /// Immediate sort mode draws in call order, so the order here sets the layering:
        /// background, shadows, objects, score, then the countdown, game-over and pause overlays.
        /// Several helpers end and restart the batch, and the final End closes whichever batch the
        /// last helper opened.
        /// </summary>
        public override void render(GameTime gameTime)
        {
            Game1.GetApp().GetSpriteBatch().Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            DrawBackground();
            DrawPlayerShadows();
            DrawPowerShadows();
            DrawBallShadows();
            DrawPlayers();
            DrawBall();
            DrawPowerUps();
            DrawPowerUpText();
            DrawScore();
            if (m_bCountdown)
            {
                DrawCountdown();
            }
            if (m_bGameOver)
            {
                DrawGameOver();
            }
            if (m_bPaused)
            {
                DrawPauseScreen(gameTime);
            }
            Game1.GetApp().GetSpriteBatch().End();
        }

        /// <summary>
        /// Moves both bats from human or AI input. The opponent's power-up can change the input:
        /// Inversion flips movement and tilt, and Slow halves the speed. The bat is then clamped on
        /// screen using its current height.
        /// </summary>
        private void UpdatePlayers(GameTime gameTime)
        {
            float fElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 0; i < 2; i++)
            {
                // Rumble started by BatHitBall runs for 0.25 s; the pad is told to stop once its
                // timer hits zero.
                m_afControllerVibrateTimers[i] -= fElapsedTime;
                if (m_afControllerVibrateTimers[i] <= 0.0f)
                {
                    m_afControllerVibrateTimers[i] = 0.0f;
                    if (m_abVibrationOn[i])
                        StopVibration(i);
                }

                // Advances the delay clock that IamInverted uses to lag the AI's reaction to
                // Inversion.
                theBats[i].m_fAiInvertTimer += fElapsedTime;
            }

            float fScaleFactor = 1.0f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            for (int i = 0; i < 2; i++)
            {
                // Saves this frame's start position. UpdateBall takes the bat's per-frame velocity
                // from the difference.
                theBats[i].xPrevCenter = theBats[i].xCenter;

                theBats[i].m_fTimeSinceLastIncrementedHitsDuringPowerUp += fElapsedTime;

                float fUpDn = GetPlayerInputUpDn(i);
                // Effects are read from theBats[1 - i], the opponent, because Inversion and Slow
                // are collected to hinder the other player.
                if (POWER_UP_TYPE.PWRUP_INVERSION == theBats[1 - i].m_ePowerUp)
                    fUpDn = -fUpDn;

                float fScalar = 1.0f;
                if (POWER_UP_TYPE.PWRUP_SLOW == theBats[1 - i].m_ePowerUp)
                    fScalar = 0.5f;

                // Full input moves one viewport height per second, for example 720 * (1/60) = 12
                // px per frame at 60 fps. The subtraction makes positive input move up the screen,
                // where Y decreases.
                theBats[i].xCenter.Y -= fScalar * fUpDn * fElapsedTime * fScaleFactor;

                // Full tilt input gives 45 degrees, or about 15 degrees with fine control
                // (x0.333). Inversion negates the range, which reverses the tilt.
                float fAngleRange = (float)Math.PI / 4.0f;

                if (POWER_UP_TYPE.PWRUP_INVERSION == theBats[1 - i].m_ePowerUp)
                    fAngleRange = -fAngleRange;

                if (GetPlayerInputFineControl(i))
                {
                    fAngleRange *= 0.333f;
                }

                float fRotLerp = GetPlayerInputRotationLerp(i);

                theBats[i].fAngle = fRotLerp * fAngleRange;

                float fHeight = theBats[i].xDim.Y;

                // Longer Bat gives 1.5x height, for example 86.4 to 129.6 px. The same rule is
                // applied in UpdateBall and in drawing, so the clamp matches the collision and
                // sprite sizes.
                if (theBats[i].m_ePowerUp == POWER_UP_TYPE.PWRUP_LONGER_BAT)
                    fHeight *= 1.5f;

                if (theBats[i].xCenter.Y - 0.5f * fHeight < 0.0f)
                {
                    theBats[i].xCenter.Y = 0.5f * fHeight;
                }
                else if (theBats[i].xCenter.Y + 0.5f * fHeight > 1.0f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height)
                {
                    theBats[i].xCenter.Y = 1.0f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height - 0.5f * fHeight;
                }
            }

            // Stores this frame's AI outputs. The input getters average the current and previous
            // values, which smooths AI movement over two frames.
            for (int i = 0; i < 2; i++)
            {
                theBats[i].fPrevUpDnAI = theBats[i].fUpDnAI;
                theBats[i].fPrevRotLerpAI = theBats[i].fRotLerpAI;
            }
        }

        /// <summary>
        /// Standard 2D rotation. The copy in xVec2 keeps the original X for the Y line. For
        /// example, (1, 0) rotated by pi/2 gives (0, 1), which is downward on screen since Y grows
        /// down.
        /// </summary>
        private Vector2 RotateVectorAboutOrigin(Vector2 xVec, float fAngle)
        {
            float fCosAngle = (float)Math.Cos(fAngle);
            float fSinAngle = (float)Math.Sin(fAngle);

            Vector2 xVec2 = xVec;
            xVec.X = xVec2.X * fCosAngle - xVec2.Y * fSinAngle;
            xVec.Y = xVec2.X * fSinAngle + xVec2.Y * fCosAngle;

            return xVec;
        }

        private void UpdateBall(GameTime gameTime)
        {
            // The trackers start beyond any candidate: the left bat's at the full width and the
            // right bat's at 0. The first ball that qualifies always replaces them.
            m_ClosestBallLeft.X = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
            m_ClosestBallRight.X = 0.0f;
            m_bIsBallComingLeft = false;
            m_bIsBallComingRight = false;

            float fElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            int iNumShapes = 0;
            int iNumLines = 0;
            // Create shapes of bats.
            for (int i = 0; i < 2; i++)
            {
                Bat xBat = theBats[i];

                // This is the bat's move this frame in pixels per frame, not per second. It feeds
                // the ball deflection and the push-out in the shape test.
                Vector2 xBatVel = xBat.xCenter - xBat.xPrevCenter;

                float fHeight = theBats[i].xDim.Y;

                if (theBats[i].m_ePowerUp == POWER_UP_TYPE.PWRUP_LONGER_BAT)
                    fHeight *= 1.5f;

                // Corners are built around the origin as TL(-w/2, -h/2), TR, BR, BL, then rotated
                // by the bat's angle and moved to its centre. For example, w = 25.6 and h = 86.4
                // give TL = (-12.8, -43.2) before rotation.
                Vector2 xTopLeft = Vector2.Zero;
                xTopLeft.X -= 0.5f * theBats[i].xDim.X;
                xTopLeft.Y -= 0.5f * fHeight;
                Vector2 xTopRight = xTopLeft;
                xTopRight.X += theBats[i].xDim.X;
                Vector2 xBottomRight = xTopRight;
                xBottomRight.Y += fHeight;
                Vector2 xBottomLeft = xBottomRight;
                xBottomLeft.X -= theBats[i].xDim.X;

                xTopLeft = RotateVectorAboutOrigin(xTopLeft, xBat.fAngle);
                xTopRight = RotateVectorAboutOrigin(xTopRight, xBat.fAngle);
                xBottomRight = RotateVectorAboutOrigin(xBottomRight, xBat.fAngle);
                xBottomLeft = RotateVectorAboutOrigin(xBottomLeft, xBat.fAngle);
                xTopLeft += xBat.xCenter;
                xTopRight += xBat.xCenter;
                xBottomRight += xBat.xCenter;
                xBottomLeft += xBat.xCenter;

                // The edges run TL to TR to BR to BL. For an unrotated bat the normal (dir.Y,
                // -dir.X) used in the line sweep points outward: the top edge gives (0, -1), which
                // is up.
                m_aCollisionLines[iNumLines].xStart = xTopLeft;
                m_aCollisionLines[iNumLines].xEnd = xTopRight;
                m_aCollisionLines[iNumLines].xVel = xBatVel;
                iNumLines++;
                m_aCollisionLines[iNumLines].xStart = xTopRight;
                m_aCollisionLines[iNumLines].xEnd = xBottomRight;
                m_aCollisionLines[iNumLines].xVel = xBatVel;
                iNumLines++;
                m_aCollisionLines[iNumLines].xStart = xBottomRight;
                m_aCollisionLines[iNumLines].xEnd = xBottomLeft;
                m_aCollisionLines[iNumLines].xVel = xBatVel;
                iNumLines++;
                m_aCollisionLines[iNumLines].xStart = xBottomLeft;
                m_aCollisionLines[iNumLines].xEnd = xTopLeft;
                m_aCollisionLines[iNumLines].xVel = xBatVel;
                iNumLines++;

                // AddPtToColShape also grows the shape's bounding box, which IsPointInside uses as
                // a quick reject.
                AddPtToColShape(iNumShapes, 0, xTopLeft);
                AddPtToColShape(iNumShapes, 1, xTopRight);
                AddPtToColShape(iNumShapes, 2, xBottomRight);
                AddPtToColShape(iNumShapes, 3, xBottomLeft);
                m_aCollisionShapes[iNumShapes].Nml = Vector2.Zero;
                m_aCollisionShapes[iNumShapes].xVel = xBatVel;
                iNumShapes++;

                theBats[i].xPrevTL = xTopLeft;
                theBats[i].xPrevTR = xTopRight;
                theBats[i].xPrevBR = xBottomRight;
                theBats[i].xPrevBL = xBottomLeft;
                theBats[i].fPrevAngle = xBat.fAngle;
            }

            // The corners are reordered so the shape's edge normals point outward, which the
            // push-out step relies on.
            for (int shape = 0; shape < iNumShapes; shape++)
                MakeCollisionShapeClockwise(shape);

            for (int i = 0; i < m_iNumBalls; i++)
            {
                Vector2 xPos = theBalls[i].xCenter;
                // The target position uses speed plus the temporary boost. The boost then decays
                // by 750 px/s, so the decay first affects the next frame.
                Vector2 xProspectivePos = theBalls[i].xCenter + fElapsedTime * theBalls[i].xVelocity * (theBalls[i].fBallSpeed + theBalls[i].fTempBoost);

                // Apply temp boost, if any
                if (theBalls[i].fTempBoost > 0.0f)
                {
                    theBalls[i].fTempBoost -= 750.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (theBalls[i].fTempBoost < 0.0f)
                    {
                        theBalls[i].fTempBoost = 0.0f;
                    }
                }

                #region Impossiball Path Modifier
                // Impossiball bends the velocity sideways using two waves of time since
                // collection: cos(31.5 t) plus sin(r t), where r is 10 to 50, scaled by 0.001 of
                // the height (0.72 on 720). It then scales the length to between 1 and 1 + r2,
                // which also multiplies the effective speed. If both bats hold it, bat 0's values
                // are used.
                if (IsImpossiballActive())
                {
                    float fPowerUpTimer = 0.0f;
                    float fRand = 20.0f;
                    float fRand2 = 0.3f;
                    if (theBats[0].m_ePowerUp == POWER_UP_TYPE.PWRUP_IMPOSSIBALL)
                    {
                        fPowerUpTimer = DEFAULT_POWER_UP_TIME - theBats[0].m_fPowerUpTimer;
                        fRand = theBats[0].m_fImpossiballRand;
                        fRand2 = theBats[0].m_fImpossiballRand2;
                    }
                    else
                    {
                        fPowerUpTimer = DEFAULT_POWER_UP_TIME - theBats[1].m_fPowerUpTimer;
                        fRand = theBats[1].m_fImpossiballRand;
                        fRand2 = theBats[1].m_fImpossiballRand2;
                    }

                    Vector2 xVelNorm = theBalls[i].xVelocity;
                    xVelNorm.Normalize();

                    Vector2 xPerpVelNorm = new Vector2();
                    xPerpVelNorm.X = -xVelNorm.Y;
                    xPerpVelNorm.Y = xVelNorm.X;

                    float fScale = 0.001f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

                    float fSin1 = 0.6f * (float)Math.Cos(31.5f * fPowerUpTimer);
                    float fSin2 = 0.6f * (float)Math.Sin(fRand * fPowerUpTimer);
                    float fScale2 = fScale * (fSin1 + fSin2);

                    theBalls[i].xVelocity += 0.75f * xPerpVelNorm * fScale2;

                    theBalls[i].xVelocity.Normalize();

                    // The velocity is left longer than unit, so on the next frame the position
                    // step multiplies speed by up to 1 + r2. For example, r2 = 0.5 with cos = 1
                    // gives 1.5x.
                    theBalls[i].xVelocity = theBalls[i].xVelocity * (1.0f + fRand2 * Math.Abs((float)Math.Cos(5.0f * fPowerUpTimer)));
                }
                #endregion
                #region Collision with side walls
                // test for collision with side walls
                if (xProspectivePos.Y - theBalls[i].fRadius < 0.0f)
                {
                    xProspectivePos.Y = theBalls[i].fRadius;
                    theBalls[i].xVelocity.Y = -theBalls[i].xVelocity.Y;

                    theBalls[i].fBallSpeed *= 1.02f;

                    if (Math.Abs(theBalls[i].xVelocity.X) < 0.1f)
                    {
                        theBalls[i].xVelocity.X += Math.Sign(theBalls[i].xVelocity.X) * 0.1f;
                        theBalls[i].xVelocity.Normalize();
                    }

                    // One shared 0.05 s cooldown stops many balls hitting walls on the same frame
                    // from stacking the sample.
                    if (m_fTimeSinceLastWallSound > 0.05f)
                    {
                        Game1.GetApp().PlaySound("wall");
                        m_fTimeSinceLastWallSound = 0.0f;
                    }
                }
                else if (xProspectivePos.Y + theBalls[i].fRadius > 1.0f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height)
                {
                    xProspectivePos.Y = 1.0f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height - theBalls[i].fRadius;
                    theBalls[i].xVelocity.Y = -theBalls[i].xVelocity.Y;

                    theBalls[i].fBallSpeed *= 1.02f;

                    if (m_fTimeSinceLastWallSound > 0.05f)
                    {
                        Game1.GetApp().PlaySound("wall");
                        m_fTimeSinceLastWallSound = 0.0f;
                    }


                    if (Math.Abs(theBalls[i].xVelocity.X) < 0.1f)
                    {
                        theBalls[i].xVelocity.X += Math.Sign(theBalls[i].xVelocity.X) * 0.1f;
                        theBalls[i].xVelocity.Normalize();
                    }
                }
                #endregion
                #region World Collision against lines
                // test against lines
                Vector2 xLineNml = Vector2.Zero;
                Vector2 xLineVel = Vector2.Zero;
                float fVelScalar = 0.0f;
                float fMinT = 999.0f;
                for (int iter = 0; iter < iNumLines; iter++)
                {
                    float fT = 0.0f;
                    Vector2 xIntersectPt = new Vector2();

                    Vector2 xDir = m_aCollisionLines[iter].xEnd - m_aCollisionLines[iter].xStart;
                    Vector2 xNml = xDir;
                    xNml.Normalize();
                    Vector2 xNormal = new Vector2();
                    xNormal.X = xNml.Y;
                    xNormal.Y = -xNml.X;

                    float fDot = Vector2.Dot(xNormal, theBalls[i].xVelocity);

                    if (fDot < 0.0f)
                    {
                        Vector2 xStart = m_aCollisionLines[iter].xStart;
                        Vector2 xEnd = m_aCollisionLines[iter].xEnd;
                        xStart += theBalls[i].fRadius * xNormal;
                        xEnd += theBalls[i].fRadius * xNormal;

                        // fT is the fraction along the ball's path (segment B). For example, 0.5
                        // means contact halfway between xPos and xProspectivePos.
                        if (IntersectLines2D(xStart, xEnd, xPos, xProspectivePos, ref fT, ref xIntersectPt))
                        {
                            if (fT < fMinT)
                            {
                                fMinT = fT;
                                xLineNml = xNormal;
                                xLineVel = m_aCollisionLines[iter].xVel;
                                fVelScalar = xLineVel.Length();
                                xLineVel.Normalize();
                            }
                        }
                    }
                }

                // On a hit, the ball moves to the contact point and the normal is tilted by a
                // quarter of the direction from the nearer bat's centre. Hits near a bat's ends
                // therefore leave more steeply.
                if (fMinT <= 1.0f)
                {
                    xProspectivePos = xPos + fMinT * (xProspectivePos - xPos);

                    Vector2 xCenterOfPlay;
                    if (xProspectivePos.X < Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width / 2)
                        xCenterOfPlay = theBats[0].xCenter;
                    else
                        xCenterOfPlay = theBats[1].xCenter;

                    Vector2 xDirToTarget = xProspectivePos - xCenterOfPlay;
                    xDirToTarget.Normalize();

                    Vector2 xUntiltedNml = xLineNml;
                    xLineNml += 0.25f * xDirToTarget;
                    xLineNml.Normalize();

                    // Reflection v - 2n(n.v). If the result still points into the bat or along it
                    // (dot at most 0.1), half the untilted normal is added so the ball leaves.
                    theBalls[i].xVelocity = theBalls[i].xVelocity - 2.0f * xLineNml * Vector2.Dot(xLineNml, theBalls[i].xVelocity);
                    theBalls[i].xVelocity.Normalize();

                    float fDot = Vector2.Dot(theBalls[i].xVelocity, xLineNml);
                    if (fDot <= 0.1f)
                    {
                        theBalls[i].xVelocity += 0.5f * xUntiltedNml;
                        theBalls[i].xVelocity.Normalize();
                    }

                    // A moving bat drags the ball's direction toward its own motion and adds 0.2
                    // times its per-frame move to the ball's speed. For example, a 12 px move adds
                    // 2.4 px/s.
                    if (fVelScalar > 0.0f)
                    {
                        theBalls[i].xVelocity += xLineVel;
                        theBalls[i].xVelocity.Normalize();

                        theBalls[i].fBallSpeed += 0.2f * fVelScalar;
                    }

                    // Keeps at least 0.2 of horizontal motion before normalising; an X of exactly
                    // 0 stays 0. Every bat hit also raises speed by 2%.
                    if (Math.Abs(theBalls[i].xVelocity.X) < 0.2f)
                    {
                        theBalls[i].xVelocity.X = Math.Sign(theBalls[i].xVelocity.X) * 0.2f;
                        theBalls[i].xVelocity.Normalize();
                    }
                    theBalls[i].fBallSpeed *= 1.02f;

                    BatHitBall(i, xProspectivePos);
                }
                #endregion
                #region World Collision Against Bats
                // test against bat collision shapes
                for (int shape = 0; shape < iNumShapes; shape++)
                {
                    if (IsPointInside(xProspectivePos, m_aCollisionShapes[shape]))
                    {
                        Vector2 xStartPt = theBalls[i].xPrevPos + m_aCollisionShapes[shape].xVel;
                        // The stepping loop runs only when the bat moved. With zero velocity the
                        // start point would never change and the loop would not end.
                        if (0.0f != m_aCollisionShapes[shape].xVel.LengthSquared())
                        {
                            while (IsPointInside(xStartPt, m_aCollisionShapes[shape]))
                            {
                                xStartPt += m_aCollisionShapes[shape].xVel;
                            }
                        }

                        theBalls[i].xCenter = xStartPt;

                        Vector2 xNormal = Vector2.Zero;
                        // The edge that the path from the backed-out start to the target crosses
                        // gives the normal. With the reordered corners, (-dY, dX) points out of
                        // the quad; for example, edge BL to BR of an unrotated bat gives (0, 1),
                        // which is down.
                        for (int pts = 0; pts < 4; pts++)
                        {
                            Vector2 xPt0 = m_aCollisionShapes[shape].xPts2[pts];
                            Vector2 xPt1 = m_aCollisionShapes[shape].xPts2[(pts + 1) % 4];
                            float fT = 0.0f;
                            Vector2 xIntersectPt = new Vector2();

                            if (IntersectLines2D(xPt0, xPt1, xStartPt, xProspectivePos, ref fT, ref xIntersectPt))
                            {
                                Vector2 xDirVec = xPt1 - xPt0;
                                xNormal.X = -xDirVec.Y;
                                xNormal.Y = xDirVec.X;
                                xNormal.Normalize();
                                break;
                            }
                        }

                        // When no edge is crossed, this shape is skipped with the target position
                        // unchanged. The push-out loop below would not end with a zero normal.
                        if (0.0f == xNormal.X && 0.0f == xNormal.Y)
                            continue;

                        // Steps out by one ball diameter at a time until the point leaves the
                        // quad.
                        while (IsPointInside(xProspectivePos, m_aCollisionShapes[shape]))
                        {
                            xProspectivePos += 2.0f * theBalls[i].fRadius * xNormal;
                        }

                        Vector2 xCenterOfPlay;
                        if (xProspectivePos.X < Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width / 2)
                            xCenterOfPlay = theBats[0].xCenter;
                        else
                            xCenterOfPlay = theBats[1].xCenter;

                        Vector2 xDirToTarget = xProspectivePos - xCenterOfPlay;
                        xDirToTarget.Normalize();

                        xNormal += 0.25f * xDirToTarget;

                        xNormal.Normalize();

                        // Reflects off the tilted normal, adds twice the normal to push the ball
                        // away, then normalises.
                        theBalls[i].xVelocity = theBalls[i].xVelocity - 2.0f * xNormal * Vector2.Dot(xNormal, theBalls[i].xVelocity);
                        theBalls[i].xVelocity += 2.0f * xNormal;

                        float fXVel = m_aCollisionShapes[shape].xVel.Length();
                        // The bat's speed in px/s. If the ball is slower, the difference becomes a
                        // temporary boost so the ball outruns the bat. For example, a 12 px move
                        // at 1/60 s gives 720 px/s; a 288 px/s ball raised 2% to 293.76 gets a
                        // boost of 426.24, which decays by 750 px/s.
                        float fNeedSpeed = fXVel / (float)gameTime.ElapsedGameTime.TotalSeconds;

                        theBalls[i].xVelocity.Normalize();
                        theBalls[i].fBallSpeed *= 1.02f;

                        if (theBalls[i].fBallSpeed < fNeedSpeed)
                        {
                            theBalls[i].fTempBoost = fNeedSpeed - theBalls[i].fBallSpeed;
                        }

                        BatHitBall(i, xProspectivePos);
                    }
                }
                #endregion
                // Commits the move. After a shape push-out, the stored previous position is the
                // backed-out start point.
                theBalls[i].xPrevPos = theBalls[i].xCenter;
                theBalls[i].xCenter = xProspectivePos;

                // test for point(s) scored
                if (xProspectivePos.X - theBalls[i].fRadius < 0.0f)
                {
                    PointScored(i, 1);
                }
                else if (xProspectivePos.X + theBalls[i].fRadius > 1.0f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width)
                {
                    PointScored(i, 0);
                }

                // Only balls in front of a bat (beyond 5% of the width from its wall) and moving
                // toward it count, and the one with the smallest gap in X is kept. The AI reads
                // this on the next frame.
                int iBatClosenessThreshold = (int)(0.05f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width);
                if (xProspectivePos.X > iBatClosenessThreshold && xProspectivePos.X < m_ClosestBallLeft.X && theBalls[i].xVelocity.X < 0.0f)
                {
                    m_bIsBallComingLeft = true;
                    m_ClosestBallLeft = xProspectivePos;
                    m_ClosestBallVelLeft = theBalls[i].xVelocity;
                }

                if (xProspectivePos.X < Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width - iBatClosenessThreshold && xProspectivePos.X > m_ClosestBallRight.X && theBalls[i].xVelocity.X > 0.0f)
                {
                    m_bIsBallComingRight = true;
                    m_ClosestBallRight = xProspectivePos;
                    m_ClosestBallVelRight = theBalls[i].xVelocity;
                }
            }

            // Pickups are checked after every ball has moved, using the final positions.
            CheckPowerUps();

            // With one ball left, the sample plays once it reaches the middle third. For example,
            // on 1280 width that is x from 426 to 852.
            if (!m_bPlayedLastBallSample && 1 == m_iNumBalls)
            {
                int iBallXThreshold = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width / 3;
                if ((int)theBalls[0].xCenter.X >= iBallXThreshold && (int)theBalls[0].xCenter.X <= 2 * iBallXThreshold)
                {
                    Game1.GetApp().PlaySound("lastball");
                    m_bPlayedLastBallSample = true;
                }
            }
        }

        /// <summary>
        /// A bounding-box reject comes first, then an even-odd ray cast toward +X. Each edge whose
        /// Y range holds the point and whose crossing lies at or right of it flips the result.
        /// Horizontal edges are skipped, and the half-open Y range stops a shared vertex from
        /// counting twice.
        /// </summary>
        private bool IsPointInside(Vector2 xPos, CollisionShape2 xShape)
        {
            if (xPos.X < xShape.Min.X || xPos.X > xShape.Max.X || xPos.Y < xShape.Min.Y || xPos.Y > xShape.Max.Y)
                return false;

            bool bIn = false;
            for (int n = 0; n < 4; n++)
            {
                Vector2 xStart = xShape.xPts2[n];
                Vector2 xEnd = xShape.xPts2[(n + 1) % 4];

                if (xPos.Y > System.Math.Min(xStart.Y, xEnd.Y) && xPos.Y <= System.Math.Max(xStart.Y, xEnd.Y)
                    && xPos.X <= System.Math.Max(xStart.X, xEnd.X) && xStart.Y != xEnd.Y)
                {
                    float fXInters = (xPos.Y - xStart.Y) * (xEnd.X - xStart.X) / (xEnd.Y - xStart.Y) + xStart.X;
                    if (xStart.X == xEnd.X || xPos.X <= fXInters)
                        bIn = !bIn;
                }
            }
            return bIn;
        }

        /// <summary>
        /// Each bat is drawn with its origin at the texture centre, so the rectangle's X and Y
        /// place the centre and the sprite turns about it by fAngle. The right bat is mirrored, and
        /// the batch is restarted with plain Begin afterwards.
        /// </summary>
        private void DrawPlayers()
        {
            Game1.GetApp().GetSpriteBatch().End();
            Game1.GetApp().GetSpriteBatch().Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            for (int i = 0; i < 2; i++)
            {
                Bat xBat = theBats[i];
                float fHeight = xBat.xDim.Y;

                if (xBat.m_ePowerUp == POWER_UP_TYPE.PWRUP_LONGER_BAT)
                    fHeight *= 1.5f;

                Rectangle xTmpRect = new Rectangle((int)xBat.xCenter.X, (int)xBat.xCenter.Y, (int)xBat.xDim.X, (int)fHeight);
                Vector2 xOrgn;
                xOrgn.X = m_BatTexture.Width / 2;
                xOrgn.Y = m_BatTexture.Height / 2;

                if (i == 0)
                    Game1.GetApp().GetSpriteBatch().Draw(m_BatTexture, xTmpRect, null, Color.White, xBat.fAngle, xOrgn, SpriteEffects.None, 0.1f);
                else
                    Game1.GetApp().GetSpriteBatch().Draw(m_BatTexture, xTmpRect, null, Color.White, xBat.fAngle, xOrgn, SpriteEffects.FlipHorizontally, 0.1f);
            }

            Game1.GetApp().GetSpriteBatch().End();
            Game1.GetApp().GetSpriteBatch().Begin();
        }

        /// <summary>
        /// Draws each bat again in 40% black, moved toward the screen centre by SHADOW_DIVIDER with
        /// the same size and tilt. Render calls this before the bats, so the shadow sits
        /// underneath.
        /// </summary>
        private void DrawPlayerShadows()
        {
            Game1.GetApp().GetSpriteBatch().End();

            Game1.GetApp().GetSpriteBatch().Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            Vector2 xCenterOfLight = new Vector2(Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width / 2, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height / 2);
            float fShadowDist = SHADOW_DIVIDER;
            Color xShadowColor = new Color(0.0f, 0.0f, 0.0f, 0.4f);

            for (int i = 0; i < 2; i++)
            {
                Vector2 xCenter = theBats[i].xCenter;
                Vector2 xDir = xCenterOfLight - xCenter;
                xDir /= fShadowDist;
                xCenter += xDir;

                int iXDim = (int)theBats[i].xDim.X;
                float fYDim = theBats[i].xDim.Y;

                if (theBats[i].m_ePowerUp == POWER_UP_TYPE.PWRUP_LONGER_BAT)
                    fYDim *= 1.5f;

                int iYDim = (int)fYDim;

                int iXPos = (int)xCenter.X;
                int iYPos = (int)xCenter.Y;

                Rectangle xTmpRect = new Rectangle(iXPos, iYPos, iXDim, iYDim);
                Vector2 xOrgn;
                xOrgn.X = m_BatTexture.Width / 2;
                xOrgn.Y = m_BatTexture.Height / 2;

                if (i == 0)
                    Game1.GetApp().GetSpriteBatch().Draw(m_BatTexture, xTmpRect, null, xShadowColor, theBats[i].fAngle, xOrgn, SpriteEffects.None, 1.0f);
                else
                    Game1.GetApp().GetSpriteBatch().Draw(m_BatTexture, xTmpRect, null, xShadowColor, theBats[i].fAngle, xOrgn, SpriteEffects.FlipHorizontally, 1.0f);
            }

            Game1.GetApp().GetSpriteBatch().End();
            Game1.GetApp().GetSpriteBatch().Begin();
        }

        private void DrawBall()
        {
            // Under Invisiball, no ball is drawn at all.
            if (IsInvisiballActive())
                return;

            Color xColor1 = new Color(1.0f, 0.5f, 0.4f, 1.0f);
            Color xColor2 = new Color(0.4f, 0.5f, 1.0f, 1.0f);
            for (int i = 0; i < m_iNumBalls; i++)
            {
                Rectangle xTmpRect = new Rectangle((int)(theBalls[i].xCenter.X - theBalls[i].fRadius), (int)(theBalls[i].xCenter.Y - theBalls[i].fRadius),
                    (int)(2.0f * theBalls[i].fRadius), (int)(2.0f * theBalls[i].fRadius));

                // The tint shows who last touched the ball: warm red for bat 0, blue for bat 1,
                // white before any hit.
                Color xTint = Color.White;
                if (theBalls[i].iLastHitBy == 0)
                    xTint = xColor1;
                else if (theBalls[i].iLastHitBy == 1)
                    xTint = xColor2;

                Game1.GetApp().GetSpriteBatch().Draw(m_BallTexture, xTmpRect, null, xTint, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);
            }
        }

        /// <summary>
        /// Scores are drawn at 25% and 75% of the width, 5% down from the top.
        /// </summary>
        private void DrawScore()
        {
            Vector2 rPos = new Vector2(0.25f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, 0.05f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
            string pszST = m_aiPlayerScores[0].ToString();
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), pszST, rPos, Color.White);

            rPos = new Vector2(0.75f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, 0.05f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
            pszST = m_aiPlayerScores[1].ToString();
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), pszST, rPos, Color.White);
        }

        /// <summary>
        /// The text is centred using 1.5x its measured size. A black copy drawn 5 px down and right
        /// first acts as a drop shadow under the yellow text.
        /// </summary>
        private void DrawGameOver()
        {
            string pszST = "GAME OVER";
            const float fScale = 1.5f;
            Vector2 rPos = fScale * Game1.GetApp().DDFont().MeasureString(pszST) / 2.0f;

            Vector2 v = new Vector2(0.5f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, 0.5f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
            v -= rPos;

            v.X += 5.0f;
            v.Y += 5.0f;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), pszST, v, Color.Black, 0.0f, Vector2.Zero, fScale + 0.01f, SpriteEffects.None, 0.1f);
            v.X -= 5.0f;
            v.Y -= 5.0f;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), pszST, v, Color.Yellow, 0.0f, Vector2.Zero, fScale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Shows 3, 2, 1 or "GO!" growing within each second. For example, timer 2.75 gives digit 2
        /// and scale (0.6 + 0.25) * 1.5 = 1.275, rising toward about 2.4 near 2.0. A timer of
        /// exactly 4 clamps to 3.
        /// </summary>
        private void DrawCountdown()
        {
            float fScale = 0.6f;

            int iD = (int)m_fCountdownTimer;
            if (iD > 3)
                iD = 3;

            string pszST = iD.ToString();
            if (0 == iD)
                pszST = "GO!";

            fScale += 1.0f - (m_fCountdownTimer - iD);

            Vector2 rPos = fScale * 1.5f * Game1.GetApp().DDFont().MeasureString(pszST) / 2.0f;

            Vector2 v = new Vector2(0.5f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, 0.65f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
            v -= rPos;

            v.X += 5.0f;
            v.Y += 5.0f;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), pszST, v, Color.Black, 0.0f, Vector2.Zero, fScale * 1.51f, SpriteEffects.None, 0.1f);
            v.X -= 5.0f;
            v.Y -= 5.0f;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), pszST, v, Color.Yellow, 0.0f, Vector2.Zero, fScale * 1.5f, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Starts a new serve: every pool ball returns to the centre with radius 1% of the height,
        /// a random heading and speed 0.4 x height (288 px/s on 720). Slots below index 250 head
        /// left and the rest right.
        /// </summary>
        private void Reset()
        {
            m_bIsServe = true;

            for (int i = 0; i < Ball.MAX_BALLS; i++)
            {
                theBalls[i].xCenter.X = 0.5f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width;
                theBalls[i].xCenter.Y = 0.5f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
                theBalls[i].xPrevPos = theBalls[i].xCenter;
                theBalls[i].fRadius = 0.01f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
                int iSide = (i < 250) ? 0 : 1;

                theBalls[i].xVelocity.X = (iSide == 0) ? -1 : 1;
                // Y is random in [-1, 1) before normalising. For example, (-1, 0.5) becomes about
                // (-0.894, 0.447).
                theBalls[i].xVelocity.Y = (float)(m_Rand.NextDouble() - 0.5) * 2.0f;
                theBalls[i].xVelocity.Normalize();
                theBalls[i].iLastHitBy = -1;
                theBalls[i].fBallSpeed = 0.4f * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
                theBalls[i].fTempBoost = 0.0f;
            }
            m_iNumBalls = Ball.MAX_BALLS;

            m_iInitX = 1 - m_iInitX;

            m_fPowerUpDelayTimer = DEFAULT_POWER_UP_TIME;
            for (int i = 0; i < 2; i++)
            {
                // Each AI restarts its serve sequence, and Invisiball is cleared so the new serve
                // is visible. Other power-ups carry over.
                theBats[i].m_eServeState = AI_SERVE_STATE.AISS_GO_TO_CENTER;
                if (POWER_UP_TYPE.PWRUP_INVISIBALL == theBats[i].m_ePowerUp)
                {
                    theBats[i].m_ePowerUp = POWER_UP_TYPE.PWRUP_MAX;
                }
            }

            m_bPlayedLastBallSample = false;
        }

        /// <summary>
        /// Segment intersection: a bounding-box reject, then the parametric solution with ua along
        /// A and ub along B. Parallel segments (denominator near 0) return false. For example, A
        /// (0,0)-(10,0) and B (5,-5)-(5,5) give ua = ub = 0.5 and point (5,0).
        /// </summary>
        private bool IntersectLines2D(Vector2 rStartA, Vector2 rEndA, Vector2 rStartB, Vector2 rEndB, ref float fT, ref Vector2 IntersectPt)
        {
            Vector2 xMinA = new Vector2(System.Math.Min(rStartA.X, rEndA.X), System.Math.Min(rStartA.Y, rEndA.Y));
            Vector2 xMaxA = new Vector2(System.Math.Max(rStartA.X, rEndA.X), System.Math.Max(rStartA.Y, rEndA.Y));
            Vector2 xMinB = new Vector2(System.Math.Min(rStartB.X, rEndB.X), System.Math.Min(rStartB.Y, rEndB.Y));
            Vector2 xMaxB = new Vector2(System.Math.Max(rStartB.X, rEndB.X), System.Math.Max(rStartB.Y, rEndB.Y));

            if (xMinA.X > xMaxB.X || xMinA.Y > xMaxB.Y || xMaxA.X < xMinB.X || xMaxA.Y < xMinB.Y)
                return false;

            float denominator = (rEndB.Y - rStartB.Y) * (rEndA.X - rStartA.X) - (rEndB.X - rStartB.X) * (rEndA.Y - rStartA.Y);

            if (System.Math.Abs(denominator) < 0.00001f)
                return false;

            float ua = ((rEndB.X - rStartB.X) * (rStartA.Y - rStartB.Y) - (rEndB.Y - rStartB.Y) * (rStartA.X - rStartB.X)) / denominator;
            float ub = ((rEndA.X - rStartA.X) * (rStartA.Y - rStartB.Y) - (rEndA.Y - rStartA.Y) * (rStartA.X - rStartB.X)) / denominator;

            // fT and IntersectPt are written once the early rejects pass, even when the final
            // range test fails. Callers read them only on a true result.
            fT = ub;
            IntersectPt = rStartA + ua * (rEndA - rStartA);
            return ((ua >= 0.0f) && (ua <= 1.0f) && (ub >= 0.0f) && (ub <= 1.0f));
        }

        /// <summary>
        /// Gives iPlayer a point for ball iBallIndex. Miss sounds have a 0.2 s cooldown per side;
        /// the right-side timer is used when player 0 scores, since the ball left on the right. The
        /// last ball triggers Reset, and any other is swapped out of the live range.
        /// </summary>
        private void PointScored(int iBallIndex, int iPlayer)
        {
            if (0 == iPlayer)
            {
                if (m_fTimeSinceLastMissSoundRHS >= 0.2f)
                {
                    Game1.GetApp().PlaySound("miss");
                    m_fTimeSinceLastMissSoundRHS = 0.0f;
                }
            }
            else
            {
                if (m_fTimeSinceLastMissSoundLHS >= 0.2f)
                {
                    Game1.GetApp().PlaySound("miss");
                    m_fTimeSinceLastMissSoundLHS = 0.0f;
                }
            }

            m_aiPlayerScores[iPlayer]++;

            if (1 == m_iNumBalls)
            {
                Reset();
            }
            else
            {
                // Swap-remove: the scored ball trades places with the last live ball and the live
                // count drops, so order is not kept. For example, with 3 live balls and ball 0
                // scored, ball 2 moves to slot 0.
                Ball xTmp = theBalls[m_iNumBalls - 1];
                theBalls[m_iNumBalls - 1] = theBalls[iBallIndex];
                theBalls[iBallIndex] = xTmp;
                m_iNumBalls--;
            }

            // The check comes after the ball handling, so Reset may already have run on the
            // winning point.
            if (m_aiPlayerScores[iPlayer] >= m_iScoreLimit)
            {
                m_bGameOver = true;
                StopVibration(0);
                StopVibration(1);
                Game1.GetApp().PlaySound("GameOver");
            }

            // A point ends Invisiball once it has been active for over a second.
            for (int i = 0; i < 2; i++)
            {
                if (POWER_UP_TYPE.PWRUP_INVISIBALL == theBats[i].m_ePowerUp)
                {
                    if (DEFAULT_POWER_UP_TIME - theBats[i].m_fPowerUpTimer > 1.0f)
                    {
                        theBats[i].m_ePowerUp = POWER_UP_TYPE.PWRUP_MAX;
                    }
                }
            }
        }

        /// <summary>
        /// Counts down timed effects and spawns a pickup once the field has been empty for the
        /// delay. When power-ups are off, this does nothing.
        /// </summary>
        private void UpdatePowerUps(GameTime gameTime)
        {
            if (!m_bPowerUpsOn)
                return;

            for (int i = 0; i < 2; i++)
            {
                // Longer Bat is not timed here; BatHitBall ends it after a number of hits.
                if (POWER_UP_TYPE.PWRUP_MAX != theBats[i].m_ePowerUp && POWER_UP_TYPE.PWRUP_LONGER_BAT != theBats[i].m_ePowerUp)
                {
                    theBats[i].m_fPowerUpTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (theBats[i].m_fPowerUpTimer <= 0.0f)
                    {
                        theBats[i].m_ePowerUp = POWER_UP_TYPE.PWRUP_MAX;
                    }
                }
            }

            if (0 == m_PowerUps.Count)
            {
                m_fPowerUpDelayTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fPowerUpDelayTimer <= 0.0f)
                {
                    BasePowerUp xPowerUp = new BasePowerUp();
                    m_PowerUps.Add(xPowerUp);
                }
            }
        }

        private void UpdatePowerUpText(GameTime gameTime)
        {
            int iCount = m_PowerUpText.Count;

            // Iterates backward so RemoveAt does not shift entries that have not been visited yet.
            for (int i = iCount - 1; i >= 0; i--)
            {
                m_PowerUpText[i].update(gameTime);
                if (m_PowerUpText[i].bShouldDelete)
                {
                    m_PowerUpText.RemoveAt(i);
                }
            }
        }

        private void DrawPowerUpText()
        {
            int iCount = m_PowerUpText.Count;

            for (int i = 0; i < iCount; i++)
            {
                m_PowerUpText[i].render();
            }
        }

        /// <summary>
        /// A pickup is collected only by a ball that has been hit, and the bat that hit it last
        /// gets the effect. Speed Up is applied at once to every live ball and is not stored on a
        /// bat.
        /// </summary>
        private void CheckPowerUps()
        {
            for (int i = 0; i < m_PowerUps.Count; i++)
            {
                BasePowerUp pwrUp = m_PowerUps[i];

                for (int j = 0; j < m_iNumBalls; j++)
                {
                    if (-1 != theBalls[j].iLastHitBy && pwrUp.IsCollected(theBalls[j].xCenter, theBalls[j].fRadius))
                    {
                        PlayPowerUpSample(pwrUp);
                        m_PowerUps.Remove(pwrUp);
                        // Keeps the outer index in step after removal so the next pickup is not
                        // skipped.
                        i--;

                        PowerUpText xTxt = new PowerUpText(pwrUp);
                        m_PowerUpText.Add(xTxt);

                        m_fPowerUpDelayTimer = DEFAULT_POWER_UP_TIME;

                        if (POWER_UP_TYPE.PWRUP_SPEED_UP == pwrUp.eType)
                        {
                            ApplySpeedUpPowerUp();
                            break;
                        }

                        // A new pickup replaces whatever the collecting bat held and restarts its
                        // timer and hit count. The opponent's effect is left alone.
                        theBats[theBalls[j].iLastHitBy].m_ePowerUp = pwrUp.eType;
                        theBats[theBalls[j].iLastHitBy].m_fPowerUpTimer = DEFAULT_POWER_UP_TIME;
                        theBats[theBalls[j].iLastHitBy].m_iHitsDuringPowerUp = 0;

                        if (POWER_UP_TYPE.PWRUP_IMPOSSIBALL == theBats[theBalls[j].iLastHitBy].m_ePowerUp)
                        {
                            // Impossiball gets a random wobble frequency in [10, 50) and a speed
                            // pulse depth in [0.3, 1.0), which UpdateBall reads.
                            float fMin = 10.0f;
                            float fMax = 50.0f;
                            theBats[theBalls[j].iLastHitBy].m_fImpossiballRand = fMin + (float)m_Rand.NextDouble() * (fMax - fMin);

                            fMin = 0.3f;
                            fMax = 1.0f;
                            theBats[theBalls[j].iLastHitBy].m_fImpossiballRand2 = fMin + (float)m_Rand.NextDouble() * (fMax - fMin);
                        }

                        break;
                    }
                }
            }
        }

        private void DrawPowerUps()
        {
            int iCount = m_PowerUps.Count;

            for (int i = 0; i < iCount; i++)
            {
                BasePowerUp pwrUp = m_PowerUps[i];
                pwrUp.render(m_PowerUpTexture);
            }
        }

        private void DrawPowerShadows()
        {
            int iCount = m_PowerUps.Count;

            for (int i = 0; i < iCount; i++)
            {
                BasePowerUp pwrUp = m_PowerUps[i];
                pwrUp.renderShadow(m_PowerUpTexture);
            }
        }

        /// <summary>
        /// The side of the screen where contact happened decides which bat hit the ball. Bat sounds
        /// have a 0.1 s cooldown per side.
        /// </summary>
        private void BatHitBall(int iBallIndex, Vector2 xBallPos)
        {
            int iBatIndex = 0;
            if (xBallPos.X < Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width / 2)
            {
                iBatIndex = 0;
                if (m_fTimeSinceLastHitSoundLHS >= 0.1f)
                {
                    Game1.GetApp().PlaySound("bat");
                    m_fTimeSinceLastHitSoundLHS = 0.0f;
                }
            }
            else
            {
                iBatIndex = 1;
                if (m_fTimeSinceLastHitSoundRHS >= 0.1f)
                {
                    Game1.GetApp().PlaySound("bat");
                    m_fTimeSinceLastHitSoundRHS = 0.0f;
                }
            }

            theBalls[iBallIndex].iLastHitBy = iBatIndex;

            // Longer Bat hits count at most once per second, and the effect ends on the fifth
            // counted hit.
            if (POWER_UP_TYPE.PWRUP_LONGER_BAT == theBats[iBatIndex].m_ePowerUp && theBats[iBatIndex].m_fTimeSinceLastIncrementedHitsDuringPowerUp > 1.0f)
            {
                theBats[iBatIndex].m_iHitsDuringPowerUp++;
                theBats[iBatIndex].m_fTimeSinceLastIncrementedHitsDuringPowerUp = 0.0f;
                if (theBats[iBatIndex].m_iHitsDuringPowerUp > 4)
                {
                    theBats[iBatIndex].m_ePowerUp = POWER_UP_TYPE.PWRUP_MAX;
                }
            }

            // Rumble only reaches human bats, and only while the app's vibration setting is on.
            // UpdatePlayers stops it after 0.25 s.
            if (theBats[iBatIndex].bHumanControled && Game1.GetApp().GetVibrationOn())
            {
                GamePad.SetVibration(Game1.GetApp().GetPlayerIndex(iBatIndex), 1.0f, 1.0f);
                m_afControllerVibrateTimers[iBatIndex] = 0.25f;
                m_abVibrationOn[iBatIndex] = true;
            }
        }

        private void ApplySpeedUpPowerUp()
        {
            // Speed Up multiplies every live ball's speed by 1.2 until Reset sets the speed again.
            for (int i = 0; i < m_iNumBalls; i++)
            {
                theBalls[i].fBallSpeed *= 1.2f;
            }
        }

        private void PlayPowerUpSample(BasePowerUp powerUp)
        {
            switch (powerUp.eType)
            {
                case POWER_UP_TYPE.PWRUP_SPEED_UP:
                    Game1.GetApp().PlaySound("SpeedUp");
                    break;

                case POWER_UP_TYPE.PWRUP_LONGER_BAT:
                    Game1.GetApp().PlaySound("Lengthen");
                    break;

                case POWER_UP_TYPE.PWRUP_INVERSION:
                    Game1.GetApp().PlaySound("Inversion");
                    break;

                case POWER_UP_TYPE.PWRUP_INVISIBALL:
                    Game1.GetApp().PlaySound("Invisiball");
                    break;

                case POWER_UP_TYPE.PWRUP_IMPOSSIBALL:
                    Game1.GetApp().PlaySound("Impossiball");
                    break;

                case POWER_UP_TYPE.PWRUP_SLOW:
                    Game1.GetApp().PlaySound("SlowDown");
                    break;
            }
        }

        /// <summary>
        /// AI bats return the average of this and last frame's AI output. A human uses the left
        /// stick's Y when a pad is connected, and otherwise W and S. Both human bats fall back to
        /// the same keys.
        /// </summary>
        private float GetPlayerInputUpDn(int iPlayer)
        {
            if (!theBats[iPlayer].bHumanControled)
            {
                return 0.5f * (theBats[iPlayer].fUpDnAI + theBats[iPlayer].fPrevUpDnAI);
            }

            if (m_aControllerState[iPlayer].IsConnected)
            {
                return m_aControllerState[iPlayer].ThumbSticks.Left.Y;
            }
            if (m_NewKeyboardState.IsKeyDown(Keys.W))
            {
                return 1.0f;
            }
            else if (m_NewKeyboardState.IsKeyDown(Keys.S))
            {
                return -1.0f;
            }
            return 0.0f;
        }

        /// <summary>
        /// Fine control means either trigger at least half pressed, or Left Shift without a pad. It
        /// cuts the tilt range to a third.
        /// </summary>
        private bool GetPlayerInputFineControl(int iPlayer)
        {
            if (!theBats[iPlayer].bHumanControled)
            {
                return theBats[iPlayer].bFineCtrlAI;
            }


            if (m_aControllerState[iPlayer].IsConnected)
            {
                GamePadTriggers xTriggers = m_aControllerState[iPlayer].Triggers;
                if (xTriggers.Right >= 0.5f || xTriggers.Left >= 0.5f)
                {
                    return true;
                }

                return false;
            }


            return m_NewKeyboardState.IsKeyDown(Keys.LeftShift);
        }

        /// <summary>
        /// A pad's tilt is the sum of the right stick's X and Y. Without a pad, A tilts to -1 and D
        /// to +1.
        /// </summary>
        private float GetPlayerInputRotationLerp(int iPlayer)
        {
            if (!theBats[iPlayer].bHumanControled)
            {
                return 0.5f * (theBats[iPlayer].fRotLerpAI + theBats[iPlayer].fPrevRotLerpAI);
            }


            if (m_aControllerState[iPlayer].IsConnected)
            {
                GamePadThumbSticks xThumbStick = m_aControllerState[iPlayer].ThumbSticks;
                return xThumbStick.Right.X + xThumbStick.Right.Y;
            }
            if (m_NewKeyboardState.IsKeyDown(Keys.A))
            {
                return -1.0f;
            }
            else if (m_NewKeyboardState.IsKeyDown(Keys.D))
            {
                return 1.0f;
            }
            return 0.0f;
        }

        public void SetNumPlayers(int iNumPlayers)
        {
            // Must be set before init, which decides from it which bats are human and which pads
            // to watch.
            m_iNumPlayers = iNumPlayers;
        }

        public void SetScoreLimit(int iLimit)
        {
            m_iScoreLimit = iLimit;
        }

        public void SetAIDifficulty(int iAiDifficulty)
        {
            // The int is cast to the enum directly, so it must match AI_DIFFICULTY's values.
            m_eAiDifficulty = (AI_DIFFICULTY)iAiDifficulty;
        }

        public void SetPowerUpsOn(bool bOn)
        {
            m_bPowerUpsOn = bOn;
        }

        /// <summary>
        /// Drives every non-human bat. After a Reset it runs the serve sequence. In a rally it
        /// predicts where the nearest approaching ball crosses its line and moves there, then tilts
        /// to aim at a pickup or away from the opponent.
        /// </summary>
        private void UpdateAI(GameTime gameTime)
        {
            GraphicsDevice xDevice = Game1.GetApp().GetGDM().GraphicsDevice;

            int iHalf = xDevice.Viewport.Height / 2;

            for (int i = 0; i < 2; i++)
            {
                if (theBats[i].bHumanControled)
                    continue;


                // Every 2 s a new aiming error is drawn: up to +/- bat height on Easy, half that
                // on Normal, and 0 on Hard. For example, Normal with an 86.4 px bat draws from
                // [-43.2, 43.2).
                theBats[i].m_fErrorTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (theBats[i].m_fErrorTimer <= 0.0f)
                {
                    theBats[i].m_fErrorTimer = 2.0f;
                    float fErrorThreshold = 0.0f;
                    if (AI_DIFFICULTY.AI_EASY == m_eAiDifficulty)
                        fErrorThreshold = theBats[i].xDim.Y;
                    else if (AI_DIFFICULTY.AI_NORMAL == m_eAiDifficulty)
                        fErrorThreshold = 0.5f * theBats[i].xDim.Y;

                    theBats[i].m_fCurrError = 2.0f * ((float)m_Rand.NextDouble() - 0.5f) * fErrorThreshold;
                }

                if (m_bIsServe)
                {
                    switch (theBats[i].m_eServeState)
                    {
                        // Serve moves center, then waits, turns toward the busier wall, goes to
                        // the wall, comes back out, and finishes. Each step advances once the bat
                        // is within a fraction of its height of its target.
                        case AI_SERVE_STATE.AISS_GO_TO_CENTER:
                            {
                                theBats[i].xAiDest.Y = iHalf;
                                theBats[i].fRotLerpAI = 0.0f;

                                AiMoveToDest(i, 1.0f);
                                if (IsAiBatAtDest(i, 0.25f * theBats[i].xDim.Y))
                                {
                                    theBats[i].fUpDnAI = 0.0f;
                                    theBats[i].m_eServeState = AI_SERVE_STATE.AISS_WAIT_FOR_NEXT_BALL;
                                }
                            }
                            break;

                        case AI_SERVE_STATE.AISS_WAIT_FOR_NEXT_BALL:
                            {
                                Vector2 xTestBall = m_ClosestBallLeft;
                                if (1 == i)
                                    xTestBall = m_ClosestBallRight;

                                // A ball within 0.6 bat heights (in X) starts the turn on Hard,
                                // x1.4 on Normal, and x1.4 x1.5 on Easy. For example, an 86.4 px
                                // bat gives 51.8, 72.6 and 108.9 px.
                                float fBallDistForTurning = 0.6f * theBats[i].xDim.Y;

                                if (AI_DIFFICULTY.AI_HARD != m_eAiDifficulty)
                                {
                                    fBallDistForTurning *= 1.4f;
                                    if (AI_DIFFICULTY.AI_EASY == m_eAiDifficulty)
                                        fBallDistForTurning *= 1.5f;
                                }

                                if (Math.Abs(xTestBall.X - theBats[i].xCenter.X) < fBallDistForTurning)
                                {
                                    theBats[i].m_eServeState = AI_SERVE_STATE.AISS_TURN_BAT;
                                }
                            }
                            break;

                        case AI_SERVE_STATE.AISS_TURN_BAT:
                            {
                                // Heads for the wall with more approaching balls, and bottom on a
                                // tie, tilting the bat toward that wall. The tilt sign differs per
                                // bat because the right bat faces the other way.
                                bool bMoreBallsInTop = AreMoreBallsInTopHalf(i);

                                if (bMoreBallsInTop)
                                {
                                    theBats[i].xAiDest.Y = 0.5f * theBats[i].xDim.Y;
                                    if (0 == i)
                                        theBats[i].fRotLerpAI = -1.0f;
                                    else
                                        theBats[i].fRotLerpAI = 1.0f;
                                }
                                else
                                {
                                    theBats[i].xAiDest.Y = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height - 0.5f * theBats[i].xDim.Y;
                                    if (0 == i)
                                        theBats[i].fRotLerpAI = 1.0f;
                                    else
                                        theBats[i].fRotLerpAI = -1.0f;
                                }

                                theBats[i].m_eServeState = AI_SERVE_STATE.AISS_MOVE_TO_WALL;
                            }
                            break;

                        case AI_SERVE_STATE.AISS_MOVE_TO_WALL:
                            {
                                AiMoveToDest(i, 1.0f);
                                if (IsAiBatAtDest(i, 0.3f * theBats[i].xDim.Y))
                                {
                                    // At the wall the tilt flips and the target moves to the
                                    // quarter point on that side. For example, on a 720-high
                                    // screen that is 180 or 540.
                                    theBats[i].fRotLerpAI = -theBats[i].fRotLerpAI;

                                    if (theBats[i].xCenter.Y < iHalf)
                                    {
                                        theBats[i].xAiDest.Y = iHalf / 2;
                                    }
                                    else
                                    {
                                        theBats[i].xAiDest.Y = iHalf + iHalf / 2;
                                    }

                                    theBats[i].fUpDnAI = 0.0f;

                                    theBats[i].m_eServeState = AI_SERVE_STATE.AISS_MOVE_AWAY_FROM_WALL;
                                }
                            }
                            break;

                        case AI_SERVE_STATE.AISS_MOVE_AWAY_FROM_WALL:
                            {
                                AiMoveToDest(i, 0.6f);
                                if (IsAiBatAtDest(i, 0.25f * theBats[i].xDim.Y))
                                {
                                    theBats[i].m_eServeState = AI_SERVE_STATE.AISS_DONE;
                                }
                            }
                            break;

                        case AI_SERVE_STATE.AISS_DONE:
                            {
                                // m_bIsServe is shared, so the first AI bat to finish ends the
                                // serve for both.
                                m_bIsServe = false;
                            }
                            break;
                    }
                }
                else
                {
                    bool bIsBall = m_bIsBallComingLeft;
                    Vector2 rClosestBall = m_ClosestBallLeft;
                    Vector2 vBallVel = m_ClosestBallVelLeft;
                    float fLineX = theBats[i].xCenter.X;

                    if (1 == i)
                    {
                        rClosestBall = m_ClosestBallRight;
                        vBallVel = m_ClosestBallVelRight;
                        bIsBall = m_bIsBallComingRight;
                    }

                    // The returned X is the predicted number of wall bounces, not a position. It
                    // is read out and replaced by the bat's own X. An odd count means the ball
                    // arrives with its vertical direction flipped.
                    Vector2 vBallCrossPt = GetBallCrossPt(rClosestBall, vBallVel, fLineX, theBats[i].m_fCurrError);

                    int iBounces = (int)vBallCrossPt.X;
                    vBallCrossPt.X = fLineX;

                    if (iBounces % 2 != 0)
                        vBallVel.Y = -vBallVel.Y;

                    // With no ball approaching, the target is mid-height. Under Invisiball a
                    // random offset of up to a quarter of the height is added each frame.
                    if (!bIsBall)
                    {
                        vBallCrossPt.Y = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height / 2.0f;
                    }
                    else if (IsInvisiballActive())
                    {
                        float fMaxOffset = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height / 4.0f;
                        float fR = -fMaxOffset + (float)m_Rand.NextDouble() * (fMaxOffset - (-fMaxOffset));
                        vBallCrossPt.Y += fR;
                    }


                    Vector2 vOldDest = theBats[i].xAiDest;

                    // The target moves halfway to the new prediction each frame. Under Impossiball
                    // only 20% of that step is kept, so the bat reacts more slowly.
                    theBats[i].xAiDest = 0.5f * (theBats[i].xAiDest + vBallCrossPt);

                    if (IsImpossiballActive())
                    {
                        theBats[i].xAiDest = vOldDest + 0.2f * (theBats[i].xAiDest - vOldDest);
                    }

                    AiMoveToDest(i, 1.0f);

                    theBats[i].bFineCtrlAI = false;


                    Vector2 xAimPos = Vector2.Zero;
                    float fLastLerp = theBats[i].fRotLerpAI;
                    // With no ball coming the bat stays flat. Otherwise it aims at the pickup if
                    // there is one, or else at the opponent's side.
                    if (!bIsBall)
                    {
                        theBats[i].fRotLerpAI = 0.0f;
                    }
                    else if (m_PowerUps.Count > 0)
                    {
                        xAimPos = m_PowerUps[0].xPos;
                        AiAimBatAt(i, xAimPos, vBallVel);
                    }
                    else
                    {
                        Vector2 xOpponentPos = theBats[1 - i].xCenter;

                        float fScreenHeight = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;
                        float fTopBottom = fScreenHeight / 3.0f;

                        xAimPos.X = xOpponentPos.X;

                        // An opponent in the top third is aimed below it (at the bottom edge), and
                        // one in the bottom third above it. In the middle third the aim alternates
                        // between top and bottom on each frame this branch runs.
                        if (xOpponentPos.Y < fTopBottom)
                        {
                            xAimPos.Y = fScreenHeight;
                        }
                        else if (xOpponentPos.Y > fScreenHeight - fTopBottom)
                        {
                            xAimPos.Y = 0.0f;
                        }
                        else
                        {
                            if (theBats[i].m_bChooseTop)
                                xAimPos.Y = 0.0f;
                            else
                                xAimPos.Y = fScreenHeight;

                            theBats[i].m_bChooseTop = !theBats[i].m_bChooseTop;
                        }

                        // On lower difficulties the aim is pulled toward the opponent's height:
                        // 50% on Normal and 90% on Easy. For example, with aim 0, opponent at 400
                        // and Easy, the aim becomes 360.
                        if (AI_DIFFICULTY.AI_HARD != m_eAiDifficulty)
                        {
                            float fErrorScalar = 0.5f;
                            if (AI_DIFFICULTY.AI_EASY == m_eAiDifficulty)
                                fErrorScalar = 0.9f;

                            xAimPos.Y += fErrorScalar * (theBats[1 - i].xCenter.Y - xAimPos.Y);
                        }

                        AiAimBatAt(i, xAimPos, vBallVel);
                    }

                    // The tilt eases toward the new value: half the gap per frame, or 20% under
                    // Impossiball.
                    if (IsImpossiballActive())
                    {
                        theBats[i].fRotLerpAI = fLastLerp + 0.2f * (theBats[i].fRotLerpAI - fLastLerp);
                    }
                    else
                    {
                        theBats[i].fRotLerpAI = fLastLerp + 0.5f * (theBats[i].fRotLerpAI - fLastLerp);
                    }
                }
            }
        }

        /// <summary>
        /// Start pauses only for a human bat with a connected pad, and Space pauses too. This runs
        /// only while unpaused: once paused, Space selects in the pause menu, whose resume row
        /// unpauses. Both set the release wait so that one press does not act again on the next
        /// frame.
        /// </summary>
        private void CheckForPause()
        {
            if (!m_bPaused)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (theBats[i].bHumanControled && m_aControllerState[i].IsConnected
                        && m_aControllerState[i].IsButtonDown(Buttons.Start))
                    {
                        EnterPause(i);
                    }
                }
            }

            if (m_NewKeyboardState.IsKeyDown(Keys.Space))
            {
                m_bPaused = !m_bPaused;
                m_bWaitForKeyRelease = true;
            }
        }

        /// <summary>
        /// Records who paused, for the unpause check, the pause message and the menu's controller.
        /// It also halts rumble on both pads and waits for release.
        /// </summary>
        private void EnterPause(int iPlayer)
        {
            m_iPausePlayerIndex = iPlayer;
            m_PausePlayerActual = Game1.GetApp().GetPlayerIndex(iPlayer);
            m_bPaused = true;
            m_bWaitForKeyRelease = true;
            StopVibration(0);
            StopVibration(1);
        }

        private void StopVibration(int iPlayerIndex)
        {
            GamePad.SetVibration(Game1.GetApp().GetPlayerIndex(iPlayerIndex), 0.0f, 0.0f);
            m_abVibrationOn[iPlayerIndex] = false;
        }

        /// <summary>
        /// Clears the wait only when no connected pad holds Start and Space is up. Until then
        /// update returns early.
        /// </summary>
        private void WaitForKeyRelease()
        {
            for (int i = 0; i < 2; i++)
            {
                if (m_aControllerState[i].IsConnected && m_aControllerState[i].IsButtonDown(Buttons.Start))
                {
                    return;
                }
            }

            if (m_NewKeyboardState.IsKeyDown(Keys.Space))
            {
                return;
            }
            m_bWaitForKeyRelease = false;
        }

        /// <summary>
        /// Sets the release wait so the button used to unpause is not read again as a pause on the
        /// next frame.
        /// </summary>
        public void Unpause()
        {
            if (m_bPaused)
            {
                m_bPaused = false;
                m_bWaitForKeyRelease = true;
            }
        }

        private bool IsInvisiballActive()
        {
            // The effect is active if either bat holds it, since both players see the same ball.
            return (POWER_UP_TYPE.PWRUP_INVISIBALL == theBats[0].m_ePowerUp || POWER_UP_TYPE.PWRUP_INVISIBALL == theBats[1].m_ePowerUp);
        }

        private bool IsImpossiballActive()
        {
            return (POWER_UP_TYPE.PWRUP_IMPOSSIBALL == theBats[0].m_ePowerUp || POWER_UP_TYPE.PWRUP_IMPOSSIBALL == theBats[1].m_ePowerUp);
        }

        #region Drawing Background
        private void DrawBackground()
        {
            // The background is stretched over the viewport at 50% grey, which darkens it.
            Rectangle xTmpRect = new Rectangle(0, 0, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
            Color xCol = new Color(0.5f, 0.5f, 0.5f, 1.0f);

            Game1.GetApp().GetSpriteBatch().Draw(m_BckgTexture, xTmpRect, null, xCol, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
        }
        #endregion
        /// <summary>
        /// Draws 40% black ball shadows moved toward the centre, then switches to additive blending
        /// for coloured glows under balls that have been hit, and restarts a plain batch at the
        /// end. Nothing is drawn under Invisiball.
        /// </summary>
        private void DrawBallShadows()
        {
            if (IsInvisiballActive())
                return;

            #region Ball Shadows
            Vector2 xCenterOfLight = new Vector2(Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width / 2, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height / 2);
            float fShadowDist = SHADOW_DIVIDER;

            // The shadow diameter is 1.8 x ball 0's radius. Reset gives every ball the same
            // radius, so one size fits all.
            int iDiaX = (int)(1.8f * theBalls[0].fRadius);
            int iDiaY = iDiaX;

            Color xShadowColor = new Color(0.0f, 0.0f, 0.0f, 0.4f);
            for (int i = 0; i < m_iNumBalls; i++)
            {
                Vector2 xCenter = theBalls[i].xCenter;
                Vector2 xDir = xCenterOfLight - xCenter;
                xDir /= fShadowDist;
                xCenter += xDir;

                int iTmpX = (int)xCenter.X - iDiaX / 2;
                int iTmpY = (int)xCenter.Y - iDiaY / 2;
                Rectangle rShadowRect = new Rectangle(iTmpX, iTmpY, iDiaX, iDiaY);

                Game1.GetApp().GetSpriteBatch().Draw(m_BallTexture, rShadowRect, null, xShadowColor, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
            }


            Game1.GetApp().GetSpriteBatch().End();

            Game1.GetApp().GetSpriteBatch().Begin(SpriteSortMode.Immediate, BlendState.Additive);

            // The glow is a square 30% of the screen height, for example 216 px on 720. It is
            // tinted red or blue by the last hitter at alpha 32 and centred on the shadow
            // position.
            int iYDim = 3 * Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height / 10;
            int iXDim = iYDim;

            Color xBallColor = new Color(130.0f / 255.0f, 120.0f / 255.0f, 110.0f / 255.0f, 1.0f);
            Color xBallColor1 = new Color(1.0f, 128.0f / 255.0f, 128.0f / 255.0f, 1.0f);
            Color xBallColor2 = new Color(128.0f / 255.0f, 128.0f / 255.0f, 1.0f, 1.0f);
            xBallColor.A = 16;
            xBallColor1.A = 32;
            xBallColor2.A = 32;

            for (int i = 0; i < m_iNumBalls; i++)
            {
                if (-1 != theBalls[i].iLastHitBy)
                {
                    Vector2 xCenter = theBalls[i].xCenter;
                    Vector2 xDir = xCenterOfLight - xCenter;
                    xDir /= fShadowDist;
                    xCenter += xDir;

                    int iTmpX = (int)xCenter.X - iXDim / 2;
                    int iTmpY = (int)xCenter.Y - iYDim / 2;
                    Color xTint = xBallColor;

                    if (theBalls[i].iLastHitBy == 0)
                        xTint = xBallColor1;
                    else if (1 == theBalls[i].iLastHitBy)
                        xTint = xBallColor2;

                    Rectangle rShadowRect = new Rectangle(iTmpX, iTmpY, iXDim, iYDim);

                    Game1.GetApp().GetSpriteBatch().Draw(m_Lighting, rShadowRect, null, xTint, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
                }
            }
            #endregion


            Game1.GetApp().GetSpriteBatch().End();
            Game1.GetApp().GetSpriteBatch().Begin();
        }

        /// <summary>
        /// Point 0 resets the bounds to that point, so bounds from the previous frame do not
        /// linger. Index 0 must therefore be added first each frame.
        /// </summary>
        private void AddPtToColShape(int iShapeIndex, int iPtIndex, Vector2 xPt)
        {
            m_aCollisionShapes[iShapeIndex].xPts2[iPtIndex] = xPt;
            if (0 == iPtIndex)
            {
                m_aCollisionShapes[iShapeIndex].Min.X = xPt.X;
                m_aCollisionShapes[iShapeIndex].Min.Y = xPt.Y;
                m_aCollisionShapes[iShapeIndex].Max.X = xPt.X;
                m_aCollisionShapes[iShapeIndex].Max.Y = xPt.Y;
            }
            else
            {
                m_aCollisionShapes[iShapeIndex].Min.X = Math.Min(m_aCollisionShapes[iShapeIndex].Min.X, xPt.X);
                m_aCollisionShapes[iShapeIndex].Min.Y = Math.Min(m_aCollisionShapes[iShapeIndex].Min.Y, xPt.Y);
                m_aCollisionShapes[iShapeIndex].Max.X = Math.Max(m_aCollisionShapes[iShapeIndex].Max.X, xPt.X);
                m_aCollisionShapes[iShapeIndex].Max.Y = Math.Max(m_aCollisionShapes[iShapeIndex].Max.Y, xPt.Y);
            }
        }

        /// <summary>
        /// Darkens the whole screen with a 75% black overlay and shows a centred message one third
        /// down, with a 2 px shadow. A reconnect request for player one takes precedence, then
        /// player two, then who paused. The pause menu is drawn last.
        /// </summary>
        private void DrawPauseScreen(GameTime gameTime)
        {


            Rectangle xTmpRect = new Rectangle(0, 0, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height);
            Color xCol = new Color(0.0f, 0.0f, 0.0f, 0.75f);

            Game1.GetApp().GetSpriteBatch().Draw(m_White, xTmpRect, null, xCol, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f);


            string pszST;
            if (m_bPleaseReconnectPlayerOne)
            {
                pszST = "Please Reconnect Controller ";
                // The message names the pad's PlayerIndex, which may differ from the in-game
                // player number.
                switch (Game1.GetApp().GetPlayerOneIndex())
                {
                    case PlayerIndex.One:
                        pszST += "One";
                        break;

                    case PlayerIndex.Two:
                        pszST += "Two";
                        break;

                    case PlayerIndex.Three:
                        pszST += "Three";
                        break;

                    case PlayerIndex.Four:
                        pszST += "Four";
                        break;
                }
            }
            else if (m_bPleaseReconnectPlayerTwo)
            {
                pszST = "Please Reconnect Controller ";
                switch (Game1.GetApp().GetPlayerTwoIndex())
                {
                    case PlayerIndex.One:
                        pszST += "One";
                        break;

                    case PlayerIndex.Two:
                        pszST += "Two";
                        break;

                    case PlayerIndex.Three:
                        pszST += "Three";
                        break;

                    case PlayerIndex.Four:
                        pszST += "Four";
                        break;
                }
            }
            else
            {
                if (0 == m_iPausePlayerIndex)
                    pszST = "Player One Paused";
                else
                    pszST = "Player Two Paused";
            }

            Vector2 dim = Game1.GetApp().GetGlobalFontScale() * Game1.GetApp().DDFont().MeasureString(pszST);

            Vector2 pos = new Vector2(Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Width / 2, Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height / 3);
            pos.X -= dim.X / 2.0f;
            pos.Y -= dim.Y / 2.0f;

            Vector2 v = pos;
            v.X += 2.0f;
            v.Y += 2.0f;
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), pszST, v, Color.Black, 0.0f, Vector2.Zero, Game1.GetApp().GetGlobalFontScale(), SpriteEffects.None, 0.5f);
            Game1.GetApp().GetSpriteBatch().DrawString(Game1.GetApp().DDFont(), pszST, pos, Color.White, 0.0f, Vector2.Zero, Game1.GetApp().GetGlobalFontScale(), SpriteEffects.None, 0.5f);


            m_PauseMenu.draw(gameTime);
        }

        /// <summary>
        /// Extends the ball's straight path to x = fLineX, adds the error, then folds Y back into
        /// [0, height], counting reflections. For example, on a 720-high screen Y = 1600 folds to
        /// -160 and then 160, which is two bounces.
        /// </summary>
        private Vector2 GetBallCrossPt(Vector2 xStart, Vector2 xDir, float fLineX, float fError)
        {
            // A ball with no horizontal motion never reaches the line. Its position is returned
            // unchanged, without the error, and X = 0 means zero bounces.
            if (0.0f == xDir.X)
            {
                xStart.X = 0.0f;
                return xStart;
            }

            float fT = (fLineX - xStart.X) / xDir.X;

            Vector2 xCrossPt = new Vector2(fLineX, xStart.Y + fT * xDir.Y);
            xCrossPt.Y += fError;

            // Determine Bounce
            float fScreenTop = 0.0f;
            float fScreenBottom = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height;

            int iBounceCount = 0;
            while (xCrossPt.Y < fScreenTop || xCrossPt.Y > fScreenBottom)
            {
                if (xCrossPt.Y < fScreenTop)
                {
                    xCrossPt.Y = fScreenTop - xCrossPt.Y;
                }
                else if (xCrossPt.Y > fScreenBottom)
                {
                    xCrossPt.Y = fScreenBottom - (xCrossPt.Y - fScreenBottom);
                }
                iBounceCount++;
            }

            xCrossPt.X = iBounceCount;
            return xCrossPt;
        }

        /// <summary>
        /// Turns the gap to the target Y into stick input: under a tenth of the bat height gives 0,
        /// under half the height scales linearly, and beyond that gives +/-1. For example, an 86.4
        /// px bat 30 px away gives 30 / 43.2 = 0.69. The result is negated because positive input
        /// moves up.
        /// </summary>
        private void AiMoveToDest(int iBat, float fScalar)
        {
            float fDist = theBats[iBat].xAiDest.Y - theBats[iBat].xCenter.Y;

            if (Math.Abs(fDist) < theBats[iBat].xDim.Y / 10.0f)
                fDist = 0.0f;
            else if (Math.Abs(fDist) < theBats[iBat].xDim.Y / 2.0f)
                fDist = Math.Sign(fDist) * (Math.Abs(fDist) / (theBats[iBat].xDim.Y / 2.0f));
            else if (fDist < -1.0f)
                fDist = -1.0f;
            else if (fDist > 1.0f)
                fDist = 1.0f;

            fDist = -fDist;

            // While the AI sees itself inverted, the stored value is flipped into normal space
            // before averaging and flipped back after. This cancels the opponent's Inversion that
            // UpdatePlayers applies.
            if (IamInverted(iBat))
            {
                theBats[iBat].fUpDnAI = -theBats[iBat].fUpDnAI;
            }

            // Averaging with the last output smooths direction changes, and fScalar slows the
            // move, for example 0.6 when leaving the wall.
            theBats[iBat].fUpDnAI = 0.5f * (theBats[iBat].fUpDnAI + fDist);
            theBats[iBat].fUpDnAI *= fScalar;

            if (IamInverted(iBat))
            {
                theBats[iBat].fUpDnAI = -theBats[iBat].fUpDnAI;
            }
        }

        /// <summary>
        /// The ideal bat normal bisects the reversed ball velocity and the direction to the target.
        /// Its angle from the bat's facing axis, divided by 45 degrees, gives the tilt input,
        /// clamped to [-1, 1]. For example, a left bat with the ball at (-1, 0) aiming up-right at
        /// 45 degrees gets 22.5 degrees, which is +0.5.
        /// </summary>
        private void AiAimBatAt(int iBat, Vector2 xAimAt, Vector2 xBallVel)
        {
            Vector2 vAimVec = xAimAt - theBats[iBat].xCenter;
            Vector2 vNormAimVec = vAimVec;
            vNormAimVec.Normalize();

            Vector2 xIdealHit = -xBallVel + vNormAimVec;
            xIdealHit.Normalize();

            Vector2 xBatNml = new Vector2(1.0f, 0.0f);
            if (1 == iBat)
                xBatNml.X = -1.0f;

            float fDot = Vector2.Dot(xIdealHit, xBatNml);

            float fAngle = (float)Math.Acos(fDot);
            fAngle /= (float)(Math.PI / 4.0f);

            if (xIdealHit.Y > 0.0f)
                fAngle = -fAngle;

            if (fAngle < -1.0f)
                fAngle = -1.0f;
            else if (fAngle > 1.0f)
                fAngle = 1.0f;

            theBats[iBat].fRotLerpAI = fAngle;
        }

        private bool IsAiBatAtDest(int iBat, float fThreshold)
        {
            // Human bats count as arrived so the serve steps never stall on them.
            if (theBats[iBat].bHumanControled)
                return true;

            float fDist = theBats[iBat].xAiDest.Y - theBats[iBat].xCenter.Y;
            if (Math.Abs(fDist) > fThreshold)
                return false;

            return true;
        }

        /// <summary>
        /// Counts live balls heading toward this bat (velocity X at most 0 for bat 0, above 0 for
        /// bat 1) in the top and bottom halves. A tie returns false.
        /// </summary>
        private bool AreMoreBallsInTopHalf(int iBat)
        {
            int iTop = 0;
            int iBottom = 0;

            int iScreenHalf = Game1.GetApp().GetGDM().GraphicsDevice.Viewport.Height / 2;

            for (int i = 0; i < m_iNumBalls; i++)
            {
                if (theBalls[i].xVelocity.X > 0.0f)
                {
                    if (0 == iBat)
                        continue;
                }
                else
                {
                    if (1 == iBat)
                        continue;
                }

                if (theBalls[i].xCenter.Y < iScreenHalf)
                    iTop++;
                else
                    iBottom++;
            }

            return iTop > iBottom;
        }

        /// <summary>
        /// Four-state lag: the AI switches its sense of up and down only 0.5 s after the opponent's
        /// Inversion starts or ends. m_fAiInvertTimer is advanced in UpdatePlayers.
        /// </summary>
        private bool IamInverted(int iBat)
        {
            bool bInverted = false;

            switch (theBats[iBat].m_eAmIInvertedState)
            {
                case AI_INVERT_STATE.AIIS_NOT_INVERTED:
                    {
                        if (POWER_UP_TYPE.PWRUP_INVERSION == theBats[1 - iBat].m_ePowerUp)
                        {
                            theBats[iBat].m_fAiInvertTimer = 0.0f;
                            theBats[iBat].m_eAmIInvertedState = AI_INVERT_STATE.AIIS_MOVING_TO_INVERTED;
                        }
                        bInverted = false;
                    }
                    break;

                case AI_INVERT_STATE.AIIS_MOVING_TO_INVERTED:
                    {
                        if (theBats[iBat].m_fAiInvertTimer > 0.5f)
                        {
                            theBats[iBat].m_eAmIInvertedState = AI_INVERT_STATE.AIIS_INVERTED;
                        }
                        bInverted = false;
                    }
                    break;

                case AI_INVERT_STATE.AIIS_INVERTED:
                    {
                        if (POWER_UP_TYPE.PWRUP_INVERSION != theBats[1 - iBat].m_ePowerUp)
                        {
                            theBats[iBat].m_fAiInvertTimer = 0.0f;
                            theBats[iBat].m_eAmIInvertedState = AI_INVERT_STATE.AIIS_MOVING_TO_NOT_INVERTED;
                        }
                        bInverted = true;
                    }
                    break;

                case AI_INVERT_STATE.AIIS_MOVING_TO_NOT_INVERTED:
                    {
                        if (theBats[iBat].m_fAiInvertTimer > 0.5f)
                        {
                            theBats[iBat].m_eAmIInvertedState = AI_INVERT_STATE.AIIS_NOT_INVERTED;
                        }
                        bInverted = true;
                    }
                    break;
            }

            return bInverted;
        }

        /// <summary>
        /// Shoelace sum of twice the signed area. In screen coordinates the unrotated order TL, TR,
        /// BR, BL gives a positive area (8 for a 2x2 square), so the order is reversed to BL, BR,
        /// TR, TL. The edge normals in the shape test then point outward. The bounds do not change.
        /// </summary>
        private void MakeCollisionShapeClockwise(int iShapeIndex)
        {
            float fArea = 0.0f;

            for (int pt = 0; pt < 4; pt++)
            {
                int iPt2 = (pt + 1) % 4;
                fArea += (m_aCollisionShapes[iShapeIndex].xPts2[pt].X * m_aCollisionShapes[iShapeIndex].xPts2[iPt2].Y) - (m_aCollisionShapes[iShapeIndex].xPts2[iPt2].X * m_aCollisionShapes[iShapeIndex].xPts2[pt].Y);
            }

            if (fArea > 0.0f)
            {
                Vector2 xTmp = m_aCollisionShapes[iShapeIndex].xPts2[0];
                m_aCollisionShapes[iShapeIndex].xPts2[0] = m_aCollisionShapes[iShapeIndex].xPts2[3];
                m_aCollisionShapes[iShapeIndex].xPts2[3] = xTmp;

                xTmp = m_aCollisionShapes[iShapeIndex].xPts2[1];
                m_aCollisionShapes[iShapeIndex].xPts2[1] = m_aCollisionShapes[iShapeIndex].xPts2[2];
                m_aCollisionShapes[iShapeIndex].xPts2[2] = xTmp;
            }
        }
    }
}
