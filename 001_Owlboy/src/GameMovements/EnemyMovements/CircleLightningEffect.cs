/*
 * Plays a lightning burst as a flickering ring. Over 10 ticks it grows to full scale with a 150 px
 * radius, while darkening the screen with a tinted, jittering fade and spraying sparks around its
 * edge. When deathDelay runs out it flashes the screen white, shakes the camera and scatters 50
 * sparks. It then fades its own alpha over 20 ticks and destroys itself, so SetDeathDelay has to
 * come before that countdown ends.
 */
using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CircleLightningEffect : SpriteAnimator
    {
        int deathDelay;
        float radius;
        float radiusFactor;
        float alpha;
        
        readonly Pool<ReuseSprite> sparkPool;

        float currentLightLevel;
        float baseLightLevel;
        float maxVariance;

        Color tint;
            
        public CircleLightningEffect(Level level, TextureSprite self) : base(level, self)
        {
            deathDelay = 20;
            sparkPool = Pool.SharedSprites<SparkEffect>("sparks", level, 100,
                @"Effects\Sparks\sparkSheet_13x13", 13, 13);
            alpha = 1;
            self.SetScale(0);
            self.setOriginMiddle();
            self.UpdateOffscreen = true;
            baseLightLevel = 0.1f;
            maxVariance = 0.1f;
            tint = Color.LightBlue;
        }

        public void SetDeathDelay(int d)
        {
            deathDelay = d;
        }

        public override void Update(Sprite parent)
        {
            radiusFactor = Utility.StepTowards(radiusFactor, 0.1f, 1f);
            // Alternates each tick between invisible and the current alpha, which gives a flicker;
            // as alpha fades, the visible frames dim.
            if (self.Alpha <= 0)
            {
                self.Alpha = 1*alpha;
            }
            else
            {
                self.Alpha = 0;
            }

            if (deathDelay > 0)
            {
                // The light level rises 0.02 per tick up to 0.1, then random variance of up to 0.1
                // is added. For example, 0.1 + 0.05 gives (int)(0.15 × 255) = 38.
                currentLightLevel = Utility.StepTowards(currentLightLevel, 0.02f, baseLightLevel);
                var newFade = (int) ((currentLightLevel + Utility.Randomize(maxVariance)) * 255);
                // Keeps the fade value from going negative.
                newFade = Math.Max(newFade, 0);
                level.MainGameFrame.BackBufferColor = tint;
                level.MainGameFrame.ScreenFade = newFade;
                deathDelay--;
                if (deathDelay <= 0)
                {
                    AudioManager.PlaySound("", "impact", 4f);
                    level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.05f);
                    level.cam.SetWildShake(16, 0.25f, 3);
                    // Burst sparks land between the current radius and 150 px beyond it.
                    for (int i = 0; i < 50; i++)
                    {
                        var dir = Geometry.Rad(Utility.Randomize(360));
                        var dist = radius + Utility.Randomize(150f);
                        Vector2 pos = self.Pos + Geometry.ToVector(dist, dir);
                        sparkPool.PlaceParticle(pos, level.spriteLayer);
                    }
                }
            }
            else
            {
                // Runs only after the burst; losing 0.05 per tick empties alpha in 20 ticks.
                alpha -= 0.05f;
                if (alpha <= 0)
                {
                    self.destroy();
                }
            }

            float newScale = Tween.ByFunction(0, 1, radiusFactor, Tween.EaseOutSine);
            self.SetScale(newScale);
            radius = Tween.ByFunction(0, 150, radiusFactor, Tween.EaseOutSine);

            // Places two rim sparks per tick, up to 32 px inside the radius once the ring is fully
            // grown.
            for (int i = 0; i < 2; i++)
            {
                var dir = Geometry.Rad(Utility.Randomize(360));
                var dist = radius - Utility.Randomize(32f)*radiusFactor;
                Vector2 newPos = self.Pos + Geometry.ToVector(dist, dir);
                sparkPool.PlaceParticle(newPos, level.spriteLayer);
            }
        }
    }
}
