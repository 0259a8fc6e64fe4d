/*
 * Drives a falling bomb enemy. A gravity movement with collisions off pulls it down. Each frame
 * Update eases its sideways speed to zero, turns it from pointing down to upright, steps its
 * animator from 0 through 1 to 2 (then caps the fall speed), and counts down a lifetime. Explode
 * runs when the lifetime ends or when the bomb touches the hero. It creates an explosion effect,
 * adds debris and a sound when on screen, then destroys the sprite. IgnoreHero and enemyDamage are
 * one state: at zero damage the bomb does not turn, hurt or time out unless CreateExplosion is
 * set.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AdventAttackBomb : BaseEnemyMovement
    {
        public Gravity Grav;
        public float hspeed;
        /// <summary>
        /// Sub-pixel horizontal position; self.X only holds the floored value, so the fraction is
        /// kept here between frames.
        /// </summary>
        float x;
        float rotateSpeed;
        /// <summary>
        /// Frames left before the bomb explodes by itself: 140 from the constructor, reset to 150
        /// when CreateExplosion is set to true.
        /// </summary>
        int lifetime;
        bool createExplosion;
        /// <summary>
        /// Layer for metal debris, looked up once here so Explode does not search the dictionary.
        /// </summary>
        SpriteList backLayer;

        /// <summary>
        /// Gravity starts at force 0 and ignores collisions, so the bomb falls through terrain. The
        /// origin is moved to the middle and then 12 pixels down, and the 22x22 collision box is
        /// centred on it.
        /// </summary>
        public AdventAttackBomb(Level level, TextureSprite self) : base(level, self)
        {
            Grav = MovementCreator.CreateGravityMovement(level, self, 0);
            Grav.IgnoreCollisions = true;
            self.AddAnimator(Grav);
            enemyDamage = 20;
            x = self.X;
            rotateSpeed = 0.4f;
            self.setOriginMiddle();
            self.AddOriginY(12);
            self.SetCollisionDefinition(-11, -11, 22, 22);
            level.AddToNpcList(self);
            lifetime = 140;
            self.angle = Geometry.Rad(270);
            backLayer = level.layerDictionary["backLayer"];
            self.UpdateOffscreen = true;
        }

        public AmbientSoundManager SoundManager { get; set; }
        public bool IgnoreHero
        {
            // Derived from enemyDamage rather than stored: setting true zeroes the damage and
            // setting false restores 20, so any code that sets enemyDamage to 0 also makes the
            // bomb ignore the hero.
            get => enemyDamage == 0;
            set => enemyDamage = value ? 0 : 20;
        }

        public bool CreateExplosion
        {
            get => createExplosion;
            // Setting true restarts the countdown at 150 even if it has already begun; setting
            // false leaves the lifetime untouched.
            set
            {
                createExplosion = value;
                if (value)
                {
                    this.lifetime = 150;
                }
            }
        }

        private bool Anims
        {
            get => self.Animator != null;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            // Speed decays by 0.02 before each move; e.g. hspeed 1 reaches 0 after 50 frames,
            // covering about 24.5 pixels.
            hspeed = hspeed.StepTowards(0.02f, 0);
            x += hspeed;
            self.X = x.Floor();
            
            if (!IgnoreHero)
            {
                // From the start angle 3π/2 (about 4.71) the gap to 2π is about 1.57, so the step
                // 1.57/20 ≈ 0.079 is raised to the 0.1 floor. The bomb passes 2π in about 16
                // frames and is then snapped to exactly 2π.
                if (self.angle < 2 * MathHelper.Pi)
                {
                    var toRotate = 2 * MathHelper.Pi - self.angle;
                    rotateSpeed = toRotate / 20f;
                    rotateSpeed = Math.Max(0.1f, rotateSpeed);
                    self.angle += rotateSpeed;
                }
                else
                {
                    self.angle = 2 * MathHelper.Pi;
                    // Animation 1 starts once, only after the bomb is upright and only while still
                    // on animation 0.
                    if (Anims && self.Animator.CurrentAnimation == 0)
                    {
                        self.Animator.PlayAnimation(1);
                    }
                }

                if (Anims)
                {
                    var anim = self.Animator;
                    // Animation 2 follows once animation 1 finishes. While on 2, the downward
                    // force is held at 4 at most and sideways speed falls by a further 0.2 per
                    // frame.
                    if (anim.CurrentAnimation == 1 && anim.AnimationFinished)
                    {
                        anim.PlayAnimation(2);
                    }

                    if (anim.CurrentAnimation == 2)
                    {
                        var gravity = self.GetAnimator<Gravity>();
                        if (gravity.force > 4)
                        {
                            gravity.force = 4;
                        }
                        hspeed = hspeed.StepTowards(0.2f, 0);
                    }
                }
            }

            // A bomb that ignores the hero and has no explosion flag never counts down, so it
            // never explodes by timer.
            if (IgnoreHero && !CreateExplosion)
            {
                return;
            }
            if (lifetime > 0)
            {
                lifetime--;
                // Explode destroys the sprite. Only bombs with CreateExplosion play SoundManager
                // here, so it has to be assigned for those.
                if (lifetime == 0)
                {
                    Explode();
                    if (CreateExplosion)
                    {
                        SoundManager.PlaySoundThisTick();
                    }
                }
            }
        }

        public override void CollisionWithPlayer(TextureSprite sprHero)
        {
            // Only bombs that do not ignore the hero explode on contact with them.
            if (!IgnoreHero)
            {
                // Contact applies the base damage and detonates at once, without waiting for the
                // lifetime.
                base.CollisionWithPlayer(sprHero);
                Explode();
            }
        }

        private void Explode()
        {
            // The explosion effect is created in every case, but debris and sound only when the
            // bomb is inside the camera view.
            level.effects.CreateExplosionEffect(self.X, self.Y, self.Layer);
            if (self.IsInsideView(level))
            {
                CreateMetalDebris(3);
                AudioManager.PlaySound("AdventAttackBombExplode", "sndExplosionSmall");
            }

            self.destroy();
        }

        private void CreateMetalDebris(int number)
        {
            for (var i = 0; i < number; i++)
            {
                // Each piece picks one of the numbered metal textures and flies off at a speed of
                // 3 plus a random extra, in a random direction.
                var metalNumber = Utility.Randomize(4) + 1;
                var debris = TextureSprite.CreateSprite(level, "Destructables\\Debris\\Metal\\" + metalNumber, 13, 17,
                    self.X, self.Y, backLayer);
                debris.AddAnimator(new FadeOutAndDestroy(level, debris, 0.02f, 60));
                var randomVector = Geometry.ToVector(3f + Utility.Randomize(2f), Utility.Randomize(MathHelper.TwoPi));
                var particleMovement = new ParticleMovement(level, debris, true, randomVector.X, randomVector.Y,
                    Utility.Randomize(.5f), .12f);
                particleMovement.bounceFromGround = true;
                particleMovement.grav.active = true;
                // Pull and its cap are both 0.16 per frame, and the gravity starts with the
                // particle's vertical speed. Detectors are recalculated after these settings so
                // they match the debris sprite.
                particleMovement.grav.PullDelay = particleMovement.grav.MaxPull = .16f;
                particleMovement.grav.force = particleMovement.vspeed;
                particleMovement.grav.FloatingPointPrecision = true;
                particleMovement.grav.Bounce = true;
                particleMovement.grav.RecalculateDetectors(debris);
                particleMovement.rotateSpeed = -10 + Utility.Randomize(20f);
                particleMovement.frictionX = 0.02f;
                debris.AddAnimator(particleMovement);
            }
        }
    }
}
