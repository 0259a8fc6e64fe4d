/*
 * Drops a named sprite onto the ground below an evaluated point. createEvent places it, then uses
 * its Gravity animator's bottom check to find the surface, and finishes at once.
 */
using Owlboy.GameMovements.Movements;
using System;

namespace Owlboy.GameEvents.EventClasses
{
    public class PlaceSprite : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string spriteName;
        private PositionExpression targetX;
        private PositionExpression targetY;

        private int x;
        private int y;

        public PlaceSprite(EventQueue thisQueue, string spriteName, PositionExpression targetX, PositionExpression targetY) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.targetX = targetX;
            this.targetY = targetY;
        }

        public override void createEvent()
        {
            base.createEvent();

            Sprite sprite = thisQueue.GetSprite(spriteName);

            x = EvaluatePosition(targetX);
            y = EvaluatePosition(targetY);

            var gravi = sprite.GetAnimator<Gravity>();

            // Without a Gravity animator the event throws ArgumentException and the sprite is not
            // moved.
            if(gravi != null)
            {
                sprite.X = x;
                sprite.Y = y;
                gravi.CheckBottom(sprite);
                // Coarse 8-pixel steps down until collision[3] reports contact, then 1-pixel steps
                // up until it clears: if contact holds from Y 120 on, a start at 100 goes 108,
                // 116, 124, then back up to 119. Ground must exist below the start for this loop
                // to stop.
                while(!gravi.collision[3])
                {
                    sprite.Y += 8;
                    gravi.CheckBottom(sprite);
                }
                while(gravi.collision[3])
                {
                    sprite.Y -= 1;
                    gravi.CheckBottom(sprite);
                }
            }
            else
            {
                throw new ArgumentException("No gravity found");
            }

            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
