/*
 * Switches the cloud movement manager's back mists on or off by area: each defined rectangle of
 * this sprite is paired by index with one argument. While the hero touches a rectangle, that
 * rectangle's flag is pushed to the manager on every update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class BackMistsController : SpriteAnimator
    {
        private CloudMovementManagerStrato cloudManager;
        private bool[] showList;

        public BackMistsController(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // Argument i belongs to defined rectangle i. Only the exact word "show" gives true;
            // anything else hides the mists. There must be at least as many arguments as
            // rectangles.
            showList = new bool[args.Count];
            for(int i = 0; i < args.Count; i++) 
            {
                showList[i] = args[i] == "show";
            }
        }

        public override void LoadAdditionalContent()
        {
            // The manager is looked up at load time, so a sprite named CloudMovementManager must
            // be in the level's npc list by then.
            cloudManager = level.npcList["CloudMovementManager"].MustGetAnimator<CloudMovementManagerStrato>();

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            for(int i = 0; i < self.definedRectangles.Count; i++) 
            {
                Rectangle cRect = self.definedRectangles[i];
                // When the hero overlaps several rectangles in one update, the last matching one
                // in the list decides.
                if(level.hero.CollidesWith(cRect)) 
                {
                    cloudManager.SetShowBackMists(showList[i]);
                }
            }
            base.Update(parent);
        }
    }
}
