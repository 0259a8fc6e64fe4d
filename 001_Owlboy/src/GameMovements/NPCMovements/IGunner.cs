using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// A companion that the hero carries and fires with (Level.CurrentGunnerMove).
    /// </summary>
    public interface IGunner
    {
        /// <summary>
        /// An enemy touched the gunner; returns whether it counted as a hit.
        /// </summary>
        bool EnemyCollisionAction(string action, TextureSprite other);

        /// <summary>
        /// The bullets fired in the current frame.
        /// </summary>
        IEnumerable<Sprite> JustFiredBullets { get; }
    }
}
