using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Something that moves with a velocity others can read, in pixels per update.
    /// </summary>
    public interface IVelocity
    {
        Vector2 Velocity { get; }
    }
}
