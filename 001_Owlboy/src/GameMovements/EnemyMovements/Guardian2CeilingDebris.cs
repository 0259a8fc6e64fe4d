/*
 * Rains debris from a ceiling area while a countdown runs. On ticks where delay is still positive
 * and divisible by 3, it places either a falling crystal or a loose shard at a random point in
 * definedRectangles[1]. Crystals fall with gravity and drag, and once past the floor line (the top
 * of definedRectangles[2]) they burst into three shards that keep part of their speed. Shards
 * simply fall until they pass the same line. Both kinds live in named shared pools of 20, built
 * from the two shard sprites.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Guardian2CeilingDebris : SpriteAnimator
    {
        private static readonly SpriteCreateInfo Shard1 = "levels\\dungeon2\\_lava\\sprCrystalParticle2_13x21";
        private static readonly SpriteCreateInfo Shard2 = "levels\\dungeon2\\_lava\\sprCrystalParticle3_15x15";
        private static readonly SpriteCreateInfo[] Shards = { Shard1, Shard2 };

        private class Crystal : Particle
        {
            readonly Pool<Crystal> pool;
            readonly Pool<Shard> shards;
            public int FloorLevel;

            public Crystal(Level level, TextureSprite self, Pool<Crystal> pool) : base(level, self)
            {
                this.pool = pool;
                // Crystals ask for the shared pool under the same "G2Shard" key that the spawner
                // uses for loose shards.
                this.shards = Pool.SharedAnims<Shard>("G2Shard", level, 20, Shards);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                velocity.Y += 0.16f;
                // With 0.16 gravity followed by 0.98 drag, vertical speed levels off where v = (v
                // + 0.16) × 0.98, which is about 7.84 per tick.
                velocity *= 0.98f;
                UpdatePos();
                // A crystal breaks on hitting the floor, placing 3 shards once it passes
                // FloorLevel.
                if (pos.Y > FloorLevel)
                {
                    shards.PlaceSeveral(self.Pos, 3, self.Layer, GiveVelocity);
                    self.destroy();
                }
            }

            public override void Reset()
            {
                base.Reset();
                // Pooled particles are reused, so velocity is zeroed to make each reuse start at
                // rest.
                velocity = Vector2.Zero;
            }

            void GiveVelocity(Shard shard)
            {
                Vector2 vel = Velocity;
                // Shards inherit 60% of the crystal's speed and get a random direction that
                // Rad.Between picks between 225 degrees and −45 degrees.
                float speed = vel.Length() * 0.6f;
                Rad dir = Rad.Between(Geometry.Rad(225), -Geometry.Rad(45));
                shard.SetVelocity(speed, dir);
            }

            public override void Requeue()
            {
                pool.Requeue(this);
            }
        }

        private class Shard : Particle
        {
            readonly Pool<Shard> pool;
            public int FloorLevel;

            public Shard(Level level, TextureSprite self, Pool<Shard> pool) : base(level, self)
            {
                this.pool = pool;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // Shards have gravity but no drag, unlike crystals.
                velocity.Y += 0.16f;
                UpdatePos();
                if (pos.Y > FloorLevel)
                    self.destroy();
            }

            public override void Reset()
            {
                base.Reset();
                velocity = Vector2.Zero;
            }

            public override void Requeue()
            {
                pool.Requeue(this);
            }
        }

        readonly Pool<Crystal> crystals;
        readonly Pool<Shard> shards;
        private readonly Rectangle rect;

        int delay;

        public Guardian2CeilingDebris(Level level, TextureSprite self) : base(level, self)
        {
            crystals = Pool.SharedAnims<Crystal>("G2Crystals", level, 20, Shards);
            shards = Pool.SharedAnims<Shard>("G2Shard", level, 20, Shards);
            // definedRectangles[1] is the spawn area and [2] the floor. Both indices must exist on
            // the sprite.
            rect = self.definedRectangles[1];
            Rectangle floorRect = self.definedRectangles[2];
            int floorLevel = floorRect.Top;
            // The floor line is pushed into every pooled particle once, here, because the
            // particles read FloorLevel themselves.
            foreach (Crystal crystal in crystals)
                crystal.FloorLevel = floorLevel;
            foreach (Shard shard in shards)
                shard.FloorLevel = floorLevel;
        }

        public void ActiveFor(int ticks)
        {

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // delay is decremented before the test. A starting value of 10 gives spawns at 9, 6
            // and 3 and nothing after that.
            delay--;
            if (delay > 0 && delay % 3 == 0)
            {
                Point point = Utility.RandomPosition(rect);
                if (Utility.Randomize(1f) > 0.5f)
                {
                    crystals.PlaceParticle(point, self.Layer);
                }
                else
                {
                    shards.PlaceParticle(point, self.Layer);
                }
            }
        }
    }
}
