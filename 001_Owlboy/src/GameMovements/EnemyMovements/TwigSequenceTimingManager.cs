/*
 * Runs a timed sequence: a web attack on a guardian, then Twig's visit. The constructor builds the
 * Twig sprite with its TwigAtGuardian animator and stores the sprite on the level. An outside
 * caller feeds a tick count to UpdateAt, which fires each stage once and uses progress to remember
 * what has already run.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TwigSequenceTimingManager : SpriteAnimator
    {
        private readonly GuardianInChaseScene guardian;
        private readonly TwigAtGuardian twigAtGuardian;

        private enum Progress  { None, Webbed, Jumped, Spoken, Left, Yanked }
        private Progress progress;

        const int Second = 60;
        const int WebTime = 0 * Second;
        /// <summary>
        /// Targets are in ticks; with Second at 60, 120, 240 and 420 are 2, 4 and 7 Seconds.
        /// </summary>
        const int JumpTime = 120;
        const int SpeakTime = 240;
        const int LeaveTime = 420;

        public TwigSequenceTimingManager(Level level, TextureSprite self, GuardianInChaseScene guardian)
            : base(level, self)
        {
            this.guardian = guardian;

            TextureSprite twigSprite = TextureSprite.CreateSprite(level, GetTwigTextures(), 128, 128, 0, 0, self.Layer);
            twigAtGuardian = new TwigAtGuardian(level, twigSprite, guardian);
            twigSprite.AddAnimator(twigAtGuardian);

            // The key is "Twig", because the TwigAtGuardian constructor sets spriteID before this
            // line runs.
            level.storedSprites[twigSprite.spriteID] = twigSprite;
        }

        private string[] GetTwigTextures()
        {
            string[] heroAnims = { "spiderman" };
            string[] dejectedTwigAnims = new[] {
                "miss_strip6", "missDown_strip6", "missUp_strip6",
                "throwBox_strip9",
                "worried_strip3", "worriedTalk_strip6", "worriedEnd_strip2",
                "sad_strip3", "sadTalk_strip6",
                "cower_strip4", "cowerBack_strip2",
                "dejectedIdle", "dejectedBlink_strip4",
                "dejectedJumpUp_strip2", "dejectedJumpDown_strip3"
            }.Select(str => "Characters\\Twig\\" + str).ToArray();

            // The texture list starts with "spiderman", followed by the Twig textures with their
            // folder prefix.
            return heroAnims.Concat(dejectedTwigAnims).ToArray();
        }

        public void UpdateAt(uint tick)
        {
            // The web stage is a separate if, so it can fire on the same call as one of the
            // chained stages below. Those chained stages advance at most one per call.
            if (IsCloseTo(tick, WebTime, Progress.Webbed))
            {
                // Offsets are measured from the guardian head, so each bullet starts far up and to
                // the left and closes in.
                SpawnBullet(-1000, -1000);
                SpawnBullet(-600, -1000);
                SpawnBullet(-1200, -1200);

                Delay(10, WebShotSound1);
                Delay(30, WebShotSound2);
                Delay(50, WebShotSound3);

                progress = Progress.Webbed;
            }

            if (IsCloseTo(tick, JumpTime, Progress.Jumped))
            {
                level.CutsceneManager.RequestCutsceneBars("cutscene");
                guardian.CenterGuardian = true;

                twigAtGuardian.active = true;
                twigAtGuardian.JumpDown();

                progress = Progress.Jumped;
            }
            else if (IsCloseTo(tick, SpeakTime, Progress.Spoken))
            {
                twigAtGuardian.Speak();

                progress = Progress.Spoken;
            }
            else if (IsCloseTo(tick, LeaveTime, Progress.Left))
            {
                twigAtGuardian.JumpUp();

                progress = Progress.Left;
            }
        }

        private void WebShotSound1()
            => AudioManager.PlaySound("TwigAtGuardianWebSwish1", "sndWebshotFast");

        private void WebShotSound2()
            => AudioManager.PlaySound("TwigAtGuardianWebSwish2", "sndWebshot");

        private void WebShotSound3()
            => AudioManager.PlaySound("TwigAtGuardianWebSwish3", "sndWebshotFast");

        private void SpawnBullet(int x, int y)
        {
            TextureSprite webBullet = TextureSprite.CreateSprite(level,
                "Bullets\\webBullet_17x14", 17, 14,
                self.Pos, level.spriteLayer);

            GuardianWebBullet webBulletMove = new GuardianWebBullet(level, webBullet, guardian.Head, x, y);
            // Shoot runs before AddAnimator, so pos and velocity are set before the first Update.
            webBulletMove.Shoot();

            webBullet.AddAnimator(webBulletMove);
        }

        /// <summary>
        /// A stage fires only once. It never fires when progress already equals guard, fires at
        /// once when the tick is past target and progress is behind, and otherwise fires within ±2
        /// ticks of target. Example: if the first call brings tick 500, Webbed and Jumped fire
        /// together, then Spoken and Left fire on the next two calls.
        /// </summary>
        private bool IsCloseTo(uint ticks, int target, Progress guard)
        {
            if (progress == guard)
                return false;

            if (ticks > target && progress < guard)
                return true;

            return target - 2 <= ticks && ticks <= target + 2;
        }
    }
}
