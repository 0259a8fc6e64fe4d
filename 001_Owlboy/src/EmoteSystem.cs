/*
 * Lets the player answer a prompt by choosing between a yes emote and a no emote, using either the
 * mouse or directional input. EmoteSystem creates both emote sprites once per level and parks them
 * at (-100,-100). An EmoteSelector moves those shared emotes above a sprite, starts their appear
 * animations and gives each one the event name it should return. CheckSelect is polled to update
 * the highlight and, once a highlighted emote is pressed, returns that emote's event and detaches
 * the selector. Meanwhile each emote's Update tints it gray or white and, after a press, fades it
 * out and parks it again.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
    public class EmoteSystem
    {
        Level level;

        public EmoteYes emoteYes { get; private set; }
        public EmoteNo emoteNo { get; private set; }

        public EmoteSystem(Level level)
        {
            this.level = level;

            // Both emotes draw from the same 38x45 sheet and start at (-100,-100), the same spot
            // the fade in EmoteBase.Update returns them to.
            TextureSprite yesSprite = TextureSprite.CreateSprite(level, "Emotes\\emoteSheet_38x45", 38, 45, -100, -100, level.topmostLayer, true);
            emoteYes = new EmoteYes(level, yesSprite);
            emoteYes.AddTo(yesSprite);

            TextureSprite noSprite = TextureSprite.CreateSprite(level, "Emotes\\emoteSheet_38x45", 38, 45, -100, -100, level.topmostLayer, true);
            emoteNo = new EmoteNo(level, noSprite);
            emoteNo.AddTo(noSprite);
        }
    }

    public class EmoteSelector : SpriteAnimator
    {
        EmoteYes emoteYes;
        EmoteNo emoteNo;

        /// <summary>
        /// Places yes 20 units left and no 20 units right of the sprite, both 84 units above it,
        /// and restarts their appear animations.
        /// </summary>
        public EmoteSelector(Level level, TextureSprite self, string eventYes, string eventNo) : base(level, self)
        {
            this.emoteYes = level.EmoteSystem.emoteYes;
            this.emoteNo = level.EmoteSystem.emoteNo;

            this.emoteYes.self.SetPosition(self.X- 20, self.Y- 84);
            this.emoteNo.self.SetPosition(self.X+ 20, self.Y- 84);

            this.emoteYes.self.Animator.setAnimation("yesAppear");
            this.emoteNo.self.Animator.setAnimation("noAppear");

            this.emoteYes.self.Animator.active = true;
            this.emoteNo.self.Animator.active = true;

            this.emoteYes.SetEventOnPress(eventYes);
            this.emoteNo.SetEventOnPress(eventNo);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }

        public string CheckSelect()
        {
            Owlboy.GameMovements.Input inputState = Owlboy.GameMovements.Input.State;

            // In mouse mode the highlight follows the cursor on every call, so moving the cursor
            // off both emotes clears both highlights.
            if (GameMovements.Input.mouseControl)
            {
                Point mousePos = GameMovements.Input.adjustedMousePos.AsPoint();
                bool isYes = emoteYes.UpdateMouseOver(mousePos);
                bool isNo = emoteNo.UpdateMouseOver(mousePos);
            }
            else
            {
                bool moveRight = inputState.RightPressed || inputState.DownPressed;
                bool moveLeft = inputState.LeftPressed || inputState.UpPressed;
                // Any of the four directions toggles the highlight, because there are only two
                // choices. For example, with yes highlighted, pressing Down highlights no. If
                // neither emote is highlighted, the first press highlights yes.
                if (moveRight | moveLeft)
                {
                    if (level.EmoteSystem.emoteYes.IsHighlight)
                    {
                        emoteYes.IsHighlight = false;
                        emoteNo.IsHighlight = true;
                    }
                    else
                    {
                        emoteYes.IsHighlight = true;
                        emoteNo.IsHighlight = false;
                    }
                }
            }

            // Only a highlighted emote can be pressed, and yes is tested first. The emote that was
            // not chosen gets NoPress, which moves it to (-100, 100) at once instead of fading.
            string input = "";
            if (emoteYes.CheckPress(inputState))
            {
                input = emoteYes.EventOnPress;
                emoteNo.NoPress();
            }
            else if (emoteNo.CheckPress(inputState))
            {
                input = emoteNo.EventOnPress;
                emoteYes.NoPress();
            }

            // Destroy runs only when the result passes IsNotNull, so a selector that gets no press
            // stays attached and keeps being polled.
            if (input.IsNotNull())
            {
                Destroy();
            }
            return input;
        }

        /// <summary>
        /// Removes this selector from the hero's animators and turns off the cutscene crosshair on
        /// the camera.
        /// </summary>
        void Destroy()
        {
            level.hero.SpriteAnimators.Remove(this);

            level.cam.EnableCrosshairInCutscene = false;
        }

    }

    public class EmoteBase : SpriteAnimator
    {
        /// <summary>
        /// Counts down in Update calls before the fade starts. Press sets it to 1, so the fade
        /// starts on the next Update.
        /// </summary>
        protected int dissapearDelay;
        protected bool wasHighlight;

        public string EventOnPress { get; private set; }
        public bool IsHighlight;

        /// <summary>
        /// While this is set, every Update lowers alpha. When the fade ends, it restores full alpha
        /// so the sprite is ready to appear again.
        /// </summary>
        private bool fade;

        public EmoteBase(Level level, TextureSprite self) : base(level, self)
        {
            // A 32x32 box centred on the origin, which UpdateMouseOver tests against the mouse
            // position.
            self.SetCollisionDefinition(-16, -16, 32, 32);
            self.setOriginMiddle();
            self.CreateAnimations(level, 6, true, null);
            self.DefineAnimation(3, 0, 0, 0.03f, 1, "yesAppear");
            self.DefineAnimation(7, -1, 0, 0.12f, -1, "yes");
            self.DefineAnimation(3, 0, 0, 0.03f, 3, "noAppear");
            self.DefineAnimation(10, -1, 0, 0.12f, -1, "no");
            self.DefineAnimation(14, 0, 0, 0.03f, 1, "yesShake");
            self.DefineAnimation(8, 0, 0, 0.03f, 3, "noShake");
        }

        public void SetEventOnPress(string eventName)
        {
            EventOnPress = eventName;
        }

        public override void Update(Sprite parent)
        {
            if (dissapearDelay > 0)
            {
                dissapearDelay--;
                if (dissapearDelay <= 0)
                {
                    fade = true;
                }
            }

            if (fade)
            {
                // At 0.1 per Update, it takes roughly ten updates to go from alpha 1 to 0 before
                // the sprite is parked.
                self.Alpha -= 0.1f;
                if (self.Alpha <= 0)
                {
                    fade = false;
                    self.Alpha = 1f;
                    self.SetPosition(-100, -100);
                }
            }

            base.Update(parent);
        }

        public virtual void Press()
        {
            IsHighlight = false;
        }

        public void NoPress()
        {
            IsHighlight = false;
            self.SetPosition(-100, 100);
        }

        /// <summary>
        /// Accepts either a left mouse press or A, but only while this emote is highlighted. Press
        /// clears the highlight, so one press is reported only once.
        /// </summary>
        public bool CheckPress(GameMovements.Input input)
        {
            if (IsHighlight)
            {
                if (input.LeftMousePressed || input.APressed)
                {
                    Press();
                    return true;
                }
            }
            return false;
        }

        public bool UpdateMouseOver(Point mousePos)
        {
            if (self.collisionRect.Contains(mousePos))
            {
                IsHighlight = true;
            }
            else
            {
                IsHighlight = false;
            }

            return IsHighlight;
        }

    }

    public class EmoteYes : EmoteBase
    {
        public EmoteYes(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            // Clearing wasHighlight makes the shake animation and select sound play again the next
            // time the emote is highlighted.
            if (!IsHighlight)
            {
                wasHighlight = false;
                // Pauses the idle "yes" loop while the emote is not highlighted, leaving it on
                // whatever frame it had reached.
                if(self.Animator.AnimationPlaying == "yes")
                {
                    self.Animator.active = false;
                }
                self.Tint = Color.Gray;
            }
            else
            {
                if (!wasHighlight)
                {
                    wasHighlight = true;
                    self.Animator.setAnimation("yesShake");
                    AudioManager.PlaySoundPitched("selectYes", "flutterSelection", .25f, 0);
                }
                self.Animator.active = true;
                self.Tint = Color.White;
            }
            base.Update(parent);
        }

        public override void Press()
        {
            // A delay of 1 starts the fade on the next Update. The hero plays its happy animation
            // along with the sound.
            dissapearDelay = 1;
            self.Animator.setAnimation("yesShake", false);
            level.heroMove.SetAnim("happy", false, 0);
            AudioManager.PlaySound("EmoteSelectorHappy", "happy1");
            base.Press();
        }
    }

    public class EmoteNo : EmoteBase
    {
        public EmoteNo(Level level, TextureSprite self) : base(level, self)
        {
            // Unlike the yes emote, no sets its starting animation by index in the constructor.
            self.Animator.setAnimation(1);
        }

        public override void Update(Sprite parent)
        {
            if (!IsHighlight)
            {
                wasHighlight = false;
                // Pauses the idle "no" loop and also rewinds it to frame 0, so it restarts from
                // the beginning when highlighted again.
                if (self.Animator.AnimationPlaying == "no")
                {
                    self.Animator.active = false;
                    self.Animator.CurrentFrame = 0;
                }
                self.Tint = Color.Gray;
            }
            else
            {
                if (!wasHighlight)
                {
                    wasHighlight = true;
                    self.Animator.setAnimation("noShake");
                    AudioManager.PlaySoundPitched("selectNo", "sndItemFull", .65f, 0);
                }
                self.Animator.active = true;
                self.Tint = Color.White;
            }
            base.Update(parent);
        }

        public override void Press()
        {
            // Mirrors the yes press: the fade starts one Update later, and the hero plays its
            // angry animation with the sound.
            dissapearDelay = 1;
            self.Animator.setAnimation("noShake", false);
            level.heroMove.SetAnim("angry", false, 0);
            AudioManager.PlaySound("EmoteSelectorAngry", "angry1");
            base.Press();
        }
    }
}
