/*
 * Emits lava pixels while its sprite is in view. When a countdown runs out it picks a random
 * defined rectangle and a random x along its top edge, builds a one-pixel lava sprite with a
 * random frame and scale, and hands it to a LavaDropPixel that falls until the rectangle's bottom.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class LavaDropSpawner : SpriteAnimator
    {
        public LavaDropSpawner(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = false;
        }

        public override void Update(Sprite parent)
        {
            if (active && self.IsInsideView(level))
            {
                // spawnTimer starts at zero, so the first visible update spawns at once; after
                // that the wait is 15 plus a random extra.
                spawnTimer--;
                if (spawnTimer <= 0)
                {
                    spawnTimer = 15 + Utility.Randomize(5);
                    var rect = self.definedRectangles[Utility.Randomize(self.definedRectangles.Count)];
                    var x = rect.Left + Utility.Randomize(rect.Width);
                    var y = rect.Top;
                    var radians = Geometry.Rad(270);
                    var speed = 0.5f + Utility.Randomize(0.5f);
                    // The particle starts 8 pixels from the top-edge point along the 270 degree
                    // direction, which is also the launch angle passed to LavaDropPixel.
                    var vector = new Vector2(x, y) + Geometry.ToVector(8f, radians);
                    var textureSprite =
                        TextureSprite.CreateSprite(level, "Levels\\Waterfalls\\_Lava\\lavaParticle_1x1_strip4",
                            1, 1, (int)vector.X, (int)vector.Y, self.Layer, true);
                    textureSprite.TexRenderer.SetSourceRectX(Utility.Randomize(4));
                    textureSprite.SetScale(1 + Utility.Randomize(2));
                    textureSprite.AddAnimator(new LavaDropPixel(level, textureSprite, speed, radians,
                        rect.Bottom));
                }
            }

            base.Update(parent);
        }

        private int spawnTimer;
    }
}
