/*
 * Turns a named sprite toward the hero, or away from it when away is true, by setting its
 * horizontal flip from the two X positions, then finishes at once.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameEvents.EventClasses
{
    public class LookAtHeroEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string spriteName;

        private bool away;

        public LookAtHeroEvent(EventQueue thisQueue, string spriteName, bool away = false) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.away = away;
        }

        public override void createEvent()
        {
            base.createEvent();
            var hero = thisQueue.GetSprite("hero");
            var target = thisQueue.GetSprite(spriteName);

            // Hero at X 50 and target at X 80 gives FlipHorizontally; equal X falls to the else
            // case, so no flip; the away branch inverts both results.
            if (!away)
            {
                if (hero.X < target.X)
                    target.flipped = SpriteEffects.FlipHorizontally;
                else
                    target.flipped = SpriteEffects.None;
            }
            else
            {
                if (hero.X < target.X)
                    target.flipped = SpriteEffects.None;
                else
                    target.flipped = SpriteEffects.FlipHorizontally;
            }

            this.onFinish(this, new EventFinishedArgs());

            this.destroy();
        }
    }
}
