/*
 * Flings a sprite along a curve until it meets an obstacle tile, then places it, stuns the hero
 * and removes this animator. The constructor fixes the pose (rotated 90 degrees, offset, animation
 * "recoverSlowly" held with its animator off) and turns hero movement off; each active Update adds
 * a constant pull of 0.35 at 160 degrees to velocity and steps the sprite along it one unit at a
 * time.
 */
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HeroBlownAwayByRoar : SpriteAnimator
    {
        private Vector2 pos;
        private Vector2 velocity;
        public HeroBlownAwayByRoar(Level level, TextureSprite self) : base (level, self)
        {
            pos = self.Pos;
            velocity = Vector2.Zero;
            self.offsetX = -16;
            self.offsetY = -32;
            self.angle = Geometry.Rad(90);
            self.Animator.PlayAnimation("recoverSlowly", false);
            self.Animator.active = false;
            level.heroMove.active = false;
        }

        public void BlowAway()
        {

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                self.Animator.PlayAnimation("recoverSlowly", false);
                self.Animator.active = false;
                // Only whole units move: from rest the length is 0.35, 0.7, then 1.05, so the
                // first step happens on the third frame.
                velocity += Geometry.ToVector(0.35f, Geometry.Rad(160));
                int steps = (int)velocity.Length();
                Vector2 direction = velocity / velocity.Length();
                while(steps > 0)
                {
                    pos += direction;
                    // A hit backs the sprite 16 units along its travel, clears the offsets, stuns
                    // the hero with 180 and 5, and schedules Remove one step later.
                    if (level.col.HasObstacleTile((int)pos.X, (int)pos.Y))
                    {
                        pos -= direction*16;
                        self.SetPosition(pos);
                        self.offsetX = 0;
                        self.offsetY = 0;
                        active = false;
                        Delay(1, Remove);
                        level.heroMove.StunHero(180, 5);
                        break;
                    }
                    steps--;
                }
                self.SetPosition(pos);
            }
        }

        private void Remove()
        {
            self.SpriteAnimators.Remove(this);
        }
    }
}
