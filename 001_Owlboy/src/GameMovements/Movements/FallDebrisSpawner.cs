/*
 * Runs a scripted slow-motion sequence and scatters metal debris sprites that take their frame
 * rate from it. The constructor reads three defined rectangles from the sprite: the spawn area,
 * the slow zone, and a horizontal range whose left and right edges go to every particle. Each
 * particle gets a SlowmoParticle animator whose FPS provider is this spawner. Update drives FPS:
 * first a timed ramp from 10 to 60 over a 0-to-1 progress value, then, when SlowAreas is on, a
 * per-frame approach to 10 while the hero is in the slow zone and to 60 outside it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class FallDebrisSpawner : SpriteAnimator, IFPSProvider
    {
        /// <summary>
        /// insideRect is the debris spawn area and slowRect the zone that pulls FPS down once the
        /// opening ramp has finished.
        /// </summary>
        Rectangle insideRect, slowRect;
        /// <summary>
        /// Progress through the opening FPS ramp, clamped to 0..1 after each step.
        /// </summary>
        float sinStep;
        /// <summary>
        /// Set once the ramp passes 1; from then on Update leaves the ramp and only reacts to the
        /// slow zone.
        /// </summary>
        bool useRects;
        /// <summary>
        /// Horizontal bounds taken from the third defined rectangle and passed unchanged to every
        /// particle.
        /// </summary>
        int min, max;
        
        public FallDebrisSpawner(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            // Defaults to 60 particles when the argument is missing.
            int numParticles = args.GetMaybe<int>("numParticles").OrElse(60);
            bool startImmediately = args.GetMaybe<bool>("startImmediately").OrElse(false);
            if (startImmediately)
            {
                StartSlowdown();
            }
            // The sprite must define at least three rectangles, or these indexers fail.
            insideRect = self.definedRectangles[0];
            slowRect = self.definedRectangles[1];
            min = self.definedRectangles[2].X;
            max = self.definedRectangles[2].Right;
            CreateParticles(numParticles);
        }

        private void CreateParticles(int count)
        {
            for (int i = 0; i < count; i++)
            {
                int type = 1 + Utility.Randomize(3);
                string texture = "Destructables\\Debris\\Metal\\" + type;
                TextureSprite sprite = new TextureSprite(_spriteHandler, texture, 13, 17);
                sprite.LoadTexture();
                sprite.setOriginMiddle();
                Vector2 center = insideRect.Center.AsVector2();
                // The offset's length is random up to half the area width, and halving Y below
                // squashes the scatter into an ellipse half as tall as it is wide. For example, a
                // 100-wide area gives up to 50 pixels sideways and up to 25 vertically.
                int radius = Utility.Randomize(insideRect.Width / 2);
                Vector2 offset = Geometry.ToVector(radius, Rad.Random);
                offset.Y /= 2;
                Vector2 pos = center + offset;
                sprite.SetPosition(pos);
                SlowmoParticle slowmo = new SlowmoParticle(level, sprite, min, max);
                // The particle reads this spawner as its FPS provider.
                slowmo.IFPSProvider = this;
                sprite.AddAnimator(slowmo);
                sprite.Layer = this.self.Layer;
            }
        }

        public void StartSlowdown()
        {
            // Resetting progress restarts the 10-to-60 ramp from its beginning.
            sinStep = 0;
            active = true;
        }

        public float FPS
        {
            get;
            private set;
        }
        public bool SlowAreas
        {
            get;
            set;
        }
        public override void Update(Sprite parent)
        {
            if (!active)
                return;
            if (!useRects)
            {
                // The step size is itself tweened between 1/200 and 0.007 by the current progress,
                // so the ramp's speed changes as it runs.
                float step = Tween.ByFunction(1f / 200, 0.007f, sinStep, Tween.Dip);
                sinStep += step;
                if (sinStep > 1)
                {
                    useRects = true;
                }
                sinStep = sinStep.Clamp(0, 1);
                float fps = Tween.ByFunction(10, 60, sinStep, Tween.Dip);
                FPS = fps;
            }
            else
            {
                if (SlowAreas)
                {
                    if (level.hero.collisionRect.Intersects(slowRect))
                    {
                        // The first argument is the per-frame step and the second is the target.
                        // Starting from 60 inside the slow zone, FPS goes 55, 50 and so on,
                        // reaching 10 after ten frames.
                        FPS = FPS.StepTowards(5, 10);
                    }
                    else
                    {
                        FPS = FPS.StepTowards(5, 60);
                    }
                }
            }
        }
    }
}
