/*
 * Ties sprites to moving chase platforms and drives how those platforms collide and break. At
 * load, an attachment records its offset from a named platform sprite and registers as that
 * sprite's watcher. Its RegisterMovement callback re-snaps it to that offset, and DeleteSprite
 * destroys it. It also hands itself to the platform's animator as a backdrop, so a break can
 * reveal it. The master platform steps through a list of collision rectangles, forwards float-up
 * and fall commands to the platforms registered with it, and flies off at an angle when it breaks.
 * The floaty platform follows its anchor until the hero stands on its trigger rectangle. It then
 * breaks, drifts upward and sags under the hero, and a restart list can reset it.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.NPCMovements {
    /// <summary>
    /// Arguments are read in this order. args[0] is the platform id. An optional args[1] sets
    /// visibility, where only "true" shows the sprite. An optional args[2] names a second platform
    /// and forces the sprite hidden, whatever args[1] said.
    /// </summary>
    public class D3ChasePlatformAttachment : SpriteAnimator, ISpriteWatcher {
        private readonly string platformId;
        /// <summary>
        /// Null when fewer than three arguments are given, and the second backdrop registration in
        /// LoadAdditionalContent is then skipped.
        /// </summary>
        private readonly string platfromVisibleId;
        private TextureSprite sprPlatform;
        /// <summary>
        /// Captured once at load. For example, self at (120,80) and platform at (100,50) give
        /// (20,30), which is reapplied on every movement callback.
        /// </summary>
        private Vector2 relativePos;

        public D3ChasePlatformAttachment(Level level, TextureSprite self, Arguments args) : base(level, self) {
            this.platformId = args[0];
            if (args.Count > 1) {
                this.self.Visible = args[1] == "true";
            }
            if (args.Count > 2) {
                this.platfromVisibleId = args[2];
                this.self.Visible = false;
            }
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent() {
            // The sprite is always followed, but it is added as a backdrop only if the platform
            // sprite carries a D3ChasePlatform animator.
            this.sprPlatform = (TextureSprite) level.npcList[platformId];
            var maybePlatform = sprPlatform.TryGetAnimator<D3ChasePlatform>();
            if (maybePlatform.HasValue) {
                var platform = maybePlatform.Value;
                platform.AddBackdrop(self);
            }
            if (this.platfromVisibleId.IsNotNull()) {
                var maybeVisiblePlatform = level.npcList[platfromVisibleId].TryGetAnimator<D3ChasePlatform>();
                if (maybeVisiblePlatform.HasValue) {
                    var platform = maybeVisiblePlatform.Value;
                    platform.AddBackdrop(self);
                }
            }
            // The offset is taken before registering as a watcher, so the first movement callback
            // already has a valid offset.
            relativePos = self.Pos - sprPlatform.Pos;
            sprPlatform.AddWatcher(this);
            base.LoadAdditionalContent();
        }

        public void RegisterMovement(Sprite spr)
        {
            // The spr argument is ignored; the position always comes from sprPlatform, using
            // PrecisePos so sub-pixel platform motion carries over.
            self.SetPosition(sprPlatform.PrecisePos + relativePos);
        }

        public void DeleteSprite(Sprite spr)
        {
            this.self.destroy();
        }
    }

    /// <summary>
    /// The defined rectangles, converted to offsets from the sprite, act as successive collision
    /// shapes. The first is active at the start, ReduceColRect advances through them, and the last
    /// one is used after a break.
    /// </summary>
    public class D3ChasePlatformMaster : D3ChasePlatform {
        private int rectIndex;
        private List<Rectangle> colRects;
        private List<D3ChasePlatform> platformList;

        public D3ChasePlatformMaster(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
            colRects = new List<Rectangle>();
            platformList = new List<D3ChasePlatform>();
            foreach (Rectangle rect in self.definedRectangles) {
                // For example, a rectangle at (310,205) on a sprite at (300,200) becomes
                // (10,5,w,h). At least one defined rectangle is required, because colRects[0] is
                // read next.
                Rectangle finalRect = new Rectangle(rect.X - self.X, rect.Y - self.Y, rect.Width, rect.Height);
                colRects.Add(finalRect);
            }
            // The obstacle list has a single slot, so shape changes overwrite it instead of adding
            // to it.
            self.ObstacleCollisionList = new Rectangle[1];
            this.self.ObstacleCollisionList[0] = this.colRects[0];
            this.self.ObstacleEnabled = true;
            this.self.SetCollisionDefinition(self.ObstacleCollisionList[0]);
            level.AddToObstacleList(self);
            colRectOnBreak = colRects[colRects.Count - 1];
            self.UpdateOffscreen = true;
        }

        public void ReduceColRect() {
            // rectIndex keeps growing past the end, and extra calls leave the last shape in place.
            // With three rectangles, the first two calls select indices 1 and 2, and later calls
            // change nothing.
            rectIndex++;
            if (rectIndex < self.definedRectangles.Count) {
                self.ObstacleCollisionList[0] = colRects[rectIndex];
                self.SetCollisionDefinition(self.ObstacleCollisionList[0]);
            }
        }

        public override void Break(int angle) {
            // The angle arrives in degrees and is converted to radians for a launch speed of 0.5.
            // Fifteen small explosions are placed at random points within the sprite's width and
            // height, with a short camera shake.
            this.isBroke = true;
            AudioManager.PlaySound("D3ChasePlatformMaster", "sndExplodeBig");
            for (int i = 0; i < 15; ++i)
            {
                int x = self.X + Utility.Randomize(self.Width);
                int y = self.Y + Utility.Randomize(self.Height);
                Vector2 pos = new Vector2(x, y);
                level.effects.CreateSmallExplosion(pos, self.Layer);
            }
            level.cam.SetShakeAmount(6f, 0.5f);
            this.pos = self.Pos;
            this.velocity = Geometry.ToVector(0.5f, Geometry.Rad(angle));
            // Backdrops that were hidden are remembered, so they can be hidden again later; every
            // backdrop is then shown.
            foreach (var backdrop in backdropList) {
                if (backdrop.Visible == false) {
                    wasInvisibleList.Add(backdrop);
                }
                backdrop.Visible = true;
            }
            // Switches to the last rectangle as the collision shape and adds the sprite to the
            // obstacle list again.
            this.self.ObstacleCollisionList[0] = colRectOnBreak;
            self.SetCollisionDefinition(self.ObstacleCollisionList[0]);
            this.level.AddToObstacleList(self);
        }

        public void RegisterPlatform(D3ChasePlatform platform) {
            this.platformList.Add(platform);
        }

        public void DecouplePlatform(D3ChasePlatform platform) {
            this.platformList.Remove(platform);
        }

        public void StartFloatUpwards() {
            // The registered platforms start first, then the master itself.
            foreach (var platform in this.platformList) {
                platform.StartUpwards();
            }
            this.StartUpwards();
        }

        public override void Fall() {
            // The master falls first, then each registered platform.
            base.Fall();
            foreach (var platform in this.platformList) {
                platform.Fall();
            }
        }
    }

    /// <summary>
    /// A platform that copies its anchor's motion until the hero lands on its trigger, then breaks
    /// loose and floats upward. It keeps its own pos and velocity fields.
    /// </summary>
    public class FloatyPlatformAttached : SpriteAnimator, IRestartable
    {
        private bool isBroke;
        private string platformId;
        private Sprite sprPlatform;
        private Vector2 pos;
        private Vector2 relativePos;
        private Vector2 velocity;
        private List<TextureSprite> backdropList;
        private List<TextureSprite> wasInvisibleList;
        private Vector2 origPos;
        private Vector2 relativeBackPos;
        private float step;
        private float yPos;
        private bool playerOnTop;
        private float buckleDownFactor;
        private float angleToLaunch;

        public FloatyPlatformAttached(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            this.platformId = args[0];
            // args[1] is the launch angle in degrees.
            angleToLaunch = Geometry.Rad(args[1].AsInt());
            this.backdropList = new List<TextureSprite>();
            this.wasInvisibleList = new List<TextureSprite>();
            // This fallback shape is used when no rectangles are defined. When rectangles are
            // defined, Update also reads definedRectangles[1], so at least two are needed.
            Rectangle realRect = new Rectangle(-32, -32, 32, 32);
            if (self.definedRectangles != null)
            {
                var rect = self.definedRectangles[0];
                realRect = new Rectangle(rect.X - self.X, rect.Y - self.Y, rect.Width, rect.Height);
            }
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = realRect;
            this.self.SetCollisionDefinition(self.ObstacleCollisionList[0]);
            self.ObstacleEnabled = true;
            level.AddToObstacleList(self);
            level.AddToNpcList(self);
            // Stored for Restart, which moves the sprite back here.
            origPos = self.Pos;
        }

        public void Restart()
        {
            // Clearing isBroke puts Update back into the anchor-following branch. Only the
            // backdrops that were hidden before the break are hidden again, and the record is
            // cleared so the next break records afresh.
            this.isBroke = false;
            this.self.UpdateOffscreen = false;
            this.velocity = Vector2.Zero;
            this.self.SetPosition(this.origPos);
            foreach (var backdrop in this.wasInvisibleList) {
                backdrop.Visible = false;
            }
            this.wasInvisibleList.Clear();
        }

        public override void LoadAdditionalContent()
        {
            sprPlatform = level.npcList[platformId];
            relativePos = self.Pos - sprPlatform.Pos;
            // The platform joins a restart list only when the level has an AbyssDeathManager
            // sprite.
            if (level.npcList.ContainsKey("AbyssDeathManager"))
            {
                AbyssDeathManager abyssManager = level.npcList["AbyssDeathManager"].MustGetAnimator<AbyssDeathManager>();
                abyssManager.AddToRestartList(this);
            }
            base.LoadAdditionalContent();
        }

        public void AddBackdrop(TextureSprite backdrop)
        {
            backdropList.Add(backdrop);
        }

        public override void Update(Sprite parent)
        {
            if (isBroke == false) {
                // The break needs the hero inside the second defined rectangle while resting on
                // ground. Without defined rectangles, this check never passes.
                if (self.definedRectangles != null && level.hero.Intersects(self.definedRectangles[1]) && level.heroMove.gravity.BottomCollision) {
                    isBroke = true;
                    AudioManager.PlaySound("FloatyPlatfromBreak", "groundBreak");
                    AudioManager.PlaySound("FloatyPlatformAttachedExplode", "sndExplodeBig");
                    for (int i = 0; i < 15; ++i)
                    {
                        int x = self.X + Utility.Randomize(self.Width);
                        int y = self.Y + Utility.Randomize(self.Height);
                        Vector2 pos = new Vector2(x, y);
                        level.effects.CreateSmallExplosion(pos, self.Layer);
                    }
                    level.cam.SetShakeAmount(6f, 0.5f);
                    // Off-screen updates stay on during the flight and are turned off again once
                    // the sprite rises above Y 0.
                    self.UpdateOffscreen = true;
                    this.pos = self.Pos;
                    velocity = Geometry.ToVector(1.25f, angleToLaunch);
                    foreach (var backdrop in this.backdropList) {
                        if (backdrop.Visible == false) {
                            wasInvisibleList.Add(backdrop);
                        }
                        backdrop.Visible = true;
                    }
                }
            }

            if (this.isBroke)
            {
                // Each frame, horizontal speed decays by 0.01 toward 0. Vertical speed heads
                // toward -0.75 with the hero on top, or toward -1.5 without, stepping 0.01 or
                // 0.015. Starting from 0 with no rider, reaching -1.5 takes 100 frames.
                this.velocity.X = Utility.StepTowards(this.velocity.X, 0.01f, 0.0f);
                if (this.playerOnTop)
                    this.velocity.Y = Utility.StepTowards(this.velocity.Y, 0.01f, -0.75f);
                else
                    this.velocity.Y = Utility.StepTowards(this.velocity.Y, 0.015f, -1.5f);
                this.pos += this.velocity;

                // The trigger is the collision rectangle raised by 8 pixels, so a hero standing on
                // the top edge overlaps it.
                var heroTrig = self.collisionRect;
                heroTrig.Y -= 8;
                if (level.hero.collisionRect.Intersects(heroTrig))
                {
                    if (level.heroMove.gravity.BottomCollision)
                    {
                        if (! playerOnTop) {
                            if (buckleDownFactor < 0.1f) {
                                // Force bottom-out when player jumps on broken platform
                                // immediately after the break.
                                // Starts the buckle-down on a given fraction of the way
                                buckleDownFactor = 0.1f;
                            }
                        }
                        playerOnTop = true;
                    }
                }
                else
                    playerOnTop = false;
                // The sag factor moves 0.015 per frame toward 1 while ridden and toward 0
                // otherwise, so a full sag takes about 67 frames.
                if (playerOnTop) {
                    buckleDownFactor = Utility.StepTowards(buckleDownFactor, 0.015f, 1);
                } else {
                    buckleDownFactor = Utility.StepTowards(buckleDownFactor, 0.015f, 0);
                }
                // The eased sag adds 0 to 16 pixels downward, for example 8 pixels at factor 0.5.
                // pos keeps float precision, while the sprite is placed at truncated integers.
                var yAddition = Geometry.Sin(this.step) * 16f + Tween.ByFunction(0, 16, buckleDownFactor, Tween.EaseInOutSine);
                self.SetPosition((int) this.pos.X, (int) ( this.pos.Y + (double) yAddition));
                if (self.Y < 0)
                    self.UpdateOffscreen = false;
            }
            else
            {
                // Until it breaks, the platform keeps the offset it had from its anchor at load.
                self.SetPosition(sprPlatform.Pos + relativePos);
            }
            base.Update(parent);
        }
    }
}
