/*
 * Sets up the Tropos level from its saved flags when content loads. It hides the ferry, changes
 * the coin speed of three treasure chests and sets the evening and night colours, then opens
 * walls, removes characters and adds or removes collision according to story progress. Much of
 * this depends on the VellieProgress flag, which has thresholds at 9, 11 and 15, and on separate
 * passage and penguin flags. Before any of this runs, the constructor registers the otusEmotes
 * event and sets the ducked music volume to 32.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.SavedGames;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerTropos : LevelManager
    {
        public LevelManagerTropos(Level level, TextureSprite self) : base(level, self)
        {
            AudioManager.SetDuckMusicVolume(32.0F);
            this.AddEvent("otusEmotes");
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            GameFlags flags = level.Flags;
            Ferry ferry = this.GetAnimator<Ferry>("Ferry");
            ferry.Hidden = true;
            PopChest chest5 = this.GetSprite("TreasureChest5").GetAnimator<PopChest>();
            chest5.SetCoinSpeed(1.5F, 1.5F);
            PopChest chest3 = this.GetSprite("TreasureChest3").GetAnimator<PopChest>();
            chest3.SetCoinSpeed(1.5F, 1.5F);
            PopChest chest2 = this.GetSprite("TreasureChest2").GetAnimator<PopChest>();
            chest2.SetCoinSpeed(1.5F, 1.5F);
            DayNightCycleManager dayNightCycleManager = this.GetAnimator<DayNightCycleManager>("DayNightCycleManager");
            dayNightCycleManager.SetColorEvening(170, 140, 180);
            dayNightCycleManager.SetColorNight(130, 120, 160);
            this.ActivateMapText();
            bool coinInsert1 = this.Flag("CoinInserted_coinwall1") > 0;
            bool coinInsert2 = this.Flag("CoinInserted_coinwall2") > 0;
            bool coinInsert3 = this.Flag("CoinInserted_coinwall3") > 0;
            if (this.Flag("CoinsGathered") == 1)
            {
                ExtraWall ew = this.GetAnimator<ExtraWall>("ExtraWall1");
                ew.OpenInsta();
            }
            int vellieProgress = this.Flag("VellieProgress");
            // Below 9, Anne and Bonanza are removed. At 9 or 10, only Bonanza is removed, and only
            // once the D2 teleporter flag is 1. Below 11, the path-block collisions are added, and
            // below 15 the Vellie door blocks Alphonse and Spiderguy. For example, progress 10
            // with the teleporter flag set removes Bonanza, adds the block and blocks both
            // gunners.
            if (vellieProgress < 9)
            {
                this.TryDestroy("Anne", "Bonanza");
            }
            if (vellieProgress < 11)
            {
                CollisionTileAdder cta = this.GetAnimator<CollisionTileAdder>("BlockMesosPathHack");
                cta.AddCollisions();
            }
            if (vellieProgress == 9 || vellieProgress == 10)
            {
                if (this.Flag("D2TeleporterActive") == 1)
                {
                    this.TryDestroy("Bonanza");
                }
            }
            if (vellieProgress < 15)
            {
                BaseDoor vellieDoor = level.doorListTouch["VellieDoor"].GetAnimator<BaseDoor>();
                vellieDoor.AddBlockedGunner("Alphonse");
                vellieDoor.AddBlockedGunner("Spiderguy");
            }
            // Only whether a RastaBeaten entry exists matters, not its value: without it, both
            // blockade bases are hidden and their collision is removed.
            if (!flags.ContainsKey("RastaBeaten"))
            {
                this.HideBackdrop("above", "blokadeBase1");
                this.HideBackdrop("above", "blokadeBase2");
                this.level.RemoveCollision(509, 648, 513, 662);
            }
            DayNightCycleManager cycleMgr = this.GetAnimator<DayNightCycleManager>("DayNightCycleManager");
            // && binds tighter than ||, so progress 6 always qualifies, while 7 qualifies only if
            // Tropos\EnterTropos is not 1. In either case the cycle stops loading the global time
            // and is frozen at 7 * 60 = 420.
            if (level.Flags["VellieProgress"] == 6 || level.Flags["VellieProgress"] == 7 && level.Flags["Tropos\\EnterTropos"] != 1)
            {
                cycleMgr.SetLoadGlobalTime(false);
                cycleMgr.SetTime(7 * 60);
                cycleMgr.SetActive(false);
            }
            this.GetSprite("BonFire").canTalk = false;
            this.GetSprite("PostBoks").canTalk = false;
            if (this.Flag("StratoHiddenPassage1Open") == 1)
            {
                this.GetAnimator<HeavyButton>("HeavyButton1").SetPressed();
                this.GetAnimator<HiddenWallMoveableHorizontal>("HiddenWaller1").OpenInsta();
            }
            if (this.Flag("OpenTeleporterPassage") == 1)
            {
                this.GetAnimator<MoveableWallManager>("HiddenWaller3").OpenInsta();
            }
            if (this.Flag("Stratos\\OpenSpinWall") == 1)
            {
                this.GetAnimator<HiddenWallMoveableHorizontal>("HiddenWaller2").OpenInsta();
            }
            // These three checks repeat the passage flags above: the first group sets the button
            // and wall state, and this group hides the matching backdrop without an explosion.
            if (this.Flag("StratoHiddenPassage1Open") == 1)
            {
                this.GetAnimator<BackdropHider>("BackdropHider1").HideNoExplosion();
            }
            if (this.Flag("OpenTeleporterPassage") == 1)
            {
                this.GetAnimator<BackdropHider>("BackdropHider3").HideNoExplosion();
            }
            if (this.Flag("Stratos\\OpenSpinWall") == 1)
            {
                this.GetAnimator<BackdropHider>("BackdropHider2").HideNoExplosion();
            }
            TextureSprite p1s = this.GetSprite("Penguin1");
            this.SetRelativeCutscenePos(p1s, 50);
            // A penguin stays visible only if its met flag is above 0 and Tropos\Penguins\Gathered
            // is below 0, so a Gathered value of 0 or higher hides all three.
            if (this.Flag("PenguinMet1") <= 0)
            {
                p1s.Visible = false;
            }
            if (this.Flag("Tropos\\Penguins\\Gathered") >= 0)
            {
                p1s.Visible = false;
            }
            TextureSprite p2s = this.GetSprite("Penguin2");
            this.SetRelativeCutscenePos(p2s, -50);
            if (this.Flag("PenguinMet2") <= 0)
            {
                p2s.Visible = false;
            }
            if (this.Flag("Tropos\\Penguins\\Gathered") >= 0)
            {
                p2s.Visible = false;
            }
            TextureSprite p3s = this.GetSprite("Penguin3");
            this.SetRelativeCutscenePos(p3s, 50);
            if (this.Flag("PenguinMet3") <= 0)
            {
                p3s.Visible = false;
            }
            if (this.Flag("Tropos\\Penguins\\Gathered") >= 0)
            {
                p3s.Visible = false;
            }
            if (this.Flag("Penguins\\meetPenguinGubby") == 3)
            {
                this.DestroySprite("penguinGubby");
            }
            this.SetRelativeCutscenePos(this.GetSprite("Anne"), -60);
            this.SetRelativeCutscenePos(this.GetSprite("Bonanza"), 60);
            if (this.Flag("D2TeleporterActiveStrato") >= 1)
            {
                OwlTeleporter teleporter = this.GetAnimator<OwlTeleporter>("Teleporter");
                teleporter.SetActivate(true);
            }
            // The examine sprite is made visible but fully transparent and cannot be talked to.
            TextureSprite charredExamine = this.GetSprite("CharredExamine");
            charredExamine.Visible = true;
            charredExamine.Alpha = 0.0F;
            charredExamine.canTalk = false;
            TextureSprite flyingChecker = this.GetSprite("FlyingChecker");
            flyingChecker.AddAnimator(new FlyChecker(level, flyingChecker));
        }
    }
}
