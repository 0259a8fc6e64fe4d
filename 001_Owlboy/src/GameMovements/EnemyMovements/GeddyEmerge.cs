/*
 * Makes Geddy burst out of snow. The constructor reads a name range, a layer and a spawn rectangle
 * from its arguments and fills two pools. Emerge hides the named snow backdrops and sprays 10
 * clods and 100 white particles out of the rectangle. Each SnowBit falls under gravity with its
 * own friction, and stops and goes inactive on the first obstacle tile. It then fades out and is
 * returned to its pool.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    class GeddyEmerge : SpriteAnimator
    {
        readonly Pool<SnowBit> snowParticles;
        readonly Pool<SnowBit> clods;
        readonly string[] snowPiles;
        readonly string layer;
        readonly Rectangle spawnRect;

        public GeddyEmerge(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            string name = args.Get<string>("name");
            int min = args.Get<int>("min");
            int max = args.Get<int>("max");
            layer = args.Get<string>("layer");
            // The backdrop names come from Parse.GetNameRange over name from min to max; Emerge
            // hides each of them on layer.
            snowPiles = Parse.GetNameRange(name, min, max);

            clods = Pool.CreateAnims<SnowBit>(level, 10, "levels\\mesos\\snowclod_13x8", 13, 8);
            snowParticles  = Pool.CreateAnims<SnowBit>(level, 100, Sprites.WhiteParticles);
            
            // Particles get friction 0.9 instead of the default 0.99, so their launch speed of 13
            // decays fast: after ten updates about 0.35 of it remains.
            foreach (var snowBit in snowParticles)
            {
                snowBit.friction = .9f;
            }

            spawnRect = self.definedRectangles[0];
        }

        public void Emerge()
        {
            foreach (var snow in snowPiles)
            {
                level.HideBackdrop(layer, snow);
            }
            clods.PlaceSeveral(spawnRect, 10, self.Layer, GiveVelocityClod);
            snowParticles.PlaceSeveral(spawnRect, 100, self.Layer, GiveVelocityParticle);

        }

        private void GiveVelocityClod(SnowBit clod)
        {
            // Clods leave at speed 5 and particles at 13, both at a random angle between -135 and
            // -45 degrees.
            clod.SetVelocity(5, Rad.Between(-Geometry.Rad(135), -Geometry.Rad(45)));
        }

        private void GiveVelocityParticle(SnowBit particle)
        {
            particle.SetVelocity(13, Rad.Between(-Geometry.Rad(135), -Geometry.Rad(45)));
        }

        class SnowBit : Particle
        {
            readonly Pool<SnowBit> pool;
            public float friction;

            public SnowBit(Level level, TextureSprite self, Pool<SnowBit> pool)
                : base(level, self)
            {
                this.pool = pool;
                this.friction = .99f;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                if (!active)
                {
                    // Fading at 0.02 per update, a fully opaque bit disappears after 50 updates.
                    self.Alpha -= .02f;
                    if (self.Alpha <= 0)
                    {
                       self.destroy();
                    }
                }

                velocity.Y += 0.08f;
                velocity *= friction;
                UpdatePos();

                if (level.col.IsObstacleTile(pos))
                {
                    velocity = Vector2.Zero;
                    this.active = false;
                }
            }

            public override void Requeue() => pool.Requeue(this);
        }
    }
}
