/*
 * Moves a sprite vertically toward targetY by at most MoveSpeed per update, carrying the
 * fractional part of each step in the script context's CumulativeY. Upward steps are checked
 * against the level's top collision before and after moving, and are undone if they end blocked.
 * Downward steps read the gravity component's down flag as it stands. While moving it sets the
 * facing and plays the walking animation, and it completes once the sprite is at targetY.
 */
using System;

public class MoveToY: ScriptInstruction
{
    private Owlboy.Level level;
    private int targetY;

    public MoveToY(int targetY)
    {
        this.targetY = targetY;
    }

    public override void Update(Owlboy.Sprite parent)
    {
        base.Update(parent);
        if (Completed) return;

        if(parent.Y > targetY)
        {
            if (Context.Gravity != null)
            {
                level = Context.Gravity.level;
                level.col.CheckTop(parent, Context.Gravity);
            }

            if(Context.Gravity != null && !Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.UP])
            {
                float origCumY = Context.CumulativeY;
                var origY = parent.Y;
                // Clamped to the remaining distance, so with a carried fraction below one the
                // sprite stops exactly on targetY instead of passing it.
                var move = Math.Min(Context.MoveSpeed, Math.Abs(parent.Y - targetY));
                Context.CumulativeY += move;
                parent.Y -= (int)Context.CumulativeY;
                Context.CumulativeY -= (int)Context.CumulativeY;

                level.col.CheckTop(parent, Context.Gravity);

                if(Context.Gravity != null && Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.UP])
                {
                    Context.CumulativeY = origCumY;
                    parent.Y = origY;
                }
            }
            else
            {
                var move = Math.Min(Context.MoveSpeed, Math.Abs(parent.Y - targetY));
                Context.CumulativeY += move;
                parent.Y -= (int)Context.CumulativeY;
                Context.CumulativeY -= (int)Context.CumulativeY;
            }

            // Upward movement takes the Left facing and downward movement the Right one.
            if(Context.Directional)
            {
                parent.flipped = Context.Left;
            }

            if(Context.Animations != null)
            {
                Context.Animations.PlayWalkingAnimation();
            }
        } 
        else if(parent.Y < targetY)
        {
            // No collision check runs on this path, so the down flag holds whatever the last check
            // left in the gravity component.
            if(Context.Gravity != null && !Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.DOWN])
            {
                float origCumY = Context.CumulativeY;
                var origY = parent.Y;
                var move = Math.Min(Context.MoveSpeed, Math.Abs(parent.Y - targetY));
                Context.CumulativeY += move;
                parent.Y += (int)Context.CumulativeY;
                Context.CumulativeY -= (int)Context.CumulativeY;

                if (Context.Gravity != null && Context.Gravity.collision[Owlboy.GameMovements.Movements.Gravity.DOWN])
                {
                    Context.CumulativeY = origCumY;
                    parent.Y = origY;
                }
            }
            else
            {
                var move = Math.Min(Context.MoveSpeed, Math.Abs(parent.Y - targetY));
                Context.CumulativeY += move;
                parent.Y += (int)Context.CumulativeY;
                Context.CumulativeY -= (int)Context.CumulativeY;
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
