/*
 * Runs one spinnable segment (A, B or C) of a totem puzzle. Each accepted bullet hit advances the
 * segment one animation stage until its flash stage, where it locks in place. A hit also blocks
 * the other segments from spinning and takes them off the enemy list until the hero's gravity
 * reports bottom contact again. Once locked, a final part just goes quiet, while any other part
 * charges a white flash, sprays pooled Force particles, spreads an explosion circle, and stuns and
 * hurts the hero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements {
    public class TotemPart : BaseEnemyMovement {
        private enum PartId {
            A,
            B,
            C,
        }

        private enum AnimId {
            One = 1,
            Two = 2,
            Three = 3,
            Four = 4,
            Flash = 5,
        }

        /// <summary>
        /// Makes reaching Flash stop the music and play the final sound, and sends the locked part
        /// straight to Quiet with no blast.
        /// </summary>
        public bool isFinalPart;
        public bool startCutscene;

        readonly TextureSpriteAnimator anims;
        readonly PartId partId;
        List<TotemPart> otherParts;
        AnimId animId;
        /// <summary>
        /// Cleared on every other part when this one is hit, and set again in Update whenever the
        /// hero has bottom contact.
        /// </summary>
        bool canBeSpun;
        readonly Pool<Force> forcePool;
        readonly BlendColorShader blendShader;
        int blastDelay;

        enum State {
            Puzzle,
            Blast,
            Quiet,
            LightUp,
        }
        
        State m_state;

        public TotemPart(Level level, TextureSprite self, Arguments args) : base(level, self) {
            partId = (PartId)Enum.Parse(typeof(PartId), args[0].ToUpperInvariant());
            self.SetCollisionDefinition(15, 30, 20, 30);
            self.Alpha = 0;
            anims = self.CreateAnimations(level, 18);
            self.DefineAnimation(5, "a-1", 0, 0, 0.12f);
            self.DefineAnimation(5, "a-2", 0, 0, 0.12f);
            self.DefineAnimation(5, "x-3", 0, 0, 0.12f);
            self.DefineAnimation(6, "a-4", 0, 0, 0.12f);
            self.DefineAnimation(11, "a-flash", 0, 0, 0.12f, 5);
            self.DefineAnimation(11, "a-flash-2", 0, 0, 0.12f);
            self.DefineAnimation(7, "b-4", 0, 0, 0.12f);
            self.DefineAnimation(11, "b-flash", 0, 0, 0.12f, 8);
            self.DefineAnimation(11, "b-flash-2", 0, 0, 0.12f);
            self.DefineAnimation(7, "c-4", 0, 0, 0.12f);
            self.DefineAnimation(11, "c-flash", 0, 0, 0.12f, 11);
            self.DefineAnimation(12, "c-flash-2", 0, 0, 0.12f);

            var frame = 12;
            var tuples = new[] {new Tuple<string, int>("a", 4), new Tuple<string, int>("b", 7), new Tuple<string, int>("c", 10)};

            // frame counts up from 12, so shocka, afterShocka, shockb, afterShockb, shockc and
            // afterShockc get 12 to 17.
            foreach (var (part, loopEnd) in tuples) {
                self.Animator.AddAdvancedAnimation("shock" + part, frame++, -1, 0, 0.04f, -1, loopEnd, 3, 4, 5, 6);
                self.Animator.AddAdvancedAnimation("afterShock" + part, frame++, 0, 0, 0.12f, loopEnd + 1, loopEnd, 7, 8, 9, 10);
            }
                
            animId = AnimId.One;
            forcePool = Pool.SharedAnims<Force>("d3totemForce", level, 40, "white", 32, 32);
            blendShader = new BlendColorShader(_spriteHandler, Color.White, 0);
            // For parts B and C, GetAnimName moves animId from One to Three. Jumping to the last
            // frame makes the first accepted hit advance a stage, so A goes to a-2 and B goes to
            // b-4.
            anims.setAnimation(GetAnimName(), false);
            anims.CurrentFrame = anims.CurrentMaxFrame - 1;
            level.AddToEnemyList(self);
            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            var totem = level.Interactors.Is<RelicTotem>();
            var relpos = new RelativePositioner(level, self, totem.self);
            self.AddAnimator(relpos);
            totem.self.addLinkedSprite(self);
            var otp = level.Interactors.Are<TotemPart>();
            // bulletDamage walks this list of all other registered parts.
            otherParts = otp.Where(p => p != this).ToList();
        }

        /// <summary>
        /// The setter also prepares the flash. Blast and LightUp restart blendShader.Alpha from 0
        /// and turn the effect on, Blast also arms the 50-tick countdown, and Quiet turns the
        /// effect off.
        /// </summary>
        State CurrentState {
            get => m_state;
            set {
                m_state = value;
                switch (value) {
                    case State.Blast:
                        blendShader.Alpha = 0;
                        blastDelay = 50;
                        self.UseEffect = true;
                        break;
                    case State.LightUp:
                        blendShader.Alpha = 0;
                        self.UseEffect = true;
                        break;
                    case State.Quiet:
                        self.UseEffect = false;
                        break;
                }
            }
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null) {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            // A hit is ignored while spinning is blocked, while the current stage is still
            // animating, or once the part is at Flash.
            if (!canBeSpun || !anims.AnimationFinished || animId == AnimId.Flash) return;
            foreach (var otherPart in otherParts) {
                otherPart.canBeSpun = false;
                level.RemoveFromEnemyList(otherPart.self);
            }
            // A finished animation resting on frame 0 replays the same stage instead of advancing.
            if (anims.CurrentFrame != 0) {
                animId += 1;
            }
            anims.PlayAnimation(GetAnimName(), false);
            anims.setCustomSpeed(0.08f);
            // A normal part reaching Flash plays the lock-in sound. The final part reaching Flash
            // stops the music and plays a break sound. Every other stage plays the spin sound.
            if (!isFinalPart && animId == AnimId.Flash) {
                AudioManager.PlaySound("TotemPartSpun", "totemLockInPlace", 20);
            } else if (isFinalPart && animId == AnimId.Flash) {
                AudioManager.StopMusic();
                AudioManager.PlaySound("FinalTotemPartSpun", "shieldBreak2", 10);
            } else {
                AudioManager.PlaySound("TotemPartSpun", "doorOpenSml", 20);
            }
            if (animId == AnimId.Flash && startCutscene) {
                // The stop comes 170 Delay units after the start, and the bars and the input lock
                // are held for that span.
                Delay(10, StartCutscene);
                Delay(180, StopCutscene);
            }
        }

        void StartCutscene() {
            level.CutsceneManager.RequestCutsceneBars("totempart");
            level.guiUpdater.healthBar.Hide = false;
            // Bars and input lock are both keyed by "totempart", and StopCutscene cancels them
            // with the same key.
            level.heroMove.InputDisabled.AddRequest("totempart");
            level.heroMove.Stop();
        }

        void StopCutscene() {
            level.CutsceneManager.CancelCutsceneBarRequest("totempart");
            level.heroMove.InputDisabled.CancelRequest("totempart");
            level.guiUpdater.healthBar.Hide = false;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            // This undoes the lock bulletDamage puts on the other parts, so between contacts only
            // the part hit first stays spinnable.
            if (level.heroMove.PlayerGravity.CheckBottom(null)) {
                canBeSpun = true;
                level.AddToEnemyList(self);
            }

            switch (CurrentState) {
                case State.Puzzle:
                    if (InPlace) {
                        SetShakeAmount(2, 0, true);
                        // The final part skips the blast and goes straight to Quiet.
                        CurrentState = isFinalPart ? State.Quiet : State.Blast;
                    }

                    break;
                case State.Blast:
                    // Alpha climbs 0.04 a tick, so the white is full after 25 of the 50 countdown
                    // ticks.
                    blendShader.Alpha = Utility.StepTowards(blendShader.Alpha, 0.04f, 1);
                    self.Shader = blendShader;
                    self.UseEffect = true;
                    blastDelay--;
                    if (blastDelay <= 0 && blastDelay == 0) {
                        var pos = self.collisionRect.WithWidth(1);

                        for (var i = 0; i < forcePool.Count; i++) {
                            var emitPos = Utility.RandomPos(pos);
                            var force = forcePool.PlaceParticle(emitPos, self.Layer);
                            if (force.HasValue) {
                                var f = force.Value;
                                
                                var distToCenter = Geometry.Distance(emitPos.Y, pos.Center.Y);
                                var distToHalf = Geometry.Distance(pos.Top, pos.Center.Y);
                                // Speed scales with how near the vertical center of the box a
                                // particle starts, from 1 at the center to 0 at the top. For
                                // example, with a half-height of 15 and a start 5 from the center,
                                // the factor is 1 - 5/15 ≈ 0.67. Vertical motion is dropped.
                                var dist = 1f - distToCenter / distToHalf;

                                f.Velocity = new Vector2(f.Velocity.X * dist, 0);
                            }
                        }

                        var circle = TextureSprite.CreateSprite(level, "explosionGradient", 256, 256, self.CenterX, self.CenterY, self.Layer, true);
                        circle.zOrder = int.MinValue;
                        var e = new CircleSpreadEffect(level, circle);
                        e.AddTo(circle);
                        
                        level.cam.SetWildShake(10);
                        level.heroMove.StunHero(180, 3);
                        // A third of max health by integer division, lowered by the empty loop to
                        // at most the current health. For example, max 10 gives 3, and a hero at 2
                        // health loses 2.
                        var healthToLose = level.CurrentPlayerInfo.MaxHealth / 3;
                        for (; healthToLose > level.CurrentPlayerInfo.heroHealth; healthToLose--) {
                        }
                        level.heroMove.HurtPlayer(healthToLose, false, false, true, 30, null);
                        CurrentState = State.Quiet;
                    }

                    break;
                case State.Quiet:
                    // Fades at 0.02 a tick, half the Blast rate, so a full white takes 50 ticks to
                    // clear.
                    blendShader.Alpha = Utility.StepTowards(blendShader.Alpha, 0.02f, 0);
                    break;
                case State.LightUp:
                    blendShader.Alpha = Utility.StepTowards(blendShader.Alpha, 0.02f, 1);
                    self.Shader = blendShader;
                    break;
            }
        }

        /// <summary>
        /// Fades this part to full white at 0.02 a tick, with no blast.
        /// </summary>
        public void LightUp() {
            CurrentState = State.LightUp;
        }

        public void Show() {
            self.Alpha = 1;
        }

        /// <summary>
        /// True only once the flash animation has finished; IsOnFinalAnim is already true when it
        /// starts.
        /// </summary>
        public bool InPlace => animId == AnimId.Flash && anims.AnimationFinished;
        
        public bool IsOnFinalAnim => animId == AnimId.Flash;

        /// <summary>
        /// B and C have no first two stages: for One or Two they rewrite animId to Three and
        /// recurse once, then share x-3 with A. The throw is reached only for a value outside the
        /// listed cases.
        /// </summary>
        string GetAnimName() {
            switch (partId) {
                case PartId.A: {
                    switch (animId) {
                        case AnimId.One: return "a-1";
                        case AnimId.Two: return "a-2";
                        case AnimId.Three: return "x-3";
                        case AnimId.Four: return "a-4";
                        case AnimId.Flash: return "a-flash";
                    }
                    break;
                }
                case PartId.B: {
                    switch (animId) {
                        case AnimId.One:
                        case AnimId.Two: {
                            animId = AnimId.Three;
                            return GetAnimName();
                        }
                        case AnimId.Three: return "x-3";
                        case AnimId.Four: return "b-4";
                        case AnimId.Flash: return "b-flash";
                    }
                    break;
                }
                case PartId.C: {
                    switch (animId) {
                        case AnimId.One:
                        case AnimId.Two: {
                            animId = AnimId.Three;
                            return GetAnimName();
                        }
                        case AnimId.Three: return "x-3";
                        case AnimId.Four: return "c-4";
                        case AnimId.Flash: return "c-flash";
                    }
                    break;
                }
            }
            throw new Exception("Unhandled enum value.");
        }

        /// <summary>
        /// Pooled blast particle that spins, slows, fades and then is destroyed.
        /// </summary>
        private class Force : Particle {
            readonly Pool<Force> pool;
            float angle;
            int fadeDelay;
            public Force(Level level, TextureSprite self, Pool<Force> pool) : base(level, self) {
                this.pool = pool;
                var radius = 2 + Utility.Randomize(2);
                self.SetDestinationRectBounds(radius, radius);
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                angle += 0.02f;
                // Speed drops 10% a tick, so 20 becomes about 7 after 10 ticks.
                velocity *= 0.9f;
                UpdatePos();
				self.UnsafeSetAngle(angle);
				fadeDelay--;
                // After the 60-tick hold, alpha falls from 0.8 by 0.02 a tick, so the particle is
                // destroyed about 40 ticks later.
                if (fadeDelay <= 0) {
                    self.Alpha -= 0.02f;
                    if (self.Alpha <= 0) {
                        self.destroy();
                    }
                }
            }

            public override void Reset() {
                base.Reset();
                self.Alpha = 0.8f;
                fadeDelay = 60;
                angle = (float)Rad.Random;
                // Speed is 5 plus a random amount, at Rad(180).
                velocity = Geometry.ToVector(5 + Utility.Randomize(30f), Geometry.Rad(180));
            }

            public override void Requeue() {
                pool.Requeue(this);
            }
        }
    }
}
