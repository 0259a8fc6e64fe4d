/*
 * Runs the outside door of a lab that has separate upper and lower exits. On load it reads
 * one-shot flags: an upper exit starts the door open and closes it 30 updates later. Either exit
 * sets the hero flipped and, when VellieProgress is 3, moves the Mechanic NPC to a fixed position
 * for that exit, flipped. OtusSadAfterLabFirst plays the hero's sad animation once. While the hero
 * is on animation 58 inside the first defined rectangle, animation 2 plays.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ItemMovements
{
    public class ProfessorLabDoorOutside : SpriteAnimator
    {
        int closeDelay;
        public ProfessorLabDoorOutside(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "open");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "close");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "openBottom");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "closeBottom");
            self.Animator.setAnimation(1, true, 4);
            closeDelay = 0;
        }
        public override void LoadAdditionalContent()
        {
            // Each exit flag is cleared as soon as it is read, so a later load does not replay the
            // exit setup.
            if(level.Flags["exitUpperLabDoor"] == 1)
            {
                level.Flags["exitUpperLabDoor"] = 0;
                self.Animator.setAnimation(0, true, 5);
                closeDelay = 30;
                level.hero.IsFlipped = true;
                if(level.Flags["VellieProgress"] == 3)
                {
                    var mechanic = level.npcList["Mechanic"];
                    mechanic.SetPosition(6016, 2804);
                    mechanic.IsFlipped = true;
                }
            }
            if(level.Flags["exitLowerLabDoor"] == 1)
            {
                level.Flags["exitLowerLabDoor"] = 0;
                level.hero.IsFlipped = true;
                if (level.Flags["VellieProgress"] == 3)
                {
                    var mechanic = level.npcList["Mechanic"];
                    mechanic.SetPosition(6000, 2884);
                    mechanic.IsFlipped = true;
                }
            }
            if(level.Flags["OtusSadAfterLabFirst"] == 1)
            {
                level.heroMove.animator.setAnimation("sad", false);
                // Setting the flag to 2 rather than 0 marks the sad animation as already shown.
                level.Flags["OtusSadAfterLabFirst"] = 2;
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // Only the upper exit sets closeDelay; from 30, the close animation is chosen on the
            // 30th update.
            if(closeDelay > 0)
            {
                closeDelay--;
                if (closeDelay <= 0)
                {
                    self.Animator.setAnimation(1);
                }

            }
            if (level.heroMove.Animator.CurrentAnimation == 58)
            {
                if (self.definedRectangles[0].Intersects(level.hero.collisionRect))
                {
                    self.Animator.PlayAnimation(2, false);
                }
            }

        }
    }
}
