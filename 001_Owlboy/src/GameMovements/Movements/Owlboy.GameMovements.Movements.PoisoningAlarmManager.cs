/*
 * Extends the alarm with a poison-gas stage. While the alarm runs, gas spewers switch on and a
 * green overlay builds up that poisons the hero once it peaks. Update first checks the sprite's
 * defined rectangles for the hero, then hands a time value to the nested PoisonGasManager before
 * the base update advances or resets timer. Inside a rectangle the gas is given a fixed three
 * seconds and the hero is poisoned directly every frame. Elsewhere the gas gets timer minus three
 * seconds, so spewers start once timer passes 0 and the overlay once it passes 180.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class PoisoningAlarmManager : AlarmManager
    {
        /// <summary>
        /// Timings here count update frames, 60 to a second.
        /// </summary>
        private const int Second = 60;
        private const int TimeBeforePoison = Second * 3;
        private readonly PoisonGasManager poisonManager;
        public PoisoningAlarmManager(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            poisonManager = new PoisonGasManager(level, self);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            poisonManager.LoadAdditionalContent();
        }

        /// <summary>
        /// Sets AlarmActive directly, skipping ActivateAlarm's minions, doors, events and music.
        /// With timer at 144, the first frame sends −36 to the gas, which starts the spewers at
        /// once. FadeOut turns on from the next frame, and the overlay begins building about 37
        /// frames later.
        /// </summary>
        public void StartPoison()
        {
            timer = 144;
            AlarmActive = true;
        }

        public override void Update(Sprite parent)
        {
            bool insidePoison = false;
            if (self.definedRectangles != null)
            {
                foreach (var rect in self.definedRectangles)
                {
                    if (level.hero.Intersects(rect))
                    {
                        insidePoison = true;
                    }
                }
            }
            // timer above 0 means the alarm has run for at least one frame, because the base
            // resets timer to 0 whenever it is inactive.
            if (insidePoison && timer > 0)
            {
                FadeOut = false;
                poisonManager.UpdatePoison(TimeBeforePoison, AlarmActive);
                level.heroMove.SetPoison(6, 3);
            }
            else
            {
                // After more than 144 frames of alarm, the red flash stops pulsing and slides to
                // zero.
                FadeOut = timer > 144;
                poisonManager.UpdatePoison(timer - TimeBeforePoison, AlarmActive);
            }
            base.Update(parent);
        }

        private class PoisonGasManager : SpriteAnimator
        {
            private readonly List<PoisonSpewer> spewers;
            private readonly TextureSprite overlay;
            private MistManager mistManager;
            private bool spewersActive;
            private GameCue sndPoison;
            public PoisonGasManager(Level level, TextureSprite self) : base(level, self)
            {
                // The level needs a layer named mistLayer. The green overlay is created there and
                // stretched to 1280x720.
                var targetLayer = level.layerDictionary["mistLayer"];
                overlay = TextureSprite.CreateSprite(level, "white", 32, 32, targetLayer, true);
                overlay.SetDestinationRectBounds(1280, 720);
                overlay.Tint = Microsoft.Xna.Framework.Color.LightGreen;
                overlay.Alpha = 0f;
                spewers = new List<PoisonSpewer>();
                sndPoison = new GameCue("gasCannonLoop");
            }

            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();
                // UpdatePoison writes mistManager.PoisonRatio on every call outside cutscenes, so
                // the level is expected to hold a MistManager interactor.
                mistManager = level.Interactors.Is<MistManager>();
                var spewerSet = level.Interactors.Are<PoisonSpewer>();
                spewers.AddRange(spewerSet);
            }

            public void UpdatePoison(int time, bool alarmActive)
            {
                // The overlay follows the camera even during cutscenes, while everything below is
                // frozen as long as one plays.
                if (overlay.Visible)
                {
                    overlay.SetPosition(level.cam.Left(), level.cam.Top());
                }

                if (level.CutsceneIsPlaying)
                    return;

                float target = 0.3f;

                // A time above −180 (timer above 0, outside the rectangles) arms the spewers and
                // the gas loop. spewersActive keeps this to once per activation.
                if (time > -TimeBeforePoison)
                {
                    if (alarmActive && !spewersActive)
                    {
                        spewersActive = true;
                        foreach (var spewer in spewers)
                        {
                            spewer.Activate();
                        }

                        if (!sndPoison.IsPlaying())
                        {
                            sndPoison.Play();
                            sndPoison.SetVolume(-32);
                        }
                    }
                }

                // Above zero, the overlay rises 0.001 per frame toward 0.3, which takes 300 frames
                // from nothing. Once there, it poisons the hero on frames where time is a multiple
                // of 60. Inside a rectangle time is fixed at 180, so that happens every frame.
                if (time > 0)
                {
                    overlay.Visible = true;
                    overlay.Alpha = overlay.Alpha.StepTowards(0.001f, target);
                    if (overlay.Alpha >= target && time % Second == 0)
                    {
                        level.heroMove.SetPoison(3, 3);
                    }
                }
                else
                {
                    // Otherwise the overlay drains ten times faster, 30 frames from its peak, and
                    // is hidden once it reaches zero.
                    overlay.Alpha = overlay.Alpha.StepTowards(0.01f, 0f);
                    if (overlay.Alpha == 0)
                    {
                        overlay.Visible = false;
                    }
                }
                // Spewers and sound stop as soon as the alarm is off, even while the overlay is
                // still draining.
                if (!alarmActive && spewersActive)
                {
                    spewersActive = false;
                    foreach (var spewer in spewers)
                    {
                        spewer.Deactivate();
                    }

                    if (sndPoison.IsPlaying())
                    {
                        sndPoison.Stop();
                    }
                }


                // Overlay strength relative to its 0.3 peak, so alpha 0.15 gives a ratio of 0.5
                // for the mist.
                float ratio = (overlay.Alpha / target);
                mistManager.PoisonRatio = ratio;
            }
        }
    }
}
