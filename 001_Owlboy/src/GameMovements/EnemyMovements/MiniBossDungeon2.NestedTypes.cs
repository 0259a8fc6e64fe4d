/*
 * Nested helpers for the second dungeon miniboss. The damage movement decides how each bullet type
 * counts against the boss, flashes its body and arm parts, and sprays blob particles when a hit is
 * absorbed. RageJump drives a fixed hop sequence across the room's midpoint, and
 * CeilingDebrisManager drops pooled rubble from the ceiling for a set time. The damage movement
 * reads and writes state on the owning MiniBossDungeon2 (HitsLeftBeforeStun, HPBar, stepAfterIdle,
 * lightningShield, armParts), so it depends on that boss instance for everything it does.
 * CreateBlobs is static and takes all its tuning as optional arguments.
 */
using System.Xml.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public partial class MiniBossDungeon2 : BaseEnemyMovement, IRastaDaggerHitable
    {
        /// <summary>
        /// The choice the boss makes when it leaves idle; DoDamage forces Punch once the stun
        /// threshold is reached.
        /// </summary>
        private enum ActionAfterIdle
        {
            Jump,
            Shockball,
            Punch,
        }

        /// <summary>
        /// Indexes of the boss body's animations, as MovementCreator defines them ("jump" 1,
        /// "descend" 2, "shocked" 10, "stunned" 13); 5 is the rage-jump slam pose.
        /// </summary>
        private enum Dungeon2Miniboss
        {
            Jumping = 1,
            Falling = 2,
            RageJumpSlam = 5,
            Shocked = 10,
            Stunned = 13,
        }

        /// <summary>
        /// Indexes of the four arm keyframe animations: 0 is the straight punch, 3 the diagonal
        /// punch that holds open at frame 17 when stuck in a plug, 1 and 2 the longer reaches.
        /// </summary>
        private enum ArmAnimations
        {
            StretchUp = 0,
            OpenToStiff = 1,
            Stretch = 2,
            StiffToOpen = 3,
        }

        public enum RoomPosition
        {
            Left,
            Middle,
            Right,
        }

        /// <summary>
        /// Damage handler for the boss body. bulletDamage turns a bullet into a hit amount,
        /// DoDamage applies it, and Update runs the per-frame flash, cooldown and shake.
        /// </summary>
        public class MinibossTakeDamageMovement : BaseEnemyMovement
        {
            /// <summary>
            /// Frames of flashing left; set to 7 for each hit that lands and counted down in
            /// Update.
            /// </summary>
            public int flashingDelay;
            private readonly MiniBossDungeon2 miniboss;
            /// <summary>
            /// Frames during which further shotgun blasts count for nothing; decremented once per
            /// Update.
            /// </summary>
            private int alphonseHitCooldown;
            private int timeUntilFlash;
            private bool m_takenHeavyDamage;

            public MinibossTakeDamageMovement(Level level, TextureSprite self, MiniBossDungeon2 miniboss) : base(level.sprites, self)
            {
                this.miniboss = miniboss;
                this.heroCollisionSoundEffect = "strike2";
                this.sndReflect = "blobb";
                this.bulletCollision = BulletCollisionType.Destroy;
            }

            /// <summary>
            /// The private setter raises the heavy-damage level event only on the false-to-true
            /// change, so assigning true a second time only stores the value.
            /// </summary>
            public bool TakenHeavyDamage
            {
                get
                {
                    return this.m_takenHeavyDamage;
                }
                private set
                {
                    if (value == true && this.m_takenHeavyDamage == false)
                    {
                        LevelCreator.StartEvent(this.level, "Dungeon2/minibossTakenHeavyDamage");
                    }
                    this.m_takenHeavyDamage = value;
                }
            }

            /// <summary>
            /// Only two bullet types hurt the boss: a Geddy bullet counts 1 and a shotgun blast
            /// counts 5. Every other type still goes through the base handling but deals no boss
            /// damage.
            /// </summary>
            public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
            {
                base.bulletDamage(bullet, parent, damage, isProjectile, null);
                int total = 0;
                switch (bullet.GetBulletType)
                {
                    case BulletType.GeddyBullet:
                        total = 1;
                        break;
                    case BulletType.AlphonseShotgunBlast:
                        // A blast counts 5 only once the cooldown has run out. Every blast,
                        // counted or not, restarts the cooldown at ShockDelay, so blasts arriving
                        // faster than that keep counting nothing.
                        total = this.alphonseHitCooldown <= 0 ? 5 : 0;
                        this.alphonseHitCooldown = ShockDelay;
                        break;
                    default:
                        total = 0;
                        break;
                }

                if (total != 0)
                {
                    this.DoDamage(bullet.self, bullet.Angle.AsRad(), total);
                }
            }

            /// <summary>
            /// Applies a counted hit. Damage lands only in the second stage, while the boss is
            /// damageable and has hits left. Otherwise the hit is absorbed with a blob splash,
            /// unless the shield is up or animation 23 or 24 is playing.
            /// </summary>
            private void DoDamage(TextureSprite bullet, Rad angle, int amount)
            {
                bool shieldActive = this.miniboss.lightningShield != null && !this.miniboss.lightningShield.ShouldDelete();

                // HitsLeftBeforeStun can go below zero: with 2 left, a shotgun hit of 5 leaves -3,
                // which still satisfies the check further down.
                if (this.miniboss.SecondStage && this.miniboss.IsDamageable && this.miniboss.HitsLeftBeforeStun > 0)
                {
                    this.flashingDelay = 7;
                    this.miniboss.HitsLeftBeforeStun -= amount;
                    this.miniboss.HPBar.DecreaseHp(amount);
                    base.SetShakeAmount(3f, 0f, true);
                    // Multi-point hits, such as the shotgun's 5, get the longer flash and double
                    // the shake.
                    if (amount > 1)
                    {
                        this.flashDelay = 12;
                        base.SetShakeAmount(6f, 0f, true);
                    }
                }
                else if (!shieldActive && this.miniboss.BossAnims.CurrentAnimation != 23 && this.miniboss.BossAnims.CurrentAnimation != 24)
                {
                    base.SetShakeAmount(3f, 0f, true);
                    AudioManager.PlaySound("MinibossDungeon2Blobb", "blobb", -10f);
                    // Two blobs fly back opposite to the bullet's angle (its angle plus 180
                    // degrees).
                    CreateBlobs(this.level, 2, bullet, (float)(angle + GamedevUtility.Geometry.Rad(180)));
                }
                // Runs after either branch, so reaching zero hits left switches the next idle
                // action to Punch only once, guarded by TakenHeavyDamage.
                if (this.miniboss.HitsLeftBeforeStun <= 0 && !this.TakenHeavyDamage)
                {
                    this.TakenHeavyDamage = true;
                    this.miniboss.stepAfterIdle = ActionAfterIdle.Punch;
                }

                // While the shield is up it replays its animation on every counted hit and turns
                // toward the side the bullet came from.
                if (shieldActive)
                {
                    this.miniboss.lightningShield.Animator.PlayAnimation(0);
                    this.miniboss.lightningShield.IsFlipped = bullet.X > this.self.X;
                }
            }

            /// <summary>
            /// Spawns number blob particles at self's position, each with a random sprite,
            /// direction and speed, bouncing under gravity and then zooming out. Null optionals
            /// fall back to defaults: a 30 degree spread, no positional offset, unscaled sprites
            /// and 60 frames before fading.
            /// </summary>
            public static void CreateBlobs(Level level, int number, TextureSprite self, float baseAngle, float? angleOffset = null, float? radius = null, int? xOffset = null, int? yOffset = null, float? scale = null, int? fadeOutDelay = null)
            {
                for (int i = 0; i < number; i++)
                {
                    int blobNumber = GamedevUtility.Utility.Randomize(5) + 1;
                    var blob = TextureSprite.CreateSprite(level, string.Concat(new object[]
                    {
                        "Effects\\BlobParticles\\",
                        blobNumber
                    }), 7, 6, self.X, self.Y, self.Layer);
                    blob.SetCollisionDefinition(-3, -3, 6, 6);
                    OldZoomOutAndDestroy zoomOut = new OldZoomOutAndDestroy(level, blob, 0.025f);
                    zoomOut.ZoomOutDelay = fadeOutDelay ?? 60;
                    blob.AddAnimator(zoomOut);
                    float spreadAngle = (angleOffset ?? 30f);
                    // The direction is baseAngle minus spreadAngle plus a random part of twice
                    // spreadAngle, so with the default 30 the blobs fan out over 30 degrees on
                    // either side of baseAngle.
                    float angle = baseAngle - GamedevUtility.Geometry.Rad(spreadAngle) + GamedevUtility.Utility.Randomize(GamedevUtility.Geometry.Rad(spreadAngle * 2f));
                    Vector2 spawnOffset = Vector2.Zero;
                    if (radius != null)
                    {
                        // With a radius, the spawn point is pushed out along the blob's own
                        // direction by a random distance drawn from radius.
                        spawnOffset = GamedevUtility.Geometry.ToVector(GamedevUtility.Utility.Rand(radius.Value), angle);
                    }

                    if (xOffset != null)
                    {
                        spawnOffset.X += (float)xOffset;
                    }

                    if (yOffset != null)
                    {
                        spawnOffset.Y += (float)yOffset;
                    }

                    float extraScale;
                    if (scale != null)
                    {
                        // scale is an upper bound: a scale of 1.5 gives each blob 1 plus a random
                        // part of 0.5.
                        extraScale = scale.Value - 1f;
                        blob.SetScale(1f + GamedevUtility.Utility.Randomize(extraScale));
                    }

                    blob.SetPosition(blob.Pos + spawnOffset);
                    // Launch speed is 3 plus a random part of 2, along the chosen direction.
                    Vector2 unit = GamedevUtility.Geometry.ToVector(3f + GamedevUtility.Utility.Randomize(2f), angle);
                    var blobMovement = new ParticleMovement(level, blob, true, unit.X, unit.Y, GamedevUtility.Utility.Randomize(0.5f), 0.12f);
                    blobMovement.PlaySound = false;
                    blobMovement.bounceFromGround = true;
                    blobMovement.grav.active = true;
                    blobMovement.grav.DisableShadow = true;
                    blobMovement.grav.PullDelay = blobMovement.grav.MaxPull = 0.16f;
                    // Gravity starts from the particle's own vertical speed, so the blob continues
                    // its launch arc.
                    blobMovement.grav.force = blobMovement.vspeed;
                    blobMovement.grav.FloatingPointPrecision = true;
                    blobMovement.grav.Bounce = true;
                    blobMovement.grav.RecalculateDetectors(blob, 0);
                    blobMovement.rotateSpeed = -10f + GamedevUtility.Utility.Randomize(20f);
                    blobMovement.frictionX = 0.02f;
                    blob.AddAnimator(blobMovement);
                }
            }

            /// <summary>
            /// Flashing is suppressed while the "shocked" animation plays; in that case the else
            /// branch clears the effect on the body and every arm part.
            /// </summary>
            public override void Update(Sprite parent)
            {
                bool stunned = this.miniboss.Boss.Animator.AnimationPlaying == "shocked";
                if (this.flashingDelay != 0 && !stunned)
                {
                    this.self.UseEffect = true;
                    if (this.miniboss.ArmAnims.active)
                    {
                        foreach (var part in this.miniboss.armParts)
                        {
                            // Only arm parts that are visible, at least 0.1 opaque and at least
                            // 0.9 scale flash, so hidden or shrunken arm pieces don't light up.
                            if (part.Visible && part.Alpha >= 0.1f && part.GetScale() >= 0.9f)
                            {
                                part.UseEffect = true;
                            }
                        }
                    }
                    this.flashingDelay--;
                }
                else
                {
                    // Resetting every part here ends any arm flash left over from the flashing
                    // branch.
                    this.self.UseEffect = false;
                    foreach (var part in this.miniboss.armParts)
                    {
                        part.UseEffect = false;
                    }
                }

                if (this.miniboss.SecondStage == true)
                {
                    // Reasserted every frame once the second stage has begun.
                    this.bulletCollision = BulletCollisionType.Destroy;
                }

                if (this.alphonseHitCooldown > 0)
                {
                    this.alphonseHitCooldown--;
                }

                this.UpdateShake(this.self);
            }
        }

        private partial class RageJump : SpriteAnimator
        {
            /// <summary>
            /// Runs the rage jump: seven hops alternating between midPoint-30 and midPoint+30, the
            /// seventh landing on midPoint, then completion 60 frames later. ratio grows by 0.04
            /// per frame, so each hop lasts 25 frames, moving linearly in X and arcing toward 100
            /// pixels above origY.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (this.active == false)
                {
                    this.anims.PlayAnimation("idle");
                }

                // While idle the arms are hidden and their animator is paused.
                if (this.anims.AnimationPlaying == "idle")
                {
                    this.boss.ArmAnims.SetPartsAlpha(0);
                    this.boss.ArmAnims.active = false;
                }

                // jumpDelay also counts down in the air. Because the 20-frame delay is shorter
                // than a 25-frame hop, the next hop starts on the frame after ratio is clamped to
                // 1 on landing.
                this.jumpDelay--;
                if (this.jumpDelay <= 0 && this.ratio >= 1)
                {
                    AudioManager.PlayRandomSound("guardianHurt1", "guardianHurt2");
                    AudioManager.PlaySound("MinibossDungeon2Jump", "Flame", 3f);
                    this.anims.PlayAnimation("jump");
                    this.jumpDelay = 20;
                    this.ratio = 0;
                    this.jumpTimes++;
                    this.startX = this.self.X;
                    // Odd jump counts aim left of midPoint and even counts aim right: jump 1 goes
                    // to midPoint-30, jump 2 to midPoint+30. The boss is flipped to face the way
                    // it travels.
                    this.targetX = this.jumpTimes % 2 == 0 ? this.midPoint + 30 : this.midPoint - 30;
                    this.self.flipped = this.targetX > this.midPoint ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                    // The seventh hop lands back on midPoint; its facing was already set from the
                    // alternating target above.
                    if (this.jumpTimes == 7)
                    {
                        this.targetX = this.midPoint;
                    }

                    this.active = true;
                }

                if (this.active)
                {
                    this.ratio += 0.04f;
                    if (this.ratio > 0.5f && this.ratio < 1)
                    {
                        this.anims.PlayAnimation("descend");
                    }

                    if (this.ratio > 1)
                    {
                        // The check on the idle animation makes the dust clouds and camera shake
                        // fire only once per landing.
                        if (this.anims.AnimationPlaying != "idle")
                        {
                            this.anims.PlayAnimation("idle");
                            this.level.effects.CreateDustCloud(this.self.X - 20, this.self.Y, 1, 1);
                            this.level.effects.CreateDustCloud(this.self.X, this.self.Y, 1, 1);
                            this.level.effects.CreateDustCloud(this.self.X + 20, this.self.Y, 1, 1);
                            this.level.cam.SetWildShake(4, 0.2f, 3, null);
                        }

                        // Clamping ratio to 1 keeps it eligible for the next jump check and pins
                        // the boss to its landing point.
                        this.ratio = 1;
                        this.self.X = this.targetX;
                        this.self.Y = this.origY;
                        if (this.jumpTimes >= 7)
                        {
                            // A delay of 5000 frames keeps further hops from starting while the
                            // completion delay runs.
                            this.jumpDelay = 5000;
                            this.self.flipped = this.level.hero.X > this.self.X ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                            this.Delay(60, Complete);
                        }
                    }
                    else
                    {
                        this.self.X = (int)Tween.ByFunction(this.startX, this.targetX, this.ratio, Tween.LinearTween);
                        this.self.Y = (int)Tween.ByFunction(this.origY, this.origY - 100, this.ratio, Tween.Hop);
                    }
                }
            }

            /// <summary>
            /// Marks the animator finished and stops further jump updates.
            /// </summary>
            private void Complete()
            {
                this.Completed = true;
                this.active = false;
            }
        }

        /// <summary>
        /// While a shake lasts, drops pooled rubble particles from the top edge of a room rectangle
        /// at a fixed interval.
        /// </summary>
        private class CeilingDebrisManager : SpriteAnimator
        {
            private readonly Pool<ReuseSprite> debris;
            private readonly Rectangle spawnRect;
            private int spawnDelay = 0;
            private int spawnDuration = 0;
            private int delayPer = 0;
            private SpriteList backLayer;

            public CeilingDebrisManager(Level level, TextureSprite self, Rectangle roomRect) : base(level, self)
            {
                // Thirty rubble particles are created up front and reused through the pool.
                this.debris = Pool.Populate<CeilingDebris>(level, 30, Sprites.BrownRubble);
                // The spawn area is the room's top edge, 1 pixel tall.
                this.spawnRect = roomRect.WithHeight(1);
                this.backLayer = level.layerDictionary["background"];
            }

            /// <summary>
            /// Starts or restarts a shake. spawnDelay starts at the interval, so the first piece
            /// falls after delayPer frames. A delayPer of 0 spawns nothing, because the countdown
            /// in Update needs a positive spawnDelay.
            /// </summary>
            public void Shake(int duration = 60, int delayPer = 4)
            {
                this.delayPer = delayPer;
                this.spawnDuration = duration;
                this.spawnDelay = delayPer;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!this.active)
                {
                    return;
                }

                // With the defaults (60, 4), pieces drop on frames 4, 8, … 56, which is 14 pieces
                // before the duration runs out on frame 60.
                this.spawnDuration--;
                if (this.spawnDuration <= 0)
                {
                    return;
                }

                if (this.spawnDelay > 0)
                {
                    this.spawnDelay--;
                    if (this.spawnDelay <= 0)
                    {
                        this.debris.PlaceParticle(this.spawnRect, this.backLayer);
                        this.spawnDelay = this.delayPer;
                    }
                }
            }
        }
    }
}
