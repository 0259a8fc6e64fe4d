/*
 * Bursts four small mist puffs out of its sprite and lets the hero knock them away. Pop creates
 * the puffs with their own drift and fade animators and records them. Each update grows the puffs
 * by a shared scale, and while the hero overlaps a puff in animation 25 or 26, it overwrites that
 * puff's velocity to push it away from the hero.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class MistPop : SpriteAnimator
    {
        List<TextureSprite> mists;
        List<bool> fading;
        /// <summary>
        /// Shared by all puffs; it starts at 0 and is stepped toward 1 once per tracked puff on
        /// every update, so four puffs raise it by 0.08 per update.
        /// </summary>
        float scale;
        float seed;

        public MistPop(Level level, TextureSprite self) : base(level, self)
        {
            mists = new List<TextureSprite>();
            fading = new List<bool>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            TextureSprite hero = level.hero;
            PlatformMovement heromove = level.heroMove;

            for (int i = 0; i < mists.Count; i++)
            {
                var particle = mists[i];
                particle.SetScale(scale);
                scale = scale.StepTowards(0.02f, 1);
                if (!fading[i])
                {
                    if (particle.CollidesWith(hero))
                    {
                        int anim = heromove.animator.CurrentAnimation;
                        // Only animation numbers 25 and 26 trigger the push.
                        bool isOnWheel = (anim == 25 || anim == 26);
                        if (isOnWheel)
                        {

                            // Direction from the hero's center to the puff's center, so the speed
                            // of 5 points away from the hero.
                            float point = Geometry.PointDirection(hero.Center, particle.Center);
                            Vector2 speed = GamedevUtility.Geometry.ToVector(5, point);
                            
                            ParticleMovement particleMove = particle.GetAnimator<ParticleMovement>();
                            particleMove.hspeed = speed.X;
                            particleMove.vspeed = speed.Y;
                        }
                    }
                }
            }
        }

        public void Pop()
        {
            float start = GamedevUtility.Geometry.Rad(225);
            // The four puffs fan over 90 degrees: p = 0, 1/3, 2/3 and 1 give 225, 255, 285 and 315
            // degrees.
            for (int i = 0; i < 4; i++)
            {
                float p = i / 3f;
                float angle = start + GamedevUtility.Geometry.Rad(90) * p; 
                var particle = TextureSprite.CreateSprite(@"Levels\Dream\whiteMist_50x10", 50, 10, self.X, self.Y, "above", level);
                particle.Alpha = 0.6f;
                particle.zOrder = i;
                particle.setOriginMiddle();
                particle.SetScale(scale);
                // The collision box is the size of the popping sprite, centered on the puff.
                particle.SetCollisionDefinition(-self.Width / 2, -self.Height / 2, self.Width, self.Height);

                // Launch speed is 3 plus Random(2), slowed by 0.1 friction on each axis.
                Vector2 pos = GamedevUtility.Geometry.ToVector(3 + Random(2), angle);
                particle.AddAnimator(new ParticleMovement(level, self, false, pos.X, pos.Y, 0, 0)
                {
                    frictionX = 0.1f,
                    frictionY = 0.1f,
                });

                // Fades with a rate of 0.03 and no delay steps.
                particle.AddAnimator(new FadeOutAndDestroy(level, particle, 0.03f)
                {
                    delaySteps = 0,
                });
                // Each puff is tracked in mists so Update can knock it back.
                mists.Add(particle);
                fading.Add(false);
            }
        }

        /// <summary>
        /// Moves seed by its own remainder modulo 14.15124, then returns abs(seed) mod 1 times x,
        /// so the result lies between 0 and x.
        /// </summary>
        float Random(float x, bool positive = false)
        {
            seed += seed % 14.15124f;
            float abs = seed.Abs();
            var value = abs % 1 * x;
            if (positive)
            {
                return value.Abs();
            }
            return value;
        }
    }
}
