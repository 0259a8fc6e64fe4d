/*
 * A bee enemy run by a per-frame state machine in Update. It hovers with a random buzz wobble,
 * spirals in to a point 96 units from its target, pulls back, then lunges 256 units toward the
 * target. After SetSwarm it instead swings around a point near the hive's first rectangle until
 * the hive calls SetPissOffFactor or StartSwarmChase, and any hit taken while swarming calls
 * StartHiveChase on the hive. The states share pos, origPos, targetPos, flyFactor and actionDelay,
 * so each transition reloads the ones the next state reads. Hits can stun it, web it so it falls
 * away, or kill it, which explodes after 60 frames.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyBeeFollower : BaseEnemyMovement
    {
        /// <summary>
        /// Sprite the bee circles and attacks; Idle and ApproachTarget read it, so it has to be set
        /// through SetTarget before those states use it.
        /// </summary>
        private TextureSprite target;

        /// <summary>
        /// Frame countdown whose meaning depends on status: hover pause in Idle, stun length,
        /// wind-up length, or the death delay.
        /// </summary>
        private int actionDelay;

        /// <summary>
        /// Tween progress from 0 to 1 in Stunned, ApproachTarget, ReadyAttack and Attack; in Swarm
        /// it is only ever added to.
        /// </summary>
        private float flyFactor;

        /// <summary>
        /// Angle and length of the jitter offset added on top of pos while hovering or approaching;
        /// the length eases toward 12.
        /// </summary>
        private float buzzAngle;

        private float buzzLength;

        /// <summary>
        /// Heading from the target out to the bee; it creeps each approach frame so the bee
        /// spirals, and is later used to aim the lunge.
        /// </summary>
        private float targetDirection;

        /// <summary>
        /// Starting radius of the approach spiral, shrunk to zero as flyFactor reaches 1.
        /// </summary>
        private float targetDistance;

        /// <summary>
        /// Logical position before the buzz offset is added; the sprite is placed from it every
        /// frame.
        /// </summary>
        private Vector2 pos;

        /// <summary>
        /// Tween endpoints for stun knockback, wind-up and lunge; in Swarm targetPos is the centre
        /// of the swing.
        /// </summary>
        private Vector2 origPos;

        private Vector2 targetPos;

        /// <summary>
        /// Point 96 units from the target centre on the bee's side, where the approach spiral ends.
        /// </summary>
        private Vector2 targetOffset;

        /// <summary>
        /// Only the Webbed fall moves by this.
        /// </summary>
        private Vector2 velocity;

        /// <summary>
        /// In Idle a decaying drift speed and heading; in Swarm the swing amplitude and the swing
        /// axis.
        /// </summary>
        private float speed;

        private float angle;

        /// <summary>
        /// Per-frame flyFactor increment for the approach and swarm tweens.
        /// </summary>
        private float factorPerStep;

        private Status status;

        /// <summary>
        /// Hive that owns this bee, or null, in which case ApproachTarget attacks without asking
        /// anyone.
        /// </summary>
        private BeehiveInterval beehiveMove;

        public EnemyBeeFollower(Level level, TextureSprite self) : base(level, self)
        {
            Init();
            status = Status.Idle;
            // Short first hover, 30 frames plus a random spread.
            actionDelay = 30 + Utility.Randomize(15);
            health = 6;
            // Hovering is anchored to the spawn point until a target is set.
            pos = self.Pos;
            buzzAngle = Geometry.Rad(Utility.Randomize(360));
            enemyDamage = 30;
        }

        private void Init()
        {
            self.setOriginMiddle();
            self.CreateAnimations(level, 6, true);
            self.DefineAnimation(8, -1, 0, 0.05f, -1, "idle");
            self.DefineAnimation(5, 0, 0, 0.06f, -1, "attack");
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "hitWall");
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "death");
            self.DefineAnimation(2, 0, 0, 0.06f, -1, "emerge");
            self.DefineAnimation(1, "webbed", -1, 0, 0.12f, -1);
            self.UpdateOffscreen = true;
            self.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
            // White solid-colour shader used for the hit flash; Kill later casts the renderer's
            // shader to FullColorShader to turn it red.
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
            KnockOutHero = true;
        }

        /// <summary>
        /// Sets up the approach spiral from the current position. Example: a bee 200 units from the
        /// target centre gets targetOffset 96 units out on its own side and targetDistance 104, and
        /// ApproachTarget shrinks that 104 to 0. At the base rate of 0.005 per frame the spiral
        /// takes 200 frames; the random extra shortens it.
        /// </summary>
        public void SetTarget(TextureSprite newTarget)
        {
            flyFactor = 0f;
            factorPerStep = 0.005f + Utility.Randomize(0.0025f);
            pos = self.Pos;
            target = newTarget;
            targetDirection = Geometry.PointDirection(pos, target.CenterPos) + Geometry.Rad(180f);
            targetOffset = Geometry.ToVector(96f, targetDirection);
            targetDistance = Geometry.PointDistance(pos, target.CenterPos + targetOffset);
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile,LightweightBullet newBullet = null)
        {
            // Lighter bullets do nothing to this bee.
            bool isLighter = bullet != null && bullet.GetBulletType == BulletType.AlphonseLighter;
            // The health check keeps a bee already dying from being killed a second time.
            if (health > 0 && !isLighter)
            {
                base.bulletDamage(bullet, parent, damage, isProjectile, null);
                health -= damage;
                flashDelay = 7;
                // Any hit on a swarming bee alerts its hive.
                if (status == Status.Swarm && beehiveMove != null)
                {
                    beehiveMove.StartHiveChase();
                }
                if (health <= 0)
                {
                    // Returns before the hit sound and shake so only the death effects play.
                    Kill();
                    return;
                }
                AudioManager.PlaySound("EnemyBeeFollowerHit", "sndHit");
                SetShakeAmount(3f, 0f, true);
                // bullet.Angle is only read when a bullet object is passed in; otherwise the steam
                // uses an angle of 0.
                CreateHitSteamEffect(self.X, self.Y, bullet != null ? (float)bullet.Angle : 0f, 180f, 2, 4, null, 99999, -1f);
            }
        }

        /// <summary>
        /// Spawns a white explosion on the bee; Update's Dead state calls it once, when the
        /// 60-frame death countdown runs out.
        /// </summary>
        public void Destroy()
        {
            level.effects.CreateExplosionCentered(self.Pos, self.Layer, new Color?(Color.White), self, true);
        }

        /// <summary>
        /// Returns true only for a crushing kill or a fresh webbing; a fruit stun and all other
        /// actions return false, as does a call with a null action or null otherMovement.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (otherMovement != null && action != null)
            {
                // Rolling over or an explosion kills outright, whatever health remains.
                bool isCrushed = action == "rolledOver" || action == "explode";
                if (isCrushed && health > 0)
                {
                    Kill();
                    return true;
                }
                // A running flash (flashDelay above 0) acts as a cooldown, so repeated fruit hits
                // cannot chain stuns.
                if (action.Contains("fruit") && flashDelay <= 0)
                {
                    if (status == Status.Swarm && beehiveMove != null)
                    {
                        beehiveMove.StartHiveChase();
                    }
                    flashDelay = 7;
                    // Knocked away from the hitting sprite, spread 25 degrees either way.
                    float knockDirection = otherMovement.self.PointDirection(self) + Geometry.Rad(25f - Utility.Randomize(50f));
                    origPos = self.Pos;
                    // The knockback target is 64 units plus up to 16 more away; Stunned tweens to
                    // it over 10 frames.
                    targetPos = origPos + Geometry.ToVector(64 + Utility.Randomize(16), knockDirection);
                    status = Status.Stunned;
                    self.Animator.setAnimation("death", false, 0);
                    // The stun lasts 90 frames plus a random spread.
                    actionDelay = 90 + Utility.Randomize(30);
                    flyFactor = 0f;
                    AudioManager.PlaySound("EnemyBeeFollowerStunned", "sndHit");
                    SetShakeAmount(3f, 3f, true);
                    self.angle = 0f;
                }
                // Webbing happens only once; while already webbed these actions fall through and
                // return false.
                if (action == "twigWeb" || action == "twigSwish")
                {
                    if (status != Status.Webbed)
                    {
                        if (status == Status.Swarm && beehiveMove != null)
                        {
                            beehiveMove.StartHiveChase();
                        }
                        status = Status.Webbed;
                        self.Animator.setAnimation("webbed", false, 0);
                        flashDelay = 12;
                        // A webbed bee no longer hurts the hero.
                        enemyDamage = 0;
                        AudioManager.PlaySound("EnemyBeeFollowerWebbed", "gawkBigflap");
                        AudioManager.PlaySound("EnemyBeeFollowerWebbed", "hitWall1");
                        SetShakeAmount(3f, 3f, true);
                        CreateHitSteamEffect(self.X, self.Y, 0f, 180f, 3, 8, null, 99999, -1f);
                        level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
                        // Launched 1 to 2 units sideways in a random direction and 2 to 3 upward,
                        // then Webbed pulls it down.
                        velocity.X = 1f + Utility.Randomize(1f);
                        if (Utility.Randomize(100) < 50)
                        {
                            velocity.X = -velocity.X;
                        }
                        velocity.Y = -2f - Utility.Randomize(1f);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the bee in Dead: red flash, no contact damage, no bullet collisions, and a 60-frame
        /// countdown that Update's Dead state runs down to Destroy.
        /// </summary>
        private void Kill()
        {
            AudioManager.PlaySound("EnemyBeeFollowerKill", "sndEnemyDeath");
            SetShakeAmount(6f, 0f, true);
            CreateWhiteCircleEffect(self.X, self.Y, 1f);
            CreateHitSteamEffect(self.X, self.Y, 0f, 180f, 5, 4, null, 99999, -1f);
            FullColorShader fullColorShader = self.SpriteRenderer.shader as FullColorShader;
            fullColorShader.SetColor(Color.Red);
            flashDelay = 12;
            actionDelay = 60;
            enemyDamage = 0;
            health = 0;
            self.angle = 0f;
            status = Status.Dead;
            self.Animator.setAnimation("death", false, 0);
            bulletCollision = BulletCollisionType.Nothing;
        }

        public override void Update(Sprite parent)
        {
            // Nothing, including the flash and base update, runs while the level has this enemy
            // disabled.
            if (!level.CheckEnemyEnabled(self))
            {
                return;
            }
            // Catches health reaching zero by any path that did not go through Kill.
            if (health <= 0 && status != Status.Dead)
            {
                Kill();
            }
            switch (status)
            {
                case Status.Idle:
                    {
                        Rad angleToTarget;
                        // Drift given by SetVelocity fades by 0.25 a frame while the heading turns
                        // at most 3 degrees a frame toward the target; a speed of 6 drifts for 24
                        // frames.
                        if (speed > 0f)
                        {
                            speed = Utility.StepTowards(speed, 0.25f, 0f);
                            angleToTarget = RadExtensions.Direction(self, target);
                            angle = Utility.StepTowards(angle, (float)Rad.FromDeg(3f), (float)angleToTarget);
                            pos += Geometry.ToVector(speed, angle);
                        }
                        buzzLength = Utility.StepTowards(buzzLength, 0.25f, 12f);
                        buzzAngle += Geometry.Rad(2f + Utility.Randomize(1f));
                        Vector2 buzzOffset = Geometry.ToVector(buzzLength, buzzAngle);
                        self.SetPosition(pos + buzzOffset);
                        actionDelay--;
                        // Once the pause is over it keeps waiting until the hover point is more
                        // than 96 units from the target, then attacks at once.
                        if (actionDelay <= 0 && Geometry.PointDistance(pos, target.CenterPos) > 96f)
                        {
                            SetShakeAmount(3f, 3f, true);
                            // Face the target before starting the spiral.
                            self.IsFlipped = target.X > self.X;
                            status = Status.ApproachTarget;
                            // Recomputes the spiral from where the bee hovers now.
                            SetTarget(target);
                        }
                        break;
                    }
                case Status.Stunned:
                    {
                        // The knockback covers its distance in 10 frames, eased out.
                        if (flyFactor < 1f)
                        {
                            flyFactor += 0.1f;
                            if (flyFactor >= 1f)
                            {
                                flyFactor = 1f;
                            }
                            pos = Tween.ByFunction(origPos, targetPos, flyFactor, Tween.EaseOutSine);
                            self.SetPosition(pos);
                        }
                        // Shakes once every 30 frames of the remaining stun.
                        if (actionDelay % 30 == 0)
                        {
                            SetShakeAmount(2f, 2f, true);
                        }
                        actionDelay--;
                        if (actionDelay <= 0)
                        {
                            // On recovery it is flung 4 to 6 units a frame away from the hero,
                            // spread 45 degrees either way, and then hovers for 30 frames plus a
                            // random spread before trying again.
                            float toDirection = Geometry.PointDirection(level.hero.Pos, self.Pos) + Geometry.Rad(45f - Utility.Randomize(90f));
                            SetVelocity(4f + Utility.Randomize(2f), toDirection);
                            SetTarget(level.hero);
                            status = Status.Idle;
                            actionDelay = 30 + Utility.Randomize(60);
                            self.Animator.setAnimation("idle", false, 0);
                        }
                        break;
                    }
                case Status.Swarm:
                    {
                        // The eased value between -speed and +speed is laid along the axis given
                        // by angle, around targetPos; the random jitter makes each bee swing at
                        // its own pace.
                        flyFactor += factorPerStep + Utility.Randomize(0.025f);
                        float swing = Tween.ByFunction(-speed, speed, flyFactor, Tween.EaseInOutSine);
                        pos.X = targetPos.X + swing * Geometry.Sin(angle);
                        pos.Y = targetPos.Y + swing * Geometry.Cos(angle);
                        self.SetPosition(pos);
                        break;
                    }
                case Status.ApproachTarget:
                    {
                        if (flyFactor < 1f)
                        {
                            flyFactor = Utility.StepTowards(flyFactor, factorPerStep, 1f);
                        }
                        // The orbit angle drifts 0.1 to 0.2 degrees a frame, turning the straight
                        // approach into a spiral.
                        targetDirection += Geometry.Rad(0.1f + Utility.Randomize(0.1f));
                        float distance = targetDistance * (1f - flyFactor);
                        pos = target.CenterPos + targetOffset + Geometry.ToVector(distance, targetDirection);
                        buzzLength = Utility.StepTowards(buzzLength, 0.25f, 12f);
                        buzzAngle += Geometry.Rad(2f + Utility.Randomize(1f));
                        Vector2 buzzOffset = Geometry.ToVector(buzzLength, buzzAngle);
                        self.SetPosition(pos + buzzOffset);
                        // A hive bee waits for the hive's CheckBeeAttack before attacking; a lone
                        // bee attacks as soon as the spiral ends.
                        bool canAttack = false;
                        if (beehiveMove != null)
                        {
                            canAttack = beehiveMove.CheckBeeAttack(this);
                        }
                        else
                        {
                            canAttack = true;
                        }
                        if (canAttack && flyFactor >= 1f)
                        {
                            actionDelay = 45;
                            flyFactor = 0f;
                            SetShakeAmount(3f, 3f, true);
                            AudioManager.PlaySound("EnemyBeeFollowerAttack", "sndHit");
                            status = Status.ReadyAttack;
                            self.Animator.setAnimation("attack", false, 0);
                            // Heading from the target to the bee; the wind-up moves along it and
                            // the lunge goes the opposite way.
                            targetDirection = Geometry.PointDirection(pos, target.CenterPos) + Geometry.Rad(180);
                            // A flipped sprite is drawn mirrored, so it is turned an extra 180
                            // degrees to point at the target.
                            if (self.IsFlipped)
                            {
                                self.angle = targetDirection + Geometry.Rad(180);
                            }
                            else
                            {
                                self.angle = targetDirection;
                            }
                            origPos = pos;
                            // Wind-up pulls back 32 units away from the target.
                            targetPos = pos + Geometry.ToVector(32f, targetDirection);
                        }
                        break;
                    }
                case Status.ReadyAttack:
                    {
                        actionDelay--;
                        // Holds the attack animation on frame 3 during the wind-up.
                        if (self.Animator.CurrentFrame >= 3)
                        {
                            self.Animator.FreezeFrame = 3;
                        }
                        // The 32-unit pullback takes 10 frames; the full wind-up lasts the 45
                        // frames set on entry.
                        if (flyFactor < 1f)
                        {
                            flyFactor += 0.1f;
                            if (flyFactor >= 1f)
                            {
                                flyFactor = 1f;
                                SetShakeAmount(3f, 3f, true);
                                AudioManager.PlaySound("EnemyBeeFollowerReadyAttack", "sndHit");
                            }
                            pos = Tween.ByFunction(origPos, targetPos, flyFactor, Tween.EaseOutSine);
                            self.SetPosition(pos);
                        }
                        if (actionDelay <= 0)
                        {
                            // Frame 4 is frozen for the whole lunge.
                            self.Animator.CurrentFrame = 4;
                            self.Animator.FreezeFrame = 4;
                            status = Status.Attack;
                            flyFactor = 0f;
                            origPos = pos;
                            // The lunge aims 256 units from the wound-up position toward and past
                            // the target.
                            targetPos = origPos + Geometry.ToVector(256f, targetDirection + Geometry.Rad(180));
                        }
                        break;
                    }
                case Status.Attack:
                    {
                        // At 0.025 a frame the lunge takes 40 frames.
                        flyFactor += 0.025f;
                        pos = Tween.ByFunction(origPos, targetPos, flyFactor, Tween.EaseOutSine);
                        self.SetPosition(pos);
                        if (flyFactor >= 1f)
                        {
                            actionDelay = 30;
                            status = Status.Idle;
                            self.Animator.setAnimation("idle", false, 0);
                            SetShakeAmount(3f, 3f, true);
                            self.angle = 0f;
                            // Buzz restarts from zero so the wobble grows back in after the lunge.
                            buzzLength = 0f;
                        }
                        break;
                    }
                case Status.Dead:
                    // actionDelay stays at 0 after it runs out, so Destroy is called once.
                    if (actionDelay > 0)
                    {
                        actionDelay--;
                        if (actionDelay <= 0)
                        {
                            Destroy();
                        }
                    }
                    break;
                case Status.Webbed:
                    // Falls with 0.3 a frame of gravity up to 12 and spins with its sideways
                    // speed.
                    velocity.Y = Utility.StepTowards(velocity.Y, 0.3f, 12f);
                    pos += velocity;
                    self.angle += Geometry.Rad(velocity.X * 3f);
                    self.SetPosition(pos);
                    // Removed once it is 64 units below the bottom of the camera view.
                    if (pos.Y > level.cam.ViewRect.Bottom + 64)
                    {
                        self.destroy();
                    }
                    if (health <= 0 && flashDelay <= 0)
                    {
                        AudioManager.PlaySound("EnemyBeeFollowerWebbed", "deathExplosionSmall");
                        level.effects.CreateSmallColorfulExplosion(Utility.AsVector2(self.Center), level.spriteLayer);
                        self.destroy();
                    }
                    break;
            }
            // Flash handling and the base update run after every state, Dead and Webbed included.
            UpdateFlashEffect();
            base.Update(parent);
        }

        /// <summary>
        /// Sets the drift that Idle decays.
        /// </summary>
        public void SetVelocity(float newSpeed, float newAngle)
        {
            speed = newSpeed;
            angle = newAngle;
        }

        /// <summary>
        /// Makes the bee hover around its hive: amplitude 48 around a point within 8 units of the
        /// centre of the hive sprite's first defined rectangle, on a random axis.
        /// </summary>
        public void SetSwarm(BeehiveInterval beehive)
        {
            status = Status.Swarm;
            beehiveMove = beehive;
            Rectangle rect = beehive.self.definedRectangles[0];
            speed = 48f;
            factorPerStep = 0.01f;
            Vector2 center = new Vector2(rect.Center.X, rect.Center.Y);
            targetPos = new Vector2(center.X + 8f - Utility.Randomize(16), center.Y + 8f - Utility.Randomize(16));
            angle = Geometry.Rad(Utility.Randomize(360));
            if (Utility.Randomize(100) < 50)
            {
                angle = -angle;
            }
        }

        /// <summary>
        /// Scales swarm agitation by pissOffFactor. At 1 the bee turns tinted red (1, 0.5, 0.5),
        /// speed becomes 16, factorPerStep 0.05, and the axis turns 5 to 6 degrees per call. At 0
        /// it stays white, speed is 48 and only the random jitter in Swarm advances flyFactor.
        /// </summary>
        public void SetPissOffFactor(float pissOffFactor)
        {
            float shade = 1f - pissOffFactor / 2f;
            Color tint = new Color(1f, shade, shade, 1f);
            self.Tint = tint;
            speed = 48f - pissOffFactor * 32f;
            factorPerStep = pissOffFactor / 20f;
            float turnBase = 2f + 3f * pissOffFactor;
            float turnAmount = turnBase + Utility.Randomize(1f);
            // The axis keeps turning the way its sign already points.
            if (angle > 0f)
            {
                angle += Geometry.Rad(turnAmount);
            }
            else
            {
                angle -= Geometry.Rad(turnAmount);
            }
            SetShakeAmount(5f * pissOffFactor, 5f * pissOffFactor, true);
            // Face the hero.
            self.IsFlipped = self.X < level.hero.X;
        }

        /// <summary>
        /// Takes the bee out of the swarm: it is flung 6 to 10 units a frame away from the hero,
        /// spread 90 degrees either way, then hovers for 30 to 150 frames before spiralling in on
        /// the hero. beehiveMove stays set, so later attacks still wait on the hive.
        /// </summary>
        public void StartSwarmChase()
        {
            float toDirection = Geometry.PointDirection(level.hero.Pos, self.Pos) + Geometry.Rad(90f - Utility.Randomize(180f));
            SetVelocity(6f + Utility.Randomize(4f), toDirection);
            SetTarget(level.hero);
            status = Status.Idle;
            actionDelay = 30 + Utility.Randomize(120);
            self.Tint = Color.White;
        }

        private enum Status
        {
            Idle,
            Stunned,
            Swarm,
            ApproachTarget,
            ReadyAttack,
            Attack,
            Dead,
            Webbed
        }
    }
}
