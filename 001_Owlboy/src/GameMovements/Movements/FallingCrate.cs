/*
 * A crate hangs from the ceiling on a repeating chain texture. When a shotgun blast or lighter
 * shot hits the chain, the chain is split at the hit point and burned away over several updates.
 * Gravity is then added, the crate drops, and the camera shakes when it lands. BaseFallingCrate
 * runs a fixed order each update: lay out the chain pieces, check the rope for a new burn, then
 * detect landing. The fall is written to level.Flags, and a crate whose IsQualified check passes
 * is built already dropped through FallInstant. SimpleFallingCrate fires an optional event on
 * falling, while FallingCrate swings, squashes pirate minions it falls on and breaks under the
 * hammer.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class BaseFallingCrate : BaseEnemyMovement
    {
        /// <summary>
        /// Enemy movement placed on the chain sprite: it deals no damage, is skipped by the hammer,
        /// and records whether and where a burning bullet hit it. Burned is never cleared here, so
        /// the crate reads it every update and acts on it once.
        /// </summary>
        protected class Rope : BaseEnemyMovement
        {
            public Rope(Level level, TextureSprite self) : base(level, self)
            {
                self.spriteID = GameInfo.UniqueSpriteId;
                enemyDamage = 0;
                IgnoredByHammer = true;
                level.AddToEnemyList(self);
            }

            public bool Burned { get; private set; }
            public Point BulletPos { get; private set; }
            public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
            {
                base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
                // Only these two bullet types burn the rope; other bullets get only the base
                // damage handling.
                if (Utility.Is(bullet.bulletType, BulletType.AlphonseShotgunBlast, BulletType.AlphonseLighter))
                {
                    Burned = true;
                    BulletPos = bullet.self.Position;
                }
            }
        }
        private const string ChainTexture = @"Misc\rope_32x32";
        protected TextureSprite chainHook;
        protected TextureSprite chain;
        protected Rope rope;
        protected bool fallen;
        protected bool landed;
        protected Gravity gravity;
        
        /// <summary>
        /// Both stay empty until DestroyRope. Once filled, TryBurnRope switches from plain chain
        /// layout to the burn animation.
        /// </summary>
        private Option<TextureSprite> burnedSection;
        private Option<TextureSprite> bottomSection;
        
        private TextureSprite topFlame;
        private TextureSprite bottomFlame;
        /// <summary>
        /// Distances along the chain direction: the bottom piece's offset is measured from the
        /// chain top, and the burned strip's offset from the bottom piece.
        /// </summary>
        private int bottomSectionOffset;
        private int burnedSectionOffset;
        /// <summary>
        /// Chain height at the moment it was hit, used as the limit for the burn.
        /// </summary>
        private int origHeight;

        /// <summary>
        /// Chain top to crate position, minus the crate height. For example, a chain at y 100 and a
        /// crate at y 300 on the same x with height 76 give 124.
        /// </summary>
        protected int TotalChainLength => (int) Geometry.PointDistance(chain.Pos, self.Pos) - self.Height;
        
        public BaseFallingCrate(Level level, TextureSprite self) : base(level, self)
        {
            self.SetNewTexture(95, 76, @"Levels\AdventAttack\_IronParts\ironCrate_95x76");
            MoveHelper.SafeChangeOrigin(self, 50, 84);
            self.IsFlipped = !self.IsFlipped;
            var colRect = self.collisionDefinition;
            var x = colRect.X;
            var width = colRect.Width;
            self.SetCollisionDefinition(x, -68, width, 40);
            // The ceiling search starts just above the crate's top edge.
            var y = self.Y - self.Height - 1;

            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            // Walks up 16 pixels at a time until it meets a solid tile or passes the top of the
            // level. For example, starting at 260, it stops at 196 if that tile is solid.
            while (!level.col.IsObstacleTile(self.X, y) && y >= 0)
            {
                y -= 16;
            }

            // Steps back one tile and then walks up one pixel at a time to the exact underside of
            // the ceiling. In the example above, this restarts at 212.
            y += 16;
            while (!level.col.IsObstacleTile(self.X, y) && y >= 0)
            {
                y--;
            }

            // The hook sits at the found ceiling point with a bottom origin. The chain hangs from
            // the same point with a top-center origin, so its height grows downward.
            chainHook = TextureSprite.CreateSprite(level, @"Levels\Dungeon3\chainTop", 21, 8, self.X, y);
            chainHook.setOriginBottom();
            chain = TextureSprite.CreateSprite(level, ChainTexture, 32, 32, chainHook.X, chainHook.Y);
            chain.SetCollisionDefinition(-chain.Width / 2, 0, chain.Width, 68);
            chain.origin = new Vector2(chain.Width / 2, 0);
            chain.Shader = new FullColorShader(_spriteHandler, Color.White);
            // Repeat tiles the 32x32 rope texture along the chain height instead of stretching it.
            chain.TexRenderer.Repeat = true;
            rope = new Rope(level, chain);
            
            chain.AddAnimator(rope);
            chain.Width = 32;
            chain.SetDestinationRectWidth(32);
            chain.TexRenderer.SetSourceRectWidth(32);
            // Set only after the crate's position is final, since TotalChainLength measures from
            // chain to crate.
            chain.Height = TotalChainLength;
            var chainRect = new Rectangle(0, 0, chain.Width, chain.Height);
            chain.SetCollisionDefinition(chainRect.WithInflate(0, 20));
            chain.SetObstacleRect(chainRect);
            self.ObstacleEnabled = true;
            self.SetCollisionDefinition(-self.Width / 2, -self.Height, self.Width, 68);
            self.SetObstacleRect(self.collisionDefinition);
            self.ObstacleEnabled = true;
            // DestroyRope writes 1 under the crate's map-qualified name in level.Flags. When
            // IsQualified(self, 1) is true, the crate starts on the ground through FallInstant.
            if (level.IsQualified(self, 1))
            {
                FallInstant();
            }

            if (Utility.IsNull(self.spriteID))
            {
                self.spriteID = "FallingCrate" + GameInfo.UniqueSpriteId;
            }

            bulletCollision = BulletCollisionType.DestroyWithEffect;
            level.AddToEnemyList(self);
            level.AddToObstacleList(self);
        }


        /// <summary>
        /// Chain pieces are positioned before the burn check. A burn found by CheckRopeBurned is
        /// laid out in the same update by its own AdjustChain call.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            AdjustChain();
            
            CheckRopeBurned();
            // landed is latched once. The camera shake is skipped when the landing is detected on
            // level tick 1.
            if (fallen && !landed && gravity != null && gravity.CheckBottom())
            {
                if (level.ticks != 1U)
                {
                    level.cam.SetWildShake(4, 0.2f, 3);
                }

                landed = true;
            }
        }

        /// <summary>
        /// Hook for subclasses, called once from DestroyRope when the rope is first burned.
        /// FallInstant does not call it.
        /// </summary>
        protected virtual void OnFall()
        {
        }
        
        /// <summary>
        /// Splits the chain at the hit point into three pieces: the upper chain, a 3-pixel black
        /// burned strip starting at zero height, and a bottom section covering the rest. It also
        /// creates two flames at scale 0.1 with random start frames, which TryBurnRope animates
        /// from then on.
        /// </summary>
        private void DestroyRope(Point hit)
        {
            // This always marks the crate fallen, calls OnFall and records the fall flag right
            // away, while gravity is added only after the burn animation ends.
            health = 0;
            if (health <= 0)
            {
                fallen = true;
                OnFall();
                level.Flags[self.GetMapQualifiedName()] = 1;
            }

            origHeight = chain.Height;
            // The upper chain now ends at the hit. A hit 60 px below the top of a 100 px chain
            // gives chain 60, and the bottom section gets 100 - 60 = 40.
            chain.Height = (int)Geometry.PointDistance(chain.Position, hit);

            burnedSection =
                TextureSprite.CreateSprite(level, "black", 3, 0, hit.X, hit.Y, self.Layer);
            burnedSection.Value.zOrder = -1000;
            burnedSection.Value.SetOrigin(2, 0);
            bottomSection = TextureSprite.CreateSprite(level, ChainTexture, chain.Width, chain.Height, hit.X, hit.Y, self.Layer);
            bottomSectionOffset = chain.Height;
            bottomSection.Value.Height = origHeight - chain.Height;
            bottomSection.Value.SetOrigin((int) chain.origin.X, 0);
            bottomSection.Value.TexRenderer.Repeat = true;
            topFlame = TextureSprite.CreateSprite(level, @"Effects\flame_30x47_strip8", 30, 47, hit.X, hit.Y,
                level.layerDictionary["aboveLayer"]);
            topFlame.zOrder = 2000;
            topFlame.setOriginBottom();
            topFlame.CreateAnimations(level, 1);
            topFlame.DefineAnimation(8, -1, 0, 0.05f, -1, "");
            topFlame.Animator.CurrentFrame = Utility.Randomize(8);
            topFlame.SetScale(0.1f);
            bottomFlame = TextureSprite.FromSameTexturedSprite(level, topFlame);
            bottomFlame.zOrder = 2000;
            bottomFlame.CreateAnimations(level, 1);
            bottomFlame.DefineAnimation(8, -1, 0, 0.05f, -1, "");
            bottomFlame.Animator.CurrentFrame = Utility.Randomize(8);
            bottomFlame.SetScale(0.1f);
        }

        public bool HasGravity => self.HasAnimator<Gravity>();

        protected void AdjustChain()
        {
            var angle = 0f;
            
            TryBurnRope(Parse.AsRad(angle));
        }

        /// <summary>
        /// Runs the burn animation while the burned and bottom sections exist. Otherwise it only
        /// keeps the chain's angle, drawn height, source height and collision height in step with
        /// chain.Height.
        /// </summary>
        protected void TryBurnRope(Rad chainAngle)
        {
            
            if (burnedSection.HasValue && bottomSection.HasValue)
            {
                var burned = burnedSection.Value;
                var bottom = bottomSection.Value;
                burned.angle = (float)chainAngle;
                bottom.angle = (float)chainAngle;
                // Each call takes 2 px off the upper chain and 2 px off the bottom section and
                // adds 4 px to the burned strip. Each result is then clamped against 0 or
                // origHeight through Utility.Min or Utility.Max.
                chain.Height -= 2;
                chain.Height = Utility.Min(chain.Height, 0);
                var before = bottomSectionOffset;
                bottomSectionOffset += 2;
                bottomSectionOffset = Utility.Max(bottomSectionOffset, origHeight);
                // bottomOffset is how far the clamp let the bottom section's offset advance this
                // call. The burned strip's offset is moved back by 2 plus that amount.
                var bottomOffset = bottomSectionOffset - before;
                burnedSectionOffset -= 2 + bottomOffset;
                burnedSectionOffset = Utility.Min(burnedSectionOffset, -origHeight);
                bottom.Height -= 2;
                bottom.Height = Utility.Min(bottom.Height, 0);
                burned.Height += 4;
                burned.Height = Utility.Max(burned.Height, origHeight - chain.Height);
                // Positions lie along the chain angle turned by 90 degrees. The bottom piece and
                // bottom flame are placed from the chain top, and the burned strip and top flame
                // from the bottom piece.
                var bottomPos = Geometry.ToVector(bottomSectionOffset, chainAngle + Geometry.Rad(90)) + chain.Pos;
                bottom.SetPosition(bottomPos);
                var burnedPosition = Geometry.ToVector(burnedSectionOffset, chainAngle + Geometry.Rad(90)) + bottomPos;
                burned.SetPosition(burnedPosition);
                topFlame.SetPosition(burnedPosition);
                bottomFlame.SetPosition(bottomPos);
                chain.SetDestinationRectHeight(chain.Height);
                chain.TexRenderer.SetSourceRectHeight(chain.Height);
                bottom.SetDestinationRectHeight(bottom.Height);
                bottom.TexRenderer.SetSourceRectHeight(bottom.Height);
                burned.SetDestinationRectHeight(burned.Height);
                burned.TexRenderer.SetSourceRectHeight(burned.Height);
                // A flame grows by 0.05 per call while its section is longer than 20 px, and
                // shrinks by 0.07 once the section is gone. Between 1 and 20 px, its scale is
                // held.
                if (chain.Height > 20)
                {
                    var scale = topFlame.GetScale();
                    var newScale = Utility.Max(scale + 0.05f, 1.0f);
                    topFlame.SetScale(newScale);
                }
                else
                {
                    if (chain.Height <= 0)
                    {
                        var scale = topFlame.GetScale();
                        var newScale = Utility.Min(scale - 0.07f, 0.0f);
                        topFlame.SetScale(newScale);
                    }
                }

                if (bottom.Height > 20)
                {
                    var scale = bottomFlame.GetScale();
                    var newScale = Utility.Max(scale + 0.05f, 1f);
                    bottomFlame.SetScale(newScale);
                }
                else
                {
                    if (bottom.Height <= 0)
                    {
                        var scale = bottomFlame.GetScale();
                        var newScale = Utility.Min(scale - 0.07f, 0.0f);
                        bottomFlame.SetScale(newScale);
                    }
                }

                var chainBurned = chain.Height <= 0;
                var burnedCompletely = burned.Height >= origHeight;
                if (chainBurned)
                {
                    topFlame.destroy();
                }

                if (burnedCompletely)
                {
                    bottomFlame.destroy();
                }

                // The gravity check limits this to the first call where both pieces are used up.
                // The chain pieces are removed, black pixel particles mark the rope's path from
                // the chain top down to the crate top in steps of 5 plus Utility.Randomize(5) px,
                // and gravity is added so the crate falls.
                if (chainBurned && burnedCompletely && gravity == null)
                {
                    chain.destroy();
                    bottom.destroy();
                    burned.destroy();

                    var pos = chain.Pos;
                    var colors = new List<Color> {Color.Black};
                    while (pos.Y < self.Y - self.Height)
                    {
                        var offset = Geometry.ToVector(5 + Utility.Randomize(5), chainAngle + (Rad.Pi / 2f));
                        pos += offset;
                        level.effects.CreatePixelParticleEffect(pos.X, pos.Y, 1, 0.0f, 0.0f, 0, colors, 0.0f, 1f, 0.001f,
                            0.025f, 0.05f, 0, 2f);
                    }

                    gravity = MovementCreator.CreateGravityMovement(level, self, 0);
                    self.AddAnimator(gravity);
                }
            }
            else
            {
                chain.angle = (float)chainAngle;
                chain.SetDestinationRectHeight(chain.Height);
                var renderer = (TextureSpriteRenderer)chain.SpriteRenderer;
                renderer.SetSourceRectHeight(chain.Height);
                // The collision height follows the drawn height, so a shortened chain is hit only
                // along its drawn length.
                chain.SetCollisionDefinition(-chain.Width / 2, 0, chain.Width, chain.DestinationRect.Height);
            }
        }

        /// <summary>
        /// Reacts to the first burn only: after DestroyRope, burnedSection has a value, so later
        /// rope hits are ignored. The split point comes from GetClosestPoint on the chain position,
        /// the crate position and the bullet position.
        /// </summary>
        private void CheckRopeBurned()
        {
            bool burned = burnedSection.HasValue;
            if (rope.Burned && !burned)
            {
                var hit = Geometry.GetClosestPoint(chain.Position, self.Position, rope.BulletPos);
                DestroyRope(hit);
                AdjustChain();
            }
        }

        /// <summary>
        /// Drops the crate without any burn: it removes the chain, adds gravity and moves the crate
        /// down one pixel at a time until gravity.CheckBottom reports ground. The loop ends only on
        /// ground, so a floor must exist below the crate. OnFall is not called, and landed is set
        /// by the next Update.
        /// </summary>
        public void FallInstant()
        {
            gravity = MovementCreator.CreateGravityMovement(level, self, 0);
            self.AddAnimator(gravity);
            chain.destroy();
            fallen = true;

            while (!gravity.CheckBottom())
            {
                self.Y++;
            }
        }
    }

    /// <summary>
    /// A falling crate tied to an optional fallEvent argument. The event is registered at
    /// construction and started when the rope is first burned.
    /// </summary>
    public class SimpleFallingCrate : BaseFallingCrate
    {
        private Option<string> fallEvent;

        public SimpleFallingCrate(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            fallEvent = args.GetMaybe<string>("fallEvent");
            fallEvent.Try(AddEvent);
            self.SetObstacleRect(self.collisionDefinition);
            self.ObstacleEnabled = true;
            level.AddToObstacleList(self);
        }

        protected override void OnFall()
        {
            base.OnFall();
            fallEvent.Try(StartEvent);
        }
    }

    /// <summary>
    /// A crate whose position is recomputed each update from a damped swing around the hook until
    /// it falls. While falling it squashes pirate minions under it, and it breaks into metal debris
    /// when hit by the hammer.
    /// </summary>
    public class FallingCrate :
        BaseFallingCrate
    {
        private float angleSpeed;
        private float angleOffset;
        private int flashingDelay;

        /// <summary>
        /// Registers the crate as an interactive object and takes the chain back out of the enemy
        /// list that the Rope constructor added it to. Metal debris is prepared up front for Break.
        /// </summary>
        public FallingCrate(Level level, TextureSprite self) : base(level, self)
        {
            health = 3;
            AdjustChainLengthAndAngle();
            level.effects.PrepareMetalDebris(50);

            level.interactiveObjectList.Add(this);
            level.AddToEnemyList(self);
            level.RemoveFromEnemyList(chain);
        }

        public FallingCrate(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            args.GetMaybe<int>("hidepointsBefore");
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
            LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            if (bullet.GetBulletType == BulletType.GeddyHammer)
            {
                Break(bullet.Angle);
            }
        }

        /// <summary>
        /// After the base update may have latched landed, it is recomputed here from gravity on
        /// every update.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!fallen)
            {
                AdjustChainLengthAndAngle();
            }
            else
            {
                CheckForPirate();
            }

            if (gravity != null)
            {
                landed = gravity.CheckBottom();
            }

            // The offset pattern uses flashingDelay mod 6. A remainder of 1 shifts the crate and
            // chain 2 px left, 4 or 5 shift them 2 px right, and 0, 2 or 3 leave them centered.
            int rem = flashingDelay % 6;
            if (0 < rem && rem < 2)
            {
                chain.offsetX = -2;
                self.offsetX = -2;
            }
            else if (rem > 3)
            {
                chain.offsetX = 2;
                self.offsetX = 2;
            }
            else
            {
                chain.offsetX = 0;
                self.offsetX = 0;
            }
        }

        public void Hide()
        {
            self.Visible = false;
            chain.Visible = false;
            chainHook.Visible = false;
        }

        /// <summary>
        /// Before landing, the first pirate minion touching the crate is squashed. Its drawn height
        /// loses the overlap, its movement stops, and it is destroyed once nothing is left. For
        /// example, a crate at Y 100 with height 76 over a minion at Y 150 with height 40 gives
        /// diff 26 and a height of 14.
        /// </summary>
        private void CheckForPirate()
        {
            if (landed)
            {
                return;
            }

            FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self);
            foreach (Sprite item in closeSprites)
            {
                Option<PirateMinionMovement> pirate = item.TryGetAnimator<PirateMinionMovement>();
                if (pirate.HasValue)
                {
                    var minion = pirate.Value;
                    TextureSprite minionSprite = minion.self;
                    if (minionSprite.CollidesWith(self))
                    {
                        TextureSprite textureSprite = minionSprite;
                        int diff = (self.Y + self.Height) - minionSprite.Y;
                        minionSprite.SetDestinationRectHeight(textureSprite.Height - diff);
                        minionSprite.MustGetAnimator<PirateMinionMovement>().active = false;
                        if (minionSprite.DestinationRect.Height <= 0)
                        {
                            minionSprite.destroy();
                        }

                        // Only one minion is handled per update.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// A damped swing. The offset pulls the speed toward zero by at most 0.0025 per update.
        /// Friction then cuts the speed by a hundredth of itself, or at least 0.0005. A near-zero
        /// offset with a slow speed snaps the speed to 0. For example, offset 0.01 and speed 0 give
        /// speed -0.0025, and friction then adds 0.0005, leaving -0.002.
        /// </summary>
        private void AdjustChainLengthAndAngle()
        {
            if (angleOffset > 0.0025f)
            {
                angleSpeed -= Math.Min(angleOffset, 0.0025f);
            }
            else if (angleOffset < -0.0025f)
            {
                angleSpeed += Math.Min(Utility.Abs(angleOffset), 0.0025f);
            }

            if (angleSpeed > 0.000001f)
            {
                angleSpeed -= Math.Max(angleSpeed / 100f, 0.0005f);
            }
            else if (angleSpeed < -0.000001f)
            {
                angleSpeed -= Math.Min(angleSpeed / 100f, -0.0005f);
            }

            if (new Rad(angleOffset).CloseTo(new Rad(0f), 0.001f) && Utility.Abs(angleSpeed) < 0.005f &&
                angleSpeed != 0)
            {
                angleSpeed = 0;
            }

            angleOffset += angleSpeed;
            // The crate hangs chain.Height from the hook at 90 degrees plus the offset, so an
            // offset of 0 places it straight below the hook, and its Y is then lowered by the
            // crate height.
            float rot = Geometry.Rad(90) + angleOffset;
            Vector2 stopPos = chainHook.Pos + Geometry.ToVector(chain.Height, rot);
            self.SetPosition((int)stopPos.X, (int)stopPos.Y + self.Height);
        }

        /// <summary>
        /// Reports no collision while the crate is in the air, between falling and landing.
        /// </summary>
        public bool CollidesWith(Sprite sprite)
        {
            return (!fallen || landed) && self.CollidesWith(sprite);
        }

        public Sprite Self => self;
        /// <summary>
        /// Creates three dust effects, two sounds and metal debris from the crate's drawn center,
        /// then destroys the crate.
        /// </summary>
        public void Break(float angle)
        {
            for (var index = 0; index < 3; ++index)
            {
                level.effects.CreateDustEffect(self.X, self.Y, 40, self.Layer, 1f, 1.5f);
            }

            AudioManager.PlaySound("FallingCrateBreak", "sndCrack");
            AudioManager.PlaySound("FallingCrateBreak1", "sndExplosionSmall2");
            var hit = self.RealDestRect.Center;
            level.effects.CreateMetalDebris(hit.X, hit.Y, self.Layer, 0f, 5, 10f, (float)Rad.Random, 3f, 2f, false);
            self.destroy();
        }
    }
}
