/*
 * Runs a scripted masked gawk: while isMasked holds it behaves as GawkMasked, and once unmasked
 * its own state machine takes over. The first unmasked frame stuns it, sets health to zero, starts
 * movementDisable and moves it to the front layer. Knockback then decays until it freezes briefly
 * and flies away from the hero, sweating and squawking, flapping each time the fly animation
 * finishes. Crossing upward past Y 4300, or being destroyed, starts the door event, and the gawk
 * destroys itself above Y 4200. SweatEffect is the pooled one-shot sprite used for the sweat
 * drops.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkMaskedDVellie : GawkMasked
    {
        /// <summary>
        /// None means the gawk has not been stunned yet; it is only seen on the first frame after
        /// unmasking.
        /// </summary>
        private enum GawkState
        {
            None,
            Stunned,
            FlyAway
        }
        
        private Pool<ReuseSprite> sweatPool;
        private GawkState state;
        /// <summary>
        /// Countdown in frames before FlyAway starts flying.
        /// </summary>
        private int delay;
        /// <summary>
        /// Alternates the side of the head where the next sweat drop appears.
        /// </summary>
        private bool sweatRight;
        private ShakerAngleMovement shakeAngle;

        public GawkMaskedDVellie(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            // Shared pool of six sweat sprites.
            sweatPool = Pool.SharedSprites<SweatEffect>("sweatEffect", level, 6, "Effects\\sweat_12x12_strip5", 12, 12);
            // Both events are registered here so that Update and OnDestroy can start them by name.
            AddEvent("DungeonVellie\\openDoorGawkSpikes");
            AddEvent("movementDisable");
            shakeAngle = new ShakerAngleMovement(level, self);
            shakeAngle.AddTo(self);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (isMasked)
            {
                base.Update(parent);
                return;
            }

            UpdateShake(parent);
            UpdateFlashEffect();

            if (state == GawkState.None)
            {
                state = GawkState.Stunned;
                delay = 3 * 60;
                self.Tint = Color.White;
                health = 0;
                StartEvent("movementDisable");
                var spriteLayer = level.layerDictionary["frontlayer"];
                self.Layer = spriteLayer;
            }
            switch (state)
            {
                case GawkState.Stunned:
                    // Each frame the knockback speed moves 0.3 closer to zero while the gawk
                    // slides along knockBackAngle at the current speed. Once the speed is within
                    // 0.3 of zero it is set to zero and the 60-frame FlyAway countdown begins.
                    knockBackSpeed = GamedevUtility.Utility.StepTowards(knockBackSpeed, 0.3f, 0f);

                    if (Utility.Abs(knockBackSpeed) <= 0.3f)
                    {
                        knockBackSpeed = 0f;
                        state = GawkState.FlyAway;
                        delay = 60;
                        flashDelay = 7;
                        SetShakeAmount(3f, 3f, true);
                        AudioManager.PlaySound("GawkMaskStop", "sndHit");
                        velocity = Vector2.Zero;
                    }
                    pos += Geometry.ToVector(knockBackSpeed, knockBackAngle);
                    self.SetPosition(pos);
                    break;
                case GawkState.FlyAway:
                    // The gawk hangs still for 60 frames; on the last one the fly animation starts
                    // at speed 0.06.
                    if (delay > 0)
                    {
                        delay--;
                        if (delay <= 0)
                        {
                            self.Animator.setAnimation("fly", true, 5);
                            self.Animator.setAnimationSpeed("fly", 0.06f);
                        }
                    }
                    else
                    {

                        // Every 15 level ticks a sweat drop appears above the gawk, alternating
                        // between a flipped drop on the right and one on the left. Every 30 ticks
                        // it squawks and shakes, but only when it is on screen.
                        if (level.ticks % 15 == 0)
                        {
                            var spriteLayer = level.layerDictionary["frontlayer"];
                            if (sweatRight)
                            {
                                var p = sweatPool.PlaceParticle(self.X + 10 + Utility.Randomize(10), self.Y - (48 + Utility.Randomize(8)), spriteLayer);
                                if (p.HasValue)
                                {
                                    p.Value.IsFlipped = true;
                                }
                            }
                            else
                            {
                                var p = sweatPool.PlaceParticle(self.X - (10 + Utility.Randomize(10)), self.Y - (48 + Utility.Randomize(8)), spriteLayer);
                                if (p.HasValue)
                                {
                                    p.Value.IsFlipped = false;
                                }
                            }
                            sweatRight = !sweatRight;
                        }

                        if (level.ticks % 30 == 0)
                        {
                            if (self.IsInsideView(level))
                            {
                                AudioManager.PlaySound("GawkSweat", "squawk2");
                                SetShakeAmount(3f, 3f, true);
                            }
                        }

                        // Horizontal speed is fixed at 1.25 and always points away from the hero,
                        // and the sprite faces the way it travels.
                        if (self.X < level.hero.X)
                        {
                            velocity.X = -1.25f;
                        }
                        else
                        {
                            velocity.X = 1.25f;
                        }
                        self.IsFlipped = velocity.X < 0;

                        // 0.18 is added only while velocity.Y is below 4, so it tops out just
                        // above 4.
                        if (velocity.Y < 4)
                            velocity.Y += 0.18f;

                        // Each time the fly animation finishes, it restarts and sets velocity.Y to
                        // -3 against the gravity, so flight becomes a series of flaps.
                        if (self.Animator.IsFinished)
                        {
                            if (self.IsInsideView(level))
                            {
                                AudioManager.PlaySound("EnemyGawkFlap", "gawkFlap");
                            }
                            self.Animator.setAnimation("fly");
                            velocity.Y = -3f;
                        }

                        // The bound is checked against the position from before this frame's move.
                        if (self.Y < 4200)
                            self.destroy();

                        var oldPos = pos.Y;
                        pos += velocity;
                        self.SetPosition(pos);

                        // Fires only on the frame when pos.Y moves from 4300 or more to below
                        // 4300, for example from 4301 to 4298.
                        if (pos.Y < 4200 + 100 && oldPos >= 4200 + 100)
                        {
                            StartEvent("DungeonVellie\\openDoorGawkSpikes");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Destruction starts the door event as well, whether or not the crossing check ever fired.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            StartEvent("DungeonVellie\\openDoorGawkSpikes");
            base.OnDestroy(parent);
        }

    }

    /// <summary>
    /// One-shot sweat drop taken from a pool. It plays five frames once and then destroys itself,
    /// and Reset prepares it for reuse.
    /// </summary>
    public class SweatEffect : SpriteAnimator, IResettable
    {
        private LightweightAnimator anim;

        public SweatEffect(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(5, 0, 0, 0.06f, -1);
        }

        public override void Update(Sprite parent)
        {
            if (self.Animator.IsFinished)
            {
                self.destroy();
            }
        }

        /// <summary>
        /// Called when the pool reuses the sprite: it restarts animation 0 and gives the sprite the
        /// largest possible zOrder.
        /// </summary>
        public void Reset()
        {
            self.Animator.setAnimation(0);
            self.zOrder = int.MaxValue;
        }
    }
}
