/*
 * A shop penguin built on the rolling penguin. Update first checks a status field: BehindCounter
 * rises slowly, HopToCounter lands at Y 320, and ShotOut flies in a straight line and skips the
 * rest of Update until ShotLand resets the status to Idle. After the base update, Update matches
 * an equipped hat and its overlay to the current animation frame, and shows the gun only in angry
 * animations. Its other methods spawn scene props (item, fish, extra penguins, Juane, fire) that
 * mostly play sound, camera and screen-flash effects.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.NPCMovements
{
    public class PenguinStore : PenguinRollFree
    {
        /// <summary>
        /// Set only by ShowItem, so DestroyItem needs ShowItem to have run first.
        /// </summary>
        ItemGainedMovement itemMove;
        PenguinHat hat;
        /// <summary>
        /// Hat offsets from the penguin, recomputed per animation frame. Frames missing from the
        /// table keep the previous values.
        /// </summary>
        int hatX;
        int hatY;
        TextureSprite sprHatOverlay;
        TextureSprite sprGun;
        TextureSprite sprFish;
        FishBowl fishMove;
        /// <summary>
        /// Number of CreateSpreadShot calls so far; it selects the size and pitch of each blast.
        /// </summary>
        int currentFire;

        /// <summary>
        /// Number of CreatePenguin calls; it drives the spawned penguins' IDs and the third one's
        /// landing height.
        /// </summary>
        int currentPenguin;

        /// <summary>
        /// Once set, Update destroys the penguin when it reaches X 250 or less.
        /// </summary>
        bool exitStore;

        PenguinStatus status;

        /// <summary>
        /// Only used while the status is ShotOut.
        /// </summary>
        Vector2 velocity;
        Vector2 pos;

        enum PenguinStatus
        {
            Idle,
            BehindCounter,
            HopToCounter,
            ShotOut
        }

        public PenguinStore(Level level, TextureSprite self) : base(level, self)
        {
            SetPos(self.X, self.Y);

            // A set BuccanaryLeft flag keeps this penguin hidden.
            if (level.Flags["BuccanaryLeft"] == 1)
            {
                self.Visible = false;
            }
        }

        public void ShowItem(string itemName)
        {
            // The pickup sits 4 right of and 74 above the penguin. ItemDefinitions supplies the
            // item's cell in the pickup sheet.
            var pickup = TextureSprite.CreateSprite(level, "sprItemPickups", 32, 32, self.X + 4, self.Y - 74, level.spriteLayer);
            pickup.setOriginMiddle();
            pickup.SetCollisionDefinition(-8, -8, 8, 8);
            int xOffset = level.ItemDefinitions[itemName].xOffset;
            int yOffset = level.ItemDefinitions[itemName].yOffset;
            pickup.SetSourceRect(xOffset, yOffset, 32, 32);

            itemMove = new ItemGainedMovement(level, pickup, self);

            pickup.AddAnimator(itemMove);
            // Created hidden and given to ItemGainedMovement with offsets (0, 16) from the penguin
            // before Show is called.
            pickup.Visible = false;

            itemMove.SetOffsetX(0);
            itemMove.SetOffsetY(16);
            itemMove.Show();
        }

        public void DestroyItem()
        {
            itemMove.Destroy();
        }

        public void ShootOut(int speed, int angle)
        {
            pos = self.Pos;
            // The angle arrives in degrees and is turned into radians for the velocity vector.
            velocity = GamedevUtility.Geometry.ToVector(speed, GamedevUtility.Geometry.Rad(angle));
            self.Animator.setAnimation("roll", false);
            status = PenguinStatus.ShotOut;
            // Gravity off, plus the early return in Update, keeps the flight straight at a
            // constant velocity.
            grav.active = false;

            AudioManager.PlaySound("PenguinShotOut", "crush");
            level.cam.SetWildShake(16, 0.5f, 3, null);

            var dust = level.effects.CreateLandingDust(self.CenterX, self.CenterY, self.Layer);

            // CreateLandingDust can return null, so the angle is only set when dust exists.
            if(dust != null)
            {
                dust.angle = GamedevUtility.Geometry.Rad(angle);
            }
        }

        public void SetExitStore()
        {
            exitStore = true;
        }

        public void ShotLand()
        {
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.1f);

            // Jumps to a fixed landing point. x is updated with the sprite so the base movement
            // works from the new spot.
            self.X = 390;
            x = self.X;
            self.Y = 362;
            status = PenguinStatus.Idle;

            self.Animator.setAnimation("fallenTalkSoot");
            self.Animator.FreezeFrame = 0;
            grav.active = true;

            AudioManager.PlaySound("PenguinShotLand", "sndExplosionSmall");

            self.Animator.setAnimationDetails(15, 4, -1, 0, 0.12f, -1, "", 0, null);

            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
        }

        public void CreatePenguin(int px, int py)
        {
            TextureSprite penguin1 = TextureSprite.CreateSprite(level, "Characters\\Penguin\\spr_penguin_68x65", 68, 65, px, py, self.Layer);
            penguin1.setOriginBottom();
            var penguinMove1 = new PenguinStore(level, penguin1);
            penguinMove1.AddTo(penguin1);

            // Each spawned penguin jumps, and the third also lands at Y 320.
            penguinMove1.JumpWithActualSpeed(-4, 3);
            currentPenguin++;
            if(currentPenguin == 3)
            {
                penguinMove1.landY = 320;
            }

            // The count is raised before this line, so the first penguin spawned is Penguin1.
            penguin1.spriteID = "Penguin"+currentPenguin.ToString();

            penguin1.AddToNPCList(level);
        }

        public void ShowFish()
        {
            // Only the first call creates the fish. Later calls do nothing, even if the fish was
            // hidden.
            if(sprFish == null)
            {
                sprFish = TextureSprite.CreateSprite(level, "fish", 64, 64, self.X, self.Y - 34, self.Layer);
                // One step above the penguin in z-order.
                sprFish.zOrder = self.zOrder + 1;
                sprFish.setOriginBottom();

                sprFish.SetCollisionDefinition(-24, -32, 48, 64);

                fishMove = new FishBowl(level, sprFish);
                fishMove.AddTo(sprFish);

                sprFish.spriteID = "Fish";
                sprFish.AddToNPCList(level);

                AudioManager.PlaySound("ItemGainedShow", "sndPickupItem3");

                level.effects.CreateItemPickupEffect(self.X, self.Y - 50);

                // Checking the fish runs the Buccanary storeFish event.
                sprFish.AlterableStrings["eventOnCheck"] = "Buccanary\\storeFish";
            }
        }

        public void PlaceFish(int fx, int fy)
        {
            // Needs ShowFish to have created the fish and its FishBowl first.
            sprFish.Visible = true;
            sprFish.SetPosition(fx, fy);
            fishMove.shakeMove.SetShake(0, 3);

            AudioManager.PlaySound("FishPlace", "click");
        }

        public void HideFish()
        {
            if (sprFish != null) {
                sprFish.Visible = false;
            }
        }

        public void ShowHeadBehindCounter()
        {
            status = PenguinStatus.BehindCounter;

            // Fixed spot behind the counter. With gravity off and the shop item layer set, the
            // penguin stays put and is drawn on that layer until HopOnCounter.
            self.X = 382;
            self.Y = 350;
            x = self.X;
            grav.active = false;

            self.Layer = level.layerDictionary["shopItemLayer"];
        }

        public void HopOnCounter()
        {
            status = PenguinStatus.HopToCounter;
            x = self.X;

            grav.active = true;
            // A negative force starts an upward hop. Update's HopToCounter case lands the penguin
            // once force turns positive.
            grav.force = -7;
            grav.MaxPull = grav.PullDelay = 0.5f;
            grav.MaxFallSpeed = 16;

            AudioManager.PlaySound("PenguinRollRollAway", "sndHit");
            AudioManager.PlaySound("PenguinRollRollAway2", "sndHeavyFlap01");

            self.Animator.setAnimation("roll");
        }

        public void ScareOffCounter()
        {
            status = PenguinStatus.Idle;
            // Status is reset to Idle so Update stops any counter handling.
            JumpWithActualSpeed(4, 2);
            SetLandingAnimation("fallen", 0);
            grav.active = true;
        }

        public void CreateJuane(int jX, int jY)
        {
            TextureSprite juane = TextureSprite.CreateSprite(level, @"Characters\Juane\spr_GawkJuane_79x68", 79, 68, jX, jY, self.Layer);
            JuaneShop storeJuane = new JuaneShop(level, juane);
            storeJuane.AddTo(juane);
            // Juane is told to settle at Y 290.
            storeJuane.SetTargetY(290);

            juane.spriteID = "Juane";
            level.AddToNpcList(juane);
        }

        public void EquipGun()
        {
            sprGun = TextureSprite.CreateSprite(level, @"Items\geddy_upgrade", 32, 32, self.Layer);
            // Minimum z-order and hidden. Update shows the gun only in angry animations.
            sprGun.zOrder = int.MinValue;
            sprGun.Visible = false;
        }

        public void CreateSpreadShot(int sx, int sy, int angle)
        {
            // The back buffer colour stays red after the flash, because nothing here resets it.
            level.MainGameFrame.BackBufferColor = Color.Red;
            level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.75f, 0.025f);
            level.cam.SetWildShake(16, 0.5f, 3, null);
            float fps = 0.09f;
            float scale = 1f;
            float pitch = 0f;

            // The first call uses 0.09 fps, scale 1 and pitch 0. The second uses 0.1 fps, 1.25 and
            // 0.15, and the third uses 0.11 fps, 1.5 and 0.3. From the fourth call on, currentFire
            // is 3 or more, so the defaults apply again.
            if(currentFire == 1)
            {
                fps = 0.1f;
                scale = 1.25f;
                pitch = 0.15f;
            }

            if(currentFire == 2)
            {
                fps = 0.11f;
                scale = 1.5f;
                pitch = 0.3f;
            }

            TextureSprite fireSprite = TextureSprite.CreateSprite(level, @"Effects\fireSpread_56x114_strip8", 56, 114, sx, sy, self.Layer);
            fireSprite.angle = GamedevUtility.Geometry.Rad(angle);
            fireSprite.setOriginMiddle();
			fireSprite.SetScale(scale);
            // Plays the 8-frame fire strip at the chosen speed.
            LightweightAnimator animMove = new LightweightAnimator(level, fireSprite, 8, fps,  true, true);
            fireSprite.AddAnimator(animMove);

            AudioManager.PlaySoundPitched("GunnerAlphonseCreateBullet", "shotgun", pitch);

            currentFire++;
        }

        public override void Update(Sprite parent)
        {
            // This runs before the status switch, so on the frame of destruction the rest of
            // Update still runs.
            if(exitStore && self.X <= 250)
            {
                self.destroy();
                level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.1f);
                AudioManager.PlaySound("ExitDoorBucc", "crush");
                level.cam.SetWildShake(6, 0.25f, 3, null);
            }

            switch (status)
            {
                case PenguinStatus.BehindCounter:
                    // Every 15 ticks Y moves 1 toward 340. Starting from 350, the head takes 10
                    // steps, or 150 ticks, to rise.
                    if (level.ticks % 15 == 0)
                    {
                        self.Y = GamedevUtility.Utility.StepTowards(self.Y, 1, 340);
                    }
                    break;
                case PenguinStatus.HopToCounter:
                    // A positive force means the penguin is now falling after the -7 launch.
                    // Switching back to the sprite layer draws it in front of the counter. Passing
                    // Y 320 snaps it onto the counter and ends the hop.
                    if (grav.active && grav.force > 0)
                    {
                        self.Layer = level.spriteLayer;
                        if (self.Y > 320)
                        {
                            grav.active = false;
                            grav.force = 0;
                            self.Y = 320;
                            shakeMove.SetShake(0, 3);
                            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                            self.Animator.setAnimation("joy", true, 2);
                        }
                    }
                    break;
                case PenguinStatus.ShotOut:
                    pos += velocity;
                    self.SetPosition(pos);
                    // Returning here skips the base movement, the hat sync and the gun sync while
                    // the penguin flies.
                    return;
            }

            base.Update(parent);

            if (hat != null)
            {
                // The hat's flip is always the opposite of the penguin's. Its z-order and the
                // overlay's keep them stacked above the penguin.
                hat.self.IsFlipped = !self.IsFlipped;
                hat.self.zOrder = self.zOrder + 1;
                sprHatOverlay.zOrder = self.zOrder + 2;

                // Offsets for each animation and frame. Animations not listed use (2, 11).
                switch (self.Animator.AnimationPlaying)
                {
                    case "idle":
                        switch (self.Animator.CurrentFrame)
                        {
                            case 0:
                                hatX = 2;
                                hatY = 7;
                                break;
                            case 1:
                                hatX = 2;
                                hatY = 7;
                                break;
                            case 2:
                                hatX = 2;
                                hatY = 6;
                                break;
                            case 3:
                                hatX = 2;
                                hatY = 6;
                                break;
                            case 4:
                                hatX = 2;
                                hatY = 6;
                                break;
                            case 5:
                                hatX = 2;
                                hatY = 6;
                                break;
                            case 6:
                                hatX = 2;
                                hatY = 6;
                                break;
                            case 7:
                                hatX = 2;
                                hatY = 7;
                                break;
                            case 8:
                                hatX = 2;
                                hatY = 7;
                                break;
                        }
                        break;
                    case "talk":
                        switch (self.Animator.CurrentFrame)
                        {
                            case 0:
                                hatX = 2;
                                hatY = 8;
                                break;
                            case 1:
                                hatX = 2;
                                hatY = 6;
                                break;
                            case 2:
                                hatX = 2;
                                hatY = 6;
                                break;
                            case 3:
                                hatX = 2;
                                hatY = 9;
                                break;
                            case 4:
                                hatX = 2;
                                hatY = 5;
                                break;
                            case 5:
                                hatX = 2;
                                hatY = 7;
                                break;
                            case 6:
                                hatX = 2;
                                hatY = 8;
                                break;
                            case 7:
                                hatX = 2;
                                hatY = 9;
                                break;
                            case 8:
                                hatX = 2;
                                hatY = 6;
                                break;
                        }
                        break;
                    case "joy":
                        switch (self.Animator.CurrentFrame)
                        {
                            case 0:
                                hatX = 2;
                                hatY = 7;
                                break;
                            case 1:
                                hatX = 0;
                                hatY = 11;
                                break;
                            case 2:
                                hatX = 0;
                                hatY = 11;
                                break;
                            case 3:
                                hatX = 2;
                                hatY = 5;
                                break;
                            case 4:
                                hatX = 2;
                                hatY = 6;
                                break;
                        }
                        break;
                    case "joyStop":
                        switch (self.Animator.CurrentFrame)
                        {
                            case 0:
                                hatX = 2;
                                hatY = 7;
                                break;
                            case 1:
                                hatX = 2;
                                hatY = 7;
                                break;
                        }
                        break;
                    default:
                        hatX = 2;
                        hatY = 11;
                        break;
                }

                // The hat goes at the penguin position plus the sprite offset plus the table
                // offset. The overlay copies the penguin's position and current source rect, so it
                // shows the same frame.
                hat.self.SetPosition(this.self.X + this.self.offsetX + hatX, this.self.Y + this.self.offsetY + hatY);
                sprHatOverlay.SetPosition(this.self.Pos);
                sprHatOverlay.SetSourceRect(this.self.TexRenderer.SourceRect);
            }

            if (sprGun != null)
            {
                switch (self.Animator.AnimationPlaying)
                {
                    // Both angry animations show the gun beside the penguin. angryTalk then nudges
                    // it for frames 0 to 3.
                    case "angry":
                    case "angryTalk":
                        sprGun.Visible = true;
                        sprGun.SetPosition(self.X - 36, self.Y - 52);
                        sprGun.IsFlipped = self.IsFlipped;

                        if(self.Animator.AnimationPlaying == "angryTalk")
                        {
                            switch (self.Animator.CurrentFrame)
                            {
                                case 0:
                                    sprGun.SetPosition(self.X - 36, self.Y - 52);
                                    break;
                                case 1:
                                    sprGun.SetPosition(self.X - 35, self.Y - 51);
                                    break;
                                case 2:
                                    sprGun.SetPosition(self.X - 34, self.Y - 49);
                                    break;
                                case 3:
                                    sprGun.SetPosition(self.X - 36, self.Y - 52);
                                    break;
                            }
                        }
                        break;
                    default:
                        sprGun.Visible = false;
                        break;
                }
            }
        }

        public void EquipHat()
        {
            TextureSprite hatSprite = TextureSprite.CreateSprite(level, "sprHatAlphonse", 112, 96, self.Layer);
            hat = new PenguinHat(level, hatSprite);
            // The hat's animator is added to the penguin sprite, so it updates along with the
            // penguin.
            hat.AddTo(self);

            sprHatOverlay = TextureSprite.CreateSprite(level, @"Characters\Penguin\penguinHatOverlay_68x65", 68, 65, self.Layer);
            // The overlay gets the penguin's origin, so copying the penguin's position in Update
            // lines them up.
            sprHatOverlay.SetOrigin(self.origin);
        }

        public void RemoveHat()
        {
            // Requires EquipHat first. Clearing hat afterwards stops Update's hat sync.
            hat.self.destroy();
            sprHatOverlay.destroy();
            hat = null;
        }

        public void SetForce(float force)
        {
            // Sets the gravity force directly, for example to start a hop or a fall.
            grav.force = force;
        }
    }
}
