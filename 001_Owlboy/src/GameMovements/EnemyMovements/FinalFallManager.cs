/*
 * Stages a scripted ending fall on a frame counter: delay starts at 700, drops every Update into
 * negative values, and fixed values of it trigger each stage. The hero is held in a fall animation
 * and swayed around x 391 while the camera pans with earthPosY. Speedlines spawn from a pool below
 * the screen and rise, and the backdrop tints toward yellow. Later the wind fades, a black overlay
 * darkens the screen, end-credit music starts, and the CreditSequence stored as "Credits" is
 * shown, which freezes the pan. Pressing back, or reaching delay -8000 while fully faded in, fades
 * to black and changes map after 120 frames.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    internal class FinalFallManager : SpriteAnimator
    {
        private readonly TextureSprite blackOverlay;
        private readonly Pool<EndingSpeedline> speedlines;
        private GameCue windSound;
        private int delay;
        private TextureSprite planet;
        private int speedlineDelay;
        private bool startedCredits;

        private float velY;
        private TextureSprite owlboyLogo;
        private float posY;
        private float earthVelY;
        private float earthPosY;
        private float stopY;
        private float sinStep;
        private float ratio;
        private float windVolume;
        private bool fading;
        public FinalFallManager(Level level, TextureSprite self) : base(level, self)
        {
            // A 2000x2000 black sprite repositioned to the screen's top-left every frame; its
            // alpha serves as the fade to black.
            blackOverlay = TextureSprite.CreateSprite(level, "white", 32, 32, 0, 0, level.layerDictionary["aboveAboveLayer"], true);
            blackOverlay.Tint = Color.Black;
            blackOverlay.SetDestinationRectBounds(2000, 2000);
            blackOverlay.Alpha = 0;
            speedlines = Pool.CreateAnims<EndingSpeedline>(level, 20, @"levels\dream\speedLines_22x182", 22, 182);
            level.cam.setTarget(391, 193);
            delay = 700;
            // The frame starts fully faded over a white back buffer with no transition time.
            // Update then lowers ScreenFade by 1 per frame, a 255-frame fade in from white.
            level.MainGameFrame.BackBufferColor = Color.White;
            level.MainGameFrame.TransitionOnTime = TimeSpan.FromSeconds(0);
            level.MainGameFrame.ScreenFade = 255;
            level.CutsceneManager.RequestCutsceneBars("cutscene");
            windVolume = -96f;
            windSound = new GameCue("Windy");
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // The centered origin makes SetPosition(cam.Pos) in Update place the logo on the
            // camera center.
            owlboyLogo = (TextureSprite)level.storedSprites["Logo"];
            owlboyLogo.setOriginMiddle();
            owlboyLogo.Alpha = 0;

            earthPosY = 0;
            posY = 230;
            level.hero.X = 391;
            earthVelY = 0.08f;
        }

        public void SetPanSpeed(float panSpeed)
        {
            earthVelY = panSpeed;
        }

        public void SetStopY(float stop)
        {
            stopY = stop;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // earthPosY grows by earthVelY each frame; until the credits start, the camera y is
            // 193 plus this accumulated pan.
            earthPosY += earthVelY;

            if (!startedCredits)
            {
                level.cam.y = 193 + earthPosY;
                posY += 0.05f;
            }


            // Re-applied every frame, so player movement stays off and the fall animation keeps
            // playing.
            level.heroMove.active = false;
            level.hero.Animator.PlayAnimation("fall", false);

            
            delay--;

            // ratio drives the backdrop tint at 0.0002 per frame, which doubles once delay reaches
            // zero; it stands at 0.14 when delay hits 0.
            ratio += 0.0002f;
            if (delay <= 0)
            {
                // After the countdown, the hero speeds up by 0.001 per frame on top of the 0.05
                // drift applied above.
                velY += 0.001f;
                velY = velY.Max(4);
                ratio += 0.0002f;
            }

            var startColor = Color.FromNonPremultiplied(255, 255, 220, 255);
            var targetColor = Color.FromNonPremultiplied(255, 255, 0, 255);
            level.backdropColor = Tween.ByFunction(startColor, targetColor, ratio, Tween.LinearTween);

            sinStep += 0.02f;
            posY += velY;

            // Horizontal sway: a sine of amplitude 5 around x 391, its phase advancing 0.02 per
            // frame.
            level.hero.X = 391 + (int)(Geometry.Sin(sinStep) * 5f);
            level.hero.Y = (int)posY;

            speedlineDelay--;
            // A speedline spawns every 5 frames. posX lands between 150 and half the screen width
            // from center, biased by the eased random ratio, then goes to either side with even
            // odds. With a 640-wide screen, that is 150 to 320. spawnY falls within one screen
            // height below the camera bottom.
            if (speedlineDelay <= 0)
            {
                var totalWidth = level.cam.getRealScreenWidth();
                var widthRatio = Tween.ByFunction(0, 1, Utility.Randomize(1f), Tween.EaseOutSine);
                var posX = (int)Tween.ByFunction(150, totalWidth / 2f, widthRatio, Tween.LinearTween);
                posX = Utility.Randomize(1f) < 0.5f ? posX : -posX;

                var spawnX = 391 + posX;
                var spawnY = level.cam.Bottom() + Utility.Randomize(level.cam.getRealScreenHeight());

                var selectLayer = Utility.Randomize(1f) > 0.5f ? level.layerDictionary["aboveLayer"] : level.spriteLayer;
                var speedline = speedlines.PlaceParticle(spawnX, spawnY, selectLayer);
                // When PlaceParticle returns no value, this spawn is skipped and the 5-frame wait
                // still restarts.
                if (speedline.HasValue)
                {
                    speedline.Value.self.IsFlipped = GamedevUtility.Utility.Randomize(1f) < 0.5f;
                    // Speedlines rise 23 pixels per frame.
                    speedline.Value.Velocity = new Vector2(0, -23f);
                }

                speedlineDelay = 5;
            }

            if (delay <= -500)
            {
                float volumeTarget = -96f;
                windVolume = windVolume.StepTowards(0.1f, volumeTarget);

                var startFade = 700;
                // |delay| is capped at 700, so the overlay darkens from 500 to 700 and stays black
                // after: (600-500)/200 = 0.5, (700-500)/200 = 1.
                var rawDelay = Utility.Max(Utility.Abs(delay), startFade) - 500;
                var fade = (float)rawDelay / 200;
                fade = Utility.Clamp(fade, 0f, 1f);
                blackOverlay.Alpha = fade;
            }
            else
            {
                // Before delay -500, the wind rises by 0.5 per frame toward full volume and is
                // restarted whenever it stops playing.
                windVolume = windVolume.StepTowards(0.5f, AudioManager.MaxVolume);
                if (!windSound.IsPlaying())
                {
                    windSound.Play(windVolume);
                }
            }

            owlboyLogo.SetPosition(level.cam.Pos);
            // This exact-equality check passes once, so the music starts a single time, 1660
            // frames in. The credits start at -1260, 300 frames later.
            if (delay == -960)
            {
                AudioManager.PlayMusicGround("endCredits");
            }
            else if (delay <= -1260 && !startedCredits)
            {
                // startedCredits also stops the camera pan and the slow drift at the top of
                // Update.
                startedCredits = true;
                level.cam.HideCursor = true;
                var creditSequence = level.storedSprites["Credits"].GetAnimator<CreditSequence>();
                creditSequence.Show();
                level.CutsceneManager.CancelCutsceneBarRequest("cutscene");
            }

            // && binds tighter than ||, so pressing back skips at any time, while the automatic
            // exit also needs the screen to be fully faded in. This test runs only until the
            // fade-out has begun.
            if (!fading && (Input.State.BackPressed || delay == -8000 && level.MainGameFrame.ScreenFade == 0))
            {
                // fading guards the test, so GoToEndScene is scheduled only once.
                fading = true;
                AudioManager.FadeGroundMusic();
                Delay(120, GoToEndScene);
            }

            level.guiUpdater.healthBar.Hide = true;

            // Camera center minus half the screen size puts the overlay at the screen's top-left.
            blackOverlay.X = (int)level.cam.x - level.cam.getRealScreenWidth() / 2;
            blackOverlay.Y = (int)level.cam.y - level.cam.getRealScreenHeight() / 2;

            if (startedCredits || fading)
            {
                // Once credits start or the exit fade begins, the wind volume is also stepped
                // toward -1000.
                windVolume = windVolume.StepTowards(0.1f, -1000f);
            }

            if (windSound != null)
            {
                windSound.SetVolume(windVolume);
            }


            // While fading, the back buffer turns black and ScreenFade climbs 3 per frame to 255,
            // which takes 85 frames, inside the 120-frame wait before GoToEndScene. Otherwise it
            // falls 1 per frame toward 0.
            if (fading)
            {
                level.MainGameFrame.BackBufferColor = Color.Black;
                level.MainGameFrame.ScreenFade = level.MainGameFrame.ScreenFade.StepTowards(3, 255);
            }
            else
            {
                level.MainGameFrame.ScreenFade = level.MainGameFrame.ScreenFade.StepTowards(1, 0);
            }
        }


        /// <summary>
        /// Runs from the Delay call once the exit fade has started, moving the hero to the
        /// "oceanView" map.
        /// </summary>
        private void GoToEndScene()
        {
            level.heroMove.MoveToMap("oceanView", 200, 400, true);
        }
    }
}
