/*
 * Moves a sprite through a list of points in straight segments, spending up to MoveSpeed of
 * distance per update. A float position is kept alongside the sprite's own, so fractional steps
 * add up. Reaching a point early lets the leftover distance carry on toward the next point in the
 * same update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;

public class MoveBezier: ScriptInstruction
{

    private int currentPoint;
    private List<Point> points;

    private float remainingSpeedThisStep;

    private Vector2 pos;

    public MoveBezier(List<Point> points)
    {
        this.points = points;
    }

    public override void OnCreate(Owlboy.Sprite parent)
    {
        base.OnCreate(parent);

        pos = parent.Position.AsVector2();
    }

    public override void Update(Owlboy.Sprite parent)
    {
        base.Update(parent);
        if (Completed) return;

        MoveAlongPath(parent);
    }

    private void MoveAlongPath(Owlboy.Sprite parent)
    {
        if (remainingSpeedThisStep <= 0f)
        {
            remainingSpeedThisStep = Context.MoveSpeed;
        }

        // Wraps to the first point when the instruction runs again after finishing the list.
        if(currentPoint >= points.Count)
        {
            currentPoint = 0;
        }

        var point = points[currentPoint];

        var distance = Geometry.PointDistance(parent.X, parent.Y, point.X, point.Y);

        if(distance > remainingSpeedThisStep)
        {
            var direction = Geometry.PointDirection(parent.X, parent.Y, point.X, point.Y);
            var moveAmount = Geometry.ToVector(Context.MoveSpeed, direction);
            pos += moveAmount;
            parent.SetPosition(pos);
            remainingSpeedThisStep = 0;
        }
        else
        {
            // Example: a budget of 3 with the point 2 away snaps onto it, leaves 1 of budget and
            // recurses toward the next point.
            parent.SetPosition(point);
            pos = new Vector2(point.X, point.Y);
            remainingSpeedThisStep -= distance;

            currentPoint++;

            if (currentPoint < points.Count)
            {
                MoveAlongPath(parent);
            }
            else
            {
                Completed = true;
            }
        }
    }
}
