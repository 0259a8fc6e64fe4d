/*
 * Drops proximity bombs from a fixed set of horizontal spots. Every 60 updates while active,
 * Update takes the next index from a 0,1,2,1 pattern, looks up the matching X among the sprite's
 * defined rectangles and places a pooled bomb at the dispenser's Y and layer. The pool is
 * constructed with a count of 20 and with PremakeBomb as the way to build each bomb, and every
 * bomb keeps a reference to that pool so it can requeue itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BombDispenser : SpriteAnimator
    {
        private readonly Pool<PoolProximityBomb> bombs;
        private readonly Pattern<int> bombPattern;
        /// <summary>
        /// Holds the X of each defined rectangle, in order. The pattern indexes 0 to 2, so at least
        /// three rectangles are needed, and PremakeBomb also reads the fourth one.
        /// </summary>
        private readonly int[] positions;
        /// <summary>
        /// Starts at 0, so the first active update takes it to -1 and drops a bomb at once; after
        /// that it counts down from 60.
        /// </summary>
        private int timer;

        public BombDispenser(Level level, TextureSprite self) : base(level, self)
        {
            bombs = new Pool<PoolProximityBomb>(20, PremakeBomb);
            bombPattern = new Pattern<int>(new int[] { 0, 1, 2, 1 });
            positions = self.definedRectangles.Select(r => r.X).ToArray();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            timer--;
            if (timer <= 0)
            {
                timer = 60;
                // The pattern value is an index into positions, not a coordinate, so a pattern
                // entry of 2 drops the bomb at the third rectangle's X.
                int nextPosIndex = bombPattern.GetNext();
                int position = positions[nextPosIndex];
                bombs.PlaceParticle(position, self.Y, self.Layer);
            }
        }

        private PoolProximityBomb PremakeBomb(Pool<PoolProximityBomb> pool)
        {
            var sprite = TextureSprite.CreateSprite(level, "Levels\\Hazards\\sprPirateSmallBomb_43x55", 43, 55, self.Layer,
                false);
            sprite.setOriginMiddle();
            var particle = EffectCreator.CreatePhysicalParticle(level, sprite, 0, Rad.FromDeg(0), Rad.FromDeg(0));
            particle.bounceFromGround = true;
            var bomb = new PoolProximityBomb(level, sprite, pool, particle);
            // A bomb is removed once its Y passes the bottom edge of the fourth defined rectangle,
            // so that rectangle marks the floor of the drop area.
            var deleteWhenOffscreen = new DeleteWhen(level, sprite, spr => spr.Y > self.definedRectangles[3].Bottom);
            sprite.AddAnimators(bomb, deleteWhenOffscreen);
            return bomb;
        }
    }
    
    public class PoolProximityBomb : ProximityBomb
    {
        private readonly Pool<PoolProximityBomb> pool;

        public PoolProximityBomb(Level level, TextureSprite self, Pool<PoolProximityBomb> pool, ParticleMovement particle) : base(level, self, null, particle)
        {
            this.pool = pool;
        }

        public override void Requeue()
        {
            // Resets the bomb's timer to 1000 before handing it back, so a reused bomb starts from
            // a fresh countdown.
            timer.ResetToDelay(1000);
            pool.Requeue(this);
        }

        /// <summary>
        /// Returns false as soon as any active pooled bomb is strictly nearer the hero. Because the
        /// test is strict, comparing this bomb against its own entry or an equally distant bomb
        /// still leaves it counted as closest.
        /// </summary>
        protected override bool IsClosestToHero()
        {
            float distance = self.DistanceTo(level.hero);
            foreach (PoolProximityBomb activeBomb in pool.ActiveParticles)
            {
                float dist = activeBomb.self.DistanceTo(level.hero);
                if (dist < distance)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
