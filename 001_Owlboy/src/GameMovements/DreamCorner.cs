/*
 * Pins a looping sprite to one corner of the level camera's view. The constructor sets the
 * corner's orientation once, using a horizontal flip, a vertical flip or a 180-degree turn. Each
 * Update then moves the sprite onto that corner's camera edges before the base animator runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements
{
    public class DreamCorner : SpriteAnimator
    {
        public enum Corner { TopLeft, TopRight, BotLeft, BotRight };

        DreamCorner.Corner corner;

        public DreamCorner(Level level, TextureSprite self, DreamCorner.Corner corner)
            : base(level, self)
        {
            // With a zero origin, the X and Y set in Update are the sprite's anchor point, and
            // each corner case below places that point against the camera edges.
            self.SetOrigin(0, 0);
            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(8, -1, 0, 0.18f);
            self.zOrder = 70000;
            self.UpdateOffscreen = true;
            this.corner = corner;

            switch (corner)
            {
                case Corner.TopLeft:
                    break;
                case Corner.TopRight:
                    self.IsFlipped = true;
                    break;
                case Corner.BotLeft:
                    self.flipped = SpriteEffects.FlipVertically;
                    break;
                case Corner.BotRight:
                    // The bottom-right corner is turned rather than flipped, so Update places it
                    // straight at the camera's right and bottom edges.
                    self.angle = Geometry.Rad(180);
                    break;
            }
        }

        public override void Update(Sprite parent)
        {
            switch (corner)
            {
                case Corner.TopLeft:
                    self.X = level.cam.Left();
                    self.Y = level.cam.Top();
                    break;
                case Corner.TopRight:
                    self.X = level.cam.Right();
                    self.Y = level.cam.Top();
                    break;
                case Corner.BotLeft:
                    self.X = level.cam.Left();
                    // Only the flipped bottom-left case subtracts the height, which puts the
                    // sprite's anchor one sprite height above the camera bottom.
                    self.Y = level.cam.Bottom() - this.self.Height;
                    break;
                case Corner.BotRight:
                    self.X = level.cam.Right();
                    self.Y = level.cam.Bottom();
                    break;
            }
            // The position is set before base.Update, so the animator works with this frame's
            // camera position rather than the previous one.
            base.Update(parent);
        }
    }
}
