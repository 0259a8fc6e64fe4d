/*
 * Moves a raincloud sprite toward targets set by wind holes, and makes it rain whenever the hero
 * or an NPC stands on it. Each Update first drops a wind hole the cloud no longer overlaps and
 * lazily builds three lookup lists from the level's npcList. Then, only while the cloud is inside
 * the camera's bounding box, it accelerates pos toward targetPos and moves the sprite. On every
 * active frame, whatever the camera shows, it eases the cloud's height and detects a rider. It
 * also measures how far rain can fall before a tile or water stops it, fills water the rain
 * reaches, and lays out the fifteen stacked rain sprites and the splash to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Animator attached to the cloud sprite. Update must run once per frame, because easing,
    /// height, growth and scroll all advance by fixed amounts per call.
    /// </summary>
    public class RaincloudMovement : SpriteAnimator
    {

        /// <summary>
        /// Wind holes the cloud currently overlaps, keyed by each wind hole sprite's spriteID. The
        /// SetTarget methods add entries, and Update removes an entry once the two collision
        /// rectangles stop intersecting.
        /// </summary>
        public Dictionary<string, WindHoleMovement> windHolesCurrentlyInside;
        private Gravity grav;
        private Sprite hero;
        /// <summary>
        /// Height in pixels that the cloud's DestinationRect eases toward by one pixel per frame:
        /// 44 while something stands on it, 54 otherwise.
        /// </summary>
        private int targetHeight;
        /// <summary>
        /// Length in pixels the rain may reach this frame, measured down from 15 pixels above the
        /// cloud's Y. It is recomputed on every Update.
        /// </summary>
        private int maxVisible;
        /// <summary>
        /// Length of rain actually drawn. It grows by at most 5 pixels per frame toward maxVisible
        /// and drops to it at once when maxVisible shrinks.
        /// </summary>
        private int currentVisible;
        private int radius;
        private float timer;
        private float speed;
        /// <summary>
        /// Its sign picks the side of the ignore-rectangle probe in the rain scan. Nothing in this
        /// class changes it from 0, so the probe stays at the cloud's X.
        /// </summary>
        private int direction;
        private Vector2 center;
        private Vector2 current;
        /// <summary>
        /// Height of one rain sprite and of one texture tile. With 15 sprites the rain can reach at
        /// most 825 pixels.
        /// </summary>
        private const int waterTileHeight = 55;
        private TextureSprite[] rainSprites;
        private TextureSprite rainSplash;
        private TextureSpriteAnimator rainSplashAnims;
        /// <summary>
        /// Vertical source offset into the rain texture, lowered by 2 each frame to scroll the
        /// drops.
        /// </summary>
        private int rainScrollTimer;
        private CameraMovement camera;
        private SortedList<string, Sprite> npcList;
        /// <summary>
        /// Frames left before a cloud-water body can be filled again.
        /// </summary>
        private int fillWatertimer;
        /// <summary>
        /// Rectangles taken from container-water animators. Rain passes through obstacle tiles
        /// inside them.
        /// </summary>
        private List<Rectangle> ignoreCollisionList;
        private List<Sprite> cloudWaterSprites;
        private List<Sprite> containerWaterSprites;
        private Rectangle? noCollisionArea;
        /// <summary>
        /// Rain sprites are rainWidth + 6 = 31 pixels wide.
        /// </summary>
        private const int rainWidth = 25;
        public Vector2 pos;
        /// <summary>
        /// Destination set by a wind hole. A value of -1 on an axis means no target, so that axis
        /// only decelerates.
        /// </summary>
        public Vector2 targetPos;
        /// <summary>
        /// Copies a target axis once it is reached (within 2 pixels). While it equals targetPos on
        /// an axis, that axis decelerates instead of accelerating.
        /// </summary>
        public Vector2 oldTargetPos;
        public Vector2 velocity;
        /// <summary>
        /// Per-frame change of velocity: accel while heading for a target, deaccel while slowing to
        /// zero without one.
        /// </summary>
        public Vector2 accel;
        public Vector2 deaccel;
        public bool blowingInTheWind;
        private int newTargetPosXCooldown;
        private int newTargetPosYCooldown;
        private const int SoundStrength = 300;
        /// <summary>
        /// Builds the 15 rain sprites and the splash sprite, adds them to currentLayer and links
        /// the rain sprites to the cloud. Each texture is loaded immediately only if
        /// currentLayer.contentLoaded is set.
        /// </summary>
        public RaincloudMovement(Level level, Sprite self, SpriteList currentLayer, Gravity grav, int radius, float speed) : base(level, self as TextureSprite)
        {
            this.speed = speed;
            this.npcList = level.npcList;
            windHolesCurrentlyInside = new Dictionary<string, WindHoleMovement>();
            hero = level.hero;
            active = true;
            targetHeight = self.DestinationRect.Height;
            maxVisible = 0;
            // Rain starts fully retracted.
            currentVisible = maxVisible;
            rainSprites = new TextureSprite[15];
            _spriteHandler.AddCustomTexture("raincloud-rain");
            _spriteHandler.AddCustomTexture("raincloud-splash");
            for (int i = 0; i < rainSprites.Length; i++)
            {
                rainSprites[i] = new TextureSprite(_spriteHandler, "raincloud-rain", rainWidth + 6, waterTileHeight);
                rainSprites[i].setOriginMiddle();
                // Centred horizontally on the cloud's X but anchored at the top, so Y marks where
                // each drop column begins.
                rainSprites[i].SetOriginY(0);
                if (currentLayer.contentLoaded)
                {
                    rainSprites[i].SpriteRenderer.loadTexture();
                }
                currentLayer.AddSprite(rainSprites[i]);
                self.addLinkedSprite(rainSprites[i]);
            }
            fillWatertimer = 0;
            this.grav = grav;
            rainSplash = new TextureSprite(_spriteHandler, "raincloud-splash", 84, 37);
            if (currentLayer.contentLoaded)
            {
                rainSplash.SpriteRenderer.loadTexture();
            }
            rainSplash.setOriginBottom();
            rainSplashAnims = new TextureSpriteAnimator(_spriteHandler, 2);
            rainSplashAnims.active = true;
            // Two splash animations. Update selects 0 once the rain has reached its full length
            // and 1 while it is still growing.
            rainSplashAnims.setAnimationDetails(0, 3, -1, 0, 0.15f, -1, "", 0);
            rainSplashAnims.setAnimationDetails(1, 1, -1, 0, 0.15f, -1, "", 0);
            rainSplash.AddAnimator(rainSplashAnims);
            currentLayer.AddSprite(rainSplash);
            camera = level.cam;
            this.radius = radius;
            timer = 0;
            center.X = self.X;
            center.Y = self.Y;
            current.X = self.X;
            current.Y = self.Y;
            // pos holds the position as floats so that sub-pixel velocity accumulates. It is
            // pushed to the sprite with SetPosition each frame the cloud moves.
            pos = new Vector2(self.X, self.Y);
            direction = 0;
            // (-1, -1) means no target on either axis, so the cloud stays still until a wind hole
            // calls a SetTarget method.
            targetPos = new Vector2(-1, -1);
            deaccel = new Vector2(0.025f, 0.025f);
            accel = new Vector2(0.1f, 0.1f);
        }

        /// <summary>
        /// Sets a new X target for the given wind hole. Resetting oldTargetPos.X to -1 makes Update
        /// accelerate again even if this X was reached before. Dictionary.Add throws if this wind
        /// hole's spriteID is already present, so a wind hole can register again only after Update
        /// has removed it.
        /// </summary>
        public void SetTargetPosX(WindHoleMovement windHole, int x)
        {
            windHolesCurrentlyInside.Add(windHole.self.spriteID, windHole);
            targetPos.X = x;
            oldTargetPos.X = -1;
        }

        /// <summary>
        /// Sets both axes at once and clears both reached markers. The same duplicate-key rule as
        /// SetTargetPosX applies.
        /// </summary>
        public void SetTargetPos(WindHoleMovement windHole, int x, int y)
        {
            windHolesCurrentlyInside.Add(windHole.self.spriteID, windHole);
            targetPos = new Vector2(x, y);
            oldTargetPos = new Vector2(-1, -1);
        }

        /// <summary>
        /// Y-only counterpart of SetTargetPosX, with the same duplicate-key rule.
        /// </summary>
        public void SetTargetPosY(WindHoleMovement windHole, int y)
        {
            windHolesCurrentlyInside.Add(windHole.self.spriteID, windHole);
            targetPos.Y = y;
            oldTargetPos.Y = -1;
        }

        /// <summary>
        /// True when (x, y) lies inside any container-water ignore rectangle. Both bounds are
        /// inclusive, so edge pixels count. It needs ignoreCollisionList, which Update builds
        /// before the rain scan first calls this.
        /// </summary>
        private bool IsPixelIgnored(int x, int y)
        {
            foreach (Rectangle rect in ignoreCollisionList)
            {
                if ((x >= rect.Left) && (x <= rect.Right) && (y >= rect.Top) && (y <= rect.Bottom))
                {
                    return true;
                }
            }
            return false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Removes at most one wind hole per frame and stops enumerating right after the
                // removal. Any other stale entries go on later frames.
                foreach (WindHoleMovement windHole in windHolesCurrentlyInside.Values)
                {
                    if (!self.collisionRect.Intersects(windHole.self.collisionRect))
                    {
                        windHolesCurrentlyInside.Remove(windHole.self.spriteID);
                        break;
                    }
                }
                // Built once, on the first active Update, so sprites added to npcList later are
                // not included. Only the first ContainerWaterMovement of each sprite whose
                // spriteID starts with containerwater, in any letter case, adds a rectangle.
                if (ignoreCollisionList == null)
                {
                    ignoreCollisionList = new List<Rectangle>();
                    for (int i = 0; i < npcList.Values.Count; i++)
                    {
                        Sprite s = npcList.Values[i];
                        if (s.spriteID.Length >= "containerwater".Length)
                        {
                            if (s.spriteID.Substring(0, "containerwater".Length).ToLowerInvariant() == "containerwater")
                            {
                                foreach (SpriteAnimator sa in s.SpriteAnimators)
                                {
                                    ContainerWaterMovement cwm = sa as ContainerWaterMovement;
                                    if (cwm != null)
                                    {
                                        ignoreCollisionList.Add(cwm.IgnoreCollisionRect);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Cloud-water sprites are matched by a case-sensitive prefix on spriteID.
                if (cloudWaterSprites == null)
                {
                    cloudWaterSprites = new List<Sprite>();
                    for (int i = 0; i < npcList.Values.Count; i++)
                    {
                        Sprite s = npcList.Values[i];
                        if (s.spriteID.Length >= "cloudwater".Length)
                        {
                            if (s.spriteID.Substring(0, "cloudwater".Length) == "cloudwater")
                            {
                                cloudWaterSprites.Add(s);
                            }
                        }
                    }
                }
                // Same prefix as the ignore list, but compared case-sensitively. The sprites
                // themselves are kept so that their water level can be raised.
                if (containerWaterSprites == null)
                {
                    containerWaterSprites = new List<Sprite>();
                    for (int i = 0; i < npcList.Values.Count; i++)
                    {
                        Sprite s = npcList.Values[i];
                        if (s.spriteID.Length >= "containerwater".Length)
                        {
                            if (s.spriteID.Substring(0, "containerwater".Length) == "containerwater")
                            {
                                containerWaterSprites.Add(s);
                            }
                        }
                    }
                }
                {
                    {
                        var test1 = camera.GetOverallBoundingBox();
                        // Movement runs only while the cloud overlaps the camera's bounding box. A
                        // cloud outside it keeps its pos and velocity unchanged.
                        if (test1.Intersects(parent.collisionRect))
                        {
                            // Accelerates toward the target while one is set and not yet reached;
                            // otherwise velocity decays toward zero. Example with no target and
                            // velocity.X = 0.06: one frame gives 0.035, the next 0.01, and the
                            // next clamps to 0 instead of overshooting to -0.015.
                            if (targetPos.X != -1 && targetPos.X != oldTargetPos.X)
                            {
                                if (pos.X < targetPos.X)
                                {
                                    velocity.X += accel.X;
                                }
                                if (pos.X > targetPos.X)
                                {
                                    velocity.X -= accel.X;
                                }
                            }
                            else
                            {
                                if (velocity.X > 0)
                                {
                                    velocity.X -= deaccel.X;
                                    if (velocity.X <= 0)
                                    {
                                        velocity.X = 0;
                                    }
                                }
                                if (velocity.X < 0)
                                {
                                    velocity.X += deaccel.X;
                                    if (velocity.X >= 0)
                                    {
                                        velocity.X = 0;
                                    }
                                }
                            }
                            // The Y axis follows the same accelerate-or-decay rule.
                            if (targetPos.Y != -1 && targetPos.Y != oldTargetPos.Y)
                            {
                                if (pos.Y < targetPos.Y)
                                {
                                    velocity.Y += accel.Y;
                                }
                                if (pos.Y > targetPos.Y)
                                {
                                    velocity.Y -= accel.Y;
                                }
                            }
                            else
                            {
                                if (velocity.Y > 0)
                                {
                                    velocity.Y -= deaccel.Y;
                                    if (velocity.Y <= 0)
                                    {
                                        velocity.Y = 0;
                                    }
                                }
                                if (velocity.Y < 0)
                                {
                                    velocity.Y += deaccel.Y;
                                    if (velocity.Y >= 0)
                                    {
                                        velocity.Y = 0;
                                    }
                                }
                            }
                            // Caps speed at 2 pixels per frame on each axis. With accel 0.1 that
                            // cap is reached after 20 frames of steady acceleration.
                            velocity.X = Utility.Clamp(velocity.X, -2, 2);
                            velocity.Y = Utility.Clamp(velocity.Y, -2, 2);
                            // Within 2 pixels the axis counts as reached, which switches it to
                            // deceleration from the next frame. The cloud therefore coasts past
                            // the target while it slows.
                            float distX = pos.X - targetPos.X;
                            if (Utility.Abs(distX) < 2)
                            {
                                oldTargetPos.X = targetPos.X;
                            }

                            float distY = pos.Y - targetPos.Y;
                            if (Utility.Abs(distY) < 2)
                            {
                                oldTargetPos.Y = targetPos.Y;
                            }
                            pos += velocity;
                            self.SetPosition(pos);
                        }
                    }
                    // Eases the drawn height by one pixel per frame, so switching between 54 and
                    // 44 takes 10 frames.
                    if (targetHeight > parent.DestinationRect.Height)
                    {
                        parent.AddDestinationRectHeight(1);
                    }
                    else if (targetHeight < parent.DestinationRect.Height)
                    {
                        parent.AddDestinationRectHeight(-1);
                    }
                    {
                        bool heroOnCloud = false;
                        // The hero counts as a rider only if three things hold: it overlaps the
                        // cloud, its bottom is above the cloud's bottom, and one of its active
                        // Gravity animators reports a DOWN collision.
                        if (hero.collisionRect.Intersects(parent.collisionRect) && hero.collisionRect.Bottom < parent.collisionRect.Bottom)
                        {
                            if (hero.SpriteAnimators.Select(sa => sa as Gravity).AsParallel().Any(g => g != null && g.active && g.collision[Gravity.DOWN]))
                            {
                                heroOnCloud = true;
                            }
                        }
                        if (!heroOnCloud)
                        {
                            // If the hero is not riding, any other NPC overlapping the cloud the
                            // same way can start the rain. Only its first active Gravity is
                            // tested, after CheckBottom refreshes that gravity's DOWN flag.
                            foreach (Sprite npc in npcList.Values)
                            {
                                if (npc != parent)
                                {
                                    if (npc.collisionRect.Intersects(parent.collisionRect) && npc.collisionRect.Bottom < parent.collisionRect.Bottom)
                                    {
                                        foreach (SpriteAnimator sa in npc.SpriteAnimators)
                                        {
                                            Gravity g = sa as Gravity;
                                            if (g != null && g.active)
                                            {
                                                level.col.CheckBottom(npc, g);
                                                if (g.collision[Gravity.DOWN])
                                                {
                                                    heroOnCloud = true;
                                                    break;
                                                }
                                                break;                                                     
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A rider squashes the cloud to 44 and allows rain up to 15 × 55 = 825
                        // pixels. No rider restores 54 and allows no rain. UpdateOffscreen is set
                        // in both cases.
                        if (heroOnCloud)
                        {
                            targetHeight = 44;
                            maxVisible = rainSprites.Length * waterTileHeight;
                            parent.UpdateOffscreen = true;
                        }
                        else
                        {
                            targetHeight = 54;
                            maxVisible = 0;
                            parent.UpdateOffscreen = true;
                        }

                        int tempMaxVisible;
                        // Steps down one pixel at a time from parent.Y - 15. It stops at an
                        // obstacle or platform tile that lies outside every ignore rectangle, or
                        // at the allowed length. Example: a cloud at Y 200 with ground at Y 380
                        // scans from 185 to 380 and leaves maxVisible at 195.
                        for (tempMaxVisible = parent.Y - 15; (tempMaxVisible < parent.Y - 15 + maxVisible) && (!level.col.IsObstacleOrPlatformTile(parent.X, tempMaxVisible, this.grav, parent.Y - 15) || IsPixelIgnored(parent.X + (System.Math.Sign(direction) * (rainWidth + 6) / 2), tempMaxVisible)); tempMaxVisible++)
                        { }
                        maxVisible = tempMaxVisible - (parent.Y - 15);

                        // The rectangle is a 1-pixel-wide column under the cloud's X, used to find
                        // water bodies in the rain's path.
                        Rectangle testRect = new Rectangle(parent.X + 0, parent.Y - 15, 1, maxVisible + 20); // plus 20 in case a cloud/water container is right above this cloud
                        foreach (Sprite cws in cloudWaterSprites)
                        {
                            foreach (SpriteAnimator sa in cws.SpriteAnimators)
                            {
                                CloudWaterMovement cw = sa as CloudWaterMovement;
                                if (cw != null && cw.collisionRect.Intersects(testRect))
                                {
                                    // Rain stops at the cloud-water sprite's Y. Only when the
                                    // drawn rain has fully reached it and the cooldown is zero
                                    // does its height rise by 1. Adding 4 here, plus the decrement
                                    // below, makes that happen once every 4 frames.
                                    int testVisible = cws.Y - (parent.Y - 15);
                                    if (testVisible < maxVisible)
                                    {
                                        maxVisible = testVisible;
                                    }
                                    if (fillWatertimer == 0 && currentVisible == testVisible)
                                    {
                                        cw.height++;
                                        fillWatertimer += 4;
                                    }
                                }
                            }
                        }                        

                        foreach (Sprite cws in containerWaterSprites)
                        {
                            foreach (SpriteAnimator sa in cws.SpriteAnimators)
                            {
                                ContainerWaterMovement cw = sa as ContainerWaterMovement;
                                if (cw != null && cw.CollisionRect.Intersects(testRect))
                                {
                                    // Container water stops the rain at its surface, its Y minus
                                    // its current Height, so the rain shortens as the water rises.
                                    // It gains 3 every frame the drawn rain touches the surface,
                                    // with no cooldown.
                                    int testVisible = cws.Y - cw.Height - (parent.Y - 15);
                                    if (testVisible < maxVisible)
                                    {
                                        maxVisible = testVisible;
                                    }
                                    if (currentVisible == testVisible)
                                    {
                                        cw.Height += 3;
                                    }
                                }
                            }
                        }

                        if (fillWatertimer > 0)
                        {
                            fillWatertimer--;
                        }

                        // Shrinking happens at once; growing is limited by the loop below.
                        if (currentVisible > maxVisible)
                        {
                            currentVisible = maxVisible;
                        }

                        // Example: growing from 0 toward a maxVisible of 195 takes 39 frames.
                        for (int i = 0; ((currentVisible < maxVisible) & i < 5); i++) // set to 5 pixel increments instead of 1 pixel increments per loop
                        {
                            currentVisible++;
                        }

                        // Scrolls the texture 2 pixels per frame. On going negative it wraps by
                        // subtracting from 55, so -2 becomes 57 and then keeps counting down.
                        rainScrollTimer -= 2;
                        if (rainScrollTimer < 0)
                        {
                            rainScrollTimer = waterTileHeight - rainScrollTimer;
                        }

                        // Tile i covers rain pixels i*55 to i*55+55. It is shown only if the rain
                        // reaches past its top, and it is cut to the remaining length in both
                        // destination and source, so the texture is not stretched. Example:
                        // currentVisible 120 shows tiles 0 and 1 at 55 pixels and tile 2 at 10,
                        // and hides the rest.
                        for (int i = 0; i < rainSprites.Length; i++)
                        {
                            TextureSprite rs = rainSprites[i];
                            rs.X = parent.X;
                            rs.Y = parent.Y - 15 + (waterTileHeight * i);
                            if (currentVisible > i * waterTileHeight)
                            {
                                rs.Alpha = 0.7f;
                                rs.Visible = true;
                                int sLimit = Math.Min(currentVisible - waterTileHeight * i, waterTileHeight);
                                rs.SetDestinationRectHeight(sLimit);
                                TextureSpriteRenderer sRenderer = rs.SpriteRenderer as TextureSpriteRenderer;
                                sRenderer.SetSourceRectY(rainScrollTimer);
                                sRenderer.SetSourceRectHeight(sLimit);
                                rs.zOrder = -2147483643;
                            }
                            else
                            {
                                rs.Visible = false;
                            }
                        }
                        // The splash sits 3 pixels below the rain's end. While the rain is still
                        // growing it uses animation 1 and sits 8 pixels lower.
                        rainSplash.X = parent.X;
                        rainSplash.Y = parent.Y - 15 + currentVisible + 3;
                        if (currentVisible < maxVisible)
                        {
                            rainSplashAnims.setAnimation(1);
                            rainSplash.Y += 8;
                        }
                        else
                        {
                            rainSplashAnims.setAnimation(0);
                        }
                        // The splash is hidden when no rain is drawn. The three fixed zOrder
                        // values rise from rain to splash to cloud and are reapplied every frame.
                        rainSplash.Visible = currentVisible > 0;
                        rainSplash.zOrder = -2147483638;
                        parent.zOrder = -2147483628;
                    }
                }
            }
        }
    }
}
