/*
 * Walks a sprite horizontally toward targetX by at most MoveSpeed per update, keeping the
 * fractional part of each step in the script context's CumulativeX. When a gravity component is
 * present, the side being moved toward is collision-checked before the step and, if it is clear,
 * again after it; a step that ends in collision is undone. While moving it sets the facing and
 * plays the walking animation. It completes on the first update that finds the sprite already at
 * targetX.
 */
using System;

public class MoveToX: ScriptInstruction
{
    private Owlboy.Level level;
    private int targetX;

    public MoveToX(int targetX)
    {
        this.targetX = targetX;
    }

    public override void Update(Owlboy.Sprite parent)
    {
        base.Update(parent);
        if (Completed) return;

        if (parent.X > targetX)
        {
            if (Context.Gravity != null)
            {
                level = Context.Gravity.level;
                level.col.CheckLeft(parent, Context.Gravity);
            }

            if (Context.Gravity != null && !Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.LEFT])
            {
                float origCumX = Context.CumulativeX;
                var origX = parent.X;

                // The step never exceeds the remaining distance and the carried fraction stays
                // below one, so the whole-pixel step cannot pass targetX: 3 pixels away, speed 2.5
                // and carry 0.6 give 3.1, which moves exactly 3.
                var move = Math.Min(Context.MoveSpeed, Math.Abs(parent.X - targetX));
                Context.CumulativeX += move;
                parent.X -= (int)Context.CumulativeX;
                Context.CumulativeX -= (int)Context.CumulativeX;


                level.col.CheckLeft(parent, Context.Gravity);

                if (Context.Gravity != null && Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.LEFT])
                {
                    // Restoring both the position and the carried fraction makes the blocked step
                    // have no effect at all.
                    Context.CumulativeX = origCumX;
                    parent.X = origX;
                }
            }
            else
            {
                // Reached with no gravity component, or when the sprite was already colliding on
                // this side before moving; the step is then taken without a check.
                var move = Math.Min(Context.MoveSpeed, Math.Abs(parent.X - targetX));
                Context.CumulativeX += move;
                parent.X -= (int)Context.CumulativeX;
                Context.CumulativeX -= (int)Context.CumulativeX;
            }

            if (Context.Directional)
            {
                parent.flipped = Context.Left;
            }

            if (Context.Animations != null)
            {
                Context.Animations.PlayWalkingAnimation();
            }
        }
        else if (parent.X < targetX)
        {
            if (Context.Gravity != null)
            {
                level = Context.Gravity.level;
                level.col.CheckRight(parent, Context.Gravity);
            }

            if (Context.Gravity != null && !Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.RIGHT])
            {
                float origCumX = Context.CumulativeX;
                var origX = parent.X;

                var move = Math.Min(Context.MoveSpeed, Math.Abs(parent.X - targetX));
                Context.CumulativeX += move;
                parent.X += (int)Context.CumulativeX;
                Context.CumulativeX -= (int)Context.CumulativeX;


                level.col.CheckRight(parent, Context.Gravity);

                if (Context.Gravity != null && Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.RIGHT])
                {
                    Context.CumulativeX = origCumX;
                    parent.X = origX;
                }
            }
            else
            {
                var move = Math.Min(Context.MoveSpeed, Math.Abs(parent.X - targetX));
                Context.CumulativeX += move;
                parent.X += (int)Context.CumulativeX;
                Context.CumulativeX -= (int)Context.CumulativeX;
            }

            if (Context.Directional)
            {
                parent.flipped = Context.Right;
            }

            if (Context.Animations != null)
            {
                Context.Animations.PlayWalkingAnimation();
            }
        }
        else
        {
            Completed = true;
        }
    }
}
