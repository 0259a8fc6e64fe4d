/*
 * Runs the teleporter pad's visuals: an overlay that copies the pad's current frame, a pulsing
 * glow overlay, floating dust, a white beam that opens, flickers and closes, and a blend-colour
 * shader on the hero. LoadAdditionalContent creates these sprites, collects every TeleporterNub
 * registered as an interactor and installs the shader on the hero. It must therefore run before
 * Update and after the nubs are constructed. SetActive, StartBeam, HideBeam and FadeBeam only set
 * flags, and Update acts on them each frame. The StartNub methods forward animation changes to
 * every collected nub.
 */
using System.Collections.Generic;
using Owlboy.Shaders;
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class OwlTeleporterPad : SpriteAnimator
    {
        /// <summary>
        /// This is the frame speed of glowLoop, stepped toward 0 by 0.001 per update while that
        /// animation plays.
        /// </summary>
        float blinkSpeed = 0.12f;
        int blinkSpeedDelay = 1;
        string overlayLayer;
        TextureSprite sprOverlay, sprGlowOverlay, sprBeam;
        bool isActivated;
        int glowDelay;
        /// <summary>
        /// glowFactor ping-pongs between 0 and 1 and is eased into the glow overlay's alpha.
        /// </summary>
        float glowFactor;
        bool isGlow;
        float beamWidthFactor;
        float beamAlpha;
        bool fadeBlink;
        /// <summary>
        /// While the beam shows, beamBlinkFactor alternates each update between 0 and
        /// beamBlinkFactorMax and is added to beamAlpha, which makes the beam flicker.
        /// </summary>
        float beamBlinkFactor;
        float beamBlinkFactorMax;
        bool isBeam;
        int animDelay;
        List<TeleporterNub> nubList;
        bool isFadeBeam;
        int fadeBeamDelay;
        SpriteShader origShader;
        BlendColorShader shader;
        Pool<ReuseSprite> dustPool;

        public OwlTeleporterPad(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            self.CreateAnimations(level, 10);

            self.DefineAnimation(1, "idle", -1, 0, 0.12f);
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "pop");
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "pop2");

            // The trailing 4 and 7 are the indices of glowLoop and fadePart2 in definition order,
            // the animations these lead into; -1 means the animation leads into none.
            self.DefineAnimation(7, 0, 0, 0.16f, 4, "startGlow");
            self.DefineAnimation(3, -1, 0, 0.16f, -1, "glowLoop");

            self.DefineAnimation(1, 0, 0, 0.12f, -1, "teleport");

            self.DefineAnimation(5, 0, 0, 0.16f, 7, "fadePart1");
            self.DefineAnimation(5, 0, 0, 0.16f, -1, "fadePart2");

            self.DefineAnimation(2, 0, 0, 0.12f, -1, "popIn");

            self.DefineAnimation(1, 0, 0, 0.12f, -1, "end");

            overlayLayer = args[0];

            level.AddToInteractors(this);

            beamBlinkFactorMax = 1f;

            dustPool = Pool.SharedSprites<FloatingDustParticle>("floatDust", level, 25, "Effects\\sprParticle1_2x2_strip13");
        }

        public void SetActive(bool a) => isActivated = a ;

        public override void LoadAdditionalContent()
        {
            sprOverlay = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\_Teleporter\\teleporterPadOverlay_224x72", 224, 72, self.X, self.Y, level.spriteLayer, true);
            sprGlowOverlay = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\_Teleporter\\teleporterPadGlowOverlay_224x72", 224, 72, self.X, self.Y, self.Layer, true);

            sprGlowOverlay.Alpha = 0f;

            // The level must define a layer named beamLayer, or the dictionary lookup throws.
            var _beamLayer = level.layerDictionary["beamLayer"];
            // The 2-pixel beam is centred on the pad: 112 is half of the 224-pixel pad width, and
            // origin (1, 0) makes width changes grow equally on both sides.
            sprBeam = TextureSprite.CreateSprite(level, "white", 2, 1, self.X + 112, self.Y - 330, _beamLayer, true);
            sprBeam.SetDestinationRectHeight(380);
            sprBeam.SetOrigin(1, 0);
            sprBeam.Visible = false;
            sprBeam.zOrder = int.MinValue;

            nubList = level.GetInteractiveAnimators<TeleporterNub>();

            // The hero's own shader is saved so FadeBeam's sequence can put it back. The
            // replacement shader starts at alpha 0.
            origShader = level.hero.Shader;
            shader = new BlendColorShader(_spriteHandler, Microsoft.Xna.Framework.Color.White, 0f);

            level.hero.Shader = shader;

            base.LoadAdditionalContent();
        }


        public override void Update(Sprite parent)
        {
            if(isActivated)
            {
                if(isGlow)
                {
                    // At 0.01 per update, one swing of the glow takes about 100 updates.
                    glowFactor += 0.01f;
                    if(glowFactor >= 1f)
                    {
                        isGlow = false;
                    }
                }
                else
                {
                    glowFactor -= 0.01f;
                    if(glowFactor <= 0f)
                    {
                        isGlow = true;
                    }
                }


                // On every 10th tick one dust particle is placed in a 100-pixel span starting 64
                // pixels from the pad's left. If the pool returns no sprite, the particle is
                // skipped.
                if(level.ticks % 10 == 0)
                {
                    var dust = dustPool.PlaceParticle(self.X + 64 + GamedevUtility.Utility.Randomize(100), self.Y + 8 + GamedevUtility.Utility.Randomize(8), self.Layer);
                    if (dust.HasValue)
                    {
                        var movement = dust.Value.MustGetAnimator<FloatingDustParticle>();
                        movement.SetVelocity(0.1f + GamedevUtility.Utility.Randomize(0.1f), GamedevUtility.Geometry.Rad(270));
                    }
                }
            }

            sprGlowOverlay.Alpha = Tween.ByFunction(0f, 1f, glowFactor, Tween.EaseInOutSine);

            if(sprBeam.Alpha > 0f)
            {
                if(beamBlinkFactor <= 0f)
                {
                    beamBlinkFactor = beamBlinkFactorMax;
                }
                else
                {
                    beamBlinkFactor = 0f;
                }
            }

            // While the shader has any alpha it is put back on the hero every update, so it stays
            // on for the whole fade.
            if(shader.Alpha > 0f)
            {
                level.hero.UseEffect = true;
                level.hero.Shader = shader;
            }

            if(isBeam)
            {
                // The fade runs in a fixed order. First fadeBeamDelay counts down to 0. Then the
                // shader fades at 0.005 per update, about 200 updates from 1, and the hero's
                // original shader is restored. Then beamAlpha drops by 0.0075 per update, and once
                // it is at or below 0.5 the flicker strength shrinks by 0.015 per update. When the
                // flicker strength reaches 0, the beam is reset and hidden and the hero's shadow
                // returns.
                if(isFadeBeam)
                {
                    fadeBeamDelay = fadeBeamDelay.StepTowards(1, 0);
                    if(fadeBeamDelay <= 0)
                    {
                        if(shader.Alpha > 0f)
                        {
                            shader.Alpha -= 0.005f;
                            if (shader.Alpha <= 0f)
                            {
                                level.hero.UseEffect = false;
                                level.hero.Shader = origShader;
                            }
                        }
                        else
                        {
                            beamAlpha = beamAlpha.StepTowards(0.0075f);
                            if(beamAlpha <= 0.5f)
                            {
                                beamBlinkFactorMax = beamBlinkFactorMax.StepTowards(0.015f);
                            }
                            if(beamBlinkFactorMax <= 0f)
                            {
                                // beamBlinkFactorMax goes back to 1 so the next beam flickers at
                                // full strength.
                                beamBlinkFactorMax = 1f;
                                isBeam = false;
                                isFadeBeam = false;
                                sprBeam.Visible = false;
                                level.heroMove.gravity.DisableShadow = false;
                            }
                        }


                        
                    }
                    sprBeam.SetDestinationRectWidth(109);
                }
                else
                {
                    // The beam is opening: alpha rises to 1 at 0.01 per update while width eases
                    // from 1 to 109 pixels over about 14 updates, since the factor climbs 0.075
                    // per update.
                    beamAlpha = beamAlpha.StepTowards(0.01f, 1f);
                    beamWidthFactor = beamWidthFactor.StepTowards(0.075f, 1f);
                    var w = Tween.ByFunction(1f, 109f, beamWidthFactor, Tween.EaseOutSine);
                    sprBeam.SetDestinationRectWidth((int)w);
                }
            }
            else
            {
                // After HideBeam, the width factor is stepped toward 0 by 0.03 and mapped through
                // EaseInSine onto 1 to 600 pixels. Alpha drops by 0.01 per update, and the flicker
                // toggles between 0 and 1.
                if(sprBeam.Alpha > 0f)
                {
                    beamWidthFactor = beamWidthFactor.StepTowards(0.03f);
                    var w = Tween.ByFunction(1f, 600f, beamWidthFactor, Tween.EaseInSine);
                    sprBeam.SetDestinationRectWidth((int)w);
                    beamAlpha = beamAlpha - 0.01f;

                    if (beamBlinkFactor <= 0f)
                    {
                        beamBlinkFactor = 1f;
                    }
                    else
                    {
                        beamBlinkFactor = 0f;
                    }
                }

            }
            // With the flicker on, this sum can go above 1.
            sprBeam.Alpha = beamAlpha + (1f * beamBlinkFactor);




            // blinkSpeedDelay starts at 1 and is never reset, so from the first glowLoop update
            // on, the speed changes every update.
            if (self.Animator.AnimationPlaying == "glowLoop")
            {
                blinkSpeedDelay--;
                if (blinkSpeedDelay <= 0)
                {
                    blinkSpeed = blinkSpeed.StepTowards(0.001f);
                    self.Animator.setAnimationSpeed(self.Animator.CurrentAnimation, blinkSpeed);
                }
            }





            // The overlay copies the pad's source rectangle so it always shows the same frame as
            // the pad.
            sprOverlay.SetSourceRect(self.TexRenderer.SourceRect);
        }

        public void StartBeam()
        {
            // Clearing the hero's shadow renderer happens here; the beam itself opens over the
            // following updates.
            level.heroMove.gravity.ShadowRender = null;
            isBeam = true;
            sprBeam.Visible = true;
        }

        public void HideBeam()
        {
            isBeam = false;
            // A shorter beam height is set, and the closing branch of Update takes over because
            // isBeam is now false.
            sprBeam.SetDestinationRectHeight(344);
        }

        /// <summary>
        /// The beam jumps to full alpha and the hero's shader to fully opaque at once. The hero's
        /// shadow stays disabled until the whole fade in Update completes, after beamDealy updates
        /// of delay.
        /// </summary>
        public void FadeBeam(int beamDealy)
        {
            fadeBeamDelay = beamDealy;
            isBeam = true;
            isFadeBeam = true;
            beamAlpha = 1f;
            sprBeam.Visible = true;

            shader.Alpha = 1f;
            level.hero.UseEffect = true;
            level.hero.Shader = shader;
            level.heroMove.gravity.DisableShadow = true;
        }

        public void StartNubBlink()
        {
            foreach (var x in nubList)
            {
                x.self.Animator.setAnimation("blink", false);
            }
        }

        /// <summary>
        /// Flipped nubs get startSpin and the others startReverse, which TeleporterNub lists as the
        /// clockwise and counter-clockwise starts.
        /// </summary>
        public void StartNubSpin()
        {
            foreach (var x in nubList)
            {
                if(x.self.IsFlipped)
                {
                    x.self.Animator.setAnimation("startSpin", false);
                }
                else
                {
                    x.self.Animator.setAnimation("startReverse", false);
                }
            }
        }

        public void StartNubSlowDown()
        {
            // Each nub's spin only starts slowing after its own 60-update delay, inside
            // TeleporterNub.Update.
            foreach (var x in nubList)
            {
                x.SlowDown();
            }
        } 

       

    }
}
