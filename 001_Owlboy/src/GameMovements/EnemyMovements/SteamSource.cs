/*
 * Emits a burst of steam once the hero touches the sprite's first defined rectangle. A sound
 * plays, then 30 puffs leave the sprite's position five frames apart, and the source destroys
 * itself. Puffs come from a 20-slot pool and fade as they slow.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SteamSource : SpriteAnimator
    {
        readonly Rectangle startRect;
        readonly Pool<Steam> steams;
        readonly Rad spawnAngle;
        int delayBetweenSteams;
        int times;
        bool started;

        public SteamSource(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            steams = Pool.CreateAnims<Steam>(level, 20, "fumes", 29, 28);
            // The angle argument is read in degrees.
            spawnAngle = args.Get<float>("angle").AsDeg().Rad;
            startRect = self.definedRectangles[0];
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!started && this.level.hero.CollidesWith(startRect))
            {
                // A value of 1 makes the first puff spawn in this same Update, because the
                // countdown below reaches 0 at once.
                delayBetweenSteams = 1;
                started = true;
                AudioManager.PlaySound("SteamSourceVapour", "vapour2", -2);
            }

            if (delayBetweenSteams > 0)
            {
                delayBetweenSteams--;
                if (delayBetweenSteams <= 0)
                {
                    var steam = steams.PlaceParticle(self.Pos, self.Layer);
                    if (steam.HasValue)
                    {
                        var steamPart = steam.Value;
                        // Each puff gets up to 0.1 rad of spread either way and speed 3, and its
                        // sprite is turned by 90 degrees minus that angle.
                        var angle = spawnAngle + Rad.Between(-0.1f, 0.1f);
                        steamPart.SetVelocity(3, angle);
                        steamPart.self.angle = Geometry.Rad(90) - (float)angle;
                    }
                    // After the 30th puff, 145 frames after the first, the source is destroyed.
                    times++;
                    if (times < 30)
                    {
                        delayBetweenSteams = 5;
                    }
                    else
                    {
                        self.destroy();
                    }
                }
            }
        }

        class Steam : Particle
        {
            readonly Pool<Steam> pool;

            public Steam(Level level, TextureSprite self, Pool<Steam> pool)
                : base(level, self)
            {
                this.pool = pool;
                self.Alpha = 0.8f;
                var animator = new LightweightAnimator(level, self, 17, 0.03f, true, false);
                self.AddAnimator(animator);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // Alpha starts at 0.8 and drops 0.02 per frame, reaching 0 after 40 frames, while
                // speed decays by 1% per frame.
                self.Alpha -= 0.02f;
                velocity *= 0.99f;
                UpdatePos();
            }

            public override void Requeue()
            {
                pool.Requeue(this);
            }
        }
    }
}
