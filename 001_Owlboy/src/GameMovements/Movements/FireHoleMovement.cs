/*
 * Emits bursts of fire particles from the parent sprite on a countdown. Each time fireTimer
 * reaches zero one particle is made and the next follows 2 ticks later; after 20 the timer resets
 * to cooldown unless Constant keeps it firing every 2 ticks.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    public class FireHoleMovement : SpriteAnimator {

        /// <summary>
        /// With the defaults the first particle comes on tick 75, a burst of 20 spans 38 more
        /// ticks, then the vent rests for 75 ticks.
        /// </summary>
        private int fireTimer = 75;
        public float fireVSpeed;
        public float fireHSpeed;
        public int offsetX;
        public int offsetY;
        public int cooldown = 75;

        private int fireParticles = 20;

        public FireHoleMovement(SpriteHandler spriteHandler) : base(spriteHandler) { }

        public bool Constant { get; set; }

        public override void Update(Sprite parent) {
            base.Update(parent);
            fireTimer--;
            int particleTimer = 2;
            if (fireTimer <= 0) {
                fireParticles--;
                CreateFireParticle(parent);
                // With Constant set the count just keeps dropping below zero and the 2-tick
                // spacing never ends.
                if (fireParticles <= 0 && !Constant) {
                    fireTimer = cooldown;
                    fireParticles = 20;
                } else {
                    fireTimer = particleTimer;
                }
            }
        }

        public void CreateFireParticle(Sprite self) {
            // Off-screen particles are skipped, but the burst still counts them.
            if (level.cam.IsCloseWithinView(self.X, self.Y)) {
                TextureSprite particle = TextureSprite.CreateSprite(level, "levels\\level2\\molt-fire", 55, 55, self.X, self.Y,
                    self.Layer, true);
                particle.setOriginMiddle();
                particle.zOrder = int.MaxValue;
                particle.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
                particle.collisionDefinition = new Microsoft.Xna.Framework.Rectangle(-10, -10, 20, 20);
                TextureSpriteAnimator animator = new TextureSpriteAnimator(_spriteHandler, 1);
                animator.setAnimationDetails(0, 9, 0, 0, 0.05f, -1, "", 0, null);
                animator.active = true;
                particle.AddAnimator(animator);
                particle.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.03f, particle));
                // Particles travel along the parent's angle at a speed of 0.5 plus a random part.
                particle.AddAnimator(new FireParticleMovement(level, particle, 0.5f + Utility.Randomize(1.0f), self.angle, 0.12f));
                // Position is set after the animators are added, offset from the parent by offsetX
                // and offsetY.
                particle.X = offsetX + self.X + (2 - Utility.Randomize(4));
                particle.Y = offsetY + self.Y + (2 - Utility.Randomize(4));
            }
        }
    }
}
