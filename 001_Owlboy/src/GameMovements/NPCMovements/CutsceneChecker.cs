/*
 * Starts a named event when the hero's collision box overlaps the sprite's first defined
 * rectangle. The arguments are the event name at [0], "false" at [1] to start inactive, and "true"
 * at [2] to set mustStand. The constructor registers the event with the level, and
 * LoadAdditionalContent caches the hero and its gravity, which Update needs. Checking stops when
 * the player's flag for the event equals 1, or right after the event starts.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class CutsceneChecker : SpriteAnimator
    {
        #region Fields

        private TextureSprite hero;

        private Gravity heroGravity;

        private readonly GameEventHandler gameEvents;

        private readonly string eventName;

        private readonly bool mustStand;

        private readonly bool deactivateOnTouch;

        #endregion

        #region Constructors

        /// <summary>
        /// args must hold at least one element. Missing optional entries keep the defaults: active,
        /// and mustStand false.
        /// </summary>
        public CutsceneChecker(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            this.eventName = args[0];
            this.movementType = "CutsceneChecker";
            if (args.Length > 1 && args[1] == "false")
            {
                this.active = false;
            }
            if (args.Length > 2 && args[2] == "true")
            {
                this.mustStand = true;
            }
            LevelCreator.AddEvent(level, args[0]);
            // UpdateOffscreen is set on the sprite.
            self.UpdateOffscreen = true;
            this.deactivateOnTouch = true;
        }

        public override void LoadAdditionalContent()
        {
            hero = level.hero;
            heroGravity = hero.GetAnimator<Gravity>();

            base.LoadAdditionalContent();
        }
        #endregion

        #region Event Triggers

        /// <summary>
        /// Because deactivateOnTouch is always set by the constructor, the event starts at most
        /// once per activation.
        /// </summary>
        private void StartEvent()
        {
            StartEvent(this.eventName);
            if (this.deactivateOnTouch)
            {
                this.active = false;
            }
        }
        #endregion

        #region Update and Draw
        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                // skip events that were already completed
                if (level.CurrentPlayerInfo.gameFlags.ContainsKey(this.eventName) && level.CurrentPlayerInfo.gameFlags[this.eventName] == 1)
                {
                    active = false;
                }
                else
                {
                    // Requires self.definedRectangles to have at least one entry.
                    if (this.hero.collisionRect.Intersects(this.self.definedRectangles[0]))
                    {
                        if (this.mustStand && heroGravity.collision[Gravity.DOWN])
                        {
                            StartEvent();
                        }
                        else
                        {
                            StartEvent();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
