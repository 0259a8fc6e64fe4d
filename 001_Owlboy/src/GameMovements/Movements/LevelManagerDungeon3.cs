/*
 * Sets up Dungeon3's companions and flight rules each time one of its levels loads. The
 * constructor starts two extra music cues and registers six build-up events. LoadAdditionalContent
 * then reads D3GunnerProgress to place Geddy, Alphonse and Twig: the Dungeon3_entrance level
 * handles progress 1 and 2, and any other level handles 3 to 6. After the base load it unlocks all
 * three companions, deactivates the gunner call, and applies the Remembering, Solus and
 * flight-manager rules. DestroyLibraryRocks is a separate entry point that removes every
 * BridgeRockLibrary in the level.
 */
namespace Owlboy.GameMovements.Movements
{
    using System;
    using System.Collections.Generic;
    using GameMovements.NPCMovements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    public class LevelManagerDungeon3 : LevelManager
    {
        public LevelManagerDungeon3(Level level, TextureSprite self) : base(level, self)
        {
            // Both basement cues are started with identical arguments, in addition to the level's
            // own music.
            AudioManager.PlayAdditionalMusicCue("musicDungeon3BasementWhistle", -32f, -32f, 0.5f, 0.5f);
            AudioManager.PlayAdditionalMusicCue("musicDungeon3BasementTension", -32f, -32f, 0.5f, 0.5f);

            AddEvent("Dungeon3\\BuildUp\\GeddyOnD3Stairs");
            AddEvent("Dungeon3\\BuildUp\\AlphonseBelowD3Stairs");
            AddEvent("Dungeon3\\BuildUp\\TwigAboveD3Stairs");

            AddEvent("Dungeon3\\BuildUp\\GeddyChandRoom");
            // The AlphonseChandRoom name registered here is the one assigned to Alphonse's
            // eventOnCheck when D3GunnerProgress is 5.
            AddEvent("Dungeon3\\BuildUp\\AlphonseChandRoom");
            AddEvent("Dungeon3\\BuildUp\\TwigChandRoom");
        }

        public override void LoadAdditionalContent()
        {
            level.heroMove.CheckBottomFlight = false;
            level.heroMove.CanPickUpGunners = false;
            // Progress values with no branch below leave the three NPCs where the level data
            // placed them, for example 0 anywhere or 3 on the entrance level.
            int gunnerProgress = level.Flags["D3GunnerProgress"];
            if (GameInfo.levelName == "Dungeon3_entrance")
            {
                // At progress 1 the trio lines up at y 4514 from x 4505 to 4590, all flipped, with
                // Alphonse and Geddy switched to their start animations.
                if (gunnerProgress == 1)
                {
                    var alf = level.npcList["AlphonseNPC"] as TextureSprite;
                    alf.SetPosition(4505, 4514);
                    alf.IsFlipped = true;
                    alf.Animator.setAnimation("pensiveStart", false);
                    var geddy = level.npcList["GeddyNPC"] as TextureSprite;
                    geddy.SetPosition(4550, 4514);
                    geddy.IsFlipped = true;
                    geddy.Animator.setAnimation("worriedStart", false);
                    var twig = level.npcList["TwigNPC"] as TextureSprite;
                    twig.SetPosition(4590, 4514);
                    twig.IsFlipped = true;
                }
                else if (gunnerProgress == 2)
                {
                    // At progress 2 all three are parked far off at (-1000, -1000).
                    var alf = level.npcList["AlphonseNPC"];
                    alf.SetPosition(-1000, -1000);
                    var geddy = level.npcList["GeddyNPC"];
                    geddy.SetPosition(-1000, -1000);
                    var twig = level.npcList["TwigNPC"];
                    twig.SetPosition(-1000, -1000);
                }
            }
            else
            {
                if (gunnerProgress == 3)
                {
                    // Progress 3 stacks all three NPCs on the single point (1259, 4966).
                    var geddy = level.npcList["GeddyNPC"] as TextureSprite;
                    geddy.SetPosition(1259, 4966);
                    var alph = level.npcList["AlphonseNPC"] as TextureSprite;
                    alph.SetPosition(1259, 4966);
                    var twig = level.npcList["TwigNPC"] as TextureSprite;
                    twig.SetPosition(1259, 4966);
                }
                else if (gunnerProgress == 4)
                {
                    // Progress 4 and 6 use the same formation in different places: Twig, Alphonse
                    // and Geddy from left to right, about 40 to 50 pixels apart, all unflipped,
                    // with Alphonse idle.
                    var geddy = level.npcList["GeddyNPC"] as TextureSprite;
                    geddy.SetPosition(3895, 3668);
                    geddy.IsFlipped = false;
                    var alph = level.npcList["AlphonseNPC"] as TextureSprite;
                    alph.SetPosition(3853, 3675);
                    alph.IsFlipped = false;
                    alph.Animator.setAnimation("idle", false);
                    var twig = level.npcList["TwigNPC"] as TextureSprite;
                    twig.SetPosition(3812, 3689);
                    twig.IsFlipped = false;
                }
                else if (gunnerProgress == 5)
                {
                    var geddy = level.npcList["GeddyNPC"] as TextureSprite;
                    // At progress 5 Geddy and Twig share one spot while Alphonse stands apart with
                    // the back animation.
                    geddy.SetPosition(10346, 3341);
                    geddy.IsFlipped = false;
                    var alph = level.npcList["AlphonseNPC"] as TextureSprite;
                    alph.SetPosition(9530, 3467);
                    alph.IsFlipped = false;
                    alph.Animator.setAnimation("back", false);
                    alph.AlterableStrings["eventOnCheck"] = "Dungeon3\\BuildUp\\AlphonseChandRoom";
                    var twig = level.npcList["TwigNPC"] as TextureSprite;
                    twig.SetPosition(10346, 3341);
                    twig.IsFlipped = false;
                }
                else if (gunnerProgress == 6)
                {
                    var geddy = level.npcList["GeddyNPC"] as TextureSprite;
                    geddy.SetPosition(8920, 1796);
                    geddy.IsFlipped = false;
                    var alph = level.npcList["AlphonseNPC"] as TextureSprite;
                    alph.SetPosition(8872, 1803);
                    alph.IsFlipped = false;
                    alph.Animator.setAnimation("idle", false);
                    var twig = level.npcList["TwigNPC"] as TextureSprite;
                    twig.SetPosition(8820, 1817);
                    twig.IsFlipped = false;
                }
            }

            base.LoadAdditionalContent();
            // All three companions are unlocked on every load, whatever the progress value.
            Unlocks unlocks = level.Unlocks;
            unlocks.GeddyUnlocked = true;
            unlocks.AlphonseUnlocked = true;
            unlocks.TwigUnlocked = true;

            level.callGunners.active = false;

            // With Remembering set, Alphonse and Twig are deactivated and Airlock2 opens
            // instantly; Geddy is handled further down, after the progress-2 follow step.
            if (Flag("Remembering") > 0)
            {
                GetSprite("AlphonseNPC").Active = false;
                GetSprite("TwigNPC").Active = false;
                GetAnimator<AirlockDoor>("Airlock2").OpenInsta();
            }

            // Each Solus sprite is removed only when its flag equals exactly 1.
            if (Flag("Dungeon3/Buildup/meetSolus") == 1)
            {
                TryDestroy("Solus");
            }
            if (Flag("Dungeon3/Buildup/exposition") == 1)
            {
                TryDestroy("Solus1");
            }

            GetAnimator<FlightManager>("FlightManager").SetFlightDelay(180);
            GetAnimator<FlightManager>("FlightManager").ReenableTeleport = false;

            // On the entrance level Geddy has just been parked at (-1000, -1000), and here he is
            // told to follow Otus.
            if (Flag("D3GunnerProgress") == 2)
            {
                GetAnimator<GeddyBase>("GeddyNPC").FollowOtus(0);
            }

            // This runs after the follow step, so when Remembering is also set, Idle, the move to
            // (-1000, -1000) and the deactivation override it.
            if (Flag("Remembering") > 0)
            {
                GetAnimator<GeddyBase>("GeddyNPC").Idle();
                MoveTo("GeddyNPC", -1000, -1000);
                GetSprite("GeddyNPC").Active = false;
            }
        }

        /// <summary>
        /// Destroys the sprite behind every BridgeRockLibrary animator in the level; with none
        /// present, the loop does nothing.
        /// </summary>
        public void DestroyLibraryRocks()
        {
            List<BridgeRockLibrary> rocks = level.GetInteractiveAnimators<BridgeRockLibrary>();
            foreach (BridgeRockLibrary rock in rocks)
            {
                rock.self.destroy();
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }
    }
}
