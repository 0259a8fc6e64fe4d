/*
 * Runs a rising chase scene. Spinning rock platforms climb up from below the camera and hurt the
 * hero on pixel-precise contact, while rubble drifts upward through parallax layers. The manager
 * builds a pool of 12 platforms at load, first from named set pieces and then from a generic rock
 * sprite. It and every platform request the debris pool under the same id. Its Update spawns
 * background debris while that is enabled, and, only while active, places a platform every
 * timeBetweenSpawns frames and shakes the camera; the setters switch these behaviours. A separate
 * floor animator redraws a strip texture into a render target row by row with growing scroll, so
 * the floor appears to recede as the camera moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.NPCMovements
{
    public class D3ChaseSpinningPlatformManager : SpriteAnimator
    {
        private static readonly SpriteCreateInfo rubble1 = new SpriteCreateInfo("levels\\dungeon2\\proprubble01", 13, 10);
        private static readonly SpriteCreateInfo rubble2 = new SpriteCreateInfo("levels\\dungeon2\\proprubble02", 13, 10);
        private static readonly SpriteCreateInfo rubble3 = new SpriteCreateInfo("levels\\dungeon2\\proprubble03", 13, 10);
        private static readonly SpriteCreateInfo rubble4 = new SpriteCreateInfo("levels\\dungeon2\\proprubble04", 13, 10);
        private static readonly SpriteCreateInfo rubble5 = new SpriteCreateInfo("levels\\dungeon2\\particleboulder02", 19, 19);
        private static readonly SpriteCreateInfo[] rubbles = new []{rubble1, rubble2, rubble3, rubble4, rubble5};
        /// <summary>
        /// The same id is passed here and in each platform's constructor, so manager and platforms
        /// ask for the debris pool under one key.
        /// </summary>
        private const string DebrisPoolId = "d3cplatformdebris";
        private readonly string[] debrisLayerNames = new []{"para04", "para06", "para08"};
        private readonly SpriteList[] debrisLayers;

        private readonly List<string> setPieceNames;
        private List<SetPiece> setPieces;
        private Pool<D3ChaseSpinningPlatform> platforms;
        private readonly Pool<Debris> debris;

        private int spawnDelay;
        private int debrisSpawnDelay;
        private int timeBetweenSpawns;
        private int shakeLevel;
        private int createCounter;
        private bool spawnDebris;

        public D3ChaseSpinningPlatformManager(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            // Layer names are resolved once here; each debris spawn then picks one of these layers
            // at random.
            this.debrisLayers = debrisLayerNames.Select(name => level.layerDictionary[name]).ToArray();

            this.setPieceNames = args.Get<List<string>>("setpieces");
            this.debris = Pool.SharedAnims<Debris>(DebrisPoolId, level, 200, rubbles);
            {
                // The grey colour swap is applied once to every pooled debris sprite.
                var sharedColor = level.GetColorSwap(out int _, "d3grey");
                foreach (var debris in this.debris)
                {
                    debris.self.Recolor(sharedColor);
                }
            }

            // Starts inactive, so only debris spawning, if enabled, runs until active is set. The
            // default gap between platform spawns is 120 frames.
            active = false;
            timeBetweenSpawns = 120;
        }

        public override void LoadAdditionalContent()
        {
            // Set pieces must be resolved before the pool is built, because
            // PremakeSpinningPlatform reads setPieces while the pool fills.
            setPieces = setPieceNames.Select(name => level.storedSprites[name].MustGetAnimator<SetPiece>()).ToList();

            platforms = new Pool<D3ChaseSpinningPlatform>(12, PremakeSpinningPlatform);
            foreach (var platform in platforms)
            {
                platform.LoadAdditionalContent();
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (spawnDebris)
            {
                debrisSpawnDelay--;
                if (debrisSpawnDelay <= 0)
                {
                    // One debris piece is spawned every 5 frames, 20 pixels below the bottom edge
                    // of the chosen layer's camera view. x is left + (right-left)*r, for example
                    // 100 + 320*0.25 = 180.
                    debrisSpawnDelay = 5;
                    SpriteList depth = GamedevUtility.ListExtensions.GetRandomItem<SpriteList>( debrisLayers);
                    float xOffset = depth.scrollingCoeff.X;
                    float yOffset = depth.scrollingCoeff.Y;
                    int left = level.cam.Left(xOffset);
                    int right = level.cam.Right(xOffset);
                    int y = level.cam.Bottom(yOffset) + 20;
                    float x = left +  (right - left) * GamedevUtility.Utility.Randomize(1f);
                    Option<Debris> debrisOption = debris.PlaceParticle(x,  y, (GamedevUtility.NonNull<SpriteList>) depth);
                    // Placing can yield no particle, and that spawn is then skipped.
                    if (debrisOption.HasValue)
                    {
                        Debris debris = debrisOption.Value;
                        debris.PlaceInBackground();
                    }
                }
            }

            if (!active)
                return;
            this.spawnDelay--;
            if (this.spawnDelay <= 0)
            {
                // Platforms spawn 20 pixels in from each side and 150 pixels below the camera
                // bottom, spinning 0.02 to 0.04 radians per frame with zero starting vertical
                // speed.
                int left = level.cam.Left() + 20;
                int right = level.cam.Right() - 20;
                int bottom = level.cam.Bottom() + 150;
                float x = left +  (right - left) * GamedevUtility.Utility.Randomize(1f);
                Rad rotation = Rad.Between(0.02f, 0.04f);
                this.PlaceSpinningPlatform(x,  bottom, (float) rotation, 0.0f);
                this.spawnDelay = this.timeBetweenSpawns;
            }
            // While shakeLevel is positive, the wild shake is re-applied every third tick.
            if(shakeLevel > 0 && level.ticks % 3 == 0)
                level.cam.SetWildShake(this.shakeLevel, 0.2f, 3);
        }

        public void SetSpawningDebris(bool spawning)
        {
            this.spawnDebris = spawning;
        }

        public void DestroyAllPlatforms() {
            // Each placed platform bursts into debris and is destroyed one frame later.
            foreach (var platform in platforms.ActiveParticles) {
                platform.ExplodeIntoDebris();
            }
        }

        public void SetShakeLevel(int shake)
        {
            this.shakeLevel = shake;
        }

        public void SetTimeBetweenSpawns(int time)
        {
            this.timeBetweenSpawns = time;
        }

        public void PlaceSpinningPlatform(float x, float y, float rotateSpeed, float velY)
        {
            // A random number of pool entries is skipped first, so spawns do not cycle through the
            // set-piece shapes in a fixed order.
            for (int index = GamedevUtility.Utility.Randomize(10); index > 0; --index)
                this.platforms.SkipParticle();
            Option<D3ChaseSpinningPlatform> particle = this.platforms.PlaceParticle(x, y, (GamedevUtility.NonNull<SpriteList>) this.self.Layer);
            if (!particle.HasValue)
                return;
            D3ChaseSpinningPlatform spinningPlatform = particle.Value;
            spinningPlatform.Place(new Vector2(0.0f, velY), new Rad(rotateSpeed));
        }

        private D3ChaseSpinningPlatform PremakeSpinningPlatform(Pool<D3ChaseSpinningPlatform> pool)
        {
            TextureSprite sprite;
            // The first setPieces.Count calls use set-piece sprites and the rest use the 54x50
            // rock. With 3 set pieces, that gives 3 set-piece platforms and 9 rock platforms.
            if (createCounter < setPieces.Count) {
                sprite = setPieces[createCounter].GetSprite();
            }
            else {
                sprite = TextureSprite.CreateSprite(level, "Levels\\Dungeon3\\spr_bridgerock_54x50", 54, 50, 0, 0);
            }
            var platform = new D3ChaseSpinningPlatform(level, sprite, pool);
            platform.AddTo(sprite);
            createCounter++;
            return platform;
        }

        /// <summary>
        /// A pooled particle that spins, accelerates upward, hurts the hero on contact and returns
        /// to its pool through Requeue.
        /// </summary>
        private class D3ChaseSpinningPlatform : Particle
        {
            private readonly Pool<D3ChaseSpinningPlatform> pool;
            private readonly Pool<Debris> debris;

            private PreciseCollisionChecker colChecker;
            private Rad rotateSpeed;

            public D3ChaseSpinningPlatform(Level level, TextureSprite self, Pool<D3ChaseSpinningPlatform> pool)
                : base(level, self)
            {
                this.pool = pool;
                this.self.UpdateOffscreen = true;
                debris = Pool.SharedAnims<Debris>(DebrisPoolId, level, 200, rubbles);
            }

            public void Place(Vector2 vel, Rad rotation)
            {
                this.rotateSpeed = rotation;
                this.velocity = vel;
                // Each placement starts at a random angle.
                this.self.angle = (float) Rad.Random;
            }

            public void ExplodeIntoDebris()
            {
                // Destruction waits one frame. Twenty debris pieces are set up through
                // PlaceInForeground, and three small explosions go at random points inside the
                // sprite rectangle shrunk by 20 pixels per side.
                this.Delay(1, this.self.destroy);
                debris.PlaceSeveral(self.Pos, 20, self.Layer, PlaceInForeground);
                var area = self.RealDestRect.WithInflate(-20, -20);
                level.effects.CreateSmallExplosion(Utility.RandomPos(area), self.Layer);
                level.effects.CreateSmallExplosion(Utility.RandomPos(area), self.Layer);
                level.effects.CreateSmallExplosion(Utility.RandomPos(area), self.Layer);
            }

            private void PlaceInForeground(Debris debris)
            {
                debris.PlaceInForeground();
                velocity = Geometry.ToVector(3.0f + Utility.Randomize(5.0f), Rad.Random);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // The precise checker is built on the first update after a texture exists, and the
                // origin is centred at the same time so rotation turns around the middle.
                if (colChecker == null && self.TexRenderer._texture != null)
                {
                    colChecker = new PreciseCollisionChecker(level, self);
                    self.setOriginMiddle();
                }

                self.angle += (float) rotateSpeed;
                // Negative Y is upward, so each frame adds 0.03 of upward speed.
                velocity.Y -= 0.03f;
                velocity.Y = Utility.Min(velocity.Y, -8.0f);
                pos += velocity;
                self.SetPosition(pos);
                // The transform is recomputed after moving, so the collision test uses the current
                // position and angle.
                colChecker?.RecalculateTransform();
                if (colChecker != null && colChecker.CollidesWith(level.hero.collisionRect))
                {
                    level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit");
                }
                // The platform is destroyed once its bottom is more than 10 pixels above the
                // camera top.
                if (self.RealDestRect.Bottom + 10 < level.cam.Top())
                    self.destroy();
            }

            public override void Requeue()
            {
                pool.Requeue(this);
            }
        }

        private class Debris : Particle
        {
            private readonly Pool<Debris> pool;
            private float rotateSpeed;

            public Debris(Level level, TextureSprite self, Pool<Debris> pool) : base(level, self)
            {
                this.self.UpdateOffscreen = true;
                this.pool = pool;
            }

            public void PlaceInForeground()
            {
                // Foreground pieces fly at speed 5 to 7 in a random direction, untinted, with a
                // small random spin.
                this.velocity = Geometry.ToVector(5.0f + Utility.Randomize(2.0f), Rad.Random);
                this.self.Tint = Color.White;
                this.rotateSpeed = (float) Rad.Between(-0.02f, 0.02f);
            }

            public void PlaceInBackground()
            {
                float depth = this.self.Layer.scrollingCoeff.Y;
                int minBrightness = 40;
                int maxBrightness = 255;
                // Brightness is 40 + 215*coefficient. A layer coefficient of 0.5 gives 147, so
                // farther layers, with smaller coefficients, look darker.
                int darkness = (int) (minBrightness + (maxBrightness - minBrightness) * depth);
                self.Tint = Color.FromNonPremultiplied(darkness, darkness, darkness, 255);
                rotateSpeed = (float) Rad.Between(-0.02f, 0.02f);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // Upward acceleration is scaled by the layer coefficient, so distant rubble rises
                // slower, and speed loses 1% each frame.
                velocity.Y -= 0.04f * this.self.Layer.scrollingCoeff.Y;
                velocity *= 0.99f;
                UpdatePos();

                this.self.angle += this.rotateSpeed;
                // The piece is destroyed once it passes above the camera top as seen by its own
                // layer.
                if(this.self.RealDestRect.Bottom < this.level.cam.Top(this.self.Layer.scrollingCoeff.Y))
                    this.self.destroy();
            }

            public override void Requeue()
            {
                pool.Requeue(this);
            }
        }
    }
    /// <summary>
    /// A floor that tracks the hero horizontally inside its first defined rectangle and shows only
    /// once the camera's right edge passes that rectangle's left side.
    /// </summary>
    public class D3Floor : SpriteAnimator {
        private readonly float origX;

        public D3Floor(Level level, TextureSprite self) : base(level, self) {
            origX = self.X;
            self.Visible = true;
            var renderTarget = TextureHandler.GetTexture("Levels\\Dungeon3\\floorFull_98x35", _spriteHandler.GameScreen.LoadHandle);
            self.SpriteRenderer = new D3FloorRenderer(_spriteHandler, this, level.cam, renderTarget);
            self.Layer.RendertargetModifiedSprites.Add(self);
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            var rect = self.definedRectangles[0];
            if (level.hero.X > rect.Left && level.hero.X < rect.Right) {
                self.X = level.hero.X;
            }
            int camRight = level.cam.Right();
            self.Visible = camRight > rect.X;
        }

        private class D3FloorRenderer : TextureSpriteRenderer {
            private readonly CameraMovement cam;
            private readonly Texture2D sourceFloorTexture;
            private readonly Rectangle[] srcs;
            private readonly D3Floor floor;
            private RenderTarget2D renderTarget;

            public int VerticalShift = 0;
            /// <summary>
            /// The per-row scroll is multiplied by this factor, and VerticalShift picks the row
            /// that gets no extra scroll.
            /// </summary>
            public float MagicConstant = 2.3f;
            public D3FloorRenderer(SpriteHandler spriteHandler, D3Floor floor, CameraMovement cam, Texture2D sourceFloorTexture) : base(spriteHandler) {
                this.floor = floor;
                this.cam = cam;
                this.sourceFloorTexture = sourceFloorTexture;
                _texture = new TextureCollection(this, 1);
                // For each texture row, finds the first and last non-transparent column and stores
                // a one-pixel-high strip spanning them. For example, opaque columns 3 to 94 give
                // Rectangle(3, y, 92, 1).
                var data = new Color[sourceFloorTexture.Width * sourceFloorTexture.Height];
                sourceFloorTexture.GetData(data);
                srcs = new Rectangle[sourceFloorTexture.Height];
                for (int y = 0; y < sourceFloorTexture.Height; y++) {
                    int min = int.MaxValue;
                    int max = int.MinValue;
                    for (int x = 0; x < sourceFloorTexture.Width; x++) {
                        int index = y * sourceFloorTexture.Width + x;
                        if (data[index] != Color.Transparent) {
                            min = x;
                            break;
                        }
                    }
                    for (int x = sourceFloorTexture.Width - 1; x >= 0; x--) {
                        int index = y * sourceFloorTexture.Width + x;
                        if (data[index] != Color.Transparent) {
                            max = x;
                            break;
                        }
                    }
                    srcs[y] = new Rectangle(min, y, max - min + 1, 1);
                }
            }

            public override void CreateRenderTargets(ScaledSpriteBatch sb, Sprite parent)
            {
                base.CreateRenderTargets(sb, parent);
                // The target is 640 wide and as tall as the texture, and it is recreated whenever
                // it is missing or disposed.
                if (renderTarget == null || renderTarget.IsDisposed) { 
                    renderTarget = TextureHandler.GenerateRenderTarget(640, sourceFloorTexture.Height, spriteHandler.GameScreen.LoadHandle);
                }
                // Ends the current batch, remembers the first bound target, draws into this
                // target, then rebinds the remembered one.
                sb.End();
                var oldBinding = sb.GraphicsDevice.GetRenderTargets().FirstOrDefault();
                RenderTarget2D oldRenderTarget = (RenderTarget2D) oldBinding.RenderTarget;
                sb.GraphicsDevice.SetRenderTarget(renderTarget);
                sb.BeginDefault();
                sb.GraphicsDevice.Clear(Color.Pink);
                // The scroll is the camera's distance from the floor's starting X.
                float scrollAmount = (cam.x - floor.origX);
                int y = 0;
                for(int i = 0; i < srcs.Length; i++) {
                    int width = srcs[i].Width;
                    var src = srcs[i];
                    int copies = 0;
                    int min = int.MaxValue;
                    int max = int.MinValue;
                    // Copies are tiled outward both ways from x 320 until the row covers 0 to 640.
                    // Take width 92, scrollAmount 100 and fraction 1: the extra scroll is (int)230
                    // % 92 = 46, the base is 100 % 92 = 8, and the first leftX is 266. Row 0 gets
                    // no extra scroll, giving 312, so lower rows move faster.
                    while (min > 0 || max < 640) {
                        float quantityOfScroll = (i - VerticalShift) / ((float)renderTarget.Height - 1);
                        int realWidth = srcs[i].Width;
                        int scroll = (int)((scrollAmount * quantityOfScroll) * MagicConstant) % realWidth;
                        int copyPos = copies * width;
                        int leftX = 320 - copyPos - scroll - (int)(scrollAmount % realWidth);
                        int rightX = 320 + copyPos - scroll  - (int)(scrollAmount % realWidth);
                        sb.DrawIgnoreScaleAndCamera(sourceFloorTexture, new Rectangle(leftX, y, src.Width, src.Height), src, Color.White);
                        sb.DrawIgnoreScaleAndCamera(sourceFloorTexture, new Rectangle(rightX, y, src.Width, src.Height), src, Color.White);
                        copies++;
                        // These track the leftmost copy start and the rightmost copy end that ends
                        // the loop.
                        min = leftX;
                        max = rightX + realWidth;
                    }
                    y += src.Height;
                }
                sb.End();
                sb.BeginDefault();
                sb.GraphicsDevice.SetRenderTarget(oldRenderTarget);
                // The freshly drawn target becomes the texture that Draw uses.
                _texture[0] = renderTarget;
            }

            public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent) {
                var rect = parent.definedRectangles[0];
                // The floor is drawn from whichever is further left, the camera's left edge or the
                // rectangle's X.
                int left = Utility.Min(cam.Left(), rect.X);
                if (_texture == null || _texture[0] == null || _texture[0].IsDisposed) { return; }
                spriteBatch.Draw(
                    _texture[0], 
                    new Rectangle(left, parent.Y, _texture[0].Width, _texture[0].Height), 
                    new Rectangle(0, 0, _texture[0].Width, _texture[0].Height),
                    Color.White);
            }

            public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint) {
                // The tint is ignored; the floor always draws white.
                Draw(spriteBatch, parent);
            }

        }

    }
}
