/*
 * Drives the segments of an arm-shaped enemy, plus a camera helper that watches them. Each
 * ConstrictArmPart starts in the InArm state. There it checks per-pixel overlap with the hero and
 * with player bullets, shrinks on bullet hits and sheds Glob droplets now and then. Once switched
 * to Projectile it spins up, flies at the monster sprite and damages it on arrival.
 * ProjectileCamera reads the Moving flag of the shared parts every frame to choose between framing
 * the parts and following a flying one. Parts report their removal to their ConstrictArm through
 * DestroyAt and DestroyProjectile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Keeps the level camera centered on the resting parts until one starts moving, then follows
    /// that part. When the part is flagged for deletion, it hands the camera back to the hero and
    /// goes inactive.
    /// </summary>
    public class ProjectileCamera : SpriteAnimator
    {
        private readonly IEnumerable<ConstrictArmPart> activeParts;
        /// <summary>
        /// Once set, this is never cleared, so only the first part seen moving is followed. If
        /// several parts start moving in the same frame, the last one in enumeration order wins.
        /// </summary>
        private Option<ConstrictArmPart> tracking;
        public ProjectileCamera(Level level, TextureSprite self, IEnumerable<ConstrictArmPart> activeParts) : base(level, self)
        {
            this.activeParts = activeParts;
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            if (!tracking.HasValue)
            {
                // The average is applied only when no part is moving, so every part is summed and
                // the divisor matches. For example, parts at (0,0), (100,0) and (50,90) put the
                // camera at (50,30).
                var centerOfMass = Vector2.Zero;
                foreach (var part in activeParts)
                {
                    if (part.Moving) tracking = part;
                    else centerOfMass += part.self.Pos;
                }
                var count = activeParts.Count();
                centerOfMass /= count;
                // With zero parts the division gives non-finite components, and this count check
                // keeps them away from the camera.
                if (!tracking.HasValue && count>1)
                {
                    self.SetPosition(centerOfMass);
                    level.cam.setTarget(self);
                }
            }
            else
            {
                var sprite = tracking.Value.self;
                if (!sprite.ShouldDelete()) level.cam.setTarget(sprite);
                else
                {
                    // Delay schedules FocusOnHero after 120 ticks. Clearing active makes later
                    // calls return right after base.Update, so the camera is not retargeted in the
                    // meantime.
                    Delay(120, FocusOnHero);
                    active = false;
                }
            }
        }
        private void FocusOnHero()
        {
            level.cam.setTarget(level.focusPointHero);
        }
    }
    public class ConstrictArmPart : BaseEnemyMovement
    {
        enum State { InArm, Projectile }
        private readonly ConstrictArm arm;
        private readonly TextureSprite monster;
        /// <summary>
        /// One tenth of the starting height is removed per bullet hit, so health 10 roughly uses up
        /// the full height. For example, height 95 gives steps of 9, leaving 5 after ten hits.
        /// </summary>
        private readonly int heightDifference;
        /// <summary>
        /// All-black mask of 1920 entries, passed to Collisions.IntersectPixels as this part's
        /// pixel data instead of colors read from its texture.
        /// </summary>
        private readonly Color[] data;

        private int height;
        private int timer, globTimer;
        private float angleStep;
        private Vector2 velocity, pos;
        private State m_state;
        public ConstrictArmPart(Level level, TextureSprite self, ConstrictArm arm, TextureSprite monster) : base(level, self)
        {
            this.monster = monster;
            this.arm = arm;
            self.setOriginMidLeft();
            self.SetCollisionDefinition(-60, -60, 120, 120);
            health = 10;
            // The first glob comes after a randomized delay rather than a fixed one.
            globTimer = GlobDelay;
            height = self.Height;
            heightDifference = self.Height / 10;
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.spriteID = GameInfo.UniqueSpriteId;
            CurrentState = State.InArm;
            data = new Color[1920];
            for (int i = 0; i < this.data.Length; i++) this.data[i] = Color.Black;
            hero = level.hero;
            heroMovement = level.heroMove;
            self.UpdateOffscreen = true;
        }
        /// <summary>
        /// Entering Projectile resets the timer and the spin. The arm's own sprite starts at 120
        /// and other parts start at a random value from Utility.Randomize(120), so they wait
        /// different lengths before launching at 240.
        /// </summary>
        private State CurrentState 
        {
            get { return m_state; }
            set
            {
                m_state = value;
                if (m_state == State.Projectile)
                {
                    timer = (self != arm.self) ? Utility.Randomize(120) : 120;
                    angleStep = 0;
                }
            }
        }
        /// <summary>
        /// Read by ProjectileCamera. It stays false while the part is spinning, because velocity
        /// remains zero until the timer reaches 240.
        /// </summary>
        public bool Moving
        {
            get { return CurrentState == State.Projectile && velocity != Vector2.Zero; }
        }
        private int GlobDelay
        {
            get {return 120 + Utility.Randomize(240);}
        }
        /// <summary>
        /// base.bulletDamage runs in every state, but shrinking, flashing, particles and health
        /// loss happen only while InArm. At health zero the arm is told through DestroyAt.
        /// </summary>
        private void InternalBulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            if (CurrentState != State.InArm) return;
            health--;
            height -= heightDifference;
            self.SetDestinationRectHeight(height);
            flashDelay = 7;
            SetShakeAmount(2, 2, true);
            CreatePixelParticle(self.X, self.Y, Rad.Random,
                new Deg(20).AngleAsDeg, 10, 20, 
                new List<Color>() { NewArmMonster.MonsterColor });
            if (health <= 0)
            {
                arm.DestroyAt(this);
            }
        }
        public void Destroy()
        {
            self.destroy();
        }

        public void TurnIntoProjectile()
        {
            CurrentState = State.Projectile;
            // Moving the origin from mid-left to the middle makes the projectile spin around the
            // part's center.
            self.setOriginMiddle();
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            switch (CurrentState)
            {
                case State.InArm:
                    // Holds the last bullet in bulletList whose bounds overlap the part, and only
                    // that bullet gets the per-pixel test this frame.
                    Option<Sprite> bullet = null;
                    var hitHero = self.CollidesWith(hero);
                    foreach (var sprite in level.bulletList.Values) 
                    {
                        if (self.CollidesWith(sprite))
			                bullet = sprite;
                    }
                    var collides = hitHero || bullet.HasValue;
                    if (collides)
                    {
                        // Maps the part's local pixels to world space by offsetting by the origin,
                        // rotating by angle, then moving to the position, so the pixel test
                        // follows the rotated segment.
                        var matrix = 
                            Matrix.CreateTranslation(new Vector3(-self.origin.X, -self.origin.Y, 0)) *
                            Matrix.CreateRotationZ(self.angle) *
                            Matrix.CreateTranslation(new Vector3(self.X, self.Y, 0));
                        if (hitHero)
                        {
                            var r = hero.collisionRect;
                            // The hero is tested as an unrotated rectangle at its collision
                            // bounds, with null pixel data.
                            var heroMatrix =             Matrix.CreateTranslation(r.X, r.Y, 0);


                            var partRect = self.DestinationRect;
                            if (Collisions.IntersectPixels(heroMatrix, r.Width, r.Height, null, matrix, partRect.Width, partRect.Height, data, true))
                                heroMovement.HurtPlayer(20, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
                        }

                        if (bullet.HasValue) 
                        {
                            var s = bullet.Value;

                            var bulletMatrix = Matrix.CreateTranslation(s.X, s.Y, 0);

                            


                            var bulletRect = s.DestinationRect;
                            var partRect = self.DestinationRect;
                            if (Collisions.IntersectPixels(bulletMatrix, bulletRect.Width, bulletRect.Height, null, matrix,
                                partRect.Width, partRect.Height, data, true))
                            {
                                var hitBullet = s.MustGetAnimator<LightweightBullet>().AsBulletMovement;
                                InternalBulletDamage(hitBullet, self, 1, true);
                                // The bullet is destroyed only after a per-pixel hit, so a
                                // bounding overlap alone leaves it flying.
                                s.destroy();
                            }
                        }
                    }
                    UpdateGlob();
                    break;
                case State.Projectile:
                    timer++;
                    // The part spins until 240, aims once at 240 at speed 10 toward where the
                    // monster is at that moment, then flies straight. For example, a part entering
                    // at 120 spins for 120 frames before launching.
                    if (timer == 240)
                    {
                        velocity = Geometry.VectorTowards(self.Pos, monster.Pos, 10f);
                        pos = self.Pos;
                    }
                    else if (timer < 240) 
                    {
                        // The spin speed is stepped toward 0.5 by 0.02 per frame, so from zero it
                        // needs about 25 frames to reach full speed.
                        angleStep = Utility.StepTowards(angleStep, 0.02f, 0.5f);
                        self.angle += angleStep;
                    }
                    else
                    {
                        self.angle +=angleStep;
                        pos += velocity;
                        self.SetPosition(pos);
                        // Within 50 units of the monster, the part explodes, deals 1 damage,
                        // destroys itself and tells the arm. Clearing active stops all further
                        // updates.
                        if (Geometry.PointDistance(pos, monster.Pos) < 50)
                        {
                            level.effects.CreateExplosionEffect(self.X, self.Y, level.spriteLayer);
                            monster.MustGetAnimator<NewArmMonster>().Damage(1);
                            self.destroy();
                            arm.DestroyProjectile(this);
                            active = false;
                        }
                    }
                    
                    break;
            }
            UpdateFlashEffect();
        }
        /// <summary>
        /// Counts down only on InArm frames. At zero it spawns a glob and draws a new delay, so
        /// globs stop once the part becomes a projectile.
        /// </summary>
        private void UpdateGlob()
        {
            if (globTimer > 0)
            {
                globTimer--;
                if (globTimer == 0)
                {
                    CreateGlob();
                    globTimer = GlobDelay;
                }
            }
        }
        private void CreateGlob()
        {
            var partPos = self.Pos;
            // The spawn point lies a random distance, within the drawn width, along the part's
            // facing angle from its position.
            var length = Geometry.ToVector(Utility.Randomize(self.DestinationRect.Width), self.angle);
            var pos = (partPos + length).AsPoint();
            var sprite = TextureSprite.CreateSprite(level, "white", 2, 2, pos.X, pos.Y, self.Layer, true);
            sprite.Tint = NewArmMonster.MonsterColor;
            sprite.SetScale(1 + Utility.Randomize(1f));
            // The glob inherits the part's movement since the last frame, which is zero for a
            // resting part.
            var velocityIfThisBulletIsMoving = self.X - self.EarlierX;
            var yVel = self.Y - self.EarlierY;
            var glob = new Glob(level, sprite, new Vector2(velocityIfThisBulletIsMoving, yVel));
            sprite.AddAnimator(glob);
        }
        /// <summary>
        /// Short-lived droplet. Each frame its velocity keeps 95% and gains 0.12 downward. After 60
        /// frames it loses 0.01 alpha per frame, taking about 100 frames to vanish from full
        /// opacity.
        /// </summary>
        private class Glob : SpriteAnimator
        {
            private Vector2 velocity, pos;
            private int fadeDelay;
            public Glob(Level level, TextureSprite self, Vector2 initialVelocity) : base(level, self)
			{
                velocity = initialVelocity;
                pos = self.Pos;
                self.UpdateOffscreen = true;
                fadeDelay = 60;
			}
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                velocity *= 0.95f;
                velocity.Y += 0.12f;
                velocity.Y = Utility.Max(velocity.Y, 6f);
                pos += velocity;
                self.SetPosition(pos);
                if (fadeDelay > 0) fadeDelay--;
                if (fadeDelay == 0)
                {
                    self.Alpha -= 0.01f;
                    if (self.Alpha <= 0) self.destroy();
                }
            }
        }
    }
}
