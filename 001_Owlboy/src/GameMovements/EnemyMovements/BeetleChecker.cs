/*
 * Watches a rectangle for a PlugBeetle that has a Movement, and the first time one is found it
 * hands that beetle this checker's optional direction and starts the event named by the first
 * argument. The event is registered with the level in the constructor so that StartEvent can fire
 * it later.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BeetleChecker : SpriteAnimator
    {
        private readonly Option<bool> right;

        private Rectangle insideRect;
        private string eventName;
        /// <summary>
        /// Set after the first trigger and never cleared here, so beetles that enter the rectangle
        /// later are ignored.
        /// </summary>
        private bool done;

        public BeetleChecker(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // May hold no value. In that case the beetle's ForcedLeftOrRight is set to an empty
            // option.
            right = args.GetMaybe<bool>("right");
            insideRect = self.definedRectangles[0];
            eventName = args[0];

            LevelCreator.AddEvent(level, eventName);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;
            var manager = level.enemySearcher;
            var spr = manager.FindCollidingSprite(insideRect, MatchingBeetle);
            if (spr.HasValue && !done)
            {
                var beetle = spr.Value;
                var beetleMover = beetle.MustGetAnimator<PlugBeetle>();
                beetleMover.ForcedLeftOrRight = right;
                StartEvent(eventName);
                done = true;
            }
        }

        private bool MatchingBeetle(Sprite spr)
        {
            var beetle = spr.TryGetAnimator<PlugBeetle>();
            if (beetle.HasValue)
                return beetle.Value.Movement.HasValue;
            return false;
        }
    }
}
