/*
 * Drives a pooled bomb that falls, opens a parachute once its gravity force reaches 2, and blinks
 * and peeps at a rate tied to the hero's distance. A hero within 100 units starts a 40-update
 * fuse. ProximityBombCreator gives each bomb its own ParticleMovement. Update runs that particle's
 * gravity, the sprite animator and the particle by hand, in that order. A bullet hit marks the
 * bomb shot, so it explodes on contact. OnDestroy hurts a nearby hero and nearby shootable
 * enemies, then returns the bomb to the creator's queue.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ProximityBomb : BaseEnemyMovement, IRecycler
    {
        /// <summary>
        /// Animation slots in the order the constructor defines them; opening runs on into
        /// parachuting.
        /// </summary>
        private enum AnimationState
        {
            ProximityBombFalling,
            ProximityBombOpening,
            ProximityBombParachuting
        }

        /// <summary>
        /// Compared with self.PointDistance(hero) each update. Crossing it starts the fuse.
        /// </summary>
        private const int ExplodeDistance = 100;
        /// <summary>
        /// Created with a 1000-update delay. Update lowers the delay every frame with
        /// SetDelayAtMost, and PeepAndReset fires when it runs out.
        /// </summary>
        protected readonly AutoTimer timer;
        private readonly BlendColorShader shader;
        private readonly ProximityBombCreator creator;
        private readonly ParticleMovement particle;
        /// <summary>
        /// Phase of the swelling scale once the fuse is lit; it advances 0.07 per update.
        /// </summary>
        private float sizeTimer;
        private bool exploding;
        /// <summary>
        /// Set by bulletDamage or by a caller such as FakeBombChucker. It stops the parachute from
        /// opening and makes contact detonate the bomb.
        /// </summary>
        public bool shot;

        public ProximityBomb
            (Level level, TextureSprite self,
            ProximityBombCreator creator, ParticleMovement particle)
            : base(level, self)
        {
            this.creator = creator;
            this.particle = particle;

            timer = new AutoTimer(level, 1000, PeepAndReset);
            shader = new BlendColorShader(_spriteHandler, Color.White, 0);
            self.Shader = shader;
            self.UseEffect = true;
            self.UpdateOffscreen = true;

            self.SetOriginY(36);
            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(4, 0, 0, 0.06f, 2, "");
            self.DefineAnimation(8, -1, 0, 0.12f, -1, "");

            self.setOriginMiddle();
            self.spriteID = GameInfo.UniqueSpriteId;
            self.zOrder = int.MinValue;

            self.SetCollisionDefinition(-20, -16, 40, 40);

            // Collision detectors are rebuilt after the 40-unit collision box is defined.
            particle.grav.RecalculateDetectors(self, 0);
        }

        public bool DontOpenParachute { get; set; }

        public void SetSpeeds(float hspeed, float vspeed)
        {
            particle.hspeed = hspeed;
            particle.vspeed = vspeed;
            // Vertical speed doubles as the starting gravity force. A vspeed of 2 or more
            // therefore opens the parachute on the next Update unless the bomb is shot.
            particle.grav.force = vspeed;
        }

        /// <summary>
        /// Slow spin, horizontal friction and 0.12 gravity pull. IsThrown is cleared so that, once
        /// shot, ground or bounce contact detonates the bomb.
        /// </summary>
        public void SetSpeedAndAngle(Rad angle, float speed)
        {
            particle.SetSpeed(speed, (float)angle, 0.02f, 0f);
            particle.rotateSpeed = new Rad(0.2f).Deg.AngleAsDeg;
            particle.frictionX = 0.05f;
            particle.grav.PullDelay = particle.grav.MaxPull = 0.12f;
            IsThrown = false;
        }

        /// <summary>
        /// A straight course with no gravity pull and a fast spin. With IsThrown set, the parachute
        /// never opens, and a shot bomb detonates only on a gravity bounce or side contact.
        /// </summary>
        public void SetCourse(Rad angle, float speed)
        {
            particle.SetSpeed(speed, (float)angle, 0f, 0f);
            particle.rotateSpeed = 5;
            particle.grav.PullDelay = particle.grav.MaxPull = 0;
            IsThrown = true;
        }

        public void Place()
        {
            // Drops any pending fuse from a previous use, so a recycled bomb cannot detonate on
            // its own.
            self.RemoveAnimator<DelayedAction>();
            timer.Reset();
            shader.Alpha = 0;
            shader.Color = Color.White;
            exploding = false;
            self.SetScale(1);
            DontOpenParachute = false;

            shot = false;
            // Terrain is ignored until a bullet hit turns collisions back on.
            particle.grav.IgnoreCollisions = true;
            self.angle = 0;
            particle.Reset();
            particle.grav.force = 0;
            IsThrown = false;
            self.Animator.PlayAnimation((int)AnimationState.ProximityBombFalling);

            level.AddToEnemyList(self);
        }

        private void OpenParachuteIfFalling()
        {
            if (IsThrown || DontOpenParachute)
                return;
            self.Animator.PlayAnimation((int) AnimationState.ProximityBombOpening);
        }

        private bool IsThrown { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!level.CheckEnemyEnabled(parent))
                return;

            var hero = level.hero;
            // Measured before this update's movement. The fuse check below uses the same value.
            var heroDistance = self.PointDistance(hero);

            if (exploding)
            {
                sizeTimer += 0.07f;
                sizeTimer = Utility.Max(sizeTimer, 1.37f);
                self.SetScale(1 + 0.15f * Geometry.Sin(sizeTimer));
            }

            var heroCloseEnough = heroDistance < ExplodeDistance;

            var anim = self.Animator;
            // Only the fourth frame of the opening animation counts, together with the whole
            // parachuting animation, for levelling and slowing the bomb.
            var isOpening = anim.CurrentAnimation == (int) AnimationState.ProximityBombOpening && anim.CurrentFrame == 3;
            var isParachuting = anim.CurrentAnimation == (int) AnimationState.ProximityBombParachuting;
            if (isOpening || isParachuting)
            {
                var rad = new Rad(self.angle);
                // The sprite's angle is eased back to 0 in steps of at most 0.3 rad, its spin is
                // stopped, and its gravity force is capped at 1 for a slow descent.
                rad = rad.StepTowards(new Rad(0.3f), new Rad(0));
                self.angle = (float)rad;
                particle.rotateSpeed = 0;
                particle.grav.force = Math.Min(particle.grav.force, 1);
            }

            // Falling has built gravity force up to 2. OpenParachuteIfFalling still skips the
            // opening when the bomb is thrown or DontOpenParachute is set.
            if (particle.grav.force >= 2 && !shot)
                OpenParachuteIfFalling();
            // From the opening animation onward, horizontal speed eases toward 0.
            if (anim.CurrentAnimation >= (int)AnimationState.ProximityBombOpening)
                particle.hspeed = Utility.EaseTowards(particle.hspeed, 0.1f, 0);

            if (shot)
            {
                // A shot bomb that is not thrown detonates on ground contact or a particle bounce.
                // A thrown one detonates only on a gravity bounce. Either kind detonates on
                // touching a wall.
                if (!IsThrown)
                {
                    if (particle.grav.CheckBottom(null) && !exploding)
                    {
                        Explode(level, ref exploding, self);
                        self.destroy();
                    }
                    else if (particle.JustBounced && !exploding)
                    {
                        Explode(level, ref exploding, self);
                        self.destroy();
                    }
                }
                else if (particle.grav.JustBounced)
                {
                    Explode(level, ref exploding, self);
                    particle.grav.PullDelay = particle.grav.MaxPull = 0.16f;
                    self.destroy();
                }

                if (particle.grav.CheckRight(null) || particle.grav.CheckLeft(null))
                {
                    Explode(level, ref exploding, self);
                    self.destroy();
                }
            }

            // Each component is switched active only for its own call and then off again, so these
            // three updates run in this fixed order and only here.
            particle.grav.active = true;
            particle.grav.Update(parent);
            particle.grav.active = false;
            self.Animator.active = true;
            self.Animator.Update(parent);
            self.Animator.active = false;
            particle.active = true;
            particle.Update(parent);
            particle.active = false;

            if (heroCloseEnough)
                StartExplodeSequence(); // if hes close -> explode

            if (exploding)
            {
                // While the fuse burns the bomb glows red, the glow fades 0.16 per update, and it
                // peeps at least every 5 updates.
                shader.Color = Color.Red;
                shader.Alpha = Utility.StepTowards(shader.Alpha, 0.16f, 0);
                timer.SetDelayAtMost(5);
            }
            else
            {
                // The peep interval is capped at a tenth of the hero's distance. At 250 units the
                // bomb peeps at most every 25 updates; at 40 units, every 4.
                var delayFrameCount = (int)(heroDistance / 10);
                timer.SetDelayAtMost(delayFrameCount);
                shader.Alpha = Utility.StepTowards(shader.Alpha, 0.08f, 0);
            }
            timer.Tick();
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            var bulletAngle = new Rad(bullet.Angle);
            var speed = 4;
            // The bomb is knocked along the bullet's angle at speed 4. Friction is then lowered to
            // 0.015 and the flash set to full.
            SetSpeedAndAngle(bulletAngle, speed);
            particle.frictionX = 0.015f;
            shader.Alpha = 1f;
            self.Animator.PlayAnimation((int) AnimationState.ProximityBombFalling);
            shot = true;
            particle.grav.IgnoreCollisions = false;

            AudioManager.PlaySound("ProximityBombHit", "sndReflect01");
        }

        public virtual void Requeue()
        {
            // The timer goes back to its long idle delay before the bomb returns to the creator's
            // pool.
            timer.ResetToDelay(1000);
            creator.Requeue(this);
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Requeue();
            var pos = self.Center.AsVector2();
            pos.Y -= 10;
            // The hero is hurt when within 80 units of a point 10 units above the bomb's center.
            var heroInExplosionRadius = Geometry.PointDistance(pos, level.hero.collisionRect) < 80;
            if (heroInExplosionRadius)
                level.heroMove
                    .HurtPlayer(40, true, false, true, 20, self, 30);


            var enemyRect = new Rectangle(-150, -150, 300, 300);
            enemyRect.Offset(self.X, self.Y);
            var enemies = level.enemySearcher.GetCloseSprites(enemyRect);
            foreach (var item in enemies)
            {
                // Enemies are first gathered from a 300 × 300 square. Only those with squared
                // distance below 15000, about 122 units, take 1000 explode damage.
                var dist = self.DistanceSquared(item) < 15000;
                var enemy = item.TryGetAnimator<IShootable>();

                if (enemy.HasValue && dist)
                    enemy.Value.HurtEnemy(1000, "explode", this);
            }
        }

        /// <summary>
        /// Static so other bombs can reuse it. It sets the caller's flag through the ref parameter.
        /// Near the camera view it plays the full effects and destroys the sprite 8 updates later;
        /// otherwise it destroys the sprite at once with no effects.
        /// </summary>
        public static void Explode(Level level, ref bool exploded, TextureSprite self)
        {
            exploded = true;
            if (level.cam.IsCloseWithinView(self.X, self.Y))
            {
                AudioManager.PlaySound("ProximityBombExplode", "sndExplosionSmall");
                level.cam.SetWildShake(12, 0.5f, 3);
                level.effects.CreateExplosionCloud(self.Pos, self.Layer);
                level.effects.CreateHitLines(self.X, self.Y, 4);
                for (var i = 0; i < 10; i++)
                {
                    var pos = self.Pos +
                              Geometry.ToVector(32f + Utility.Randomize(16f),
                                  Geometry.Rad(Utility.Randomize(360)));
                    level.effects.CreateSmallExplosion(pos, self.Layer);
                }

                var delayedAction = new DelayedAction(level, self, 8, self.destroy);
                self.AddAnimator(delayedAction);
            }
            else
                self.destroy();
        }

        private void StartExplodeSequence()
        {
            // Lights the fuse only once. Explode runs after 40 updates, unless Place removes the
            // pending action first.
            if (exploding)
                return;
            SetShakeAmount(2, 2, true);
            exploding = true;
            var delay = new DelayedAction(level, self, 40, () => Explode(level, ref exploding, self));
            self.AddAnimator(delay);
        }

        private void PeepAndReset()
        {
            timer.Reset();

            // Only the bomb closest to the hero and inside the view makes a sound, while every
            // bomb still flashes.
            if (IsClosestToHero() && self.IsInsideView(level))
                AudioManager.PlaySound("ProximityBombPeep", "torqueThrow1");
            shader.Alpha = 0.6f;
        }

        protected virtual bool IsClosestToHero()
        {
            return creator.Closest(this);
        }
    }
}
