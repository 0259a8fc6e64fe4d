/*
 * Runs a rising lava surface: a 1000 by 600 sprite kept 128 pixels left of the screen's left edge.
 * Its Y is moved by a float position and a velocity that, after StartRising, eases toward a target
 * set by how far the hero is above it. Each Update spawns surface particles, hurts the hero on
 * contact, splashes bullets, and sends the gunner out of danger. It then writes the new Y into the
 * sprite and its collision, web-exclusion and obstacle rectangles, and lays the 102-pixel surface
 * and boil tiles across it. StartRising also builds the layered chase sprites, which read
 * GetSpeedY to rise with it.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.BulletMovements;
    using Owlboy.GameMovements.EnemyMovements;
    using Owlboy.GameMovements.NPCMovements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.ScreenManagement.Renderers;
    using System.Collections.Generic;

    public class LavaFillerMovement : SpriteAnimator, ITwigWebbableExcluder
    {
        private Sprite hero;
        private List<TextureSprite> lavaList;
        private List<TextureSprite> lavaBoilList;
        /// <summary>
        /// Particle tints; one is picked at random for each particle.
        /// </summary>
        private List<Color> lavaColors;
        private bool _rise;
        private bool lavaParticlesActive;
        private float offsetX;
        /// <summary>
        /// _yPos keeps the exact float height while the sprite only gets its truncated Y, so
        /// sub-pixel velocity still adds up.
        /// </summary>
        private float _yPos;
        /// <summary>
        /// Vertical speed per update; negative moves up. Chase layers add it to their own Y through
        /// GetSpeedY.
        /// </summary>
        private float _yVeloicty;
        private float riseSpeedFactor = 1;

        public float offsetSpeed = 1;
        public float offsetTargetSpeed = 1;

        private Area webExcludeArea;

        /// <summary>
        /// Only its Y is written after construction, following the sprite each update.
        /// </summary>
        public Rectangle collisionRect;

        public LavaFillerMovement(Level level, TextureSprite self) : base(level, self)
        {
            this.movementType = "LavaFillerMovement";

            this.lavaColors = new List<Color>
            {
                new Color(255, 186, 38),
                new Color(251, 111, 18),
                new Color(214, 48, 28)
            };

            this.collisionRect = new Rectangle();
            this.hero = level.hero;
            // From here on, self in this constructor is MovementCreator.currentSprite, not the
            // argument passed in.
            self = MovementCreator.currentSprite;

            this.lavaList = new List<TextureSprite>();

            self.SetDestinationRectWidth(1000);
            self.SetDestinationRectHeight(600);

            self.Width = 1000;
            self.Height = 600;

            self.zOrder = -99999;

            self.origin = Vector2.Zero;

            self.SetCollisionDefinition(new Rectangle(0, 0, 1000, 600));

            this.lavaList = new List<TextureSprite>();
            this.lavaBoilList = new List<TextureSprite>();

            // Creates ten surface tiles and ten boil tiles at x = 0, 102, and so on up to 918;
            // Update indexes both lists together, so they must stay the same length.
            for (int i = 0; i < 1000; i += 102)
            {
                this.CreateLavaTop(i);
                this.CreateLavaBoiling(i);
            }

            this.active = true;

            self.UpdateOffscreen = true;
            // _yPos starts from the sprite's Y, so the first Update does not move it while
            // velocity is 0.
            this._yPos = self.Y;
            this._yVeloicty = 0;

            self.Layer.sortList = true;

            this.lavaParticlesActive = true;
            this.riseSpeedFactor = 1;

            this.webExcludeArea = new Area(self.collisionRect);

            // The obstacle is the collision definition shifted by (0, 50); Update refreshes it as
            // the lava moves.
            self.SetObstacleRect(GetObstacleRect());
            self.ObstacleEnabled = true;

            level.AddToInteractors(this);
        }

        private Rectangle GetObstacleRect()
        {
            return this.self.collisionDefinition.WithOffset(0, 50);
        }

        private void CreateLavaTop(int x)
        {
            // Each tile starts on a random one of its 18 frames, so neighbouring tiles are out of
            // step.
            TextureSprite textureSprite = TextureSprite.CreateSprite(this._spriteHandler, "levels\\dungeon2\\sprLavaSurface_102x15_strip18", 102, 15, x, self.Y, this.self.Layer, true);
            textureSprite.origin = Vector2.Zero;
            textureSprite.zOrder = 30000;
            textureSprite.CreateAnimations(this.level, 1, true);
            textureSprite.DefineAnimation(18, -1, 0, 0.12f, -1, "");
            textureSprite.Animator.CurrentFrame = Utility.Randomize(18);

            this.lavaList.Add(textureSprite);
        }

        private void CreateLavaBoiling(int x)
        {
            TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "levels\\dungeon2\\lavafillers\\sprLavaBoilLoop_102x132_strip8", 102, 132, x, self.Y, this.self.Layer, true);
            textureSprite.origin = Vector2.Zero;
            textureSprite.zOrder = 30000;
            textureSprite.CreateAnimations(this.level, 2, true);
            textureSprite.DefineAnimation(8, -1, 0, 0.12f, -1, "");
            textureSprite.DefineAnimation(3, 0, 0, 0.12f, 0, "");

            // Every other tile (x = 0, 204, 408, 612, 816) gets the first start texture; the rest
            // get the second.
            if (x % 204 == 0)
            {
                textureSprite.AddTextures(this.level, "levels\\dungeon2\\lavafillers\\", new string[] { "sprLavaBoilStart1_102x132_strip3" });
            }
            else
            {
                textureSprite.AddTextures(this.level, "levels\\dungeon2\\lavafillers\\", new string[] { "sprLavaBoilStart2_102x132_strip3" });
                textureSprite.Animator.SetFrameToJumpTo(1, 4);
            }

            this.lavaBoilList.Add(textureSprite);
            // Boil tiles stay hidden until StartBoil.
            textureSprite.Visible = false;
        }

        public LavaFillerMovement(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            // animationsOff defaults to false when the argument is absent.
            Option<bool> option = args.GetMaybe<bool>("animationsOff");
            bool animationsOff = option.OrElse(false);

            if (animationsOff)
            {
                // Stops the surface tile animators and particle spawning; the boil tiles are left
                // as they are.
                foreach (var lavaSprite in this.lavaList)
                {
                    Option<TextureSpriteAnimator> spriteAnimatorOption = Option.ToOption(lavaSprite.Animator);
                    spriteAnimatorOption.Try((anim) => anim.active = false);
                }

                this.lavaParticlesActive = false;
            }
        }

        public void StartBoil()
        {
            // Switches from surface to boiling: particles off, camera shake, surface tiles hidden,
            // and every boil tile shown and restarted on animation 1.
            this.lavaParticlesActive = false;
            this.offsetSpeed = 0;
            this.offsetTargetSpeed = 0;
            this.level.cam.SetWildShake(16, 0.3f, 3, null);

            foreach (TextureSprite lavaSprite in this.lavaList)
            {
                lavaSprite.Visible = false;
            }

            foreach (TextureSprite lavaBoilSprite in this.lavaBoilList)
            {
                lavaBoilSprite.Visible = true;
                lavaBoilSprite.Animator.setAnimation(1, true, 0);
            }
        }

        public void StopParticles()
        {
            this.lavaParticlesActive = false;
        }

        public void StartRising()
        {
            // Chase layers are created only on the first call; later calls just resync _yPos to
            // the sprite and keep rising.
            if (!this._rise)
            {
                // Ten sprites are made: front and stretch pairs on p12, the middle pair on p11,
                // the back pair on p07 and the parallax pair on p04, each pair as an unflipped and
                // a flipped copy.
                SpriteList lavaParallaxLayer = level.layerDictionary["p04"];
                SpriteList lavaBackLayer = level.layerDictionary["p07"];
                SpriteList lavaMiddleLayer = level.layerDictionary["p11"];
                SpriteList lavaFrontLayer = level.layerDictionary["p12"];

                string lavaBack = "Levels\\Dungeon2\\LavaFillers\\sprLavaFillerBack_372x299";
                string lavaFront = "Levels\\Dungeon2\\LavaFillers\\sprLavaFillerFront_788x147";
                string lavaStretch = "Levels\\Dungeon2\\LavaFillers\\sprLavaFill";

                // Create the right one
                TextureSprite lavaSpriteRightFront = TextureSprite.CreateSprite(level, lavaBack, 372, 299, 4240, 4125, lavaFrontLayer, true);
                lavaSpriteRightFront.AddAnimator(new LavaChaseFillerFront(level, lavaSpriteRightFront, this, false));

                // Create the stretch one
                TextureSprite lavaStretchRightFront = TextureSprite.CreateSprite(_spriteHandler, lavaStretch, 1, 1, 4240, 4423, lavaFrontLayer, true);
                lavaStretchRightFront.AddAnimator(new LavaFillerStretch(level, lavaStretchRightFront, this, false));

                // Create the left one
                TextureSprite lavaSpriteLeftFront = TextureSprite.CreateSprite(level, lavaBack, 372, 299, 4240, 4125, lavaFrontLayer, true);
                lavaSpriteLeftFront.AddAnimator(new LavaChaseFillerFront(level, lavaSpriteLeftFront, this, true));

                // Create the stretch one
                TextureSprite lavaStretchLeftFront = TextureSprite.CreateSprite(_spriteHandler, lavaStretch, 1, 1, 4240, 4423, lavaFrontLayer, true);
                lavaStretchLeftFront.AddAnimator(new LavaFillerStretch(level, lavaStretchLeftFront, this, true));

                // Create the right middle one
                TextureSprite lavaSpriteMiddleRight = TextureSprite.CreateSprite(level, lavaFront, 788, 147, 3853, 3750, lavaMiddleLayer, true);
                lavaSpriteMiddleRight.AddAnimator(new LavaChaseFillerMiddle(level, lavaSpriteMiddleRight, this, false));

                // Create the left middle one
                TextureSprite lavaSpriteMiddleLeft = TextureSprite.CreateSprite(level, lavaFront, 788, 147, 3917, 3750, lavaMiddleLayer, true);
                lavaSpriteMiddleLeft.AddAnimator(new LavaChaseFillerMiddle(level, lavaSpriteMiddleLeft, this, true));

                // Create the right back one
                TextureSprite lavaSpriteRightBack = TextureSprite.CreateSprite(level, lavaBack, 372, 299, 2450, 2300, lavaBackLayer, true);
                lavaSpriteRightBack.AddAnimator(new LavaChaseFillerBack(level, lavaSpriteRightBack, this, false));

                // Create the left back one
                TextureSprite lavaSpriteLeftBack = TextureSprite.CreateSprite(level, lavaBack, 372, 299, 2450, 2300, lavaBackLayer, true);
                lavaSpriteLeftBack.AddAnimator(new LavaChaseFillerBack(level, lavaSpriteLeftBack, this, true));

                // Create the right parallax one
                TextureSprite lavaSpriteRightParallax = TextureSprite.CreateSprite(level, lavaBack, 372, 299, 1437, 1200, lavaParallaxLayer, true);
                lavaSpriteRightParallax.AddAnimator(new LavaChaseFillerParallax(level, lavaSpriteRightParallax, this, false));

                // Create the left parallax one
                TextureSprite lavaSpriteLeftParallax = TextureSprite.CreateSprite(level, lavaBack, 372, 299, 1437, 1200, lavaParallaxLayer, true);
                lavaSpriteLeftParallax.AddAnimator(new LavaChaseFillerParallax(level, lavaSpriteLeftParallax, this, true));
            }

            this._yPos = this.self.Pos.Y;
            this._rise = true;
        }

        public float GetSpeedY()
        {
            return this._yVeloicty;
        }

        /// <summary>
        /// Jumps the surface to y without changing the current velocity.
        /// </summary>
        public void Lower(int y)
        {
            this._yPos = y;
            this.self.Y = (int)this._yPos;
        }

        public void SetRiseSpeedFactor(float speedFactor)
        {
            this.riseSpeedFactor = speedFactor;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // X is re-anchored every update, 128 pixels left of the screen's left edge, so the
            // 1000-pixel sprite moves with the camera.
            parent.X = level.cam.getLeftScreenX() - 128;

            if (active)
            {
                // At most one particle per update, and only while the lava's collision rectangle
                // is in view.
                if (level.cam.IsInCurrentView(this.self.collisionRect))
                {
                    this.CreateLavaParticle();
                }

                if (_rise)
                {
                    // The target speed grows with the hero's height above the surface: boost = 2 *
                    // distance / 125, clamped to [0, 2], and target = -(1 + boost) *
                    // riseSpeedFactor. Example with factor 1: a hero 60 px above gives boost 0.96
                    // and target -1.96; 125 px or more gives -3; level with or below the surface
                    // gives -1.
                    int distanceToHero = parent.Y - this.level.hero.Y;
                    float speedBoost = 2f * (distanceToHero / 125f);
                    speedBoost = Utility.Clamp(speedBoost, 0f, 2f);
                    float targetSpeed = -(1f + speedBoost);

                    targetSpeed *= riseSpeedFactor;

                    // Speeds up by 0.02 and slows down by 0.05 per update. Both checks run in the
                    // same update, so when the 0.02 step crosses the target, the 0.05 step follows
                    // at once: v = -1.00 with target -1.01 gives -1.02 and then -0.97.
                    if (_yVeloicty > targetSpeed)
                    {
                        this._yVeloicty -= 0.02f;
                    }

                    if (_yVeloicty < targetSpeed)
                    {
                        this._yVeloicty += 0.05f;
                    }
                }

                // Contact hurts the hero for 10000, with a splash at the hero's X just under the
                // surface; the health check skips this once health is no longer above 0.
                if (this.hero.collisionRect.Intersects(parent.collisionRect) && level.CurrentPlayerInfo.currentHealth > 0)
                {
                    AudioManager.PlaySound("LavaFillerSplash", "splash");
                    this.level.effects.CreateLavaSplash(new Vector2(this.hero.X, this.self.Y + 8), this.self.Layer);
                    this.level.heroMove.HurtPlayer(10000, true, true, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
                }

                for (int i = 0; i < this.level.bulletList.Values.Count; i++)
                {
                    Sprite sprite = this.level.bulletList.Values[i];

                    // Visible bullets not already marked for deletion splash when they touch the
                    // lava, and all but SpreadFireBullet ones are destroyed. A SpreadFireBullet
                    // bullet therefore splashes again on each update it overlaps.
                    if (sprite.collisionRect.Intersects(this.self.collisionRect) && sprite.Visible && !sprite.ShouldDelete())
                    {
                        AudioManager.PlaySound("LavaFillerBulletSplash", "splash");
                        this.level.effects.CreateLavaSplash(new Vector2(sprite.X, this.self.Y + 8), this.self.Layer);
                        if (!sprite.HasAnimator<SpreadFireBullet>())
                        {
                            sprite.destroy();
                        }
                    }
                }

                TextureSprite sprGunner = this.level.sprGunner;
                // The gunner is splashed and teleported away once its Y is greater than the lava's
                // Y.
                if (sprGunner != null
                    && sprGunner.X > -1000
                    && sprGunner.Y > parent.Y
                    )
                {
                    AudioManager.PlaySound("LavaFillerSplash", "splash");
                    this.level.effects.CreateLavaSplash(new Vector2(sprGunner.X, this.self.Y + 8), this.self.Layer);
                    this.level.CurrentGunnerMovement.TeleportOutOfDanger();
                }
            }

            // Velocity is applied even when inactive, so the surface keeps moving at its last
            // speed.
            this._yPos += this._yVeloicty;

            parent.Y = (int)this._yPos;
            this.collisionRect.Y = parent.Y;

            this.webExcludeArea.X = this.self.collisionRect.X;
            this.webExcludeArea.Y = this.self.collisionRect.Y;
            this.webExcludeArea.Width = this.self.collisionRect.Width;
            this.webExcludeArea.Height = this.self.collisionRect.Height;

            // Refreshes the obstacle rectangle so it follows the surface.
            this.self.ObstacleCollisionList[0] = this.GetObstacleRect();

            if (this.lavaParticlesActive)
            {
                // Tiles drift by 0.25 plus the size of the vertical speed each update, and wrap
                // after one tile width: at speed -2 that is 2.25 per update, passing 102 on the
                // 46th update.
                this.offsetX += 0.25f + Utility.Abs(_yVeloicty);

                if (this.offsetX > 102)
                {
                    this.offsetX = 0;
                }
            }

            for (int j = 0; j < this.lavaList.Count; j++)
            {
                // Tiles are snapped to a 102-pixel grid, so they stay fixed in the level as X
                // follows the camera. Example: X = 250 gives snapOffset 46 and a first tile at 204
                // plus the drift. C# keeps the sign of %, so X = -50 gives a first tile at 0.
                int snapOffset = parent.X % 102;
                int x = parent.X + (j * 102) - snapOffset + Utility.Floor(this.offsetX);
                int y = parent.Y - 4;

                this.lavaList[j].SetPosition(x, y);
                // Boil tiles sit 45 pixels above the surface tiles, which sit 4 pixels above
                // parent.Y.
                this.lavaBoilList[j].SetPosition(x, y - 45);
            }
        }

        private void CreateLavaParticle()
        {
            if (!this.lavaParticlesActive)
            {
                return;
            }

            var selfRect = this.self.collisionRect;
            // Particles spawn at a random point in an 8-pixel band starting at the collision
            // rectangle's top.
            Rectangle particleRect = new Rectangle(selfRect.X, selfRect.Y, selfRect.Width, 8);

            int x = particleRect.X + Utility.Randomize(particleRect.Width);
            int y = particleRect.Y + Utility.Randomize(particleRect.Height);

            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, x, y, this.self.Layer, true);
            LightweightAnimator lightweightAnimator = new LightweightAnimator(level, textureSprite, 13, 0.12f, false, true);
            lightweightAnimator.CurrentFrame = Utility.Randomize(13);
            textureSprite.AddAnimator(lightweightAnimator);
            textureSprite.setOriginMiddle();

            int lavaColorIndex = Utility.Randomize(lavaColors.Count);
            textureSprite.Tint = lavaColors[lavaColorIndex];

            FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(level.sprites, 0.05f, textureSprite);
            textureSprite.AddAnimator(fadeOutAndDestroy);

            // Drawn above the surface and boil tiles, whose zOrder is 30000.
            textureSprite.zOrder = 300001;

            var particleMovement = new ParticleMovement(level.sprites, textureSprite);
            // Launched upward at speed 1 and pulled back by gravity 0.05, while FadeOutAndDestroy
            // and DeleteOffScreen remove it.
            particleMovement.vspeed = -1f;
            particleMovement.gravity = 0.05f;
            particleMovement.frictionY = 0.025f;
            textureSprite.AddAnimator(particleMovement);

            textureSprite.AddAnimator(new DeleteOffScreen(level, textureSprite));
        }

        /// <summary>
        /// The only exclusion area is the copy of the collision rectangle made in the last Update.
        /// </summary>
        public IEnumerable<Area> GetExcludedRects()
        {
            yield return this.webExcludeArea;
        }
    }
}
