/*
 * Drops a proximity bomb from the level's creator at a caller-chosen x, at this sprite's height
 * and layer, with a random angle. The bomb is marked shot with its parachute disabled, so
 * ProximityBomb.Update takes its shot branch instead of floating down.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FakeBombChucker : SpriteAnimator
    {
        private readonly ProximityBombCreator bombCreator;

        public FakeBombChucker(Level level, TextureSprite self) : base(level, self)
        {
            bombCreator = ProximityBombCreator.GetOrNew(level);
        }

        public void Chuck(int x)
        {
            var bomb = bombCreator.PutSpriteOnLayer(x, self.Y, self.Layer);
            // When the creator yields no bomb, nothing is dropped.
            if (bomb.HasValue)
            {
                var item = bomb.Value;
                item.DontOpenParachute = true;
                item.shot = true;
                item.self.angle = (float)GamedevUtility.Rad.Random;
            }
        }
    }
}
