/*
 * Draws star sprites that start invisible, each tinted by a shader with a random color. The
 * manager collects the stars from the level's interactive animators. It fades them in while the
 * hero is inside its first defined rectangle and fades them out otherwise, switching shader use on
 * and off with them. While a star is above 0.1 alpha, it rerolls its color and animation speed
 * each time its animation returns from frame 1 to frame 0.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class NoctaeStar : SpriteAnimator
    {
        int frame;
        LightweightAnimator anim;

        BlendColorShader shader;
        public NoctaeStar(Level level, TextureSprite self) : base(level, self)
        {
            self.Alpha = 0f;
            self.zOrder = 100000;
            // Registers with the level's interactors; NoctaeStarManager gathers stars through
            // level.GetInteractiveAnimators.
            level.AddToInteractors(this);

            var col = Color.Green;
            // Later checks overwrite earlier ones: 0–24 gives green, 25–49 blue, 50–74 yellow, and
            // 75 or more red. A roll of 60, for example, becomes blue and then yellow.
            int randCol = Utility.Randomize(100);
            if (randCol >= 25) col = Color.Blue;
            if (randCol >= 50) col = Color.Yellow;
            if (randCol >= 75) col = Color.Red;
            shader = new BlendColorShader(_spriteHandler, col, 0.15f);
            self.Shader = shader;
            self.Shader.LoadEffect();
        }

        public override void Update(Sprite parent)
        {
            if (self.Alpha > 0.1f)
            {
                // The frame field records that frame 1 was seen, so the reroll happens once per
                // wrap back to frame 0.
                if (anim.CurrentFrame == 0 && frame == 1)
                {
                    var col = Color.Green;
                    int randCol = Utility.Randomize(100);
                    if (randCol >= 25) col = Color.Blue;
                    if (randCol >= 50) col = Color.Yellow;
                    if (randCol >= 75) col = Color.Red;
                    shader.Color = col;
                    frame = 0;
                    anim.Speed = 0.16f + Utility.Randomize(0.04f);
                }
                if (anim.CurrentFrame == 1)
                {
                    frame = 1;
                }
            }
            base.Update(parent);
        }

        public override void LoadAdditionalContent()
        {
            // anim is set only when the sprite has a LightweightAnimator, and Update reads it
            // whenever the star is visible.
            var sprAnim = self.TryGetAnimator<LightweightAnimator>();
            if(sprAnim.HasValue)
            {
                anim = sprAnim.Value;
                anim.Speed = 0.16f + Utility.Randomize(0.04f);
            }
            base.LoadAdditionalContent();
        }
    }

    public class NoctaeStarManager : SpriteAnimator
    {
        List<NoctaeStar> stars;
        float alpha;
        public NoctaeStarManager(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            stars = level.GetInteractiveAnimators<NoctaeStar>();
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // Fading in takes 0.005 per tick (200 ticks), and fading out takes 0.002 per tick (500
            // ticks).
            if (level.hero.Intersects(self.definedRectangles[0]))
            {
                self.UpdateOffscreen = true;
                if (alpha < 1)
                {
                    alpha = Utility.StepTowards(alpha, 0.005f, 1f);
                    foreach (NoctaeStar star in stars)
                    {
                        star.self.Alpha = alpha;
                        star.self.UseEffect = true;
                    }
                }
            }
            else if (alpha > 0)
            {
                alpha = Utility.StepTowards(alpha, 0.002f, 0f);
                foreach (NoctaeStar star in stars)
                {
                    star.self.Alpha = alpha;
                }
                if(alpha <= 0f)
                {
                    // The shader and offscreen updating are switched off only once the stars are
                    // fully faded.
                    self.UpdateOffscreen = false;
                    foreach(var star in stars)
                    {
                        star.self.UseEffect = false;
                    }
                }
            }
            base.Update(parent);
        }
    }
}
