/*
 * Floating pickup that bobs on a sine wave, shakes, and emits glow particles from a shared pool at
 * random intervals. It is destroyed with a sound and a particle effect when the hero's pickup
 * rectangle or any gunner touches it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpikeCoreItem : SpriteAnimator
    {
        private int glowDelay;

        private Pool<ReuseSprite> glowParticles;

        public SpikeCoreItem(Level level, TextureSprite self)
            : base(level, self)
        {
            self.CreateAnimations(level, 1, true, null);
            self.DefineAnimation(8, -1, 0, .09f, -1, "", null);
            self.SetCollisionDefinition(-16, -16, 32, 32);

            self.AddAnimator(new VerticalSinWaveMovement(level.sprites, self, .02f, 5, false));

            var shake = new ShakerMovement(level, self);
            shake.SetShakeAmount(3, 0, true);
            self.AddAnimator(shake);

            self.setOriginMiddle();

            // The first glow comes after 30 updates; later gaps are 45 plus Utility.Randomize(15).
            glowDelay = 30;
            glowParticles = level.sharedPools.Get("glowParticles", 20, level.effects.PremakeGlowParticle);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            //lies to the animator to stop it from animating transparency
            self.Animator.active = false;
            // Pinned to frame 5 on every update, so only that frame of the 8 is shown.
            self.Animator.CurrentFrame = 5;

            glowDelay--;
            if (glowDelay <= 0)
            {
                glowDelay = 45 + Utility.Randomize(15);
                // Each axis is offset by -8 plus Utility.Randomize(16) from the sprite position.
                var xx = self.X - 8 + Utility.Randomize(16);
                var yy = self.Y - 8 + Utility.Randomize(16);
                var p = glowParticles.PlaceParticle(xx, yy, self.Layer);
                // PlaceParticle can return no value, so zOrder is set only when a particle was
                // placed; int.MaxValue gives it the largest possible z order.
                if(p.HasValue)
                    p.Value.zOrder = int.MaxValue;
            }

            CheckPickup();
        }

        private void CheckPickup()
        {
            //check if Hero arms collides
            if (self.CollidesWith(level.heroMove.PickupRect))
                PickUp();
            else
                //check for gunner collision
                foreach (var g in level.gunnerList)
                {
                    if (g.collisionRect.Intersects(self.collisionRect))
                    {
                        PickUp();
                        return;
                    }
                }
        }

        private void PickUp()
        {
            Owlboy.ScreenManagement.AudioManager.PlaySound("SpikeCoreItemPickUp", "ring_get");
            level.effects.CreateItemParticleEffect(self.X, self.Y);
            self.destroy();
        }
    }
}
