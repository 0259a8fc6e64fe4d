/*
 * Adds a glint to a crystal spike backdrop. The constructor creates one shimmer sprite and places
 * it at one of three fixed offsets, chosen at random, for each recognised texture; for any other
 * texture the shimmer is destroyed. Each frame, Update fades the glint in as the camera's
 * parallax-adjusted x approaches it and out as the camera moves away, adds a slight sine flicker,
 * and tilts the glint with camera position.
 */
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using System;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class CrystalShimmer: SpriteAnimator
    {
        const string Type1 = @"levels\dungeon2\_lava\forespikes_237x231";
        const string Type2 = @"levels\dungeon2\_lava\forespikes_290x127";
        const string Type3 = @"levels\dungeon2\_lava\forespikesflipped_237x213";

        TextureSprite shimmer;
        TextureSprite hero;

        float sinStep;
        float alpha;

        public CrystalShimmer(Level level, TextureSprite self): base(level, self)
        {
            sinStep = 0;
            alpha = 0;
            hero = level.hero;
            shimmer = TextureSprite.CreateSprite(level, @"levels\dungeon2\_lava\shimmy", 135, 67, 0, 0, self.Layer);
            shimmer.setOriginMiddle();
            shimmer.Alpha = 0;

            // Random 0, 1 or 2, used by the inner switches.
            var type = GameInfo.random.Next(3);
            // The texture name is lowercased so it matches the lowercase constants regardless of
            // how it is stored.
            switch (self.TexRenderer.textureName[0].ToLowerInvariant())
            {
                case Type1:
                    switch(type)
                    {
                        case 0:
                            PositionShimmer(13, 158);
                            break;
                        case 1:
                            PositionShimmer(70, 119);
                            break;
                        case 2:
                            PositionShimmer(149, 12);
                            break;
                    }
                    break;
                case Type2:
                    switch(type)
                    {
                        case 0:
                            PositionShimmer(53, 20);
                            break;
                        case 1:
                            PositionShimmer(184, 40);
                            break;
                        case 2:
                            PositionShimmer(249, 19);
                            break;
                    }
                    break;
                case Type3:
                    switch (type)
                    {
                        case 0:
                            PositionShimmer(90, 10);
                            break;
                        case 1:
                            PositionShimmer(165, 19);
                            break;
                        case 2:
                            PositionShimmer(216, 147);
                            break;
                    }
                    break;
                // The shimmer is destroyed when the texture is none of the three spike textures.
                default:
                    shimmer.destroy();
                    break;
            }

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            // Camera x is scaled by the layer's scroll coefficient, so the distance is measured in
            // this layer's parallax space.
            var camX = (int)(level.cam.x * self.Layer.scrollingCoeff.X);
            var distanceToCenter = Geometry.Distance(shimmer.X, camX);
            var distanceCoeff = distanceToCenter / 100;
            // Example: 30 pixels from camX with sin 0.5 gives 0.05 - 0.3 + 0.7 = 0.45. At 80
            // pixels or more the sum is at most 0, so the glint clamps to invisible.
            alpha = Utility.Abs((float)Math.Sin(sinStep) * 0.1f) - distanceCoeff;
            alpha += 0.7f;
            alpha = Utility.Clamp(alpha, 0, 1f);
            // Moves at most 0.1 per frame toward the target, smoothing the flicker.
            shimmer.Alpha = Utility.StepTowards(shimmer.Alpha, 0.1f, alpha);
            // Rotation follows the camera, turning one radian per 100 pixels of camera x.
            shimmer.angle = (level.cam.x / 100);
            sinStep += 0.3f;
        }

        /// <summary>
        /// Offsets are relative to the spike sprite's own position.
        /// </summary>
        private void PositionShimmer(int x, int y)
        {
            shimmer.SetPosition(self.X + x, self.Y + y);
        }
    }
}
