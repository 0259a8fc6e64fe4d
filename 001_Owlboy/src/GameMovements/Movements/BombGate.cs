/*
 * A gate whose second defined rectangle is a solid collision area. The area is added when the gate
 * is placed and when it closes, and removed when it opens. HeroBombGate uses the same animations
 * for gates that have only a trigger rectangle: it opens while the hero stands inside that
 * rectangle and closes once the hero leaves.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class BombGate : SpriteAnimator
    {
        public BombGate(Level level, TextureSprite self)
            : base(level, self)
        {
            self.CreateAnimations(level, 4, true);
            // Animation indices are 0 closed, 1 opening, 2 opened and 3 closing. HeroBombGate
            // checks indices 0 and 2.
            self.DefineAnimation(1, "closed", -1, 0, 0.12f, -1);//idle
            self.DefineAnimation(10, 0, 0, 0.07f, 2, "opening");//open
            self.DefineAnimation(1, "opened", -1, 0, 0.12f, -1);//opened
            self.DefineAnimation(5, 0, 0, 0.07f, 0, "close");//close

            // Only gates with at least two defined rectangles block movement. Rectangle 0 is left
            // for other uses, such as HeroBombGate's trigger.
            if (self.definedRectangles != null && self.definedRectangles.Count > 1)
            {
                //closed by default when placed
                level.col.AddCollisionArea(self.definedRectangles[1]);
            }
        }

        public void Open()
        {
            // The blocking area is removed as the opening animation starts, not when it ends.
            self.Animator.setAnimation("opening");

            if (self.definedRectangles != null && self.definedRectangles.Count > 1)
            {
                level.col.RemoveCollisionArea(self.definedRectangles[1]);
            }
        }

        /// <summary>
        /// Close gate and restore its collision area
        /// </summary>
        public void Close()
        {
            self.Animator.setAnimation("close");
            if (self.definedRectangles != null && self.definedRectangles.Count > 1)
            {
                level.col.AddCollisionArea(self.definedRectangles[1]);
            }
        }
    }

    public class HeroBombGate : BombGate
    {
        public HeroBombGate(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            // Gates with two or more rectangles return before base.Update and do not react to the
            // hero here. For the others, the hero inside rectangle 0 opens a closed gate, and
            // leaving it closes a fully opened gate; a gate in mid-animation is left alone.
            if (self.definedRectangles != null)
            {
                if (self.definedRectangles.Count > 1)
                {
                    return;//first gate must open by itself
                }

                if (level.hero.CollidesWith(self.definedRectangles[0]))
                {
                    if (self.Animator.CurrentAnimation == 0)
                    {
                        self.Animator.setAnimation("opening");
                    }
                }
                else if (self.Animator.CurrentAnimation == 2)
                {
                    self.Animator.setAnimation("close");
                }
            }

            base.Update(parent);
        }
    }
}
