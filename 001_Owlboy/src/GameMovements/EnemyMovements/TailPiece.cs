/*
 * Animates one tail segment. Step advances a four-frame cycle on a timer, CheckHeroCollision hurts
 * the hero on contact, and SetShake forwards to the attached ShakerMovement. The piece starts
 * inactive, so its owner calls these methods itself.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TailPiece : SpriteAnimator
    {
        private int timer;
        private ShakerMovement shakeMove;
        public TailPiece(Level level, TextureSprite self, int startTimer) : base(level, self)
        {
            timer = startTimer;
            active = false;
            self.CreateAnimations(level, 1, false, null);
            self.DefineAnimation(8, -1, 0, .12f);
            // A 16x16 box centred on the sprite origin.
            self.SetCollisionDefinition(-8, -8, 16, 16);

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
        }

        /// <summary>
        /// startTimer only delays the first frame advance; after that the frame moves every 10
        /// calls, cycling 0, 1, 2, 3, 0.
        /// </summary>
        public void Step()
        {
            timer -= 1;
            if (timer <= 0)
            {
                timer = 10;
                self.Animator.CurrentFrame += 1;
                if (self.Animator.CurrentFrame > 3)
                {
                    self.Animator.CurrentFrame = 0;
                }
            }
        }

        public void CheckHeroCollision(PlatformMovement heroMove)
        {
            if(self.collisionRect.Intersects(heroMove.self.collisionRect))
            {
                heroMove.HurtPlayer(30, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit", false);
            }
        }

        public void SetShake(float sX, float sY)
        {
            shakeMove.SetShakeAmount(sX, sY, true);
        }

    }
}
