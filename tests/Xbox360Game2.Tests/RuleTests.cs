/*
 * Checks single rules the jobs rest on, one test each, each on a freshly built game from Play.
 * Menu, trial and save rules are checked through the game's public calls. Match rules are checked
 * by reaching into StateMain with Play.Set and Play.Call: the test sets the state by hand, calls a
 * private step such as PointScored, UpdateBall, UpdatePowerUps or GetBallCrossPt once, and reads
 * the result, without waiting for play. The test that turns trial mode off sets it back in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Xbox360Game2.Tests
{
    /// <summary>
    /// The rules the jobs rest on: logo, menus, trial, saves, scoring, serve, AI and screen bounds.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Logo_MovesOnByItselfWhenTheClipHasPlayed()
        {
            using (Play play = new Play())
            {
                // The stub player stops once the clip's duration has passed in real time. So the
                // logo clip runs longer than 1.5 seconds and ends within about 3 seconds after
                // that.
                play.Seconds(1.5);
                Assert.Same(play.Fsm.LogoState, play.State);
                Assert.True(play.Until(() => play.State == play.Fsm.TitleState, 3));
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
            }
        }

        [Fact]
        public void Menu_CursorSkipsDisabledRowsStopsAtTheEndsAndValuesClampOrWrap()
        {
            using (Play play = new Play())
            {
                // The menu is built on its own, but a game must be running because a volume row
                // also sets the game's sound volume.
                Menu menu = new Menu();
                menu.addText("are you sure?", menu_IDs.menu_ignore);
                Menu_item multi = menu.addMultiItem("score limit", menu_IDs.menu_score_limit);
                multi.multiItems = new List<string> { "1000", "3000", "5000" };
                menu.addItem("locked", menu_IDs.menu_ai_difficulty).bEnabled = false;
                menu.addVolumeItem("sound volume", menu_IDs.menu_SFX, 99);

                // The text row cannot be selected, so the cursor starts on the multi row, and Up
                // from there stays put.
                Assert.Same(multi, menu.getSelectedItem());
                menu.selectPrevious();
                Assert.Same(multi, menu.getSelectedItem());
                // Down skips the disabled row and lands on the sound row. Down from that last row
                // stays put.
                menu.selectNext();
                Assert.Equal(menu_IDs.menu_SFX, menu.getSelectedItem().ID);
                menu.selectNext();
                Assert.Equal(menu_IDs.menu_SFX, menu.getSelectedItem().ID);
                // Volume stops at 100: two steps right from 99 give 100, not 101, and the game's
                // sound volume follows.
                menu.inputRight();
                menu.inputRight();
                Assert.Equal(100, menu.getSelectedItem().iVolume);
                Assert.Equal(100, play.Game.GetSoundVol());

                menu.selectPrevious();
                Assert.Same(multi, menu.getSelectedItem());
                // Left on the first value stays at 0. Four steps right then end on 2, the last
                // value, so both ends stop.
                menu.inputLeft();
                Assert.Equal(0, multi.iCurrMultiItem);
                menu.clearInput();
                for (int i = 0; i < 4; i++)
                {
                    menu.inputRight();
                    menu.clearInput();
                }
                Assert.Equal(2, multi.iCurrMultiItem);
                // Select steps forward and wraps from the last value to 0. With no clearInput
                // between, the second select leaves it at 0, where a new step would have given 1.
                menu.inputSelect();
                Assert.Equal(0, multi.iCurrMultiItem);
                menu.inputSelect();
                Assert.Equal(0, multi.iCurrMultiItem);
            }
        }

        [Fact]
        public void Trial_ForcesSetupChoicesAndLocksRows_FullModeGivesThemBack()
        {
            using (Play play = new Play())
            {
                play.ToTitle();
                // In trial the getters report the forced 1, 0, 0 whatever is set, but the setters
                // still store the values asked for.
                play.Game.SetAISelection(2);
                play.Game.SetPowerUpSelection(1);
                play.Game.SetScoreSelection(3);
                Assert.Equal(new[] { 1, 0, 0 }, new[] { play.Game.GetAISelection(), play.Game.GetPowerUpSelection(), play.Game.GetScoreSelection() });

                // Once trial is off, the stored 2, 1, 3 come back.
                Guide.IsTrialMode = false;
                try
                {
                    Assert.Equal(new[] { 2, 1, 3 }, new[] { play.Game.GetAISelection(), play.Game.GetPowerUpSelection(), play.Game.GetScoreSelection() });
                    // The menu must be rebuilt to show the change; Buy is gone once the game is
                    // not in trial.
                    play.Fsm.TitleState.RecreateMenu();
                    play.Frame(2);
                    Assert.Null(play.Menu.getItemByID(menu_IDs.menu_buy));
                    play.Choose(menu_IDs.menu_start);
                    Assert.True(play.Menu.getItemByID(menu_IDs.menu_ai_difficulty).bEnabled);
                    Assert.True(play.Menu.getItemByID(menu_IDs.menu_score_limit).bEnabled);
                    Assert.Null(play.Menu.getItemByID(menu_IDs.menu_trial_message));
                    Assert.Equal(3, play.Menu.getItemByID(menu_IDs.menu_score_limit).iCurrMultiItem);
                }
                finally
                {
                    // Trial is turned back on even if an assertion fails, so later code sees trial
                    // again.
                    Guide.IsTrialMode = true;
                }
            }
        }

        [Fact]
        public void Save_ComesBackOnLoad_AndASaveOfAnotherVersionIsIgnored()
        {
            using (Play play = new Play())
            {
                play.ToTitle();
                // SaveOptions writes 40 to disk, and LoadOptions replaces the 90 held in memory
                // with it.
                play.Game.SetMusicVol(40);
                play.Game.SaveOptions();
                play.Game.SetMusicVol(90);
                play.Game.LoadOptions();
                Assert.Equal(40, play.Game.GetMusicVol());

                // A save one version behind is not loaded, so its volume of 11 never replaces the
                // 40.
                Play.WriteSave(Game1.SaveGameData.CURR_VERSION - 1, 11);
                play.Game.LoadOptions();
                Assert.Equal(40, play.Game.GetMusicVol());
            }
        }

        [Fact]
        public void Sound_EveryCueTheGamePlaysIsInTheSoundBank()
        {
            using (Play play = new Play())
            {
                // Every cue name the game uses is played, so a name missing from the sound bank
                // fails the test.
                foreach (string cue in new[] { "MenuSelect", "MenuMove", "Three", "Two", "One", "Go", "wall", "miss", "bat", "lastball",
                                               "GameOver", "SpeedUp", "Lengthen", "Inversion", "Invisiball", "Impossiball", "SlowDown" })
                    play.Game.PlaySound(cue);
                // Frames run so that the audio engine handles the cues just played.
                play.Frame(2);
            }
        }

        [Fact]
        public void Scoring_RemovesTheBallCountsThePointAndEndsTheGameAtTheLimit()
        {
            using (Play play = new Play())
            {
                play.BeginMatch();
                StateMain main = play.Fsm.MainState;
                // A limit of 2, below any limit the menu offers, so two points end the game.
                main.SetScoreLimit(2);

                // With these arguments the point goes to player 1 and one ball is taken out of
                // play.
                Play.Call(main, "PointScored", 0, 1);
                Assert.Equal(1, play.Main<int[]>("m_aiPlayerScores")[1]);
                Assert.Equal(Ball.MAX_BALLS - 1, play.Main<int>("m_iNumBalls"));
                Assert.False(play.Main<bool>("m_bGameOver"));

                // The second point reaches the limit of 2 and ends the game; player 0 still has
                // nothing.
                Play.Call(main, "PointScored", 0, 1);
                Assert.True(play.Main<bool>("m_bGameOver"));
                Assert.Equal(0, play.Main<int[]>("m_aiPlayerScores")[0]);
            }
        }

        [Fact]
        public void Serve_TheLastBallScoredResetsAllBallsAndTheAiServe()
        {
            using (Play play = new Play())
            {
                play.BeginMatch();
                StateMain main = play.Fsm.MainState;
                Ball[] balls = play.Main<Ball[]>("theBalls");
                Bat[] bats = play.Main<Bat[]>("theBats");
                // Only one ball is left, no serve is pending, the AI has finished serving and ball
                // 0 is off-center, so scoring it is the last-ball case.
                Play.Set(main, "m_iNumBalls", 1);
                Play.Set(main, "m_bIsServe", false);
                bats[1].m_eServeState = AI_SERVE_STATE.AISS_DONE;
                balls[0].xCenter = new Vector2(5.0f, 5.0f);

                Play.Call(main, "PointScored", 0, 1);

                // Scoring the last ball brings back all the balls and the serve and sends the AI
                // to the center again. Ball 0 is at the center, found by integer halves of the
                // viewport, and the first and last balls head in opposite directions.
                Assert.Equal(Ball.MAX_BALLS, play.Main<int>("m_iNumBalls"));
                Assert.True(play.Main<bool>("m_bIsServe"));
                Assert.Equal(AI_SERVE_STATE.AISS_GO_TO_CENTER, bats[1].m_eServeState);
                Microsoft.Xna.Framework.Graphics.Viewport view = play.Game.GraphicsDevice.Viewport;
                Assert.Equal(new Vector2(view.Width / 2, view.Height / 2), balls[0].xCenter);
                Assert.True(balls[0].xVelocity.X < 0.0f && balls[Ball.MAX_BALLS - 1].xVelocity.X > 0.0f);
            }
        }

        [Fact]
        public void Ball_BouncesOffABatFaceFromThePointOfContact()
        {
            using (Play play = new Play())
            {
                play.BeginMatch();
                StateMain main = play.Fsm.MainState;
                Ball[] balls = play.Main<Ball[]>("theBalls");
                Bat[] bats = play.Main<Bat[]>("theBats");
                // Only ball 0 is in play, and the bat's previous center matches its current one,
                // so the bat counts as still.
                Play.Set(main, "m_iNumBalls", 1);
                bats[1].xPrevCenter = bats[1].xCenter;
                // fFace is the x at which the ball's center touches the bat's left face. With a
                // bat center of 1200, width 20 and radius 8, it is 1182.
                float fFace = bats[1].xCenter.X - 0.5f * bats[1].xDim.X - balls[0].fRadius;
                // The ball starts 14 short of the face and moves right at 1200 per second. One
                // step of 1/60 s covers 20, which would carry it 6 past the face.
                balls[0].xCenter = new Vector2(fFace - 14.0f, bats[1].xCenter.Y);
                balls[0].xVelocity = new Vector2(1.0f, 0.0f);
                balls[0].fBallSpeed = 1200.0f;

                Play.Call(main, "UpdateBall", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0)));

                // The ball is put back on the face to one decimal and turned left, and bat 1 is
                // marked as the one that hit it.
                Assert.Equal(fFace, balls[0].xCenter.X, 1);
                Assert.True(balls[0].xVelocity.X < 0.0f);
                Assert.Equal(1, balls[0].iLastHitBy);
            }
        }

        [Fact]
        public void PowerUps_InvertTheOpponentAndRunOutByTimeOrByHits()
        {
            using (Play play = new Play())
            {
                play.BeginMatch();
                StateMain main = play.Fsm.MainState;
                Bat[] bats = play.Main<Bat[]>("theBats");
                // Because the opponent holds an inversion, W now moves bat 0 down, which makes its
                // Y larger, the reverse of Job04.
                bats[1].m_ePowerUp = POWER_UP_TYPE.PWRUP_INVERSION;
                bats[1].m_fPowerUpTimer = 5.0f;
                float fStartY = bats[0].xCenter.Y;
                play.Hold(Keys.W);
                play.Frame(5);
                play.Hold();
                Assert.True(bats[0].xCenter.Y > fStartY);

                // The timer starts at 5 seconds. After 4.9 seconds the inversion still holds, and
                // 0.2 more take it past 5 and clear it to PWRUP_MAX.
                Play.Call(main, "UpdatePowerUps", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(4.9)));
                Assert.Equal(POWER_UP_TYPE.PWRUP_INVERSION, bats[1].m_ePowerUp);
                Play.Call(main, "UpdatePowerUps", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.2)));
                Assert.Equal(POWER_UP_TYPE.PWRUP_MAX, bats[1].m_ePowerUp);

                // The longer bat ends by hits rather than by time: it is still held at the start
                // of each of the five rounds and is gone after the fifth. Setting the time since
                // the last counted hit to 1.5 before each round lets that round's hits count.
                bats[0].m_ePowerUp = POWER_UP_TYPE.PWRUP_LONGER_BAT;
                for (int i = 0; i < 5; i++)
                {
                    Assert.Equal(POWER_UP_TYPE.PWRUP_LONGER_BAT, bats[0].m_ePowerUp);
                    bats[0].m_fTimeSinceLastIncrementedHitsDuringPowerUp = 1.5f;
                    Play.Call(main, "BatHitBall", 0, bats[0].xCenter);
                    Play.Call(main, "BatHitBall", 0, bats[0].xCenter);
                }
                Assert.Equal(POWER_UP_TYPE.PWRUP_MAX, bats[0].m_ePowerUp);
            }
        }

        [Fact]
        public void Ai_PredictsWhereTheBallCrossesItsLineFoldingWallBounces()
        {
            using (Play play = new Play())
            {
                play.BeginMatch();
                StateMain main = play.Fsm.MainState;
                float fHeight = play.Game.GraphicsDevice.Viewport.Height;
                Vector2 start = new Vector2(100.0f, fHeight / 2);
                // GetBallCrossPt takes the start point, the direction, the distance and an error
                // added to the crossing height.
                Func<Vector2, float, Vector2> cross = (dir, fError) => (Vector2)Play.Call(main, "GetBallCrossPt", start, dir, 100.0f + fHeight, fError);

                // A straight shot crosses at the start height plus the error of 10. The X of each
                // expected result is 0, 1 or 2 according to how the direction meets the walls.
                Assert.Equal(new Vector2(0.0f, fHeight / 2 + 10.0f), cross(new Vector2(1.0f, 0.0f), 10.0f));
                Assert.Equal(new Vector2(1.0f, 0.5f * fHeight), cross(new Vector2(1.0f, 1.0f), 0.0f));
                Assert.Equal(new Vector2(2.0f, 0.5f * fHeight), cross(new Vector2(1.0f, -2.0f), 0.0f));
                Assert.Equal(new Vector2(0.0f, start.Y), cross(new Vector2(0.0f, 1.0f), 0.0f));
            }
        }

        [Fact]
        public void Ai_NoticesAnInversionAndItsEndOnlyAfterHalfASecond()
        {
            using (Play play = new Play())
            {
                play.BeginMatch();
                StateMain main = play.Fsm.MainState;
                Bat[] bats = play.Main<Bat[]>("theBats");
                // IamInverted asks whether AI bat 1 believes its controls are inverted.
                Func<bool> inverted = () => (bool)Play.Call(main, "IamInverted", 1);

                // The opponent's inversion is not noticed while the AI's timer is at 0.4. At 0.6
                // the test makes one call and then checks that the next call reports true.
                bats[0].m_ePowerUp = POWER_UP_TYPE.PWRUP_INVERSION;
                Assert.False(inverted());
                bats[1].m_fAiInvertTimer = 0.4f;
                Assert.False(inverted());
                bats[1].m_fAiInvertTimer = 0.6f;
                inverted();
                Assert.True(inverted());

                // The end of the inversion is noticed the same way: it is still reported at 0.4
                // and no longer reported after the timer passes 0.5.
                bats[0].m_ePowerUp = POWER_UP_TYPE.PWRUP_MAX;
                Assert.True(inverted());
                bats[1].m_fAiInvertTimer = 0.4f;
                Assert.True(inverted());
                bats[1].m_fAiInvertTimer = 0.6f;
                inverted();
                Assert.False(inverted());
            }
        }

        [Fact]
        public void ScreenSettings_StayWithinTheirBounds()
        {
            using (Play play = new Play())
            {
                play.ToMainMenu();
                play.Choose(menu_IDs.menu_options);
                play.Choose(menu_IDs.menu_screen);
                Assert.True(play.Until(() => play.State == play.Fsm.ScreenSizeState, 2));

                // The values start just outside the bounds, and the keys are held for 1.5 seconds
                // toward those bounds. The position ends capped at 0.2 and the size floored at
                // 0.8.
                play.Game.SetScreenPosUnit(new Vector2(0.19f, 0.19f));
                play.Game.SetScreenDimUnit(new Vector2(0.81f, 0.81f));
                play.Hold(Keys.D, Keys.S, Keys.Left, Keys.Up);
                play.Seconds(1.5);
                Assert.Equal(new Vector2(0.2f, 0.2f), play.Game.GetScreenPosUnit());
                Assert.Equal(new Vector2(0.8f, 0.8f), play.Game.GetScreenDimUnit());

                // The keys now push the other way, and the position ends at 0 and the size at 1,
                // their other bounds.
                play.Game.SetScreenPosUnit(new Vector2(0.01f, 0.01f));
                play.Game.SetScreenDimUnit(new Vector2(0.99f, 0.99f));
                play.Hold(Keys.A, Keys.W, Keys.Right, Keys.Down);
                play.Seconds(1.5);
                Assert.Equal(Vector2.Zero, play.Game.GetScreenPosUnit());
                Assert.Equal(Vector2.One, play.Game.GetScreenDimUnit());
            }
        }
    }
}
