/*
 * Stages the Vellie dream scene at load. It makes the hero and the professor glow, sets cutscene
 * positions for the townsfolk, fixes the day-night cycle at 1260 and stops it, and removes
 * sprinting, the three companions and the HUD. It also dims each named layer through
 * FadeLayersToColors and adds one collision block. After that, Update runs a one-shot countdown:
 * once delay is given a value, the hero plays anim on the update where the count reaches zero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerVellieDream : LevelManager
    {
        /// <summary>
        /// Countdown in updates before anim plays; null means no animation is pending.
        /// </summary>
        public int? delay;
        public string anim;

        public LevelManagerVellieDream(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            level.hero.AddAnimator(new GlowingNPC(level, level.hero));
            var professor = (TextureSprite)level.storedSprites["Professor"];
            var mechanic = (TextureSprite)level.storedSprites["Mechanic"];
            var cutSceneAlphonse = (TextureSprite)level.storedSprites["CutsceneAlphonse"];
            professor.AddAnimator(new GlowingNPC(level, professor));
            // The mechanic and the cutscene Alphonse keep their PickUpNPC animators, but those
            // animators are switched off.
            mechanic.MustGetAnimator<PickUpNPC>().active = false;
            cutSceneAlphonse.MustGetAnimator<PickUpNPC>().active = false;
            SetRelativeCutscenePos("Toby", -40, null);
            var vellieProgress = Flag("VellieProgress");
            var asio = Flag("Asio");
            // Mentor gets its cutscene position only when VellieProgress is not 15 and Asio is not
            // 1.
            var NotIntoButSleepingAfterIntro = vellieProgress == 15;
            var asioStateIsOne = asio == 1;
            if (!NotIntoButSleepingAfterIntro && !asioStateIsOne)
                SetRelativeCutscenePos("Mentor", 60, null);
            SetRelativeCutscenePos("Mandolyn", -60, null);
            GetAnimator<MandolynAnimationController>("Mandolyn").canMove = false;
            SetRelativeCutscenePos("Bomboman", -60, null);
            GetAnimator<Bomboman>("Bomboman").DisableDrumSounds = true;
            SetRelativeCutscenePos("Professor", -60, null);
            SetRelativeCutscenePos("Bonacci", 50, null);
            SetRelativeCutscenePos("Fib", -60, null);
            SetRelativeCutscenePos("Mechanic", -30, null);
            SetRelativeCutscenePos("GuardLeft", 50, null);
            SetArrowTopOffset("GuardLeft", -20);
            SetRelativeCutscenePos("GuardRight", -40, null);
            SetArrowTopOffset("GuardRight", -20);
            SetRelativeCutscenePos("Solus", -60, null);
            SetRelativeCutscenePos("Sleepy", 60, null);
            SetRelativeCutscenePos("BirdGuy", -60, null);
            SetRelativeCutscenePos("PropellerHead", -60, null);
            SetRelativeCutscenePos("Kid", -40, null);
            var kid = GetAnimator<Kid>("Kid");
            // The kid can be picked up if either KidAndGeddy or Kid equals 3; any other values
            // leave it unable to be picked up.
            kid.CanBePickedUp = Flag("KidAndGeddy") == 3 || Flag("Kid") == 3;
            SetRelativeCutscenePos("Kernelle", 60, null);
            SetRelativeCutscenePos("Strix", 60, null);
            SetRelativeCutscenePos("CutsceneAlphonse", -30, null);
            SetRelativeCutscenePos("Spiderguy", 30, null);
            var dayNightCycleManager = GetAnimator<DayNightCycleManager>("DayNightCycleManager");
            // The cycle is set to 1260 and then deactivated, so the dream keeps that time for as
            // long as the cycle stays inactive.
            dayNightCycleManager.SetTime(1260, true);
            dayNightCycleManager.SetActive(false);
            level.heroMove.DisableSprint = true;
            level.Unlocks.GeddyUnlocked = false;
            level.Unlocks.AlphonseUnlocked = false;
            level.Unlocks.TwigUnlocked = false;
            level.guiUpdater.healthBar.Hide = true;
            level.guiUpdater.ShowGunnerHud(false);
            // FlameBar is checked for null before it is hidden, while the health bar is used
            // directly.
            if (level.guiUpdater.FlameBar != null) level.guiUpdater.FlameBar.Hide = true;
            self.UpdateOffscreen = true;
            var fadeLayers = GetAnimator<FadeLayersToColors>("FadeLayersToColors");
            // Each call takes a layer name, three colour channels and a fourth value. The back
            // parallax layers go from 25 down to 7, and the front layers go to black, with the
            // fourth value falling from 220 to 170 on the top layers.
            fadeLayers.SetLayerFade("nightSkyLayer", 40, 40, 40, 150);
            fadeLayers.SetLayerFade("para03", 25, 25, 25, 255);
            fadeLayers.SetLayerFade("para04", 24, 24, 22, 255);
            fadeLayers.SetLayerFade("para05", 20, 20, 20, 255);
            fadeLayers.SetLayerFade("para06", 17, 17, 17, 255);
            fadeLayers.SetLayerFade("para07", 15, 15, 20, 255);
            fadeLayers.SetLayerFade("para08", 10, 10, 15, 255);
            fadeLayers.SetLayerFade("para09", 7, 7, 12, 220);
            fadeLayers.SetLayerFade("para09Leaves", 5, 5, 10, 11);
            fadeLayers.SetLayerFade("backLayer", 10, 10, 15, 220);
            fadeLayers.SetLayerFade("behind_main", 0, 0, 0, 220);
            fadeLayers.SetLayerFade("wallsAnim", 0, 0, 0, 220);
            fadeLayers.SetLayerFade("walls", 0, 0, 0, 220);
            fadeLayers.SetLayerFade("spriteLayer", 0, 0, 0, 220);
            fadeLayers.SetLayerFade("above1", 0, 0, 0, 220);
            fadeLayers.SetLayerFade("above2", 0, 0, 0, 220);
            fadeLayers.SetLayerFade("above3", 0, 0, 0, 220);
            fadeLayers.SetLayerFade("para11", 0, 0, 0, 220);
            fadeLayers.SetLayerFade("para12", 0, 0, 0, 190);
            fadeLayers.SetLayerFade("para", 0, 0, 0, 180);
            fadeLayers.SetLayerFade("para13", 0, 0, 0, 170);
            level.AddCollisions(new Rectangle(3562, 2789, 32, 64));
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The count is decremented before the check, so a delay of 3 plays anim on the third
            // update after it is set. delay stays non-null and keeps counting below zero, so the
            // animation plays once; a starting value of 0 or less never reaches zero and never
            // plays.
            if (delay != null)
            {
                int delayValue = delay.Value;
                delayValue--;
                if (delayValue == 0) level.hero.Animator.PlayAnimation(anim, false, 0);
                delay = delayValue;
            }
        }
    }
}
