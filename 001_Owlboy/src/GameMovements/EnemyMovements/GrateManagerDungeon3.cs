/*
 * Collects the grates that register during content loading, and CloseGrates activates each one's
 * animator and restarts animation 0 on all of them in the same call.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GrateManagerDungeon3 : SpriteAnimator
    {
        private List<GrateDungeon3> grateList;

        public GrateManagerDungeon3(Level level, TextureSprite self) : base(level, self)
        {
            grateList = new List<GrateDungeon3>();
        }

        public void AddToGrateList(GrateDungeon3 grate)
        {
            // There is no duplicate check, so a grate registered twice is restarted twice.
            grateList.Add(grate);
        }

        public void CloseGrates()
        {
            foreach (GrateDungeon3 grate in grateList)
            {
                grate.self.Animator.active = true;
                grate.self.Animator.setAnimation(0, true, 0);
            }
        }
    }
}
