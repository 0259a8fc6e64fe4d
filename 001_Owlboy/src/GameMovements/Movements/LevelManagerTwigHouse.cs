/*
 * On load, unlocks Twig, pauses teleporting, and sets up the Spiderguy and SadGuy NPCs from story
 * flags. When IntroducedToTwigsFamily is 1 and VellieProgress is not 15, Spiderguy is left alone;
 * otherwise it is dropped if carried and reset to a fixed ground spot. For example, VellieProgress
 * 15 always takes the reset path. Update later removes the EnteredFromStratoChecker sprite.
 */
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerTwigHouse : LevelManager
    {
        public LevelManagerTwigHouse(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            ActivateMapText();
            level.Unlocks.TwigUnlocked = true;
            level.Unlocks.TempDisableTeleport();

            bool introduced = Flag("IntroducedToTwigsFamily") == 1;
            bool defeatedVelli = Flag("VellieProgress") == 15;

            if (introduced && !defeatedVelli)
            {
                if (Flag("Mesos/foundPirateBase") == 1)
                {
                    // remove sad guy
                    GetSprite("SadGuy").Active = false;
                }
            }
            else
            {
                // remove spider held not from the ground
                var spiderguy = GetSprite("Spiderguy");
                // If the hero is carrying Spiderguy, it is dropped before being moved, and the
                // hero's gravity force is reset to 0.
                if (level.heroMove.CarryingSprite == spiderguy)
                {
                    var pickup = spiderguy.GetAnimator<PickUpNPC>();
                    pickup.DropGunner(spiderguy, true);
                    level.heroMove.PlayerGravity.force = 0;
                }

                MoveTo("Spiderguy", 600, 394);
                MoveGravitySpriteToBottom("Spiderguy");

                spiderguy.IsFlipped = true;
                spiderguy.Alpha = 1f;
                spiderguy.Animator.PlayAnimation("worried");
                var animator = spiderguy.GetAnimator("PickUpNPC");
                animator.active = false;
                // Turns off pickup on two fronts: the PickUpNPC animator above and this sprite's
                // entry in the level's pickup list.
                level.pickUpObjectList.Remove(spiderguy.spriteID);
                GetSprite("SadGuy").Active = false;
            }

            // remove npcs blocking twig house
            bool openedGasTankShortcut = Flag("StratoShortcutOpened") > 0;
            bool solvedDroneLocation = HasFlag("Mesos/foundPirateBase");
            if (openedGasTankShortcut || solvedDroneLocation)
            {
                GetSprite("SadGuy").Active = false;
            }

            SetArrowTopOffset("OldGuy", -20);
            SetRelativeCutscenePos("OldGuy", 50);
            SetArrowTopOffset("RudeGuy", -20);
            if (Flag("Mesos/foundPirateBase") != 1)
            {
                SetRelativeCutscenePos("RudeGuy", 30);
            }
            SetArrowTopOffset("SadGuy", -20);
            SetRelativeCutscenePos("SadGuy", -40);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // if you just leave from that exit thing, we want it gone too
            if (level.ticks > 1 && level.gameEvents.isEmpty())
            {
                GetSprite("EnteredFromStratoChecker").destroy();
            }
        }
    }
}
