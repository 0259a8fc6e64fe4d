/*
 * Drives the hero's crawling phase as an animator on the hero sprite. It loads nine crawl strips
 * and keeps a three-value state. In the first state it switches off normal hero movement and moves
 * the sprite a few pixels only while a crawl strip is playing, so the hero inches along in
 * separate steps. Each right or left input restarts a crawl strip once the previous one has
 * stopped. Assigning CurrentState pushes a set of flags onto level.heroMove. SetState and
 * EnableFlight let outside code move the hero on to jumping or flying, where this class only swaps
 * the fly animation for a tired one.
 */
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using GamedevUtility;

using MathHelper = Microsoft.Xna.Framework.MathHelper;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HeroCrawling : BaseEnemyMovement
    {
        private readonly TextureSpriteAnimator anims;
        /// <summary>
        /// Counts down only while the crawl is stopped. After each restart it is set to 3, so input
        /// is read again only after three stopped updates.
        /// </summary>
        private int delay = 0;
        private bool goingRight;

        private enum State
        {
            Staggering,
            CanJump,
            CanFly
        }
        private State m_state;

        public HeroCrawling(Level level, TextureSprite self) : base(level, self)
        {
            anims = self.Animator;
            self.AddTextures(level, "Characters\\Otus\\Crawl",
                "twitching_strip2",
                "stirring_strip2",
                "sitUp_strip8",
                "twitchSitting_strip2",

                "turnToCrawl_strip7",
                "crawlRight_strip8",
                "crawlLeft_strip8",
                "crawlToSit_strip7",

                "sitToStand_strip6");

            // The animation count read here is the base for the per-frame delays and the "crawl"
            // freeze frame below, which use slots anim + 5 to anim + 8.
            int anim = self.Animator.NumberOfAnimations;
            self.Animator.IncreaseAnimationCapacity(9);

            // The hero's animator must be a CustomTimingSpriteAnimator, or this cast throws
            // InvalidCastException.
            var casted = (CustomTimingSpriteAnimator)self.Animator;
            casted.SetFrameDelay(anim + 5, 0, 0.2f);
            casted.SetFrameDelay(anim + 6, 0, 0.2f);
            casted.SetFrameDelay(anim + 7, 2, 0.2f);
            casted.SetFrameDelay(anim + 8, 0, 0.2f);

            casted.AddNamedFreezeFrame("crawl", anim + 5, 0);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Resetting delay to 0 lets input be read on the very first stopped update after
            // loading.
            delay = 0;
            CurrentState = State.Staggering;
        }

        /// <summary>
        /// The setter reapplies the state's hero flags on every assignment, even when the value is
        /// unchanged. Update only reads the state, so changes come from LoadAdditionalContent,
        /// SetState and EnableFlight.
        /// </summary>
        private State CurrentState
        {
            get { return m_state; }
            set
            {
                m_state = value;
                switch (value)
                {
                    // Staggering hands control to this class: hero movement is off and run speed
                    // is zero, while gravity stays on so the hero still falls.
                    case State.Staggering:
                        level.heroMove.StunMove.active = false;
                        level.heroMove.maxRunningSpeed = 0;
                        level.heroMove.active = false;
                        level.heroMove.PlayerGravity.active = true;
                        level.heroMove.IsFlying = false;
                        level.heroMove.CanFly = false;
                        break;
                    case State.CanJump:
                        level.hero.Animator.active = true;
                        level.heroMove.active = true;
                        level.heroMove.CanFly = false;
                        level.heroMove.CanJump = true;
                        level.heroMove.Walking = false;
                        level.heroMove.maxRunningSpeed = 2.0f;
                        level.heroMove.SetMood("SAD");
                        break;
                    case State.CanFly:
                        level.heroMove.active = true;
                        level.heroMove.CanFly = false;
                        level.heroMove.maxRunningSpeed = 2.0f;
                        level.heroMove.SetMood("SAD");
                        level.heroMove.CanFly = true;
                        level.heroMove.wrapInCloak = true;
                        break;
                }
            }
        }

        public void SetState(string state)
        {
            // The string must match a State member exactly, for example "CanJump". This Enum.Parse
            // overload is case-sensitive and throws ArgumentException for any other string.
            CurrentState = (State) Enum.Parse(typeof(State), state);
        }

        public void EnableFlight()
        {
            CurrentState = State.CanFly;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            bool showGunner, showQuitScreen;
            // The gunner and quit menus are checked on every active update, whatever the state.
            level.heroMove.CheckOpenedMenus(out showGunner, out showQuitScreen);

            if (showGunner) level.heroMove.OpenGunnerMenu();
            if (showQuitScreen) level.heroMove.OpenQuitScreen();
            switch (CurrentState)
            {
                case State.Staggering:
                    // Gravity settings are written again on each staggering update, so values
                    // changed elsewhere in the meantime are overwritten.
                    level.heroMove.PlayerGravity.active = true;
                    level.heroMove.PlayerGravity.PullDelay = 0.16f;
                    level.heroMove.PlayerGravity.MaxPull = 0.16f;
                    level.heroMove.IsFlying = false;
                    // The crawl counts as stopped when a freeze frame is set or the strip is on
                    // its last frame. Otherwise the branch further down moves the sprite.
                    if (anims.FreezeFrame != -1 || anims.CurrentFrame == anims.CurrentMaxFrame - 1)
                    {
                        // anims.active is still true only on the first stopped update, so the
                        // shake is requested once per stop before the animator is paused.
                        if (anims.active) SetShakeAmount(1f, 0f);
                        anims.active = false;
                        delay--;
                        // No input is read during a cutscene.
                        if (delay <= 0 && !level.CutsceneIsPlaying)
                        {
                            Input input = Input.State;
                            bool keyUp = (Input.mouseControl ? input.Right : input.Right);
                            bool keyDown = (Input.mouseControl ? input.Left : input.Left);

                            if (keyUp)
                            {
                                anims.active = true;
                                goingRight = true;
                                self.IsFlipped = false;
                                // Moving right plays crawlLeft only when crawlRight is current and
                                // its freeze frame is anything but 0; in every other case it plays
                                // crawlRight.
                                if (self.Animator.AnimationPlaying == "crawlRight" && self.Animator.FreezeFrame != 0)
                                    self.Animator.PlayAnimation("crawlLeft");
                                else
                                    self.Animator.PlayAnimation("crawlRight");
                                delay = 3;
                            }
                            // If right and left are both set in the same update, this branch runs
                            // second, and its direction and strip win.
                            if (keyDown)
                            {
                                anims.active = true;
                                goingRight = false;
                                self.IsFlipped = true;
                                // Moving left plays the opposite strip to the current one, so
                                // repeated left moves alternate between crawlLeft and crawlRight.
                                // IsFlipped mirrors the sprite.
                                if (self.Animator.AnimationPlaying == "crawlRight")
                                    self.Animator.PlayAnimation("crawlLeft");
                                else
                                    self.Animator.PlayAnimation("crawlRight");
                                delay = 3;
                            }
                        }
                    }
                    else if (anims.active)
                    {
                        // GetStep gives 2 on updates where the frame changed and 0 otherwise,
                        // negated when going left. Each new frame therefore moves the sprite 2
                        // pixels in the crawl direction.
                        int step = GetStep();
                        int realStep = (goingRight ? step : -step);
                        MoveHelper.HorizontalMovement(level, realStep, self);
                    }
                    break;
                case State.CanJump:
                case State.CanFly:
                    // In the later states, the tired flight animation replaces the normal one
                    // whenever "fly" starts playing.
                    if (anims.AnimationPlaying == "fly")
                    {
                        anims.setAnimation("flyTired", false);
                    }
                    break;
            }
            level.heroMove.UpdateFlashing();
        }

        private int GetStep()
        {
            var anims = self.Animator;
            // LastFrame differing from CurrentFrame marks an update on which the strip advanced.
            // The local anims is the same animator as the field.
            return anims.LastFrame != anims.CurrentFrame ? 2 : 0;
        }

        /// <summary>
        /// Detaches this animator from the hero, restores a run speed of 3 and turns flight off.
        /// </summary>
        private void RemoveFromAnimators()
        {
            level.hero.RemoveAnimator<HeroCrawling>();
            level.heroMove.maxRunningSpeed = 3.0f;
            level.heroMove.CanFly = false;
        }
    }
}
