/*
 * A mid-boss bee run by a state machine. It plays an emerge animation, then in Idle steers toward
 * a targetPos that SetTargetPos can set. When the cooldown ends it winds up and charges at the
 * hero. If the charge hits something, it bounces off toward the hive and shakes before idling
 * again. Every state except Emerge adds velocity to its own pos at the end of the frame. Hits are
 * ignored for the first five active frames. A kill freezes it for 60 frames, then it is removed
 * with an explosion sequence.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements;

public class EnemyBeeMidBossMovement : BaseEnemyMovement
{
    private enum Status
    {
        Idle,
        ChargeAttack,
        Attack,
        HitWall,
        Death,
        Emerge
    }

    /// <summary>
    /// Added to pos every frame outside Emerge; Idle steers it and Attack and HitWall overwrite it.
    /// </summary>
    public Vector2 velocity;

    private Vector2 pos;

    /// <summary>
    /// Steering goal in Idle and endpoint of a charge; it keeps whatever a charge or bounce last
    /// stored until SetTargetPos replaces it.
    /// </summary>
    private Vector2 targetPos;

    /// <summary>
    /// Gravity animator kept inactive; only its CheckAll is used, to detect when a charge hits
    /// something.
    /// </summary>
    private Gravity grav;

    private Status status;

    /// <summary>
    /// Frames left before the next charge while idling.
    /// </summary>
    private int attackCooldown;

    private int deathTimer;

    private float maxSpeed;

    /// <summary>
    /// Largest random tilt in degrees after a wall hit; its decay also times the HitWall state.
    /// </summary>
    private float rumbleAngle;

    private float speed;

    /// <summary>
    /// Charge heading in radians, fixed when the charge starts.
    /// </summary>
    private float direction;

    private BeehiveMovement beehive;
    /// <summary>
    /// Counts down one per active frame; damage is applied only once it reaches 0.
    /// </summary>
    private int invalnurableTimer = 5;

    public EnemyBeeMidBossMovement(Level level, TextureSprite self, BeehiveMovement beehive)
        : base(level, self)
    {
        pos = new Vector2(self.X, self.Y);
        velocity = new Vector2(0f, 0f);
        self.UpdateOffscreen = true;
        enemyDamage = 25;
        health = 4;
        self.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
        (self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White)).LoadEffect();
        maxSpeed = 2f;
        rumbleAngle = 0f;
        self.CreateAnimations(level, 6, true);
        self.DefineAnimation(8, -1, 0, 0.05f, -1, "idle");
        self.DefineAnimation(5, 0, 0, 0.1f, -1, "attack");
        self.DefineAnimation(4, 0, 0, 0.12f, -1, "hitWall");
        self.DefineAnimation(1, -1, 0, 0.12f, -1, "death");
        self.DefineAnimation(2, 0, 0, 0.06f, -1, "emerge");
        self.DefineAnimation(1, "webbed", -1, 0, 0.12f, -1);
        // Starts in Emerge; Update switches to idle once this animation finishes.
        self.Animator.setAnimation("emerge", force: false);
        grav = MovementCreator.CreateGravityMovement(level, self, 0);
        // Kept inactive so gravity never moves the bee.
        grav.active = false;
        self.AddAnimator(grav);
        status = Status.Emerge;
        // The first charge comes 120 idle frames after emerging.
        attackCooldown = 120;
        KnockOutHero = true;
        this.beehive = beehive;
    }

    public override void bulletDamage(GameMovements.BulletMovements.BulletMovement bullet, Sprite parent, int damage,
        bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
    {
        // Hits with zero damage and hits on a dead bee are ignored.
        if (health > 0 && damage > 0)
        {
            // The base reaction runs even while the bee is invulnerable; only the health loss is
            // held back.
            base.bulletDamage(bullet, parent, damage, isProjectile, null);           
            if (invalnurableTimer <= 0)
            {
                // Fire damage counts a third, rounded down by integer division: 5 takes 1 health
                // and 2 takes none.
                if (bullet.fireDamage > 0)
                {
                    health -= bullet.fireDamage/ 3;
                }
                else
                {
                    health -= damage;
                }
                flashDelay = 7;
                if (health <= 0)
                {
                    AudioManager.PlaySound("EnemyBeeMidbossDeath", "sndEnemyDeath");
                    SetShakeAmount(6f, 0f);
                    CreateWhiteCircleEffect(self.X, self.Y);
                    CreateHitSteamEffect(self.X, self.Y, bullet.Angle, 180f, 5, 4);
                    FullColorShader fullColorShader = self.SpriteRenderer.shader as FullColorShader;
                    fullColorShader.SetColor(Color.Red);
                    // Death lasts 60 frames before Destroy runs.
                    deathTimer = 60;
                    enemyDamage = 0;
                    status = Status.Death;
                    self.Animator.setAnimation("death", force: false);
                    velocity = Vector2.Zero;
                    bulletCollision = BulletCollisionType.Nothing;
                }
                else
                {
                    AudioManager.PlaySound("EnemyBeeMidBossHit", "sndHit");
                    SetShakeAmount(3f, 0f);
                    CreateHitSteamEffect(self.X, self.Y, bullet.Angle, 180f, 2, 4);
                }
            }
        }
    }

    public void Destroy()
    {
        self.destroy();
        level.effects.CreateExplodeSequence(self.X, self.Y, self.Layer);
    }

    public void SetTargetPos(Vector2 newTargetPos)
    {
        targetPos = newTargetPos;
    }

    public override void Update(Sprite parent)
    {
        base.Update(parent);
        // Nothing below runs while the movement is inactive.
        if (active)
        {
            invalnurableTimer =  Utility.StepTowards(invalnurableTimer, 1, 0);
            // The flash effect stays on until flashDelay counts down to 0.
            if (flashDelay > 0)
            {
                flashDelay--;
                parent.SpriteRenderer.SetUseEffect(flashDelay > 0);
            }
            switch (status)
            {
                case Status.Emerge:
                    if (self.Animator.AnimationPlaying == "emerge" && self.Animator.AnimationFinished)
                    {
                        self.Animator.setAnimation("idle", force: false);
                        status = Status.Idle;
                    }
                    break;
                case Status.Idle:
                    attackCooldown--;
                    if (attackCooldown <= 0)
                    {
                        attackCooldown = 60;
                        status = Status.ChargeAttack;
                        self.Animator.setAnimation("attack", force: false);
                        speed = 0f;
                        // The charge heading is taken now, at wind-up, from the sprite to the
                        // hero's centre.
                        direction = Geometry.PointDirection(Utility.AsVector2(self.Position), Utility.AsVector2(level.hero.Center));
                        velocity = new Vector2(0f, 0f);
                        float degrees = Geometry.ToDegrees(direction);
                        // Headings pointing left (between 90 and 270 degrees, or below -90) draw
                        // the sprite unflipped; every other heading flips it.
                        if ((degrees > 90f && degrees <= 270f) || degrees < -90f)
                        {
                            self.IsFlipped = false;
                        }
                        else
                        {
                            self.IsFlipped = true;
                        }
                    }
                    break;
                case Status.ChargeAttack:
                    // Tilts the sprite along the charge heading, adding 180 degrees when
                    // unflipped.
                    if (self.IsFlipped)
                    {
                        self.angle = direction;
                    }
                    else
                    {
                        self.angle = direction + Utility.ToRadians(180);
                    }
                    // The charge launches on frame 4 of the attack animation.
                    if (self.Animator.AnimationPlaying == "attack" && self.Animator.CurrentFrame == 4)
                    {
                        AudioManager.PlaySound("EnemyBeeMidBossCharge", "sndBeeCharge");
                        status = Status.Attack;
                        targetPos = Utility.AsVector2(self.Position);
                        float chargeDirection = Geometry.PointDirection(targetPos, Utility.AsVector2(level.hero.Center));
                        // Ends 600 units toward the hero's current centre; the movement itself
                        // still follows the heading fixed at wind-up.
                        Geometry.MoveInDirection(ref targetPos, 600f, chargeDirection);
                        speed = 6f;
                    }
                    break;
                case Status.Attack:
                    {
                        // Accelerates from 6 by 0.1 a frame up to 8, reached after 20 frames.
                        speed += 0.1f;
                        speed = Utility.Clamp(speed, 0f, 8f);
                        velocity = Geometry.ToVector(speed, direction);
                        if (self.IsFlipped)
                        {
                            self.angle = direction;
                        }
                        else
                        {
                            self.angle = direction + Utility.ToRadians(180);
                        }
                        float distance = Geometry.PointDistance(Utility.AsVector2(self.Position), targetPos);
                        // Coming within 32 units of the endpoint ends the charge.
                        if (distance < 32f)
                        {
                            status = Status.Idle;
                            self.Animator.setAnimation("idle", force: false);
                            attackCooldown = 30;
                        }
                        // On a collision it bounces toward the hive at 2 to 3 units a frame, 30
                        // degrees either side of the hive's direction.
                        if (grav.CheckAll(self))
                        {
                            CreateHitSteamEffect(self.X, self.Y, 0f, Utility.Randomize(360), 2, 4);
                            Rectangle rectangle = beehive.self.definedRectangles[0];
                            float hiveDirection = Geometry.PointDirection(self.Position, rectangle.Center);
                            speed = 2 + Utility.Randomize(1);
                            direction = hiveDirection + Utility.ToRadians(30 - Utility.Randomize(60));
                            targetPos = Utility.AsVector2(self.Position);
                            Geometry.MoveInDirection(ref targetPos, 32f, hiveDirection);
                            status = Status.HitWall;
                            attackCooldown = 30;
                            AudioManager.PlaySound("EnemyBeeMidBossCollide", "crush");
                            // At 0.25 a frame, the 15 degrees of rumble last 60 frames.
                            rumbleAngle = 15f;
                            flashDelay = 7;
                            self.Animator.setAnimation("death", force: false);
                            self.angle = 0f;
                        }
                        break;
                    }
                case Status.HitWall:
                    speed -= 0.1f;
                    speed = Utility.Clamp(speed, 0f, 2f);
                    velocity = Geometry.ToVector(speed, direction);
                    rumbleAngle -= 0.25f;
                    rumbleAngle = Utility.Clamp(rumbleAngle, 0f, 15f);
                    if (rumbleAngle <= 0f)
                    {
                        attackCooldown = 30;
                        status = Status.Idle;
                        self.Animator.setAnimation("idle", force: false);
                        // It leaves HitWall with a 1.5 push in a random direction.
                        velocity = Geometry.ToVector(1.5f, Utility.ToRadians(Utility.Randomize(360)));
                    }
                    // Wobbles by a random tilt of up to rumbleAngle degrees.
                    self.angle = Utility.ToRadians(Utility.Randomize(rumbleAngle));
                    break;
                case Status.Death:
                    if (deathTimer > 0)
                    {
                        deathTimer--;
                        if (deathTimer <= 0)
                        {
                            // Called once, since deathTimer stays at 0 afterwards.
                            Destroy();
                        }
                    }
                    break;
            }
            // While emerging the bee does not move.
            if (status != Status.Emerge)
            {
                if (status == Status.Idle)
                {
                    // Each axis gains 0.1 a frame toward targetPos up to maxSpeed, so starting
                    // from rest it takes 20 frames to reach a speed of 2.
                    if (pos.X < targetPos.X)
                    {
                        velocity.X += 0.1f;
                    }
                    if (pos.X > targetPos.X)
                    {
                        velocity.X -= 0.1f;
                    }
                    if (pos.Y < targetPos.Y)
                    {
                        velocity.Y += 0.1f;
                    }
                    if (pos.Y > targetPos.Y)
                    {
                        velocity.Y -= 0.1f;
                    }
                    velocity.X = Utility.Clamp(velocity.X, 0f - maxSpeed, maxSpeed);
                    velocity.Y = Utility.Clamp(velocity.Y, 0f - maxSpeed, maxSpeed);
                    // Faces the way it drifts.
                    self.IsFlipped = velocity.X > 0f;
                }
                // pos is the bee's own position record; the sprite is moved to it here each frame.
                pos += velocity;
                self.SetPosition(pos);
            }
        }
    }
}
