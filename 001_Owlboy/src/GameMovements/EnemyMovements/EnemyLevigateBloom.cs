/*
 * Runs an enemy that clings to a surface, wakes and flies at the hero, and sticks to the next
 * surface it hits. Update is a state machine keyed on the name of the playing animation: takeCover
 * waits and then wakes, exitCover plays once, and fly eases the sprite upright, steers it and
 * checks for contact. On contact it rotates to face the surface and returns to takeCover. Position
 * is kept in the float field pos and written to the sprite each fly frame. The Gravity movement is
 * added but switched off, and only its Check methods are used. Bullets other than the hero's spin
 * attack are reflected.
 */
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;
using GMath = Microsoft.Xna.Framework.MathHelper;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyLevigateBloom : BaseEnemyMovement
    {
        /// <summary>
        /// Added to the sprite but kept inactive; only CheckRight/Left/Bottom/Top/All are called on
        /// it.
        /// </summary>
        private Gravity grav;
        /// <summary>
        /// Float position that velocity is added to during flight, copied to the sprite by
        /// SetPosition at the end of each fly frame.
        /// </summary>
        private Vector2 pos;
        private Vector2 velocity;
        /// <summary>
        /// Signed vertical acceleration (plus or minus accelGrav), chosen on waking from the
        /// surface angle.
        /// </summary>
        private float gravity;
        /// <summary>
        /// Frames after leaving cover during which surface contact is not checked, so the bloom
        /// does not re-stick to the surface it just left.
        /// </summary>
        private int flyTimer;
        private int coverTimer;
        /// <summary>
        /// Progress from 0 to 1 of the eased turn from origAngle back to 0; set straight to 1 when
        /// already upright, so no turn happens.
        /// </summary>
        private float turnFactor;
        private float origAngle;
        private int wakeCooldown;
        private bool awake;
        private Rectangle patrolRect;
        /// <summary>
        /// Latched true on the first flight frame where CheckAll finds no contact; this class never
        /// clears it.
        /// </summary>
        private bool startToRegisterCollisions;
        private float accelGrav;
        private float accel;
        /// <summary>
        /// Frames of horizontal steering toward the hero after each wake.
        /// </summary>
        private int chaseCooldown;
        /// <summary>
        /// Per-axis speed cap: 1 plus a random amount.
        /// </summary>
        private float maxSpeed;

        public EnemyLevigateBloom(Level level, TextureSprite self) : base(level, self)
        {
            self.AddTextures(level, "Enemies\\LevigateBloom\\", new[] { "takeCover_strip6", "exitCover_strip3", "hurt" });
            self.CreateAnimations(level, 4, true, null);
            self.DefineAnimation(8, -1, 0, 0.12f, -1, "fly");
            self.DefineAnimation(6, -1, 1, 0.12f, -1, "takeCover");
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "exitCover");
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "hurt");
            self.SetCollisionDefinition(-16, -16, 32, 32);
            // Starts in takeCover, so the first Update goes through the covered branch.
            self.Animator.setAnimation("takeCover", false);
            self.Animator.CurrentFrame = 2;
            grav = MovementCreator.CreateGravityMovement(self, level);
            grav.active = false;
            self.AddAnimator(grav);
            flyTimer = 30;
            pos = GamedevUtility.Utility.AsVector2(self.Position);
            wakeCooldown = 30 + Utility.Randomize(120);
            // The hero must touch this first defined rectangle once before the bloom can wake.
            patrolRect = self.definedRectangles[0];
            maxSpeed = 1f + Utility.Randomize(1f);
            accelGrav = 0.005f + Utility.Randomize(0.01f);
            accel = 0.02f + Utility.Randomize(0.03f);
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.Gold);
        }

        /// <summary>
        /// Non-spin bullets play the ricochet, set a 7-frame flash and ask base to reflect; a spin
        /// attack goes to base with bulletCollision left as it was.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if(bullet.bulletType != BulletType.HeroSpinAttack)
            {
                AudioManager.PlaySound("EnemyLevigateBloomRicochet", "ricochet");
                flashDelay = 7;
                bulletCollision = BulletCollisionType.Reflect;
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                var hero = level.hero;
                // Rounded degrees; the wake switch matches only 0, 90, 180 and 270 (the angles set
                // on landing), and any other value leaves gravity unchanged.
                var curAngle = GamedevUtility.Utility.Round(GamedevUtility.Geometry.ToDegrees(self.angle));
                switch (self.Animator.AnimationPlaying)
                {
                    // Three phases: count down coverTimer, then wait for the hero in patrolRect
                    // (awake is never cleared), then wait for wakeCooldown and a distance under
                    // 256.
                    case "takeCover":
                        if (coverTimer > 0)
                        {
                            coverTimer--;
                        }
                        else if (!awake)
                        {
                            if (hero.collisionRect.Intersects(patrolRect))
                            {
                                awake = true;
                            }
                        }
                        else
                        {
                            // Steps wakeCooldown down by 1 toward 0.
                            wakeCooldown = Utility.StepTowards(wakeCooldown, 1, 0);
                            var dist = Geometry.PointDistance(hero.Position, self.Position);
                            if(dist < 256 && wakeCooldown <= 0)
                            {
                                AudioManager.PlaySound("EnemyLevigateBloomWake", "blobb");
                                self.Animator.setAnimation("exitCover", false);
                                // Gravity pushes away from the surface. On a floor (0) it is
                                // negative, on a ceiling (180) positive. On a wall it points
                                // toward the hero's height: a bloom above the hero gets
                                // +accelGrav.
                                switch (curAngle)
                                {
                                    case 0:
                                        gravity = -accelGrav;
                                        break;
                                    case 180:
                                        gravity = accelGrav;
                                        break;
                                    case 90:
                                    case 270:
                                        gravity = self.Y < hero.Y ? accelGrav : -accelGrav;
                                        break;
                                }
                                chaseCooldown = 60 + Utility.Randomize(30);
                                // origAngle 0 means already upright, so turnFactor 1 skips the
                                // turn.
                                origAngle = self.angle;
                                if (origAngle == 0)
                                {
                                    turnFactor = 1;
                                }
                                else
                                {
                                    turnFactor = 0;
                                }
                            }
                        }
                        break;
                    case "exitCover":
                        // Flight starts only after exitCover finishes; flyTimer is re-armed here
                        // for the grace period.
                        if (self.Animator.AnimationFinished)
                        {
                            self.Animator.setAnimation("fly", false);
                            flyTimer = 30;
                        }
                        break;
                    case "fly":
                        if(turnFactor < 1)
                        {
                            // At 0.015 a frame the turn takes about 67 frames, and movement starts
                            // once it passes 0.25, about 17 frames in.
                            turnFactor = GamedevUtility.Utility.StepTowards(turnFactor, 0.015f, 1);
                            var angle = Tween.ByFunction(origAngle, 0, turnFactor, Tween.EaseInOutSine);
                            self.angle = angle;
                        }
                        // Until a quarter of the turn is done the bloom holds still but is still
                        // rotated.
                        if (turnFactor >= 0.25f)
                        {
                            // While chaseCooldown runs, each frame adds accel toward the hero's
                            // side. After that, X velocity goes through StepTowards with step
                            // 0.01.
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
                                velocity.X = Utility.StepTowards(velocity.X, 0.01f);
                            }
                            // Each axis is clamped on its own, so diagonal speed can exceed
                            // maxSpeed.
                            velocity.X = Utility.Clamp(velocity.X, -maxSpeed, maxSpeed);
                            velocity.Y += gravity;
                            velocity.Y = Utility.Clamp(velocity.Y, -maxSpeed, maxSpeed);
                            //Movement
                            pos += velocity;
                            //Collision Checking
                            var newAngle = -1;
                            // Checks run in order right, left, bottom, top, and later hits
                            // overwrite newAngle, so a floor or ceiling contact wins over a wall.
                            // The mapping is right wall 270, left 90, floor 0, ceiling 180.
                            if (flyTimer <= 0 && startToRegisterCollisions)
                            {
                                if (velocity.X > 0 && grav.CheckRight(self))
                                {
                                    newAngle = 270;
                                }
                                if (velocity.X < 0 && grav.CheckLeft(self))
                                {
                                    newAngle = 90;
                                }
                                if (velocity.Y > 0 && grav.CheckBottom(self))
                                {
                                    newAngle = 0;
                                }
                                if (velocity.Y < 0 && grav.CheckTop(self))
                                {
                                    newAngle = 180;
                                }
                                // Landing zeroes velocity and sets a cover time of 60 plus random
                                // up to 60. Because awake stays true, the next wake needs only the
                                // timers and the distance.
                                if(newAngle != -1)
                                {
                                    self.angle = Utility.ToRadians(newAngle);
                                    self.Animator.setAnimation("takeCover", false);
                                    velocity = Vector2.Zero;
                                    coverTimer = 60 + Utility.Randomize(60);
                                    wakeCooldown = 30 + Utility.Randomize(30);
                                }
                            }
                            else
                            {
                                flyTimer--;
                                if(!startToRegisterCollisions)
                                {
                                    // Collisions are enabled once the body is clear of every
                                    // surface.
                                    if (!grav.CheckAll(self))
                                    {
                                        startToRegisterCollisions = true;
                                    }
                                }
                            }
                        }
                        // Runs every fly frame, including while the bloom is still turning in
                        // place.
                        self.SetPosition(pos);
                        break;
                }
            }

            // Base update runs even when inactive.
            base.Update(parent);
        }
    }
}
