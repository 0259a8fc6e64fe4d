/*
 * Drives a single-use gold bloom enemy. Spawn launches it from a surface at a given angle. It
 * flies out, drifts toward the hero under a constant vertical pull, then sticks to the first wall,
 * floor or ceiling it meets and fades away. The constructor sets up animations and an inactive
 * Gravity component that Update uses only for collision tests. Spawn has to run before flight so
 * the pull, chase window and turn easing are set. Update is a state machine on the playing
 * animation name: exitCover, then fly, then takeCover.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements {
    public class EnemyLevigateBloomOneTime : BaseEnemyMovement
    {
        /// <summary>
        /// Added to the sprite but left inactive, so it never moves the bloom itself; Update only
        /// calls its CheckLeft, CheckRight, CheckTop, CheckBottom and CheckAll tests.
        /// </summary>
        Gravity grav;
        Vector2 pos, velocity;
        /// <summary>
        /// ignoreCollisionTimer counts flight frames before surface contact is tested. deathTimer
        /// counts frames spent in cover before fading. chaseCooldown counts frames during which the
        /// bloom still accelerates toward the hero.
        /// </summary>
        int ignoreCollisionTimer, deathTimer, chaseCooldown;
        /// <summary>
        /// gravity is the signed per-frame vertical acceleration that Spawn picks from plus or
        /// minus accelGrav. turnFactor runs from 0 to 1 while the sprite rotates from origAngle
        /// back to 0.
        /// </summary>
        float turnFactor, origAngle, gravity, accelGrav, accel, maxSpeed;
        /// <summary>
        /// Becomes true only once the bloom no longer overlaps any geometry, so it cannot latch
        /// onto the surface it spawned from.
        /// </summary>
        bool startToRegisterCollisions;

        public EnemyLevigateBloomOneTime(Level level, TextureSprite self) : base(level, self)
        {
            self.AddTextures(level, "Enemies\\LevigateBloom\\", "takeCover_strip6", "exitCover_strip3", "hurt");
            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(8, -1, 0, 0.12f, -1, "fly");
            self.DefineAnimation(6, -1, 1, 0.12f, -1, "takeCover");
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "exitCover");
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "hurt");
            self.SetCollisionDefinition(-16, -16, 32, 32);
            self.setOriginMiddle();
            self.spriteID = "levigateBloom" + GameInfo.UniqueSpriteId;
            level.AddToNpcList(self);

            grav = MovementCreator.CreateGravityMovement(self, level);
            grav.active = false;
            self.AddAnimator(grav);
            ignoreCollisionTimer = 60;
            pos = self.Position.AsVector2();

            deathTimer = 60;

            // The speed cap is 1 plus a random amount, and the pull and horizontal acceleration
            // are also randomized per instance, so blooms spawned together spread apart.
            maxSpeed = 1 + Utility.Randomize(1f);
            accelGrav = 0.005f + Utility.Randomize(0.01f);
            accel = 0.02f + Utility.Randomize(0.03f);

            self.TexRenderer.shader = new Shaders.FullColorShader(_spriteHandler, "solidColor", Color.Gold);

            enemyDamage = 50;
        }
        
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet=null)
        {
            // Every bullet except the hero's spin attack ricochets. The reflect setting is made
            // before the base handler is called, so it is already in place when that handler runs.
            if (bullet.bulletType != BulletType.HeroSpinAttack)
            {
                AudioManager.PlaySound("EnemyLevigateRicochet", "ricochet");
                flashDelay = 7;
                bulletCollision = BulletCollisionType.Reflect;
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        /// <summary>
        /// Takes the angle in radians and uses the same orientation convention as the landing code
        /// in Update: 0 for a floor, 180° for a ceiling, and 90° or 270° for a wall.
        /// </summary>
        public void Spawn(float angle)
        {
            self.angle = angle;
            // The angle is rounded to whole degrees so the switch can match exact cases. Any other
            // value leaves gravity unchanged, which is zero on a new instance.
            int deg = Utility.Round(angle.ToDegrees());

            if (self.IsInsideView(level))
            {
                AudioManager.PlaySound("EnemyLevigateSpawn", "break");
            }
            self.Animator.setAnimation("exitCover");
            switch (deg)
            {
                // Y grows downward, since Update pairs a positive velocity.Y with CheckBottom. So
                // from a floor (0) the pull is upward and from a ceiling (180) it is downward.
                // From a wall the bloom drifts toward the hero's height.
                case 0: gravity = -accelGrav; break;
                case 180: gravity = accelGrav; break;
                case 90: case 270:
                {
                    if (self.Y < level.hero.Y)
                    { gravity = accelGrav; }
                    else { gravity = -accelGrav; }
                    break;
                }
            }
            // The bloom chases horizontally for 60 frames plus a random amount, then only coasts.
            chaseCooldown = 60 + Utility.Randomize(30);
            origAngle = self.angle;
            // A bloom that is already upright needs no turn, so turnFactor starts at 1 and
            // movement begins at once; any other angle eases back to 0.
            if (origAngle == 0f)
            {
                turnFactor = 1;
            }
            else { turnFactor = 0f; }

            // pos is the float position that Update integrates. Re-reading it here picks up
            // wherever the sprite stands when it is spawned.
            pos = self.Position.AsVector2();
        }
        public override void Update(Sprite parent)
        {
            if (active)
            {
                TextureSprite hero = level.hero;

                switch (self.Animator.AnimationPlaying)
                {
                    case "exitCover":
                    {
                        if (self.Animator.AnimationFinished)
                        {
                            self.Animator.setAnimation("fly");
                            // A fresh 30-frame grace period starts when flight begins, replacing
                            // the 60 set by the constructor.
                            ignoreCollisionTimer = 30;
                        }
                        break;
                    }
                    case "fly":
                    {
                        if (turnFactor < 1)
                        {
                            // At 0.015 per frame, turning back from a wall or ceiling takes about
                            // 67 frames. Movement starts once a quarter of the turn is done, about
                            // 17 frames in.
                            turnFactor = Utility.StepTowards(turnFactor, 0.015f, 1f);
                            float angle = Tween.ByFunction(origAngle, 0f, turnFactor, Tween.EaseInOutSine);
                            self.angle = angle;
                        }
                        if (turnFactor >= 0.25f)
                        {
                            // For chaseCooldown frames, velocity.X gains accel toward the hero's
                            // side every frame. After that it bleeds off by 0.01 per frame toward
                            // zero.
                            if (chaseCooldown > 0)
                            {
                                chaseCooldown--;

                                if (self.X < hero.X)
                                {
                                    velocity.X += accel;
                                }
                                else
                                {
                                    velocity.X -= accel;

                                }
                            }
                            else
                            {
                                velocity.X = Utility.StepTowards(velocity.X, 0.01f, 0);
                            }

                            // Both axes are clamped to plus or minus maxSpeed. The vertical pull
                            // keeps acting after the chase ends, so the bloom always ends up
                            // drifting toward a floor or ceiling.
                            velocity.X = Utility.Clamp(velocity.X, -maxSpeed, maxSpeed);
                            velocity.Y += gravity;
                            velocity.Y = Utility.Clamp(velocity.Y, -maxSpeed, maxSpeed);
                            pos += velocity;

                            int deg = -1;
                            // Later checks overwrite earlier ones, so a floor or ceiling hit wins
                            // over a wall hit in the same frame. The checks run before SetPosition
                            // below moves the sprite to pos.
                            if (ignoreCollisionTimer <= 0 && startToRegisterCollisions)
                            {
                                if (velocity.X > 0 && grav.CheckRight(self))
                                {
                                    deg = 270;
                                }
                                if (velocity.X < 0 && grav.CheckLeft(self))
                                {
                                    deg = 90;
                                }
                                if (velocity.Y > 0 && grav.CheckBottom(self))
                                {
                                    deg = 0;
                                }
                                if (velocity.Y < 0 && grav.CheckTop(self))
                                {
                                    deg = 180;
                                }
                                // On landing, the sprite is aligned to the hit surface, switches
                                // to takeCover and stops. From then on Update only runs the fade.
                                if (deg != -1)
                                {
                                    self.angle = Utility.ToRadians(deg);
                                    self.Animator.setAnimation("takeCover");
                                    velocity = Vector2.Zero;
                                }
                            }
                            else
                            {
                                // This branch also runs when the timer has already run out but the
                                // bloom still overlaps geometry, so the timer can go negative.
                                // Collisions begin only after CheckAll reports no overlap.
                                ignoreCollisionTimer--;
                                if (!startToRegisterCollisions && !grav.CheckAll(self))
                                {
                                    startToRegisterCollisions = true;
                                }
                            }
                        }

                        self.SetPosition(pos);
                        break;
                    }
                    case "takeCover":
                    {
                        // The bloom stays in cover for 60 frames, then its alpha falls by 0.025
                        // per frame, so it is destroyed about 40 frames later.
                        deathTimer--;
                        if (deathTimer <= 0)
                        {
                            self.Alpha -= 0.025f;
                            if (self.Alpha <= 0)
                            {
                                self.Alpha = 0;
                                self.destroy();
                            }
                        }
                        break;
                    }
                }
            }
            base.Update(parent);
        }
    }
}
