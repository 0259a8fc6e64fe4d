/*
 * Runs a timed shooting challenge while the firingRangeStarted flag is set. Picking something up
 * starts the clock, locks the door and starts the music, and a GO image jitters for the first half
 * second before fading. When the shared targetsRemaining count is zero, the fanfare plays once and
 * the door reopens. The finishing time is kept in the static currentTime, and the
 * firingRangeCompleted event is queued when no other event is running. Clearing the flag puts the
 * clock back to idle.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class FiringRangeManager : SpriteAnimator
    {
        /// <summary>
        /// Static, so it keeps the first finishing time across instances; it is written only while
        /// it is still -1.
        /// </summary>
        public static float currentTime = -1;
        /// <summary>
        /// -1 means idle; from 0 upward it counts by 0.016 per update while running.
        /// </summary>
        private float timer;
        private TextureSprite imgGo;
        private GuiUpdater guiUpdater;

        private bool timerStarted;
        private int goStep;
        private Vector2 goOrig;

        /// <summary>
        /// Static count of targets still standing; zeroed by the constructor and compared to 0 to
        /// decide victory.
        /// </summary>
        public static int targetsRemaining;

        private bool playedFanfare = false;

        public FiringRangeManager(Level level, TextureSprite self)
            : base(level.sprites, self)
        {
            timer = -1;
            goStep = 0;
            timerStarted = false;

            targetsRemaining = 0;


            imgGo = new TextureSprite(_spriteHandler, "imgGo", 92, 56);
            imgGo.X = 150;
            imgGo.Y = 120;
            goOrig = new Vector2(imgGo.X, imgGo.Y);
            imgGo.Alpha = 0f;
            imgGo.Visible = true;
            imgGo.SpriteRenderer.loadTexture();
            level.guiLayer.AddSprite(imgGo);

            guiUpdater = level.heroMove.GuiUpdater;

            level.sprites.AddCustomEvent("firingRangeCompleted");
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (level.CurrentPlayerInfo.gameFlags.ContainsKey("firingRangeStarted"))
            {

                UpdateTimer();
                UpdateGoSignal();

                if(Victory)
                {
                    if (level.gameEvents.isEmpty())
                    {
                        // Queued only when the event queue is empty, so it is not stacked while
                        // another event is running.
                        level.availableEvents["firingRangeCompleted"].AddNextEvent(null, null);
                    }
                }
            }
            else
            {
                Reset();
            }
        }

        private void UpdateGoSignal()
        {
            if(timer > 0 && timer < 0.5)
            {
                imgGo.Alpha = 1;
                
                int newX = 0;
                int newY = 0;

                // Jitter pattern: steps 0-1 move up, 2-3 right and down, 4-5 up, and 6 left and
                // down. Step 6 then makes goStep -1, which leaves the image at its origin for one
                // update before the cycle restarts at 0.
                switch (goStep)
                {
                    case 0:
                    case 1:
                        newX = 0;
                        newY = -2;
                        break;
                    case 2:
                    case 3:
                        newX = 2;
                        newY = 2;
                        break;
                    case 4:
                    case 5:
                        newX = 0;
                        newY = -2;
                        break;
                    case 6:
                    case 7:
                        newX = -2;
                        newY = 2;
                        goStep = -2;
                        break;
                    default:
                        break;
                }
                goStep++;
                imgGo.X = (int)goOrig.X + newX;
                imgGo.Y = (int)goOrig.Y + newY;
            }
            else if (timer < 3 && timer > 1)
            {
                // Once past one unit the image fades over about 67 updates; between 0.5 and 1 it
                // stays fully opaque.
                imgGo.Alpha -= 0.015f;
            }

        }

        private bool Victory
        {
            get
            {
                bool victory = false;

                if (targetsRemaining == 0)
                {
                    victory = true;
                }

                return victory;
            }
        }

        private void UpdateTimer()
        {
            


            if (!Victory)
            {
                // The clock starts on the first update in which the hero is carrying something,
                // and not again until Reset.
                if (!timerStarted && level.heroMove.isCarrying)
                {

                    timerStarted = true;
                    timer = 0;

                    AudioManager.StopGroundMusic();
                    AudioManager.PlaySound("FiringRangeManagerGo", " sndShootingRangeGo");


                    Sprite door = level.doorListTouch["VellieDoor"];

                    // Locks the exit door for the run; the victory branch sets it back to 1.
                    door.AlterableValues["active"] = 0;

                    level.CurrentPlayerInfo.gameFlags.Remove("hideTimer");

                }


                if (!level.CurrentPlayerInfo.gameFlags.ContainsKey("hideTimer"))
                {
                    // Keeps the clock cleared until the run begins, unless hideTimer is set.
                    if (!timerStarted)
                    {
                        timer = -1;
                    }
                }

                // The clock stops counting at 99.
                if (timerStarted && timer < 99)
                {

                    // The loop starts only after the go sound has ended, and restarts whenever it
                    // stops.
                    if (!AudioManager.isSoundPlaying("sndShootingRangeGo") && !AudioManager.isSoundPlaying("musicShootingRangeLoop01"))
                    {
                        AudioManager.PlaySound("FiringRangeManagerLoop", "musicShootingRangeLoop01");
                    }

                    // About one unit per 62.5 updates; for example, 60 updates add 0.96.
                    timer += 0.016f;

                }


                guiUpdater.ClockTime = timer;
            }
            else
            {


                // playedFanfare is not cleared by Reset, so the fanfare and door unlock happen
                // once per manager.
                if (!this.playedFanfare) { 
                    this.playedFanfare = true;
                    AudioManager.StopAllSounds();
                    AudioManager.PlaySound("FiringRangeManagerFanfare", "sndShootingRangeFanfare");


                    Sprite door = level.doorListTouch["VellieDoor"];

                    door.AlterableValues["active"] = 1;
                }

                if (currentTime == -1)
                {
                    currentTime = timer;
                }

                guiUpdater.ClockFlashing = true;

                // After victory the timer keeps counting by a whole unit per update; this branch
                // only pushes it to the clock as -1 when hideTimer is set.
                timer++;

                if (level.CurrentPlayerInfo.gameFlags.ContainsKey("hideTimer"))
                {
                    guiUpdater.ClockTime = -1;
                }
            }
        }

        private void Reset()
        {
            timer = -1;
            timerStarted = false;
        }
    }
}
