/*
 * Emits coloured water-drop pixels while its sprite is in view. Each time the countdown runs out,
 * it picks a random defined rectangle and a random x along its top, creates a whitePixel sprite
 * tinted from a fixed palette, and attaches a WaterDropPixel that falls to that rectangle's
 * bottom. Cooldowns default to 30 plus a random extra of up to 30 and can be set from level
 * arguments.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class WaterDropSpawner : SpriteAnimator
    {
        public WaterDropSpawner(Level level, TextureSprite self) : base(level, self)
        {
            colorList = new List<Color>
            {
                new Color(79, 114, 153),
                new Color(102, 137, 176),
                new Color(121, 175, 219),
                new Color(160, 183, 216),
                new Color(117, 155, 198),
                new Color(60, 89, 119)
            };
            // Only this constructor sets UpdateOffscreen to false; the argument constructor leaves
            // it unchanged.
            self.UpdateOffscreen = false;
        }

        public WaterDropSpawner(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // args[0] is the minimum cooldown and args[1] the maximum, stored as a random extra:
            // "20" and "50" give 20 plus Randomize(30). With only args[0] given, the extra stays
            // at 30.
            if (args.Length >= 1 && !string.IsNullOrEmpty(args[0]))
            {
                minCooldown = int.Parse(args[0]);
                if (args.Length >= 2)
                {
                    randomAdditionalCooldown = int.Parse(args[1]) - minCooldown;
                }
            }

            colorList = new List<Color>
            {
                new Color(79, 114, 153),
                new Color(102, 137, 176),
                new Color(121, 175, 219),
                new Color(160, 183, 216),
                new Color(117, 155, 198),
                new Color(60, 89, 119)
            };
        }

        public override void Update(Sprite parent)
        {
            if (active && self.IsInsideView(level))
            {
                spawnTimer--;
                if (spawnTimer <= 0)
                {
                    // spawnTimer starts at zero, so the first visible update spawns immediately.
                    spawnTimer = minCooldown + Utility.Randomize(randomAdditionalCooldown);
                    var rect = self.definedRectangles[Utility.Randomize(self.definedRectangles.Count)];
                    var x = rect.Left + Utility.Randomize(rect.Width);
                    var y = rect.Top;
                    var textureSprite =
                        TextureSprite.CreateSprite(level, "whitePixel", 1, 1, x, y, self.Layer, true);
                    var colorIndex = Utility.Randomize(colorList.Count);
                    textureSprite.Tint = colorList[colorIndex];
                    textureSprite.AddAnimator(new WaterDropPixel(level, textureSprite, rect.Bottom));
                }
            }

            base.Update(parent);
        }

        private int minCooldown = 30;

        private int randomAdditionalCooldown = 30;

        private int spawnTimer;

        private List<Color> colorList;
    }
}
