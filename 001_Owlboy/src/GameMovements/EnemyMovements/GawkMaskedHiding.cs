/*
 * Combines the masked gawk with the hide-and-jump sequence. The sprite waits hidden and invisible
 * until the hero touches defined rectangle 0, counts down delay, then leaps, opens its wings and
 * flies; after that, every frame goes to the masked gawk's Update. It keeps its own hiding fields
 * and Status enum, separate from GawkHiding, and its Activate starts the jump itself. AppearEffect
 * is an empty hook, and Respawn brings back the mask with the other starting values and
 * re-registers the sprite as an enemy.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkMaskedHiding : GawkMasked, IRespawnable
    {
        private enum Status
        {
            hide,
            jump,
            spreadWings,
            fly
        }

        /// <summary>
        /// Launch speed, angle in radians, and the per-frame addition to velocity.Y during the
        /// jump.
        /// </summary>
        private float jumpSpeed;
        private float jumpAngle;
        private float jumpGrav;
        /// <summary>
        /// Frames left in jump or spreadWings; the jump length comes from the arguments and the
        /// wing pause is 25.
        /// </summary>
        private int actionTimer;
        /// <summary>
        /// Trigger area from defined rectangle 0; without it, the gawk leaves hiding only through a
        /// direct Activate call.
        /// </summary>
        private Option<Rectangle> checkRect;
        private Status status;
        private TextureSpriteAnimator anims;
        private bool activated;
        private int delay;
        /// <summary>
        /// True when the sprite began on level.spriteLayer; otherwise it moves there when flight
        /// starts.
        /// </summary>
        private bool onSpriteLayer;
        /// <summary>
        /// Starting values saved so that Respawn can restore them.
        /// </summary>
        private readonly SpriteList origLayer;
        private readonly Vector2 respawnPos;
        private int origHealth;
        private int origActionTimer;
        private int origDelay;

        /// <summary>
        /// Missing arguments fall back to speed 9, angle 270 degrees, 45 jump frames, no delay and
        /// gravity 0.5; contact damage stays 0 until the wings open.
        /// </summary>
        public GawkMaskedHiding(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            jumpSpeed = args.GetMaybe<float>("jumpSpeed").OrElse(9);
            jumpAngle = args.GetMaybe<float>("jumpAngle").OrElse(270).Rad();
            origActionTimer = actionTimer = args.GetMaybe<int>("actionTimer").OrElse(45);
            origDelay = delay = args.GetMaybe<int>("delay").OrElse(0);
            jumpGrav = args.GetMaybe<float>("jumpGrav").OrElse(0.5f);
            status = Status.hide;
            respawnPos = pos = self.Pos;
            self.Visible = false;
            checkRect = self.definedRectangles.GetMaybe(0);
            EnemyDamage = 0;
            onSpriteLayer = self.Layer == level.spriteLayer;
            origLayer = self.Layer;
        }

        /// <summary>
        /// Adds spin, the masked openWings strip and smack after the inherited animations, at peck
        /// to peck+2, and stores health as the respawn value.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            self.AddTextures(level, "Enemies\\Gawk\\",
                "spin_strip4",
                "Mask\\openWingsSnap_strip3",
                "smack_strip2"
            );
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();

            anims = self.MustGetAnimator<TextureSpriteAnimator>();

            int peck = anims.IncreaseAnimationCapacity(3);
            anims.setAnimationDetails(peck, 4, -1, 0, 0.04f, "spin", null);
            anims.setAnimationDetails(peck + 1, 3, 0, 0, 0.06f, "openWings", null);
            anims.setAnimationDetails(peck + 2, 2, 0, 0, 0.06f, "smack", null);

            origHealth = health;
        }

        /// <summary>
        /// Acts only on a sprite marked for deletion. Setting isMasked makes the revived gawk
        /// masked again even if the flag had been cleared.
        /// </summary>
        public void Respawn()
        {
            if (self.ShouldDelete())
            {
                self.angle = 0;
                pickup.active = false;
                pickup.thrown = false;
                stunHp = 3;
                knockBackSpeed = 0f;
                hurtDelay = 0;
                isMasked = true;
                flashDelay = 0;
                velocity = Vector2.Zero;
                actionTimer = origActionTimer;
                delay = origDelay;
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
                level.AddToEnemyList(self);
                self.UseEffect = false;
            }
        }

        /// <summary>
        /// Empty hook that runs at the start of the jump.
        /// </summary>
        public virtual void AppearEffect()
        {

        }

        public override void Update(Sprite parent)
        {
            // Flash and shake run here only before flight.
            if (status != Status.fly)
            {
                UpdateFlashEffect();
                UpdateShake(parent);
            }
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

                    // Once triggered, delay is decremented on every hide frame; with the default
                    // of 0, the jump starts on the first triggered frame.
                    if (activated)
                    {
                        delay--;
                        if (delay <= 0)
                        {
                            Activate();
                        }
                    }
                    break;

                case Status.jump:
                    // With the defaults the jump lasts 45 frames, and velocity.Y gains 0.5 per
                    // frame.
                    actionTimer--;
                    if (actionTimer <= 0)
                    {
                        // Opening the wings stops motion, sets contact damage to 25 and starts a
                        // 25-frame pause.
                        anims.setAnimation("openWings");
                        velocity = Vector2.Zero;
                        actionTimer = 25;
                        SetShakeAmount(5f, 0f, true);
                        AudioManager.PlaySoundPitched("GawkMaskedHidingOpenWings", "sndEnemyDeath", 0.5f);
                        AudioManager.PlaySound("GawkMaskedHidingOpenWings2", "sndHit");
                        flashDelay = 7;
                        status = Status.spreadWings;
                        EnemyDamage = 25;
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
                    // After the pause the fly animation starts, status becomes fly, and the sprite
                    // moves to the main sprite layer if it started on another one.
                    if (actionTimer <= 0)
                    {
                        SetFlyAnim(5);
                        status = Status.fly;
                        AudioManager.PlaySound("GawkMaskedHidingFly", "gawkBigflap");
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
        /// Starts the jump at once, skipping any delay that is left and the trigger check. Velocity
        /// comes from the configured speed and angle, and actionTimer keeps its current value.
        /// </summary>
        public void Activate()
        {
            status = Status.jump;
            self.Visible = true;
            anims.setAnimation("spin");
            velocity = GamedevUtility.Geometry.ToVector(jumpSpeed, jumpAngle);
            AppearEffect();
        }
    }
}
