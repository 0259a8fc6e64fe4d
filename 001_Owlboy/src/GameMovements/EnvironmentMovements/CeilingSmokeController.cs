/*
 * Reveals rows of ceiling smoke only where the camera is not looking. Each defined rectangle
 * becomes an area whose smoke sprites are built inactive. Once the controller is switched on, each
 * frame it marks every unspawned area outside the camera view as spawned, which activates that
 * area's sprites. The controller turns itself off when every area has spawned.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class CeilingSmokeController : SpriteAnimator
    {
        private SmokeArea[] smokeRects;

        public CeilingSmokeController(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
            var rects = self.definedRectangles;
            smokeRects = new SmokeArea[rects.Count];
            for (var i = 0; i < rects.Count; i++)
            {
                smokeRects[i] = new SmokeArea(level, rects[i], self.Layer);
            }
            // Does nothing until activated from elsewhere.
            active = false;
        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }

            var camRect = level.cam.ViewRect;

            // This is computed from each area's state before this frame's changes, so the
            // controller switches off one frame after the last area spawns.
            var allSpawned = true;
            foreach (var square in smokeRects)
            {
                if (!square.Spawned)
                {
                    allSpawned = false;
                    // Areas in view keep waiting; their sprites switch on only after the camera
                    // has moved away.
                    if (!square.Intersects(camRect))
                    {
                        square.Spawned = true;
                    }
                }
            }

            active = !allSpawned;
        }
    }

    public class SmokeArea
    {
        private const int Spacing = 80;

        private Rectangle rect;
        private bool spawned;
        private TextureSprite[] sprites;

        public SmokeArea(Level level, Rectangle rect, SpriteList layer)
        {
            this.rect = rect;
            // Integer division: a width of 250 gives 3 sprites at offsets 0, 80 and 160, and the
            // leftover width is dropped. A rectangle narrower than 80 gets no sprites.
            var numOfSprites = rect.Width / Spacing;
            sprites = new TextureSprite[numOfSprites];
            for (var i = 0; i < numOfSprites; i++)
            {
                var minx = rect.X;
                var x = minx + (i * Spacing);
                var s = TextureSprite.CreateSprite(level, @"Levels\DungeonPirate\sprCeilingSmoke_107x57", 107, 57, x, rect.Y - 20, layer);
                // Stays inactive until Spawned is set to true.
                s.Active = false;
                s.AddAnimator(new LightweightAnimator(level, s, 14, 0.09f + Utility.Randomize(0.04f), false, true)
                {
                    CurrentFrame = Utility.Randomize(14)
                });
                s.IsFlipped = GamedevUtility.Utility.Randomize(1f) < 0.5f;
                s.Alpha = 0.7f;
                // Flipped sprites are moved right by their 107-pixel width.
                if (s.IsFlipped)
                {
                    s.X += 107;
                }
                // zOrder follows the final X, so draw order runs left to right along the row.
                s.zOrder = s.X;
                sprites[i] = s;
            }
        }

        public bool Intersects(Rectangle rect)
        {
            return this.rect.Intersects(rect);
        }

        /// <summary>
        /// Setting this also sets Active on every sprite in the area.
        /// </summary>
        public bool Spawned {
            get { return spawned; }
            set
            {
                spawned = value;
                foreach (var sprite in sprites)
                {
                    sprite.Active = value;
                }
            }
        }
    }
}
