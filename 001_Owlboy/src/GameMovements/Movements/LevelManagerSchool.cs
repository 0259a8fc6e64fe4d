/*
 * On load, turns off offscreen updates for the school's characters, hides map text, removes the
 * Librarian and adjusts arrow and cutscene offsets. When School/alphonseSavesTheDay is 1, the
 * hero, Mechanic and Alphonse are grounded and Alphonse's animation is restored.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerSchool : LevelManager
    {
        public LevelManagerSchool(Level level, TextureSprite self) : base(level, self)
        {
        }
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            SetEnabled("Kernelle");
            SetEnabled("Mentor");
            SetEnabled("Professor");
            SetEnabled("Owlstudent1");
            SetEnabled("Owlstudent2");
            SetEnabled("AsioRival");
            SetArrowTopOffset("AsioRival", -30);
            SetEnabled("SchoolManager");
            SetEnabled("Mechanic");
            DeactivateMapText();
            TryDestroy("Librarian");

            SetEnabled("Solus");
            SetRelativeCutscenePos("Solus", -60);

            if (Flag("School/alphonseSavesTheDay") == 1)
            {
                MoveGravitySpriteToBottom("hero");
                MoveGravitySpriteToBottom("Mechanic");

                // Placed from the hero's position after the hero has been grounded, 50 to the
                // right and 50 up, and then dropped to the ground itself.
                MoveTo("Alphonse", level.hero.X + 50, level.hero.Y - 50);
                MoveGravitySpriteToBottom("Alphonse");
                var alphonseMove = GetAnimator<GunnerAlphonseMovement>("Alphonse");
                alphonseMove.RestoreAnimation();
            }
        }

        /// <summary>
        /// Despite its name, only sets UpdateOffscreen to false.
        /// </summary>
        private void SetEnabled(string spriteName)
        {
            GetSprite(spriteName).UpdateOffscreen = false;
        }
    }
}
