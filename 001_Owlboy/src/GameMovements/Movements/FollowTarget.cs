/*
 * Locks a sprite to a target's precise position plus an offset each frame, mirroring the
 * horizontal offset when the target is flipped and optionally copying its alpha and angle.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FollowTarget : SpriteAnimator
    {
        public TextureSprite target;
        public int offsetX;
        public int offsetY;
        public int zOrder;
        public FollowTarget(SpriteHandler spriteHandler, TextureSprite self, TextureSprite target, int offsetX, int offsetY) :
            base(spriteHandler)
        {
            this.self = self;
            this.target = target;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        public FollowTarget(Level level, TextureSprite self, TextureSprite target, int offsetX, int offsetY, int zOrder = 0) : base(level, self)
        {
            this.target = target;
            this.offsetX = offsetX;
            this.offsetY = offsetY;

            this.zOrder = zOrder;
        }

        public bool FollowAlpha { get; set; }

        public bool FollowAngle { get; set; }

        public bool TargetFlipped { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // TargetFlipped inverts the mirroring: with offsetX 10, an unflipped target gives 10
            // and a flipped one -10, while with TargetFlipped set these become -10 and 10.
            var targetOffsetX = (!TargetFlipped) ? (target.IsFlipped) ? -offsetX : offsetX :
                                                   (target.IsFlipped) ? (+offsetX) : -offsetX;

            self.PreciseX = target.PreciseX + targetOffsetX;
            self.PreciseY = target.PreciseY + offsetY;

            // Reapplied every frame, so a zOrder set on the sprite elsewhere is overwritten; the
            // spriteHandler constructor leaves it 0.
            self.zOrder = zOrder;

            if (FollowAlpha)
                self.Alpha = target.Alpha;
            if (FollowAngle)
                self.angle = target.angle;
        }
    }
}
