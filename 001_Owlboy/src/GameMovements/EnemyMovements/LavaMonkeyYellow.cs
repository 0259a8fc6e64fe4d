/*
 * Runs a yellow lava monkey enemy as a state machine keyed by the status string and stepped once
 * per Update. It appears from hiding, crawls along ceilings toward the hero and drops down. It
 * then lands, and leaps either at the hero or back to a ceiling, kicking off walls on the way. It
 * can seize the hero and ride them downward until the hero mashes free or both reach the floor.
 * Update, bulletDamage, WallKick, GrabHero and ReleaseHero all read and change the shared status,
 * actionCooldown, velocity and speedFactor fields. While active, the vertical position is read
 * back from the sprite at the start of Update, but the horizontal position lives in the float pos
 * and is copied to the sprite at the end of every Update.
 */
using System;
using System.Linq;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Enemy movement attached to a single TextureSprite. Apart from canGrab and climbingTargetX,
    /// its behaviour is driven entirely by the status string handled in Update.
    /// </summary>
    public class LavaMonkeyYellow : BaseEnemyMovement
    {
        //let the map editor know which fields are constants and need to be set when used. We can only set values if the objects active flag is false though.
        Gravity gravity;
        /// <summary>
        /// The level's hero sprite, cached at construction.
        /// </summary>
        Sprite hero;
        public TextureSpriteAnimator animations;
        /// <summary>
        /// The hero's movement controller. It is used to lock, stun, hurt and release the hero
        /// while grabbed.
        /// </summary>
        PlatformMovement heroMovement;
        /// <summary>
        /// Countdown in updates that is shared by several states. climbCeiling, onFloor and
        /// grabWall wait for it to reach zero, and jumping skips collision handling until it does.
        /// </summary>
        int actionCooldown;
        /// <summary>
        /// Float position of the sprite. Its X is the authoritative horizontal position and is
        /// truncated into self.X at the end of each Update, so fractional velocities accumulate
        /// here.
        /// </summary>
        Vector2 pos;
        /// <summary>
        /// Current state name. The cases in Update's switch are the only names acted on, and any
        /// other value falls to the empty default.
        /// </summary>
        string status;
        /// <summary>
        /// Counts consecutive wall kicks so each later kick jumps higher. It is reset only when
        /// leaving the floor.
        /// </summary>
        int numberOfWallKicks;
        /// <summary>
        /// When false the monkey never grabs and instead gets 33 contact damage once it finishes
        /// appearing.
        /// </summary>
        public bool canGrab;
        /// <summary>
        /// Animation frame seen on the previous CheckClimbMove call, so that crawling moves once
        /// per frame change and not once per update.
        /// </summary>
        int oldFrame;
        /// <summary>
        /// Button presses the hero still needs to break free. GrabHero resets it to 5.
        /// </summary>
        int grabHp;
        bool isHeroGrabbed;
        /// <summary>
        /// Horizontal speed in pixels per update, applied only in the jumping state. Negative
        /// values move left.
        /// </summary>
        float velocity = 1;
        /// <summary>
        /// Update countdown between hunting checks while crawling without a target.
        /// </summary>
        int aiAlarm = 30;
        /// <summary>
        /// Ceiling x position to crawl toward before dropping. -1 means no target, and the monkey
        /// hunts the hero instead.
        /// </summary>
        public int climbingTargetX = -1;
        /// <summary>
        /// Scales crawl animation speed and, through that, crawl speed. It rises by 0.01 per update
        /// while crawling, up to MaxSpeedFactor.
        /// </summary>
        float speedFactor = 1;
        public float MaxSpeedFactor = 1;

        /// <summary>
        /// Loads the sprite sheet and defines nine animations, whose indices Update uses by number:
        /// 0 ceiling crawl, 1 grab, 2 hurt, 3 fall, 4 land, 5 appear and 7 charge jump. It starts
        /// in the appear state with health 9 and no contact damage. speedFactor starts at 0.1, so
        /// the first crawl is slow.
        /// </summary>
        public LavaMonkeyYellow(Level level, TextureSprite self) : base(level, self)
        {
            speedFactor = 0.1f;
            active = true;
            self.SetNewTexture(@"Enemies\Kaboon\Yellow\", 120, 120, "climbCeiling_strip8", "grab_strip5", "hurt_strip2", "fall", "land_strip3", "appear_strip7", "grabWall", "chargeJump_strip3", "grabCeiling_strip2");
            self.setOriginBottom();
            // With the bottom origin, the body box spans x from -18 to 8 and y from 111 to 36
            // pixels above the origin.
            self.collisionDefinition = new Rectangle(-18, -111, 26, 75);
            animations = self.CreateAnimations(level, 9);
            self.DefineAnimation(8, -1, 0, 0.15f, -1, "climbCeiling");
            self.DefineAnimation(5, 0, 0, 0.05f, -1, "grab");
            self.DefineAnimation(2, 3, 0, 0.1f, -1, "hurt");
            self.DefineAnimation(1, 0, 0, 0, -1, "fall");
            self.DefineAnimation(3, -1, 2, 0.12f, -1, "land");
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "appear");
            self.DefineAnimation(1, 0, 0, 0, -1, "wallHang");
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "chargeJump");
            self.DefineAnimation(2, 0, 0, 0.1f, -1, "grabCeiling");
            // Index 5 is the appear animation, matching the starting status.
            self.Animator.setAnimation(5);
            status = "appear";
            hero = level.hero;
            heroMovement = level.heroMove;
            health = 9;
            enemyDamage = 0;
            heroCollisionSoundEffect = "strike2";
            AlwaysPush = false;
            InvulnerableToPunch = false;
            // Gravity starts inactive, because the monkey begins on a ceiling. MaxPull and
            // PullDelay are set to 0.3 again before most drops.
            gravity = MovementCreator.CreateGravityMovement(level, self, 0);
            gravity.MaxPull = gravity.PullDelay = 0.3f;
            gravity.active = false;
            self.AddAnimator(gravity);
            pos = new Vector2(self.X, self.Y);
            canGrab = true;
            // Bullets are destroyed on hit until the monkey dies or grabs the hero, when this is
            // changed to Nothing.
            bulletCollision = BulletCollisionType.Destroy;
            flashEffect = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            flashEffect.LoadEffect();
            // Presses needed to escape a grab.
            grabHp = 5;
        }

        /// <summary>
        /// Map-placed variant whose first argument can start the monkey inactive, for example until
        /// JumpToCeiling wakes it.
        /// </summary>
        public LavaMonkeyYellow(Level level, TextureSprite self, string[] args) : this(level, self) {
            if (args.Length > 0) {
                // Only the exact text "false" deactivates it. Any other first argument leaves it
                // active, and with no arguments the active value from the other constructor
                // stands.
                active = args[0] == "false" ? false : true;
            }
        }
        /// <summary>
        /// Moves the monkey along the ceiling in steps tied to crawl animation frames. At a ceiling
        /// edge it turns around instead of stepping off. Speed therefore depends on the animation
        /// speed set in the climbCeiling state.
        /// </summary>
        void CheckClimbMove()
        {
            int currentCrawlFrame = self.Animator.CurrentFrame;
            if (currentCrawlFrame == oldFrame)
            {//only update every animation
            }
            else
            {//if anim frame changes, move the crawler forward based on the sprites.
                // Pixels per frame change follow the crawl strip. A full eight-frame cycle moves
                // 17+12+12+9+16+12+12+12 = 102 pixels, and a frame number outside 0 to 7 moves
                // nothing.
                int move = 0;
                switch (currentCrawlFrame)
                {
                    case 0:
                        move = 17;
                        break;
                    case 3:
                        move = 9;
                        break;
                    case 4:
                        move = 16;
                        break;
                    case 1:
                    case 2:
                    case 5:
                    case 6:
                    case 7:
                        move = 12;
                        break;
                }
                // IsFlipped means heading right. The tile check looks 32 pixels ahead along the
                // upper edge to see whether the ceiling continues.
                if (self.IsFlipped)
                {
                    if (level.col.IsRightTileNotEmptyUpper(self, gravity, 32))
                    {
                        pos.X += move;
                    }
                    else
                    {
                        // At the end of the ceiling it reverses, steps back by the same amount and
                        // drops speedFactor to 0.25. Setting aiAlarm to 120 delays the next
                        // hunting check by 120 updates.
                        self.IsFlipped = false;
                        speedFactor = 0.25f;
                        pos.X -= move;
                        aiAlarm = 120;
                    }
                }
                else
                {
                    if (level.col.IsLeftTileNotEmptyUpper(self, gravity, -32))
                    {
                        pos.X -= move;
                    }
                    else
                    {
                        self.IsFlipped = true;
                        speedFactor = 0.25f;
                        pos.X += move;
                        aiAlarm = 120;
                    }
                }
            }
            // Recorded every call so the next frame change is detected exactly once.
            oldFrame = self.Animator.CurrentFrame;
        }

        /// <summary>
        /// Spawns an eight-frame dust sprite at the given point, anchored at its bottom, and
        /// attaches a FadeOutAndDestroy animator at 0.015 per step.
        /// </summary>
        public void CreateLandingDust(int x, int y)
        {
            TextureSprite dust = new TextureSprite(_spriteHandler, "sprLandingDust_79x50_strip8", 79, 50);
            dust.SpriteRenderer.loadTexture();
            dust.setOriginBottom();
            level.spriteLayer.AddSprite(dust);
            dust.X = x;
            dust.Y = y;
            TextureSpriteAnimator dustAnimator = new TextureSpriteAnimator(_spriteHandler, 1);
            dustAnimator.setAnimationDetails(0, 8, 0, 0, 0.12f, -1, "", 0, null);
            dustAnimator.active = true;
            dustAnimator.setAnimation(0, true, 0);
            dust.AddAnimator(dustAnimator);
            float fadeSpeed = 0.015f;
            FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, fadeSpeed, dust);
            dust.AddAnimator(fade);
        }

        /// <summary>
        /// Handles a hit. Hits from the Alphonse lighter are ignored, and so is any hit while the
        /// sprite is invisible. A hero spin attack triggers a grab instead of damage, and every
        /// other bullet subtracts damage and may kill the monkey.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            if (parent.Visible && bullet.bulletType != BulletType.AlphonseLighter)
            {
                // Restores the normal fall settings, since jumpToCeiling sets them to zero.
                gravity.MaxPull = gravity.PullDelay = 0.3f;
                if (bullet.bulletType != BulletType.HeroSpinAttack)
                {
                    // The base handler runs here before health changes, and again at the end of
                    // the method for every hit that got past the first check.
                    base.bulletDamage(bullet, parent, damage, isProjectile);
                    // Once health is already at or below zero, further hits do no damage and
                    // bullets pass through.
                    if (health > 0)
                    {
                        health -= damage;
                        flashDelay = 7;
                        // Example: with health 9, three hits of 3 reach 0 on the third hit. The
                        // die animation itself is started by the health check at the end of
                        // Update.
                        if (health <= 0)
                        {
                            //Death by hero
                            status = "die";
                            // The grabbed hero is stunned and flung free through ReleaseHero.
                            if(isHeroGrabbed)
                            {//unlock the player but do not recover full movement
                                isHeroGrabbed = false;
                                Input input = Input.State;
                                ReleaseHero(input);
                            }
                            AudioManager.PlaySound("LavaMonkeyYellowDeath", "sndEnemyDeath");
                            SetShakeAmount(6, 0, true);
                            CreateWhiteCircleEffect(self.X, self.Center.Y, 1f);
                            CreateHitSteamEffect(self.X, self.Center.Y, bullet.Angle, 180, 5, 8);
                            // Tints the sprite's own shader red for the death.
                            FullColorShader shadery = self.SpriteRenderer.shader as FullColorShader;
                            shadery.SetColor(Color.Red);
                            
                            // Leaves the body floating where it was hit while the die state plays
                            // out.
                            gravity.active = false;
                            bulletCollision = BulletCollisionType.Nothing;
                        }
                        else
                        {
                            //health had not reach zero
                            AudioManager.PlaySound("LavaMonkeyYellowHit", "sndHit");
                            SetShakeAmount(3, 0, true);
                            // A hit while crawling knocks it off the ceiling. The jumping state
                            // turns gravity on once the hit flash has ended.
                            if (status == "climbCeiling")
                                status = "jumping";
                            CreateHitSteamEffect(self.X, self.Center.Y, bullet.Angle, 180, 2, 8);
                        }
                    }
                    else
                    {
                        bulletCollision = BulletCollisionType.Nothing;
                    }
                }
                else
                {
                    // Spin attacks pass through the monkey and, if grabbing is allowed, it seizes
                    // the hero instead. The grab-escape branch in Update sets collision back to
                    // Destroy.
                    bulletCollision = BulletCollisionType.Nothing;
                    if (canGrab)
                    {
                        GrabHero();
                    }
                }
                base.bulletDamage(bullet, parent, damage, isProjectile);
            }
        }

        /// <summary>
        /// Advances the current state once per frame. It then applies the death check, updates the
        /// hit flash and writes pos.X to the sprite, the last two even when inactive.
        /// </summary>
        public override void Update(Sprite parent) {
            base.Update(parent);
            TextureSprite p = parent as TextureSprite;
            // Local used only to chain the pull settings, which are always set to 0.3, or to 0 for
            // the ceiling jump.
            float pullDelayWhenComingDown;
            if (active)
            {
                 // Vertical motion is owned by gravity on the sprite, so the float position takes
                 // its Y back from the sprite.
                 pos.Y = parent.Y;
                switch (status)
                {
                    // Waits for the hero to enter the first rectangle placed on the sprite, then
                    // starts a drop with zero speed.
                    case "idle":
                        {
                            if (self.definedRectangles != null && hero.collisionRect.Intersects(self.definedRectangles[0]))
                            {
                                status = "jumping";
                                velocity = 0;
                                gravity.force = 0;
                            }
                        }
                        break;
                    // Invisible until the hero enters the trigger rectangle, then restarts the
                    // appear animation from its first frame.
                    case "hidden":
                        {
                            //If player is near, start climb into the platform
                            if (self.definedRectangles != null && hero.collisionRect.Intersects(self.definedRectangles[0]))
                            {
                                AudioManager.PlaySound("LavaMonkeyYellowAppear", "sndLavaMonkeyJumpDown");
                                status = "appear";
                                p.Visible = true;
                                animations.setAnimation(5, true);
                                animations.active = true;
                                actionCooldown = 0;
                            }
                        }
                        break;
                    case "appear":
                        // Frame 6 is the last of the seven appear frames.
                        if (animations.CurrentFrame >= 6)
                        {
                            status = "climbCeiling";
                            animations.setAnimation(0, false);
                            // Monkeys that cannot grab hurt the hero on contact instead.
                            if (canGrab == false)
                                enemyDamage = 33;
                            if (level.hero.X > p.X)
                            {
                                // Picks the initial facing toward the hero. velocity itself is not
                                // used for ceiling movement, which comes from CheckClimbMove.
                                velocity = 2 * speedFactor;
                                p.IsFlipped = true;
                            }
                            else
                            {
                                velocity = -2 * speedFactor;
                                p.IsFlipped = false;
                            }
                        }
                        break;
                    case "climbCeiling":
                        //Moves on its own when climbing on a ceiling
                        //Change direction if y >= hero.y or if tile isempy in movement direction
                        if (actionCooldown <= 0)
                        {
                            // Ramps speed by 0.01 per update. From 0.2, a MaxSpeedFactor of 1 is
                            // reached after 80 updates.
                            if (speedFactor < MaxSpeedFactor)
                                speedFactor += 0.01f;
                            if (climbingTargetX == -1)
                            {
                                // Hunting mode. Every 60 updates it checks whether the hero is
                                // within 200 pixels and, if so, turns to face them.
                                aiAlarm--;
                                if (aiAlarm <= 0) {
                                    aiAlarm = 60;
                                    bool isClose = Vector2.Distance(new Vector2(p.X, p.Y), new Vector2(level.hero.X, level.hero.Y)) < 200;
                                    if (isClose) {
                                        animations.setAnimationSpeed(0, 0.25f - 0.08f * speedFactor);
                                        if (level.hero.X > p.X)
                                            p.flipped = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
                                        else
                                            p.flipped = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
                                    } else {
                                        animations.setAnimationSpeed(0, 0.25f - 0.1f * speedFactor);
                                    }
                                }
                                // This speed is set on every hunting update. Worked example: at
                                // speedFactor 0.2 it is 0.18, and at 1 it is 0.1.
                                animations.setAnimationSpeed(0, 0.2f - 0.1f * speedFactor);
                                CheckClimbMove();
                            }
                            else
                            {
                                // Target mode crawls slower than hunting at the same speedFactor,
                                // for example 0.075 at speedFactor 1.
                                animations.setAnimationSpeed(0, 0.15f - 0.075f * speedFactor);
                                // Y grows downward, so this is true unless the hero is more than
                                // 32 pixels below the monkey.
                                if(hero.Y < self.Y + 32)
                                {
                                    climbingTargetX = -1;//This make it ignore the grab climbing target and start hunting again
                                }
                                else
                                {
                                    if (climbingTargetX > p.X)
                                        p.flipped = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
                                    else
                                        p.flipped = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
                                }
                                CheckClimbMove();
                            }
                            if (climbingTargetX == -1)
                            {
                                // Drops when its x is within 16 pixels of the hero or when it
                                // touches them. If it is allowed to grab, it tries at once in case
                                // the hero is already in reach.
                                if (GamedevUtility.Geometry.Distance(self.X, hero.X) < 16 || self.CollidesWith(level.hero))
                                {
                                    Gravity go = gravity;
                                    gravity.PullDelay = pullDelayWhenComingDown = 0.3f;
                                    go.MaxPull = pullDelayWhenComingDown;
                                    gravity.force = 0;
                                    velocity = 0;
                                    gravity.active = true;
                                    status = "jumping";
                                    animations.setAnimation(3, true);
                                    AudioManager.PlaySound("LavaMonkeyJump", "sndLavaMonkeyJumpDown");
                                    if (canGrab)
                                    {
                                        CheckGrabHero();
                                    }
                                }
                            }
                            else
                            {
                                // With a target, it drops on reaching within 4 pixels of it, or
                                // within 8 pixels of the hero.
                                if (GamedevUtility.Geometry.Distance(self.X, climbingTargetX) < 4 || GamedevUtility.Geometry.Distance(self.X, hero.X) < 8)
                                {
                                    climbingTargetX = -1;//the check for if go of or not will be true next update
                                    Gravity go = gravity;
                                    gravity.PullDelay = pullDelayWhenComingDown = 0.3f;
                                    go.MaxPull = pullDelayWhenComingDown;
                                    gravity.force = 0;
                                    velocity = 0;
                                    gravity.active = true;
                                    status = "jumping";
                                    animations.setAnimation(3, true);
                                    AudioManager.PlaySound("LavaMonkeyYellowDropFromCeiling", "sndLavaMonkeyJumpDown");
                                }
                            }
                        }
                        else
                        {
                            // Cooldown after grabbing a ceiling. When it ends, the crawl resumes
                            // from frame 2 at speedFactor 0.2, facing the hero.
                            actionCooldown--;
                            if (actionCooldown <= 0)
                            {
                                self.Animator.setAnimation("climbCeiling", false);
                                self.Animator.CurrentFrame = 2;
                                speedFactor = 0.2f;
                                if (hero.X < self.X)
                                {
                                    self.IsFlipped = false;
                                }
                                else
                                {
                                    self.IsFlipped = true;
                                }
                            }
                        }
                        break;
                    // Airborne state used for drops, jumps and wall kicks.
                    case "jumping":
                        {
                            actionCooldown--;
                            // Gravity stays off while a hit flash is running, so a monkey knocked
                            // off a ceiling hangs briefly first.
                            if (flashDelay <= 0)
                            {
                                gravity.active = true;
                                animations.setAnimation(3);
                            }
                            if (CheckForHazard(parent))
                            {
                                animations.setAnimation(2, true);
                                status = "die";
                                velocity = 0;
                                CreateDeathEffect("sndEnemyDeath", 8, 8, new Vector2(6, 0));
                                gravity.active = false;
                            }
                            // While actionCooldown is still positive, the collision checks and
                            // horizontal movement are skipped.
                            if (actionCooldown <= 0)
                            {
                                level.col.CheckLeft(p, gravity);
                                level.col.CheckRight(p, gravity);
                                level.col.CheckBottom(p, gravity);
                                level.col.CheckTop(p, gravity);
                                // Moves only if the side it is heading toward is not already
                                // blocked. A collision found after the step turns into a wall
                                // kick.
                                if (velocity < 0 && !gravity.collision[2])//left
                                {
                                    pos.X += velocity;
                                    p.X = (int)pos.X;
                                    level.col.CheckLeft(p, gravity);
                                    if (gravity.collision[2])//left
                                    {
                                        WallKick(-Utility.ToRadians(90));
                                    }
                                }
                                if (velocity > 0 && !gravity.collision[0])//Right
                                {
                                    pos.X += velocity;
                                    p.X = (int)pos.X;
                                    level.col.CheckRight(p, gravity);
                                    if (gravity.collision[0])//Right
                                    {
                                        WallKick(Utility.ToRadians(90));
                                    }
                                }
                                //Collision Left / Right OK
                                if (gravity.force < 0 && gravity.collision[1])
                                {
                                    //climb up to ceiling immidietly
                                    gravity.active = false;
                                    self.Animator.setAnimation("grabCeiling", false);
                                    status = "climbCeiling";
                                    actionCooldown = 15;
                                    ReuseSprite e = level.effects.CreateLandingDust(self.X, self.Y - 98, self.Layer);
                                    if (e != null)
                                        e.angle = Utility.ToRadians(180);
                                    AudioManager.PlaySound("LavaMonkeyYellowGrabCeiling", "sndOtusLand");
                                }
                            }
                            // Landing and grabbing checks are skipped once this update has moved
                            // it onto a ceiling.
                            if (status != "grabWall" && status != "climbCeiling")
                            {
                                if (gravity.collision[3])
                                {
                                    //check hazard
                                    if (CheckForHazard(parent))
                                    {
                                        animations.setAnimation(2, true);
                                        velocity = 0;
                                        status = "die";
                                        CreateDeathEffect("sndEnemyDeath", 8, 8, new Vector2(6, 0));
                                        // Leaves the switch at once, so the die state starts
                                        // without landing.
                                        break;
                                    }
                                    //hit floor land
                                    actionCooldown = 10 + Utility.Randomize(5);
                                    animations.setAnimation(4, true);
                                    status = "onFloor";
                                    velocity = 0;
                                    CreateLandingDust(self.X, self.collisionRect.Bottom);
                                    AudioManager.PlaySound("LavaMonkeyYellowLand", "sndOtusLand");
                                }
                                else
                                {
                                    //Falling towards player
                                    if (canGrab)
                                    {
                                    //if OTUS is close grab it
                                        CheckGrabHero();
                                    }
                                }
                            }
						}
						break;
                    // Carrying the hero. Each press costs grabHp, and at zero the hero is flung
                    // free. Otherwise the hero is pinned under the monkey until it lands or
                    // touches a hazard.
                    case "grabHero":
                        #region Egentill AreaControl
                        // Each required reference is checked with a named exception, so a crash
                        // log shows which one was null.
                        if (level == null)
                            throw new Exception("level was null in GrabHero.");
                        if (gravity == null)
                            throw new Exception("Gravity was null in GrabHero.");
                        if (animations == null)
                            throw new Exception("animations was null in GrabHero.");
                        if (self == null)
                            throw new Exception("self was null in GrabHero.");
                        if (heroMovement == null)
                            throw new Exception("heroMovement was null in GrabHero.");
                        if (heroMovement.self.TexRenderer == null)
                            throw new Exception("heroMovement.self.TexRenderer was null in GrabHero.");
                        if (heroMovement.self.TexRenderer.shader == null)
                            throw new Exception("heroMovement.self.TexRenderer.shader was null in GrabHero.");
                        if (p == null)
                            throw new Exception("p was null in GrabHero.");
                        if (level.CurrentPlayerInfo == null)
                            throw new Exception("level.CurrentPlayerInfo was null in GrabHero.");
                        if (level.heroMove.StunMove == null)
                            throw new Exception("level.heroMove.StunMove was null in GrabHero.");
                        if (heroMovement.animator == null)
                            throw new Exception("heroMovement.animator was null in GrabHero.");
                        if (heroMovement.gravity == null)
                            throw new Exception("heroMovement.gravity was null in GrabHero.");
                        if (level.col == null)
                            throw new Exception("level.col was null in GrabHero.");
                        #endregion
                        // Locks the fall settings each update while carrying.
                        Gravity g = gravity;
                        gravity.PullDelay = pullDelayWhenComingDown = 0.3f;
                        g.MaxPull = pullDelayWhenComingDown;
                        velocity = 0;
                        bool didRelease = false;
                        Input input = Input.State;
                        // Any of the listed direction or face buttons counts as one struggle.
                        if (input.RightPressed || input.LeftPressed || input.UpPressed || input.DownPressed || input.APressed || input.XPressed || input.BPressed)
                        {
                            // From the reset value of 5, four presses only flash, and the fifth
                            // releases.
                            grabHp--;
                            if (grabHp <= 0)
                            {
                                animations.setAnimation("fall", false);
                                try {
                                    ReleaseHero(input);
                                } catch (Exception ex) {
                                    GameInfo.AddLog(ex.ToString());
                                    throw new Exception("Crashed in grabHero->ReleaseHero");
                                }
                                didRelease = true;
                                if (self.IsFlipped)
                                    velocity = -3;
                                else
                                    velocity = 3;
                                status = "jumping";
                                // Platforms count again after release. GrabHero had set them to be
                                // ignored while carrying.
                                gravity.IgnorePlatforms = false;
                                gravity.force = -3;
                                bulletCollision = BulletCollisionType.Destroy;
                            }
                            else
                            {
                                try
                                {
                                    CreateHitSteamEffect(self.CenterX, self.CenterY, Utility.ToRadians(Utility.Randomize(360)), 0, 5, 8);
                                    SetShakeAmount(3, 0, true);
                                }
                                catch (Exception e)
                                {
                                    GameInfo.AddLog(e.ToString());
                                    throw new Exception("Crashed in grabHero->CreateHitSteam or grabHero->SetShakeAmount");
                                }
                                flashDelay = 7;
                                // Each struggle cancels downward speed, briefly stopping the
                                // descent.
                                if (gravity.force > 0)
                                    gravity.force = 0;
                                FullColorShader heroShaderObj = heroMovement.self.TexRenderer.shader as FullColorShader;
                                if (heroShaderObj != null)
                                    heroShaderObj.SetColor(Color.White);
                                heroMovement.ShaderFlashDelay = 7;
                                heroMovement.SetShakeAmount(3, 0, true);
                                AudioManager.PlaySound("LavaMonkeyYellowGrabHero", "sndHit");
                            }
                        }
                        if (!didRelease)
                        {
                            hero.IsFlipped = self.IsFlipped;
                            // Keeps the hero 40 pixels below the monkey's center, facing the same
                            // way, in animation 17. CheckGrabHero also uses animation 17 to refuse
                            // a second grab.
                            hero.Y = p.CenterY + 40;
                            heroMovement.DisableOnlyMovement = true;
                            heroMovement.animator.setAnimation(17, false);
                        }
                        else {
                            heroMovement.DisableOnlyMovement = false;
                        }
                        // Carried into a hazard, the hero dies with it. The invincibility flag is
                        // cleared and 1000 damage is dealt, so god mode does not save them.
                        if (CheckForHazard(parent))
                        {
                            animations.setAnimation(2, true);
                            status = "die";
                            velocity = 0;
                            gravity.active = false;
                            if (didRelease == false)
                            {
                                heroMovement.InputDisabled.CancelRequest("lavamonkey");
                                heroMovement.gravity.active = true;
                                if(GameInfo.Options.GodMode)
                                    GameInfo.ScreenManager.AddMessage("Sorry, this kills you even in god mode.");
                                heroMovement.invincible = false;
                                heroMovement.HurtPlayer(1000, true, true, true);
                            }
                            try {
                                CreateDeathEffect("sndEnemyDeath", 8, 8, new Vector2(6, 0));
                            } catch (Exception ex) {
                                GameInfo.AddLog(ex.ToString());
                                throw new Exception("Crashed in grabHero->CreateDeathEffect");
                            }
                        }
                        else {//Lock their input if not already locked
                            // Adds the input lock only once, so requests named "lavamonkey" do not
                            // pile up. The hero's own gravity is off because the monkey carries
                            // them.
                            if (didRelease == false && (bool)heroMovement.InputDisabled == false)
                            {
                                heroMovement.InputDisabled.AddRequest("lavamonkey");
                                heroMovement.gravity.active = false;
                            }
                        }
                        level.col.CheckBottom(p, gravity);
                        // Landing ends the grab without the stun from ReleaseHero. Input is handed
                        // back only if the hero still has health.
                        if (gravity.collision[3])
                        {
                            //if OTUS was not released, release him! 
                            //Performs a check for player health in case the player died from his passy and respawned or something
                            if (didRelease == false && level.CurrentPlayerInfo.currentHealth > 0)
                            {
                                heroMovement.InputDisabled.CancelRequest("lavamonkey");
                                heroMovement.gravity.active = true;
                            }
                            isHeroGrabbed = false;
                            heroMovement.DisableOnlyMovement = false;
                            // Slower monkeys rest longer. With speedFactor 0.25 this gives 40
                            // updates, with speedFactor 1 it gives 25, and the clamp keeps the
                            // rest between 15 and 45.
                            actionCooldown = (45 - Utility.Floor(speedFactor * 20));
                            actionCooldown = Utility.Clamp(actionCooldown, 15, 45);
                            status = "onFloor";
                            velocity = 0;
                            animations.setAnimation(4, true);
                        }
                        break;
					// Rests after landing, then charges a jump at the hero, or now and then at a
					// ceiling.
					case "onFloor":
						{
                            if (actionCooldown > 0)
                                actionCooldown--;
                            if (actionCooldown <= 0)
                            {
                                self.Animator.setAnimation("chargeJump", false);
                                status = "jumpTowardsOtus";
                                numberOfWallKicks = 0;
                                // The ceiling jump is taken only on one random outcome, and only
                                // if the upward scan finds an obstacle.
                                if (Utility.Round(Utility.Randomize(5f)) == 0)
                                {
                                    //Becomes very rare - ok
                                    Point spritePoint = self.Position;
                                    // Checks 32 points straight up, 8 pixels apart, from 8 to 256
                                    // pixels above the sprite position.
                                    for (int yy = 0; yy > -256;)
                                    {
                                        yy -= 8;
                                        if (level.col.IsObstacleTile(spritePoint.X, spritePoint.Y + yy))
                                        {
                                            status = "jumpToCeiling";
                                            break;
                                        }
                                    }
                                }
							}
						}
                        break;
                    // Launches at the hero once the charge animation ends.
                    case "jumpTowardsOtus":
                        if (self.Animator.AnimationFinished) {
                            // Raises the sprite one pixel before setting the upward force.
                            p.Y -= 1;
                            Gravity gg = gravity;
                            gravity.PullDelay = pullDelayWhenComingDown = 0.3f;
                            gg.MaxPull = pullDelayWhenComingDown;
                            float distY = Geometry.Distance(self.Y, hero.CenterY);
                            float yForce = -(distY / 20);
                            // Both clamp bounds are -10, so every launch gets an upward force of
                            // -10, whatever distY was.
                            yForce = Utility.Clamp(yForce, -10, -10);
                            gravity.force = yForce;
                            int distX = hero.X - self.X;
                            // Example: a hero 200 pixels to the right gives 4, clamped to 3, and
                            // 50 pixels gives 1, raised to 2. A distance of exactly 0 takes the
                            // negative branch and becomes -2.
                            velocity = distX / 50f;
                            if (velocity > 0)
                                velocity = Utility.Clamp(velocity, 2, 3);
                            else
                                velocity = Utility.Clamp(velocity, -3, -2);
                            p.IsFlipped = velocity > 0;
                            animations.setAnimation("fall", false);
                            status = "jumping";

                            // The sound name gets the suffix 1 plus a rounded random value.
                            int sfxVariant = (1 + Utility.Round(Utility.Randomize(1)));
                            AudioManager.PlaySound("LavaMonkeyYellowJumpTowardsOtus", "sndLavaMonkeyJump" + sfxVariant);
            }
                        break;
                    case "jumpToCeiling":
                        // The launch happens once, when the charge animation has finished. The
                        // fall animation then marks the monkey as airborne.
                        if (self.Animator.AnimationPlaying == "chargeJump" && self.Animator.AnimationFinished)
						{
							gravity.force = -10;
                            Gravity gg = gravity;
                            // Zero pull settings apply during this jump. bulletDamage sets them
                            // back to 0.3.
                            gravity.PullDelay = pullDelayWhenComingDown = 0f;
                            gg.MaxPull = pullDelayWhenComingDown;
							self.Animator.setAnimation("fall", false);
							p.Y -= 1;
                            int sfxVariant = (1 + Utility.Round(Utility.Randomize(1)));
                            AudioManager.PlaySound("LavAMonkeyYellowJumpToCeiling", "sndLavaMonkeyJump" + sfxVariant);
						}
						if (self.Animator.AnimationPlaying == "fall")
						{
							// Catches the ceiling when it is no longer rising, or is falling, and
							// touches the top. It then waits 45 updates before crawling, longer
							// than the 15 after a jump that hits a ceiling.
							if (gravity.force <= 0 && gravity.collision[1])
							{
								gravity.active = false;
                                self.Animator.setAnimation("grabCeiling", false);
                                status = "climbCeiling";
								actionCooldown = 45;
                                ReuseSprite e = level.effects.CreateLandingDust(self.X, self.Y - 98, self.Layer);
                                if (e != null)
                                    e.angle = Utility.ToRadians(180);
                                AudioManager.PlaySound("LavaMonkeyYellowGrabCeiling", "sndOtusLand");

                            }
						}

						break;
                    // Hangs on a wall until the cooldown ends. It then jumps away from the wall,
                    // upward as well if the hero is higher.
                    case "grabWall":
                    {
						actionCooldown--;
						if (actionCooldown <= 0)
						{
							status = "jumping";
                            animations.setAnimation(3, true);
                            actionCooldown = 5;
							gravity.active = true;
							if (level.hero.Y < pos.Y)
							{
								// NextDouble is in [0, 1), so the upward force is between 3 and 5,
								// and the horizontal speed below is between 2 and 4.
								gravity.force = -(float)(3 + GameInfo.random.NextDouble() * 2);
							}
							if (p.flipped == SpriteEffects.None)
							{
								// A first one-pixel step away from the wall before velocity takes
								// over.
								pos.X -= 1;
								velocity = -(float)(2 + GameInfo.random.NextDouble() * 2);
							} else
							{
								pos.X += 1;
                                velocity = (float)(2 + GameInfo.random.NextDouble() * 2);
                            }
						}


                    }
                        break;
                    case "die":
                        velocity = 0;
                        gravity.active = false;
                        // Waits for the hurt animation (index 2) to finish. It then explodes above
                        // the lava layer when the level has one, otherwise on its own layer, and
                        // removes the sprite.
                        if (animations.CurrentAnimation == 2 && animations.AnimationFinished)
                        {
                            SpriteList chosenLayer = self.Layer;
                            if (level.layerDictionary.ContainsKey("aboveLavaLayer"))
                                chosenLayer = level.layerDictionary["aboveLavaLayer"];
                            //explode
                            level.effects.CreateExplosionCentered(new Vector2(self.X, self.CenterY), chosenLayer, Color.YellowGreen);
                            self.destroy();
                        }
                        break;
                    default:
						break;
				}

				// Catches deaths from any path. It starts the hurt animation only if it is not
				// already playing, and it releases a hero still held.
				if (health <= 0) {
					status = "die";
					if (animations.CurrentAnimation != 2) {
						AudioManager.PlaySound("LavaMonkeyYellowDie", "strike");
						animations.setAnimation(2, true);
					}
	                if (isHeroGrabbed) {
	                    isHeroGrabbed = false;
	                    Input input = Input.State;
	                    ReleaseHero(input);
	                }
	            }
			}
            UpdateFlashEffect();
            // The cast truncates toward zero, so pos.X of 10.9 becomes 10 and -0.5 becomes 0.
            self.X = (int)pos.X;
        }

        /// <summary>
        /// Frees a held hero. The input lock is cancelled and control passes from the platform
        /// movement to the stun movement. The hero is flung at 7 speed, then made visible,
        /// unflashed and able to move.
        /// </summary>
        void ReleaseHero(Input input)
        {
            isHeroGrabbed = false;
            HeroStunned st = heroMovement.StunMove;
            heroMovement.InputDisabled.CancelRequest("lavamonkey");
            heroMovement.active = false;
            st.active = true;
            if (self.IsFlipped)
            {
                // The hero is flung the way the monkey faces, the opposite of the monkey's own
                // escape hop.
                st.SetVelocity(self, -7f);
            }
            else
            {
                st.SetVelocity(self, 7f);
            }
            heroMovement.gravity.active = true;
            // CheckGrabHero refuses a grab while the platform movement is inactive.
            st.PerformRecover(input);
            heroMovement.self.Visible = true;
            heroMovement.ShaderFlashDelay = 0;
            heroMovement.self.TexRenderer.SetUseEffect(false);
            heroMovement.DisableOnlyMovement = false;
        }
        //Jump back into apes if hit a wall while jumping with velocity left / right
        void WallKick(float dustAngle)
        {
            // Undoes the step that entered the wall before reversing at a fixed speed of 3.
            pos.X -= velocity;
            self.X = (int)pos.X;
            numberOfWallKicks++;
            if (velocity > 0)
            {
                velocity = -3;
            }
            else
            {
                velocity = 3;
            }
            if (hero.Y < self.Y)
            {
                // When the hero is higher it always hops 2 to 3 units. Otherwise each kick in a
                // row adds one, for example -1 on the first kick and -4 on the fourth, clamped so
                // it never exceeds 9.
                gravity.force = -(2 + Utility.Randomize(1));
            }
            else
            {
                gravity.force = -(numberOfWallKicks + Utility.Randomize(1));
                gravity.force = Utility.Clamp(gravity.force, -9, 0);
            }
            AudioManager.PlaySound("LavaMonkeyYellowWallKick", "jumpHard");
            ReuseSprite dustEffect = level.effects.CreateLandingDust(self.X, self.CenterY, self.Layer);
            if (dustEffect != null) {
                dustEffect.setOriginMiddle();
                dustEffect.angle = dustAngle;
            }
            self.IsFlipped = !self.IsFlipped;
        }

        /// <summary>
        /// Wakes an inactive monkey and starts the charge. The jumpToCeiling state launches when
        /// the charge animation ends.
        /// </summary>
        public void JumpToCeiling() {
            active = true;
            self.Animator.setAnimation("chargeJump", false);
            status = "jumpToCeiling";
        }

        #region Grab hero functions
        /// <summary>
        /// Grabs only a hero who is in normal movement, not already held, flashing or hurt. The
        /// hero is in reach when the centers are under 24 pixels apart or the bodies touch.
        /// </summary>
        void CheckGrabHero()
        {
            //Do not grab the hero while in stun or other movements...
            if (heroMovement.animator.CurrentAnimation != 17
                && heroMovement.flashingDelay <= 0 && heroMovement.hurtDelay <= 0 && heroMovement.active == true)
            {
                float dist = Geometry.PointDistance(hero.Center, self.Center);
                if (dist < 24 || self.CollidesWith(level.hero))
                {
                    GrabHero();
                }
            }
        }
        /// <summary>
        /// Seizes the hero if not already holding one and still alive. Both bodies are first pushed
        /// out of walls, and the grab is cancelled if they cannot fit.
        /// </summary>
        void GrabHero()
        {
            if (!isHeroGrabbed)
            {
                if (health > 0)
                {
                    MoveOutOfCollisions moveOutOfCollisions = new MoveOutOfCollisions(gravity, level.heroMove.gravity);
					bool success = moveOutOfCollisions.Grow();
					if (!success)
						return; //failed to grow
                    isHeroGrabbed = true;
                    grabHp = 5;
                    // The grab costs the hero 30 health.
                    heroMovement.HurtPlayer(30, false, false, true, 0);
                    gravity.active = true;
                    // Carries the hero through platforms after a short upward hop of -6.
                    gravity.IgnorePlatforms = true;
                    gravity.force = -6;
                    velocity = 0;
                    status = "grabHero";
                    heroMovement.TeleportGunnerOut();
                    AudioManager.PlaySound("LavaMonkeyYellowGrabHero", "sndGrab");
                    CreateWhiteCircleEffect(hero.collisionRect.Center.X, hero.collisionRect.Center.Y, 1f);
                    animations.setAnimation(1, true);
                    hero.IsFlipped = self.IsFlipped;
                    hero.Y = self.CenterY + 40;
                    heroMovement.DisableOnlyMovement = true;
                    heroMovement.animator.setAnimation(17, false);
                }
            }
        }
		/// <summary>
		/// Positions the hero beside the monkey and pushes both sprites out of walls together,
		/// restoring both original positions if they are squeezed from both sides.
		/// </summary>
		struct MoveOutOfCollisions
		{
			readonly Gravity apeGravity;
			readonly Gravity heroGravity;
			readonly Vector2 origPos;
			readonly Vector2 origHeroPos;
			bool aborted;
			public MoveOutOfCollisions(Gravity apeGravity, Gravity heroGravity)
			{
				this.apeGravity = apeGravity;
				this.heroGravity = heroGravity;
				this.origPos = apeGravity.self.Pos;
				this.origHeroPos = heroGravity.self.Pos;
				this.aborted = false;
			}
			/// <summary>
			/// Places the hero 24 pixels to the side the monkey faces. Each pair of loops then
			/// shifts both one pixel at a time away from a blocked side. It aborts if the opposite
			/// side becomes blocked, so a gap too narrow for both fails.
			/// </summary>
			public bool Grow()
			{
				aborted = false;
				TextureSprite ape = apeGravity.self;
				TextureSprite hero = heroGravity.self;
				if(ape.IsFlipped)
					hero.X = ape.X + 24;
				else
                    hero.X = ape.X - 24;
				// Only the hero's left side is checked here, while both bodies are checked on the
				// right.
				while (heroGravity.CheckLeft())
				{
					ape.X++;
					hero.X++;
					if (heroGravity.CheckRight() || apeGravity.CheckRight())
					{
						Abort();
						break;
					}
				}
				while (heroGravity.CheckRight() || apeGravity.CheckRight())
				{
					ape.X--;
					hero.X--;
					if (heroGravity.CheckLeft() || apeGravity.CheckLeft())
					{
						Abort();
						break;
					}
				}

				// Y grows downward, so a blocked top pushes both down and a blocked bottom pushes
				// both up.
				while (heroGravity.CheckTop() || apeGravity.CheckTop())
				{
					ape.Y++;
					hero.Y++;
					if (heroGravity.CheckBottom() || apeGravity.CheckBottom())
					{
						Abort();
						break;
					}
				}
				while (heroGravity.CheckBottom() || apeGravity.CheckBottom())
				{
					ape.Y--;
					hero.Y--;
					if (heroGravity.CheckTop() || apeGravity.CheckTop())
					{
						Abort();
						break;
					}
				}
				return !aborted;
			}
			void Abort()
			{
                // Both sprites go back to where they stood before Grow moved them.
                apeGravity.self.SetPosition(origPos);
                heroGravity.self.SetPosition(origHeroPos);
				aborted = true;
			}
		}
		#endregion
		#region Lava kill functions
		/// <summary>
		/// Returns true if the sprite overlaps any enemy-list sprite carrying spikes, an
		/// instant-death area or lava. It stops at the first match, so lava plays its splash only
		/// when it is the match found.
		/// </summary>
		bool CheckForHazard(Sprite parent)
        {
            foreach (Sprite s in level.enemyList.Values)
            {
                if (parent.collisionRect.Intersects(s.collisionRect))
                {
                    foreach (SpriteAnimator item in s.SpriteAnimators)
                    {
                        SpikeMovement spk = item as SpikeMovement;
                        if (spk != null)
                            return true;
                        InstaDeathArea ida = item as InstaDeathArea;
                        if (ida != null)
                            return true;
                        LavaMovement lm = item as LavaMovement;
                        if (lm != null)
                        {
                            AudioManager.PlaySound("LavaMonkeyYellowSplash", "splash");
                            SpriteList workLayer = level.layerDictionary["lavalayer"];
                            // The splash is placed 10 pixels above the lava sprite's Y, on the
                            // layer named "lavalayer".
                            level.effects.CreateLavaSplash(new Vector2(self.X, s.Y - 10), workLayer);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
