/*
 * Moves a sprite in a straight line toward a fixed target, on a heading worked out once when the
 * instruction starts. Each update turns MoveSpeed and that heading into a per-axis step. Each axis
 * moves in whole pixels while the script context carries the fractional remainder, and a step that
 * passes the target is clamped onto it. A step is undone when the gravity component reports a
 * collision. The instruction completes once both axes have arrived.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy;

public class DiagonalMovement : ScriptInstruction
{
    private Level level;

    private int targetX;
    private int targetY;
    private bool reachedX;
    private bool reachedY;

    private float directionalMovementAngle;

    public DiagonalMovement(int targetX, int targetY)
    {
        this.targetX = targetX;
        this.targetY = targetY;
    }

    public override void OnCreate(Sprite parent)
    {
        base.OnCreate(parent);
        // The heading is computed only here, so later updates keep the direction from the start
        // position even if the sprite is pushed off the line.
        directionalMovementAngle = Geometry.PointDirection(parent.X, parent.Y, targetX, targetY);
    }

    public override void Update(Sprite parent)
    {
        base.Update(parent);
        var move = new Vector2(0, 0);
        Geometry.MoveInDirection(ref move, Context.MoveSpeed, directionalMovementAngle);

        if (!reachedX && targetX != parent.X)
        {
            var origCumX = Context.CumulativeX;
            var origX = parent.X;

            // Only whole pixels move and the fraction stays in CumulativeX: a step of 0.4 gives
            // 0.4, 0.8, then 1.2, so the sprite moves 1 pixel on the third update and keeps 0.2.
            // The int cast truncates toward zero, so negative steps work the same way.
            Context.CumulativeX += move.X;
            parent.X += (int)Context.CumulativeX;
            Context.CumulativeX -= (int)Context.CumulativeX;

            // Pulls the sprite back onto targetX if the whole-pixel step passed it in the
            // direction of travel.
            if (move.X > 0)
            {
                if (parent.X > targetX)
                {
                    parent.X = targetX;
                }
            }
            else if (move.X < 0)
            {
                if (parent.X < targetX)
                {
                    parent.X = targetX;
                }
            }

            if (Context.Gravity != null)
            {
                level = Context.Gravity.level;
                level.col.CheckRight(parent, Context.Gravity);

                if (Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.RIGHT])
                {
                    // Restoring the accumulator as well keeps the undone step from leaking into
                    // the next update's fraction.
                    Context.CumulativeX = origCumX;
                    parent.X = origX;
                }
            }
        }
        else
        {
            reachedX = true;
        }

        if (!reachedY && targetY != parent.Y)
        {
            var origCumY = Context.CumulativeY;
            var origY = parent.Y;

            Context.CumulativeY += move.Y;
            parent.Y += (int)Context.CumulativeY;
            Context.CumulativeY -= (int)Context.CumulativeY;

            if (move.Y > 0)
            {
                if (parent.Y > targetY)
                {
                    parent.Y = targetY;
                }
            }
            else if (move.Y < 0)
            {
                if (parent.Y < targetY)
                {
                    parent.Y = targetY;
                }
            }

            if (Context.Gravity != null)
            {
                if (Context.Gravity != null && Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.DOWN])
                {
                    parent.Y = origY;
                    Context.CumulativeY = origCumY;
                }
            }
        }
        else
        {
            reachedY = true;
        }

        if (targetX == parent.X || reachedX)
        {
            if (targetY == parent.Y || reachedY)
            {
                Completed = true;
            }
        }
    }
}
