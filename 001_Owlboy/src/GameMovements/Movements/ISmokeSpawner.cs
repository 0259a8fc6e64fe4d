using System;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A source of a smoke curtain that pirates can't see through: the area it covers, whether it
    /// is smoking now, an optional cut-off line (start, end) that bounds the curtain, the point the
    /// smoke comes out of and the direction the curtain spreads in.
    /// </summary>
    public interface ISmokeSpawner
    {
        Rectangle SmokeArea { get; }
        bool Smoking { get; }
        Tuple<Vector2, Vector2> CutOffVector { get; }
        Point SmokePoint { get; }
        Vector2 SmokeCurtainVector { get; }
    }
}
