/*
 * Throws recoloured rock debris and shakes the camera while the chase guardian overlaps the first
 * defined rectangle of this sprite. The guardian is looked up in LoadAdditionalContent, so Update
 * relies on that having run first. Debris comes from a pool of 50 reused sprites, each sent off at
 * an angle between 75 and 105 degrees.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseGuardianHole : SpriteAnimator
    {
        readonly Pool<ReuseSprite> debrises;
        readonly Rectangle insideRect;

        GuardianInChaseScene guardian;

        int spawnDelay;

        public ChaseGuardianHole(Level level, TextureSprite self) : base(level, self)
        {
            ColorSwap arrowColorSwap = level.GetColorSwap(out _, "lavarockswap2");
            debrises = Pool.Populate<Debris>(level, 50, Sprites.LargeBrownRocks);
            foreach (ReuseSprite debris in debrises)
            {
                debris.self.Recolor(arrowColorSwap);
            }

            insideRect = self.definedRectangles[0];
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            guardian = level.Interactors.Is<GuardianInChaseScene>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            if (guardian.self.CollidesWith(insideRect))
            {
                // spawnDelay starts at 0, so the first frame of overlap spawns at once. After that
                // there is one spawn every 2 frames for as long as the overlap lasts.
                spawnDelay -= 1;
                if (spawnDelay <= 0)
                {
                    // When backLayer is true the debris goes on "lavalayer" tinted white;
                    // otherwise it goes on "backLayer" tinted gray.
                    bool backLayer = Utility.Randomize(1f) > 0.5f;
                    var layer = level.layerDictionary[backLayer ? "lavalayer" : "backLayer"];
                    Option<ReuseSprite> debrisCheck = debrises.PlaceParticle(insideRect, layer);
                    if (debrisCheck.HasValue)
                    {
                        ReuseSprite debris = debrisCheck.Value;
                        var particle = debris.MustGetAnimator<BaseParticle>();
                        Rad rad = Rad.Between(Rad.FromDeg(75), Rad.FromDeg(105));
                        // Speed is 12 plus Randomize(10).
                        Vector2 velocity = Geometry.ToVector(12 + Utility.Randomize(10f), rad);
                        debris.Tint = backLayer ? Color.White : Color.Gray;
                        particle.SetVelocity(velocity);
                    }
                    // The shake is applied even when the pool had no free debris.
                    level.cam.SetWildShake(20, 0.2f, 3);
                    spawnDelay = 2;
                }
            }
        }

        class Debris : ChaseEnemyParticle
        {
            readonly float rotateSpeed;

            public Debris(Level level, TextureSprite self) : base(level, self)
            {
                self.setOriginMiddle();
                self.SetCollisionDefinition(-5, -5, 10, 10);
                // Chosen once per pooled instance, so a reused debris keeps its spin rate.
                rotateSpeed = Utility.Randomize(0.05f);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // Loses 1% of its speed per frame. It is destroyed once its bottom edge is above
                // the camera top given by chase.GetCamTop.
                velocity *= 0.99f;
                UpdatePos();

                if (self.RealDestRect.Bottom < chase.GetCamTop())
                {
                    self.destroy();
                }

                self.angle += rotateSpeed;
            }
        }
    }
}
