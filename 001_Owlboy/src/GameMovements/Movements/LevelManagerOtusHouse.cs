/*
 * Arranges the NPCs in the Otus house on load to match several progress flags. Each flag block can
 * move sprites, switch off their pickup or movement animators, and attach a check event. A check
 * event is both stored on the sprite's eventOnCheck string and loaded into the level through
 * LevelCreator. The blocks run in order, and a later block overwrites what an earlier one did to
 * the same sprite: with VellieProgress 15 or more, the Mechanic and Alphonse positions from
 * earlier blocks are replaced. Dodging is unlocked on every load.
 */
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerOtusHouse : LevelManager
    {
        public LevelManagerOtusHouse(Level level, TextureSprite self)
            : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            ActivateMapText();
            var asioProgress = Flag("AsioProgress");
            var vellieProgress = Flag("VellieProgress");
            var geddyCheckState = Flag("Vellie/Graveyard/meetGeddyAfterAdvent");
            // Either intro flag being present removes the Mentor and bed sprites.
            if (HasFlag("otus_house_intro") || HasFlag("intro"))
            {
                TryDestroy("Mentor");
                TryDestroy("bed");
            }

            // Only the exact value 4 triggers this arrangement, which also makes Geddy unavailable
            // and blocks teleporting.
            if (geddyCheckState == 4)
            {
                MoveTo("Mechanic", 366, 378);
                MoveGravitySpriteToBottom("Mechanic");
                GetSprite("Mechanic").AlterableStrings["eventOnCheck"] = "OtusHouse/geddyCheckAfterAdvent";
                var d2TeleporterActive = Flag("D2TeleporterActive") == 1;
                // The sad idle animation plays only while D2TeleporterActive is not 1.
                if (!d2TeleporterActive)
                    GetAnimator<PickUpGeddy>("Mechanic").self.Animator.PlayAnimation("sadIdle");
                GetAnimator<PickUpGeddy>("Mechanic").active = false;
                level.Unlocks.GeddyUnlocked = false;
                LevelCreator.LoadEvent(level, "OtusHouse/geddyCheckAfterAdvent");
                level.heroMove.canTeleport = false;
            }


            // Any AsioProgress above 2 places Alphonse and drops both Alphonse and the hero to the
            // bottom under gravity before Alphonse's check event is attached.
            if (asioProgress > 2)
            {
                TryDestroy("Mentor");
                var alphonse = GetAnimator<TextureSpriteAnimator>("Alphonse");
                alphonse.PlayAnimation("idle");
                MoveTo("Alphonse", 459, 375);
                MoveGravitySpriteToBottom("Alphonse");
                MoveGravitySpriteToBottom("hero");
                GetAnimator<AlphonsePickup>("Alphonse").active = false;
                EnableCheckEvent("Alphonse", "OtusHouse/alphonseCheck");
                level.heroMove.canTeleport = false;
            }
            // At exactly 11 the Mechanic is moved to -10000,-10000, far from every other position
            // used here, rather than destroyed.
            if (vellieProgress == 11)
            {
                MoveTo("Mechanic", -10000, -10000);
            }
            // From 15 upward, all four pickup or movement animators are turned off before the NPCs
            // are repositioned, and each of the three NPCs gets its own check event and talk
            // offset.
            if (vellieProgress >= 15)
            {
                TryDestroy("Mentor");
                GetAnimator<MechanicMovement>("Mechanic").active = false;
                GetAnimator<PickUpGeddy>("Mechanic").active = false;
                GetAnimator<AlphonsePickup>("Alphonse").active = false;
                GetAnimator<PickUpNPC>("Spiderguy").active = false;
                MoveTo("Spiderguy", 330, 339);
                MoveTo("Alphonse", 490, 379);
                MoveTo("Mechanic", 353, 374);
                TryDestroy("Teapot");
                MoveGravitySpriteToBottom("Alphonse");
                GetAnimator<GunnerAlphonseMovement>("Alphonse").active = false;
                GetSprite("Alphonse").Animator.PlayAnimation("back");
                GetSprite("Alphonse").IsFlipped = true;
                EnableCheckEvent("Mechanic", "OtusHouse/geddyCheck");
                EnableCheckEvent("Alphonse", "OtusHouse/alphonseCheck");
                EnableCheckEvent("Spiderguy", "OtusHouse/twigCheck");
                SetTalkDistances();
                level.heroMove.canTeleport = false;
            }

            // This sits outside every flag block, so it runs on each load.
            level.Unlocks.CanDodge = true;
        }

        /// <summary>
        /// Both steps must use the same event name so that checking the sprite can fire an event
        /// that the level has loaded.
        /// </summary>
        private void EnableCheckEvent(string spriteid, string eventname)
        {
            var full = GetSprite(spriteid);
            full.AlterableStrings["eventOnCheck"] = eventname;
            LevelCreator.LoadEvent(level, eventname);
        }

        private void SetTalkDistances()
        {
            setCutscenePosOnSprite("Mechanic", 40);
            setCutscenePosOnSprite("Alphonse", -60);
            setCutscenePosOnSprite("Spiderguy", 30);
        }

        /// <summary>
        /// Stores the horizontal talk offset on the sprite; without an explicit side, the side
        /// comes from the offset's sign, so 40 gives talkFromRight 1 and -60 or 0 gives 0.
        /// </summary>
        private void setCutscenePosOnSprite(string spriteid, int offsetx, bool? talkfromright = null)
        {
            var full = GetSprite(spriteid);
            full.AlterableValues["relativeTalkPos"] = offsetx;
            if (talkfromright == null)
                talkfromright = offsetx > 0;
            // After the default above, talkfromright is never null here.
            if (talkfromright != null && (bool) talkfromright)
                full.AlterableValues["talkFromRight"] = 1;
            else
                full.AlterableValues["talkFromRight"] = 0;
        }
    }
}
