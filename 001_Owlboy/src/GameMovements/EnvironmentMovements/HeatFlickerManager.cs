/*
 * While active, drives the game frame's screen fade with a red back-buffer colour. The flicker's
 * level rises while the hero's hitbox touches any defined rectangle and falls once the hero leaves
 * them all.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class HeatFlickerManager : SpriteAnimator
    {
        Rectangle[] rects;
        float currentLightLevel;
        float baseLightLevel;
        float maxVariance;
        Color tint;

        public HeatFlickerManager(Level level, TextureSprite self) : base(level, self)
        {
            rects = self.definedRectangles.ToArray();
            baseLightLevel = 0.1f;
            maxVariance = 0.1f;
            tint = Color.Red;
            active = false;
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            var heroIsPresent = false;
            foreach (var rect in rects)
            {
                heroIsPresent |= rect.Intersects(level.hero.collisionRect);
            }

            // Moves toward 0.1 or -0.1 by 0.02 per frame, so going from one extreme to the other
            // takes 10 frames.
            currentLightLevel = Utility.StepTowards(currentLightLevel, 0.02f, heroIsPresent ? baseLightLevel : -0.1f);

            // Example: level 0.1 plus a random 0.05 gives (int)(255 * 0.15) = 38. Outside the
            // rectangles, a settled level of -0.1 keeps the result at or below 0, and it is
            // clamped to 0.
            var lightPercentage = (int)(0xFF * (currentLightLevel + Utility.Randomize(maxVariance)));
            lightPercentage = Math.Max(lightPercentage, 0);

            // Written every frame while active; this class never resets these values when it
            // stops.
            level.MainGameFrame.BackBufferColor = tint;
            level.MainGameFrame.ScreenFade = lightPercentage;
        }
    }
}
