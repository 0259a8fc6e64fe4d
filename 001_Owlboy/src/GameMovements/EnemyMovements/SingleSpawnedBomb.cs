/*
 * When content loads, places one bomb from a newly built BombCreator at this sprite's position and
 * layer, unless the sprite is already flagged for deletion.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SingleSpawnedBomb : SpriteAnimator
    {
        private readonly BombCreator creator;
        public SingleSpawnedBomb(Level level, TextureSprite self)
            : base(level, self)
        {
            creator = BombCreator.GetOrNew(level);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            if (!self.ShouldDelete())
            {
                var s = creator.PutSpriteOnLayer(self.X, self.Y, self.Layer);
            }
        }
    }
}
