/*
 * Jumps the event queue to a label when a sprite is outside a rectangle or, with mustStand, when
 * level.col.CheckBottom fails for it. The rectangle's corner comes from two position expressions
 * evaluated when the event runs, with the given width and height. The check happens once, and the
 * event finishes immediately.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;

namespace Owlboy.GameEvents.EventClasses
{
    public class CheckSpriteLocation : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        protected string spriteName;
        PositionExpression x;
        PositionExpression y;
        int width;
        int height;
        protected Rectangle boundary;
        protected string label;
        bool mustStand;

        public CheckSpriteLocation(EventQueue thisQueue, string spriteName, PositionExpression x, PositionExpression y, int w, int h, string label, bool mustStand = false)
            : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.label = label;
            this.x = x;
            this.y = y;
            this.width = w;
            this.height = h;
            this.mustStand = mustStand;
        }

        public override void createEvent()
        {
            base.createEvent();

            var sprite = thisQueue.GetSprite(spriteName);
            

            var offsetX = EvaluatePosition(x);
            var offsetY = EvaluatePosition(y);

            boundary = new Rectangle(offsetX, offsetY, width, height);

            // A missing sprite counts as outside. XNA's Intersects needs real overlap: a boundary
            // at x 100 with width 50 ends at 150, so a collision rect starting at 150 does not
            // count.
            if (sprite == null || !sprite.collisionRect.Intersects(boundary))
            {
                thisQueue.JumpToLine(label);
            }
            if(mustStand && sprite != null)
            {
                var g = sprite.GetAnimator<Gravity>();
                // A sprite without a Gravity animator fails the standing test; both checks can
                // send the queue to the same label.
                if (g == null || !level.col.CheckBottom(sprite, g, null))
                {
                    thisQueue.JumpToLine(label);
                }
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
