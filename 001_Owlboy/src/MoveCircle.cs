/*
 * Moves a sprite around a circle centred on (x, y), advancing the angle by radPerStep radians each
 * update and placing the sprite at the truncated point on the circle. It completes only when
 * EndAngle is set and the running angle lands within Epsilon of it.
 */
using System;
using Microsoft.Xna.Framework;
using GamedevUtility;

public class MoveCircle: ScriptInstruction
{
    private int x;
    private int y;
    private int radius;
    private float radPerStep;
    private float startAngle;
    private float circleMovementAngle;

    public float? EndAngle;

    public MoveCircle(int x, int y, int radius, float radPerStep, float startAngle)
    {
        this.x = x;
        this.y = y;
        this.radPerStep = radPerStep;
        this.startAngle = startAngle;
        this.radius = radius;
    }


    public override void OnCreate(Owlboy.Sprite parent)
    {
        base.OnCreate(parent);
        circleMovementAngle = startAngle;
    }

    public override void Update(Owlboy.Sprite parent)
    {
        base.Update(parent);

        if (Completed)
        {
            return;
        }

        circleMovementAngle += radPerStep;

        parent.X = (int)(x + Math.Cos(circleMovementAngle) * radius);
        parent.Y = (int)(y + Math.Sin(circleMovementAngle) * radius);

        // The angle is never wrapped, so EndAngle is matched against the running total: start 0,
        // step 0.5 and end 1.0 finish on the second update.
        if (EndAngle != null)
        {
            if (EndAngle - ScriptContext.Epsilon < circleMovementAngle)
            {
                if (circleMovementAngle < EndAngle + ScriptContext.Epsilon)
                {
                    Completed = true;
                }
            }
        }
    }
}
