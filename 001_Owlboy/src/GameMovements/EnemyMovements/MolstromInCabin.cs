/*
 * Drives Molstrom in a cabin scene through states named by strings and set from outside with
 * SetState, plus the calls Knockback, Quake and HeroesRunAway. Setting a state plays its animation
 * once. Update then runs the logic for that state: looping the stomp animation pair, sliding left
 * after a knockback, or throwing an anchor during BlastThemOut. HeroesRunAway wraps the hero and
 * three companions in FleeFromMolstrom animators that register as level interactors. The anchor
 * later finds them there and knocks each one away as it passes, while Quake fades in a looping
 * rumble over later Updates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    class MolstromInCabin : MolstromBase
    {
        /// <summary>
        /// The names must match the strings passed to SetState, since Enum.Parse looks them up by
        /// name.
        /// </summary>
        enum State
        {
            Idle,
            Winning,
            Stomping,
            Knockbacked,
            BlastThemOut,
        }

        /// <summary>
        /// Looping rumble cue. volume holds its current level, which starts at -32 when Quake
        /// begins.
        /// </summary>
        readonly GameCue quake;
        float volume;

        float targetX;
        float startX;
        /// <summary>
        /// Progress of the knockback slide. It rises by 0.05 each Update while Knockbacked, so it
        /// reaches 1 after 20 ticks.
        /// </summary>
        float knockbackRatio;

        State m_state = State.Idle;

        public MolstromInCabin(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            // The reflect flash reuses reflectShader; bulletDamage resets its Offset and Ticks to replay it
            // on each hit.
            reflectShader = new ReflectShader(_spriteHandler, self, 0.02f, null);
            quake = new GameCue("rumbleLoop");
        }

        /// <summary>
        /// Setting the state triggers that state's animation and sound once, and Idle plays
        /// nothing. BlastThemOut also unflips the sprite so the throw faces right.
        /// </summary>
        State CurrentState
        {
            get => m_state;
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case State.Winning:
                        self.Animator.PlayAnimation("throwAnchor");
                        break;
                    case State.Stomping:
                        self.Animator.PlayAnimation("chargeStomp");
                        break;
                    case State.Knockbacked:
                        self.Animator.PlayAnimation("chargeJump");
                        break;
                    case State.BlastThemOut:
                        self.IsFlipped = false;
                        self.Animator.PlayAnimation("tossWhole");
                        AudioManager.PlaySound("MolstromInCabinRoar", "sndMolstromRoar1");
                        break;
                }
            }
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Base damage runs first. The two cases below share the same reaction, and any other
            // bullet type gets only the base handling.
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            switch (bullet.bulletType)
            {
                case BulletType.AlphonseShotgunBlast:
                    reflectShader.Offset = 0f;
                    reflectDelay = reflectShader.Ticks.Value;
                    self.Animator.PlayAnimation("laugh2");
                    break;
                case BulletType.HeroSpinAttack:
                    reflectShader.Offset = 0f;
                    reflectDelay = reflectShader.Ticks.Value;
                    self.Animator.PlayAnimation("laugh2");
                    break;
            }
        }

        public void SetState(string state)
        {
            // Enum.Parse is case-sensitive here and throws for any name not in State.
            CurrentState = (State)Enum.Parse(typeof(State), state);
        }

        public void Knockback(GeddyChopper chopper)
        {
            AudioManager.PlaySound("MolstromInCabinKnockback", "sndMolstromHurt4");
            // Slides Molstrom 60 px left of where he stands; for example, X 300 eases toward 240
            // in Update.
            startX = self.X;
            targetX = self.X - 60;
            CurrentState = State.Knockbacked;
        }

        /// <summary>
        /// Takes over one character's movement for the escape. Running waits runDelay ticks and
        /// then walks right, and the character switches to Jumping at the platform edge.
        /// KnockedAway makes it fly with spin, gravity and drag once an anchor hits.
        /// </summary>
        class FleeFromMolstrom : SpriteAnimator
        {
            private enum State
            {
                Idle,
                Running,
                Jumping,
                KnockedAway,
            }

            readonly IAnimationController animController;

            Vector2 vel;
            Vector2 pos;

            int runDelay;

            State currentState;

            public FleeFromMolstrom(Level level, TextureSprite self) : base(level, self)
            {
                // Registering as an interactor is how the BlastThemOut state finds every fleeing
                // character.
                animController = self.MustGetAnimator<IAnimationController>();
                level.AddToInteractors(this);
            }

            public void RunWithSpeed(float speed, int delay)
            {
                // delay is counted in Update ticks. pos.X keeps the fractional position so that
                // speeds like 3.5 are not lost when self.X is truncated to an int.
                runDelay = delay;
                vel.X = speed;

                pos.X = self.X;
                currentState = State.Running;
            }

            public void KnockAway(float speed, Rad angle)
            {
                // The anchor calls this on every tick while the target lies behind its edge.
                // Repeat calls are ignored so that the flash, the sound and the new velocity
                // happen once.
                if (currentState == State.KnockedAway) return;

                SetKnockedAwayAnim();

                level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.1f);
                AudioManager.PlayRandomSound("crush", "crush2");

                vel = Geometry.ToVector(speed, angle);
                pos = self.Pos;
                currentState = State.KnockedAway;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                switch (currentState)
                {
                    case State.Running:
                        // runDelay is decremented before the check, so a delay of 15 starts
                        // walking on the 15th tick, and the facing is set only on that tick. With
                        // a delay of 0 it becomes -1 at once, and the facing is left unchanged.
                        runDelay--;
                        if (runDelay <= 0)
                        {
                            if (runDelay == 0)
                            {
                                self.IsFlipped = false;
                            }
                            animController.PlayWalkingAnimation();

                            pos.X += vel.X;
                            self.X = (int)pos.X;

                            if (self.X > 550) // platform edge
                            {
                                SetJumpAnim();
                                // Launches at 7 px per tick, 60 degrees above the rightward axis.
                                vel = Geometry.ToVector(7f, Rad.FromDeg(-60f));
                                pos = self.Pos;
                                currentState = State.Jumping;
                            }
                        }
                        break;
                    case State.Jumping:
                        // Gravity of 0.16 per tick bends the jump back down; there is no landing,
                        // so the sprite keeps falling.
                        vel.Y += 0.16f;
                        pos += vel;
                        self.SetPosition(pos);
                        break;
                    case State.KnockedAway:
                        // The sprite spins, falls with half the jump's gravity and loses 1% of its
                        // velocity each tick.
                        self.angle += 0.02f;
                        vel.Y += 0.08f;
                        vel *= 0.99f;
                        pos += vel;
                        self.SetPosition(pos);
                        break;
                }
            }

            void SetJumpAnim()
            {
                // Sprite IDs not listed keep their current animation.
                switch (self.spriteID)
                {
                    default:
                        break;
                    case "hero":
                        self.Animator.PlayAnimation("jumpUp");
                        break;
                    case "Mechanic":
                        self.Animator.PlayAnimation("fall");
                        break;
                    case "Alphonse":
                        self.Animator.PlayAnimation("fall");
                        break;
                    case "Spiderguy":
                        self.Animator.PlayAnimation("jumpUp");
                        break;
                }
            }

            void SetKnockedAwayAnim()
            {
                switch (self.spriteID)
                {
                    default:
                        break;
                    case "hero":
                        self.Animator.PlayAnimation("hurtFly");
                        break;
                    case "Mechanic":
                        self.Animator.setAnimation("fall");
                        break;
                    case "Alphonse":
                        self.Animator.setAnimation("fall");
                        break;
                    case "Spiderguy":
                        // Spiderguy's cower animation is frozen on frame 3 by turning its animator
                        // off.
                        self.Animator.setAnimation("cower");
                        self.Animator.CurrentFrame = 3;
                        self.Animator.active = false;
                        break;

                }
            }
        }

        /// <summary>
        /// A thrown anchor that flies in a straight line. It knocks away each fleeing character
        /// whose X lies left of its right edge, using its own speed as the knock speed.
        /// </summary>
        class Anchor : SpriteAnimator
        {
            readonly List<FleeFromMolstrom> targets;
            Vector2 pos;
            Vector2 velocity;

            public Anchor(Level level, TextureSprite self, List<FleeFromMolstrom> targets) : base(level, self)
            {
                this.targets = targets;
                // Gives the anchor sprite its own looping 8-frame animation at speed 0.06.
                self.AddAnimator(
                    new LightweightAnimator(
                        level, self,
                        maxFrame: 8,
                        speed: 0.06f,
                        oneTimeOnly: false,
                        loops: true
                        )
                );
            }

            public void Throw(float speed, Rad angle)
            {
                velocity = Geometry.ToVector(speed, angle);
                // The sprite's rotation is the throw angle plus 210 degrees, so a throw at angle 0
                // is drawn turned by 210 degrees.
                self.angle = (float)(angle + Geometry.Rad(210));
                pos = self.Pos;

                AudioManager.PlaySound("MolstromInCabinAnchorThrow", "sndExplosionSmall");
                level.cam.SetWildShake(10, 0.2f);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                pos += velocity;
                self.SetPosition(pos);
                foreach (var target in targets)
                {
                    // Any target whose X is left of the anchor's right edge counts as hit. Because
                    // KnockAway ignores repeats, each target is knocked once.
                    if (self.RealDestRect.Right > target.self.X)
                    {
                        // Example: a throw at speed 10 knocks targets away at 10 px per tick, at
                        // -45 degrees.
                        target.KnockAway(velocity.Length(), Rad.FromDeg(-45));
                    }
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            switch (CurrentState)
            {
                default:
                    break;
                case State.Stomping:
                    var animator = self.Animator;
                    // chargeStomp and chargeStomp2 alternate. The stomp sound and camera shake
                    // fire when the first reaches its last frame, and chargeStomp restarts when
                    // the second finishes.
                    if (animator.AnimationPlaying == "chargeStomp")
                    {
                        if (animator.CurrentFrame == animator.CurrentMaxFrame - 1)
                        {
                            animator.PlayAnimation("chargeStomp2");
                            AudioManager.PlaySound("MolstromInCabinStomp", "strike4");
                            level.cam.SetWildShake(10, 0.2f, 3);
                        }
                    }
                    else if (animator.AnimationPlaying == "chargeStomp2")
                    {
                        if (animator.AnimationFinished)
                        {
                            animator.PlayAnimation("chargeStomp");
                        }
                    }
                    break;
                case State.Knockbacked:
                    // Every 10th level tick the shake is renewed horizontally while the tween
                    // moves X.
                    if (level.ticks % 10 == 0)
                    {
                        SetShakeAmount(2f, 0f);
                    }

                    knockbackRatio += 0.05f;
                    self.X = (int)Tween.ByFunction(startX, targetX, knockbackRatio, Tween.EaseOutSine);
                    break;
                case State.BlastThemOut:
                    // LastFrame != 5 limits the throw to the tick the animation enters frame 5, so
                    // holding that frame does not spawn more anchors.
                    if (self.Animator.CurrentFrame == 5 && self.Animator.LastFrame != 5)
                    {
                        // The targets are the FleeFromMolstrom animators registered by
                        // HeroesRunAway. The anchor spawns 60 px above Molstrom and is thrown
                        // rightward at 10 px per tick.
                        var targets = level.Interactors.Are<FleeFromMolstrom>();
                        var anchorSprite = TextureSprite.CreateSprite(
                            level,
                            "Levels//DungeonPirate//spr_Anchor_94x94_strip8",
                            94, 94,
                            self.X, self.Y - 60,
                            self.Layer,
                            true
                            );
                        var anchor = new Anchor(level, anchorSprite, targets);
                        anchor.Throw(10f, new Rad(0f));
                        // The anchor animator is added to Molstrom's sprite, while it moves its
                        // own anchor sprite.
                        self.AddAnimator(anchor);

                        level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.1f);
                    }
                    break;
                case State.Idle:
                case State.Winning:
                    break;
            }

            if (quaking)
            {
                // Once Quake has set quaking, this fades the rumble from -32 toward 0.5, with 4 as
                // the step argument to Utility.StepTowards.
                volume = Utility.StepTowards(volume, 0.5f, 4);
                quake.SetVolume(volume);
            }

            UpdateFlashEffect();
        }

        bool quaking;
        public void Quake()
        {
            // Sets the starting volume before Play so the cue begins at -32.
            volume = -32f;
            quake.Play();
            quake.SetVolume(volume);
            quaking = true;
        }

        public void HeroesRunAway()
        {
            // The level needs Mechanic, Alphonse and Spiderguy animators of these types. Each of
            // these characters, and the hero, gets its own FleeFromMolstrom.
            var mechanic = level.GetAnimator<MechanicMovement>("Mechanic");
            var alphonse = level.GetAnimator<GunnerAlphonseMovement>("Alphonse");
            var spiderguy = level.GetAnimator<GunnerSpiderguyMovement>("Spiderguy");

            var mechaGuy = new FleeFromMolstrom(level, mechanic.self);
            var alphonseGuy = new FleeFromMolstrom(level, alphonse.self);
            var spiderguyGuy = new FleeFromMolstrom(level, spiderguy.self);
            var heroGuy = new FleeFromMolstrom(level, level.hero);

            // Staggered starts: Mechanic goes at once, Spiderguy after 15 ticks and Alphonse after
            // 30. The hero, slightly slower, goes after 40.
            mechaGuy.RunWithSpeed(3.5f, 0);
            alphonseGuy.RunWithSpeed(3.5f, 30);
            spiderguyGuy.RunWithSpeed(3.5f, 15);
            heroGuy.RunWithSpeed(3.0f, 40);

            // The constructors already registered each one as an interactor; AddTo attaches each
            // to its character's sprite.
            mechaGuy.AddTo(mechanic.self);
            alphonseGuy.AddTo(alphonse.self);
            spiderguyGuy.AddTo(spiderguy.self);
            heroGuy.AddTo(level.hero);
        }
    }
}
