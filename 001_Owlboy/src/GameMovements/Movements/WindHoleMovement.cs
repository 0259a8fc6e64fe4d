/*
 * Drives a wind vent that blows along one of four axis angles across the first rectangle in its
 * sprite's definedRectangles. While the camera overlaps that area and nothing blocks it, each
 * Update does four things: it shows a wind sprite, emits particles in the visible part, steers
 * Raincloud NPCs in the area toward a target point and can spawn new clouds on a cooldown. Plug
 * items gathered in LoadAdditionalContent are caught by CheckPlugs, which records the plug's
 * index. While a plug is seated, the wind is hidden and the plug is held on the vent until it is
 * picked up again. isBlocked, isPluggedIndex, windDelay and spawnCooldown carry this state between
 * frames.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
    public class WindHoleMovement : SpriteAnimator
    {
        private List<Sprite> plugList;
        private TextureSprite wind;
        private TextureSprite aboveSprite;
        private bool isBlocked;
        /// <summary>
        /// When this is true, CheckPlugs never seats a plug, so items can't block the vent.
        /// </summary>
        private bool unpluggable;
        private bool plugListInitialized;

        private SortedList<string, Sprite> enemList;
        private SortedList<string, Sprite> itemList;

        private CameraMovement camera;
        /// <summary>
        /// This holds the index into plugList of the plug seated in the vent, or -1 when the vent
        /// is empty.
        /// </summary>
        private int isPluggedIndex;
        private int angle;
        /// <summary>
        /// This is the height of the defined rectangle for angles 0 and 180, or its width for 90
        /// and 270, and it is passed on to each particle.
        /// </summary>
        private int power;
        /// <summary>
        /// This counts the frames left before the next particle may be created.
        /// </summary>
        private int windDelay;
        private Rectangle originalCollision;
        private SortedList<string, Sprite> obstacleList;
        private WindholeParticleController windParticles;
        private TextureSpriteRenderer windEffectRenderer;
        private Vector2 targetWindPos;

        public bool SpawnDeactivated { get; set; }

        private int spawnCooldown;
        private int spawnCooldownMax;
        /// <summary>
        /// A value of 0 spawns nothing, and -1 spawns on every cooldown without limit. Any other
        /// value keeps one spawned cloud alive at a time, and the number itself is never counted
        /// down.
        /// </summary>
        private int maxCloudsToSpawn;
        private Raincloud currentCloud;

        /// <summary>
        /// The parent is the vent sprite itself. The wind sprite and the overlay sprite load their
        /// textures here only if the layer's content is already loaded.
        /// </summary>
        public WindHoleMovement(SpriteHandler sprites, SpriteList currentLayer, Sprite parent, SortedList<string, Sprite> enemList, SortedList<string, Sprite> npcList, SortedList<string, Sprite> itemList, SortedList<string, Sprite> obstacleList, CameraMovement camera, bool isUnpluggable, WindholeParticleController windParticles, int angleDegrees, string[] args) : base(sprites.level)
        {
            this.self = parent as TextureSprite;
            this.active = true;
            this.windParticles = windParticles;

            windDelay = 0;

            this.camera = camera;
            this.wind = new TextureSprite(_spriteHandler, @"Levels\Level2\Wind", 50, 92);
            this.wind.setOriginBottom();
            this.wind.SendToFront = true;
            this.wind.Alpha = 0.5f;
            this.wind.angle = MathHelper.ToRadians(angleDegrees);
            this.windEffectRenderer = this.wind.SpriteRenderer as TextureSpriteRenderer;
            TextureSpriteAnimator temp = new TextureSpriteAnimator(sprites, 1);
            temp.active = true;
            temp.setAnimationDetails(0, 6, -1, 0, 0.09f, -1);
            this.wind.AddAnimator(temp);
            this.wind.AddAnimator(new DepthMovement(_spriteHandler, parent.zOrder + 1));
            this.level.spriteLayer.AddSprite(this.wind);
            if (currentLayer.contentLoaded)
                this.wind.SpriteRenderer.loadTexture();

            this.isPluggedIndex = -1;
            this.plugList = new List<Sprite>();

            isBlocked = false;

            this.enemList = enemList;
            this.itemList = itemList;
            this.obstacleList = obstacleList;
            this.unpluggable = isUnpluggable;

            this.power = 0;
            this.angle = angleDegrees;
            // Angles other than 0, 90, 180 and 270 leave power at 0 and targetWindPos at the zero
            // vector.
            switch (this.angle)
            {
                case 0:
                    this.power = this.self.definedRectangles[0].Height;
                    targetWindPos = new Vector2(this.self.X, this.self.definedRectangles[0].Top + 107);
                    break;
                case 90:
                    this.power = this.self.definedRectangles[0].Width;
                    targetWindPos = new Vector2(this.self.definedRectangles[0].Right - 80, this.self.Y + 27);
                    break;
                case 180:
                    this.power = this.self.definedRectangles[0].Height;
                    targetWindPos = new Vector2(this.self.X, this.self.definedRectangles[0].Bottom - 53);
                    break;
                case 270:
                    this.power = this.self.definedRectangles[0].Width;
                    targetWindPos = new Vector2(this.self.definedRectangles[0].Left, this.self.Y + 27);
                    break;
            }
            originalCollision = parent.collisionDefinition;
            TextureSpriteRenderer rend = parent.SpriteRenderer as TextureSpriteRenderer;
            this.aboveSprite = new TextureSprite(_spriteHandler, rend.textureName, 80, 28);
            this.aboveSprite.setOriginMiddle();
            TextureSpriteAnimator animator = AnimationCreator.CreateWindHoleAnims(sprites, aboveSprite);
            animator.setAnimation(1, false, 0);
            this.level.spriteLayer.AddSprite(this.aboveSprite);
            this.movementType = "Wind";
            if (currentLayer.contentLoaded)
                this.aboveSprite.SpriteRenderer.loadTexture();

            this.maxCloudsToSpawn = 0;
            this.spawnCooldownMax = 300;

            // args[0] sets maxCloudsToSpawn and args[1] sets the cooldown in updates. The cooldown
            // is read only when the first value is positive, so with args "-1" and "120" the
            // cooldown stays at 300.
            if (args.Length > 0 && !Utility.IsNull(args[0])) {
                this.maxCloudsToSpawn = Parse.AsInt(args[0]);
                if (this.maxCloudsToSpawn > 0 && args.Length > 1 && !Utility.IsNull(args[1])) {
                    this.spawnCooldownMax = Parse.AsInt(args[1]);
                }
            }
            this.spawnCooldown = this.spawnCooldownMax;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            for (int a = 0; a < this.itemList.Values.Count; a++)
            {
                TextureSprite obst = this.itemList.Values[a] as TextureSprite;
                // Only items with one of these two texture names are treated as plugs, and the
                // names must match exactly.
                if(obst.Texture == "levels\\level2\\plug_40x30_strip6" || obst.Texture == "levels\\level2\\plugbrick_40x30")
                    this.plugList.Add(obst);
            }
            // Checking once here lets a plug placed inside the vent block it before the first
            // Update.
            this.CheckPlugs(self);
            plugListInitialized = true;
        }

        /// <summary>
        /// Power is recomputed from the current rectangle, so a resized area changes what the
        /// particles receive.
        /// </summary>
        private void updatePowerVariable(Sprite parent)
        {
            Rectangle defRect = this.self.definedRectangles[0];
            switch (angle)
            {
                case 0:
                    power = defRect.Height;
                    break;
                case 90:
                    power = defRect.Width;
                    break;
                case 180:
                    power = defRect.Height;
                    break;
                case 270:
                    power = defRect.Width;
                    break;
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (active) {
                // Forcing the lowest zOrder keeps the vent behind everything else. The overlay
                // sprite sits two above it, and a seated plug sits one above.
                parent.zOrder = int.MinValue;
                aboveSprite.angle = parent.angle;
                aboveSprite.zOrder = parent.zOrder + 2;
                aboveSprite.X = parent.X;
                aboveSprite.Y = parent.Y;
                CheckPlugs(this.self);
                // Everything below runs only while the camera overlaps the blown area, but plugs
                // are still checked when the vent is off screen.
                if (camera.GetOverallBoundingBox().Intersects(this.self.definedRectangles[0])) {
                    parent.collisionDefinition = originalCollision;
                    updatePowerVariable(parent);
                    parent.X = parent.X;
                    CheckForBlockade(this.self);
                    // isBlocked is rebuilt each frame from the plug state and any nest enemy
                    // overlapping the vent, so a block clears as soon as its cause is gone.
                    isBlocked = false;
                    if (isPluggedIndex >= 0 || !active)
                    {
                        isBlocked = true;
                    }

                    if (!isBlocked)
                    {
                        for (int a = 0; a < level.enemyList.Values.Count; a++)
                        {
                            if (this.enemList.Values[a] is TextureSprite)
                            {
                                TextureSprite temp = this.enemList.Values[a] as TextureSprite;
                                if (temp.collisionRect.Intersects(parent.collisionRect))
                                {
                                    // Only an enemy with this nest texture that overlaps the
                                    // vent's collision area blocks the wind.
                                    if (temp.Texture == "levels\\level2\\nest-behind")
                                    {
                                        isBlocked = true;
                                    }
                                }
                            }
                        }
                    }

                    //CHECK RAINCLOUD
                    if (!isBlocked)
                    {
                        foreach (var n in level.npcList.Values)
                        {
                            // NPCs in the area that aren't plugs get a Raincloud target. Checking
                            // targetPos first stops clouds already heading to this point from
                            // being retargeted every frame.
                            if (n.collisionRect.Intersects(this.self.definedRectangles[0]) && !plugList.Contains(n))
                            {
                                var raincloudAnim = n.GetAnimator<Raincloud>();
                                if (raincloudAnim != null && raincloudAnim.targetPos != targetWindPos) {
                                    raincloudAnim.accel = new Vector2(0.1f, 0.1f);
                                    raincloudAnim.deaccel = new Vector2(0.025f, 0.025f);
                                    raincloudAnim.SetTargetPos(this, targetWindPos);
                                }
                            }
                        }
                    }
                    //END RAINCLOUD

                    Vector2 parentPos = parent.Position.AsVector2();
                    if (!isBlocked) {
                        //Rotate the Source around the parent.
                        Vector2 sourceVector = Geometry.ToVector(8, Geometry.Rad(angle) + Geometry.Rad(270));
                        this.wind.SetPosition(parentPos + sourceVector);

                        // The wind fades in by 0.01 per frame up to 0.5, which takes about 50
                        // frames from fully hidden.
                        if (this.wind.Alpha < 0.5f)
                            this.wind.Alpha += 0.01f;

                        if (!SpawnDeactivated && maxCloudsToSpawn != 0) {
                            // In unlimited mode the cooldown counts down and spawns a cloud each
                            // time it reaches 0, without waiting for earlier clouds to go.
                            if (maxCloudsToSpawn == -1) {
                                spawnCooldown--;
                                if (spawnCooldown <= 0) {
                                    SpawnCloud();
                                    spawnCooldown = spawnCooldownMax;
                                }
                            }
                            else {
                                // In single-cloud mode the countdown stops at 0 after a spawn and
                                // restarts only once that cloud is marked for deletion. With the
                                // default 300, a cloud appears 300 updates after the vent starts
                                // blowing and again 300 updates after the last one disappears.
                                if (currentCloud != null && currentCloud.self.ShouldDelete()) {
                                    spawnCooldown = spawnCooldownMax;
                                    currentCloud = null;
                                }
                                if (spawnCooldown > 0) {
                                    spawnCooldown--;
                                    if (spawnCooldown <= 0) {
                                        SpawnCloud();
                                    }
                                }
                            }
                        }
                    }
                    else {
                        // Blocking hides the wind at once rather than fading it out.
                        wind.Alpha = 0;
                        if (isPluggedIndex >= 0) {
                            plugList[isPluggedIndex].angle = parent.angle;
                            plugList[isPluggedIndex].zOrder =
                                parent.zOrder + 1;

                            // The seated plug is pinned to the vent centre with the vent's angle
                            // every frame, so it stays in place while its gravity is off.
                            Vector2 plugVector = parentPos;
                            plugList[isPluggedIndex].SetPosition(plugVector);

                            var plug = plugList[isPluggedIndex];
                            var plugItemAnim = plug.GetAnimator<PickUpItem>();
                            // Picking the plug up releases it by resetting its angle, turning
                            // gravity back on and returning it to animation 0. Clearing the index
                            // lets CheckPlugs catch it again.
                            if (plugItemAnim != null && plugItemAnim.IsPickedUp) {
                                plugItemAnim.self.angle = 0;

                                var gfade = plug.GetAnimator<Gravity>();
                                if (gfade != null) {
                                    gfade.active = true;
                                }

                                var textureSpriteAnimator = plug.GetAnimator<TextureSpriteAnimator>();
                                if (textureSpriteAnimator != null)
                                    textureSpriteAnimator.setAnimation(0, true, 0);
                                isPluggedIndex = -1;
                            }
                        }
                    }

                    Rectangle dRect = self.definedRectangles[0];
                    // A particle is created only when the delay is 0; otherwise the delay counts
                    // down, whether or not the vent is blocked. With the 20 set in
                    // CreateWindParticle, particles appear at most once every 21 updates.
                    if (!isBlocked && windDelay == 0 && !SpawnDeactivated) {
                        Rectangle viewRect = this.camera.GetViewRect();
                        if (viewRect.Intersects(dRect)) {
                            this.CreateWindParticle(viewRect);
                        }
                    }
                    else if (windDelay > 0) {
                        windDelay--;
                    }
                }
            }
        }

        private void CreateWindParticle(Rectangle camRect)
        {
            // Each particle moves at speed 2 along the wind axis, scaled by spdMod. It starts at a
            // random point across the overlap of the blown area and the camera view, and its other
            // coordinate stays at the vent centre. For angle 0, with the area spanning Y 100 to
            // 400 and the view spanning Y 250 to 600, y is 250 plus Randomize(150).
            float xSpeed = 0f;
            float ySpeed = 0f;

            Rectangle dRect = this.self.definedRectangles[0];
            int x = self.X;
            int y = self.Y;
            switch (this.angle)
            {
                case 0:
                    ySpeed = -2f;
                    int minYPos = Math.Max(dRect.Y, camRect.Y);
                    int maxYPos = Math.Min(dRect.Bottom, camRect.Bottom);
                    int yDiff = maxYPos - minYPos;
                    y = minYPos + Utility.Randomize(yDiff);
                    break;
                case 90:
                    xSpeed = 2f;
                    int minXPos = Math.Max(dRect.X, camRect.X);
                    int maxXPos = Math.Min(dRect.Right, camRect.Right);
                    int xDiff = maxXPos - minXPos;
                    x = minXPos + Utility.Randomize(xDiff);
                    break;
                case 180:
                    ySpeed = 2f;
                    int minYPos2 = Math.Max(dRect.Y, camRect.Y);
                    int maxYPos2 = Math.Min(dRect.Bottom, camRect.Bottom);
                    int yDiff2 = maxYPos2 - minYPos2;
                    y = minYPos2 + Utility.Randomize(yDiff2);
                    break;
                case 270:
                    xSpeed = -2f;
                    int minXPos2 = Math.Max(dRect.X, camRect.X);
                    int maxXPos2 = Math.Min(dRect.Right, camRect.Right);
                    int xDiff2 = maxXPos2 - minXPos2;
                    x = minXPos2 + Utility.Randomize(xDiff2);
                    break;
            }

            // The spin is 1 plus a random amount, with its sign flipped when Randomize(2) returns
            // 0.
            float spinSpeed = 1f + Utility.Randomize(2f);
            if (Utility.Randomize(2) == 0)
                spinSpeed = -spinSpeed;

            float spdMod = (Utility.Randomize(0.5f) + 0.5f);
            // The random generator gives 0, 1 or 2 as the particle index, and power minus 48 is
            // passed along with it.
            TextureSprite newLeaf = this.windParticles.CreateNewParticle(x, y, _spriteHandler.RandomGenerator.Next(3), xSpeed * spdMod, ySpeed * spdMod, power - (48), Geometry.Rad(spinSpeed));
            newLeaf.zOrder = int.MinValue;
            // Setting the delay here is what spaces particles out, because Update only creates a
            // new one once the delay has counted back to 0.
            windDelay = 20;
        }

        public void SpawnCloud()
        {
            // The new cloud starts 32 pixels from the vent along the wind sprite's direction,
            // anchored at its bottom. Horizontal vents drop it 27 more pixels and copy that
            // position into the Raincloud through SetPos.
            var cloudSprite = TextureSprite.CreateSprite(level, "raincloud", 95, 54, this.self.X, this.self.Y, level.spriteLayer, true);
            var xy = Geometry.ToVector(32f, Utility.ToRadians(angle) + Utility.ToRadians(270));
            cloudSprite.SetPosition(this.self.Position.AsVector2() + xy);
            cloudSprite.setOriginBottom();

            currentCloud = new Raincloud(this.level, cloudSprite);
            currentCloud.LoadAdditionalContent();
            if (angle == 90 || angle == 270) {
                cloudSprite.Y += 27;
                currentCloud.SetPos(cloudSprite.Position.AsVector2());
            }
            currentCloud.SetTargetPos(this, targetWindPos);
            cloudSprite.AddAnimator(currentCloud);

            cloudSprite.Alpha = 0f;
            cloudSprite.AddAnimator(new FadeIn(level, cloudSprite, 0.01f, 1f));

            // Appending the unique id keeps each spawned cloud's spriteID distinct. Joining the
            // NPC list is what lets the raincloud loop in Update steer the cloud.
            cloudSprite.spriteID = this.self.spriteID + "Cloud" + GameInfo.UniqueSpriteId;
            level.AddToNpcList(cloudSprite);
            level.AddToObstacleList(cloudSprite);
        }

        private void CheckPlugs(TextureSprite parent)
        {
            // Nothing is caught while a plug is already seated or while the vent is unpluggable.
            if (isPluggedIndex < 0 && !unpluggable)
            {
                // The test box is narrowed to a 24 pixel band centred on the vent. For angles 0
                // and 180 it spans 12 above and below the vent's Y; otherwise it spans 12 either
                // side of its X.
                Rectangle collisionRect = parent.collisionRect;
                if (angle == 180 || angle == 0)
                {
                    collisionRect.Y = parent.Y - 12;
                    collisionRect.Height = 24;
                }
                else
                {
                    collisionRect.X = parent.X - 12;
                    collisionRect.Width = 24;
                }

                for (int a = 0; a < this.plugList.Count; a++)
                {
                    Sprite plug = this.plugList[a];
                    // Only the first overlapping plug is handled. A plug that is still being held
                    // ends the scan without seating, and overlapping items without a PickUpItem
                    // are passed over.
                    if (collisionRect.Intersects(plug.collisionRect))
                    {
                        var itemAnimator = plug.GetAnimator<PickUpItem>();
                        if (itemAnimator != null)
                        {
                            if (itemAnimator.IsPickedUp)
                            {
                                break;
                            }
                            // Seating the plug cancels any throw, turns its gravity off and shows
                            // animation 1.
                            itemAnimator.ResetThrow();
                            var gravity = plug.GetAnimator<Gravity>();
                            isBlocked = true;
                            isPluggedIndex = a;

                            if (gravity != null)
                            {
                                gravity.active = false;
                            }

                            var spriteAnimator = plug.GetAnimator<TextureSpriteAnimator>();
                            if (spriteAnimator == null)
                            {
                                break;
                            }
                            spriteAnimator.setAnimation(1, true, 0);
                            break;
                        }
                    }
                }
            }
        }

        private void CheckForBlockade(TextureSprite parent)
        {
            // This restores the wind renderer to the 50 by 92 size given to the wind sprite in the
            // constructor.
            this.windEffectRenderer.Width = 50;
            this.windEffectRenderer.Height = 92;

            for(int a = 0; a < this.obstacleList.Count; a++)
            {
                Rectangle rect = parent.collisionRect;
                Sprite colSprite = this.obstacleList.Values[a];
                Rectangle colRect = colSprite.collisionRect;
            }
        }
    }
}
