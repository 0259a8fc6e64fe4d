using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.ScreenManagement.Animators
{
    /// <summary>
    /// Plays the frames of a one-row strip, one every Speed seconds, for sprites that need no
    /// named clips (particles, backdrops, effects). By default it loops; with loops off it holds
    /// the last frame, and with oneTimeOnly it destroys the sprite after the last frame (a pooled
    /// sprite goes back to its pool). Reset starts it over for reuse.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("LightweightAnimator: {CurrentFrame}/{MaxFrame}, {active}")]
    public class LightweightAnimator : SpriteAnimator, IResettable
    {
        private int currentFrame;
        private bool loops;
        private readonly bool oneTimeOnly;

        /// <summary>
        /// Number of frames in the strip.
        /// </summary>
        public int MaxFrame { get; set; }

        /// <summary>
        /// Seconds each frame stays on screen.
        /// </summary>
        public float Speed { get; set; }

        /// <summary>
        /// True once a pass has ended without looping.
        /// </summary>
        public bool AnimationFinished { get; private set; }

        public int CurrentFrame
        {
            get { return currentFrame; }
            set
            {
                currentFrame = value;
                UpdateSourceRect();
            }
        }

        public LightweightAnimator(Level level, TextureSprite self, int maxFrame = 1, float speed = 0.06f,
            bool oneTimeOnly = false, bool loops = true, bool activeOnStart = true, bool updateWithHero = true)
            : this(level.sprites, self, maxFrame, speed, oneTimeOnly, loops, activeOnStart, updateWithHero)
        {
        }

        /// <summary>
        /// activeOnStart and updateWithHero are taken for the callers that name them; the frames
        /// advance the same way either way.
        /// </summary>
        public LightweightAnimator(SpriteHandler spriteHandler, TextureSprite self, int maxFrame = 1, float speed = 0.06f,
            bool oneTimeOnly = false, bool loops = true, bool activeOnStart = true, bool updateWithHero = true)
            : base(spriteHandler, self)
        {
            MaxFrame = maxFrame;
            Speed = speed;
            this.oneTimeOnly = oneTimeOnly;
            this.loops = loops;
        }

        public void SetLoop(bool loops)
        {
            this.loops = loops;
        }

        public void SetRandomFrame()
        {
            CurrentFrame = MaxFrame.Randomize();
        }

        /// <summary>
        /// Back to the first frame, with the timing started anew.
        /// </summary>
        public void Reset()
        {
            AnimationFinished = false;
            StartSeconds = _spriteHandler.CurrentElapsedTime;
            CurrentFrame = 0;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active || AnimationFinished) return;

            // As in TextureSpriteAnimator: elapsed time is scaled to 60 Hz steps.
            float frameScale = GameInfo.FPS.Milliseconds / 16.666666f;
            double elapsed = (_spriteHandler.CurrentElapsedTime - StartSeconds) / frameScale;
            if (elapsed < Speed) return;

            StartSeconds = _spriteHandler.CurrentElapsedTime;
            if (currentFrame + 1 < MaxFrame)
            {
                CurrentFrame = currentFrame + 1;
            }
            else if (oneTimeOnly)
            {
                AnimationFinished = true;
                self.destroy();
            }
            else if (loops)
            {
                CurrentFrame = 0;
            }
            else
            {
                AnimationFinished = true;
            }
        }

        /// <summary>
        /// Shows the current frame: frame n starts n sprite widths into the strip.
        /// </summary>
        public void UpdateSourceRect()
        {
            var renderer = self?.SpriteRenderer as Renderers.TextureSpriteRenderer;
            renderer?.SetSourceRectPos(currentFrame * self.Width, 0);
        }
    }

    /// <summary>
    /// Destroys its sprite once the given animator has shown the given number of frames.
    /// </summary>
    public class LightweightAnimatorDestroyer : SpriteAnimator
    {
        private readonly LightweightAnimator animator;
        private readonly int frames;
        private int lastFrame;
        private int shown = 1;

        public LightweightAnimatorDestroyer(Level level, TextureSprite self, LightweightAnimator animator, int frames)
            : base(level, self)
        {
            this.animator = animator;
            this.frames = frames;
            lastFrame = animator.CurrentFrame;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            if (animator.CurrentFrame != lastFrame)
            {
                lastFrame = animator.CurrentFrame;
                shown++;
            }

            if (shown > frames || animator.AnimationFinished)
                self.destroy();
        }
    }
}
