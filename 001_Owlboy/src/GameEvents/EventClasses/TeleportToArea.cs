/*
 * Keeps a named sprite inside a rectangular area. The four area expressions are evaluated as the
 * left, top, right and bottom edges. If the sprite's collision rectangle is not wholly inside, the
 * hero's CallGunnerMovement switches to that sprite and teleports it to the evaluated target. The
 * event completes in createEvent either way.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.PlayerMovements;
    using System;

    public class TeleportToArea : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        private string spriteName;

        PositionExpression areaX;
        PositionExpression areaY;
        PositionExpression right;
        PositionExpression bottom;
        PositionExpression targetX;
        PositionExpression targetY;

        public TeleportToArea(EventQueue thisQueue, string spriteName,
            PositionExpression areaX, PositionExpression areaY, PositionExpression right, PositionExpression bottom,
            PositionExpression targetX, PositionExpression targetY) : base(thisQueue)
        {
            this.spriteName = spriteName;

            this.areaX = areaX;
            this.areaY = areaY;
            this.right = right;
            this.bottom = bottom;
            this.targetX = targetX;
            this.targetY = targetY;
        }

        public override void createEvent()
        {
            // Get hero sprite to get its animator to interact with
            // Then interact with animator directly (bypassing room system)
            base.createEvent();
            Sprite hero = thisQueue.GetSprite("hero");
            Sprite gunner = thisQueue.GetSprite(spriteName);

            int x1 = EvaluatePosition(areaX);
            int y1 = EvaluatePosition(areaY);
            int x2 = EvaluatePosition(right);
            int y2 = EvaluatePosition(bottom);
            // Size comes from the edge differences: for example, left 100 and right 300 give a
            // width of 200, so right and bottom must not be less than left and top.
            Rectangle area = new Rectangle(x1, y1, x2-x1, y2-y1);

            // Contains needs the whole collision rectangle inside, so a sprite that straddles an
            // edge is teleported too.
            if (!area.Contains(gunner.collisionRect))
            {
                CallGunnerMovement sa = hero.GetAnimator<CallGunnerMovement>();
                int newX = EvaluatePosition(targetX);
                int newY = EvaluatePosition(targetY);
                // Selects this sprite by its spriteID before Teleport is called; the target
                // expressions are evaluated only when a teleport happens.
                sa.ChangeGunner(gunner.spriteID);
                sa.Teleport(newX, newY);
            }
            onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
