/*
 * Controls a gold bloom that hides in cover until the hero touches its patrol rectangle, then
 * bursts out and chases the hero, swerving away from lighter shots fired from Alphonse's arm. The
 * constructor needs the sprite's first defined rectangle and gives the bloom a single health
 * point. Update first plays out a death countdown once health is zero. Otherwise it steps a state
 * machine on the animation name: takeCover waits to wake, exitCover plays out, and fly steers
 * toward a target point. Only strong fire damage kills it; most other hits ricochet.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class LevigateBloomChopper : BaseEnemyMovement
    {
        Gravity grav;
        /// <summary>
        /// targetPos is rebuilt every fly frame from the hero's position plus any dodge offsets.
        /// pos is the float position that fly integrates.
        /// </summary>
        Vector2 targetPos, pos, velocity;
        /// <summary>
        /// coverTimer holds the bloom in cover while it is positive. wakeCooldown counts frames
        /// after waking before it may leave cover. deathTimer counts frames between the killing hit
        /// and the explosion.
        /// </summary>
        int coverTimer, wakeCooldown, deathTimer;
        float turnFactor, origAngle, accelGrav, accel, maxSpeed;
        /// <summary>
        /// Set when the hero touches patrolRect and never cleared afterwards.
        /// </summary>
        bool awake;
        Rectangle patrolRect;
        TextureSprite sprAlphonseArm;
        public LevigateBloomChopper(Level level, TextureSprite self) : base(level, self)
        {
            self.AddTextures(level, "Enemies\\LevigateBloom\\", "takeCover_strip6", "exitCover_strip3", "hurt");
            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(8, -1, 0, 0.1f, -1, "fly");
            self.DefineAnimation(6, -1, 1, 0.12f, -1, "takeCover");
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "exitCover");
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "hurt");
            self.SetCollisionDefinition(-16, -16, 32, 32);

            self.Animator.setAnimation("takeCover");
            self.Animator.CurrentFrame = 2;
            grav = MovementCreator.CreateGravityMovement(self, level);
            grav.active = false;
            self.AddAnimator(grav);
            pos = self.Position.AsVector2();
            enemyDamage = 25;
            // The wake delay is 30 frames plus a random amount, counted only after waking, so
            // blooms woken together leave cover at different times.
            wakeCooldown = 30 + Utility.Randomize(120);
            // The sprite needs at least one defined rectangle; the hero has to touch it to wake
            // the bloom.
            patrolRect = self.definedRectangles[0];
            maxSpeed = 3;
            accelGrav = 0.025f;
            accel = 0.05f;
            self.TexRenderer.shader = new Shaders.FullColorShader(_spriteHandler, "solidColor", Color.Gold);            
            // Health is only ever set from 1 to 0 directly by the fire branch of bulletDamage in
            // this class.
            health = 1;
        }
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet=null)
        {
            if (health > 0)
            {
                // Fire damage above 1 kills outright. Fire damage above 0 but not above 1 does
                // nothing here, not even a ricochet. Any other hit except the hero's spin attack
                // ricochets.
                if (bullet.fireDamage > 0)
                {
                    if (bullet.fireDamage > 1)
                    {
                        health = 0;
                        bulletCollision = BulletCollisionType.Nothing;

                        SetShakeAmount(6f, 0f, true);
                        AudioManager.PlaySound("LevigateBloomChopperDeath", "sndEnemyDeath");
                        CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1f);
                        CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180f, 3, 8);

                        ((Shaders.FullColorShader)self.SpriteRenderer.shader).SetColor(Color.Red);
                        flashDelay = 12;
                        // Update counts these 60 frames down before dropping an item and
                        // exploding. Setting enemyDamage to 0 stops contact damage in the
                        // meantime.
                        deathTimer = 60;
                        self.Animator.setAnimation("hurt");
                        enemyDamage = 0;
                    }
                }
                else if (bullet.bulletType != BulletType.HeroSpinAttack)
                {
                    AudioManager.PlaySound("LevigateBloomChopperRicochet", "ricochet");
                    flashDelay = 7;
                    bulletCollision = BulletCollisionType.Reflect;
                }
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }
        public override void Update(Sprite parent)
        {
            if (active)
            {
                TextureSprite hero = level.hero;
                // The heading is rounded to whole degrees so the exit-cover switch can pick the
                // initial vertical push.
                int deg = Utility.Round(self.angle.ToDegrees());
                UpdateFlashEffect();
                if (health <= 0)
                {
                    deathTimer--;
                    if (deathTimer <= 0)
                    {
                        DropItem(self);
                        AudioManager.PlaySound("LevigateBloomChopperExplode", "sndExplosionSmall2");
                        level.effects.CreateExplodeSequence(self.CenterX, self.CenterY, self.Layer);
                        self.destroy();
                    }
                }
                else
                {
                    switch (self.Animator.AnimationPlaying)
                    {
                        case "takeCover":
                        {
                            if (coverTimer <= 0)
                            {
                                if (!awake)
                                {
                                    if (hero.collisionRect.Intersects(patrolRect))
                                    {
                                        awake = true;
                                    }
                                }
                                else
                                {
                                    // Once the bloom is awake, the cooldown keeps counting even
                                    // while the hero is far away. The bloom leaves cover on the
                                    // first frame where the cooldown is 0 and the hero is within
                                    // 256 px.
                                    wakeCooldown = wakeCooldown.StepTowards(1, 0);
                                    float dist = Geometry.PointDistance(hero.Position, self.Position);
                                    if (dist < 256 && wakeCooldown <= 0)
                                    {
                                        AudioManager.PlaySound("LevigateBloomChopperExitCover", "blobb");
                                        self.Animator.setAnimation("exitCover");
                                        // This uses the same convention as
                                        // EnemyLevigateBloomOneTime.Spawn: from a floor (0) it
                                        // pushes up, from a ceiling (180) down, and from a wall
                                        // toward the hero's height. It only seeds velocity.Y; fly
                                        // then keeps accelerating it.
                                        switch (deg)
                                        {
                                            case 0: velocity.Y = -accelGrav; break;
                                            case 180: velocity.Y = accelGrav; break;
                                            case 90: case 270:
                                            {
                                                if (self.Y < hero.Y)
                                                { velocity.Y = accelGrav; }
                                                else { velocity.Y = -accelGrav; }
                                                break;
                                            }
                                        }
                                        origAngle = self.angle;
                                        // An upright bloom skips the eased turn.
                                        if (origAngle == 0) { turnFactor = 1; }
                                        else { turnFactor = 0f; }
                                    }
                                }
                            }
                            else { coverTimer--; }
                            break;
                        }
                        case "exitCover":
                        {
                            if (self.Animator.AnimationFinished)
                            {
                                self.Animator.setAnimation("fly");
                            }
                            break;
                        }
                        case "fly":
                        {
                            targetPos = hero.Pos;
                            // The accelerations are reset every frame, so a dodge boost lasts only
                            // while a qualifying shot is near.
                            accelGrav = 0.025f;
                            accel = 0.05f;
                            // Scans every live bullet for lighter shots within 128 px. Each one
                            // aimed at the bloom pushes the target further away.
                            foreach (Sprite bullet in level.bulletList.Values)
                            {
                                LighterBullet lighterBullet = bullet.GetAnimator<LighterBullet>();
                                if (lighterBullet != null)
                                {
                                    float dist = bullet.Pos.PointDistance(self.Pos);
                                    if (dist < 128)
                                    {
                                        if (sprAlphonseArm == null)
                                        {                                            
                                           // The arm is fetched once and cached. This expects an
                                           // NPC keyed "Alphonse" whose PickUpNPC has at least one
                                           // gunner part.
                                           sprAlphonseArm = level.npcList["Alphonse"].GetAnimator<NPCMovements.PickUpNPC>().GunnerParts[0];
                                        }
                                        // bloomDir is the bearing from the arm to the bloom and
                                        // shotDir the bearing from the arm to the bullet. A shot
                                        // within 25° on either side counts as aimed. Example: with
                                        // the bloom straight right of the arm (bloomDir 0), a
                                        // bullet 10° off that line qualifies, while one 30° off
                                        // does not.
                                        float bloomDir = sprAlphonseArm.Pos.PointDirection(self.Pos) % MathHelper.TwoPi;
                                        float shotDir = sprAlphonseArm.Pos.PointDirection(bullet.Pos);
                                        if (Utility.IsWithinRange(shotDir, bloomDir - Utility.ToRadians(25), bloomDir + Utility.ToRadians(25)))
                                        {                                            
                                            // The target shifts 200 px along the hero-to-bloom
                                            // direction, so the bloom flees away from the hero.
                                            // Both accelerations rise to 0.15 and 0.1 for this
                                            // frame. Two qualifying bullets add 400 px.
                                            Vector2 nudgePos = Geometry.ToVector(200, hero.Pos.PointDirection(self.Pos));
                                            targetPos += nudgePos;
                                            accelGrav = 0.15f;
                                            accel = 0.1f;
                                        }
                                    }
                                }
                            }

                            if (turnFactor < 1)
                            {
                                turnFactor = Utility.StepTowards(turnFactor, 0.015f, 1f);
                                // The eased angle only shows until turnFactor reaches 0.25, about
                                // 17 frames from 0. After that, the tilt at the end of this block
                                // overwrites self.angle every frame.
                                float angle = Tween.ByFunction(origAngle, 0f, turnFactor, Tween.EaseInOutSine);
                                self.angle = angle;
                            }
                            if (turnFactor >= 0.25f)
                            {
                                if (self.X < targetPos.X)
                                {
                                    velocity.X += accel;
                                }
                                else
                                {
                                    velocity.X -= accel;
                                }

                                // distY is measured against the hero, not targetPos, so a dodge
                                // offset changes the direction of the vertical pull but not its
                                // strength.
                                float distY = Geometry.Distance(hero.Y, self.Y);
                                // Climbing is stronger than sinking. Above the target, the bloom
                                // gains 1× accelGrav downward (2× when more than 128 px from the
                                // hero's height). Below or level, it climbs at 2× when far and 4×
                                // when near, which is 0.1 per frame at the base 0.025.
                                if (self.Y < targetPos.Y)
                                {
                                    if (distY > 128)
                                    {
                                        velocity.Y += accelGrav * 2;
                                    }
                                    else
                                    {
                                        velocity.Y += accelGrav;
                                    }
                                }
                                else if (distY > 128)
                                {
                                    velocity.Y -= accelGrav * 2;
                                }
                                else
                                {
                                    velocity.Y -= accelGrav * 4;
                                }

                                // Falling faster speeds up the fly animation. At the velocity.Y
                                // cap of 3 the speed is 0.06 + 0.3 = 0.36, while any upward
                                // velocity clamps to 0 and leaves it at 0.06.
                                float animSpeed = velocity.Y / 10;
                                animSpeed = Utility.Clamp(animSpeed, 0, 3);
                                self.Animator.setAnimationSpeed(0, 0.06f + animSpeed);

                                velocity.X = Utility.Clamp(velocity.X, -maxSpeed, maxSpeed);
                                velocity.Y = Utility.Clamp(velocity.Y, -maxSpeed, maxSpeed);
                                pos += velocity;

                                // The tilt follows horizontal speed: 8 times velocity.X, read as
                                // degrees, gives 24° at the 3 px cap.
                                self.angle = Utility.ToRadians(velocity.X) * 8;
                            }
                            // This runs every fly frame, including those before turnFactor reaches
                            // 0.25, when pos has not changed.
                            self.SetPosition(pos);
                            break;
                        }
                    }
                }
            }
            base.Update(parent);
        }
    }
}
