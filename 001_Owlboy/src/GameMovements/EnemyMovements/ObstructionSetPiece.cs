/*
 * Spawns breakable obstructions along the chase slope and smashes them when the guardian hits one.
 * ObstructionSetPieceManager places groups of PerSpawn sprites from a point offset from the
 * camera's bottom-left, and tests each active sprite against the guardian every Update. On the
 * first hit it hides that sprite and fires star explosions, rock debris, a screen flash, camera
 * shake and a sound. The nested ChaseSmashedObstacleParticle and StarExplosion drive the pooled
 * debris and bursts.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ObstructionSetPiece : SetPiece
    {
        public ObstructionSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
        }
    }

    public class ObstructionSetPieceManager : SlopeSetPieceManager<ObstructionSetPiece>
    {
        private readonly Pool<ReuseSprite> rocks;
        private readonly Pool<ReuseSprite> starExplosions;

        private readonly SpriteList aboveLayer;
        private readonly SpriteList particleBack;

        private GuardianInChaseScene guardian;

        private bool hasRoared;

        public ObstructionSetPieceManager(Level level, TextureSprite self)
            : base(level, self, 600, 20, "aboveLayer", -10000)
        {
            int id;
            ColorSwap rockRecolor = level.GetColorSwap(out id, "orangerockparticle");
            this.rocks = Pool.SharedSprites<ChaseSmashedObstacleParticle>("smashedObstacle", level,
                200, Sprites.LargeBrownRocks);

            // Only rocks not yet recolored get the orange rock swap, so a rock that already
            // carries a recolor keeps it.
            foreach(ReuseSprite rock in this.rocks)
            {
                if(!rock.TexRenderer.Recolored)
                {
                    rock.Recolor(rockRecolor);
                }
            }

            this.starExplosions = Pool.SharedSprites<StarExplosion>("starExplosion", level,
                50,
                "Effects\\Explosions\\explodeStar_128x128_strip2", 128, 128);

            this.aboveLayer = level.layerDictionary["aboveLayer"];
            this.particleBack = level.layerDictionary["ParticleBack"];

            this.XOffset = 700;
            // Starts inactive. An XOffset of 700 places spawns 700 right of the camera's left
            // edge.
            this.active = false;
        }

        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int MaxDistanceFromTop { get; set; }
        public int MaxDistanceFromBottom { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // The guardian is fetched from the timing manager on the first Update and then kept.
            if(guardian == null)
            {
                GuardianChaseTimingManager guardianTiming = (GuardianChaseTimingManager) level.vars;
                this.guardian = guardianTiming.Guardian;
            }

            foreach(TextureSprite spr in this.activeSprites)
            {
                if(Collision(guardian.self, spr))
                {
                    // Hide it to disable any future collisions.
                    spr.Alpha = 0f;

                    // The burst is centred 20 right of and 40 above the guardian's position, and
                    // rocks are placed inside the 40 by 40 square around that centre.
                    Point center = new Point(guardian.self.X + 20, guardian.self.Y - 40);
                    Rectangle rect = new Rectangle(center.X - 20, center.Y - 20, 40, 40);

                    Vector2 velocity = guardian.Velocity;

                    for(int i = 0; i < 20; i++)
                    {
                        int maxDist = 91, maxDist2 = 146;

                        // Each star lands at the centre plus a random length up to 91 along 45°
                        // and up to 146 along 135°, which spreads the stars over a parallelogram;
                        // each star inherits the guardian's velocity.
                        Vector2 add = Geometry.ToVector(Utility.Randomize(maxDist), Rad.FromDeg(45f));
                        Vector2 add2 = Geometry.ToVector(Utility.Randomize(maxDist2), Rad.FromDeg(135f));

                        Vector2 position = Utility.AsVector2(center)
                            + add + add2;

                        Option<ReuseSprite> maybeSpr = this.starExplosions.PlaceParticle(position, this.aboveLayer);
                        // When the pool returns no sprite, that star or rock is skipped.
                        if(maybeSpr.HasValue)
                        {
                            ReuseSprite explosionSpr = maybeSpr.Value;
                            BaseParticle explosion = explosionSpr.MustGetAnimator<BaseParticle>();

                            explosion.Velocity = velocity;
                        }
                    }

                    for(int i = 0; i < 20; i++)
                    {
                        // About half the rocks go to aboveLayer in white, and the rest to
                        // ParticleBack in gray.
                        bool off = Utility.Randomize(1f) > 0.5f;
                        SpriteList activeLayer = off ? this.aboveLayer : this.particleBack;

                        Option<ReuseSprite> maybeSpr = rocks.PlaceParticle(rect, activeLayer);
                        if(maybeSpr.HasValue)
                        {
                            ReuseSprite rockSpr = maybeSpr.Value;
                            this.GiveVelocity(rockSpr);
                            rockSpr.Tint = (off ? Color.White : Color.Gray);
                        }
                    }

                    this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.025f);
                    this.level.cam.SetShakeAmount(6f, 0.1f);
                    // The guardian roars on the first smash only, since hasRoared is never reset.
                    if(!hasRoared)
                    {
                        hasRoared = true;
                        this.guardian.Roar();
                    }

                    AudioManager.PlaySound("D2ChaseObstructionDestroy", "sndExplosionSmall");
                    // Stops after the first hit, so at most one obstruction is smashed per Update.
                    break;
                }
            }

            if(!this.active)
            {
                // While inactive, tracking the camera and zeroing movedX keeps camera travel made
                // before activation from counting toward the next spawn.
                this.previousCamX = (int) level.cam.x;
                this.movedX = 0;
            }
        }

        void GiveVelocity(ReuseSprite spr)
        {
            spr.zOrder = -100;
            ChaseSmashedObstacleParticle animator = spr.MustGetAnimator<ChaseSmashedObstacleParticle>();
            // Debris gets 1.4 times the guardian's velocity added to its own, and takes the
            // manager's two push-back radii.
            animator.Velocity += this.guardian.Velocity * 1.4f;
            animator.MaxDistFromBotLeft = this.MaxDistanceFromBottom;
            animator.MaxDistFromTopRight = this.MaxDistanceFromTop;
        }

        protected override void Spawn()
        {
            int spawnAmount = this.PerSpawn;

            int x, y;
            GetFirstSpawnPosition(out x, out y);

            for(; spawnAmount > 0; spawnAmount--)
            {
                // Each sprite comes from a randomly chosen per-type queue, and each later sprite
                // in the group is stepped by SpacingX and SpacingY.
                TextureSprite outSpr = this.sprites.GetRandomItem().Dequeue();

                int offsetX, offsetY;
                SpriteOffset(outSpr, out offsetX, out offsetY);

                outSpr.X = x + offsetX;
                outSpr.Y = y + offsetY;
                // Alpha is reset because a smash leaves the sprite at 0, which Collision treats as
                // already destroyed.
                outSpr.Alpha = 1f;

                outSpr.Layer = this.layer;

                activeSprites.Enqueue(outSpr);

                x += this.SpacingX;
                y += this.SpacingY;
            }
        }

        protected override void GetFirstSpawnPosition(out int x, out int y)
        {
            x = level.cam.Left(this.layer.scrollingCoeff.X);
            x += this.XOffset;

            // Randomize(30) jitters each group vertically, and YOffset then shifts it.
            y = level.cam.Bottom(this.layer.scrollingCoeff.Y)
                + Utility.Randomize(30);

            y += this.YOffset;
        }

        protected override void SpriteOffset(TextureSprite sprite, out int offsetX, out int offsetY)
        {
            offsetX = -sprite.DestinationRect.Width;
            offsetY = -sprite.DestinationRect.Height;
        }

        public bool Collision(Sprite collider, Sprite wall)
        {
            if(wall.Alpha == 0f)
            {
                return false;
            }

            Vector2 wallPos = new Vector2(wall.X, wall.Y);

            // Works in wall-relative coordinates with s = dx + dy. The ray points along (-1,-1),
            // so it reaches the plane x + y = 550 only when s >= 550, and the plane x + y = -500
            // only when s >= -500. Reaching exactly one plane means -500 <= s < 550. For example,
            // dx 300 and dy 100 give s = 400, a hit, while s = 600 reaches both planes and misses.
            Ray ray = new Ray(new Vector3(collider.Pos - wallPos, 0), new Vector3(-1, -1, 0));
            Plane collisionPlane = new Plane(new Vector3(1, 1, 0), -550f);
            Plane nonCollisionPlane = new Plane(new Vector3(1, 1, 0), 500f);

            float? nonCollisionIntersects = ray.Intersects(nonCollisionPlane);
            float? collisionIntersects = ray.Intersects(collisionPlane);

            bool collides = (nonCollisionIntersects.HasValue != collisionIntersects.HasValue);
            return collides;
        }

        /// <summary>
        /// Rock debris that keeps a constant pull toward +X and +Y, is pushed away near the
        /// camera's bottom-left and top-right corners, spins, and destroys itself once it passes
        /// the right or bottom edge.
        /// </summary>
        private class ChaseSmashedObstacleParticle : ChaseEnemyParticle
        {
            private float rotateSpeed;

            public ChaseSmashedObstacleParticle(Level level, TextureSprite self) : base(level, self)
            {
                self.SetScale(0.5f);
                self.spriteID = GameInfo.UniqueSpriteId;
            }

            public int MaxDistFromBotLeft { get; set; }
            public int MaxDistFromTopRight { get; set; }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                if(!this.active)
                {
                    return;
                }

                Vector2 botLeft = new Vector2(level.cam.Left(), level.cam.Bottom());
                Vector2 topRight = new Vector2(level.cam.Right(), level.cam.Top());

                // Closeness is the sum of per-axis Dist values from the corner. Inside the radius
                // the velocity is replaced, not added to, by a small push. The top-right check
                // runs second and wins when both match.
                float distFromBotLeft = Dist(botLeft.X, ob.X) + Dist(botLeft.Y, ob.Y);
                if(distFromBotLeft < this.MaxDistFromBotLeft)
                {
                    this.velocity = new Vector2(0.05f, -0.05f);
                }

                float distFromTopRight = Dist(topRight.X, ob.X) + Dist(topRight.Y, ob.Y);
                if(distFromTopRight < this.MaxDistFromTopRight)
                {
                    this.velocity = new Vector2(-0.05f, 0.05f);
                }

                // Each update adds 0.04 to X and 0.16 to Y, then keeps 99% of the velocity.
                this.velocity.X += 0.04f;
                this.velocity.Y += 0.16f;
                this.velocity *= 0.99f;

                this.UpdatePos();

                this.self.angle += this.rotateSpeed;

                Rectangle rect = this.self.RealDestRect;

                Vector2 scrollingCoeff = this.self.Layer.scrollingCoeff;
                // The bottom test uses the chase camera bottom for this sprite's layer scrolling,
                // while the right test calls level.cam.Right() with no coefficient.
                if(rect.Left > level.cam.Right() || rect.Top > chase.GetCamBot(scrollingCoeff.Y))
                {
                    this.self.destroy();
                }
            }

            public override void Reset()
            {
                base.Reset();

                // Spin is -0.02 plus Randomize(0.04). The direction and starting angle are random,
                // the launch speed is 4, and the radii default to 720 and 500.
                this.rotateSpeed = -0.020f + Utility.Randomize(0.04f);
                this.velocity = Geometry.ToVector(4f, Rad.Random);
                this.MaxDistFromBotLeft = 720;
                this.MaxDistFromTopRight = 500;

                self.angle = (float) Rad.Random;
            }

            float Dist(float a, float b)
            {
                return Geometry.Distance(a, b);
            }
        }

        /// <summary>
        /// A two-frame star that slows by 2% each update. On its last frame it places one green
        /// explosion carrying its velocity, then destroys itself.
        /// </summary>
        private class StarExplosion : BaseParticle
        {
            private readonly Pool<ReuseSprite> explosion;
            private readonly LightweightAnimator anim;

            public StarExplosion(Level level, TextureSprite self) : base(level, self)
            {
                // This is a pool of one explosion for this star sprite; when PlaceParticle has
                // none to give, the star is destroyed without an explosion.
                this.explosion = Pool.Populate<ExplosionThingie>(level, 1,
                    "Effects\\Explosions\\smallGreen_61x54_strip18", 61, 54);

                this.anim = new LightweightAnimator(level, self, 2, 0.07f, false, true);
                self.AddAnimator(this.anim);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                this.velocity *= 0.98f;
                this.UpdatePos();

                if(this.anim.CurrentFrame == this.anim.MaxFrame - 1)
                {
                    Option<ReuseSprite> explosionAnim = this.explosion.PlaceParticle(self.Pos, this.self.Layer);
                    if(explosionAnim.HasValue)
                    {
                        ReuseSprite spr = explosionAnim.Value;
                        BaseParticle animator = spr.MustGetAnimator<BaseParticle>();

                        animator.Velocity = this.velocity;
                    }

                    self.destroy();
                }
            }

            /// <summary>
            /// Green explosion with 18 frames and a frame setting of 0.030 plus Randomize(0.010),
            /// so each instance runs at its own pace; it slows by 2% each update.
            /// </summary>
            class ExplosionThingie : BaseParticle
            {
                public ExplosionThingie(Level level, TextureSprite self) : base(level, self)
                {
                    LightweightAnimator anim = new LightweightAnimator(level, self, 18,
                        0.030f + Utility.Randomize(0.010f), true, false);
                    self.AddAnimator(anim);
                }

                public override void Update(Sprite parent)
                {
                    base.Update(parent);

                    this.velocity *= 0.98f;
                    this.UpdatePos();
                }
            }
        }
    }
}
