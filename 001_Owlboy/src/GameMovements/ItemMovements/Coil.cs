/*
 * A coil that, once SendSparks starts its start animation, switches to the activated animation
 * when that finishes. If no game event is running, it may then launch a scripted spark toward a
 * target. SetCurrentScript picks the shared index into sparkScripts, targets and eventNames, so
 * those arrays must line up; -1 turns spawning off. Each Update also steers the camera: with no
 * game event running, the hero on the coil's first defined rectangle or a piloted statue over it
 * focuses on the coil, otherwise the camera returns to the hero when the coil is in view.
 */
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Renderers = Owlboy.ScreenManagement.Renderers;
using Animators = Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements {
    public class Coil : Animators.SpriteAnimator
    {
        /// <summary>
        /// The spark appears 50 pixels above the coil's Y.
        /// </summary>
        private const int YOffset = -50;

        private readonly List<string[]> sparkScripts;

        private readonly string[] targets;
        private readonly string[] eventNames;

        /// <summary>
        /// Starts at 0, so script 0 is used until SetCurrentScript changes it.
        /// </summary>
        private int currentScript;

        /// <summary>
        /// Counts sparks made by CreateSpark. Update only spawns while this is zero, so it spawns
        /// once unless the counter is reset from outside.
        /// </summary>
        public int SpawnedSparks = 0;
        private WireSpark lastSpawnedSpark;
        private FocusPointMovement focusPoint;

        /// <summary>
        /// When set, the per-coil start event is neither registered nor started.
        /// </summary>
        private readonly bool noStartEvent;
        /// <summary>
        /// Set when the start event begins. While set, the coil-focus branch is skipped for one
        /// event-free Update, which then clears it.
        /// </summary>
        private bool inEvent;

        public Coil(Level level, TextureSprite self, string[] eventNames, string[] targets, List<string[]> sparkScripts, bool noStartEvent)
            : base(level, self)
        {
            this.sparkScripts = sparkScripts;
            this.eventNames = eventNames;
            this.targets = targets;
            this.noStartEvent = noStartEvent;

            // Adjust texture
            self.Animator = new Animators.TextureSpriteAnimator(level, self, 3);
            // Animation indices follow the three textures loaded below: 0 is the still coil, 1 is
            // the 11-frame start strip, 2 is the 12-frame activated strip.
            self.Animator.setAnimationDetails(0, 1, -1, 0, 0, -1, "", 0, null);
            self.Animator.setAnimationDetails(1, 11, 0, 0, 0.08f, -1, "", 0, null);
            self.Animator.setAnimationDetails(2, 12, -1, 0, 0.08f, -1, "", 0, null);
            self.AddAnimator(self.Animator);

            // Set texture and collision
            self.SetNewTexture(86, 83,
                "Levels\\Dungeon3\\spr_Coil_86x83",
                "Levels\\Dungeon3\\spr_CoilStart_86x83_strip11",
                "Levels\\Dungeon3\\spr_CoilActivated_86x83_strip12");
            self.LoadTexture();
            // The collision box is 20 wide and 60 tall, running from x-10 to x+10 and from y-60 to
            // y relative to the origin.
            self.SetCollisionDefinition(-10, -60, 20, 60);

            // Set other stuff
            self.UpdateOffscreen = true;

            // Add focus point movement
            focusPoint = new FocusPointMovement(level.sprites, self, 500, false, 40, -1f, true);
            self.AddAnimator(focusPoint);

            // Custom events for this object
            if (!noStartEvent)
            {
                // The event name is built from the sprite ID, so every coil has its own start
                // event, which Update later starts.
                _spriteHandler.AddCustomEvent("Dungeon3_Part2\\" + self.spriteID);
            }

            foreach (var eventName in eventNames)
            {
                _spriteHandler.AddCustomEvent(eventName);
            }

            // Add to InteractiveObjectList
            level.interactiveObjectList.Add(this);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            // If the start animation (1) has finished, play the activated animation (2) and spawn the spark, if possible
            if (self.Animator.CurrentAnimation == 1 && self.Animator.AnimationFinished)
            {
                self.Animator.PlayAnimation(2);
                // The spark spawns only when no game event is active, no spark has been spawned
                // yet, and a script is selected.
                if (level.gameEvents.isEmpty() && SpawnedSparks == 0 && currentScript != -1)
                {
                    TextureSprite sprite = CreateSpark();
                    sprite.AddAnimator(new ScriptedMovement(level, sprite, sparkScripts[currentScript]));
                    // The same currentScript index picks the script, the target and the event
                    // name, so the three arrays must be at least that long.
                    var w = new WireSpark(level, sprite, targets[currentScript], eventNames[currentScript], this);
                    sprite.AddAnimator(w);
                    lastSpawnedSpark = w;

                    if (!noStartEvent)
                    {
                        inEvent = true;
                        StartEvent("Dungeon3_Part2\\" + self.spriteID);
                    }
                }
            }

            // Standing over statue?
            var statue = level.heroMove.PilotedStatue;
            TextureSprite hero = level.hero;
            // PilotedStatue is nullable; if there is no statue, this check is false.
            bool isStandingOverStatue = statue.HasValue && statue.Value.collisionRect.Intersects(self.collisionRect);
            // Guards against a missing or empty rectangle list before the hero is tested against
            // the first rectangle.
            bool isStandingOverSelf = self.definedRectangles != null &&
                self.definedRectangles.Count > 0 &&
                self.definedRectangles[0].Intersects(hero.collisionRect);
            
            // Focus on coil
            if (level.gameEvents.isEmpty())
            {
                if ((isStandingOverSelf || isStandingOverStatue) && !inEvent)
                {
                    focusPoint.ActivateAndFocus();
                    // Returning here skips the inEvent reset below, so the coil keeps focus for as
                    // long as someone stands on it.
                    return;
                }

                inEvent = false;
                if (self.IsInsideView(level))
                {
                    focusPoint.FocusOnHero();
                }
            }
        }

        public void SetCurrentScript(int i)
        {
            this.currentScript = i;
        }

        public void FireSparkEvent()
        {
            // Works only after Update has spawned a spark; before that lastSpawnedSpark is null.
            lastSpawnedSpark.FireEvent();
        }

        public void SendSparks()
        {
            // Only starts from the idle animation. Calls made while the start or activated
            // animation plays are ignored.
            if (self.Animator.CurrentAnimation == 0)
            {
                self.Animator.PlayAnimation(1);
            }
        }

        private TextureSprite CreateSpark()
		{
			TextureSprite sprite = new TextureSprite(_spriteHandler, "Bullets\\sprLightningBall_36x36_strip9", 36, 36);
			sprite.SpriteRenderer.loadTexture();
			sprite.setOriginMiddle();
			sprite.X = self.X;
			sprite.Y = self.Y + YOffset;
			// The ID is the coil's ID plus "CurrentSpark", and the spark is added to npcList under
			// that key.
			sprite.spriteID = self.spriteID + "CurrentSpark";

            ++SpawnedSparks;

			level.npcList.Add(sprite.spriteID, sprite);
			level.spriteLayer.AddSprite(sprite);

			// A single looping 9-frame animation at 0.06 per frame, started at once.
			Animators.TextureSpriteAnimator tsAnim = new Animators.TextureSpriteAnimator(level, sprite, 1);
			tsAnim.setAnimationDetails(0, 9, -1, 0, 0.06f, -1, "", 0, null);
			tsAnim.active = true;
			sprite.AddAnimator(tsAnim);
			tsAnim.PlayAnimation(0);

            return sprite;
		}
	}
}
