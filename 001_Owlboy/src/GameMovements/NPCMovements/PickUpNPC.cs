/*
 * Lets the hero carry, drop and throw an NPC. PerformPickup fits the NPC and hero together, turns
 * off the NPC's own gravity and registers it as the carried gunner. While it is carried, Update
 * pins it to the hero plus the carry offsets, reads aiming input and copies the hero's vertical
 * force. A drop, requested through dropNow, Throw or Launch, runs DropGunner to restore origin,
 * collision and gravity, and a directional drop also sets velocityX and force from the aim. Once
 * loose, Update slides the NPC by velocityX with friction and wall checks, and being blocked above
 * and below teleports it away.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.NPCMovements
{
    public class PickUpNPC : SpriteAnimator, IGravityCrushable
    {
        public bool dropWithDirection = false;
        public bool performPickup = false;
        public bool isPickedUp = false;
        public float aimAngle = 0.0f;
        /// <summary>
        /// Horizontal speed in pixels per update; Update applies friction to it and moves by whole
        /// pixels.
        /// </summary>
        public float velocityX = 0.0f;
        /// <summary>
        /// Fraction of a pixel carried between updates, so slow speeds still move.
        /// </summary>
        protected float cumulativeX = 0.0f;
        public bool isBeingThrown = false;

        protected Sprite hero;
        protected PlatformMovement playerMovement;
        protected CameraMovement camera;
        protected TextureSpriteAnimator anims;
        /// <summary>
        /// False after each pickup; the next DropGunner saves the position to gunnerData once and
        /// sets it true again.
        /// </summary>
        protected bool positionUpdated = true;
        protected bool dropNow = false;
        /// <summary>
        /// Set to 30 on every drop and counted down in Update.
        /// </summary>
        protected int pickUpDelay = 0;
        protected string teleportEvent;
        protected GameEventHandler gameEvents;
        protected Dictionary<string, EventQueue> availableEvents;
        public int DropCooldown = 0;

        public Gravity Gravity { get; protected set; }
        /// <summary>
        /// Origins and collision box used when loose (Orig) and while carried (Pickup); they are
        /// swapped on pickup and restored on drop.
        /// </summary>
        public Vector2 OrigOrigin;
        public Vector2 PickupOrigin;
        public Rectangle OrigCollisionDefinition;
        protected int yOffsetOnPickup = 0;
        protected int carryOffsetX = 0;
        protected int carryOffsetY = 0;
        /// <summary>
        /// Last digital aim, reused when no direction is held.
        /// </summary>
        protected float lastAimAngle;
        protected bool aimHasBeenSet = false;
        /// <summary>
        /// Set by Throw or Launch and used instead of live aim on the next directional drop while
        /// aimHasBeenSet is true.
        /// </summary>
        protected float throwVelocity = 0.0f;
        protected float throwAngle = 0.0f;

        protected string hintEvent;
        public List<TextureSprite> GunnerParts;

        /// <summary>
        /// Aim origin for mouse and right-stick aiming while carried.
        /// </summary>
        protected Vector2 actionPoint;

        public void SetActionPoint(Vector2 newActionPoint)
        {
            actionPoint = newActionPoint;
        }

        /// <summary>
        /// While false, DropNow and the carried branch of Update ignore drop requests.
        /// </summary>
        public bool CanThrow = true;

        public PickUpNPC(Level level, TextureSprite self, Gravity grav, TextureSpriteAnimator animations, string teleportEvent, int yOffsetOnPickup, int carryOffsetY, int carryOffsetX = 0) : base(level, self)
        {
            hero = level.hero;
            active = true;
            playerMovement = level.heroMove;
            Gravity = grav;
            Gravity.FloatingPointPrecision = true;
            isPickedUp = false;
            anims = animations;
            movementType = "PickUpNPC";
            positionUpdated = true;
            dropNow = false;
            this.camera = level.cam;
            this.carryOffsetX = carryOffsetX;
            this.carryOffsetY = carryOffsetY;
            this.yOffsetOnPickup = yOffsetOnPickup;
            this.gameEvents = level.gameEvents;
            this.availableEvents = level.availableEvents;
            // Registered so crushers can call CrushFromAbove.
            level.gravityCrushableSprites.Add(this);
        }

        public void CrushFromAbove(Gravity source)
        {
            // Overlap between the crusher's bottom detector and this sprite's top; pushed down in
            // steps of at most 16 so each step can be checked for getting stuck.
            int pixelsShifted = source.detectorBottom.WithOffset(source.self.Pos).Bottom - Gravity.detectorTop.WithOffset(self.Pos).Top;
            while(pixelsShifted > 0)
            {
                int safeAmountToShift = Utility.Max(16, pixelsShifted);
                pixelsShifted -= safeAmountToShift;
                self.Y += safeAmountToShift;

                // A bottom hit after a shift means the sprite is pinned against what lies below,
                // so it is teleported away.
                if(Gravity.CheckBottom())
                {
                    level.callGunners.TeleportAway(self);
                }
            }
        }

        public string HintEvent
        {
            get
            {
                // Example: hintEvent "door" and spriteID 3 give HintEvents\door3.
                return "HintEvents\\" + hintEvent + self.spriteID;
            }
            set
            {
                hintEvent = value;
            }
        }

        /// <summary>
        /// GunnerParts is only created by AddGunnerPart, so at least one part must be added first.
        /// </summary>
        public void PlaceGunnerParts(int x, int y)
        {
            foreach(var part in GunnerParts)
            {
                part.X = x;
                part.Y = y;
            }
        }

        public void AddGunnerPart(TextureSprite sprPart)
        {
            if(GunnerParts == null)
            {
                GunnerParts = new List<TextureSprite>();
            }
            GunnerParts.Add(sprPart);
        }

        /// <summary>
        /// Only stores the throw and requests a drop; the next Update performs it, and the stored
        /// values are used only if dropWithDirection is set by then.
        /// </summary>
        public void Throw(float velocity, float angle)
        {
            throwAngle = angle;
            throwVelocity = velocity;
            aimHasBeenSet = true;
            dropNow = true;
        }

        /// <summary>
        /// Drops at once with thrownByHero false, so the hero's carrying state is left alone.
        /// </summary>
        public void Launch(float velocity, float angle)
        {
            throwAngle = angle;
            throwVelocity = velocity;
            aimHasBeenSet = true;
            dropNow = true;
            this.dropWithDirection = true;
            DropGunner(self, false);
        }

        public bool IsPickedUp { get { return isPickedUp; } }
        public float AimAngle { get { return aimAngle; } }

        public void DropNow()
        {
            if(CanThrow)
                dropNow = true;
        }

        public void doTeleportEvent()
        {
            // Queued only for a non-empty name that exists in availableEvents, and only when no
            // game event is running.
            if (teleportEvent != null && teleportEvent != "" && gameEvents.isEmpty() && availableEvents.ContainsKey(teleportEvent))
                level.availableEvents[teleportEvent].AddNextEvent(this, new EventFinishedArgs());
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Friction takes off 0.05 per update toward zero and snaps to zero within 0.1.
                // Example: 0.3 becomes 0.25, 0.2, 0.15, then about 0.1 and 0.
                if(velocityX != 0)
                {
                    if (velocityX > 0)
                        velocityX -= 0.05f;
                    else
                        velocityX += 0.05f;

                    if (Math.Abs(velocityX) <= 0.1f) velocityX = 0;

                    // While Input.P2active, any side collision stops the slide outright.
                    if (Input.P2active)
                    {
                        if (Gravity.collision[0] || Gravity.collision[2])
                            velocityX = 0;
                    }

                    // Whole pixels are moved one at a time with a wall check after each, and the
                    // fraction stays in cumulativeX. Example: 0.4 plus 0.75 gives 1.15, so one
                    // pixel moves right and 0.15 is kept.
                    cumulativeX += velocityX;

                    int moveX = (int)cumulativeX;

                    while(moveX > 0) 
                    {
                        moveX--;
                        self.X++;
                        // On a wall the pixel is undone and the rest of this update's move
                        // dropped; a thrown NPC also reports the side it hit through HitWall.
                        if (Gravity.CheckRight(self))
                        {
                            moveX = 0;
                            self.X--;

                            if (isBeingThrown)
                                HitWall(true);
                        }
                    }
                    while (moveX < 0)
                    {
                        moveX++;
                        self.X--;
                        if (Gravity.CheckLeft(self))
                        {
                            moveX = 0;
                            self.X++;
                            if (isBeingThrown)
                                HitWall(false);
                        }
                    }
                    cumulativeX -= (int)cumulativeX;
                }
                
                if (pickUpDelay > 0) pickUpDelay--;

                if (!isPickedUp)
                {
                    // A pickup requested through performPickup is consumed once, whether or not it
                    // succeeds.
                    if (performPickup)
                    {
                        performPickup = false;
                        PerformPickup(self);
                    }

                    // Blocked above and below at once means it is stuck, so it is teleported away.
                    if(Gravity.CheckBottom() && Gravity.CheckTop())
                    {
                        level.callGunners.TeleportAway(self);
                    }

                    if (dropNow)
                    {
                        Drop(self);
                    }

                }
                else
                {
                    // Drawn in front of the hero while carried.
                    parent.zOrder = hero.zOrder + 1;

                    if (!playerMovement.InputDisabled && !Input.P2active)
                    {
                        Input c = Input.State;
                        // Analog aim is the angle from actionPoint to the adjusted mouse position,
                        // used under mouse control or with the right stick past 0.25.
                        if (Input.mouseControl || c.RightThumbstick.Length() > 0.25f)
                        {
                            Vector2 startpoint = actionPoint;
                            float dirX = Input.adjustedMousePos.X - startpoint.X;
                            float dirY = Input.adjustedMousePos.Y - startpoint.Y;
                            aimAngle = (float)Math.Atan2(dirY, dirX);
                        }
                        else
                        {
                            // Digital aim is in screen space, where Y grows downward: 0 is right,
                            // 90 down, 180 left, 270 up, with diagonals in between; with nothing
                            // held the last digital aim is kept.
                            if (c.Left)
                            {
                                aimAngle = Geometry.Rad(180);
                                lastAimAngle = AimAngle;
                                if (c.Up)
                                {
                                    aimAngle = Geometry.Rad(225);
                                    lastAimAngle = AimAngle;
                                }
                                else if (c.Down)
                                {
                                    aimAngle = Geometry.Rad(135);
                                    lastAimAngle = AimAngle;
                                }
                            }
                            else if (c.Right)
                            {
                                aimAngle = Geometry.Rad(0);
                                lastAimAngle = AimAngle;
                                if (c.Up)
                                {
                                    aimAngle = -Geometry.Rad(45);
                                    lastAimAngle = AimAngle;
                                }
                                else if (c.Down)
                                {
                                    aimAngle = Geometry.Rad(45);
                                    lastAimAngle = AimAngle;
                                }
                            }
                            else if (c.Up)
                            {
                                aimAngle = Geometry.Rad(270);
                                lastAimAngle = AimAngle;
                            }
                            else if (c.Down)
                            {
                                aimAngle = Geometry.Rad(90);
                                lastAimAngle = AimAngle;
                            }
                            else
                            {
                                aimAngle = lastAimAngle;
                            }
                        }
                    }

                    // Pinned to the hero on each update, so the NPC's own gravity stays off until
                    // a drop.
                    self.X = hero.X + carryOffsetX;
                    self.Y = hero.Y + carryOffsetY;

                    // Hero collision flags 1 and 3 both set force a drop; flag 1 is the one Drop
                    // clears with CheckTop.
                    if (playerMovement.PlayerGravity.collision[1] && playerMovement.PlayerGravity.collision[3])
                    {
                        dropNow = true;
                    }

                    // The force is copied so the NPC leaves the hero's hands with the hero's
                    // vertical speed.
                    Gravity.force = playerMovement.PlayerGravity.force;


                    if (dropNow)
                    {
                        if (CanThrow)
                            Drop(self);
                    }
                }
            }
        }

        /// <summary>
        /// Hook for a thrown NPC hitting a wall; the base does nothing.
        /// </summary>
        protected virtual bool HitWall(bool right)
        {
            return false;
        }

        private bool Collided(Gravity grav, bool goingRight)
        {
            if (!goingRight) return grav.CheckLeft();
            else return grav.CheckRight();
        }

        public void Stop()
        {
            cumulativeX = 0;
            velocityX = 0;
        }

        /// <summary>
        /// After the drop, hero and NPC are each pushed down a pixel at a time while their top
        /// collision flag stays set, rechecking with CheckTop each step.
        /// </summary>
        public void Drop(TextureSprite self)
        {
            DropGunner(self);

            while (playerMovement.PlayerGravity.collision[1])
            {
                hero.Y++;
                level.col.CheckTop(hero, playerMovement.PlayerGravity);
            }

            while (Gravity.collision[1])
            {
                self.Y++;
                level.col.CheckTop(self, Gravity);
            }
        }
        public virtual void DropGunner(Sprite parent, bool thrownByHero = true)
        {
            Gravity.active = true;
            // Gravity is turned back on, with MaxHeight taken from the drop height plus the bottom
            // detector offset.
            Gravity.MaxHeight = parent.Y + (Gravity.detectorBottom.Y);
            self.angle = 0;
            self.offsetX = 0;
            self.offsetY = 0;
            // Y shifts by the origin difference so the sprite stays put when the origin is
            // restored. Example: OrigOrigin.Y 20 and origin 8 add 12 to Y.
            self.Y += (int)(OrigOrigin.Y - self.origin.Y);
            self.SetOrigin((int)OrigOrigin.X, (int)OrigOrigin.Y);
            parent.collisionDefinition.Y = OrigCollisionDefinition.Y;
            dropNow = false;

            // Only a hero throw clears the hero's carry state, animation and collision; Launch
            // skips this.
            if (thrownByHero)
            {
                playerMovement.PlayerGravity.force = 1;
                playerMovement.CarryingSprite = null;
                playerMovement.Gravity.IgnorePlatforms = false;

                if (!level.CutsceneIsPlaying && dropWithDirection && playerMovement.animator.AnimationPlaying != "fall")
                {
                    playerMovement.animator.setAnimation(60);
                }

                AudioManager.PlaySound("PickUpNPCThrownByHero", "miss");

                playerMovement.isCarrying = false;
                playerMovement.RestoreOriginalCollision();
            }

            Gravity.force = 0;
            isPickedUp = false;
            pickUpDelay = 30;

            Input input = Input.State;
            if (dropWithDirection)
            {
                dropWithDirection = false;
                isBeingThrown = true;

                // Without a stored throw, aim comes from the right stick (Y negated, since screen
                // Y grows downward) or from the mouse relative to the collision box centre, with
                // speed 6 across and 5 vertically.
                if (!aimHasBeenSet)
                {
                    if (Input.P2active)
                    {
                        aimAngle = (float)Math.Atan2(-1 * input.RightThumbstick.Y, input.RightThumbstick.X);
                    }
                    else
                    {
                        float dirX = Input.adjustedMousePos.X - (parent.collisionRect.X + parent.collisionRect.Width / 2);
                        float dirY = Input.adjustedMousePos.Y - (parent.collisionRect.Y + parent.collisionRect.Height / 2);
                        aimAngle = (float)Math.Atan2(dirY, dirX);
                    }

                    velocityX = 6 * (float)Math.Cos(aimAngle);
                    Gravity.force = 5 * (float)Math.Sin(aimAngle);
                }
                else
                {
                    aimHasBeenSet = false;
                    velocityX = (float)(throwVelocity * Math.Cos(throwAngle));
                    Gravity.force = (float)(throwVelocity * Math.Sin(throwAngle));
                }

                //limit force
                if (velocityX > 12.0f) velocityX = 12.0f;
                if (velocityX < -12.0f) velocityX = -12.0f;

                // Upward boost: the angular distance of the aim from straight down (PiOverTwo),
                // taken over a quarter turn and clamped to 0..1, scales a value from 0 to 3 that
                // is subtracted from force. Example: aiming right gives distance PiOverTwo and
                // ratio 1, so boost is 3 and force is 5·sin 0 − 3 = −3; aiming straight down gets
                // no boost.
                float distanceX = Geometry.AngleDistance(Rad.PiOverTwo, aimAngle);
                float range = (float)Rad.PiOverTwo;
                float initialOffset = 0f;
                float zeroTo1 = (distanceX - initialOffset) / (range - initialOffset);
                float clampedDist = Utility.Clamp(zeroTo1, 0, 1);

                float minBoost = 3f;
                float maxBoost = 0f;

                float linear = maxBoost + (minBoost - maxBoost) * clampedDist;

                Gravity.force -= linear;
            }

            // Runs once per pickup: copies the position into this sprite's saved gunnerData entry,
            // if there is one and the sprite is visible.
            if (!positionUpdated)
            {
                if (level.CurrentPlayerInfo.gunnerData.ContainsKey(parent.spriteID) && parent.Visible)
                {
                    positionUpdated = true;
                    GunnerData data = level.CurrentPlayerInfo.gunnerData[parent.spriteID];
                    data.x = parent.X;
                    data.y = parent.Y;
                    level.CurrentPlayerInfo.gunnerData[parent.spriteID] = data;
                }
            }
        }

        /// <summary>
        /// Takes the NPC out of play. A spider gunner lets go of its grapple, and origin, collision
        /// and gravity are reset. Effects play, and the sprite and its parts move to -1000,-1000.
        /// The hero stops carrying it if it was held, and a GunnerRespawner, if present, is asked
        /// to spawn it.
        /// </summary>
        public void TeleportOutGunner(Sprite parent)
        {
            var spidey = parent.TryGetAnimator<GunnerSpiderguyMovement>();
            if (spidey.HasValue)
            {
                GunnerSpiderguyMovement spideyMovement = spidey.Value;
                if (spideyMovement.IsGrapplingItem)
                {
                    spideyMovement.ReleaseGrapplingItem();
                }
            }

            Gravity.active = true;
            self.angle = 0;
            self.offsetX = 0;
            self.offsetY = 0;
            self.SetOrigin((int)OrigOrigin.X, (int)OrigOrigin.Y);
            parent.collisionDefinition.Y = OrigCollisionDefinition.Y;
            dropNow = false;

            AudioManager.PlaySound("PickUpNPCTeleportOutGunner", "sndTeleport2");

            level.callGunners.CreateTeleportEffect(parent.Center.X, parent.Center.Y);
            for (int i = 0; i < 10; i++)
            {
                level.effects.CreateDustEffect(parent.collisionRect.Center.X, parent.collisionRect.Center.Y, 32, level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
            }
            parent.X = -1000;
            parent.Y = -1000;

            var animationController = parent.GetAnimatorByType("GunnerMovement") as AnimationController;
            if (animationController != null)
            {
                animationController.MoveParts(-1000, -1000);
            }

            if (playerMovement.CarryingSprite == parent)
            {
                playerMovement.CarryingSprite = null;
                playerMovement.isCarrying = false;
                playerMovement.RestoreOriginalCollision();
            }

            Gravity.force = 0;
            isPickedUp = false;
            this.anims.setAnimation(0, false);

            var gunnerRespawner = level.TryGetAnimator<GunnerRespawner>("GunnerRespawner");
            if (gunnerRespawner.HasValue)
            {
                GunnerRespawner respawner = gunnerRespawner.Value;
                respawner.Spawn(this.self);
            }
        }

        /// <summary>
        /// Fits hero and NPC into carry position, or undoes everything and returns false. The NPC
        /// first slides toward the hero plus the carry offset; if a wall stops it, the hero slides
        /// toward it instead. The hero is then lifted out of anything below, and its bottom
        /// detector is lowered to yOffsetOnPickup, lifting the hero again on each hit. A blocked
        /// top or side at any point restores both positions.
        /// </summary>
        public virtual bool PerformPickup(TextureSprite p)
        {
            TextureSprite gunner = p;
            TextureSprite player = level.hero;

            // The location where we want gunner to be.
            int playerCarryX = player.X + carryOffsetX;
            int playerCarryY = player.Y + carryOffsetY;

            Gravity playerGravBottom = level.heroMove.PlayerGravity; // bottom is the bottom most gravity representation of the player (not the ground gravity)
            Gravity gunnerGravBottom = Gravity; // bottom is the bottom most gravity representation of the gunner (not the ground gravity)

            var oldGunnerPosition = gunner.Pos;
            var oldPlayerPosition = player.Pos;

            bool goingRight = playerCarryX > gunner.X;
            int step = goingRight ? 1 : -1;

            bool isGunnerCloseToPlayer = true;
            bool hasCollided = false;
            // Pixel steps with a wall check after each; on a hit the step is undone and the hero
            // moves instead, in the opposite direction.
            while (gunner.X != playerCarryX)
            {
                gunner.X += step;
                if (Collided(gunnerGravBottom, goingRight))
                {
                    gunner.X -= step;
                    isGunnerCloseToPlayer = false;
                    break;
                }
            }
            if (!isGunnerCloseToPlayer)
            {
                goingRight = !goingRight;
                step = goingRight ? 1 : -1;
                while (gunner.X - carryOffsetX != player.X)
                {
                    player.X += step;
                    if (Collided(playerGravBottom, goingRight))
                    {
                        player.X -= step;
                        hasCollided = true;
                        break;
                    }
                }
            }

            if (!hasCollided)
            {
                bool prevIgnorePlatform = playerGravBottom.IgnorePlatforms;

                // Platforms are ignored during the lift, and the previous setting is restored
                // afterwards.
                playerGravBottom.IgnorePlatforms = true;

                while (playerGravBottom.CheckBottom() && !hasCollided)
                {
                    if (!playerGravBottom.CheckTop()) player.Y--; else hasCollided = true;
                }

                // The bottom detector moves down one pixel per pass and the side detectors grow by
                // one, so the hero's collision reaches under the carried NPC; any new bottom hit
                // lifts the hero a pixel. These changes stay until RestoreOriginalCollision.
                while (playerGravBottom.detectorBottom.Y < yOffsetOnPickup && !hasCollided)
                {
                    playerGravBottom.detectorBottom = playerGravBottom.detectorBottom.WithOffset(0, 1);

                    // the height for left and right are the same, so no need to account for scaling for both
                    playerGravBottom.detectorLeft = playerGravBottom.detectorLeft.WithHeight(playerGravBottom.detectorLeft.Height + 1);
                    playerGravBottom.detectorRight = playerGravBottom.detectorRight.WithHeight(playerGravBottom.detectorRight.Height + 1);
                    if (playerGravBottom.CheckBottom()) if (!playerGravBottom.CheckTop()) player.Y--; else hasCollided = true;
                }

                playerGravBottom.IgnorePlatforms = prevIgnorePlatform;

                int minLeft = Utility.Max(playerGravBottom.detectorLeft.Left, gunnerGravBottom.detectorLeft.Left);
                int maxRight = Utility.Min(playerGravBottom.detectorRight.Right, gunnerGravBottom.detectorRight.Right);

                while (minLeft < playerGravBottom.detectorLeft.Left && !hasCollided)
                {
                    playerGravBottom.detectorBottom = playerGravBottom.detectorBottom.ExtendedLeft(1);
                    playerGravBottom.detectorTop = playerGravBottom.detectorTop.ExtendedLeft(1);
                    playerGravBottom.detectorLeft.X -= 1;
                    if (playerGravBottom.CheckLeft()) if (!playerGravBottom.CheckRight()) player.X++; else hasCollided = true;
                }
                while (maxRight > playerGravBottom.detectorRight.Right && !hasCollided)
                {
                    playerGravBottom.detectorBottom.Width += 1;
                    playerGravBottom.detectorTop.Width += 1;
                    playerGravBottom.detectorRight.X += 1;
                    if (playerGravBottom.CheckRight()) if (!playerGravBottom.CheckLeft()) player.X--; else hasCollided = true;
                }
            }

            // Failure leaves hero and NPC where they started and resets the hero's collision and
            // carry state.
            if (hasCollided)
            {
                player.SetPosition(oldPlayerPosition);
                gunner.SetPosition(oldGunnerPosition);
                level.heroMove.RestoreOriginalCollision();
                level.heroMove.isCarrying = false;
                return false;
            }

            isPickedUp = true;
            positionUpdated = false;
            // NPC gravity is switched off; Update positions the NPC from the hero instead.
            gunnerGravBottom.active = false;
            playerGravBottom.IgnorePlatforms = true;
            if (level.heroMove.attackAnimationActive) level.heroMove.animator.PlayAnimation("fly", false);
            level.sprGunner = p;
            level.heroMove.isCarrying = true;
            level.heroMove.CarryingSprite = p;
            // Requires an IGunner animator on the sprite, since First throws if there is none; the
            // animation controller falls back to the current one.
            level.CurrentGunnerMove = p.SpriteAnimators.OfType<IGunner>().First();
            level.CurrentGunnerMovement = p.TryGetAnimator<AnimationController>().OrElse(level.CurrentGunnerMovement);

            // Swapping to PickupOrigin shifts the collision box by the origin difference so it
            // keeps its place. Example: Y 4, OrigOrigin.Y 20 and PickupOrigin.Y 10 give 14.
            p.origin = PickupOrigin;

            p.collisionDefinition.Y = (int)(OrigCollisionDefinition.Y + (OrigOrigin.Y - PickupOrigin.Y));

            p.X = player.X + carryOffsetX;
            p.Y = player.Y + carryOffsetY;

            switch (anims.movementType)
            {
                case "MechanicMovement":
                    anims.setAnimation(2, true);
                    break;
                case "Alphonse":
                    anims.setAnimation(7, false);
                    anims.active = false;
                    break;
                default:
                    anims.active = false;
                    break;
            }

            // Setting pickupEffect false skips the sound and effect for one pickup, after which it
            // is true again; effects also wait until the level has run past 10 ticks.
            if (pickupEffect)
            {
                if (level.ticks > 10)
                {
                    AudioManager.PlaySound("PickUpNPCPerformPickup", "sndHit");
                    TextureSprite a = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\sprPickupEffect_67x26_strip7", player.X, player.Y - 32, 0.08f, level.spriteLayer);
                    a.zOrder = 100000000;
                    a.setOriginMiddle();
                }
            }
            else
                pickupEffect = true;

            return true;
        }
        public bool pickupEffect = true;
    }
}
