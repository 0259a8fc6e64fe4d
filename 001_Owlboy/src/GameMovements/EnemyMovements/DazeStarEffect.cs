/*
 * A small star sprite sits beside a target sprite and plays an intro, a loop and an outro
 * animation. Show starts the intro only when the star is hidden. Hide starts the outro only when
 * the star is visible and not already in the outro. Update hides the star once the outro finishes
 * and keeps it at the target's position plus an offset, with X mirrored when the target is
 * flipped. It also destroys the star together with its target.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;

using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class DazeStarEffect : SpriteAnimator
    {
        TextureSprite target;
        int offsetX;
        int offsetY;

        public DazeStarEffect(Level level, TextureSprite self, TextureSprite target, int offsetX, int offsetY) : base(level, self)
        {
            self.setOriginMiddle();
            // Three animations are defined. Index 0 is the intro, which passes to index 1 at its
            // end through goToAnimAtEnd. Index 1 is the repeating loop, and index 2 is the outro
            // with nothing after it.
            self.CreateAnimations(level, 3);
            self.DefineAnimation(
                numFrames: 3,
                numLoops: 0,
                repeatFrame: 0,
                frameDelay: 0.12f,
                goToAnimAtEnd: 1);

            self.DefineAnimation(
                numFrames: 4,
                numLoops: -1,
                repeatFrame: 0,
                frameDelay: 0.12f,
                goToAnimAtEnd: -1);

            self.DefineAnimation(
                numFrames: 3,
                numLoops: 0,
                repeatFrame: 0,
                frameDelay: 0.12f,
                goToAnimAtEnd: -1);

            this.target = target;
            this.offsetX = offsetX;
            this.offsetY = offsetY;

            // The star starts hidden, so nothing is drawn until Show is called.
            self.Visible = false;
        }

        public void Show()
        {
            if (!self.Visible)
            {
                self.Visible = true;
                self.Animator.setAnimation(0, true);
            }
        }

        public void Hide()
        {
            if (self.Visible && self.Animator.CurrentAnimation != 2)
                self.Animator.setAnimation(2);
        }

        public void SetOffset(int ox, int oy)
        {
            offsetX = ox;
            offsetY = oy;
        }

        public override void Update(Sprite parent)
        {
            if (self.Animator.CurrentAnimation == 2 && self.Animator.IsFinished)
                self.Visible = false;

            // Example: with offsetX 10 and target X 100, the star sits at X 110, or at X 90 when
            // the target is flipped. offsetY is never mirrored.
            if(target.IsFlipped)
            {
                self.SetPosition(target.X - offsetX, target.Y + offsetY);
            }
            else
            {
                self.SetPosition(target.X + offsetX, target.Y + offsetY);
            }
            if (target.ShouldDelete())
                self.destroy();

            base.Update(parent);
        }
    }
}
