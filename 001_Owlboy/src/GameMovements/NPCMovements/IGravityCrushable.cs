using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// A sprite in Level.gravityCrushableSprites, crushed when a falling obstacle lands on it.
    /// </summary>
    public interface IGravityCrushable
    {
        TextureSprite self { get; }

        void CrushFromAbove(Gravity source);
    }
}
