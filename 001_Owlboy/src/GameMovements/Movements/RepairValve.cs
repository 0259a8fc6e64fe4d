/*
 * A sprite animator with no behaviour of its own: Update only forwards to the base SpriteAnimator.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class RepairValve : SpriteAnimator
    {
        public RepairValve(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }
    }
}
