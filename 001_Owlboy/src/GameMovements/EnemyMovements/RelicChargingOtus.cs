/*
 * Animates a floating object that hovers at a fixed offset from another sprite, glows up when told
 * to charge, and then streams pooled energy particles at the hero until the hero's health is full,
 * after which it shrinks away. The state runs Hovering, then Charging, then Absorbing; Charge
 * starts the sequence, and the finished glow ramp alone leads to Absorbing. Each Energy particle
 * tweens from its spawn point to a spot above the hero, weaving sideways and shaking the camera
 * while it flies. During Absorbing the hero's Wreath animator is blipped and later flared, so the
 * hero must carry a Wreath.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

using MathHelper = Microsoft.Xna.Framework.MathHelper;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using DirectionPair = System.Collections.Generic.KeyValuePair<System.Func<System.Collections.Generic.IEnumerable<Owlboy.ScreenManagement.Animators.SpriteAnimator>, System.Collections.Generic.IEnumerable<Owlboy.ScreenManagement.Animators.SpriteAnimator>>, System.Func<System.Collections.Generic.IEnumerable<Owlboy.ScreenManagement.Animators.SpriteAnimator>, System.Collections.Generic.IEnumerable<Owlboy.ScreenManagement.Animators.SpriteAnimator>>>;
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Renderers;
using GamedevUtility;
using System.Collections.Generic;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    class RelicChargingOtus : SpriteAnimator
    {
        private class Energy : Movements.Particle
        {
            public Sprite targetSprite;
            public float scale;
            private readonly Pool<Energy> pool;
            private Vector2 start;
            private Vector2 target;
            private float ratio;
            private float sinstep;

            public Energy(Level level, TextureSprite self, Pool<Energy> pool) : base(level, self)
            {
                this.pool = pool;
                self.Shader = new FullColorShader(_spriteHandler, Color.Yellow);
                self.Shader.Active = true;
                self.UseEffect = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // ratio advances 0.04 per update, so a flight lasts about 25 updates, and the
                // particle is destroyed once ratio reaches 1.
                ratio = ratio.StepTowards(0.04f);
                pos = Tween.ByFunction(start, target, ratio, Tween.EaseInSine);

                // Each live particle makes its own flash and shake request on ticks divisible by
                // 5, so more particles in flight means more requests.
                if (level.ticks % 5 == 0)
                {
                    level.MainGameFrame.SetScreenFlashEffect(Color.Yellow, 0.5f, 0.1f);
                    level.cam.SetWildShake(4, 0.1f);
                }

                sinstep += 0.06f;
                // The offset is perpendicular to the flight angle (angle plus 90 degrees) with
                // amplitude 6, so the particle weaves across its straight path. The random
                // starting sinstep keeps particles out of phase.
                Vector2 sineWave = Geometry.ToVector(Geometry.Sin(sinstep) * 6, self.angle + Geometry.Rad(90));
                self.SetPosition(pos + sineWave);

                float newWidth = Geometry.PointDistance(self.Pos, target);
                // The drawn width stretches to the remaining distance when that is larger. For
                // example, 50 units left with an 11-wide sprite at scale 0.5 gives max(11, 50) =
                // 50, so the particle shows as a streak that shortens as it arrives.
                int finalWidth = (int)Utility.Max(self.Width * 2 * scale, newWidth);
                int finalHeight = (int)Utility.Min(self.Height * scale, 1.0f);
                self.SetDestinationRectBounds(finalWidth, finalHeight);

                if (ratio >= 1) self.destroy();
            }

            public override void Place()
            {
                base.Place();
                // Scale is rerolled on each placement, and the owner then multiplies it by its own
                // shrinking scale.
                scale = 0.4f + Utility.Randomize(0.3f);
                start = self.Pos;
                // The target is fixed at placement, 20 units above the target sprite, so later
                // movement of that sprite is not followed.
                target = targetSprite.Pos + new Vector2(0, -20);
                self.angle = Geometry.PointDirection(start, target);
                ratio = 0;
                sinstep = (float)Rad.Random;
            }

            public override void Requeue()
            {
                pool.Requeue(this);
            }
        }


        private readonly Pool<Energy> energies;
        private readonly BlendColorShader blend;

        /// <summary>
        /// Vertical anchor set by AppearAbove; the hover bob moves 4 units either side of it.
        /// </summary>
        private float baseY;
        private float sinstep;
        private float glowRatio;
        private float scale;
        private int spawnDelay;
        private int blipOtusDelay;

        private enum State { Hovering, Charging, Absorbing }
        private State state = State.Hovering;

        public RelicChargingOtus(Level level, TextureSprite self) : base(level, self)
        {
            blend = new BlendColorShader(_spriteHandler, Color.Yellow, 0);
            blend.Active = false;
            self.Shader = blend;

            self.setOriginMiddle();
            // The pool is fetched under the "RelicChargingEnergy" key with 100 entries. Every
            // pooled particle is pointed at the hero here, before any is placed.
            energies = Pool.SharedAnims<Energy>("RelicChargingEnergy", level, 100, "Effects\\smallSmoke_11x10", 11, 10);
            foreach (Energy energy in energies)
            {
                energy.targetSprite = level.hero;
            }
        }

        public void AppearAbove(Sprite sprite, float angle)
        {
            // Places the object 120 units from the sprite in the direction of angle and records
            // its Y, so hovering bobs around that point.
            Vector2 offset = Geometry.ToVector(120.0f, angle);
            self.SetPosition(sprite.Pos + offset + new Vector2(0, 0));
            baseY = self.Y;
        }

        public void Charge()
        {
            state = State.Charging;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            switch (state)
            {
                case State.Hovering:
                    sinstep += 0.02f;
                    self.Y = (int)(baseY + Geometry.Sin(sinstep) * 4f);
                    break;

                case State.Charging:
                    self.Shader.Active = true;
                    self.UseEffect = true;

                    // The glow alpha rises 0.02 per update and is full after about 50 updates. At
                    // that point scale is set to 1 and absorbing begins.
                    glowRatio = glowRatio.StepTowards(0.02f);
                    blend.Alpha = glowRatio;

                    if (glowRatio >= 1f)
                    {
                        scale = 1f;
                        state = State.Absorbing;
                    }
                    break;

                case State.Absorbing:
                    // spawnDelay starts at 0, so the first absorbing update spawns a particle, and
                    // then one spawns every 5 updates. When the pool has no free particle the
                    // spawn is skipped, but the timer is still reset.
                    spawnDelay--;

                    if (spawnDelay <= 0)
                    {
                        Option<Energy> spawned = energies.PlaceParticle(self.collisionRect, self.Layer);
                        if (spawned.HasValue) spawned.Value.scale *= scale;
                        spawnDelay = 5;

                        // blipOtusDelay also starts at 0, so the first spawn blips the hero's
                        // wreath. After that every third spawn does, which is every 15 updates.
                        blipOtusDelay--;
                        if (blipOtusDelay <= 0)
                        {
                            level.hero.MustGetAnimator<Wreath>().Blip(0.3f);
                            blipOtusDelay = 3;
                        }
                    }

                    // Once health is at maximum, scale falls by 0.05 per update, from 1 to 0 in 20
                    // updates. The wreath is flared on each of those updates without particles or
                    // sound, and new particles shrink with this scale.
                    if (level.CurrentPlayerInfo.heroHealth >= level.CurrentPlayerInfo.MaxHealth)
                    {
                        scale = scale.StepTowards(0.05f, 0f);
                        level.hero.MustGetAnimator<Wreath>().FlareUpWreath(0.035f, false, false);
                    }
                    // Max(0) keeps a negative scale off the sprite; the object is destroyed on the
                    // update where scale reaches 0.
                    self.SetScale(scale.Max(0));
                    if (scale <= 0) self.destroy();
                    break;
            }
        }
    }
}
