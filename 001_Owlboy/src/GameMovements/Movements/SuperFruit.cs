/*
 * A fruit whose recovery value always matches the health the player is missing, and which keeps
 * spawning glow particles around itself.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    public class SuperFruit : Fruit {
        private int glowDelay = 0;
        private readonly Pool<ReuseSprite> glowParticles;
        public SuperFruit(Level level, TextureSprite self) : base(level, self) {
            glowParticles = new Pool<ReuseSprite>(20, level.effects.PremakeGlowParticle);
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            // Recomputed on every update: with max health 100 and current health 60, it recovers
            // 40.
            HpToRecover = level.CurrentPlayerInfo.MaxHealth - level.CurrentPlayerInfo.currentHealth;

            --glowDelay;

            // One glow particle is placed inside the collision box every 10 updates plus a random
            // offset, and given zOrder 1000.
            if (glowDelay <= 0) {
                glowDelay = 10 + Utility.Randomize(10);
                var particle = glowParticles.PlaceParticle(self.collisionRect, self.Layer);
                if (particle.HasValue) {
                    ReuseSprite addSprite = particle.Value;
                    addSprite.self.zOrder = 1000;
                }
            }
        }
    }
}
