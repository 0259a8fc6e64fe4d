/*
 * Sets up the Vellie level on load. It reads the VellieProgress flag with several other flags and
 * moves, hides, activates or destroys named sprites, doors, rooms and backdrops to match. It also
 * fixes the day-night time and tints and schedules music. The blocks run in order and later ones
 * can override earlier ones, so a change for one progress value must be checked against every
 * block that also matches it. Music start and ground tremors are deferred through two counters,
 * musicDelay and tremorCooldown, which Update decrements once per call. StartTremors and
 * StopTremors drive the tremor counter from outside.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerVellie : LevelManager
    {
        /// <summary>
        /// Updates left until the next rumble; 0 means tremors are off, because Update only counts
        /// down a positive value.
        /// </summary>
        private int tremorCooldown;
        /// <summary>
        /// Updates left before level music starts; it stays 0 when loading decides not to start
        /// music.
        /// </summary>
        private int musicDelay;

        public LevelManagerVellie(Level level, TextureSprite self) : base(level, self)
        {
            // Registers the town meeting event with the level as soon as the manager is built.
            LevelCreator.AddEvent(level, "Vellie\\townMeeting");
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
            var tod = level.npcList["DayNightCycleManager"].MustGetAnimator<DayNightCycleManager>();
            var depressedShader = level.storedSprites["HueShaderArea"].MustGetAnimator<HueShaderArea>();

            // The same flag is read again as VellieProgress further down; both hold the same value
            // throughout this method.
            int vp = level.Flags["VellieProgress"];

            // SetTime takes minutes of the day, matching the 1320 = 10pm note below: 600 is 10:00,
            // 420 is 07:00 and 1200 is 20:00. Each of these blocks turns off global time loading
            // and stops the cycle, and a later block overrides an earlier one.
            if (level.Flags["Tropos\\EnterTropos"] != 1)
            {
                tod.SetLoadGlobalTime(false);
                tod.SetTime(600, true);
                tod.SetActive(false);
            }

            // Progress 6, or 7 before Tropos is entered, pins the morning time and removes the hue
            // shader area through the animator fetched above.
            if (vp == 6 || (vp == 7 && level.Flags["Tropos\\EnterTropos"] != 1))
            {
                tod.SetLoadGlobalTime(false);
                tod.SetTime(420, true);
                tod.SetActive(false);
                depressedShader.self.destroy();
            }

            // For 9 and 10, the evening time and reddish tints apply only until
            // EnterTroposAfterAdvent reaches 2.
            if (vp == 9 || vp == 10)
            {
                if (level.Flags["EnterTroposAfterAdvent"] != 2)
                {
                    tod.SetLoadGlobalTime(false);
                    tod.SetTime(1200, true);

                    tod.SetCustomTint(220, 140, 140);
                    tod.SetLayerTint("sky", 140, 70, 70);
                    tod.SetLayerTint("scrollingCloudLayer", 140, 70, 70);
                    tod.SetLayerTint("para01", 110, 70, 70);
                    tod.SetLayerTint("para02", 110, 70, 70);
                    tod.SetLayerTint("para03", 110, 70, 70);
                    tod.SetActive(false);

                    DestroySprite("HueShaderArea");
                }
            }

            if (vp == 11)
                DestroySprite("HueShaderArea");

            // musicDelay counts Update calls. From 15 on it is 280, unless LaunchRocket is 1 or
            // ground music has already started. Below 15 the default is 3, while 4 and 5 play
            // sounds instead, and 6, 7, 9 and 10 wait for their Tropos flags. Example: vp 8 takes
            // the default, so music starts on the third Update.
            if (vp >= 15)
            {
                if (level.Flags["LaunchRocket"] != 1)
                {
                    if (!AudioManager.HasMusicGroundStarted())
                        musicDelay = 280;
                }
            }
            else
            {
                switch (vp)
                {
                    case 5: //first music ground vellie - battle aftermath
                        if (level.Flags["Vellie\\startPirateAttack"] == 1)
                        {
                            AudioManager.PlaySound("PirateTheme", "pirates");
                        }
                        break;
                    case 4: //paused battle with Twig's shadow
                        AudioManager.PlaySound("TwigTheme", "spidertheme");
                        // Geddy is moved beside the hero only after a Delay of 5, not during
                        // loading.
                        Delay(5, MoveGeddyToOtus);
                        break;
                    case 6:
                    case 9:
                    case 10:
                        if (level.Flags["EnterTroposAfterAdvent"] >= 2)
                        {
                            musicDelay = 3;
                        }
                        break;
                    case 7:
                        if (level.Flags["Tropos\\EnterTropos"] == 1)
                        {
                            musicDelay = 3;
                        }
                        break;
                    default:
                        musicDelay = 3;
                        break;
                }
            }

            // Any adventDestroyed other than -1 places Fib and Bonacci, clears the bushes, hides
            // graveyardRck1 to graveyardRck7 and removes a strip of collision. A value of -1
            // instead hides the supply barrels and crates.
            if (level.Flags["adventDestroyed"] != -1)
            {
                var fib = level.npcList["Fib"];
                fib.SetPosition(5055, 2671);
                fib.Visible = true;
                fib.Alpha = 1;

                var bonnaci = level.npcList["Bonacci"];
                bonnaci.SetPosition(4952, 2722);
                bonnaci.IsFlipped = true;
                bonnaci.Visible = true;
                bonnaci.Alpha = 1;

                level.npcList["fbush1"].destroy();
                // fbush2 is looked up in enemyList, not npcList.
                level.enemyList["fbush2"].destroy();
                for (var i = 1; i <= 7; i++)
                    HideBackdrop("walls", ("graveyardRck" + i.ToString()));
                level.RemoveCollision(285, 227, 285, 235);

                if (level.Flags["Vellie/meetGeddyAfterAdvent"] == -1)
                    DeactivateRoom(12);

                if (level.Flags["VellieProgress"] >= 15)
                {
                    DestroySprite("CarriedCrate");
                    for (var i = 1; i <= 5; i++)
                        HideBackdrop("backLayer", "supplyCrate" + i.ToString());
                }
            }
            else
            {
                // i < 5 covers suppBarrel1 to suppBarrel4 on above1; the next loop covers
                // suppBarrel5 to suppBarrel10 on spriteLayer.
                for (var i = 1; i < 5; i++)
                    HideBackdrop("above1", ("suppBarrel" + i.ToString()));

                for (var i = 5; i <= 10; i++)
                    HideBackdrop("spriteLayer", ("suppBarrel" + i.ToString()));

                for (var i = 1; i <= 5; i++)
                    HideBackdrop("backLayer", ("supplyCrate" + i.ToString()));

                level.RemoveCollision(315, 166, 316, 168);
                level.RemoveCollision(314, 167, 314, 168);
            }

            DestroySprite("shootingRangeSign");

            // Flag indexes directly, so these four flags must already exist.
            int VellieProgress = Flag("VellieProgress");
            int MolstromRelicsGathered = Flag("MolstromRelicsGathered");
            int RelicsShown = Flag("RelicsShown");
            int AsioProgress = Flag("AsioProgress");

            var shade = GetSprite("TwigShade2");
            shade.Visible = false;

            DeactivateRoomLua(14);

            ActivateMapText();

            if (VellieProgress >= 1)
                Deactivate("Mentor");

            //Repairing ghost town
            if (VellieProgress == 3)
            {
                Activate("SomeGuy");
                GetSprite("Fib").SetPosition(3952, 3741);
                GetSprite("Bonacci").SetPosition(3990, 3741);
            }
            else
            {
                // SomeGuy is active at progress 3 and stays placed at 9 or 10 until SolusLeft is
                // 1. At any other value he is deactivated and parked.
                var solusAdded = VellieProgress == 9 || VellieProgress == 10;

                if (solusAdded && Flag("SolusLeft") != 1)
                    GetSprite("SomeGuy").SetPosition(5400, 3805);
                else
                {
                    Deactivate("SomeGuy");
                    MoveTo("SomeGuy", 2314, 3603);
                }
            }

            if(VellieProgress == 4)
            {
                TryDestroy("Fib");
                TryDestroy("Bonacci");
            }

            // From progress 3 the Geddy pickup animator is on and the greeting checker is removed;
            // below 3 it is switched off along with Fib and Bonacci.
            if (VellieProgress >= 3)
            {
                GetGeddyGunner().active = true;
                TryDestroy("CheckerGeddyGreet");
            }
            else
            {
                Deactivate("Fib");
                Deactivate("Bonacci");
                GetGeddyGunner().active = false;
            }

            //mandolyn at Kitchen table
            if (VellieProgress == 4)
            {
                var mandolyn = GetAnimator<MandolynVellieStart>("Mandolyn");
                mandolyn.active = false;
                mandolyn.self.Animator.PlayAnimation("shiver", false);

                var geddy = GetSprite("Mechanic");
                geddy.SetPosition(3978, 3267);
                geddy.IsFlipped = false;
            }

            if (VellieProgress >= 4)
                TryDestroy("TwigShade");

            //Hero meet Molstrom relic story
            if (VellieProgress == 5)
            {
                // Progress 5 shuts the houses and doors, moves both guards far off-screen, fixes
                // 1320 as the time, clears most villagers and places Mentor.
                DeactivateDoor("DoorMandolynsHouse");
                DeactivateDoor("DoorBombomanHouse");
                DeactivateDoor("FiringRangeDoor");

                GetAnimator<MandolynDoorOutside>("mandolynDoorOutside").active = false;
                GetAnimator<BombomanDoorOutside>("bomboDoorOutside").active = false;

                tod.SetLoadGlobalTime(false);
                tod.SetTime(1320, true); //10pm
                tod.active = false;

                GetSprite("GuardLeft").SetPosition(-1000, -1000);
                GetSprite("GuardRight").SetPosition(-1000, -1000);

                TryDestroy("AudioSubAmbience");
                TryDestroy("TwigShade");
                GetSprite("Toby").AlterableStrings["eventOnCheck"] = "";
                GetSprite("CheckerGuards").Active = false;
                MoveTo("Mentor", 6075, 2800);
                Activate("Mentor");
                TryDestroy("Mandolyn");
                TryDestroy("Bomboman");
                TryDestroy("Toby");
                TryDestroy("HueShaderArea");
                TryDestroy("Fib");
                TryDestroy("Bonacci");
                DeactivateDoor("OtusHouse");
                DeactivateDoor("DungeonVellieDoor");

                if (Flag("labProgress") == 2)
                {
                    GetSprite("PirateShip3").X = 3980;
                    GetSprite("PirateShip4").X = 3348;
                    GetSprite("PirateShip5").X = 3971;
                    GetSprite("PirateShip6").X = 3362;
                    GetSprite("PirateShip7").X = 3900;
                }
            }
            else
            {
                // Outside progress 5, the pirate ships, CallOtus and both house door sprites are
                // removed unless labProgress is 2.
                if (Flag("labProgress") != 2)
                {
                    TryDestroy("PirateShip1", "PirateShip2", "PirateShip3", "PirateShip4", "PirateShip5", "PirateShip6", "PirateShip7", "PirateShip8", "PirateShip9", "PirateShip10", "PirateShip11", "PirateShip12");
                    TryDestroy("CallOtus");
                    TryDestroy("MandolynHouseDoor");
                    TryDestroy("BomboHouseDoor");
                }
            }

            if (VellieProgress >= 6)
                GetSprite("Ruins").Animator.PlayAnimation("ruined", false);

            if (VellieProgress >= 6 && VellieProgress < 9)
            {
                MoveTo("Fib", -1000, -1000);
                MoveTo("Bonacci", -1000, -1000);
            }

            // adventDestroyed drives three checks below. Above 0, Toby mourns; above -1, Strix
            // returns to a fixed spot; below 0, TownMeetingBox is removed unless progress is 6.
            int vellieStatus = Flag("adventDestroyed");

            // The ferry is hidden on every load.
            SetFerryAvailable(false);

            GetAnimator<Saunaman>("Toby").Mourning = vellieStatus > 0;

            if (VellieProgress == 6)
            {
                Activate("Mentor");
                GetSprite("Professor").Visible = false;
            }
            else if (vellieStatus < 0)
                TryDestroy("TownMeetingBox");

            //Give Strix back after Soul removal
            if (vellieStatus > -1)
                MoveTo("Strix", 3586, 2178);

            if (VellieProgress >= 7)
                TryDestroy("CheckerGuards");

            // Gathering more relics than have been shown redirects the Tropos door to relicRoom.
            if (MolstromRelicsGathered > RelicsShown)
                SetNewDoorDestination("DoorTropos", "relicRoom");

            if (HasFlag("Vellie/boatGuards"))
            {
                TryDestroy("CutsceneBoat");
                GetAnimator<BoatVellieGuards>("BoatVellieGuards").Destroy();
            }

            //Back From Advent Start
            if (VellieProgress < 9)
            {
                // Below 9, the villagers and props for the later stage are removed. From 9 on, the
                // guards go, and Professor and Mentor are placed with their LookAtHero animators
                // switched off.
                TryDestroy("PropellerHead", "Sleepy", "BirdGuy", "CarriedCrate", "Kernelle", "Kid");
                TryDestroy("FeedVillagerManager");
                TryDestroy("AsioSceneChecker");
                TryDestroy("Rocket");

                if (VellieProgress != 6)
                    TryDestroy("Professor");

                TryDestroy("MaleSoldier", "FemaleSoldier");
            }
            else
            {
                TryDestroy("GuardLeft", "CheckerGuards");

                MoveTo("Professor", 3821, 3777);
                GetAnimator<LookAtHero>("Professor").active = false;
                MoveTo("Mentor", 1750, 2918);
                Activate("Mentor");
                GetSprite("Mentor").IsFlipped = true;
                GetAnimator<LookAtHero>("Mentor").active = false;
            }

            // Only progress 9 adds and starts the return event; every other value destroys
            // HeroWaker and FibCarrying.
            if (VellieProgress == 9)
            {
                string evt = "Vellie/backFromAdvent";
                AddEvent(evt);
                StartEvent(evt);
            }
            else
                TryDestroy("HeroWaker", "FibCarrying");

            int meetGeddyAfterAdvent = Flag("Vellie/Graveyard/meetGeddyAfterAdvent");

            if (VellieProgress == 9 || VellieProgress == 10)
            {
                if (AsioProgress >= 2)
                    TryDestroy("AsioSceneChecker");

                //Step down so hero can reach him, and hide if further down
                if (meetGeddyAfterAdvent < 5)
                {
                    // The checks run in order and the last MoveTo wins. A value of 3 moves
                    // Mechanic to 5592 and then to 5690. A value of 4 sends him to (2352, 3605),
                    // and 5 or more parks him off-screen.
                    MoveTo("Mechanic", 5592, 3724);
                    if (meetGeddyAfterAdvent == 2)
                        MoveTo("Mechanic", 5660, 3724);

                    if (meetGeddyAfterAdvent == 3)
                        MoveTo("Mechanic", 5690, 3724);

                    if (meetGeddyAfterAdvent >= 4)
                        MoveTo("Mechanic", 2352, 3605);
                }
                else
                    MoveTo("Mechanic", -1000, -1000);

                var geddyReturn = Flag("UnlockGeddyOnExit");

                // Until UnlockGeddyOnExit reaches 1, Geddy plays sadIdle, is inactive and is
                // locked. Alphonse is locked at 9 and 10 regardless.
                if (geddyReturn < 1)
                {
                    GetGeddyGunner().self.Animator.PlayAnimation("sadIdle", false);
                    GetGeddyGunner().active = false;
                    level.Unlocks.GeddyUnlocked = false;
                }
                level.Unlocks.AlphonseUnlocked = false;
            }
            else
                TryDestroy("AfterAioDepressedScene");

            //Keep npcs on solus after leaving for good
            if (VellieProgress >= 11)
            {
                // From 11, Mechanic and Strix are placed at (0, 0), and Fib, Bonacci and their
                // checkers are removed.
                GetSprite("Mechanic").SetPosition(0, 0);
                GetSprite("Strix").SetPosition(0, 0);
                TryDestroy("Fib", "Bonacci", "CheckerFibBonnaciAfterAdvent", "CheckerFibBonnaciAfterAdvent1");
            }

            if(VellieProgress >= 15)
            {
                // From 15 the town is emptied, room 14 is reopened and 07:00 replaces any earlier
                // time. With LaunchRocket at 1, Bomboman and Mandolyn are only deactivated rather
                // than destroyed.
                MoveTo("Mentor", 1750, 2951);
                ActivateRoomLua(14);
                TryDestroy("MaleSoldier", "FemaleSoldier");
                TryDestroy("Toby", "BirdGuy", "PropellerHead", "Kid", "Sleepy", "BirdGuy", "Fib", "Bonacci", "SomeGuy", "GuardRight", "Strix", "AudioWind1", "AudioWind8", "AudioWind6", "AudioWind7", "AudioWind4", "ssbush2", "sbush1");
                TryDestroy("CheckerGeddyGraveyard", "CheckerGeddyGraveyard1", "CheckerGeddyGraveyard2", "CheckerGeddyGraveyard3");
                if (Flag("LaunchRocket") == 1)
                {
                    Deactivate("Bomboman");
                    Deactivate("Mandolyn");
                }
                else
                    TryDestroy("Kernelle", "Professor", "Bomboman", "Mandolyn");

                GetGeddyGunner().active = true;

                tod.SetTime(420, true);

                TryDestroy("HueShaderArea");
                HideBackdrop("walls", "bencher1");
                tod.SetCustomTint(255, 180, 180);
                tod.SetLayerTint("sky", 200, 100, 100);
                tod.SetLayerTint("scrollingCloudLayer", 200, 100, 100);
                tod.SetLayerTint("para01", 200, 100, 100);
                tod.SetLayerTint("para02", 200, 100, 100);
                tod.SetLayerTint("para03", 200, 100, 100);
                tod.SetLayerTint("para04", 200, 100, 100);
                tod.SetLayerTint("para05", 200, 100, 100);
                tod.SetLayerTint("para06", 200, 100, 100);
                tod.SetLayerTint("para07", 200, 100, 100);
                tod.SetLayerTint("para08", 200, 100, 100);
                tod.SetLayerTint("para09", 200, 100, 100);
                tod.SetLayerTint("backLayer", 220, 140, 140);
                tod.SetLayerTint("behind_main", 220, 140, 140);
                tod.SetLayerTint("para11", 220, 120, 120);
                tod.SetLayerTint("para12", 220, 120, 120);
            }
            else
            {
                // Below 15, the rumble manager and ghost town debris are removed.
                TryDestroy("RumbleManager", "GhostTownDebris");
            }

            if (VellieProgress == 3)
            {
                // At progress 3 the exitingBomboHouse and exitingMandolynHouse flags place
                // Mechanic by the matching door; if both are 1, the second block wins.
                if (Flag("exitingBomboHouse") == 1)
                {
                    MoveTo("Mechanic", 3418, 2836);
                    Grav("Mechanic").MaxHeight = 2836;
                }
                if (Flag("exitingMandolynHouse") == 1)
                {
                    MoveTo("Mechanic", 3779, 2564);
                    Grav("Mechanic").MaxHeight = 2564;
                }
            }

            if (HasFlag("LaunchRocket"))
            {
                var kern = GetSprite("Kernelle");
                // Professor starts offset from Kernelle and then drops to the ground. With
                // Kernelle at (3000, 3700) he starts at (3050, 3680) and moves down until
                // CheckBottom holds.
                MoveTo("Professor", kern.X + 50, kern.Y - 20);
                MoveGravitySpriteToBottom("Professor");
                GetSprite("Professor").Active = true;
            }

            if (VellieProgress == 11)
                level.callGunners.active = false;

            //Do no show explosion on vellie after advent
            TryDestroy("Explosion");

            //To make dialogues look better
            SetRelativeCutscenePos(GetSprite("Toby"), -60);

            // The wind audio area stays active only at progress 9 and 10.
            if (Flag("VellieProgress") != 9 && Flag("VellieProgress") != 10)
                GetAnimator<AudioDistanceArea>("AudioWindAfterAttack").active = false;

            int asioState = Flag("Asio");
            // Mentor's talk offset is left unset once progress is 15 or Asio is 1.
            bool npcLeft = VellieProgress == 15 || asioState == 1;

            if (!npcLeft)
                SetRelativeCutscenePos(GetSprite("Mentor"), 60);

            SetRelativeCutscenePos(GetSprite("Mandolyn"), 60);
            SetRelativeCutscenePos(GetSprite("Bomboman"), 60);
            SetRelativeCutscenePos(GetSprite("Professor"), 60);
            SetRelativeCutscenePos(GetSprite("Fib"), -60);
            SetRelativeCutscenePos(GetSprite("Bonacci"), 50);
            TryDestroy("BoatVellieGuards");
            SetRelativeCutscenePos(GetSprite("Mechanic"), 60);
            GetSprite("CarriedCrate").zOrder = -100;

            //Fading update sound
            if (vp >= 15)
            {
                GetAnimator<MusicFade>("MusicFade1").SetFadePerStep(0.05f);
            }

            //Speed up chests pulley sound
            var chestPulley = GetAnimator<NPCMovements.ChestPulley>("PulleyChest3");
            chestPulley.SetCoinSpeed(1f, 2f);

            //Guard dialect
            SetRelativeCutscenePos(GetSprite("GuardLeft"), 50);
            SetArrowTopOffset("GuardLeft", -20);
            SetRelativeCutscenePos(GetSprite("GuardRight"), -40);
            SetArrowTopOffset("GuardRight", -20);
            SetRelativeCutscenePos("Sleepy", 60);
            SetRelativeCutscenePos("BirdGuy", -60);
            SetRelativeCutscenePos("PropellerHead", -60);
            SetRelativeCutscenePos("Kid", -40);
            // Kid can be picked up when either KidAndGeddy or Kid equals 3.
            GetAnimator<Kid>("Kid").CanBePickedUp = Flag("KidAndGeddy") == 3 || Flag("Kid") == 3;
            SetRelativeCutscenePos("Kernelle", 60);

            // ExamineRuin is made visible but fully transparent and cannot be talked to.
            var examineOwlenian = GetSprite("ExamineRuin");
            examineOwlenian.Visible = true;
            examineOwlenian.Alpha = 0;
            examineOwlenian.canTalk = false;
            SetArrowTopOffset("MandolynHouseDoor", -30);
            SetArrowTopOffset("BomboHouseDoor", -30);
            SetRelativeCutscenePos("Strix", 60);
            SetRelativeCutscenePos("MaleSoldier", -60);
            SetRelativeCutscenePos("FemaleSoldier", 60);

            GetAnimator<TooltipForceChecker>("GeddyTooltipForcer").active = false;
            GetAnimator<TooltipAimForceChecker>("GeddyTooltipForcer1").active = false;

            // HelpfulStar is kept only while the Remembering flag exists.
            if (!HasFlag("Remembering"))
                TryDestroy("HelpfulStar");
			
			// The base load runs last, after all of this level's own changes.
			base.LoadAdditionalContent();
        }

        /// <summary>
        /// Hidden is the inverse of available; LoadAdditionalContent passes false.
        /// </summary>
        private void SetFerryAvailable(bool available)
        {
            var ferry = GetAnimator<Ferry>("Ferry");
            ferry.Hidden = !available;
        }

        private PickUpGeddy GetGeddyGunner()
        {
            return GetAnimator<PickUpGeddy>("Mechanic");
        }

        /// <summary>
        /// Places Mechanic at offset (32, -32) from the hero and records that Y as MaxHeight. He
        /// then steps down one unit at a time for at most 60 steps looking for ground. If all 60
        /// steps are used, he is moved back up by 60 to his starting Y.
        /// </summary>
        private void MoveGeddyToOtus()
        {
            var sprite = level.npcList["Mechanic"];
            sprite.SetPosition(level.hero.Pos + new Vector2(32, -32));
            var grav = sprite.MustGetAnimator<Gravity>();
            grav.MaxHeight = sprite.Y;
            int maxMove = 0;
            while (!grav.CheckBottom(null) && maxMove < 60)
            {
                sprite.Y++;
                maxMove++;
            }
            if (maxMove == 60)
                sprite.Y -= maxMove;
        }

        public void CreateAsioAndProfessorFlying()
        {
            // Each frame of the sheet is 140x120; the sprite starts at (3680, 2030) on the sprite
            // layer with a bottom origin before being registered as an NPC.
            var sprite = TextureSprite.CreateSprite(level, "Characters\\Asio\\flySheet_140x120", 140, 120, 3680, 2030, level.spriteLayer, true);
            sprite.setOriginBottom();
            sprite.AddAnimator(new AsioProfessorFlying(level, sprite));
            sprite.spriteID = "AsioAndProfessor";
            level.AddToNpcList(sprite);
        }

        public void StartTremors()
        {
            // The first rumble comes after 60 * (3 + r) updates, where r is Utility.Randomize(2);
            // Update reschedules later ones with 8 in place of 3.
            tremorCooldown = 60 * (3 + Utility.Randomize(2));
        }

        public void StopTremors()
        {
            // Zero halts the countdown, since Update only decrements a positive value.
            tremorCooldown = 0;
        }

        public override void Update(Sprite parent)
        {
            TextureSprite kernelle = GetSprite("Kernelle");
            int VellieProgress = Flag("VellieProgress");
            int sceneState = Flag("LaunchRocket");

            if (musicDelay > 0)
            {
                musicDelay -= 1;
                // Music starts once, when the counter goes from 1 to 0, and the progress flag is
                // reread at that moment.
                if (musicDelay <= 0)
                {
                    int vp = level.Flags["VellieProgress"];

                    // From 15, only the vellieDark ground track plays and MaxVolume becomes 0.
                    // Below 15, unless StopVellieTheme is 1, the ground and flying layers start
                    // together, with MaxVolume -24 and ducking 16.
                    if (vp >= 15)
                    {
                        AudioManager.PlayMusicGround("vellieDark", 4, 0, 0.5f, 0.5f, false, true);
                        AudioManager.MaxVolume = 0;
                    }
                    else
                    {
                        if (level.Flags["StopVellieTheme"] != 1)
                        {
                            AudioManager.PlayMusicGround("Ground_layer", -96, -24, 0.5f, 0.5f, false, true);
                            AudioManager.PlayMusicFlying("Flying_layer", -96, -24, 0.5f, 0.5f);
                            AudioManager.MaxVolume = -24;
                            AudioManager.SetDuckMusicVolume(16);
                        }
                    }
                }
            }

            if (tremorCooldown > 0)
            {
                tremorCooldown -= 1;
                if (tremorCooldown <= 0)
                {
                    // Each rumble plays one of three sounds and shakes the camera, then schedules
                    // the next one, so tremors repeat until StopTremors.
                    AudioManager.PlayRandomSound("rumble1", "rumble2", "rumble3");
                    level.cam.SetShakeAmount(1, 0.02f);
                    tremorCooldown = 60 * (8 + Utility.Randomize(2));
                }
            }

            // The base update runs after both countdowns.
            base.Update(parent);
        }
    }
}
