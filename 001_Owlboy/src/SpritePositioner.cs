/*
 * Holds pending transform values for a parent sprite: ApplyChanges sends the nullable X, Y, Angle,
 * Flip and Origin fields, nulls included, to BatchChange, while SetAll ignores them and calls
 * BatchChangeHeavy directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy;

public class SpritePositioner
{
    private Sprite parent;

    public int? X;
    public int? Y;
    public float? Angle;
    public SpriteEffects? Flip = null;
    public Vector2? Origin;

    public SpritePositioner(Sprite parent)
    {
        this.parent = parent;
    }

    public void SetAll(int x, int y, int dW, int dH, float angle, SpriteEffects flip, Vector2 origin)
    {
        parent.BatchChangeHeavy(x, y, dW, dH, angle, flip, origin);
    }

    public void ApplyChanges()
    {
        parent.BatchChange(X, Y, Angle, Flip, Origin);
    }
}
