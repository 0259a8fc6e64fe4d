/*
 * Sets up animations and behaviour for three townsfolk NPCs. TwigsDad and Roland implement
 * IAnimationController so callers can switch them between idle and walking, and both get gravity
 * and a shaker. TwigsDad can also shout a rotating list of scared quotes on a timer. Roland can be
 * dropped into a fall that ends in a landing and then idle. FirstAdventGuyAnim only defines
 * animations and keeps updating offscreen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class TwigsDad : SpriteAnimator, IAnimationController
    {
        /// <summary>
        /// These are keys looked up through Localizer at the moment a quote is shown.
        /// </summary>
        private readonly List<string> randomScaredQuotes;
        private readonly ShakerMovement shakeMove;
        /// <summary>
        /// Index of the next quote. It wraps to 0 after the last one, so the quotes repeat in a
        /// fixed order.
        /// </summary>
        private int currentScaredSpeech;
        /// <summary>
        /// A countdown in updates to the next shout. A value of 0 or less means no shouting.
        /// </summary>
        private int scaredSpeechTimer;
        private Gravity grav;

        public TwigsDad(Level level, TextureSprite self) : base(level, self)
        {
            // The count of 10 matches the ten DefineAnimation calls below.
            CustomTimingSpriteAnimator custom = self.CreateCustomTimingAnimations(level, 10, true, null);
            self.DefineAnimation(7, -1, 0, 0.06f, -1, "idle");
            self.DefineAnimation(13, -1, 0, 0.11f, -1, "talk");
            self.DefineAnimation(4, 0, 0, 0.11f, -1, "turn");
            self.DefineAnimation(6, -1, 4, 0.11f, -1, "mad");
            self.DefineAnimation(9, -1, 0, 0.11f, -1, "madTalk");
            self.DefineAnimation(2, 0, 0, 0.12f, 0, "madEnd");
            self.DefineAnimation(12, -1, 0, 0.12f, -1, "walk");
            self.DefineAnimation(4, -1, 2, 0.11f, -1, "startled");
            self.DefineAnimation(8, -1, 0, 0.09f, -1, "startledTalk");
            self.DefineAnimation(2, 0, 0, 0.11f, 0, "startledEnd");
            self.Animator.PlayAnimation("idle", false, 0);
            // These override single frame delays. Taking the first argument as the definition
            // order, they lengthen idle's first frame and change frames of mad and startled.
            custom.SetFrameDelay(0, 0, 2f);
            custom.SetFrameDelay(3, 4, 0.06f);
            custom.SetFrameDelay(3, 5, 0.06f);
            custom.SetFrameDelay(7, 2, 0.06f);
            custom.SetFrameDelay(7, 3, 0.06f);
            self.SetCollisionDefinition(-20, -40, 40, 40);
            // TwigsDad and Roland share the same gravity tuning: pull capped at 0.5 and fall speed
            // capped at 12.
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            grav.MaxPull = 0.5f;
            grav.PullDelay = 0.5f;
            grav.MaxFallSpeed = 12f;
            grav.AddTo(self);
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
            randomScaredQuotes = new List<string>();
            randomScaredQuotes.Add("INCONCEIVABLE!");
            randomScaredQuotes.Add("TREACHERY!");
            randomScaredQuotes.Add("BLIMEY!");
            randomScaredQuotes.Add("CRUD!");
            randomScaredQuotes.Add("UNHEARD OF!");
            randomScaredQuotes.Add("DELINQUENT!");
            randomScaredQuotes.Add("EVIL DOER!");
            randomScaredQuotes.Add("MONSTROSITY!");
        }

        /// <summary>
        /// Starts the countdown. For example, a value of 1 shows a shout on the next update, and
        /// another follows every 45 updates until the timer is set to 0.
        /// </summary>
        public void SetScaredSpeechTimer(int time)
        {
            scaredSpeechTimer = time;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The step sound plays on the update where the walk animation changes to frame 6.
            if (self.Animator.AnimationPlaying == "walk" && self.Animator.ChangedFrameTo(6))
            {
                AudioManager.PlayRandomSound("TwigsDadStep", "twigDadStep1", "twigDadStep2");
            }

            // The facing flips only once the turn animation has finished, and idle resumes at the
            // same moment.
            if (self.Animator.AnimationPlaying == "turn" && self.Animator.AnimationFinished)
            {
                self.Animator.PlayAnimation("idle", false, 0);
                self.IsFlipped = !self.IsFlipped;
            }

            if (scaredSpeechTimer <= 0)
            {
                return;
            }

            // The shout fires only on the update where the countdown goes from 1 to 0.
            scaredSpeechTimer--;
            if (scaredSpeechTimer > 0)
            {
                return;
            }

            // The shout plays the localized quote with a hit sound and a shake. It shows an
            // arrowless bubble at a random offset above the head, and the bubble destroys itself
            // after 45 updates, matching the rearm delay.
            var randomQuote = Localizer.Lang.GetString(randomScaredQuotes[currentScaredSpeech]);
            AudioManager.PlaySound("FirstAdventianScareQuote", "sndHit");
            shakeMove.SetShake(3f, 0f);
            Speech speech = new Speech(level, self, randomQuote, 200);
            speech.SetOffset(16 - Utility.Randomize(32), -(60 + Utility.Randomize(8)));
            speech.Show();
            speech.ShowArrow = false;
            speech.ShowContinueArrow = false;
            speech.SetDestroyTimer(45);
            currentScaredSpeech++;
            if (currentScaredSpeech >= randomScaredQuotes.Count)
            {
                currentScaredSpeech = 0;
            }

            scaredSpeechTimer = 45;
        }

        /// <summary>
        /// If the startled animation is playing, this and PlayWalkingAnimation leave it as is
        /// instead of replacing it.
        /// </summary>
        public void RestoreAnimation()
        {
            string animationPlaying = self.Animator.AnimationPlaying;
            if (animationPlaying != "startled")
            {
                self.Animator.PlayAnimation("idle", false, 0);
            }
        }

        public void PlayWalkingAnimation()
        {
            string animationPlaying = self.Animator.AnimationPlaying;
            if (animationPlaying != "startled")
            {
                self.Animator.PlayAnimation("walk", false, 0);
            }
        }
    }


    public class Roland : SpriteAnimator, IAnimationController
    {
        private readonly Gravity grav;

        public Roland(Level level, TextureSprite self) : base(level, self)
        {
            self.SetCollisionDefinition(-20, -40, 40, 38);
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            grav.MaxPull = 0.5f;
            grav.PullDelay = 0.5f;
            grav.MaxFallSpeed = 12f;
            // Roland alone is given the level's shadow renderer.
            grav.ShadowRender = level.shadowRender;
            grav.AddTo(self);
            ShakerMovement shakerMovement = new ShakerMovement(level, self);
            shakerMovement.AddTo(self);
            self.CreateAnimations(level, 8, true, null);
            self.DefineAnimation(4, 0, 0, 0.09f, -1, "tcheh");
            self.DefineAnimation(11, -1, 0, 0.09f, -1, "rudeTalk");
            self.DefineAnimation(14, -1, 0, 0.09f, -1, "walk");
            self.DefineAnimation(14, -1, 3, 0.09f, -1, "talk");
            self.DefineAnimation(4, -1, 2, 0.09f, -1, "startled");
            self.DefineAnimation(8, -1, 0, 0.09f, -1, "startledTalk");
            self.DefineAnimation(1, -1, 0, 0.09f, -1, "fall");
            self.DefineAnimation(8, 0, 0, 0.09f, -1, "land");
            self.Animator.AddNamedFreezeFrame("idle", 0, 0);
            self.Animator.AddNamedFreezeFrame("rude", 1, 2);
            self.Animator.AddFrameTransition(5, 4, 3);
            self.Animator.PlayAnimation("idle", false, 0);
        }

        /// <summary>
        /// The gravity force is set to 3, and offscreen updates are enabled so the fall still
        /// finishes out of view.
        /// </summary>
        public void Fall()
        {
            grav.force = 3f;
            self.UpdateOffscreen = true;
            self.Animator.PlayAnimation("fall", false, 0);
        }

        public void RestoreAnimation()
        {
            self.Animator.PlayAnimation("idle", false, 0);
        }

        public void PlayWalkingAnimation()
        {
            self.Animator.PlayAnimation("walk", false, 0);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            TextureSpriteAnimator animator = self.Animator;
            // fall becomes land on the first update that finds ground below, and land returns to
            // idle when it finishes.
            if (animator.AnimationPlaying == "fall" && grav.CheckBottom())
            {
                animator.PlayAnimation("land", false, 0);
            }

            if (animator.AnimationPlaying == "land" && animator.AnimationFinished)
            {
                animator.PlayAnimation("idle", false, 0);
            }
        }
    }

    public class FirstAdventGuyAnim : SpriteAnimator
    {
        public FirstAdventGuyAnim(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
            // The count of 7 matches the seven animations defined below.
            self.CreateAnimations(level, 7, true, null);
            self.DefineAnimation(8, -1, 0, 0.06f, -1, "idle");
            self.DefineAnimation(8, -1, 0, 0.06f, -1, "scared");
            self.DefineAnimation(10, -1, 0, 0.06f, -1, "run");
            self.DefineAnimation(12, -1, 0, 0.06f, -1, "talk");
            self.DefineAnimation(10, 0, 0, 0.06f, -1, "listening");
            self.DefineAnimation(2, -1, 0, 0.08f, -1, "surprised");
            self.DefineAnimation(4, -1, 0, 0.08f, -1, "talkShush");
        }
    }
}
