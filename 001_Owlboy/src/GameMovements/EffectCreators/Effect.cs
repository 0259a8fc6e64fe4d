/*
 * Spawns short-lived sprite particles at a point in a level. An effect is set up by assigning its
 * properties after construction and then calling Create. Create builds the sprites, attaches
 * movement, fading and frame animators, and adds them to a sprite layer; from then on the sprites
 * run on their own. PixelParticleEffect and SpriteSprayEffect give each particle a random
 * direction inside a cone and a random speed, while LightPixelParticleEffect takes sprites from a
 * ParticleCreator and only places them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GamedevUtility;

using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EffectCreators {
	/// <summary>
	/// Base for the effects: it holds the level and the spawn point. Create does nothing here, and
	/// the subclasses override it.
	/// </summary>
	public class Effect {
        public Level level;
        public int x;
        public int y;

        public Effect(Level level, int x, int y) {
            this.level = level;
            this.x = x;
            this.y = y;
        }

        public virtual void Create() { 
        }
    }

    public class PixelParticleEffect : Effect {
        /// <summary>
        /// Create replaces this with a new list, so it holds only the sprites from the most recent
        /// call.
        /// </summary>
        public List<TextureSprite> CreatedSprites = null;

        public PixelParticleEffect(Level level, int x, int y, float angle)
            : base(level, x, y) {
            this.Amount = 1;
            this.Angle = angle;
            // Starts empty, but Create indexes it for every particle, so at least one colour must
            // be added before Create or the lookup throws.
            this.Colors = new List<Color>();
            this.MinSpeed = this.MaxSpeed = 1;
            this.FadeOut = 0.025f;
            Layer = level.spriteLayer;
        }

        public int Amount { get; set; }

        public float Angle { get; set; }

        public float OffsetAngle { get; set; }

        public int Offset { get; set; }

        public List<Color> Colors { get; set; }

        public float MinSpeed { get; set; }

        public float MaxSpeed { get; set; }

        public float Friction { get; set; }

        public float FadeOut { get; set; }

        public float GravityForce { get; set; }

        public SpriteList Layer { get; set; }

        public bool DontOffsetYAxis { get; set; }

        public bool DontOffsetXAxis { get; set; }

        public int? ZOrder { get; set; }

        public int FadeOutDelay { get; set; }

        public int? Type { get; set; }

        public override void Create() {
            CreatedSprites = new List<TextureSprite>();

            for (int i = 0; i < Amount; ++i) {
                TextureSprite particle = null;
                int? lightAnimIndex = null;

                // The random pick is written back into Type, so the first particle decides the
                // type for every later particle and for later Create calls too. Set Type
                // beforehand to choose one.
                Type = Type ?? (Utility.Randomize(5));

                switch (Type) {
                    case 0:
                        particle = new TextureSprite(level.sprites, 2, 2, new string[] { "spr_whitePixel_2x2" });
                        break;
                    case 1:
                        particle = new TextureSprite(level.sprites, 2, 2, new string[] { "Effects\\sprParticle1_2x2_strip13" });
                        // lightAnimIndex is the last frame index of the strip, one below the frame
                        // count in the asset name (13 frames give 12). Type 0 and the default use
                        // a single still pixel and get no frame animator.
                        lightAnimIndex = 12;
                        break;
                    case 2:
                        particle = new TextureSprite(level.sprites, 2, 2, new string[] { "Effects\\sprParticle2_2x2_strip33" });
                        lightAnimIndex = 32;
                        break;
                    case 3:
                        particle = new TextureSprite(level.sprites, 2, 2, new string[] { "Effects\\sprParticle3_2x2_strip5" });
                        lightAnimIndex = 4;
                        break;
                    case 4:
                        particle = new TextureSprite(level.sprites, 2, 2, new string[] { "Effects\\sprParticle4_2x2_strip10" });
                        lightAnimIndex = 9;
                        break;
                    default:
                        particle = new TextureSprite(level.sprites, 2, 2, new string[] { "spr_whitePixel_2x2" });
                        break;
                }

                particle.SpriteRenderer.loadTexture();
                particle.setOriginMiddle();
                particle.SetScale(1 + Utility.Random(1));
                // Picks a colour index from 0 to Count-1 by flooring a random float.
                int randomColor = (int)System.Math.Floor(Utility.Random(Colors.Count));
                particle.Tint = Colors[randomColor];

                // Angle is in radians and OffsetAngle in degrees. The direction is Angle plus
                // OffsetAngle minus a random amount up to twice OffsetAngle, so Angle 0 and
                // OffsetAngle 30 give a direction between -30° and +30°.
                float angle = (Angle + (Utility.ToRadians(OffsetAngle) - Utility.Random(Utility.ToRadians(OffsetAngle) * 2)));

                // Offset moves the start point along the particle's own direction, so particles
                // begin on a ring of that radius. Each Dont flag keeps its axis at the spawn point
                // instead.
                if (!DontOffsetXAxis) {
                    particle.X = (int)(x + Offset * Math.Cos(angle));
                } else {
                    particle.X = x;
                }

                if (!DontOffsetYAxis) {
                    particle.Y = (int)(y + Offset * Math.Sin(angle));
                } else {
                    particle.Y = y;
                }

                // Fades by FadeOut per step once FadeOutDelay steps have passed. The constructor
                // default of 0.025 takes 40 steps to remove an alpha of 1.
                FadeOutAndDestroy d = new FadeOutAndDestroy(this.level.sprites, this.FadeOut, particle, false);
                d.delaySteps = FadeOutDelay;
                particle.AddAnimator(d);

                this.Layer.AddSprite(particle);

                if (ZOrder != null) {
                    particle.zOrder = (int)ZOrder;
                } else {
                    // Without an explicit ZOrder the particle gets 200001.
                    particle.zOrder = 200001;
                }

                if (lightAnimIndex != null) {
                    LightweightAnimator anim = new LightweightAnimator(this.level, particle);
                    anim.Speed = 0.12f;
                    anim.MaxFrame = (int)lightAnimIndex;
                    particle.AddAnimator(anim);
                }

                ParticleMovement mover = new ParticleMovement(this.level.sprites, particle);
                // Speed falls between MinSpeed and MaxSpeed, both 1 by default, and is split into
                // horizontal and vertical parts along the same angle used for the offset.
                float speed = MinSpeed + Utility.Random(MaxSpeed - MinSpeed);
                mover.hspeed = speed * (float)Math.Cos(angle);
                mover.vspeed = speed * (float)Math.Sin(angle);
                mover.gravity = this.GravityForce;
                // The same Friction applies on both axes, while GravityForce acts only through the
                // mover's gravity.
                mover.frictionX = this.Friction;
                mover.frictionY = this.Friction;
                particle.AddAnimator(mover);

                particle.AddAnimator(new DeleteOffScreen(this.level, particle));

                CreatedSprites.Add(particle);
            }
        }
    }

    public class LightPixelParticleEffect : Effect {
        /// <summary>
        /// Supplies the 2x2 white sprites. Its texture is loaded once in the constructor and reused
        /// by every Create.
        /// </summary>
        private ParticleCreator creator;

        public LightPixelParticleEffect(Level level, int x, int y)
            : base(level, x, y) {

            this.creator = new ParticleCreator(level, "white", 2, 2);
            this.creator.LoadTexture();

            this.Layer = level.spriteLayer;
        }

        /// <summary>
        /// The constructor never sets this, so it stays 0 and Create makes no sprites until a
        /// caller sets it.
        /// </summary>
        public int Amount { get; set; }

        public SpriteList Layer { get; set; }

        public List<TextureSprite> RecentlyCreatedSprites { get; set; }

        public override void Create() {
            base.Create();

            // A fresh list per call, holding only this call's sprites. They all sit on the spawn
            // point, and no motion is added here.
            RecentlyCreatedSprites = new List<TextureSprite>(Amount);

            for (int i = 0; i < Amount; ++i) {
                TextureSprite s = this.creator.GetSprite();

                s.X = this.x;
                s.Y = this.y;
                s.Layer = this.Layer;

                RecentlyCreatedSprites.Add(s);
            }
        }
    }

    public class SpriteSprayEffect : Effect {
        private string sprName;
        private TextureSpriteAnimator anim;
        private int? animRepeatFrame;
        /// <summary>
        /// Animators from the latest Create, kept so AnimRepeatFrame can update them after
        /// creation. The list is cleared at the start of each Create.
        /// </summary>
        private List<TextureSpriteAnimator> anims = new List<TextureSpriteAnimator>();

        private string[] info;
        private int width;
        private int height;

        public SpriteSprayEffect(Level level, string sprName, int x, int y)
            : base(level, x, y) {

            this.sprName = sprName;
            this.Layer = level.spriteLayer;
            Amount = 1;
            Alpha = 1;
            Gravity = 0;
            this.FadePerStep = 0.02f;

            // The name is split at underscores and the letter x to read size and frame count. For
            // example, "dust_8x6_strip4" gives width 8, height 6 and, after "strip" is removed, 4
            // frames. Any other x or underscore in the name shifts these parts.
            this.info = sprName.Split(new char[] { '_', 'x' });
        }

        public int X { get { return x; } set { x = value; } }
        public int Y { get { return y; } set { y = value; } }

        public int Amount { get; set; }

        public float Angle { get; set; }

        public float AngleOffset { get; set; }

        public float Offset { get; set; }

        public float FadePerStep { get; set; }

        public int? Width { get; set; }
        public int? Height { get; set; }

        public int? MaxFrames { get; set; }

        public float MinSpeed { get; set; }
        public float MaxSpeed { get; set; }

        public float Friction { get; set; }

        public float Gravity { get; set; }

        public float? Scale { get; set; }

        public float Alpha { get; set; }
        public Color? Tint { get; set; }

        public SpriteList Layer { get; set; }

        /// <summary>
        /// The getter returns the stored value or, if none was set, the RepeatFrame of the last
        /// animator built by Create, which needs Create to have run. The setter stores the value
        /// for future Create calls and pushes it to the latest batch.
        /// </summary>
        public int AnimRepeatFrame {
            get { return this.animRepeatFrame ?? this.anim.RepeatFrame; }
            set {
                this.animRepeatFrame = value;
                foreach (TextureSpriteAnimator a in this.anims) {
                    a.RepeatFrame = value;
                }
            }
        }

        public override void Create() {
            base.Create();

            this.anims.Clear();

            for (int i = 0; i < this.Amount; ++i) {
                // Explicit Width and Height win over the sizes parsed from the name.
                width = Width ?? int.Parse(info[1]);
                height = Height ?? int.Parse(info[2]);

                // The frame count is MaxFrames if set, otherwise the number after "strip" in a
                // fourth name part, otherwise 1 for a still sprite.
                int MaxFrame = 1;
                if (MaxFrames != null) {
                    MaxFrame = (int)MaxFrames;
                } else if (info.Length > 3) {
                    MaxFrame = MaxFrames ?? int.Parse(info[3].Remove(0, 5));
                }

                TextureSprite cracker = new TextureSprite(level.sprites, width, height, new string[] { sprName });
                cracker.SpriteRenderer.loadTexture();

                // Direction and start offset work as in PixelParticleEffect: Angle is in radians
                // and AngleOffset in degrees on each side.
                float angle = (Angle + (Utility.ToRadians(AngleOffset) - Utility.Random(Utility.ToRadians(AngleOffset) * 2)));
                cracker.X = (int)(x + Offset * Math.Cos(angle));
                cracker.Y = (int)(y + Offset * Math.Sin(angle));

                cracker.Tint = Tint ?? Color.White;
                cracker.Alpha = Alpha;
                if (Scale != null) {
                    cracker.SetScale((float)Scale);
                }

                anim = new TextureSpriteAnimator(level.sprites, 1);
                anim.setAnimationDetails(0, MaxFrame, 0, 0, 0.09f, -1, "");
                anim.setAnimation(0);
                if (this.animRepeatFrame != null) {
                    anim.RepeatFrame = (int)this.animRepeatFrame;
                }
                this.anims.Add(anim);
                // Each sprite starts on a random frame, so a spray of several sprites doesn't
                // animate in step.
                anim.CurrentFrame = (int)Utility.Random(MaxFrame);
                anim.active = true;

                // Fades by FadePerStep each step, 0.02 by default.
                FadeOutAndDestroy fader = new FadeOutAndDestroy(this.level.sprites, FadePerStep, cracker);

                ParticleMovement mover = new ParticleMovement(this.level.sprites, cracker);
                float speed = MinSpeed + Utility.Random(MaxSpeed - MinSpeed);
                mover.hspeed = speed * (float)Math.Cos(angle);
                mover.vspeed = speed * (float)Math.Sin(angle);
                mover.gravity = this.Gravity;
                mover.frictionX = this.Friction;
                mover.frictionY = this.Friction;
                cracker.AddAnimator(mover);

                // The mover, frame animator and fader are all attached before the sprite joins the
                // layer.
                cracker.AddAnimator(anim);
                cracker.AddAnimator(fader);
                cracker.AddToLayer(this.Layer);
            }
        }
    }
}
