/*
 * Drives a raincloud that swings left and right on a sine wave around its position, and makes it
 * rain whenever the hero or an NPC stands on it. Each Update lazily builds three lookup lists from
 * npcList. While the cloud is inside the camera's bounding box, it advances the swing phase and
 * walks the sprite one pixel at a time toward the swing's X. On each step it consults level.col,
 * unless the cloud is inside an optional no-collision area. After that, on every active frame, it
 * eases the cloud's height, detects a rider, measures the rain column, fills water the rain
 * reaches, and places the rain and splash sprites.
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
    /// Animator for the swinging cloud. Update must run once per frame, since phase, height and
    /// rain counters advance by fixed per-call amounts.
    /// </summary>
    public class RaincloudMovement2 : SpriteAnimator
    {
        /// <summary>
        /// Runs the six-argument constructor first, then stores the area where collisions are
        /// switched off and picks the first InertiaMovement among the cloud's animators. inertia
        /// and noCollisionArea are assigned only here, and Update touches inertia only when
        /// noCollisionArea has a value.
        /// </summary>
        public RaincloudMovement2(Level level, Sprite thisCloud, SpriteList currentLayer, Gravity gravity, int radius, float speed, Rectangle? ignoreCollisionRect) :
        this(level, thisCloud, currentLayer, gravity, radius, speed)
        {
            this.noCollisionArea = ignoreCollisionRect;
            foreach (SpriteAnimator sa in self.SpriteAnimators)
            {
                if (sa is InertiaMovement)
                {
                    inertia = sa as InertiaMovement;
                    break;
                }
            }
        }
        /// <summary>
        /// The cloud's own Gravity, whose collision flags level.col writes during the horizontal
        /// walk. Update clears those flags inside the no-collision area.
        /// </summary>
        private Gravity cloudGravity;
        private Sprite hero;
        /// <summary>
        /// Height the cloud eases toward by one pixel per frame: 44 with a rider, 54 without.
        /// </summary>
        private int targetHeight;
        /// <summary>
        /// Rain length allowed this frame, measured from 15 pixels above the cloud's Y.
        /// </summary>
        private int maxVisible;
        /// <summary>
        /// Rain length actually drawn. It chases maxVisible by at most 5 pixels per frame.
        /// </summary>
        private int currentVisible;
        /// <summary>
        /// Swing amplitude in pixels on each side of center.
        /// </summary>
        private int radius;
        /// <summary>
        /// Swing phase in radians. It gains speed every visible frame and is kept below 2π by the
        /// modulo.
        /// </summary>
        private float timer;
        private float speed;
        /// <summary>
        /// Last nonzero horizontal offset to the swing target. Its sign chooses which side of the
        /// rain the ignore probe tests.
        /// </summary>
        private int direction;
        /// <summary>
        /// center is the swing's midpoint. current is where the swing wanted the sprite last frame;
        /// it is compared with the sprite's position to detect moves made elsewhere.
        /// </summary>
        private Vector2 center;
        private Vector2 current;
        private const int waterTileHeight = 55;
        private TextureSprite[] rainSprites;
        private TextureSprite rainSplash;
        private TextureSpriteAnimator rainSplashAnims;
        private int rainScrollTimer;
        private CameraMovement camera;
        private SortedList<string, Sprite> npcList;
        /// <summary>
        /// Frames left before a cloud-water body can be filled again.
        /// </summary>
        private int fillWatertimer;
        /// <summary>
        /// Rectangles from container-water animators where obstacle tiles do not stop the rain.
        /// </summary>
        private List<Rectangle> ignoreCollisionList;
        private List<Sprite> cloudWaterSprites;
        private List<Sprite> containerWaterSprites;
        private Rectangle? noCollisionArea;
        private InertiaMovement inertia;
        private const int rainWidth = 25;
        private const int SoundStrength = 300;

        /// <summary>
        /// Creates 15 rain sprites of 31 by 55 pixels linked to the cloud, plus a splash with two
        /// animations, all added to currentLayer. Textures are loaded at once only if the layer's
        /// content is already loaded. The swing starts centred on the sprite with phase 0.
        /// </summary>
        public RaincloudMovement2(Level level, Sprite thisCloud, SpriteList currentLayer, Gravity cloudGravity, int radius, float speed) : base(level, thisCloud as TextureSprite)
        {
            this.speed = speed;
            npcList = level.npcList;
            hero = level.hero;
            this.active = true;
            this.targetHeight = thisCloud.DestinationRect.Height;
            maxVisible = 0;
            currentVisible = maxVisible;
            rainSprites = new TextureSprite[15];
            _spriteHandler.AddCustomTexture("raincloud-rain");
            _spriteHandler.AddCustomTexture("raincloud-splash");
            for (int i = 0; i < rainSprites.Length; i++)
            {
                rainSprites[i] = new TextureSprite(_spriteHandler, "raincloud-rain", rainWidth + 6, waterTileHeight);
                rainSprites[i].setOriginMiddle();
                rainSprites[i].SetOriginY(0);
                if (currentLayer.contentLoaded)
                {
                    rainSprites[i].SpriteRenderer.loadTexture();
                }
                currentLayer.AddSprite(rainSprites[i]);
                thisCloud.addLinkedSprite(rainSprites[i]);
            }
            fillWatertimer = 0;
            this.cloudGravity = cloudGravity;
            rainSplash = new TextureSprite(_spriteHandler, "raincloud-splash", 84, 37);
            if (currentLayer.contentLoaded)
            {
                rainSplash.SpriteRenderer.loadTexture();
            }
            rainSplash.setOriginBottom();
            rainSplashAnims = new TextureSpriteAnimator(_spriteHandler, 2);
            rainSplashAnims.active = true;
            rainSplashAnims.setAnimationDetails(0, 3, -1, 0, 0.15f, -1, "", 0);
            rainSplashAnims.setAnimationDetails(1, 1, -1, 0, 0.15f, -1, "", 0);
            rainSplash.AddAnimator(rainSplashAnims);
            currentLayer.AddSprite(rainSplash);
            camera = level.cam;
            this.radius = radius;
            timer = 0;
            center.X = thisCloud.X;
            center.Y = thisCloud.Y;
            current.X = thisCloud.X;
            current.Y = thisCloud.Y;
            direction = 0;
        }
        /// <summary>
        /// True when (x, y) lies inside any ignore rectangle, counting edge pixels. It needs
        /// ignoreCollisionList, which Update builds before the rain scan uses it.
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
                // Built once on the first active Update, so later npcList additions are missed.
                // This prefix test ignores letter case; the two lists below compare
                // case-sensitively.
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
                // Keeps every sprite whose spriteID starts with cloudwater, so the rain can stop
                // on it and raise its height.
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
                // Keeps container-water sprites so the rain can stop at their surface and raise
                // their Height.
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
                    // This frame's raw horizontal offset from the sprite to the swing target.
                    int tempDir = 0;
                    {
                        var test1 = camera.GetOverallBoundingBox();
                        if (test1.Intersects(parent.collisionRect))
                        {
                            // Example: with speed 0.05, one full swing takes about 126 visible
                            // frames (2π / 0.05).
                            timer = (timer + speed) % (float)(2.0 * Math.PI);
                            // If the sprite is not where last frame's swing put it, the swing
                            // restarts around the new spot with phase 0. A cloud moved by
                            // something else therefore does not walk back to its old centre.
                            if ((int)Math.Floor(current.X) != parent.X || (int)Math.Floor(current.Y) != parent.Y)
                            {
                                center.X = parent.X;
                                center.Y = parent.Y;
                                timer = 0;
                            }
                            // Example: center.X 300, radius 40 and phase π/2 give current.X 340. Y
                            // is never swung.
                            current.X = center.X + (float)Math.Sin(timer) * radius;
                            current.Y = center.Y;

                            // Refreshes both side collision flags before walking, except while the
                            // cloud's position is inside noCollisionArea.
                            if (!noCollisionArea.HasValue || !noCollisionArea.Value.Contains(self.X, self.Y))
                            {
                                level.col.CheckRight(parent, cloudGravity);
                                level.col.CheckLeft(parent, cloudGravity);
                            }

                            // A zero offset leaves direction unchanged, so the rain probe keeps
                            // its side while the cloud sits at a turning point.
                            tempDir = (int)current.X - parent.X;
                            if (tempDir != 0)
                            {
                                direction = tempDir;
                            }
                            // Inside the no-collision area every collision flag is cleared so the
                            // walk below is never stopped, and both the gravity and the inertia
                            // are told to ignore collisions.
                            if (noCollisionArea.HasValue && noCollisionArea.Value.Contains(self.X, self.Y))
                            {
                                cloudGravity.IgnoreCollisions = true;
                                for (int i = 0; i < cloudGravity.collision.Length; i++)
                                {
                                    cloudGravity.collision[i] = false;
                                }
                                inertia.IgnoreCollisions = true;
                            }
                            else
                            {
                                cloudGravity.IgnoreCollisions = false;
                            }

                            // Walks right one pixel per iteration until the integer swing X is
                            // reached. A set flag at index Gravity.LEFT ends the walk and snaps
                            // current.X to the sprite, so next frame sees no mismatch and the
                            // swing centre is kept. Inside the no-collision area the check after
                            // each step is skipped.
                            while ((int)current.X > parent.X)
                            {
                                if (cloudGravity.collision[Gravity.LEFT])
                                {
                                    current.X = parent.X;
                                    break;
                                }
                                parent.X++;
                                if (noCollisionArea.HasValue)
                                {
                                    if (noCollisionArea.Value.Contains(self.X, self.Y))
                                    {
                                        continue;
                                    }
                                }
                                level.col.CheckRight(parent, cloudGravity);
                            }
                            // Mirror walk to the left: it is stopped by the flag at index
                            // Gravity.RIGHT and re-checked with CheckLeft after each step.
                            while ((int)current.X < parent.X)
                            {
                                if (cloudGravity.collision[Gravity.RIGHT])
                                {
                                    current.X = parent.X;
                                    break;
                                }
                                parent.X--;                                
                                if (noCollisionArea.HasValue)
                                {
                                    if (noCollisionArea.Value.Contains(self.X, self.Y))
                                    {
                                        continue;
                                    }
                                }
                                level.col.CheckLeft(parent, cloudGravity);
                            }
                        }
                        // Runs whether or not the cloud is on camera. A change between 54 and 44
                        // takes 10 frames.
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
                            // The hero rides only if it overlaps the cloud, its bottom is above
                            // the cloud's bottom, and an active Gravity of the hero reports a DOWN
                            // collision.
                            if (hero.collisionRect.Intersects(parent.collisionRect) && hero.collisionRect.Bottom < parent.collisionRect.Bottom)
                            {
                                if (hero.SpriteAnimators.Select(sa => sa as Gravity).AsParallel().Any(g => g != null && g.active && g.collision[Gravity.DOWN]))
                                {
                                    heroOnCloud = true;
                                }
                            }
                            if (!heroOnCloud)
                            {
                                // Other NPCs overlapping the same way can also start the rain.
                                // Each one's first active Gravity is refreshed with CheckBottom
                                // and then tested.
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
                            // With a rider the cloud squashes to 44 and rain may reach 825 pixels
                            // (15 tiles of 55). Without one it returns to 54 and rain is cut to 0.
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
                            // Scans down one pixel at a time until a solid tile outside the ignore
                            // rectangles is found or the allowed length runs out. The probe pixel
                            // is 15 to the side the cloud last moved (31 / 2 in integer division).
                            // Example: a cloud at Y 100 over a platform at Y 260 scans 85 to 260,
                            // giving 175.
                            for (tempMaxVisible = parent.Y - 15; (tempMaxVisible < parent.Y - 15 + maxVisible) && (!level.col.IsObstacleOrPlatformTile(parent.X, tempMaxVisible, this.cloudGravity, parent.Y - 15) || IsPixelIgnored(parent.X + (System.Math.Sign(direction) * (rainWidth + 6) / 2), tempMaxVisible)); tempMaxVisible++)
                            { }
                            maxVisible = tempMaxVisible - (parent.Y - 15);

                            // A one-pixel column under the cloud's X used to find water bodies in
                            // the rain's path.
                            Rectangle testRect = new Rectangle(parent.X + 0, parent.Y - 15, 1, maxVisible + 20); // plus 20 in case a cloud/water container is right above this cloud
                            foreach (Sprite cws in cloudWaterSprites)
                            {
                                foreach (SpriteAnimator sa in cws.SpriteAnimators)
                                {
                                    CloudWaterMovement cw = sa as CloudWaterMovement;
                                    if (cw != null && cw.collisionRect.Intersects(testRect))
                                    {
                                        // The rain ends at the cloud-water sprite's Y. Once the
                                        // drawn rain exactly reaches it and the cooldown is zero,
                                        // the water rises by 1. The 4-frame cooldown, counted down
                                        // below, spaces those rises 4 frames apart.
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
                                        // The surface sits at the container's Y minus its Height,
                                        // so the rain shortens as the water rises. Every frame the
                                        // drawn rain touches the surface, the container gains 3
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

                            // A shorter allowed length cuts the drawn rain at once.
                            if (currentVisible > maxVisible)
                            {
                                currentVisible = maxVisible;
                            }

                            // Example: reaching 175 pixels from 0 takes 35 frames.
                            for (int i = 0; ((currentVisible < maxVisible) & i < 5); i++) // set to 5 pixel increments instead of 1 pixel increments per loop
                            {
                                currentVisible++;
                            }

                            // Scrolls the texture 2 pixels per frame. A negative value wraps to 55
                            // minus it, so -2 becomes 57.
                            rainScrollTimer -= 2;
                            if (rainScrollTimer < 0)
                            {
                                rainScrollTimer = waterTileHeight - rainScrollTimer;
                            }

                            // Tile i is shown only if the rain passes its top at i*55. Destination
                            // and source heights are both cut to what remains, at most 55.
                            // Example: 175 pixels shows three full tiles and a fourth at 10.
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
                            // The splash sits 3 pixels past the rain's end. It uses animation 1
                            // and drops 8 more pixels while the rain is still growing, and uses
                            // animation 0 once it has arrived.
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
                            // No splash without rain. The fixed zOrder values rise from rain to
                            // splash to cloud and are set every frame.
                            rainSplash.Visible = currentVisible > 0;
                            rainSplash.zOrder = -2147483638;
                            parent.zOrder = -2147483628;
                        }
                    }
                }
            }
        }
    }
}
