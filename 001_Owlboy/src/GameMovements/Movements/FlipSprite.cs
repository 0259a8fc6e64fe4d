/*
 * Turns its parent to face its direction of travel: unflipped when X grew since the last position,
 * flipped when it shrank, and unchanged when it did not move.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FlipSprite : SpriteAnimator
    {

        public FlipSprite(SpriteHandler sprites)
            : base(sprites)
        {
            active = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // When EarlierX equals X neither branch runs, so a sprite at rest keeps its last
                // facing.
                if (parent.EarlierX < parent.X)
                {
                    parent.flipped = SpriteEffects.None;
                }
                else if (parent.EarlierX > parent.X)
                {
                    parent.flipped = SpriteEffects.FlipHorizontally;
                }
            }
        }
    }
}
