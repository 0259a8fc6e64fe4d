/*
 * Each update offsets the sprite by the camera's base position minus its current position. With
 * cam.x three past BaseX, offsetX becomes -3.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ExtraShake : SpriteAnimator
    {
        public ExtraShake(Level level, TextureSprite self) : base(level, self)

        { }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            self.offsetX = (int)(level.cam.BaseX-level.cam.x);
            self.offsetY = (int)(level.cam.BaseY-level.cam.y);
        }
    }
}
