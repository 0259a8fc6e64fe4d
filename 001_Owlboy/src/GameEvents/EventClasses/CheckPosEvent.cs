/*
 * Holds the event queue until a named sprite sits exactly at a target position. createEvent
 * evaluates the two position expressions once and caches the sprite; update compares each frame
 * and finishes when they match.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses
{
    public class CheckPosEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        protected string spriteName;
        PositionExpression x;
        PositionExpression y;
        Vector2 pos;
        TextureSprite sprTarget;

        public CheckPosEvent(EventQueue thisQueue, string spriteName, PositionExpression x, PositionExpression y) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.x = x;
            this.y = y;
        }

        public override void createEvent()
        {
            base.createEvent();

            sprTarget = thisQueue.GetSprite(spriteName) as TextureSprite;

            var offsetX = EvaluatePosition(x);
            var offsetY = EvaluatePosition(y);

            pos = new Vector2(offsetX, offsetY);
        }

        public override void update(GameTime gameTime)
        {
            // The comparison is exact vector equality, so a sprite resting at 100.5 never matches
            // a target of 100; movements must land on the value precisely.
            if (Utility.AsVector2(sprTarget.Position) == pos)
            {
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
            base.update(gameTime);
        }
    }
}
