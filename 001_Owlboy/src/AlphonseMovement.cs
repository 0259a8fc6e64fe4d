/*
 * Runs one boss enemy as a per-frame state machine: Update switches on status, and public methods
 * such as StartBattle, StartCarry, DropFromGawk, Jump and ExitTurretDefeated move it between
 * states. LoadAdditionalContent must run before the battle, because the Flying, Falling, cover and
 * lid states read the GawkJuane carrier, the crashed ship and the lid it looks up. In battle the
 * enemy is carried (Flying), drifts toward targetX, aims a separate arm sprite at the target and
 * fires bullet spreads. Losing all health drops it (Falling). On landing it starts an event or
 * runs to the lid and hides (RunningForCover, TakeCover, Hiding) until a game flag calls it out
 * again (ExitLid). cutsceneId counts these landings and makes later volleys and turret settings
 * heavier.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.Shaders;
using System;

namespace Owlboy
{
    public class AlphonseMovement : BaseEnemyMovement
    {
        private Gravity gravity;

        private Sprite target;

        public TextureSpriteAnimator animations;

        private Random random;

        private float hspeed;

        private float aimAngle;

        private TextureSprite sprGawk;

        private TextureSprite sprArms;

        private TextureSpriteAnimator gawkAnims;

        private TextureSpriteAnimator armAnims;

        private SpriteList currentLayer;

        /// <summary>
        /// Frames left before the arm starts its fire animation while Flying; it counts down once
        /// per Flying update and is reset to 180 after each volley and by StartCarry.
        /// </summary>
        private int shootTimer = 150;

        /// <summary>
        /// Latch that keeps Shoot to one call while the arm animation stays on frame 2 across
        /// several updates; it clears once the frame moves on.
        /// </summary>
        private bool hasShot;

        /// <summary>
        /// Set only by ExitTurretDefeated; when true, leaving the lid does not call the carrier
        /// back, so the enemy ends on the ground in Idle.
        /// </summary>
        private bool beaten;

        private GawkJuane gawkMove;

        /// <summary>
        /// About sin(45°). Aim angles whose sine is past it either way pick the down or up pose
        /// instead of the straight one.
        /// </summary>
        private const float TURN_THRESHOLD = 0.707106f;

        /// <summary>
        /// Starts at 0 and goes up by one on each landing in Falling. Shoot reads values 1 and 2
        /// for wider volleys, and the turret gets 1 + cutsceneId shots. DropFromGawk(true) jumps it
        /// to 3, so that landing skips the turret.
        /// </summary>
        private int cutsceneId;

        /// <summary>
        /// Horizontal goal while Flying; it is picked again at random after each volley.
        /// </summary>
        private int targetX;

        /// <summary>
        /// Height the carrier flaps to stay near while Flying.
        /// </summary>
        private int targetY;

        private Status status;

        private GameMovements.CrashedPirateShipMovement pirateShipCrash;

        private PirateLid pirateLid;

        public AlphonseMovement(SpriteHandler spriteHandler, TextureSprite self, Gravity g, TextureSpriteAnimator anims, Sprite target, SpriteList currentLayer) : base(spriteHandler, self)
        {
            // Kept so the arm, bullets and muzzle flash are created on the same layer.
            this.currentLayer = currentLayer;
            active = true;
            gravity = g;
            animations = anims;
            this.target = target;
            health = 15;
            flashDelay = 0;
            enemyDamage = 20;
            heroCollisionSoundEffect = "strike2";
            random = new Random();
            AlwaysPush = false;
            InvulnerableToPunch = true;
            KnockOutHero = true;
            // Animation 4 is the pose set whenever the enemy lands and goes Idle.
            animations.setAnimation(4, force: false);
            targetX = 8670;
            targetY = 1550;
            // The gun arm is a separate sprite. Update positions it relative to the body each
            // Flying frame, and it stays hidden until StartCarry.
            sprArms = TextureSprite.CreateSprite(level, "levels//level2//spralphonsegun90x51", 90, 51, 1450, 8670, currentLayer, addToLayer: true);
            sprArms.origin = new Vector2(13f, 32f);
            sprArms.Visible = false;
            // One shader instance is shared by body and arm, so a hit flashes both together.
            flashEffect = new FullColorShader(_spriteHandler, Color.White);
            self.Shader = flashEffect;
            sprArms.Shader = flashEffect;
            // Arm animations 0 and 1 are the fire sequences watched in Update. Animation 2 is the
            // resting pose the arm returns to after each volley.
            armAnims = new TextureSpriteAnimator(spriteHandler, 3);
            armAnims.setAnimationDetails(0, 6, 0, 0, 0.05f);
            armAnims.setAnimationDetails(1, 7, 0, 0, 0.05f);
            armAnims.setAnimationDetails(2, 1, -1, 0, 0.1f);
            armAnims.active = true;
            sprArms.AddAnimator(armAnims);
            armAnims.setAnimation(2, force: false);
            movementType = "AlphonseMovement";
            status = Status.Idle;
        }

        public override void LoadAdditionalContent()
        {
            // Each lookup is guarded, so without these entries the fields stay null. StartBattle,
            // DropFromGawk and the Flying state need GawkJuane, and the cover and lid states need
            // the ship and lid.
            if (level.npcList.ContainsKey("GawkJuane"))
            {
                sprGawk = (TextureSprite)level.npcList["GawkJuane"];
                gawkMove = sprGawk.MustGetAnimator<GawkJuane>();
                gawkAnims = sprGawk.MustGetAnimator<TextureSpriteAnimator>();
            }

            if (level.npcList.ContainsKey("CrashedPirateShip"))
            {
                pirateShipCrash = level.npcList["CrashedPirateShip"].MustGetAnimator<GameMovements.CrashedPirateShipMovement>();
                // Read whenever CrashedPirateShip exists, with no check of its own for the
                // PirateLid key.
                pirateLid = level.npcList["PirateLid"].MustGetAnimator<PirateLid>();
            }

            base.LoadAdditionalContent();
        }

        public override void bulletDamage(GameMovements.BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // When inactive the whole hit is ignored: no damage, flash or sound.
            if (active)
            {
                // Set before the base call so the bullet that hit is destroyed, not passed
                // through.
                bulletCollision = BulletCollisionType.Destroy;
                if (health > 0)
                {
                    // Each hit takes at most 5 health. A 12-damage hit moves 15 to 10, so a full
                    // bar needs at least three hits.
                    if (damage > 5)
                    {
                        health -= 5;
                    }
                    else
                    {
                        health -= damage;
                    }

                    // Only reached while health was still above 0 before this hit, so the drop
                    // starts once even if later hits keep landing.
                    if (health <= 0)
                    {
                        DropFromGawk();
                    }
                }

                // Flash, sound, shake and steam still play after health is gone, so hits during
                // the fall still give feedback.
                flashDelay = 7;
                AudioManager.PlaySound("hitAlphonse", "sndHit");
                SetShakeAmount(3f, 3f);
                CreateHitSteamEffect(self.X, self.CenterY);
                base.bulletDamage(bullet, parent, damage, isProjectile);
            }
        }

        /// <summary>
        /// Switches to Falling and sends the carrier away. The landing is handled in Update once
        /// the ground is touched with animation 10 still set.
        /// </summary>
        public void DropFromGawk(bool skippedBattle = false)
        {
            status = Status.Falling;
            animations.setAnimation(10, force: false);
            sprArms.Visible = false;
            gawkMove.FlyAway();
            // Setting 3 makes the next landing go straight to cover with no turret. cutsceneId is
            // then incremented to 4.
            if (skippedBattle)
            {
                cutsceneId = 3;
            }
        }

        public void StartBattle()
        {
            active = true;
            sprGawk.Visible = true;
            status = Status.WaitingForGawk;
            // The pickup point is 16 px behind the enemy, on the side opposite its facing.
            int x = self.X - 16;
            if (self.IsFlipped)
            {
                x = self.X + 16;
            }
            gawkMove.GetAlphonse(x, 1200, hurry: false);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            UpdateFlashEffect();
            TextureSprite textureSprite = parent as TextureSprite;
            // Base update and the flash countdown above still run while inactive; only the state
            // machine is skipped.
            if (!active)
            {
                return;
            }

            switch (status)
            {
                case Status.Flying:
                    // Above the goal height (smaller Y), the carrier moves from flap animation 0
                    // to 1 at frame 5. At or below it, animation 0 resumes and gives a -5 force
                    // impulse at frame 0. This keeps the enemy bobbing near targetY.
                    if (textureSprite.Y < targetY)
                    {
                        if (gawkAnims.CurrentAnimation == 0 && gawkAnims.CurrentFrame == 5)
                        {
                            gawkAnims.setAnimation(1, force: false);
                        }
                    }
                    else
                    {
                        if (gawkAnims.CurrentAnimation == 1)
                        {
                            gawkAnims.setAnimation(0, force: false);
                        }

                        // The force > -2 check stops a new impulse from stacking while the last
                        // one is still strong.
                        if (gawkAnims.CurrentAnimation == 0 && gawkAnims.CurrentFrame == 0 && gravity.force > -2f)
                        {
                            gravity.force = -5f;
                            gravity.PullDelay = (gravity.MaxPull = 0.16f);
                        }
                    }

                    // hspeed changes by 0.05 per frame toward targetX, capped at about ±2. From 0
                    // it takes 40 frames to reach 2.
                    if (targetX < textureSprite.X)
                    {
                        if (hspeed > -2f)
                        {
                            hspeed -= 0.05f;
                        }
                    }
                    else if (hspeed < 2f)
                    {
                        hspeed += 0.05f;
                    }

                    // The aim is taken from the arm's position, not the body, so bullets start
                    // from the gun.
                    aimAngle = Geometry.PointDirectionFast(sprArms.Position, target.Center);
                    {
                        float aimSin = Geometry.Sin(aimAngle);
                        SetAimAnimation(aimSin);
                        if (target.X < textureSprite.X)
                        {
                            // Facing left puts the carrier 18 px to the right and mirrors the
                            // sprite. The arm angle gets +π so the mirrored arm art still points
                            // at the target.
                            sprGawk.X = textureSprite.X + 18;
                            sprArms.X = textureSprite.X + 2;
                            sprArms.angle = aimAngle + (float)Math.PI;
                            textureSprite.flipped = SpriteEffects.FlipHorizontally;
                        }
                        else
                        {
                            sprGawk.X = textureSprite.X - 18;
                            sprArms.X = textureSprite.X - 2;
                            sprArms.angle = aimAngle;
                            textureSprite.flipped = SpriteEffects.None;
                        }

                        // The cast truncates, so any |hspeed| below 1 moves nothing. For example,
                        // 0.95 gives 0 px and 1.4 gives 1 px.
                        textureSprite.X += (int)hspeed;
                        sprGawk.Y = textureSprite.Y - 90;
                        sprArms.Y = textureSprite.Y - 58;
                        sprGawk.flipped = textureSprite.flipped;
                        sprArms.flipped = textureSprite.flipped;
                        sprArms.zOrder = int.MaxValue;
                        shootTimer--;
                        // The fire animation starts only once per countdown; the check on
                        // CurrentAnimation keeps it from restarting every frame.
                        if (shootTimer <= 0 && armAnims.CurrentAnimation != 0)
                        {
                            armAnims.setAnimation(0, force: false);
                        }

                        if (animations.CurrentAnimation == 7 && animations.AnimationFinished)
                        {
                            animations.setAnimation(9, force: true);
                        }

                        // The shot fires on arm frame 2 of either fire animation, and the body is
                        // forced to pose 7 for the recoil.
                        if (armAnims.CurrentAnimation == 0 || armAnims.CurrentAnimation == 1)
                        {
                            if (armAnims.CurrentFrame == 2)
                            {
                                if (!hasShot)
                                {
                                    Shoot();
                                    animations.setAnimation(7, force: true);
                                    hasShot = true;
                                }
                            }
                            else
                            {
                                hasShot = false;
                            }

                            // After the volley the arm rests and the timer restarts at 180. The
                            // new targetX depends on the target's side of 8600: 232 * NextDouble
                            // adds 0–231, giving 8400–8631 or 8600–8831.
                            if (armAnims.AnimationFinished)
                            {
                                hasShot = false;
                                armAnims.setAnimation(2, force: false);
                                shootTimer = 180;
                                if (target.X < 8600)
                                {
                                    targetX = 8400 + (int)(232.0 * random.NextDouble());
                                }
                                else
                                {
                                    targetX = 8600 + (int)(232.0 * random.NextDouble());
                                }
                            }
                        }
                    }
                    break;
                case Status.Falling:
                    // The animation 10 check makes this run once per fall, because the branch sets
                    // animation 4 right away.
                    if (gravity.collision[Gravity.DOWN] && animations.CurrentAnimation == 10)
                    {
                        animations.setAnimation(4, force: false);
                        // First landing: the event runs once per save through the skip flag. On
                        // later play-throughs it goes straight to cover and the turret starts.
                        if (cutsceneId == 0)
                        {
                            if (!GameInfo.ScreenManager.GameSession.CheckSkipFlag("alpEnteredShip1"))
                            {
                                StartEvent("Dungeon1\\PirateBattle\\alphonse_beaten");
                                GameInfo.ScreenManager.GameSession.AddSkipFlag("alpEnteredShip1");
                            }
                            else
                            {
                                StartRunningForCover();
                                pirateShipCrash.ActivateTurret();
                            }
                        }
                        else
                        {
                            // cutsceneId 1 gives 2 turret shots at 0.075, and 2 gives 3 shots at
                            // 0.05.
                            if (cutsceneId != 3)
                            {
                                pirateShipCrash.SetTurretShots(1 + cutsceneId, 0.1f - cutsceneId * 0.025f);
                                pirateShipCrash.ActivateTurret();
                            }

                            StartRunningForCover();
                        }

                        cutsceneId++;
                    }
                    break;
                case Status.RunningForCover:
                    // The enemy moves only while animation index 5 is current, which
                    // StartRunningForCover sets.
                    animations.PlayAnimation("run", force: false, 0);
                    if (animations.CurrentAnimation == 5)
                    {
                        int runSpeed = 2;
                        // Runs 2 px per frame toward the lid's X and snaps onto it when it gets
                        // there or passes it. Then a -5 force jump starts TakeCover.
                        if (self.X > pirateLid.self.X)
                        {
                            self.X -= runSpeed;
                            self.IsFlipped = true;
                            if (self.X <= pirateLid.self.X)
                            {
                                self.X = pirateLid.self.X;
                                status = Status.TakeCover;
                                gravity.force = -5f;
                                animations.setAnimation(10);
                            }
                        }
                        else
                        {
                            self.X += runSpeed;
                            self.IsFlipped = false;
                            if (self.X >= pirateLid.self.X)
                            {
                                self.X = pirateLid.self.X;
                                status = Status.TakeCover;
                                gravity.force = -5f;
                                animations.setAnimation(10);
                            }
                        }
                    }
                    break;
                case Status.TakeCover:
                    animations.setAnimation(10);
                    // Once the jump brings the sprite above the lid (smaller Y), it is hidden and
                    // gravity is turned off so it stays put while inside.
                    if (animations.CurrentAnimation == 10 && self.Y < pirateLid.self.Y)
                    {
                        self.Alpha = 0f;
                        self.Visible = false;
                        status = Status.Hiding;
                        gravity.active = false;
                        pirateLid.self.Animator.setAnimation("enter", force: false);
                    }
                    break;
                case Status.Hiding:
                    // The flag is removed as soon as it is seen, so one setting gives exactly one
                    // exit.
                    if (level.CurrentPlayerInfo.gameFlags.ContainsKey("gawk_get_alphonse"))
                    {
                        level.CurrentPlayerInfo.gameFlags.Remove("gawk_get_alphonse");
                        status = Status.ExitLid;
                        pirateLid.self.Animator.setAnimation("exit", force: true);
                    }
                    break;
                case Status.ExitLid:
                    {
                        TextureSpriteAnimator animator = pirateLid.self.Animator;
                        // ChangedFrameTo fires on the single update where lid animation 2 reaches
                        // frame 5. That is when the enemy reappears at the lid with gravity back
                        // on and zero force.
                        if (animator.CurrentAnimation == 2 && animator.ChangedFrameTo(5))
                        {
                            self.Visible = true;
                            self.Alpha = 1f;
                            self.IsFlipped = true;
                            gravity.active = true;
                            gravity.force = 0f;
                            self.SetPosition(pirateLid.self.Pos);
                            animations.setAnimation(10, force: true);
                            if (!beaten)
                            {
                                gawkAnims.setAnimation("spin", force: false);
                                gawkMove.self.IsFlipped = true;
                                // Same ±16 px pickup offset as StartBattle, but with hurry set.
                                int xCarry = self.X - 16;
                                if (self.IsFlipped)
                                {
                                    xCarry = self.X + 16;
                                }
                                gawkMove.GetAlphonse(xCarry, 1200, hurry: true);
                            }
                        }
                        // The gravity.active check keeps this landing test from running while
                        // still hidden. The enemy goes Idle only after it has come out and touched
                        // the ground.
                        if (gravity.active && gravity.CheckBottom(self) && animations.CurrentAnimation == 10)
                        {
                            animations.setAnimation(4, force: false);
                            status = Status.Idle;
                        }

                        break;
                    }
                case Status.ExitRoom:
                    {
                        hspeed = Utility.StepTowards(hspeed, 0.1f);
                        textureSprite.X += (int)hspeed;
                        // Force is read before CheckBottom and written back after. The landing
                        // frame then still moves the sprite down by the earlier fall speed and
                        // keeps that force.
                        float force = gravity.force;
                        if (gravity.CheckBottom(self))
                        {
                            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.05f);
                            level.cam.SetWildShake(6, 0.5f, 3);
                            AudioManager.PlaySound("alphonseSmashGround", "guardianPullAway");
                            CreateFloorRubble();
                            status = Status.Idle;
                            textureSprite.Y += (int)force;
                            gravity.force = force;
                            // The landing also sets off the level's hole-under-ship routine along
                            // with the flash, shake and rubble.
                            level.portedLuaFunctions.CreateHoleUnderPirateShip();
                        }
                        break;
                    }
                case Status.JumpToButton:
                    hspeed = Utility.StepTowards(hspeed, 0.1f);
                    textureSprite.X += (int)hspeed;
                    if (gravity.CheckBottom(self))
                    {
                        // Needs a HeavyButton1 entry in npcList when the jump lands.
                        HeavyButton heavyButton = level.npcList["HeavyButton1"].MustGetAnimator<HeavyButton>();
                        heavyButton.PressButton();
                        animations.setAnimation(4);
                        status = Status.Idle;
                    }
                    break;
                case Status.Jump:
                    hspeed = Utility.StepTowards(hspeed, 0.1f);
                    textureSprite.X += (int)hspeed;
                    if (gravity.CheckBottom(self))
                    {
                        animations.setAnimation(4);
                        status = Status.Idle;
                    }
                    break;
                case Status.Running:
                    // The stride is applied only on the update where the animation frame changes,
                    // not on every update.
                    if (animations.CurrentFrame != animations.LastFrame)
                    {
                        int stepDistance = 0;
                        // One cycle of six frames moves 12+16+10 px twice, 76 px in all. Frames 0
                        // and 3 are footfalls: offset 0 with sound and dust. The other frames
                        // raise the sprite by 4–5 px.
                        switch (animations.CurrentFrame)
                        {
                            case 0:
                                stepDistance = 12;
                                self.offsetY = 0;
                                AudioManager.PlaySound("alphonseBattleStep", "stepGrass1");
                                TextureSprite firstFootDust = TextureSprite.CreateSprite(level, "Effects\\feetDust_16x9_strip5", 16, 9, self.X, self.collisionRect.Bottom - 13, self.Layer, addToLayer: true);
                                firstFootDust.IsFlipped = self.IsFlipped;
                                firstFootDust.AddAnimator(new LightweightAnimator(level, firstFootDust, 5, 0.06f, loops: true, oneTimeOnly: true));
                                break;
                            case 1:
                                stepDistance = 16;
                                self.offsetY = -5;
                                break;
                            case 2:
                                stepDistance = 10;
                                self.offsetY = -4;
                                break;
                            case 3:
                                stepDistance = 12;
                                self.offsetY = 0;
                                AudioManager.PlaySound("alphonseBattleStep", "stepGrass1");
                                TextureSprite secondFootDust = TextureSprite.CreateSprite(level, "Effects\\feetDust_16x9_strip5", 16, 9, self.X, self.collisionRect.Bottom - 13, self.Layer, addToLayer: true);
                                secondFootDust.IsFlipped = self.IsFlipped;
                                secondFootDust.AddAnimator(new LightweightAnimator(level, secondFootDust, 5, 0.06f, loops: true, oneTimeOnly: true));
                                break;
                            case 4:
                                stepDistance = 16;
                                self.offsetY = -5;
                                break;
                            case 5:
                                stepDistance = 10;
                                self.offsetY = -4;
                                break;
                        }
                        if (!self.IsFlipped)
                        {
                            self.X += stepDistance;
                        }
                        else
                        {
                            self.X -= stepDistance;
                        }
                    }
                    break;
            }
            // The flash shader is on only while flashDelay is positive, which bulletDamage sets to
            // 7.
            self.SpriteRenderer.SetUseEffect(flashDelay > 0);
            // Copies the body offset so shaking moves the arm with the body.
            sprArms.Offset = self.Offset;
        }

        /// <summary>
        /// Turns the enemy into a pickup: it becomes inactive and is removed from enemyList so it
        /// no longer counts as an enemy. A PickUpNPC animator must be on the sprite; a
        /// GunnerAlphonseMovement animator is turned on only if present.
        /// </summary>
        public void EnablePickup()
        {
            level.guiUpdater.CreateAlphonseFlameBar();
            self.MustGetAnimator<PickUpNPC>().active = true;
            Option<GunnerAlphonseMovement> option = self.TryGetAnimator<GunnerAlphonseMovement>();
            if (option.HasValue)
            {
                option.Value.active = true;
                option.Value.SetGuiFlameBar();
            }
            active = false;
            if (level.enemyList.ContainsKey(self.spriteID))
            {
                level.enemyList.Remove(self.spriteID);
            }
        }

        public void PlaceIdle(int x, int y)
        {
            self.SetPosition(x, y);
            status = Status.Idle;
            animations.setAnimation("idle", force: false);
            self.offsetY = 0;
            // Negative zOrder here, unlike the int.MaxValue given to the arm.
            self.zOrder = -100;
        }

        public void StartRunning()
        {
            animations.setAnimationSpeed("run", 0.07f);
            status = Status.Running;
            animations.setAnimation("run", force: false);
        }

        /// <summary>
        /// vs becomes the gravity force and hs the horizontal speed; the Jump state applies hs each
        /// frame until landing.
        /// </summary>
        public void Jump(float hs, float vs)
        {
            animations.setAnimation(10);
            gravity.force = vs;
            hspeed = hs;
            status = Status.Jump;
            gravity.MaxFallSpeed = 12f;
            gravity.MaxPull = (gravity.PullDelay = 0.3f);
            AudioManager.PlaySound("alphonseBattleJump", "jumpHard");
            level.effects.CreateLandingDust(self.X, self.Y - 13, self.Layer);
        }

        public void JumpToButton()
        {
            animations.setAnimation(10);
            gravity.force = -6f;
            // Fixed leftward arc; the button is pressed when it lands.
            hspeed = -4.7f;
            status = Status.JumpToButton;
            gravity.MaxFallSpeed = 12f;
            gravity.MaxPull = (gravity.PullDelay = 0.3f);
        }

        public void JumpAndExitRoom()
        {
            animations.setAnimation(10);
            gravity.force = -6f;
            hspeed = -6.5f;
            status = Status.ExitRoom;
            gravity.MaxFallSpeed = 12f;
            gravity.MaxPull = (gravity.PullDelay = 0.3f);
            // Taken out of enemyList and set to zero damage so it cannot hurt the hero on the way
            // out.
            if (level.enemyList.ContainsKey(self.spriteID))
            {
                level.enemyList.Remove(self.spriteID);
            }

            enemyDamage = 0;
        }

        public void StartRunningForCover()
        {
            animations.setAnimation(5, force: false);
            status = Status.RunningForCover;
        }

        /// <summary>
        /// Opens the lid as Hiding would, but marks the enemy beaten so the carrier is not called
        /// back.
        /// </summary>
        public void ExitTurretDefeated()
        {
            status = Status.ExitLid;
            pirateLid.self.Animator.setAnimation("exit", force: true);
            beaten = true;
        }

        public void Shoot()
        {
            AudioManager.PlaySound("alphonseBattleShot", "shotgun");
            int flipSign = 1;
            if (sprArms.IsFlipped)
            {
                flipSign = -1;
            }

            SetShakeAmount(3f, 3f);
            level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.75f, 0.025f);
            level.cam.SetWildShake(3, 0.5f, 3);
            GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 7));
            // cutsceneId 1 and 2 pick wider, faster volleys; any other value uses the default.
            // Default: 3 bullets at -25, 0 and +25 degrees, speed 1. cutsceneId 1: 5 bullets from
            // -30 in 12-degree steps (to +18), speed 2. cutsceneId 2: 7 bullets from -42 (to +30),
            // speed 3.
            int shotCount = 3;
            int spreadAngle = -25;
            int spreadStep = 25;
            int startSpeed = 1;
            switch (cutsceneId)
            {
                case 1:
                    shotCount = 5;
                    spreadAngle = -30;
                    spreadStep = 12;
                    startSpeed = 2;
                    break;
                case 2:
                    shotCount = 7;
                    spreadAngle = -42;
                    spreadStep = 12;
                    startSpeed = 3;
                    break;
            }

            for (int i = 0; i < shotCount; i++)
            {
                // Each bullet starts 80 px from the arm along aimAngle and is rotated by its
                // spread offset from aimAngle.
                int x = sprArms.X + (int)(80.0 * Math.Cos(aimAngle));
                int y = sprArms.Y + (int)(80.0 * Math.Sin(aimAngle));
                TextureSprite textureSprite = TextureSprite.CreateSprite(level, "alphonseBullet_strip4", 32, 20, x, y, currentLayer, addToLayer: true);
                textureSprite.SetCollisionDefinition(-4, -4, 8, 8);
                textureSprite.setOriginMiddle();
                textureSprite.CreateAnimations(level, 1, active: true);
                textureSprite.DefineAnimation(4, -1, 0, 0.1f);
                textureSprite.angle = aimAngle + Geometry.Rad(spreadAngle);
                spreadAngle += spreadStep;
                FireBulletSmall fireballMovement = new FireBulletSmall(level, textureSprite, startSpeed);
                textureSprite.AddAnimator(fireballMovement);
                textureSprite.spriteID = GameInfo.UniqueSpriteId;
                // Bullets go into the enemy list with unique IDs, so the level treats them as
                // hostile objects.
                level.AddToEnemyList(textureSprite);
            }

            // When flipped, the arm angle is aimAngle+π. The -1 sign undoes that, since -cos(θ+π)
            // = cos θ, so the flash still lands 92 px along the true aim.
            Vector2 muzzlePos = new Vector2(sprArms.X + (int)(flipSign * 92f * Math.Cos(sprArms.angle)), sprArms.Y + (int)(flipSign * 92f * Math.Sin(sprArms.angle)));
            TextureSprite muzzleFlash = TextureSprite.CreateSprite(level, "Effects\\fireSpread_56x114_strip8", 56, 114, (int)muzzlePos.X, (int)muzzlePos.Y, currentLayer, addToLayer: true);
            muzzleFlash.angle = sprArms.angle + Geometry.Rad(180);
            muzzleFlash.setOriginMiddle();
            muzzleFlash.IsFlipped = !self.IsFlipped;
            muzzleFlash.zOrder = 20000;
            muzzleFlash.spriteID = "fireSpreadBullet" + GameInfo.UniqueSpriteId;
            level.AddToBulletList(muzzleFlash);
            LightweightAnimator flashAnimator = new LightweightAnimator(level, muzzleFlash, 8, 0.09f, loops: false, oneTimeOnly: true);
            muzzleFlash.AddAnimator(flashAnimator);
            // The destroyer removes the flash after its 8-frame one-shot animation.
            muzzleFlash.AddAnimator(new LightweightAnimatorDestroyer(level, muzzleFlash, flashAnimator, 8));
        }

        /// <summary>
        /// Starts the carried phase: the arm is shown beside the body, health is refilled to 15 and
        /// the first shot waits 180 frames.
        /// </summary>
        public void StartCarry()
        {
            sprArms.Visible = true;
            if (self.IsFlipped)
            {
                sprArms.SetPosition(self.X - 2, self.Y - 58);
            }
            else
            {
                sprArms.SetPosition(self.X + 2, self.Y - 58);
            }
            animations.setAnimation(9, force: false);
            status = Status.Flying;
            gravity.active = true;
            health = 15;
            self.Visible = true;
            self.Alpha = 1f;
            shootTimer = 180;
        }

        /// <summary>
        /// Example: aiming straight down, angle π/2, sine 1 &gt; 0.707 gives pose 8. Level aim,
        /// sine 0, gives pose 7.
        /// </summary>
        private void SetAimAnimation(float sinAngle)
        {
            if (sinAngle > TURN_THRESHOLD)
            {
                SetShootDownAnimation();
            }
            else if (sinAngle < -TURN_THRESHOLD)
            {
                SetShootUpAnimation();
            }
            else
            {
                SetShootStraightAnimation();
            }
        }

        private void SetShootUpAnimation()
        {
            animations.setAnimation(6, force: true);
        }

        private void SetShootStraightAnimation()
        {
            animations.setAnimation(7, force: true);
        }

        private void SetShootDownAnimation()
        {
            animations.setAnimation(8, force: true);
        }

        private void CreateFloorRubble()
        {
            // First batch: 20 pieces placed 24 px or more away along a random angle around 270
            // degrees, and thrown along that same angle.
            for (int i = 0; i < 20; i++)
            {
                int distance = 24 + Utility.Randomize(16);
                float sprayAngle = Utility.ToRadians(270) + Geometry.Rad(35 - Utility.Randomize(70));
                Vector2 position = self.Pos + Geometry.ToVector(distance, sprayAngle);
                TextureSprite rubble = TextureSprite.CreateSprite(level, "Levels\\Dungeon1\\_Pillars\\rubbleType1_19x19_strip2", 19, 19, position, self.Layer);
                rubble.setOriginMiddle();
                rubble.SetCollisionDefinition(-6, -6, 12, 12);
                // About half the pieces use the second 19 px frame of the strip, for variety.
                if (Utility.Randomize(1f) >= 0.5f)
                {
                    rubble.SetSourceRect(19, 0, 19, 19);
                }

                Vector2 velocity = Geometry.ToVector(2f + Utility.Randomize(5f), sprayAngle);
                ParticleMovement particleMovement = new ParticleMovement(level, rubble, createGravityMovement: true, velocity.X, velocity.Y, Utility.Randomize(0.5f), 0.12f);
                particleMovement.bounceFromGround = true;
                particleMovement.grav.active = true;
                particleMovement.grav.PullDelay = (particleMovement.grav.MaxPull = 0.3f);
                particleMovement.grav.force = particleMovement.vspeed;
                particleMovement.grav.FloatingPointPrecision = true;
                particleMovement.grav.Bounce = true;
                particleMovement.grav.DisableShadow = true;
                // Detectors are recalculated after the gravity settings change.
                particleMovement.grav.RecalculateDetectors(rubble, 0);
                particleMovement.IgnoreObstacles = true;
                particleMovement.rotateSpeed = -10f + Utility.Randomize(20f);
                particleMovement.frictionX = 0.02f;
                particleMovement.PlaySound = false;
                rubble.AddAnimator(particleMovement);
                FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(level, rubble, 0.05f);
                // Each piece waits 180 steps, then fades out and is destroyed.
                fadeOutAndDestroy.delaySteps = 180;
                rubble.AddAnimator(fadeOutAndDestroy);
            }

            // Second batch: 10 pieces scattered near the sprite with a small push along 90
            // degrees, the same setup otherwise.
            for (int j = 0; j < 10; j++)
            {
                int xValue = (int)(self.Pos.X + 32f - Utility.Randomize(64));
                int yValue = (int)(self.Pos.Y + Utility.Randomize(32));
                TextureSprite rubble = TextureSprite.CreateSprite(level, "Levels\\Dungeon1\\_Pillars\\rubbleType1_19x19_strip2", 19, 19, xValue, yValue, self.Layer, addToLayer: true);
                rubble.setOriginMiddle();
                rubble.SetCollisionDefinition(-6, -6, 12, 12);
                if (Utility.Randomize(1f) >= 0.5f)
                {
                    rubble.SetSourceRect(19, 0, 19, 19);
                }

                Vector2 velocity = Geometry.ToVector(Utility.Randomize(1f), Utility.ToRadians(90));
                ParticleMovement particleMovement = new ParticleMovement(level, rubble, createGravityMovement: true, velocity.X, velocity.Y, Utility.Randomize(0.5f), 0.12f);
                particleMovement.bounceFromGround = true;
                particleMovement.grav.active = true;
                particleMovement.grav.PullDelay = (particleMovement.grav.MaxPull = 0.3f);
                particleMovement.grav.force = particleMovement.vspeed;
                particleMovement.grav.FloatingPointPrecision = true;
                particleMovement.grav.Bounce = true;
                particleMovement.grav.DisableShadow = true;
                particleMovement.grav.RecalculateDetectors(rubble, 0);
                particleMovement.IgnoreObstacles = true;
                particleMovement.rotateSpeed = -10f + Utility.Randomize(20f);
                particleMovement.frictionX = 0.02f;
                particleMovement.PlaySound = false;
                rubble.AddAnimator(particleMovement);
                FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(level, rubble, 0.05f);
                fadeOutAndDestroy.delaySteps = 180;
                rubble.AddAnimator(fadeOutAndDestroy);
            }
        }

        /// <summary>
        /// Update handles every value except Idle and WaitingForGawk, which do nothing until a
        /// method call moves the enemy on.
        /// </summary>
        private enum Status
        {
            Idle,
            WaitingForGawk,
            Flying,
            Falling,
            RunningForCover,
            TakeCover,
            Hiding,
            ExitLid,
            ExitRoom,
            JumpToButton,
            Running,
            Jump
        }
    }
}
