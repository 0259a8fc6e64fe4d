/*
 * Builds and drives a layered space backdrop for camera room 5: scrolling cloud bands, two
 * planets, five star fields, a flickering large star and two dark gradient bands, plus a
 * full-screen surface with a PsychedelicShader and a looping ambience cue. All backdrop pieces are
 * IActivatable and sit in showParts. Each Update pushes the current Show value to every piece, and
 * each piece fades its own alpha. Each Update also animates the shader and ramps the sound volume.
 * Setting Show switches the AirDustManager found in LoadAdditionalContent to the opposite state.
 * The constructor must set fightRoom before the Get* helpers run, because they position everything
 * from it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Owner of the backdrop; its own sprite carries the Gradients animator, and Show is the single
    /// switch for the whole effect.
    /// </summary>
    class SickBackgroundBro : SpriteAnimator
    {
        /// <summary>
        /// Pairs a top and a bottom gradient sprite; only gradient2's alpha is stepped, and
        /// gradient1 copies it so both bands fade together.
        /// </summary>
        class Gradients : SpriteAnimator, IActivatable
        {
            readonly TextureSprite gradient1;
            readonly TextureSprite gradient2;
            bool show;

            public Gradients(Level level, TextureSprite gradient1, TextureSprite gradient2) : base(level, gradient1)
            {
                this.gradient1 = gradient1;
                this.gradient2 = gradient2;
                gradient1.Alpha = 0;
                gradient2.Alpha = 0;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                if (show)
                {
                    // From zero this reaches full alpha after 50 updates; hiding drops it to zero
                    // at once, so the bands fade in but cut out.
                    gradient2.Alpha = gradient2.Alpha.StepTowards(0.02f, 1f);
                }
                else
                {
                    gradient2.Alpha = 0;
                }

                gradient1.Alpha = gradient2.Alpha;
            }

            public void Activate(Option<string> argument)
            {
                show = true;
            }

            public void Deactivate(Option<string> argument)
            {
                show = false;
            }
        }

        /// <summary>
        /// A single planet sprite that stays in place and fades in when shown.
        /// </summary>
        class ScrollingBit : SpriteAnimator, IActivatable
        {
            readonly float velX;
            float x;
            bool show;

            public ScrollingBit(Level level, TextureSprite self, float velX) : base(level, self)
            {
                this.velX = velX;
                this.x = self.X;
                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // Rewritten from the stored x every update.
                self.X = (int)x;
                if (show)
                {
                    self.Alpha = self.Alpha.StepTowards(0.02f, 1f);
                }
                else
                {
                    self.Alpha = 0;
                }
                // Visibility follows show directly, so a hidden planet disappears immediately even
                // mid-fade.
                self.Visible = show;
            }

            public void Activate(Option<string> argument)
            {
                show = true;
            }

            public void Deactivate(Option<string> argument)
            {
                show = false;
            }
        }

        /// <summary>
        /// Tiles copies of one cloud texture across the room and slides them left at a steady rate;
        /// the sprite passed in only anchors the layer and Y, and the tiles are separate sprites.
        /// </summary>
        class ScrollingClouds : SpriteAnimator, IActivatable
        {
            public bool Show;
            readonly TextureSprite[] clouds;
            readonly float speed;
            readonly int width;
            readonly float minX;
            float offsetX;

            public ScrollingClouds(Level level, TextureSprite self, string textureName, int width, int height, Room room, float speed) : base(level, self)
            {
                this.speed = speed;
                this.width = width;

                var scrollScale = self.Layer.scrollingCoeff.X;
                // Room left edge mapped into this layer's parallax space, pulled a further half
                // screen left so the first tile covers the screen when the camera sits at the
                // room's left edge.
                minX = room.minX * scrollScale - level.cam.getRealScreenWidth() / 2;

                var roomWidth = room.maxX - room.minX;
                // Integer division plus two spare tiles covers the room plus the scroll offset: a
                // room 1000 wide with 320-wide tiles gives 3 + 2 = 5 tiles.
                var count = (roomWidth / width) + 2;

                clouds = new TextureSprite[count];
                for (int i = 0; i < clouds.Length; i++)
                {
                    var x = (int)(minX + i * width);
                    var y = self.Y;

                    var cloud = TextureSprite.CreateSprite(level, textureName, width, height, x, y, self.Layer, true);
                    clouds[i] = cloud;
                }

                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                offsetX -= speed;
                // Keeps offsetX within (-width, 0]. Snapping back by exactly one tile width looks
                // seamless because every tile is identical. At speed 0.02 and width 320, one cycle
                // takes 16000 updates.
                if (offsetX <= -width)
                {
                    offsetX += width;
                }

                for (int i = 0; i < clouds.Length; i++)
                {
                    var cloud = clouds[i];
                    // Tiles are laid out edge to edge from minX, and all share the same offset.
                    cloud.X = (int)(minX + i * width + offsetX);

                    if (Show)
                    {
                        cloud.Alpha = cloud.Alpha.StepTowards(0.02f, 1f);
                    }
                    else
                    {
                        cloud.Alpha = 0;
                    }
                    
                    cloud.Visible = Show;
                }
            }

            public void Activate(Option<string> argument)
            {
                Show = true;
            }

            public void Deactivate(Option<string> argument)
            {
                Show = false;
            }
        }

        /// <summary>
        /// A field of 30 stars scattered over the room's parallax-scaled area, all drifting left
        /// and wrapping back to the right edge.
        /// </summary>
        class ScrollingStars : SpriteAnimator, IActivatable
        {
            /// <summary>
            /// A single star; it only moves when its owning ScrollingStars ticks it.
            /// </summary>
            class Star : SpriteAnimator, ITickable
            {
                bool m_show;
                public float minX;
                public float maxX;
                readonly float scroll;
                float x;
                int fadeDelay;

                public bool show
                {
                    get => m_show;
                    set
                    {
                        if (!value && m_show)
                        {
                            fadeDelay = 300;
                        }
                        m_show = value;
                    }
                }

                public Star(Level level, TextureSprite self, float scroll) : base(level, self)
                {
                    this.scroll = scroll;
                    x = self.X;
                    self.UpdateOffscreen = true;
                    self.Visible = false;
                }

                public override void Update(Sprite parent)
                {
                    base.Update(parent);

                    // Tick raises active only around its own call, so any other call to Update
                    // returns early here; this stops a star being advanced twice per update.
                    if (!active)
                    {
                        return;
                    }

                    x -= scroll;
                    self.X = (int)x;

                    if (show)
                    {
                        self.Visible = true;
                        self.Alpha = self.Alpha.StepTowards(0.02f, 1f);
                    }
                    else
                    {
                        // Hiding keeps the current alpha, so a star shown again resumes from that
                        // alpha instead of fading in from zero.
                        self.Visible = false;
                    }

                    // Once fully past the left bound, the star jumps back to maxX and scrolls in
                    // again, so the field never empties.
                    if (self.RealDestRect.Right < minX)
                    {
                        x = maxX;
                        self.X = (int)x;
                    }
                }

                public void Tick()
                {
                    active = true;
                    Update(self);
                    active = false;
                }
            }

            const int NumStars = 30;
            readonly Star[] stars;
            bool show;

            public ScrollingStars(Level level, TextureSprite self, string tex, int w, int h, Room room, float scroll) : base(level, self)
            {
                stars = new Star[NumStars];
                var scale = self.Layer.scrollingCoeff;
                var halfW = level.cam.getRealScreenWidth() / 2;
                // The horizontal span is the room widened by half a screen on each side, scaled by
                // the layer's scroll coefficient, so stars cover the view from either room edge.
                var minX = (int)((room.minX - halfW) * scale.X);
                var maxX = (int)((room.maxX + halfW) * scale.X);
                var maxHeight = (int)((room.maxY - room.minY) * scale.Y);
                var spawnRect = new Rectangle(minX, room.minY, maxX - minX, maxHeight);
                for (int i = 0; i < stars.Length; i++)
                {
                    var rnd = Utility.Randomize(1f);
                    // The ease-in curve keeps most values small, so stars bunch toward the
                    // vertical middle of the band and thin out near the top and bottom.
                    var randomHalfHeight = Tween.ByFunction(0, 1, rnd, Tween.EaseInSine);

                    var halfHeight = (int)(maxHeight * 0.5f);
                    var centerY = spawnRect.Center.Y;
                    var flip = Utility.Randomize(1f) < 0.5f;
                    // A coin flip picks above or below centre, so the field is spread evenly on
                    // both sides.
                    var randomOffsetY = flip ? halfHeight * randomHalfHeight : -halfHeight * randomHalfHeight;

                    var x = spawnRect.X + Utility.Randomize(spawnRect.Right - spawnRect.X);
                    var y = (int)(centerY + randomOffsetY);

                    var starSprite = TextureSprite.CreateSprite(level, tex, w, h, x, y, self.Layer, true);
                    var animator = new Star(level, starSprite, scroll);

                    animator.minX = minX;
                    animator.maxX = maxX;

                    starSprite.AddAnimator(animator);
                    stars[i] = animator;
                }

                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                foreach (var star in stars)
                {
                    star.Tick();
                    // Set after Tick, so a change in show reaches the stars one update late.
                    star.show = show;
                }
            }

            public void Activate(Option<string> argument)
            {
                show = true;
            }

            public void Deactivate(Option<string> argument)
            {
                show = false;
            }
        }

        /// <summary>
        /// A single large star. Its alpha flickers by a random amount every update, and while shown
        /// it ramps toward a base of 0.9.
        /// </summary>
        class LargeStar : SpriteAnimator, IActivatable
        {
            float baseAlpha;
            bool show;

            public LargeStar(Level level, TextureSprite self) : base(level, self)
            {
                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                if (show)
                {
                    baseAlpha = baseAlpha.StepTowards(0.02f, 0.9f);
                }
                else
                {
                    // A base below zero while hidden offsets the random flicker added below,
                    // keeping the hidden alpha at or near zero.
                    baseAlpha = -0.1f;
                }

                self.Alpha = baseAlpha + Utility.Randomize(0.1f);
            }

            public void Activate(Option<string> argument)
            {
                show = true;
            }

            public void Deactivate(Option<string> argument)
            {
                show = false;
            }
        }

        public SickBackgroundBro(Level level, TextureSprite self) : base(level, self)
        {
            // Resolved in layerNames order, so the indexes used below (0 to 10) depend on that
            // array's order.
            var layers = layerNames
                .Select(s => level.layerDictionary[s]).ToArray();

            // add the roomfill overlay
            var winSize = GameInfo.GameResolution.AsPoint();
            // The shader surface is sized to the game resolution and stays hidden and inactive
            // until Show first turns on.
            drawSurface = TextureSprite.CreateSprite(level, "white", 32, 32, self.Layer, true);
            drawSurface.SetDestinationRectBounds(winSize.X, winSize.Y);
            shader = new PsychedelicShader(level.sprites, drawSurface, level.cam);
            drawSurface.Shader = shader;
            drawSurface.UseEffect = true;
            drawSurface.Shader.Active = false;
            drawSurface.Visible = false;

            showParts = new List<IActivatable>();
            // Every backdrop piece is placed relative to this room, so it must be set before the
            // Get* calls below.
            fightRoom = level.cam.roomList[5];
            // Scroll speeds rise from the far layers to the near ones (0.02 up to 0.8), which
            // gives the parallax depth.
            var cloud1 = GetCloud("stars_320x90", 320, 90, 210, layers[0], 0.02f);
            var bit1 = GetBit("planet1_28x29", 28, 29, -160, 250, 0.04f, layers[1]);
            var cloud2 = GetCloud("clouds1_320x90", 320, 90, 210, layers[2], 0.06f);
            var bit2 = GetBit("planet2_60x44", 60, 44, -60, 257, 0.08f, layers[3]);
            var cloud3 = GetCloud("clouds2_320x90", 320, 90, 210, layers[4], 0.1f);
            var stars5 = GetStars("star5_3x3", 3, 3, 0.15f, layers[5]);
            var stars4 = GetStars("star4_5x5", 5, 5, 0.2f, layers[6]);
            var stars3 = GetStars("star3_9x7", 9, 7, 0.3f, layers[7]);
            var stars2 = GetStars("star2_11x9", 11, 9, 0.5f, layers[8]);
            var stars1 = GetStars("star1_19x13", 19, 13, 0.8f, layers[9]);
            var star0 = GetLargeStar("star0_137x41", 137, 41, layers[10]);
            // The gradient shares layer 10 with the large star; rows 290 and 380 are offsets from
            // the gradient sprites' own origins.
            var gradient = GetFade(290, 380, layers[10]);
            // These twelve parts are the full set that Update turns on and off.
            AddShowPart(cloud1, bit1, cloud2, bit2, cloud3, stars5, stars4, stars3, stars2, stars1, star0, gradient);
            sound = new GameCue("ambienceCreepy");

            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Looked up here rather than in the constructor; the Show setter only touches it when
            // the lookup found one.
            airDustManager = level.GetAnimator<AirDustManager>("AirDustManager");
        }

        void AddShowPart(params IActivatable[] parts)
        {
            foreach (var part in parts)
            {
                showParts.Add(part);
            }
        }

        LargeStar GetLargeStar(string tex, int w, int h, SpriteList layer)
        {
            var fileName = @"Levels\OwlboyLibrary\_Stars\" + tex;
            var x = 0;
            // The vertical middle of the fight room: with minY 100 and maxY 500 this gives 300,
            // and the star centre sits at 334.
            var halfHeight = (fightRoom.minY + (fightRoom.maxY - fightRoom.minY) * 0.5f);
            var y = (int)(halfHeight) + 34;
            var starSprite = TextureSprite.CreateSprite(level, fileName, w, h, x, y, layer, true);
            starSprite.setOriginMiddle();
            starSprite.Layer = layer;

            var animator = new LargeStar(level, starSprite);
            starSprite.AddAnimator(animator);
            return animator;
        }

        ScrollingBit GetBit(string texture, int width, int height, int offsetX, int offsetY, float velX, SpriteList layer)
        {
            var file = @"Levels\OwlboyLibrary\_Stars\" + texture;
            var pos = GetPosition(fightRoom, offsetX, offsetY, layer);
            var sprite = TextureSprite.CreateSprite(level, file, width, height, pos, layer);
            sprite.Layer = layer;
            // Passes zero for the horizontal speed.
            var animator = new ScrollingBit(level, sprite, 0);
            sprite.AddAnimator(animator);
            return animator;
        }

        ScrollingClouds GetCloud(string texture, int width, int height, int offsetY, SpriteList layer, float scroll)
        {
            var file = @"Levels\OwlboyLibrary\_Stars\" + texture;
            var pos = GetPosition(fightRoom, 0, offsetY, layer);
            // A hidden 32x32 placeholder that only carries position and layer; ScrollingClouds
            // creates the visible tiles itself.
            var sprite = new TextureSprite(_spriteHandler, "sprite", 32, 32);
            sprite.Visible = false;
            sprite.SetPosition(pos);
            sprite.Layer = layer;
            var animator = new ScrollingClouds(level, sprite, file, width, height, fightRoom, scroll);
            sprite.AddAnimator(animator);
            return animator;
        }

        ScrollingStars GetStars(string texture, int width, int height, float scroll, SpriteList layer)
        {
            var file = @"Levels\OwlboyLibrary\_Stars\" + texture;
            var sprite = TextureSprite.CreateSprite(level, @"Levels\OwlboyLibrary\_Stars\" + texture, width, height, 0, 0, layer, true);
            var animator = new ScrollingStars(level, sprite, file, width, height, fightRoom, scroll);
            sprite.AddAnimator(animator);
            return animator;
        }

        Vector2 GetPosition(Room room, int offsetX, int offsetY, SpriteList layer)
        {
            var scale = layer.scrollingCoeff;
            // The room's top-left corner in this layer's parallax space: room minX 1000 with
            // coefficient 0.5 and offsetX -160 gives x = 340.
            var minX = room.minX * scale.X;
            var minY = room.minY * scale.Y;

            var x = (int)(offsetX + minX);
            var y = (int)(offsetY + minY);

            return new Vector2(x, y);
        }

        public bool Show
        {
            get => m_show;
            set
            {
                m_show = value;
                if (airDustManager.HasValue)
                {
                    // Air dust runs only while the backdrop is hidden.
                    airDustManager.Value.active = !value;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Re-sent every update, not only when Show changes, so each part always matches Show.
            if (Show)
            {
                foreach (var part in showParts)
                {
                    part.Activate(null);
                }
            }
            else
            {
                foreach (var part in showParts)
                {
                    part.Deactivate(null);
                }
            }

            if (Show)
            {
                time += 0.02f;
                shader.Time = time;
                var mid = new Vector2(0.5f, 0.5f);
                // The three centres sit on a circle around (0.5, 0.5) whose radius swings slowly
                // between -1 and 2; at time 0 the radius is 0.5.
                var sin = 0.5f + Geometry.Sin(time * 0.0001f) * 1.5f;
                var f = time * 0.2f;
                shader.mid1 = mid + Geometry.ToVector(sin, f);
                // Offsets of one third and two thirds of a turn keep the three centres 120 degrees
                // apart as they rotate together.
                shader.mid2 = mid + Geometry.ToVector(sin, f + (float)(Rad.TwoPi / 3f));
                shader.mid3 = mid + Geometry.ToVector(sin, f + (float)((Rad.TwoPi / 3f) * 2f));
                // The shader fades in to 0.2 alpha over about 10 updates; hue climbs 0.2 every
                // update with no wrap here.
                shader.alpha = shader.alpha.StepTowards(0.02f, 0.2f);
                shader.hue += 0.2f;
                // The red wavelength grows without limit as time runs, while green oscillates
                // between -100 and 100.
                shader.WaveLengthR = 100 + (time / 90f) * 100;
                shader.WaveLengthG = Geometry.Sin(time / 90f) * 100;
                shader.RippleSize = 250 + Geometry.Sin(time) * 50;
                shader.UpdateEffect();
                // Moved to the camera position every update so the overlay stays over the screen.
                drawSurface.SetPosition((int)level.cam.x, (int)level.cam.y);
                drawSurface.Shader.Active = true;
                drawSurface.Visible = true;
                drawSurface.UpdateOffscreen = true;
                drawSurface.Alpha = 0.5f;

                // Restarts the cue whenever it has finished, so the ambience loops for as long as
                // Show stays on.
                if (!sound.IsPlaying())
                {
                    sound.Play();
                }
            }
            else
            {
                // The shader fades out faster than it fades in: from 0.2 in steps of 0.08 it
                // reaches 0 in three updates (0.12, 0.04, 0), and only then is the surface hidden.
                shader.alpha = shader.alpha.StepTowards(0.08f, 0);
                if (shader.alpha <= 0)
                {
                    drawSurface.Shader.Active = false;
                    drawSurface.Visible = false;
                }

                if (sound.IsPlaying())
                {
                    // Stops at once, so the volume ramp below mainly affects starting the sound.
                    sound.Stop();
                }
            }

            {
                volRatio = volRatio.StepTowards(0.02f, Show ? 1 : 0);
                var min = -96f;
                var max = AudioManager.MaxVolume;
                // Linear mapping from -96 up to AudioManager.MaxVolume: a ratio of 0.5 lands
                // halfway between the two, reached 25 updates after Show turns on.
                var volume = min + (max - min) * volRatio;
                sound.SetVolume(volume);
            }
        }

        /// <summary>
        /// Builds one 1x50 texture whose alpha rises row by row from 0 at the top to about 249 at
        /// row 49. It is used as two full-screen-width bands: the top band hangs upward from
        /// topOffsetY, and the bottom band is flipped and extends down from botOffsetY. Both are
        /// dark at the inner edge and transparent toward the outside.
        /// </summary>
        Gradients GetFade(int topOffsetY, int botOffsetY, SpriteList layer)
        {
            var w = 1;
            var h = 50;
            var textureData = new Color[w * h];
            float ratio = 0;
            var dRatio = 1f / h;

            for (int i = 0; i < h; i++)
            {
                // Ratio grows by 1/50 per row, so row 49 gets 255 * 0.98, truncated to about 249;
                // the band is never fully opaque.
                var alpha = (int)(255 * ratio);
                textureData[i] = new Color(0, 0, 0, alpha);
                ratio += dRatio;
            }

            var texture = TextureHandler.GenerateTexture(w, h, CurrentLoadHandle);
            texture.SetData(textureData);

            // Starts half a screen left of x = 0 and is stretched to one full screen width.
            var x = -level.cam.getRealScreenWidth() / 2;
            var width = level.cam.getRealScreenWidth();
            var topGradient = new TextureSprite(_spriteHandler, texture);
            topGradient.spriteID = "TopGradient";
            topGradient.Width = w;
            topGradient.Height = h;
            topGradient.X = x;
            topGradient.Y = topOffsetY;
            topGradient.SetSourceRect(0, 0, w, h);
            topGradient.SetDestinationRectBounds(width, h);
            topGradient.Layer = layer;
            // Origin at the bottom-left, so the band sits above topOffsetY and its darkest row
            // touches that line.
            topGradient.origin = new Vector2(0, h);

            var botGradient = new TextureSprite(_spriteHandler, texture);
            botGradient.spriteID = "BotGradient";
            botGradient.Width = w;
            botGradient.Height = h;
            botGradient.X = x;
            botGradient.Y = botOffsetY;
            botGradient.SetSourceRect(0, 0, w, h);
            botGradient.SetDestinationRectBounds(width, h);
            botGradient.Layer = layer;
            // The vertical flip puts the darkest row on top, touching botOffsetY, and fades out
            // downward.
            botGradient.flipped = SpriteEffects.FlipVertically;

            var animator = new Gradients(level, topGradient, botGradient);
            // Attached to this object's own sprite rather than either gradient sprite, so it
            // updates along with the backdrop.
            self.AddAnimator(animator);
            return animator;
        }

        #region Vars
        /// <summary>
        /// Order matters: the constructor picks layers by index in this order.
        /// </summary>
        readonly string[] layerNames = new string[]
        {
            "StarBackgroundLayer",
            "SmallPlanetLayer",
            "MidCloudsLayer",
            "LargePlanetLayer",
            "DarkCloudsLayer",
            "Stars1",
            "Stars2",
            "Stars3",
            "Stars4",
            "Stars5",
            "LargeStarLayer",
        };
        readonly TextureSprite drawSurface;
        readonly PsychedelicShader shader;
        readonly GameCue sound;
        readonly List<IActivatable> showParts;
        readonly Room fightRoom;
        /// <summary>
        /// Empty when LoadAdditionalContent finds no AirDustManager; Show checks it before use.
        /// </summary>
        Option<AirDustManager> airDustManager;
        /// <summary>
        /// Advances 0.02 per update only while shown, and drives all shader motion.
        /// </summary>
        float time;
        /// <summary>
        /// Fades from 0 to 1 while shown and back to 0 while hidden, in steps of 0.02.
        /// </summary>
        float volRatio;
        bool m_show;
        #endregion
    }
}
