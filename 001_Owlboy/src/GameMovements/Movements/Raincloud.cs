/*
 * Moves a platform cloud toward positions handed over by wind holes. While the hero or an NPC with
 * active gravity stands on it, it rains onto the ground below and fills cloud-water and
 * container-water sprites in the rain's path. The constructor builds the rain and splash sprites
 * and a gravity animator. LoadAdditionalContent must run before Update, because it builds the
 * ignore and water lists from npcList. Each Update drops a wind hole the cloud has left, moves the
 * cloud, eases its height, then either hides the rain or measures the fall, grows the rain column
 * and feeds water basins.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    /// <summary>
    ///  Slaps some clouds in place and makes it rain. 
    /// </summary>
    public class Raincloud : SpriteAnimator {
        Gravity grav;
        Sprite hero;

        /// <summary>
        /// Height the cloud eases toward by one pixel per frame: 54 when nothing stands on it, 44
        /// while something does.
        /// </summary>
        int targetTextureHeight = 0;
        /// <summary>
        /// Length of the rain column in pixels, grown each engaged frame toward maxRainHeight.
        /// </summary>
        int currentRainHeight;
        /// <summary>
        /// Distance from the cloud centre down to the first solid pixel, recomputed each engaged
        /// frame and shortened by water basins in the path.
        /// </summary>
        int maxRainHeight;

        TextureSprite sprRain;
        TextureSprite sprSplash;

        SortedList<string, Sprite> npcList;

        /// <summary>
        /// Delay between cloud-water height increments. It is set to 4 after each increment and
        /// counted down once per basin check.
        /// </summary>
        int fillWatertimer;

        /// <summary>
        /// Container rectangles whose tiles do not stop the rain probe, filled in
        /// LoadAdditionalContent.
        /// </summary>
        List<Rectangle> ignoreCollisionList;
        List<CloudWaterMovement> cloudWaterSprites;
        List<ContainerWaterMovement> containerWaterSprites;

        /// <summary>
        /// Keyed by the wind hole's sprite ID, so re-entering a hole the cloud is still inside does
        /// not retarget it.
        /// </summary>
        Dictionary<string, WindHoleMovement> windHolesCurrentlyInside;

        /// <summary>
        /// Frames left before an idle cloud zooms out. It stays at 120 while the cloud moves toward
        /// a target.
        /// </summary>
        int fadeOutTime;

        /// <summary>
        /// Float position the movement works on; it is written to the sprite each frame.
        /// </summary>
        public Vector2 pos;
        /// <summary>
        /// Either component at -1 means no target on that axis.
        /// </summary>
        public Vector2 targetPos;
        /// <summary>
        /// A component equal to targetPos marks that axis as reached, which stops acceleration and
        /// starts the idle countdown.
        /// </summary>
        public Vector2 oldTargetPos;
        public Vector2 velocity;
        public Vector2 accel;
        public Vector2 deaccel;

        public bool blowingInTheWind;

        /// <summary>
        /// Frames to wait before terrain overlap can burst the cloud.
        /// </summary>
        int checkCollisionTimer;

        public Raincloud(Level level, TextureSprite self) : base(level, self) {
            checkCollisionTimer = 15;

            AnimationCreator.CreateRaincloudAnims(_spriteHandler, self);

            // Widens the solid part to 80 pixels, centred on the sprite.
            self.ObstacleCollisionList[0].X = -40;
            self.ObstacleCollisionList[0].Width = 80;
            self.IsPlatform = true;

            npcList = level.npcList;

            var col = self.ObstacleCollisionList[0];
            // The collision box reaches 5 pixels above the obstacle so a body resting on top still
            // overlaps it.
            self.SetCollisionDefinition(col.X, col.Y - 5, 80, col.Height + 5);

            hero = level.hero;

            active = true;

            targetTextureHeight = self.DestinationRect.Height;
            
            // Custom textures are registered before the sprites that use them are created.
            _spriteHandler.AddCustomTexture(@"Misc\rainCloudWater_32x64");
            _spriteHandler.AddCustomTexture("raincloud-splash");
            sprRain = TextureSprite.CreateSprite(level, @"Misc\rainCloudWater_32x64", 32, 64, self.X, self.CenterY, self.Layer, true);
            // Repeat lets the 64-pixel rain texture tile down a column taller than itself.
            sprRain.TexRenderer.Repeat = true;

            sprRain.origin = new Vector2(16, 8);
            sprRain.Alpha = 0.7f;

            sprRain.Visible = false;
            self.addLinkedSprite(sprRain);

            fillWatertimer = 0;

            grav = MovementCreator.CreateGravityMovement(self, level);
            grav.ConvergeToZero = true;
            grav.ActiveOffScreen = false;
            self.AddAnimator(grav);

            sprSplash = TextureSprite.CreateSprite(level, "raincloud-splash", 84, 37, self.X, self.Y, self.Layer, true);
            sprSplash.setOriginBottom();
            sprSplash.CreateAnimations(level, 2, true);
            sprSplash.DefineAnimation(3, -1, 0, 0.15f, -1);
            sprSplash.DefineAnimation(1, -1, 0, 0.15f, -1);
            sprSplash.Visible = false;

            pos = new Vector2(self.X, self.Y);
            targetPos = new Vector2(-1, -1);
            accel = new Vector2(1f, 1f);
            deaccel = new Vector2(1f, 1f);

            // Rain is drawn lowest, then the splash, then the cloud.
            sprRain.zOrder = Int32.MinValue;
            sprSplash.zOrder = Int32.MinValue + 10;
            self.zOrder = Int32.MinValue + 20;

            windHolesCurrentlyInside = new Dictionary<string, WindHoleMovement>();
        }

        public void SetPos(Vector2 pos) {
            this.pos = pos;
        }

        public bool PersistsWhenIdle {
            get;
            set;
        }

        public override void LoadAdditionalContent() {
            //Adds water containers to the ignore collision list. 
            this.ignoreCollisionList = new List<Rectangle>();
            for (int i = 0; i < npcList.Values.Count; i++) {
                Sprite s = npcList.Values[i];
                // Names shorter than the prefix are skipped so Substring cannot run past the
                // string.
                if (s.spriteID.Length < "containerwater".Length) {
                    continue;
                }
                // This match ignores case; the two later loops compare case-sensitively.
                if (s.spriteID.Substring(0, "containerwater".Length).ToLowerInvariant() != "containerwater") {
                    continue;
                }
                foreach (SpriteAnimator animator in s.SpriteAnimators) {
                    var sprWatercontainer = animator as ContainerWaterMovement;

                    if (sprWatercontainer != null) {
                        // Only the first container animator on each sprite contributes a
                        // rectangle.
                        this.ignoreCollisionList.Add(sprWatercontainer.IgnoreCollisionRect);
                        break;
                    }
                }
            }

            this.cloudWaterSprites = new List<CloudWaterMovement>();
            for (int i = 0; i < npcList.Values.Count; i++) {
                Sprite s = npcList.Values[i];
                if (s.spriteID.Length < "cloudwater".Length) {
                    continue;
                }
                if (s.spriteID.Substring(0, "cloudwater".Length) != "cloudwater") {
                    continue;
                }
                cloudWaterSprites.Add(s.GetAnimator<CloudWaterMovement>());
            }

            this.containerWaterSprites = new List<ContainerWaterMovement>();
            for (int i = 0; i < npcList.Values.Count; i++) {
                Sprite s = npcList.Values[i];
                if (s.spriteID.Length < "containerwater".Length) {
                    continue;
                }
                if (s.spriteID.Substring(0, "containerwater".Length) != "containerwater") {
                    continue;
                }
                containerWaterSprites.Add(s.GetAnimator<ContainerWaterMovement>());
            }

            base.LoadAdditionalContent();
        }
        bool IsPixelIgnored(int x, int y) {
            foreach (var col in this.ignoreCollisionList) {
                // Edges count as inside, including Right and Bottom.
                if (x >= col.Left && x <= col.Right && y >= col.Top && y <= col.Bottom) {
                    return true;
                }
            }
            return false;
        }

        public void SetTargetPos(WindHoleMovement windHole, Vector2 targetPos) {
            // Only the first call for each wind hole sets a target. Resetting oldTargetPos to -1
            // marks both axes as unreached so MoveCloud starts accelerating.
            if (!windHolesCurrentlyInside.ContainsKey(windHole.self.spriteID)) {
                windHolesCurrentlyInside.Add(windHole.self.spriteID, windHole);
                this.targetPos = targetPos;
                oldTargetPos = new Vector2(-1, -1);
            }
        }



        bool CheckForOverlappingObject() {
            bool isSomethingStandingOn = false;
            Rectangle checkCol = self.collisionRect;
            // Grows the box 3 pixels up and down so a hero resting exactly on top still
            // intersects.
            checkCol.Inflate(0, 3);

            // The hero counts only when its bottom is above the box bottom and its gravity reports
            // collision flag 3.
            if (hero.collisionRect.Intersects(checkCol) && hero.collisionRect.Bottom < checkCol.Bottom) {
                var heroGrav = level.heroMove.gravity;
                if (heroGrav.active && heroGrav.collision[3]) {
                    isSomethingStandingOn = true;
                }

            }
            if (!isSomethingStandingOn) {
                //check the sprites
                foreach (Sprite s in npcList.Values) {
                    if (s == self) {
                        continue;
                    };
                    // Any other NPC overlapping from above with an active Gravity animator also
                    // counts as standing on the cloud.
                    if (s.collisionRect.Intersects(self.collisionRect) && s.collisionRect.Bottom < self.collisionRect.Bottom) {
                        var objGrav = s.GetAnimator<Gravity>();

                        if (objGrav != null && objGrav.active) {
                            isSomethingStandingOn = true;
                            break;
                        };
                    }
                }
            }

            return isSomethingStandingOn;
        }

        private void ResizeCloud() {
            // Height moves by one pixel per frame, so going from 54 to 44 takes 10 frames.
            if (targetTextureHeight> self.DestinationRect.Height) {
                self.AddDestinationRectHeight(1);
            } else if (targetTextureHeight < self.DestinationRect.Height) {
                self.AddDestinationRectHeight(-1);
            }
        }

        private void CheckForWaterBasins() {
            // One-pixel-wide probe under the rain's top, reaching 20 pixels past the current rain
            // length.
            Rectangle test = new Rectangle(sprRain.X, sprRain.Y, 1, currentRainHeight + 20);

            foreach (CloudWaterMovement cloudWater in this.cloudWaterSprites) {
                if (cloudWater.collisionRect.Intersects(test)) {
                    // Distance from the cloud centre to the basin's top. A nearer basin shortens
                    // the rain.
                    int dist = cloudWater.self.Y - self.CenterY;
                    if (dist < maxRainHeight) {
                        maxRainHeight = dist;
                    }
                    // Only the nearest basin fills, and the +4 followed by the decrement below
                    // gives one increment every 4 frames.
                    if (fillWatertimer == 0 && maxRainHeight == dist) {
                        cloudWater.height++;
                        fillWatertimer += 4;
                    }
                }
            }


            foreach (ContainerWaterMovement containerWater in this.containerWaterSprites) {
                if (containerWater.CollisionRect.Intersects(test)) {
                    // Distance to the container's water surface, its Y minus its current height.
                    int dist = containerWater.self.Y - containerWater.Height - self.CenterY;
                    if (dist < maxRainHeight) {
                        // The rain is set to reach 16 pixels past that surface. A matching
                        // container grows every frame, with no timer.
                        maxRainHeight = dist+16;
                    }
                    if (maxRainHeight == dist+16) {
                        containerWater.Height++;
                    }
                }
            }

            if (fillWatertimer>0) {
                fillWatertimer--;
            }
        }


        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) {
                return;
            }

            // At most one hole is removed per frame. The break is needed because removing from a
            // dictionary while enumerating it throws.
            foreach (WindHoleMovement windHole in windHolesCurrentlyInside.Values) {
                if (!self.collisionRect.Intersects(windHole.self.collisionRect)) {
                    windHolesCurrentlyInside.Remove(windHole.self.spriteID);
                    break;
                }
            }

            MoveCloud();


            ResizeCloud();

            bool engaged = CheckForOverlappingObject();

            if (!engaged) {
                // Resting state: taller cloud, hidden rain and splash, and rain length reset so
                // the next engagement grows from zero.
                targetTextureHeight = 54; //default size
                sprRain.Visible = false;
                sprSplash.Visible = false;
                currentRainHeight = 0;
                return;
            } else {
                // A cloud already marked for deletion does not rain.
                if (self.ShouldDelete()) {
                    return;

                }

                targetTextureHeight = 44;
                sprRain.Visible = true;
                sprSplash.Visible = true;
            }



            maxRainHeight = 0;
            // Probes down in 8-pixel steps for up to 320 pixels. On a non-ignored solid tile it
            // backs up one pixel at a time to the first free pixel. A tile top at 100 is hit at
            // 104 and backed to 99. With no hit, the limit stays 320.
            while (maxRainHeight < (40 * 8)) {
                maxRainHeight += 8;
                if (level.col.IsObstacleOrPlatformTile(self.X, self.CenterY + maxRainHeight, grav, 0) && !IsPixelIgnored(self.X, self.CenterY + maxRainHeight)) {
                    while (level.col.IsObstacleOrPlatformTile(self.X, self.CenterY + maxRainHeight, grav, 0)) {
                        maxRainHeight--;
                    }
                    break;
                }
            }
            // The +2 after the step makes the column grow 8 pixels per frame: 0, 8, 16 and so on.
            // Once it passes maxRainHeight, UpdateRainSprite pins it back.
            currentRainHeight = Utility.StepTowards(currentRainHeight, 6, maxRainHeight);
            currentRainHeight = Utility.Clamp(currentRainHeight, 0, maxRainHeight) + 2;

            CheckForMolts();
            CheckForWaterBasins();
            UpdateRainSprite();
        }

        private void CheckForMolts() {

        }

        private void UpdateRainSprite() {
            if (currentRainHeight < maxRainHeight) {
                // While the column is still growing, the splash plays animation 1. Once it reaches
                // the ground, animation 0 plays and the length is pinned.
                sprSplash.Animator.setAnimation(1, false);
                sprSplash.Y += 8;
            } else {
                sprSplash.Animator.setAnimation(0, false);
                currentRainHeight = maxRainHeight;
            }

            sprRain.X = self.X;
            sprRain.Y = self.CenterY;
            sprRain.SetDestinationRectHeight(currentRainHeight);
            sprRain.TexRenderer.SetSourceRectHeight(currentRainHeight);

            // Scrolls the tiled texture up 2 pixels per frame and wraps at -64, its height, so the
            // rain loops every 32 frames.
            sprRain.TexRenderer.AddSourceRectY(-2);
            if (sprRain.TexRenderer.SourceRect.Y <= -64) {
                sprRain.TexRenderer.SetSourceRectY(0);
            }

            sprSplash.X = self.X;
            // The splash sits 5 pixels above the bottom of the rain column.
            sprSplash.Y = sprRain.DestinationRect.Bottom - 5;
        }

        private void MoveCloud() {
            // Accelerates toward an unreached X target and refreshes the 120-frame countdown, so a
            // moving cloud never fades.
            if (targetPos.X != -1 && targetPos.X != oldTargetPos.X) {
                if (pos.X < targetPos.X) {
                    velocity.X += accel.X;
                }

                if (pos.X > targetPos.X) {
                    velocity.X -= accel.X;
                }

                fadeOutTime = 120;
            } else {
                // The idle countdown starts only after a target has been reached. At zero the
                // cloud zooms out and stops being solid or a platform.
                if (!PersistsWhenIdle && fadeOutTime>0) {
                    fadeOutTime--;
                    if (fadeOutTime == 0) {
                        self.AddAnimator(new OldZoomOutAndDestroy(level, self, 0.01f));
                        self.ObstacleEnabled = false;
                        self.IsPlatform = false;
                    }
                }
                // With no target to chase, X speed decays toward zero by deaccel.X per frame.
                velocity.X = Utility.StepTowards(velocity.X, deaccel.X, 0);
            }

            if (targetPos.Y != -1 && targetPos.Y != oldTargetPos.Y) {
                if (pos.Y < targetPos.Y) {
                    velocity.Y += accel.Y;
                }

                if (pos.Y > targetPos.Y) {
                    velocity.Y -= accel.Y;
                }
                fadeOutTime = 120;
            } else {
                velocity.Y = Utility.StepTowards(velocity.Y, deaccel.Y, 0);
            }


            // Speed is capped at 1 pixel per frame per axis. With accel at 1, full speed is
            // reached on the first frame.
            velocity.X = Utility.Clamp(velocity.X, -1, 1);
            velocity.Y = Utility.Clamp(velocity.Y, -1, 1);

            //Check if we are within a range
            float dist = pos.X-targetPos.X;
            // Within 2 pixels the axis snaps onto the target, stops, and is marked reached.
            if (Utility.Abs(dist) < 2) {
                oldTargetPos.X = targetPos.X;
                pos.X = targetPos.X;
                velocity.X = 0;
            }
            dist = pos.Y-targetPos.Y;
            if (Utility.Abs(dist) < 2) {
                oldTargetPos.Y = targetPos.Y;
                pos.Y = targetPos.Y;
                velocity.Y = 0;
            }

            pos += velocity;
            self.SetPosition(pos);

            // After the grace frames, overlapping terrain bursts the cloud into 10 wind-cloud
            // particles and destroys the cloud, rain and splash.
            if (checkCollisionTimer <= 0) {
                if (grav.CheckAll(self)) {
                    for (int i = 0; i < 10; i++) {
                        var p = TextureSprite.CreateSprite(level, @"Levels\Level2\wind-clouds", 32, 32, self.CenterX,self.CenterY, self.Layer, true);

                        var angle = Utility.ToRadians(Utility.Randomize(360));
                        Vector2 outvec = default(Vector2);    
                        // Each particle is placed 8 to 16 pixels out at a random angle. It drifts
                        // sideways at an eighth of that offset and fades away.
                        Geometry.MoveInDirection(ref outvec, 8 + Utility.Randomize(8), angle);    
                        p.angle = angle;
                        p.SetPosition(Utility.AsVector2(p.Position) + outvec);

                        var par = new ParticleMovement(level, p, false, outvec.X / 8, 0,1 - Utility.Randomize(2f), -0.01f);
                        par.frictionX = 0.02f;
                        p.AddAnimator(par);

                        p.AddAnimator(new FadeOutAndDestroy(level, p, 0.015f));

                    }
                    self.destroy();
                    sprRain.destroy();
                    sprSplash.destroy();
                }
            }
            else {
                checkCollisionTimer--;
            }
        }
    }
}
