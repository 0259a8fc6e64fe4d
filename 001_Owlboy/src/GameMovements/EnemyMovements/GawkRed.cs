/*
 * Gawk variant that only changes its stats with one SetStats call.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkRed : EnemyGawkMovement
    {
        public GawkRed(Level level, TextureSprite self) : base(level, self)
        {
            SetStats(13, 5.0f, 3, false, 0.1f);
        }
    }
}
