/*
 * Drops rubble once the hero enters a trigger rectangle. Ten pooled rocks appear around a point
 * offset from the sprite, the camera shakes and a sound plays, and the trigger sprite destroys
 * itself so it fires once. The rock pool is shared under one name with 30 particles, so several
 * triggers draw from the same rocks. Each rock falls with gravity and drag and is destroyed once
 * it drops below the camera's bottom edge for its layer.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HMRocksFromCeiling : SpriteAnimator
    {
        private readonly Pool<FallingStuff> fallingStuff;
        private readonly Rectangle insideRect;

        public HMRocksFromCeiling(Level level, TextureSprite self) : base(level, self)
        {
            fallingStuff = Pool.SharedAnims<FallingStuff>("HMFallingStuff", level, 30, Sprites.GuardianRubble);
            insideRect = self.definedRectangles[0];
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (level.hero.CollidesWith(insideRect))
            {
                const int amount = 10;
                for (var i = 0; i < amount; ++i)
                {
                    var offset = Geometry.ToVector(100, 0);
                    // Each rock starts at a random distance from Utility.Randomize(100) in a
                    // random direction, around a center 100 along angle 0 from self.Pos.
                    var position = Geometry.ToVector(Utility.Randomize(100), Rad.Random);

                    Option<FallingStuff> maybeStuff = fallingStuff.PlaceParticle(self.Pos + position + offset, self.Layer);
                    // When PlaceParticle returns an empty Option, that rock is skipped, so fewer
                    // than ten may appear.
                    if (maybeStuff.HasValue)
                    {
                        var stuff = maybeStuff.Value;
                        // Each rock starts with speed 2 at an angle of 180 degrees.
                        stuff.Velocity = Geometry.ToVector(2, Geometry.Rad(180));
                    }
                }

                level.cam.SetWildShake(4, 0.2f, 3);
                AudioManager.PlaySound("HMRocksFromCeilingDestroy", "sndCannon");
                self.destroy();
            }
        }

        private class FallingStuff : Particle
        {
            private readonly Pool<FallingStuff> pool;

            public FallingStuff(Level level, TextureSprite self, Pool<FallingStuff> pool) : base(level, self)
            {
                this.pool = pool;
                self.Tint = Color.FromNonPremultiplied(70, 70, 90, 255);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active) return;

                velocity.Y += 0.16f;
                velocity *= 0.99f;

                UpdatePos();
                // Uses the rock's top edge and the camera bottom computed with the layer's own
                // scroll coefficient.
                if (self.RealDestRect.Y > level.cam.Bottom(self.Layer.scrollingCoeff.Y))
                {
                    self.destroy();
                }
            }

            public override void Requeue() => pool.Requeue(this);
        }
    }
}
