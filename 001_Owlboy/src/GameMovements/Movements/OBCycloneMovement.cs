/*
 * Drives a vertical cyclone column made of ten stacked animated sprites that follow the owlboy
 * sprite horizontally, sway on offset sine waves and fade in or out. Show starts the animators and
 * the fade-in. Hide only sets a flag, and Update fades everything out and switches itself off once
 * every column sprite has reached zero alpha. While active, the column hurts the hero on contact
 * and spawns speed lines across the view. Independently of activity, Update moves rising wind
 * particles and ramps a wind sound and camera shake through one shared 0 to 1 wind ratio.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class OBCycloneMovement : SpriteAnimator
    {
        /// <summary>
        /// Ten column sprites: the level-created one at index 0 plus nine copies stacked below it.
        /// The same count sizes offsetX, sinStep and anims, is subtracted from the hit width and is
        /// passed to each wind particle's animator.
        /// </summary>
        private const int NumberOfSprites = 10;
        /// <summary>
        /// Y at which wind particles are created before they rise 3 pixels per tick.
        /// </summary>
        private const int WindParticleSpawnHeight = 400;

        private readonly List<HorizontalSpeedlineMovement> speedLineList;
        private readonly List<TextureSprite> cycloneSprites;
        private readonly List<TextureSprite> windParticles;
        private readonly TextureSpriteAnimator[] anims;
        private readonly TextureSprite owlboy;
        private readonly GameCue windCue;
        /// <summary>
        /// Per-sprite sine phase, seeded with the sprite index so neighbouring segments sway out of
        /// step, one radian apart.
        /// </summary>
        private readonly float[] sinStep;
        private readonly int[] offsetX;
        private int baseX;
        private bool hide;
        private int step;
        private float windSinStep;
        /// <summary>
        /// Shared 0 to 1 ramp that sets both the wind volume and the camera shake strength.
        /// </summary>
        private float windAmountRatio;
        private int speedLineCooldown;
        private bool speedLinesVisible;

        public OBCycloneMovement(Level level, TextureSprite self, TextureSprite owlboy)
            : base(level, self)
        {
            this.owlboy = owlboy;
            this.baseX = owlboy.X;

            this.cycloneSprites = new List<TextureSprite>();
            this.offsetX = new int[NumberOfSprites];
            this.anims = new TextureSpriteAnimator[NumberOfSprites];
            this.speedLineList = new List<HorizontalSpeedlineMovement>();
            this.windParticles = new List<TextureSprite>();

            self.SpriteRenderer.loadTexture();
            // Origin at the top middle, so X is the column centre and each sprite hangs down from
            // its Y.
            self.origin = new Vector2(self.Width/2, 0);
            self.UpdateOffscreen = true;
            this.baseX = self.X;
            self.Y = 0;
            self.SendToFront = true;

            level.layerDictionary["aboveLayer"].AddSprite(self);
            this.cycloneSprites.Add(self);

            // Add animator to first sprite, which is the one created by the level engine
            this.anims[0] = new TextureSpriteAnimator(level.sprites, 1)
            {
                active = false
            };
            this.anims[0].setAnimationDetails(0, 4, -1, 0, 0.12f);
            self.AddAnimator(this.anims[0]);

            for (int i = 1; i < NumberOfSprites; i++)
            {
                // Copies share the first sprite's texture and size and start transparent. Sprite i
                // sits at i times the height, so the ten form one continuous column from Y 0.
                var sprite = new TextureSprite(level.sprites, self.Texture, self.Width, self.Height);
                sprite.SpriteRenderer.loadTexture();
                sprite.Alpha = 0;
                sprite.origin = new Vector2(self.Width / 2, 0);
                this.baseX = sprite.X = self.X;
                sprite.Y = i*self.Height;
                sprite.SendToFront = true;

                level.layerDictionary["aboveLayer"].AddSprite(sprite);
                this.cycloneSprites.Add(sprite);

                this.anims[i] = new TextureSpriteAnimator(level.sprites, 1)
                {
                    active = false
                };
                this.anims[i].setAnimationDetails(0, 4, -1, 0, 0.09f);
                sprite.AddAnimator(this.anims[i]);
            }

            this.sinStep = new float[NumberOfSprites];
            for (int i = 0; i < NumberOfSprites; i++)
            {
                this.sinStep[i] = i;
            }

            this.windCue = new GameCue("Windy");
            // The wind cue starts at -96, the same floor used when the wind ratio is 0, so it
            // plays silently until the ratio ramps up.
            this.windCue.SetVolume(-96);
        }

        public bool Right
        {
            get;
            set;
        }

        public override void Update(Sprite parent)
        {
            // Captured first so that wind, shake and particles follow the hide flag even after the
            // animator has deactivated.
            bool doWind = !this.hide;

            if (this.active)
            {
                this.baseX = this.owlboy.X;

                for (int i = 0; i < NumberOfSprites; i++)
                {
                    // Example: a phase of 1.0 gives sin 0.84 times 15, truncated to 12 pixels. The
                    // phase advances 0.1 per tick, so each segment sways within 15 pixels either
                    // side over about 63 ticks.
                    this.offsetX[i] = (int)(Math.Sin(this.sinStep[i])*15);
                    this.sinStep[i] += 0.1f;
                }

                for (int i = 0; i < NumberOfSprites; i++)
                {
                    this.cycloneSprites[i].X = this.baseX + this.offsetX[i];
                }

                // Fade-in is slow and fade-out fast: from 0 at 0.002 per tick a segment needs 250
                // ticks to reach 0.5, while hiding from 0.5 takes 5 ticks at 0.1.
                float targetAlpha = this.hide ? 0 : 0.5f;
                float fadeStep = this.hide ? 0.1f : 0.002f;

                bool stop = true;
                foreach (var c in this.cycloneSprites)
                {
                    // stop is taken from each alpha before this tick's step, so deactivation comes
                    // on the tick after every segment has reached 0.
                    stop &= c.Alpha <= 0;
                    c.Alpha = Utility.StepTowards(c.Alpha, fadeStep, targetAlpha);
                }

                if (stop && this.hide)
                {
                    foreach (var anim in this.anims)
                        anim.active = false;
                    this.active = false;
                }

                this.CheckCollisions();
                this.UpdateSpeedLines();
                step++;
            }

            this.UpdateParticles();
            // The wind ratio moves 0.02 per tick, so going fully from silent to full, or back,
            // takes 50 ticks.
            this.windAmountRatio = Utility.StepTowards(this.windAmountRatio, 0.02f, doWind ? 1 : 0);

            // The cue is restarted whenever it is not playing, so it keeps sounding for as long as
            // Update runs, and only the volume decides whether it is heard.
            if (!this.windCue.IsPlaying())
            {
                this.windCue.Play();
            }

            this.windCue.SetVolume(Geometry.Lerp(-96, AudioManager.MaxVolume, this.windAmountRatio));
            // Example: a ratio of 0.5 gives a lerp of 2.5, truncated to a shake of 2. Shakes are
            // issued on every third level tick and stop once the ratio drops below 0.2, where the
            // lerp falls under 1.
            int wind = (int)Geometry.Lerp(0, 5, this.windAmountRatio);
            if (wind > 0 && this.level.ticks % 3 == 0)
            {
                this.level.cam.SetWildShake(wind, 0.2f, 3);
            }
        }

        private void CheckCollisions()
        {
            // Hit box is centred on baseX, ten pixels narrower than the sprite, and runs from the
            // top of the map down its full height.
            int width = this.self.Width - NumberOfSprites;
            Rectangle cyclone = new Rectangle(this.baseX - width / 2, 0, width, GameInfo.mapSize.Y.Floor());

            // Contact only hurts once the first segment is at least 0.3 alpha, which from 0 at
            // 0.002 per tick takes 150 ticks after Show.
            bool playerRequisites = this.cycloneSprites[0].Alpha >= 0.3f;
            if (playerRequisites && cyclone.Intersects(this.level.hero.collisionRect))
            {
                this.level.heroMove.HurtPlayer(20, true, false, true, 30, this.self, 30, 0, 0, 0, false, "sndHit");
            }
        }

        public void Show()
        {
            this.active = true;
            this.hide = false;
            // Every segment animation is restarted at frame 0, so the column animates in step
            // after each Show.
            foreach (var anim in this.anims)
            {
                anim.active = true;
                anim.setAnimation(0, false, 0);
            }
        }

        public void Hide()
        {
            // Only the flag changes; Update does the fade-out and the deactivation.
            this.hide = true;
        }

        private void UpdateSpeedLines()
        {
            // Add speed lines
            if (!this.hide)
            {
                // The first visible tick only marks speed lines as on. The cooldown starts at 0,
                // so the next tick spawns the first line, and after that one spawns every second
                // tick.
                if (!this.speedLinesVisible)
                {
                    this.speedLinesVisible = true;
                }
                else
                {
                    this.speedLineCooldown--;
                    if (this.speedLineCooldown <= 0)
                    {
                        this.speedLineCooldown = 2;

                        var rect = this.level.cam.ViewRect;
                        // Lines start just outside the view and travel 15 pixels per tick across
                        // it. When Right is false they start at the right edge and move left;
                        // otherwise they start left of the view and move right.
                        int xPos = !this.Right ? rect.Right : rect.X - this.self.Width;
                        int yPos = rect.Y + Utility.Randomize(rect.Height);

                        var frontWalls = this.level.layerDictionary["walls"];
                        var aboveLayer = this.level.layerDictionary["aboveLayer"];

                        // Each line is put at random on one of three layers with a matching depth:
                        // front walls at 0.4, the sprite layer at 1 and the above layer at 2.
                        int rand = Utility.Randomize(3);
                        float depth = 1;
                        SpriteList layer = this.level.spriteLayer;

                        switch (rand)
                        {
                            case 0:
                                depth = 0.4f;
                                layer = frontWalls;
                                break;
                            case 1:
                                depth = 1;
                                layer = this.level.spriteLayer;
                                break;
                            case 2:
                                depth = 2;
                                layer = aboveLayer;
                                break;
                        }

                        var speedLine = TextureSprite.CreateSprite(this.level,
                            "levels\\dream\\speedLines_22x182", 22, 182, xPos, yPos, layer);

                        speedLine.angle = -(float)Rad.PiOverTwo;
                        speedLine.Alpha = this.cycloneSprites[0].Alpha;

                        var speedAnim = new HorizontalSpeedlineMovement(this.level, speedLine, depth);
                        float velocity = this.Right ? 15 : -15;
                        speedAnim.velocityX = velocity;
                        speedLine.AddAnimator(speedAnim);

                        speedLine.IsFlipped = Utility.Randomize(1f) > 0.5f;

                        this.speedLineList.Add(speedAnim);
                    }
                }
            }
            else
            {
                // Cleanup runs once, on the first hidden tick. Lines that are already fully
                // transparent are destroyed and removed, and the index steps back so the next
                // entry is not skipped.
                if (this.speedLinesVisible)
                {
                    this.speedLinesVisible = false;

                    bool stop = true;

                    for (int i = 0; i < this.speedLineList.Count; i++)
                    {
                        var speedLine = this.speedLineList[i];

                        if (speedLine.self.Alpha > 0)
                            stop = false;
                        else
                        {
                            speedLine.self.destroy();
                            this.speedLineList.Remove(speedLine);
                            i--;
                        }
                    }

                    // When no remaining line has any alpha, the list is emptied.
                    if (stop)
                    {
                        this.speedLineList.Clear();
                    }

                    if (AudioManager.isSoundPlaying("sndGustyWindLoop"))
                    {
                        AudioManager.stopSound("sndGustyWindLoop");
                    }
                }
            }

            // Lines get twice the column alpha, so the column's full 0.5 maps to 1 and fading the
            // column fades them too.
            float lineAlpha = this.cycloneSprites[0].Alpha * 2f;
            foreach (var speedLine in this.speedLineList)
                speedLine.alphaCoeff = lineAlpha;
        }

        private void UpdateParticles()
        {
            // Add new particles
            if (!this.hide)
            {
                // step advances only while the column is active, so a new particle appears every
                // fifth active tick.
                if (this.step % 5 == 0)
                {
                    var layer = this.level.layerDictionary["aboveLayer"];
                    var particle = TextureSprite.CreateSprite(this.level,
                        "Effects\\sprParticle4_2x2_strip10", 2, 2, layer);
                    particle.Alpha = 0.5f;
                    particle.Y = WindParticleSpawnHeight;

                    var animator = new LightweightAnimator(this.level, particle, NumberOfSprites, 0.12f, false, true);
                    particle.AddAnimator(animator);

                    this.windParticles.Add(particle);
                }

                for (int i = 0; i < this.windParticles.Count; i++)
                {
                    var particle = this.windParticles[i];

                    // Particles fade in by 0.03 per tick while their Y is above 150 and fade out
                    // by 0.05 once they rise past it. Rising 3 pixels a tick from 400, they reach
                    // 150 after about 84 ticks.
                    if (particle.Y > 150)
                    {
                        if (particle.Alpha < 0.5f)
                            particle.Alpha += 0.03f;
                    }
                    else if (particle.Alpha > 0)
                    {
                        particle.Alpha -= 0.05f;
                    }
                }
            }
            else
            {
                bool stop = true;

                for (int i = 0; i < this.windParticles.Count; i++)
                {
                    var particle = this.windParticles[i];

                    if (particle.Alpha > 0)
                    {
                        particle.Alpha -= 0.02f;
                        stop = false;
                    }
                }

                // After hiding, each particle fades at 0.02 per tick, and the list is dropped only
                // once all of them have reached zero.
                if (stop)
                {
                    this.windParticles.Clear();
                }
            }

            for (int i = 0; i < this.windParticles.Count; i++)
            {
                var windParticle = this.windParticles[i];
                // Each particle follows the shared wind phase shifted by its list index, swaying
                // up to 60 pixels either side of the column centre.
                windParticle.X = this.baseX + (int)(Math.Sin(this.windSinStep + i) * 60);
                windParticle.Y -= 3;
            }

            this.windSinStep += 0.1f;
        }
    }
}
