/*
 * Draws a pulsing yellow glow, and optionally a burst of rising flare particles, around the sprite
 * it is attached to, while keeping that sprite at a target sprite's position. A custom renderer
 * replaces normal drawing. It draws the sprite three times at growing scales through a solid
 * yellow shader, then draws the flares, then draws the sprite once more, either tinted light
 * yellow or with its own shader. FlareUpWreath sets the glow size and starts a temporary swell
 * with particles and camera shake; Blip starts a short tint flash; TargetHeroBlend sets a slow
 * tint pulse. Update turns all of these into the values Draw reads.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using GamedevUtility;

using MathHelper = Microsoft.Xna.Framework.MathHelper;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using System;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    class Wreath : SpriteAnimator
    {
        /// <summary>
        /// Pooled particle that rises, loses 10% of its velocity per update, and shrinks to nothing
        /// once 20 updates have passed.
        /// </summary>
        private class Flare : Movements.Particle
        {
            private readonly Pool<Flare> flares;
            private float scale;
            private int fadeDelay;
            private readonly float baseScale;

            public Flare(Level level, TextureSprite self, Pool<Flare> flares) : base(level, self)
            {
                this.flares = flares;
                baseScale = 0.5f;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // Y velocity drops 0.2 and the whole velocity is then damped by 0.9. Upward speed
                // therefore settles where v = 0.9(v - 0.2), at 1.8 units per update.
                velocity.Y -= 0.2f;
                velocity *= 0.9f; 
                UpdatePos();

                fadeDelay--;
                if (fadeDelay <= 0)
                {
                    // scale falls 0.05 per update once fadeDelay runs out, so a flare lives about
                    // 40 updates before it is destroyed.
                    scale = scale.StepTowards(0.05f, 0f);
                    if (scale <= 0) self.destroy();
                }
                self.SetScale(scale * baseScale);
                // The drawn height is 0.6 of the scaled height, which flattens the flare. The
                // angle follows its velocity, so the flare streaks along its motion.
                self.SetDestinationRectHeight((int)(self.Height * scale * baseScale * 0.6f));
                self.angle = Geometry.GetAngle(Velocity);
            }

            public override void Place()
            {
                base.Place();
                scale = 1f;
                fadeDelay = 20;
            }

            public override void Requeue()
            {
                flares.Requeue(this);
            }
        }

        private readonly Pool<Flare> flares;
        private readonly SpriteList flareList;
        private readonly TextureSprite target;
        private readonly SpriteShader relicGlowShader;
        private readonly BlendColorShader heroBlend;

        private float sinstep;
        private float currentExtraSize;
        private float extraSize;
        private float extraSizeRatio;

        private float blendRatio;
        private float blendAlpha;

        private float blipBlendAlpha;
        private float blipRatio;
        private float blipSpeed;

        private int spawnFlareDelay;
        private bool spawnParticles;

        /// <summary>
        /// Size eases toward TargetSize and sets each glow pass's scale step. TargetHeroBlend is
        /// the strength of the slow tint pulse.
        /// </summary>
        public float Size;
        public float TargetSize;
        public float TargetHeroBlend;

        public Wreath(Level level, TextureSprite self, TextureSprite target) : base(level, self)
        {
            this.target = target;
            // The renderer sends all drawing of this sprite through Draw.
            var renderer = new GenericRenderer(self, Draw);
            self.SpriteRenderer = renderer;

            relicGlowShader = new FullColorShader(_spriteHandler, "solidColor", Color.Yellow);
            relicGlowShader.LoadEffect();

            Color heroBlendColor = Color.FromNonPremultiplied(255, 255, 128, 255);
            heroBlend = new BlendColorShader(_spriteHandler, heroBlendColor, 0f);
            heroBlend.LoadEffect();
            blipRatio = 1f;


            flares = Pool.SharedAnims<Flare>("WreathParticles", level, 50, "Effects\\smallSmoke_11x10", 11, 10);
            // Flares are placed into this list, which Update culls and advances and Draw draws.
            flareList = new SpriteList(level.sprites, 1f, 1f);
        }

        public void FlareUpWreath(float toSize, bool particles = false, bool makeSound = true, bool makeFlash = true)
        {
            // Size jumps straight to the new value. extraSize, 2.5 times it (0.0875 for 0.035),
            // drives a swell that runs while extraSizeRatio goes from 0 to 1 over 100 updates, and
            // particles and shake happen only during that run.
            Size = TargetSize = toSize;
            extraSize = toSize * 2.5f;
            extraSizeRatio = 0;
            spawnParticles = particles;

            if (makeSound) AudioManager.PlaySound("HeroCrawlingFlareUpWreath", "otusIncreasesPowerLevel");
            if (makeFlash) level.MainGameFrame.SetScreenFlashEffect(Color.Yellow, 1f, 0.1f);
        }

        public void Blip(float seconds)
        {
            blipRatio = 0f;
            // Example: Blip(0.3) gives a step of 1/18, so the blip lasts 18 updates; seconds are
            // converted at 60 updates each.
            blipSpeed = (1f / (seconds * 60f));
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            Size = Size.EaseTowards(0.1f, TargetSize);
            currentExtraSize = Tween.ByFunction(0f, extraSize, extraSizeRatio, Tween.Hop);
            sinstep += 0.03f;

            // The wreath sprite is moved to the target's position on every update.
            self.X = target.X;
            self.Y = target.Y;

            extraSizeRatio = extraSizeRatio.StepTowards(0.01f);
            blendRatio = blendRatio.StepTowards(0.02f, TargetHeroBlend);
            blipRatio = blipRatio.StepTowards(blipSpeed);
            // The pulse tint swings between 0 and blendRatio, and blendRatio itself moves 0.02 per
            // update toward TargetHeroBlend.
            blendAlpha = (Geometry.Sin(sinstep * 2f) + 1f) * blendRatio * 0.5f;
            blipBlendAlpha = Tween.ByFunction(0f, 1f, blipRatio, Tween.Hop);

            if (extraSizeRatio < 1 && spawnParticles)
            {
                spawnFlareDelay--;

                // While spawnFlareDelay is at or below zero, a flare is placed whenever the pool
                // can supply one. Each flare is launched at a random speed in a random direction.
                if (spawnFlareDelay <= 0)
                {
                    Option<Flare> spawnedFlare = flares.PlaceParticle(self.collisionRect, flareList);
                    if (spawnedFlare.HasValue)
                    {
                        Flare flare = spawnedFlare.Value;
                        flare.Velocity = Utility.Randomize(4.0f).ToVector(Rad.Random);
                    }
                }

                if (level.ticks % 5 == 0)
                {
                    // Shake strength follows Hop across the swell, is cast to an int of at most 5,
                    // and is reapplied every fifth tick.
                    float shake = Tween.ByFunction(0f, 5, extraSizeRatio, Tween.Hop);
                    level.cam.SetWildShake((int)shake, 0.2f);
                }
            }

            flareList.Cull(level.cam);
            flareList.Update(_spriteHandler.CurrentElapsedTime);
        }

        private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
        {
            float myAlpha = self.Alpha;
            var myShader = self.Shader;

            // draw wreath (doing it this way doesn't draw the flare shapes over Otus)
            self.Shader = relicGlowShader;
            self.Shader.Active = true;
            self.Shader.BeginEffect(sb, null);

            int wreathDrawCount = 3;
            // The three glow passes share 0.8 of the sprite's alpha, about 0.27 each.
            float phasedAlpha = 0.8f / wreathDrawCount;
            for (int i = 1; i <= wreathDrawCount; i++)
            {
                // Each pass scales by i times (Size + currentExtraSize) and wobbles by half of
                // that with sinstep. For example, Size 0.035 with no swell gives a third pass
                // between about 1.05 and 1.16.
                float scaleStep = (Size + currentExtraSize) * i;
                float scaleBump = scaleStep * 0.5f;
                float finalScale = 1f + scaleStep;

                self.SetScale(finalScale + (scaleBump * Geometry.Sin(sinstep)));
                self.Alpha = phasedAlpha * myAlpha;
                render.DrawSpriteAtPosition(sb, parent, self.X, self.Y);
            }
            // Scale and alpha are put back before the flares and the final draw, since they are
            // state of the same sprite.
            self.SetScale(1f);
            self.Alpha = myAlpha;

            // draw flare particles
            foreach (Sprite sprite in flareList)
            {
                sprite.Draw(sb);
            }


            // end the effect
            self.Shader.EndEffect(sb);


            // The stronger of the blip and the pulse decides the tint. At 0 the sprite is drawn
            // with its own shader, or drawn plainly if that shader is null or inactive.
            float realBlendAmount = Math.Max(blipBlendAlpha, blendAlpha);
            if (realBlendAmount > 0)
            {
                // add Otus blend
                heroBlend.Alpha = realBlendAmount;
                heroBlend.Active = true;
                heroBlend.BeginEffect(sb, null);
                render.DrawSpriteAtPosition(sb, parent, self.X, self.Y);
                heroBlend.EndEffect(sb);
            }
            else
            {
                // draw Otus unchanged
                self.Shader = myShader;
                if (self.Shader != null && self.Shader.Active)
                {
                    self.Shader.BeginEffect(sb, null);
                    render.DrawSpriteAtPosition(sb, parent, self.X, self.Y);
                    self.Shader.EndEffect(sb);
                }
                else
                {
                    render.DrawSpriteAtPosition(sb, parent, self.X, self.Y);
                }
            }
            // The sprite's own shader is restored on every path, because the glow passes replaced
            // it.
            self.Shader = myShader;
        }
    }
}
