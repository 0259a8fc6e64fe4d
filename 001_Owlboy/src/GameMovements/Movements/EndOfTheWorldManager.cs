/*
 * Animators and set pieces for an end-of-the-world sequence: a manager that fades a looping rumble
 * and camera shake toward targets, rising and drifting scenery pieces, a splash, a closing beam,
 * and a pulsing loop display. Much of the state moves gradually, with each Update stepping a
 * current value toward a target that callers set, so motion follows over later updates. EOWBeam
 * links to pieces named beam-1 and beam-2 and to every EOWCloudPiece registered as an interactor,
 * so those must exist before its LoadAdditionalContent runs; clouds and rising pieces register
 * themselves in their constructors.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements {
    public class EndOfTheWorldManager : SpriteAnimator {
        /// <summary>
        /// Amount shake moves toward targetShake per update.
        /// </summary>
        public float shakeDelta;
        public float shake;
        public float targetShake;

        readonly GameCue quake;

        /// <summary>
        /// Current cue volume; -96 acts as silent, since the cue starts only for targets above it
        /// and volume is pushed only while above it.
        /// </summary>
        float volume;
        float m_targetVolume;

        public EndOfTheWorldManager(Level level, TextureSprite self) : base(level, self) {
            quake = new GameCue("rumbleLoop");

            // Start at the -96 floor so nothing plays until a louder target is set.
            volume = m_targetVolume = -96;
        }

        public float TargetVolume {
            get => m_targetVolume;
            // A target above -96 starts the looped cue if idle, at the current rather than the
            // target volume, and Update ramps it from there; a lower target leaves the cue playing
            // while Update lowers volume, pushing no new value once it reaches -96.
            set {
                m_targetVolume = value;
                if (m_targetVolume > -96) {
                    if (!quake.IsPlaying())
                        quake.Play();
                    quake.SetVolume(volume);
                }
            }
        }

        public void Shatter() {
            level.portedLuaFunctions.PartClouds();
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            // 0.5 per update: going from -96 to 0 takes 192 updates.
            volume = Utility.StepTowards(volume, 0.5f, TargetVolume);
            if (volume > -96)
                quake.SetVolume(volume);

            shake = Utility.StepTowards(shake, shakeDelta, targetShake);
            // Every third tick, a whole-number shake of at least 1 re-triggers the camera shake;
            // values below 1 truncate to 0 and do nothing.
            if (level.ticks % 3 == 0 && (int)shake > 0)
                level.cam.SetWildShake((int)shake, 0.2f, 3);
        }
    }

    public class WorldEndRisingPiece : SpriteAnimator {
        Vector2 velocity;
        Vector2 pos;

        float targetSpeed;

        public WorldEndRisingPiece(Level level, TextureSprite self) : base(level, self) {
            // Keeps updating off screen so a piece goes on rising after it leaves view.
            self.UpdateOffscreen = true;
            // Position is kept as a float vector and written back each update, so small velocities
            // accumulate.
            pos = self.Pos;
            level.AddToInteractors(this);
        }

        public void Rise(float speed) {
            targetSpeed = speed;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            // The target is negated, so a positive speed moves the piece up the screen, eased
            // toward with factor 0.04.
            velocity.Y = Utility.EaseTowards(velocity.Y, 40 / 1000f, -targetSpeed);
            pos += velocity;

            self.SetPosition(pos);
        }
    }

    public class EOWSplash : SpriteAnimator {
        public EOWSplash(Level level, TextureSprite self) : base(level, self) {
            // Hidden and given its animation up front; Show makes it visible and plays animation
            // 0.
            self.Alpha = 0;
            self.CreateAnimations(level, 1);
            self.DefineAnimation(28, 0, 0, 0.12f);
        }

        public void Show() {
            self.Alpha = 1;
            self.Animator.PlayAnimation( 0, true );
        }
    }

    public class EOWOcean : SetPiece {
        List<EOWOceanPiece> oceanPieces;

        public EOWOcean(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
        }
    }

    public class EOWOceanPiece : SpriteAnimator {
        public EOWOceanPiece(Level level, TextureSprite self) : base(level, self) {
        }
    }

    public class EOWBeam : SpriteAnimator {
        readonly TextureSprite spanningSprite;

        EOWBeamPiece beamLeft;
        EOWBeamPiece beamRight;
        List<EOWCloudPiece> clouds;

        float shrinkRatio;
        float cloudBlend;

        public float TargetShrinkRatio;

        public EOWBeam(Level level, TextureSprite self) : base(level, self) {
            // Filler drawn between the two beam halves, in the same colour as the cloud blend
            // shader.
            spanningSprite = TextureSprite.CreateSprite(level, "white", 32, 32, self.Layer, true);
            spanningSprite.Tint = Color.FromNonPremultiplied(163, 163, 242, 255);
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            // Gathers every EOWCloudPiece the level holds as an interactor.
            clouds = level.Interactors.Are<EOWCloudPiece>();

            beamLeft = level.GetAnimator<EOWBeamPiece>("beam-1");
            beamRight = level.GetAnimator<EOWBeamPiece>("beam-2");

            SpriteList clouds02 = level.layerDictionary["clouds02"];
            beamLeft.self.Layer = clouds02;
            beamRight.self.Layer = clouds02;
            spanningSprite.Layer = clouds02;

            beamLeft.self.SetOriginX(beamLeft.self.Width); //We need these guys to touch, so set the origin point and nudge it back
            // With the left origin on its right edge and the right origin on its left edge, both
            // inner edges sit at the halves' X values.
            beamRight.self.SetOriginX(0);

            spanningSprite.Y = beamLeft.self.Y;
            spanningSprite.SetDestinationRectHeight(beamLeft.self.Height);

            SpanBetweenBeamSides();
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            // One-time switch: past a ratio of 0.3 the halves and filler move to this sprite's
            // layer and the clouds get a full blend, which then fades at 0.03 per update, reaching
            // 0 after 34 updates.
            if (shrinkRatio > 0.3f && beamLeft.self.Layer != self.Layer) {
                beamLeft.self.Layer = self.Layer;
                beamRight.self.Layer = self.Layer;
                spanningSprite.Layer = self.Layer;
                cloudBlend = 1;
            }

            cloudBlend = Utility.StepTowards(cloudBlend, 30 / 1000f, 0);
            foreach ( EOWCloudPiece cloud in clouds ) {
                cloud.Blend = cloudBlend;
            }

            float lastShrinkRatio = shrinkRatio;
            // Steps 0.02 per update, so from 0 the ratio reaches 0.3 after 15 updates and 1 after
            // 50.
            shrinkRatio = Utility.StepTowards(shrinkRatio, 20 / 1000f, TargetShrinkRatio);

            // Filler alpha rises with the ratio and is full at a ratio of 0.3.
            float fadeRatio = shrinkRatio / 0.3f;
            spanningSprite.Alpha = Tween.ByFunction(0, 1, fadeRatio, Tween.LinearTween);

            // Each half sits 350 pixels from centre when the ratio is 0.3 and closes in along an
            // ease-out curve as it grows.
            beamLeft.self.X = self.X - (int)Tween.ByFunction(350, 0, shrinkRatio - 0.3f, Tween.EaseOutSine);
            beamRight.self.X = self.X + (int)Tween.ByFunction(350, 0, shrinkRatio - 0.3f, Tween.EaseOutSine);

            // Comparing with the previous ratio schedules the slight shake once per crossing of 1,
            // not on every update at 1.
            if (lastShrinkRatio < 1 && shrinkRatio >= 1)
                Delay(60, SlightShake);

            SpanBetweenBeamSides();
        }

        void SlightShake() {
            level.cam.SetWildShake(3, 0.1f, 3);
        }

        void SpanBetweenBeamSides() {
            // Stretches the filler from the left half's right edge to the right half's left edge;
            // it runs after the halves move so the span matches their new places.
            spanningSprite.X = beamLeft.self.RealDestRect.Right;
            spanningSprite.SetDestinationRectWidth(beamRight.self.RealDestRect.Left - spanningSprite.X);
        }
    }

    public class EOWBeamPiece : SpriteAnimator {
        public EOWBeamPiece(Level level, TextureSprite self) : base(level, self) {
            // Drops the piece's existing animators and defines a single animation in their place.
            self.RemoveAnimator<LightweightAnimator>();
            self.RemoveAnimator<TextureSpriteAnimator>();
            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(5, -1, 0, 0.04f);
        }
    }

    public class EOWCloudPiece : SpriteAnimator {
        public bool Show;
        readonly BlendColorShader blend;

        Vector2 pos;
        Vector2 velocity;
        float m_blend;

        public EOWCloudPiece(Level level, TextureSprite self) : base(level, self) {
            // Same colour as the beam filler, starting at alpha 0.
            blend = new BlendColorShader(_spriteHandler, Color.FromNonPremultiplied(163, 163, 242, 255), 0);
            self.Shader = blend;
            Show = true;
            pos = self.Pos;
            level.AddToInteractors(this);
        }

        public float Blend {
            get => m_blend;
            set {
                m_blend = value;
                // Zero or less turns the effect off instead of drawing with a transparent shader;
                // EOWBeam sets this every update.
                if (m_blend > 0) {
                    self.UseEffect = true;
                    blend.Alpha = value;
                }
                else {
                    self.UseEffect = false;
                }
            }
        }

        /// <summary>
        /// Angle comes in degrees and is converted to radians before building the vector.
        /// </summary>
        public void SetVelocityWithDeg(float force, float degAngle) {
            velocity = Geometry.ToVector(force, Geometry.Rad(degAngle));
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            // Alpha moves 0.02 per update toward 1 or 0, a 50-update fade either way.
            int alphaTarget = Show ? 1 : 0;

            self.Alpha = Utility.StepTowards(self.Alpha, 20 / 1000f, alphaTarget);
            // Drift from SetVelocityWithDeg, applied every update in float space.
            pos += velocity;

            self.SetPosition( pos );
        }
    }

    class TheLoopLight : SpriteAnimator {
        float sinstep;

        public TheLoopLight(Level level, TextureSprite self) : base(level, self) {
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            // Alpha swings between 0 and 1; at 0.02 rad per update a full cycle takes about 314
            // updates.
            sinstep += 10 / 500f;
            self.Alpha = Geometry.Sin(sinstep) * 0.5f + 0.5f;
        }
    }

    class TheLoop : SpriteAnimator {
        readonly TextureSprite blackBackground;
        readonly TextureSprite centerBall;
        readonly TextureSprite orbitBall1;
        readonly TextureSprite orbitBall2;

        float sinStep;

        bool m_show;

        public TheLoop(Level level, TextureSprite self) : base(level, self) {
            blackBackground = TextureSprite.CreateSprite(level, "white", 32, 32, self.Pos, self.Layer);
            centerBall = TextureSprite.CreateSprite(level, "whiteCircle_256x256", 256, 256, self.Pos, self.Layer);
            orbitBall1 = TextureSprite.CreateSprite(level, "whiteCircle_256x256", 256, 256, self.Pos, self.Layer);
            orbitBall2 = TextureSprite.CreateSprite(level, "whiteCircle_256x256", 256, 256, self.Pos, self.Layer);

            // Black 640 by 360 backdrop, moved to the camera's top-left each update so it follows
            // the view.
            blackBackground.SetDestinationRectBounds(640, 360);
            blackBackground.Tint = Color.Black;

            centerBall.SetDestinationRectBounds(100, 100);
            orbitBall1.SetDestinationRectBounds(48, 48);
            orbitBall2.SetDestinationRectBounds(48, 48);

            centerBall.setOriginMiddle();
            orbitBall1.setOriginMiddle();
            orbitBall2.setOriginMiddle();

            self.UpdateOffscreen = true;
        }

        /// <summary>
        /// Toggles only the four helper sprites' visibility; Update keeps moving them either way.
        /// </summary>
        public bool Show {
            get => m_show;
            set {
                m_show = value;
                blackBackground.Visible = value;
                centerBall.Visible = value;
                orbitBall1.Visible = value;
                orbitBall2.Visible = value;
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            // Inactive loops skip all motion after the base update.
            if (!active) return;

            sinStep += 10 / 500f;
            blackBackground.X = level.cam.Left();
            blackBackground.Y = level.cam.Top();

            // The centre ball pulses between 80 and 120 pixels across.
            int size = (int)(Geometry.Sin(sinStep * 5) * 20 + 100);
            centerBall.SetDestinationRectBounds(size, size);
            centerBall.SetPosition(blackBackground.DestinationRect.Center);

            // Orbit 1 runs on a 150-pixel circle squashed to half height, then turned 45°, giving
            // a tilted ellipse around the centre ball; orbit 2 does the same with radius 200, half
            // width and an angle rate of 3 against 5.
            Vector2 orbitOffset1 = Geometry.ToVector(150, sinStep * 5);
            orbitOffset1.Y *= 0.5f;
            orbitOffset1 = Geometry.ToVector(orbitOffset1.Length(), Geometry.GetAngle(orbitOffset1) + Geometry.Rad(45));
            orbitBall1.SetPosition(centerBall.Pos + orbitOffset1);

            Vector2 orbitOffset2 = Geometry.ToVector(200, sinStep * 3);
            orbitOffset2.X *= 0.5f;
            orbitOffset2 = Geometry.ToVector(orbitOffset2.Length(), Geometry.GetAngle(orbitOffset2) + Geometry.Rad(45));
            orbitBall2.SetPosition(centerBall.Pos + orbitOffset2);
        }
    }
}
