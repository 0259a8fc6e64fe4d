/*
 * Drives a gawk that waits unseen and then bursts out. A per-frame state machine moves it from
 * hide to jump to spreadWings to fly, and once it is flying every frame goes to the inherited gawk
 * movement. It leaves hiding after activation, which comes from the hero's collision rectangle
 * touching defined rectangle 0 or from an Activate call, and then it waits out delay frames.
 * JumpOut starts the arc and calls the virtual AppearEffect, which subclasses replace with their
 * own reveal. Respawn restores the starting fields so the same instance can hide again, and any
 * damage that lands sends it straight to fly.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkHiding : EnemyGawkMovement, IRespawnable
    {
        /// <summary>
        /// Phases in the order Update walks through them; none is never assigned by the classes
        /// shown here.
        /// </summary>
        protected enum Status
        {
            hide,
            jump,
            spreadWings,
            fly,
            none
        }

        /// <summary>
        /// Launch speed, launch angle in radians, and the amount added to velocity.Y on each jump
        /// frame.
        /// </summary>
        protected float jumpSpeed;
        protected float jumpAngle;
        protected float jumpGrav;
        /// <summary>
        /// Frames left in the current jump or spreadWings phase; it is set to 25 when the wings
        /// open.
        /// </summary>
        protected int actionTimer;
        /// <summary>
        /// Trigger area taken from defined rectangle 0; when it is absent, only Activate or a
        /// direct JumpOut call can start the gawk.
        /// </summary>
        protected Option<Rectangle> checkRect;
        protected Status status;
        protected TextureSpriteAnimator anims;
        protected bool activated;
        /// <summary>
        /// Frames to wait after activation before jumping; with the default of 0, the first
        /// activated frame takes it to -1 and the gawk jumps at once.
        /// </summary>
        protected int delay;
        /// <summary>
        /// True when the sprite started on level.spriteLayer; otherwise it is moved there when
        /// flight begins.
        /// </summary>
        protected bool onSpriteLayer;
        /// <summary>
        /// Starting values saved at construction or load so that Respawn can restore them.
        /// </summary>
        private readonly SpriteList origLayer;
        private readonly Vector2 respawnPos;
        private int origHealth;
        private int origActionTimer;
        private int origDelay;
        
        /// <summary>
        /// Runs the other constructor first, so any missing key keeps the same default; jumpAngle
        /// is given in degrees and converted with Rad.
        /// </summary>
        public GawkHiding(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            jumpSpeed = args.GetMaybe<float>("jumpSpeed").OrElse(9);
            jumpAngle = args.GetMaybe<float>("jumpAngle").OrElse(270).Rad();
            origActionTimer = actionTimer = args.GetMaybe<int>("actionTimer").OrElse(45);
            origDelay = delay = args.GetMaybe<int>("delay").OrElse(0);
            jumpGrav = args.GetMaybe<float>("jumpGrav").OrElse(0.5f);
        }

        /// <summary>
        /// Starts hidden and invisible with zero contact damage; contact damage is only raised when
        /// the wings open.
        /// </summary>
        public GawkHiding(Level level, TextureSprite self) : base(level, self)
        {
            respawnPos = self.Pos;
            jumpSpeed = 9;
            jumpAngle = Geometry.Rad(270);
            origActionTimer = actionTimer = 45;
            origDelay = delay = 0;
            jumpGrav = 0.5f;
            status = Status.hide;
            pos = self.Pos;
            self.Visible = false;

            checkRect =  self.definedRectangles.GetMaybe(0);
            EnemyDamage = 0;
            origLayer = self.Layer;
            onSpriteLayer = self.Layer == level.spriteLayer;
        }

        /// <summary>
        /// IncreaseAnimationCapacity returns the first new slot, so spin, openWings and smack sit
        /// at peck, peck+1 and peck+2. Health is read after base loading and becomes the respawn
        /// value.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            self.AddTextures(level, "Enemies\\Gawk\\", 
                "spin_strip4",
                "openWingsSnap_strip3",
                "smack_strip2"
            );
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();

            anims = self.MustGetAnimator<TextureSpriteAnimator>();

            int peck = anims.IncreaseAnimationCapacity(3);
            anims.setAnimationDetails(peck, 4, -1, 0, 0.04f, "spin", null);
            anims.setAnimationDetails(peck + 1, 3, 0, 0, 0.06f, "openWings", null);
            anims.setAnimationDetails(peck + 2, 2, 0 , 0, 0.06f, "smack", null);

            origHealth = health;
        }

        /// <summary>
        /// Does nothing unless the sprite is marked for deletion. In that case it resets motion,
        /// damage, pickup and health state, puts the sprite back on its original layer and
        /// position, and returns it to hide with activation cleared.
        /// </summary>
        public void Respawn()
        {
            if (self.ShouldDelete())
            {
                self.angle = 0;
                pickup.active = false;
                pickup.thrown = false;
                pickup.grav.active = false;
                grav.active = false;
                stunHp = 3;
                knockBackSpeed = 0f;
                hurtDelay = 0;
                delay = origDelay;
                flashDelay = 0;
                velocity = Vector2.Zero;
                actionTimer = origActionTimer;
                health = origHealth;
                self.Recover();
                self.Layer = null;
                self.Layer = origLayer;
                self.Animator.PlayAnimation("upsideDown");
                EnemyDamage = 0;
                self.Visible = false;
                activated = false;
                pos = respawnPos;
                self.SetPosition(pos);
                status = Status.hide;
                self.UseEffect = false;
            }
        }

        /// <summary>
        /// The default reveal only registers the sprite as an enemy; subclass overrides replace
        /// this call entirely.
        /// </summary>
        public virtual void AppearEffect() => level.AddToEnemyList(self);


        /// <summary>
        /// Any hit the base accepts ends the hiding sequence by switching to fly, so a gawk struck
        /// during its jump skips spreading its wings.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            var result = base.HurtEnemy(damage, action, otherMovement);
            if (result) status = Status.fly;
            return result;
        }
        public override void Update(Sprite parent)
        {
            // Flash and shake are updated here only outside fly; during fly, only base.Update
            // runs.
            if (status != Status.fly)
            {
                UpdateFlashEffect();
                UpdateShake(parent);
            }

            // When the gawk is inactive, flash and shake still run but the state machine stalls.
            if (!active) return;
            switch (status)
            {
                case Status.hide:
                    if (checkRect.HasValue)
                    {
                        if (checkRect.Value.Intersects(level.hero.collisionRect))
                        {
                            activated = true;
                        }
                    }

                    // activated stays true once set, so delay keeps counting down on every hide
                    // frame after the first trigger.
                    if (!activated) return;
                    delay--;
                    if (delay > 0) return;
                    JumpOut();
                    break;
                case Status.jump:
                    // With the defaults the jump lasts 45 frames, and velocity.Y grows by 0.5 each
                    // frame, 22.5 in total before the wings open.
                    actionTimer--;
                    if (actionTimer <= 0)
                    {
                        // Opening the wings stops motion, sets contact damage to 25, stores the
                        // current position in origPos and starts a 25-frame pause.
                        anims.setAnimation("openWings");
                        velocity = Vector2.Zero;
                        actionTimer = 25;
                        SetShakeAmount(5f, 0f, true);
                        AudioManager.PlaySoundPitched("GawkHidingOpenWings", "sndEnemyDeath", 0.5f);
                        AudioManager.PlaySound("GawkHidingOpenWings2", "sndHit");
                        flashDelay = 7;
                        status = Status.spreadWings;
                        EnemyDamage = 25;
                        origPos = pos;
                    }
                    else
                    {
                        velocity.Y += jumpGrav;
                        pos += velocity;
                        self.SetPosition(pos);
                    }
                    break;
                case Status.spreadWings:
                    actionTimer--;
                    // When the pause ends, flight starts, and the sprite moves to the main sprite
                    // layer if it began on another one.
                    if (actionTimer > 0) return;
                    {
                        SetFlyAnim(5);
                        status = Status.fly;
                        AudioManager.PlaySound("GawkHidingStartFlying", "gawkBigflap");
                        if (!onSpriteLayer)
                        {
                            self.Layer = level.spriteLayer;
                        }
                    }
                    break;
                case Status.fly:
                    base.Update(parent);
                    break;
            }
        }
        /// <summary>
        /// Only marks the gawk as triggered; the jump still waits for the hide state and for delay
        /// to run out.
        /// </summary>
        public void Activate()
        {
            activated = true;
        }
        /// <summary>
        /// Uses the configured jumpSpeed and jumpAngle; actionTimer keeps its current value, which
        /// is 45 by default.
        /// </summary>
        public void JumpOut()
        {
            status = Status.jump;
            self.Visible = true;
            anims.setAnimation("spin");
            velocity = GamedevUtility.Geometry.ToVector(jumpSpeed, jumpAngle);
            AppearEffect();
        }
        /// <summary>
        /// Lets the caller choose the launch. speed and angle only affect this jump's velocity,
        /// while jumpG and aDelay overwrite jumpGrav and actionTimer, which Respawn restores only
        /// for actionTimer.
        /// </summary>
        public void JumpOut(float speed, float angle, int aDelay, float jumpG)
        {
            status = Status.jump;
            self.Visible = true;
            anims.setAnimation("spin");
            velocity = GamedevUtility.Geometry.ToVector(speed, angle);
            jumpGrav = jumpG;
            actionTimer = aDelay;
            AppearEffect();
        }

        /// <summary>
        /// Bullets do nothing while the gawk is hidden, only flash and shake it during the jump,
        /// and deal normal damage in the later phases.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            if (status != Status.hide)
            {
                if (status == Status.jump)
                {
                    flashDelay = 7;
                    SetShakeAmount(3f, 0f, true);
                }
                else
                    base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            }
        }
    }
}
