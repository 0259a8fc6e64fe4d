/*
 * Prepares a level on load by showing map text, switching off the Mentor and Professor animators
 * and moving the hero to the bottom, then removing characters according to VellieProgress and two
 * other flags.
 */
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerProfessorsHouse : LevelManager
    {
        public LevelManagerProfessorsHouse(Level level, TextureSprite self) : base(level, self) { }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            ActivateMapText();
            int vellieFlag = Flag("VellieProgress");

            bool crisisOver = Flag("Vellie\\pirateCrisisOver") == 1;

            GetAnimator<MentorMainMovement>("Mentor").active = false;
            GetAnimator<LookAtHero>("Mentor").active = false;
            GetAnimator<LookAtHero>("Professor").active = false;

            MoveGravitySpriteToBottom("hero");

            if (vellieFlag == 4) { TryDestroy("Mentor", "Professor"); }
            if (vellieFlag >= 5) { TryDestroy("FirstVisit"); }
            // Above 6 the Mentor is always removed, while the Professor is removed only below 15,
            // so progress 10 removes both and progress 16 keeps the Professor.
            if (vellieFlag > 6)
            {
                TryDestroy("Mentor");
                if (vellieFlag < 15) { TryDestroy("Professor"); }
            }
            // At exactly 6, both characters leave only once the pirate crisis flag equals 1.
            if (vellieFlag == 6 && crisisOver)
            {
                TryDestroy("Mentor");
                TryDestroy("Professor");
            }

            if (vellieFlag < 15)
            {
                TryDestroy("Kernelle");
            }

            if (vellieFlag >= 15)
            {
                SetRelativeCutscenePos("Professor", -40);
            }

            // LaunchRocket removes the Professor and Kernelle even at progress 15 or above, after
            // the Professor's position was already set.
            if (HasFlag("LaunchRocket")) { TryDestroy("Professor", "Kernelle"); }

            SetRelativeCutscenePos("Kernelle", -30);
        }
    }
}
