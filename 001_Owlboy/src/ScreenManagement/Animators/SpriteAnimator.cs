/*
 * Base class for sprite behaviours that hold a SpriteHandler, a start time captured when they are
 * built and an optional target TextureSprite. Constructors that take a Level go through
 * level.sprites, and each one sets movementType from GetMovementName. The event, delay and AddTo
 * helpers pass their work on to the level, its event queues or the handler.
 * SpriteAnimatorInteractive also adds itself to the level's interactive list when built and
 * removes itself again in OnDestroy.
 */
using Microsoft.Xna.Framework;
using System;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements;

namespace Owlboy.ScreenManagement.Animators
{
    [System.Diagnostics.DebuggerDisplay("SpriteAnimator: {movementType}, {active}, {self.SpriteId}")]
    public class SpriteAnimator
    {
        protected LoadHandle CurrentLoadHandle
        {
            get { return _spriteHandler.GameScreen.LoadHandle; }
        }
        const double delayDefault_ = 0.0;
        public bool Loop = false;
        protected double StartSeconds;
        public double AnimateSeconds = 0.0;
        private double m_delaySeconds = delayDefault_;

        public double DelaySeconds
        {
            get { return m_delaySeconds; }
            set { m_delaySeconds = value; }
        }
        public bool active
        {
            get { return m_active; }
            set { m_active = value; }
        }
        protected SpriteHandler _spriteHandler;
        private bool m_active = true;

        public TextureSprite self { get; set; }

        public bool Stationary;
        public string movementType = "";

        public SpriteAnimator(Level level) : this(level.sprites)
        {
        }

        public SpriteAnimator(Level level, TextureSprite self) : this(level.sprites, self)
        {
        }

        public SpriteAnimator(SpriteHandler spriteHandler)
        {
            _spriteHandler = spriteHandler;
            // Records the handler's elapsed time when the animator is built, so subclasses can
            // measure time from that point.
            StartSeconds = spriteHandler.CurrentElapsedTime;
            // Calls a virtual method from the constructor, so a subclass that overrides ToString
            // gets it before its own constructor body has run.
            movementType = GetMovementName();
        }

        public SpriteAnimator(SpriteHandler spriteHandler, TextureSprite self)
        {
            _spriteHandler = spriteHandler;
            StartSeconds = spriteHandler.CurrentElapsedTime;
            this.self = self;
            movementType = GetMovementName();
        }

        public Level level
        {
            get { return _spriteHandler.level; }
        }

        public string GetMovementName()
        {
            string s = this.ToString();
            // Keeps only the text after the last dot, e.g.
            // "Owlboy.ScreenManagement.Animators.SpriteAnimator" becomes "SpriteAnimator"; if
            // there is no dot, LastIndexOf gives -1 and the whole string is kept.
            return s.Substring(s.LastIndexOf('.') + 1);
        }

        public void AddEvent(string eventName)
        {
            level.sprites.AddCustomEvent(eventName);
        }

        /// <summary>
        /// Add this SpriteAnimator to the provided TextureSprite the next time animators are updated.
        /// </summary>
        /// <param name="spriteToAddTo"></param>
        public void AddTo(TextureSprite spriteToAddTo)
        {
            spriteToAddTo.AddAnimator(this);
        }

        public void StartBackgroundEvent(string eventName)
        {
            var eq = level.availableEvents[eventName];
            // Queues the named event with no arguments, then flags that queue as a background
            // event.
            eq.AddNextEvent(null, null);
            eq.IsBackgroundEvent = true;
        }

        public void StartEvent(string eventName)
        {
            // When game events are blocked, the call does nothing and does not report it.
            if (level.gameEvents.isNotBlocked())
                level.availableEvents[eventName].AddNextEvent(null, null);
        }

        public void StartEvent(string eventName, Sprite caller)
        {
            // Unlike the one-argument overload, this skips the blocked check here and passes the
            // caller to LevelCreator.
            LevelCreator.StartEvent(level, eventName, caller);
        }

        public void Delay(int delay, Action action)
        {
            _spriteHandler.DelayAction(delay, action);
        }

        public virtual void Update(Sprite parent)
        {
        }

        public virtual void LoadAdditionalContent() { }

        public virtual void UnloadContent() { }

        public virtual void OnDestroy(Sprite parent)
        {
        }
    }

    public class SpriteAnimatorInteractive : SpriteAnimator
    {
        public SpriteAnimatorInteractive(Level level) : base(level)
        {
            // Registration happens for every instance built; it is undone only by the OnDestroy
            // override below.
            level.Interactors.AddToInteractiveList(this);
        }

        public SpriteAnimatorInteractive(Level level, TextureSprite self) : base(level, self)
        {
            level.Interactors.AddToInteractiveList(this);
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            // Subclasses that override OnDestroy must call base, or the animator stays in the
            // interactive list.
            level.Interactors.RemoveFromInteractiveList(this);
        }
    }
}
