/*
 * Plays a scripted beam between a totem head and the hero. Start grows a white beam from the head
 * to the hero over 20 frames. The beam then switches itself into a draining phase: the hero is
 * tinted white by a shader, the hero's Wreath shrinks, and pooled energy globes fly from the hero
 * to the head. Fade stops the energy sound and waits until no globes are active. It then destroys
 * the beam sprites, scatters pixel debris along the beam line, and eases the tint off before
 * setting active to false.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using static GamedevUtility.Geometry;
using static GamedevUtility.PositionStructExtensions;
using static GamedevUtility.Utility;
using static Microsoft.Xna.Framework.Color;

namespace Owlboy.GameMovements.EnemyMovements {
    internal class TotemSuckingLifeOutOfOtus : SpriteAnimator {
        /// <summary>
        /// Starts as white with alpha 0. It becomes the hero's shader during Suck, and its alpha
        /// drives the tint in Suck and Fade.
        /// </summary>
        private readonly BlendColorShader blend;

        /// <summary>
        /// Eight globes. Suck spawns one every 40 frames and each lives 50 updates, so at most two
        /// run at once.
        /// </summary>
        private readonly Pool<EnergyGlobe> energyGlobes;
        /// <summary>
        /// Uses a mid-left origin, so widening the rect grows the beam away from its start point.
        /// The tip and origin circles are centred instead.
        /// </summary>
        private readonly TextureSprite beam;
        private readonly TextureSprite beamTip;
        private readonly TextureSprite beamOrigin;

        private List<Sprite> totemParts;
        /// <summary>
        /// Beam growth from 0 to 1 during StartBeam. Suck reuses it to size the beam at full
        /// length.
        /// </summary>
        private float showRatio;
        /// <summary>
        /// Phase of the beam's pulsing height. It advances only during Suck, so the height stays
        /// fixed in the other states.
        /// </summary>
        private float sinStep;
        /// <summary>
        /// Frames until the next globe. It starts at 0, so the first globe appears on the first
        /// Suck frame.
        /// </summary>
        private int spawnDelay;

        public TotemSuckingLifeOutOfOtus(Level level, TextureSprite self) : base(level, self) {
            energyGlobes =
                Pool.CreateAnims<EnergyGlobe>(level, 8, "sprWhiteCircle_64x64", 64, 64);

            beam = TextureSprite.CreateSprite(
                level, "white", 32, 32, self.Layer, false);
            beam.setOriginMidLeft();

            beamTip = TextureSprite.CreateSprite(
                level, "sprWhiteCircle_64x64", 64, 64, self.Layer, false);
            beamTip.setOriginMiddle();

            beamOrigin = TextureSprite.CreateSprite(
                level, "sprWhiteCircle_64x64", 64, 64, self.Layer, false);
            beamOrigin.setOriginMiddle();

            blend = new BlendColorShader(_spriteHandler, White, 0);
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            // Collects the sprites of every TotemPart plus the TotemHead into totemParts.
            var parts = level.Interactors.Are<TotemPart>();
            var head = level.Interactors.Is<TotemHead>();

            totemParts = new List<Sprite>();
            totemParts.AddRange(parts.Select(s => s.self));
            totemParts.Add(head.self);
        }

        private enum State {
            StartBeam,
            Suck,
            Fade
        }

        private State m_state;

        private State CurrentState {
            get => m_state;
            // Each state runs its setup once here. StartBeam moves the beam sprites onto the
            // sprite layer, collapses the beam to zero width at the head, and resets showRatio.
            // Suck sets the tint to full. Fade stops the "energyball" cue if one is playing.
            set {
                m_state = value;
                switch (m_state) {
                    case State.StartBeam:
                        level.cam.SetWildShake(8, 0.2f);
                        AudioManager.PlaySound("TotemSuckingLifeOutOfOtusEnergyBall", "energyball", 20f);
                        beam.Layer = level.spriteLayer;
                        beamTip.Layer = level.spriteLayer;
                        beamOrigin.Layer = level.spriteLayer;
                        beam.SetDestinationRectBounds(0, 16);
                        beamTip.SetDestinationRectBounds(16, 16);
                        beam.SetPosition(HeadPos);
                        beamTip.SetPosition(HeadPos);
                        beamOrigin.SetPosition(HeadPos);

                        showRatio = 0;
                        break;
                    case State.Suck:
                        blend.Alpha = 1;
                        break;
                    case State.Fade:
                        var sound = AudioManager.getPlayingCue("energyball");
                        sound?.Stop();
                        AudioManager.PlaySound("TotemSuckingLifeOutOfOtusFadeBall", "sndDashAttack");
                        break;
                }
            }
        }

        public void Start() {
            CurrentState = State.StartBeam;
        }

        public void Fade() {
            CurrentState = State.Fade;
        }

        /// <summary>
        /// Both ends use fixed offsets from the sprites' positions and are re-read every frame, so
        /// the beam follows both bodies as they move.
        /// </summary>
        private Vector2 HeadPos => self.Pos.WithOffset(65, 87);
        private Vector2 HeroPos => level.hero.Pos.WithOffset(-10, -30);

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) {
                return;
            }

            var hero = level.hero;
            switch (CurrentState) {
                case State.StartBeam:
                    if (level.ticks % 10 == 0) {
                        level.cam.SetWildShake(5, 0.2f);
                        level.MainGameFrame.SetScreenFlashEffect(White, 1, 0.1f);
                    }

                    // At 0.05 per frame the beam reaches the hero in 20 frames. The width is
                    // distance × showRatio with linear tweening, and the tip sits at the growing
                    // end.
                    showRatio = showRatio.StepTowards(0.05f, 1f);
                    var pointA = HeadPos;
                    var pointB = HeroPos;
                    var pointDistance = PointDistance(pointA, pointB);
                    var pointDirection = PointDirection(pointA, pointB);

                    var beamWidth = Tween.ByFunction(0, pointDistance, showRatio, Tween.LinearTween);
                    beam.SetDestinationRectWidth(Utility.Round(beamWidth));
                    beam.angle = pointDirection;
                    beamTip.SetPosition(pointA + ToVector(beamWidth, pointDirection));

                    // The height pulses between 8 and 24 with sinStep. Because sinStep does not
                    // change in this state, it stays at 16 while sinStep is 0.
                    var beamHeight = 16 + Utility.Round(Geometry.Sin(sinStep) * 8);
                    beam.SetDestinationRectHeight(beamHeight);
                    beamTip.SetDestinationRectBounds(beamHeight, beamHeight);
                    beamOrigin.SetDestinationRectBounds(beamHeight, beamHeight);

                    if (showRatio >= 1) {
                        CurrentState = State.Suck;
                    }

                    break;
                case State.Suck:
                    if (level.ticks % 10 == 0) {
                        level.cam.SetWildShake(5, 0.2f);
                        level.MainGameFrame.SetScreenFlashEffect(White, 0.6f, 0.1f);
                    }

                    // Reapplied every frame. The tint alpha is already 1 from the Suck setup, so
                    // the step here keeps it there.
                    hero.Shader = blend;
                    hero.UseEffect = true;
                    blend.Alpha = blend.Alpha.StepTowards(0.2f, 1f);

                    var wreath = hero.MustGetAnimator<Wreath>();
                    // Drains 0.0003 per frame toward 0. TargetSize is pinned to the same value so
                    // the wreath does not grow back on its own.
                    wreath.Size = wreath.Size.StepTowards(0.0003f, 0);
                    wreath.TargetSize = wreath.Size;
                    sinStep += 0.2f;

                    var pointEndA = HeadPos;
                    var pointEndB = HeroPos;
                    var pointEndDistance = PointDistance(pointEndA, pointEndB);
                    var pointEndDirection = PointDirection(pointEndA, pointEndB);
                    var pointEndCircle = ToVector(pointEndDistance, pointEndDirection);

                    // showRatio is 1 by this point, so the beam spans the full distance and the
                    // tip sits on the hero end.
                    var beamEndWidth = Tween.ByFunction(0, pointEndDistance, showRatio, Tween.LinearTween);
                    beam.SetDestinationRectWidth(Utility.Round(beamEndWidth));
                    beam.angle = pointEndDirection;
                    beamTip.SetPosition(pointEndA += pointEndCircle);

                    var beamEndHeight = 16 + Utility.Round(Geometry.Sin(sinStep) * 8);
                    beam.SetDestinationRectHeight(beamEndHeight);
                    beamTip.SetDestinationRectBounds(beamEndHeight, beamEndHeight);
                    beamOrigin.SetDestinationRectBounds(beamEndHeight, beamEndHeight);

                    spawnDelay--;
                    if (spawnDelay <= 0) {
                        // PlaceParticle may return no value if no globe is free. In that case this
                        // spawn is skipped and the next try comes 40 frames later.
                        spawnDelay = 40;

                        var origin = HeroPos;
                        var target = HeadPos;
                        var energyGlobe = energyGlobes.PlaceParticle(origin, self.Layer);
                        if (energyGlobe.HasValue) {
                            energyGlobe.Value.SetTarget(target);
                        }
                    }

                    break;
                case State.Fade:
                    // While globes are still flying, only the beam height is refreshed. Once they
                    // are all gone, the ShouldDelete check makes the teardown and flash run only
                    // on the first frame.
                    if (energyGlobes.ActiveParticles.Count > 0) {
                        var beamFadeHeight = 16 + Utility.Round(Geometry.Sin(sinStep) * 8);
                        beam.SetDestinationRectHeight(beamFadeHeight);
                        beamTip.SetDestinationRectBounds(beamFadeHeight, beamFadeHeight);
                        beamOrigin.SetDestinationRectBounds(beamFadeHeight, beamFadeHeight);
                    } else if (energyGlobes.ActiveParticles.Count == 0) {
                        if (!beam.ShouldDelete()) {
                            beam.destroy();
                            beamTip.destroy();
                            beamOrigin.destroy();
                            CreatePixelLeftOvers();

                            level.MainGameFrame.SetScreenFlashEffect(White, 1, 0.2f);
                        }

                        // The tint drops 0.02 per frame, taking 50 frames from 1. The shader is
                        // switched off and the animator goes inactive when it reaches 0.
                        blend.Alpha = blend.Alpha.StepTowards(0.02f, 0);
                        hero.UseEffect = blend.Alpha > 0;

                        if (blend.Alpha <= 0) {
                            active = false;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Walks 100 equal steps from the hero toward the head and spawns a pixel zoom-out at each
        /// point. The steps start on the hero point, and the last one falls one step short of the
        /// head.
        /// </summary>
        private void CreatePixelLeftOvers() {
            var colors = new List<Color> { White };
            var pointA = HeadPos;
            var pointB = HeroPos;
            var pointDirection = PointDirection(pointB, pointA);
            var stepVector = (pointA - pointB) / 100f;
            var stepPoint = pointB;
            for (var i = 0; i < 100; i++) {
                var point = stepPoint.AsPoint();
                level.effects.CreatePixelZoomoutEffect(
                    point.X, point.Y, 1,
                    pointDirection - 10.Rad(), 20,
                    0, colors, 4, 7,
                    0.06f, 0.025f, 0.05f);
                stepPoint += stepVector;
            }
        }

        /// <summary>
        /// Flies from its placement point to a target in 50 updates (0.02 per frame), eased with
        /// EaseOutSine. Its scale grows to 0.5 during the first half, holds, shrinks after 0.9, and
        /// the globe is destroyed at 1.
        /// </summary>
        private class EnergyGlobe : Particle {
            private readonly Pool<EnergyGlobe> pool;
            private Vector2 start;
            private Vector2 target;
            private float absorbedRatio;

            private float scale;

            public EnergyGlobe(Level level, TextureSprite self, Pool<EnergyGlobe> pool) : base(level, self) {
                this.pool = pool;
                pos = self.Pos;
                self.SetScale(0);
                self.UpdateOffscreen = true;
            }

            /// <summary>
            /// Captures the current pos as the start point, so it must be called after the globe
            /// has been placed.
            /// </summary>
            public void SetTarget(Vector2 target) {
                this.target = target;
                start = pos;
                absorbedRatio = 0;
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                if (absorbedRatio < 0.5f) {
                    scale = scale.StepTowards(0.1f, 0.5f);
                } else if (absorbedRatio > 0.9f) {
                    scale = scale.StepTowards(0.2f, 0);
                }

                absorbedRatio += 0.02f;
                pos = Tween.ByFunction(start, target, absorbedRatio, Tween.EaseOutSine);
                self.SetScale(scale);
                self.SetPosition(pos);
                if (absorbedRatio >= 1) {
                    self.destroy();
                }
            }

            public override void Requeue() {
                // Resets scale so a reused globe grows from zero again. absorbedRatio is reset in
                // SetTarget instead.
                scale = 0;
                pool.Requeue(this);
            }
        }
    }
}
