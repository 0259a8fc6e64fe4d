/*
 * Fades a named layer's alpha down while the hero stands in one of the sprite's defined
 * rectangles, and back up to full when the hero leaves. The first rectangle entered is latched
 * until the hero leaves it, and its 1-based index is exposed as CurrentRectIndex. FadedOut is true
 * only on the frame the alpha reaches the target, which lets other code react once to a completed
 * fade.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LayerFadeMovement : SpriteAnimator
    {
        /// <summary>
        /// Alpha tracked as a float between targetAlpha and 255, moved 5 per frame.
        /// </summary>
        public float layerAlpha { get; private set; }

        /// <summary>
        /// Alpha held while the hero is inside; set by the targetAlpha argument, 64 by default.
        /// </summary>
        private float targetAlpha = 64f;
        private SpriteList layer;
        private Rectangle currentRect;
        private bool discovered;

        public LayerFadeMovement(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            layer = level.layerDictionary[args[0]];
            currentRect = Rectangle.Empty;
            layerAlpha = 255;

            self.UpdateOffscreen = true;

            // A layer with no tint is given white, so the alpha can be written through LayerTint.
            if (!layer.LayerTint.HasValue)
            {
                layer.LayerTint = Color.White;
            }

            targetAlpha = args.GetMaybe<float>("targetAlpha").OrElse(64f);
        }

        public bool FadedOut { get; private set; }
        /// <summary>
        /// 1-based index of the latched rectangle. It keeps its last value after the hero leaves,
        /// so read it together with FadedOut.
        /// </summary>
        public int CurrentRectIndex { get; private set; }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                var hero = level.hero;

                // Searches only while nothing is latched, taking the first overlapping rectangle
                // in list order.
                if (currentRect == Rectangle.Empty)
                {
                    for (int i = 0; i < self.definedRectangles.Count; i++)
                    {
                        var rectangle = self.definedRectangles[i];
                        if (hero.collisionRect.Intersects(rectangle))
                        {
                            currentRect = rectangle;
                            CurrentRectIndex = i + 1;
                            break;
                        }
                    }
                }
                else
                {
                    if (!hero.collisionRect.Intersects(currentRect))
                    {
                        currentRect = Rectangle.Empty;
                    }
                }

                // Reset every frame so FadedOut marks only the frame the fade completes. From 255
                // at 5 per frame with target 64, that is the 39th frame, when 65 steps down to 64.
                FadedOut = false;
                if (currentRect != Rectangle.Empty)
                {
                    if (layerAlpha > targetAlpha && layer.LayerTint.HasValue)
                    {
                        layerAlpha = Utility.StepTowards(layerAlpha, 5, targetAlpha);
                        if (layerAlpha <= targetAlpha)
                        {
                            FadedOut = true;
                            layerAlpha = targetAlpha;
                        }

                        var layerColor = layer.LayerTint.Value;
                        // Only the alpha changes; the RGB of the existing tint is kept.
                        layer.LayerTint = new Color(layerColor.R, layerColor.G, layerColor.B, (byte)layerAlpha);
                    }
                }
                else if (layerAlpha < 255 && layer.LayerTint.HasValue)
                {
                    // Fading back up happens on every frame without a latched rectangle, including
                    // the frame the hero leaves.
                    layerAlpha = Utility.StepTowards(layerAlpha, 5, 255);

                    var layerColor = layer.LayerTint.Value;
                    layer.LayerTint = new Color(layerColor.R, layerColor.G, layerColor.B, (byte)layerAlpha);
                }
            }

            base.Update(parent);
        }
    }
}
