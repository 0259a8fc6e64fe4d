/*
 * Teleports a named sprite to two evaluated coordinates in one step and finishes immediately.
 */
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    public class MoveSprite : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        [EventDebuggerDisplay]
        private string spriteName;
        [EventDebuggerDisplay]
        private PositionExpression x;
        [EventDebuggerDisplay]
        private PositionExpression y;

        public MoveSprite(EventQueue thisQueue, string spriteName, PositionExpression x, PositionExpression y) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.x = x;
            this.y = y;
        }

        public override void createEvent()
        {
            base.createEvent();

            // The sprite comes from the owning queue by name; X and Y are each resolved through
            // EvaluatePosition before assignment.
            var target = thisQueue.GetSprite(spriteName);

            target.X = EvaluatePosition(this.x);
            target.Y = EvaluatePosition(this.y);

            // Every Gravity animator on the sprite, not just the first, has MaxHeight reset to the
            // new Y; other animators are untouched.
            foreach(var anim in target.SpriteAnimators)
            {
                if(anim is Gravity)
                {
                    (anim as Gravity).MaxHeight = target.Y;
                }
            }

            this.onFinish(this, new EventFinishedArgs());

            this.destroy();
        }
    }
}
