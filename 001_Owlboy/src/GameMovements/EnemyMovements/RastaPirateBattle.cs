/*
 * Runs a two-phase boss fight as a per-tick state machine. Update switches on currentStatus and,
 * inside Hurt, on the current animation number. It moves the pirate through its own sub-pixel pos
 * and velocity, while the gravity helper handles falling and wall tests. The normal loop is run,
 * jump, grab a wall and throw daggers, slide, then jump again or dash across; after three wall
 * jumps the pirate charges up and launches straight at the hero, and striking any surface leaves
 * it stunned on the floor, where only a shotgun blast defeats the phase. Nothing in the state
 * machine runs until StartBattle sets both active and battleStarted, but blinking, the white blend
 * and some animation sounds run on every tick.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Movement attached to the pirate sprite (self). Most fields are timers and counters that
    /// persist across Update calls; each state change sets the ones the next state reads.
    /// </summary>
    public class RastaPirateBattle : RastaPirateBase
    {
        /// <summary>
        /// States read by the switch in Update. Hurt is split further by animation number. Defeated
        /// has no case of its own, so once it is set only the code after the switch runs.
        /// </summary>
        private enum Status
        {
            Jumping,
            GrabbingWall,
            Moving,
            Dashing,
            WallSlide,
            Defeated,
            Hurt,
            ChargeForChaseJump,
            ChargeJump
        }

        /// <summary>
        /// Ticks left of the hit flash. Update decrements it and keeps UseEffect on while it stays
        /// above zero, so the value 7 set by bulletDamage shows the flash shader for six ticks.
        /// </summary>
        private int flashDelay;

        /// <summary>
        /// Set only by StartBattle; together with active it gates the whole state machine in
        /// Update.
        /// </summary>
        private bool battleStarted;

        /// <summary>
        /// Sub-pixel position. self.X and self.Y are integers, so slides and the knock-off tween
        /// accumulate here and copy truncated values back. The horizontal stepper copies self.X
        /// back into pos.X after each move.
        /// </summary>
        private Vector2 pos;

        /// <summary>
        /// Set by the horizontal stepper at the end of Update when a wall blocks movement. Jumping
        /// and Dashing read it to switch to GrabbingWall, and JumpOffWall, the dash start and the
        /// knock-off clear it.
        /// </summary>
        private bool collided;

        /// <summary>
        /// Countdown shared by several states: the interval between wall throws, the hold after a
        /// full charge, the one-tick delay before launch, and the stun before the knock-off.
        /// </summary>
        private int actionTimer;

        private FocusPointMovement focusPoint;

        /// <summary>
        /// Ticks the pirate hangs still on a wall in stage 0 before it starts sliding down.
        /// </summary>
        private int slideDelay;

        /// <summary>
        /// Ticks left lying on the floor after a knock-off. While it is above zero in Hurt, a
        /// shotgun blast finishes the current phase.
        /// </summary>
        private int recoverDelay;

        /// <summary>
        /// White silhouette whose alpha serves as the charge meter: it rises from 0 to 1 while
        /// charging and is reset to 0 at launch.
        /// </summary>
        private TextureSprite sprChargeOverlay;

        /// <summary>
        /// Second silhouette drawn one layer above the first, always at half the first one's alpha.
        /// </summary>
        private TextureSprite sprChargeOverlay2;

        /// <summary>
        /// Wall jumps since the last charge, counted by JumpOffWall. With 3 or more, the next
        /// landing starts ChargeForChaseJump and resets the count.
        /// </summary>
        private int timesJumped;

        /// <summary>
        /// Throw-timer expiries on the current wall in stage 0, reset by JumpOffWall. The fourth
        /// expiry starts the slide instead of a throw, so three throws happen per wall.
        /// </summary>
        private int numberOfThrows;

        /// <summary>
        /// 0 during the first phase; set to 1 by the second stage-0 defeat. It selects the stage-1
        /// variants of grabbing, sliding and dashing.
        /// </summary>
        private int currentStage;

        private Status currentStatus;

        private float slideLength;

        private Vector2 velocity;

        private int oldAnimFrame;

        /// <summary>
        /// 0 until the first stage-0 defeat, then 1. In stage 0 it switches throws to a
        /// three-dagger spread and slows the wall slide, and it makes the next defeat advance
        /// currentStage.
        /// </summary>
        private int daggerStage;

        /// <summary>
        /// True from the end of the charge hold until the launch tick. actionTimer is 1 at that
        /// point, so this lasts one tick.
        /// </summary>
        private bool isJumpCharged;

        private bool isDefeatFall;

        /// <summary>
        /// Progress from 0 to 1 of the horizontal knock-off tween. It steps by 0.03 per tick, so
        /// the tween takes about 34 ticks.
        /// </summary>
        private float defeatFallFactor;

        /// <summary>
        /// Position where the knock-off starts. Its Y also marks the height at which the manual arc
        /// hands control back to gravity.
        /// </summary>
        private Vector2 origPos;

        /// <summary>
        /// Only X is used: the column the knocked-off pirate lands in, 247 or 513.
        /// </summary>
        private Vector2 targetPos;

		/// <summary>
		/// Position recorded at the very end of the previous Update. ChargeJump snaps back here on
		/// impact, undoing the last tick's move.
		/// </summary>
		private Vector2 lastPos;

        /// <summary>
        /// Running beam angle. Each CreateChargeBeam call adds to it twice and it is never reset,
        /// so beams keep rotating between calls.
        /// </summary>
        private float chargeOffsetAngle;

        /// <summary>
        /// Collision rectangle captured in the constructor and restored when a charge jump ends on
        /// a surface.
        /// </summary>
        private Rectangle colRect;

        /// <summary>
        /// Pooled feet-dust particles. PlaceParticle may return no value when the pool is
        /// exhausted, and callers then skip the dust.
        /// </summary>
        private Pool<ReuseSprite> feetDustPool;

        /// <summary>
        /// Kept so BreakMask can destroy the spark sprite; it stays null until StartHurtSpark runs.
        /// </summary>
        private HurtSpark hurtSpark;

        private BlendColorShader blendShader;

        /// <summary>
        /// Blend toward white, from 0 to 1. It drives the blend shader's alpha and the start of the
        /// screen fade.
        /// </summary>
        private float blendFactor;

        /// <summary>
        /// Screen fade level from 0 to 255, raised after the blend passes 0.5 and written to
        /// MainGameFrame as an int.
        /// </summary>
        private float screenFade;

        private bool isBlend;

        /// <summary>
        /// Ticks of blinking after a twig hit. Update toggles alpha during this time and forces
        /// alpha back to 1 when it reaches zero.
        /// </summary>
        private int invinsiDelay;

        /// <summary>
        /// Builds the boss in an inactive state. When the level flag RastaBeaten is 1, the sprite
        /// is destroyed and the constructor returns before any setup, so that instance gets no
        /// overlays, pools or shaders.
        /// </summary>
        public RastaPirateBattle(Level level, TextureSprite self)
            : base(level, self)
        {
            if (level.Flags["RastaBeaten"] == 1)
            {
                self.destroy();
                return;
            }
            level.AddToEnemyList(self);
            movementType = "RastaPirateBattle";
            // The phase health. Each stage-0 get-up and StartStage2 reset it to 10.
            health = 10;
            enemyDamage = 30;
            KnockOutHero = true;
            self.IsFlipped = false;
            // Keeps the boss updating while offscreen, so timers and movement continue through
            // camera moves.
            self.UpdateOffscreen = true;
            self.SetOrigin(50, 74);
            // The rectangle set here is the one saved into colRect below.
            self.SetCollisionDefinition(-10, -32, 20, 62);
            gravity.RecalculateDetectors(self);
            anims.setAnimation(26, false);
            gravity.MaxPull = 0.5f;
            gravity.PullDelay = 0.5f;
            // Stays false until StartBattle, so Update skips the state machine before the fight
            // begins.
            active = false;
            // Full-color shader used as the hit flash; flashDelay toggles it through UseEffect.
            // StartBlend's path replaces it with blendShader.
            self.Shader = new FullColorShader(base._spriteHandler);
            self.Shader.LoadEffect();
            pos.X = self.X;
            // Registers the event scripts by name so StartEvent can start them later on defeats
            // and charges.
            AddEvent("Dungeon2\\PirateBattle\\pirateBattleDefeat");
            AddEvent("Dungeon2\\PirateBattle\\pirateOwlCloak");
            AddEvent("Dungeon2\\PirateBattle\\pirateStage1Defeat");
            AddEvent("Dungeon2\\PirateBattle\\pirateStage2Defeat");
            AddEvent("Dungeon2\\PirateBattle\\pirateStage3Defeat");
            AddEvent("Dungeon2\\PirateBattle\\dieNow");
            // The overlay's position and flip are copied from self on every active tick, and its
            // frame is copied during ChargeForChaseJump. It starts fully transparent.
            sprChargeOverlay = TextureSprite.CreateSprite(level, "Characters\\RastaPirate\\sprChargeWhite_strip3", 100, 110, self.X, self.Y, level.spriteLayer, addToLayer: true);
            sprChargeOverlay.zOrder = 1000000;
            sprChargeOverlay.Alpha = 0f;
            sprChargeOverlay.origin = self.origin;
            // One animation created inactive, so the frame only changes when Update sets it to
            // match the body.
            sprChargeOverlay.CreateAnimations(level, 1, active: false);
            sprChargeOverlay.DefineAnimation(3, 0, 0, 1f);
            sprChargeOverlay2 = TextureSprite.CreateSprite(level, "Characters\\RastaPirate\\sprChargeWhite_strip3", 100, 110, self.X, self.Y, level.spriteLayer, addToLayer: true);
            sprChargeOverlay2.zOrder = 1000001;
            sprChargeOverlay2.Alpha = 0f;
            sprChargeOverlay2.origin = self.origin;
            sprChargeOverlay2.CreateAnimations(level, 1, active: false);
            sprChargeOverlay2.DefineAnimation(3, 0, 0, 1f);
            level.AddToEnemyList(self);
            // Shared pools registered under a key. Only the feet-dust pool is stored in a field;
            // the spark pool is created here by key.
            feetDustPool = Pool.SharedSprites<FeetDustEffect>("feetDust", level, 10, "Effects\\feetDust_16x9_strip5", 16, 9);
            Pool.SharedSprites<SparkEffect>("sparks", level, 100, "Effects\\Sparks\\sparkSheet_13x13", 13, 13);
            // Taken right after SetCollisionDefinition, before any state can change the rectangle.
            colRect = self.collisionDefinition;
            blendShader = new BlendColorShader(_spriteHandler, Color.White);
            blendShader.LoadEffect();
        }

        /// <summary>
        /// Does nothing once health is 0. Otherwise passes the hit to the base class, and only an
        /// AlphonseShotgunBlast goes further. A shotgun blast while the pirate lies down (Hurt with
        /// recoverDelay above 0, which covers animations 14 and 39 after landing) ends the current
        /// phase.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (health <= 0)
            {
                return;
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
            if (bullet.GetBulletType != BulletType.AlphonseShotgunBlast)
            {
                return;
            }
            // recoverDelay is set to 300 on landing, so the window lasts until the get-up begins,
            // roughly 300 ticks plus the time the landing animation takes.
            if (currentStatus == Status.Hurt && recoverDelay > 0)
            {
                // Health 0 makes later hits return at the top until a get-up restores 10.
                // enemyDamage 0 keeps contact harmless until Recover sets it back to 30.
                health = 0;
                recoverDelay = 0;
                actionTimer = 0;
                enemyDamage = 0;
                velocity.X = 0f;
                anims.setAnimation(36, false);
                GameInfo.ScreenManager.AddScreen(new ShakeObjectScreen(level, self, 12f, 0f, 0.3f, this));
                AudioManager.PlaySound("RastaPirateBattleHurt", "sndEnemyDeath");
                SetShakeAmount(6f, 0f);
                // Stage 0 is beaten twice. The first time sets daggerStage and later gets up on
                // its own through animation 36. The second time sets currentStage to 1 and leaves
                // animation 36 in place. In both cases gravity pull is cut to zero.
                if (currentStage == 0)
                {
                    gravity.MaxPull = 0f;
                    gravity.PullDelay = 0f;
                    if (daggerStage == 0)
                    {
                        daggerStage = 1;
                        StartEvent("Dungeon2\\PirateBattle\\pirateStage1Defeat");
                    }
                    else
                    {
                        currentStage = 1;
                        anims.setAnimationSpeed(35, 0.1f);
                        StartEvent("Dungeon2\\PirateBattle\\pirateStage2Defeat");
                    }
                }
                else
                {
                    AudioManager.stopSound("DirkBattle");
                    anims.setAnimationSpeed(35, 0.12f);
                    StartEvent("Dungeon2\\PirateBattle\\pirateStage3Defeat");
                    currentStatus = Status.Defeated;
                    AudioManager.StopMusic();
                    AudioManager.PlaySound("RastaPirateBattleDefeat", "sndPunchFinal");
                }
            }
            // Reached only by shotgun hits on a pirate with health left, so only those flash.
            flashDelay = 7;
        }

        /// <summary>
        /// Spawns the lightning effects and hit lines, calls StopTime one tick later, then places
        /// the hero 32 px to the side facing the arena center and stuns them. Right of x 380, the
        /// pirate faces left, the hero goes to X−32 and the stun angle is 205; otherwise the hero
        /// goes to X+32 and the angle is 335.
        /// </summary>
        public void LightningStrike()
        {
            CreateLightningEffect();
            level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
            Delay(1, StopTime);
            float angle = 335f;
            float strength = 8f;
            if (self.X > 380f)
            {
                self.IsFlipped = true;
                angle = 205f;
                level.hero.SetPosition(self.X - 32, self.Y + 32);
            }
            else
            {
                self.IsFlipped = false;
                level.hero.SetPosition(self.X + 32, self.Y + 32);
            }
            level.heroMove.StunHero(angle, strength);
            // Manual recovery is disabled, so the hero cannot shake off this stun by themselves.
            level.heroMove.StunMove.DisableManualRecover();
        }

        public void StopTime()
        {
        }

        /// <summary>
        /// Plays the mask-break animation with a shake, a white flash and a sound. It then turns
        /// off shader drawing and the white blend, so the flash and blend no longer show, and
        /// destroys the hurt spark if StartHurtSpark made one.
        /// </summary>
        public void BreakMask()
        {
            anims.setAnimation("breakMask", false, 0);
            level.cam.SetWildShake(6, 0.25f, 3);
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.005f);
            AudioManager.PlaySound("RastaPirateBattleBreakMask", "maskBreak");
            self.UseEffect = false;
            isBlend = false;
            if (hurtSpark != null)
            {
                hurtSpark.self.destroy();
            }
        }

        /// <summary>
        /// Order each tick: blink, white blend, the state machine (only while active), animation
        /// sounds, then lastPos last, so lastPos always holds the final position of the tick.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (invinsiDelay > 0)
            {
                invinsiDelay--;
                // Toggles alpha on every third tick. A 12-tick blink therefore changes visibility
                // about four times before it is forced back to visible.
                if (level.ticks % 3uL == 0L)
                {
                    if (self.Alpha > 0f)
                    {
                        self.Alpha = 0f;
                    }
                    else
                    {
                        self.Alpha = 1f;
                    }
                }
                if (invinsiDelay <= 0)
                {
                    self.Alpha = 1f;
                }
            }
            // blendFactor rises by 0.0015 per tick: about 334 ticks to reach 0.5 and about 667 to
            // reach 1.
            if (isBlend)
            {
                // Keeps the previous value so the flash sound plays only on the tick the blend
                // crosses 0.5.
                float y = blendFactor;
                blendFactor = Utility.StepTowards(blendFactor, 0.0015f, 1f);
                if (blendFactor >= 0.5f)
                {
                    if (y < 0.5f)
                    {
                        AudioManager.PlaySound("RastaPirateBattleFlash", "sndSweepFlash");
                    }
                    // Fades the screen toward white by 0.5 per tick, so going from 0 to 255 takes
                    // 510 ticks, starting once the blend is at least halfway.
                    if (screenFade < 255f)
                    {
                        screenFade += 0.5f;
                        screenFade = Utility.Clamp(screenFade, 0f, 255f);
                        level.MainGameFrame.BackBufferColor = Color.White;
                        level.MainGameFrame.ScreenFade = (int)screenFade;
                    }
                }
                // The shader is reassigned every tick, which overrides the constructor's flash
                // shader for as long as isBlend is true.
                blendShader.Alpha = blendFactor;
                self.Shader = blendShader;
                self.UseEffect = true;
            }
            if (active)
            {
                if (battleStarted)
                {
                    if (flashDelay > 0)
                    {
                        flashDelay--;
                        // Setting UseEffect here also switches off any other shader effect once
                        // the flash ends.
                        self.UseEffect = flashDelay > 0;
                    }
                    CameraMovement cam = level.cam;
                    switch (currentStatus)
                    {
                        // Hurt follows the animation chain: knock-off (34), airborne tumble (19),
                        // landing (14), lying down (39), getting up (37). Defeat holds 36.
                        // Animations 35 and 38 are held here without advancing.
                        case Status.Hurt:
                            switch (anims.CurrentAnimation)
                            {
                                case 35:
                                case 38:
                                    break;
                                // After a charge impact, actionTimer counts down and then the
                                // pirate is thrown off the wall in an arc toward a landing column.
                                case 34:
                                    if (actionTimer <= 0)
                                    {
                                        break;
                                    }
                                    actionTimer--;
                                    if (actionTimer <= 0)
                                    {
                                        anims.setAnimation(19, false);
                                        collided = false;
                                        CreateLandingDust(self.CenterX, self.CenterY, Geometry.ToDegrees(self.angle));
                                        self.angle = 0f;
                                        level.cam.SetWildShake(16, 0.3f, 3);
                                        // Gravity and collisions are off so the arc can pass
                                        // through geometry. They come back once the pirate drops
                                        // to its starting height.
                                        gravity.active = false;
                                        gravity.IgnoreCollisions = true;
                                        origPos = self.Pos;
                                        defeatFallFactor = 0f;
                                        gravity.MaxFallSpeed = 16f;
                                        velocity.Y = -6f;
                                        AudioManager.PlaySound("RastaPirateBattleWallCrash", "crush");
                                        // The landing column depends on the side: left of 380
                                        // lands at 247, otherwise at 513.
                                        if (self.X < 380f)
                                        {
                                            targetPos.X = 247f;
                                        }
                                        else
                                        {
                                            targetPos.X = 513f;
                                        }
                                    }
                                    break;
                                // X follows an ease-out tween from origPos.X to targetPos.X. Y
                                // starts at −6 and gains 0.3 per tick up to 16, so the pirate
                                // rises for 20 ticks and then falls. It spins 15° per tick toward
                                // the direction of travel.
                                case 19:
                                    defeatFallFactor = Utility.StepTowards(defeatFallFactor, 0.03f, 1f);
                                    pos.X = Tween.ByFunction(origPos.X, targetPos.X, defeatFallFactor, Tween.EaseOutSine);
                                    self.X = (int)pos.X;
                                    velocity.Y += 0.3f;
                                    if (velocity.Y > 16f)
                                    {
                                        velocity.Y = 16f;
                                    }
                                    if (origPos.X < targetPos.X)
                                    {
                                        self.angle += Geometry.Rad(15f);
                                    }
                                    else
                                    {
                                        self.angle -= Geometry.Rad(15f);
                                    }
                                    // While gravity is off, Y is integrated by hand. Once pos.Y
                                    // returns to origPos.Y, control passes to gravity with the
                                    // current fall speed and collisions are turned back on.
                                    if (!gravity.active)
                                    {
                                        pos.Y += velocity.Y;
                                        self.Y = (int)pos.Y;
                                        if (pos.Y >= origPos.Y)
                                        {
                                            gravity.active = true;
                                            gravity.MaxPull = 0.3f;
                                            gravity.PullDelay = 0.3f;
                                            gravity.force = velocity.Y;
                                            gravity.IgnoreCollisions = false;
                                        }
                                        break;
                                    }
                                    // Waits for ground contact before landing.
                                    if (!gravity.CheckBottom(self))
                                    {
                                        break;
                                    }
                                    // Faces the arena center, using x 380 as the split.
                                    if (self.X > 380f)
                                    {
                                        self.IsFlipped = true;
                                    }
                                    else
                                    {
                                        self.IsFlipped = false;
                                    }
                                    self.angle = 0f;
                                    anims.setAnimation(14);
                                    AudioManager.PlaySound("RastaPirateBattleFallToGround", "sndOtusLand");
                                    CreateLandingDust(self.X, self.collisionRect.Bottom, 0f);
                                    gravity.MaxFallSpeed = 7f;
                                    // Opens the 300-tick window in which a shotgun blast defeats
                                    // the phase.
                                    recoverDelay = 300;
                                    break;
                                case 14:
                                    if (anims.AnimationFinished)
                                    {
                                        anims.setAnimation(39);
                                    }
                                    break;
                                case 39:
                                    // When recoverDelay runs out, the pirate gets up through
                                    // animation 37. That leaves recoverDelay at 0, which closes
                                    // the shotgun window.
                                    if (recoverDelay <= 0)
                                    {
                                        break;
                                    }
                                    recoverDelay--;
                                    if (recoverDelay <= 0)
                                    {
                                        AudioManager.PlaySound("RastaPirateBattleRecover", "jumpHard");
                                        CreateLandingDust(self.X, self.collisionRect.Bottom, 0f);
                                        anims.setAnimation(37);
                                    }
                                    break;
                                // The defeat animation continues to the get-up only after the
                                // first stage-0 defeat. Otherwise it stays on animation 36.
                                case 36:
                                    if (anims.AnimationFinished && currentStage == 0 && daggerStage == 1)
                                    {
                                        anims.setAnimation(37);
                                    }
                                    break;
                                case 37:
                                    if (anims.AnimationFinished)
                                    {
                                        // After getting up, the pirate faces the center, runs
                                        // again and has its health restored to 10.
                                        self.IsFlipped = self.X > 380;
                                        currentStatus = Status.Moving;
                                        health = 10;
                                    }
                                    break;
                            }
                            break;
                        case Status.Moving:
                            {
                                // Running animation. The check on the next line adds one step
                                // sound and one puff of dust per frame change, comparing with
                                // oldAnimFrame stored at the end of the previous tick.
                                anims.setAnimation(7, false);
                                if (oldAnimFrame != anims.CurrentFrame)
                                {
                                    AudioManager.PlaySound("RastaPirateBattleStep", "stepGrass1");
                                    GamedevUtility.Option<ReuseSprite> option = feetDustPool.PlaceParticle(self.X, self.collisionRect.Bottom - 8, self.Layer);
                                    if (option.HasValue)
                                    {
                                        FeetDustEffect feetDustEffect = option.Value.MustGetAnimator<FeetDustEffect>();
                                        feetDustEffect.SetAngle(0f, self.IsFlipped);
                                    }
                                }
                                float maxRunSpeed = 12f;
                                // The animation slows as the run speeds up: speed 0 gives 0.2,
                                // speed 6 gives 0.2 − 0.09 = 0.11, and speed 12 gives 0.02.
                                float speed = 0.2f - 0.18f * (Utility.Abs(velocity.X) / maxRunSpeed);
                                anims.setAnimationSpeed(7, speed);
                                // Speeds up by 0.25 per tick toward the facing side, reaching 12
                                // after 48 ticks from rest. The jump fires once pos.X passes 445
                                // when running right, or drops below 320 when running left.
                                if (!self.IsFlipped)
                                {
                                    if (velocity.X < maxRunSpeed)
                                    {
                                        velocity.X += 0.25f;
                                    }
                                    if (pos.X > 445f)
                                    {
                                        JumpOffGround(-14f);
                                    }
                                }
                                else
                                {
                                    if (velocity.X > 0f - maxRunSpeed)
                                    {
                                        velocity.X -= 0.25f;
                                    }
                                    if (pos.X < 320f)
                                    {
                                        JumpOffGround(-14f);
                                    }
                                }
                                break;
                            }
                        case Status.Jumping:
                            // Hitting a wall mid-jump grabs it. Gravity pull and force are zeroed
                            // so the pirate hangs in place. It ends up flipped, facing away from
                            // the wall, after moving right into the right wall. The throw timer
                            // starts at 15 in stage 1 or 60 in stage 0.
                            if (collided)
                            {
                                gravity.PullDelay = 0f;
                                gravity.MaxPull = 0f;
                                gravity.force = 0f;
                                // Resyncs the sub-pixel position before the wall slide starts
                                // adding to pos.Y.
                                pos = self.Pos;
                                currentStatus = Status.GrabbingWall;
								CreateWallEffect((velocity.X > 0f) ? 0 : 180, "crush");
                                actionTimer = ((currentStage == 1) ? 15 : 60);
                                slideDelay = 30;
                                anims.setAnimation(10, false);
                                self.IsFlipped = velocity.X > 0f;
                                velocity = Vector2.Zero;
                            }
                            else if (gravity.force >= 0f && gravity.collision[3])
                            {
                                // A landing (not rising, with collision flag 3 set) after three
                                // wall jumps starts the charge and halves the carried velocity. In
                                // stage 0 the cloak event also starts, but only before the first
                                // defeat.
                                if (currentStage == 0 && timesJumped >= 3)
                                {
                                    anims.setAnimation(33);
                                    currentStatus = Status.ChargeForChaseJump;
                                    actionTimer = 75;
                                    timesJumped = 0;
                                    velocity /= 2f;
                                    CreateWallEffect(90, "jumpHard", 2f);
                                    if (daggerStage == 0)
                                    {
                                        StartEvent("Dungeon2\\PirateBattle\\pirateOwlCloak");
                                    }
                                    else if (currentStage == 1)
                                    {
                                        StartEvent("Dungeon2\\PirateBattle\\dieNow");
                                    }
                                }
                                else if (currentStage == 1 && timesJumped >= 3)
                                {
                                    anims.setAnimation(33);
                                    currentStatus = Status.ChargeForChaseJump;
                                    actionTimer = 75;
                                    sprChargeOverlay.Visible = true;
                                    sprChargeOverlay.Alpha = 0f;
                                    timesJumped = 0;
                                    velocity /= 2f;
                                    CreateWallEffect(90, "jumpHard", 2f);
                                }
                                else
                                {
                                    // Fewer than three wall jumps means the pirate just starts
                                    // running again.
                                    currentStatus = Status.Moving;
                                    anims.setAnimation(7, false);
                                }
                            }
                            break;
                        case Status.ChargeForChaseJump:
                            // First brakes by 0.2 per tick; a speed of 6 takes 30 ticks to stop.
                            // Charging then starts only when no game event is running, so cutscene
                            // events pause it.
                            if (Utility.Abs(velocity.X) > 0f)
                            {
                                velocity.X = Utility.StepTowards(velocity.X, 0.2f, 0f);
                            }
                            else if (level.gameEvents.isEmpty())
                            {
                                if (!isJumpCharged)
                                {
                                    // The charge sound plays only on the first charging tick,
                                    // while alpha is still 0.
                                    if (sprChargeOverlay.Alpha <= 0f)
                                    {
                                        AudioManager.PlaySound("RastaPirateBattleCharge", "sndBulletCharge");
                                    }
                                    if (sprChargeOverlay.Alpha < 1f)
                                    {
                                        // The meter fills by 0.005 per tick, taking 200 ticks to
                                        // go from 0 to 1.
                                        sprChargeOverlay.Alpha = Utility.StepTowards(sprChargeOverlay.Alpha, 0.005f, 1f);
                                        // Beams appear every beamInterval ticks and grow more
                                        // frequent as the meter fills: alpha 0 gives 10, and alpha
                                        // 0.35 gives floor(6.5) = 6. Close to full the interval
                                        // reaches 0 and no beams spawn.
                                        int beamInterval = Utility.Floor(10f - sprChargeOverlay.Alpha * 10f);
                                        if (beamInterval > 0 && level.ticks % (ulong)beamInterval == 0L)
                                        {
                                            CreateChargeBeam();
                                        }
                                        // At full charge, a 30-tick hold begins, marked by a ready
                                        // glow, dust, a shake and the dash sound.
                                        if (sprChargeOverlay.Alpha == 1f)
                                        {
                                            actionTimer = 30;
                                            AudioManager.PlaySound("RastaPirateBattleDash", "sndDashAttack");
                                            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\readyGlow_94x94_strip6", 94, 94, self.X, self.CenterY + 4, level.spriteLayer, addToLayer: true);
                                            textureSprite.setOriginMiddle();
                                            textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 5, 0.08f, true, true));
                                            textureSprite.zOrder = 10000000;
                                            CreateLandingDust(self.X, self.collisionRect.Bottom, 0f);
                                            level.cam.SetShakeAmount(3f, 0.2f);
                                        }
                                    }
                                    else if (actionTimer > 0)
                                    {
                                        actionTimer--;
                                        if (actionTimer <= 0)
                                        {
                                            AudioManager.PlaySound("RastaPirateBattleSomeExplosion", "sndExplosionSmall2");
                                            cam.SetShakeAmount(3f, 0.25f);
                                            isJumpCharged = true;
                                            actionTimer = 1;
                                            sprChargeOverlay.Alpha = 0f;
                                        }
                                    }
                                    // Flicker: the overlay blinks every flickerInterval ticks, steadying as
                                    // alpha rises. After the reset to 0 it blinks every 10 ticks.
                                    int flickerInterval = 10 - Utility.Floor(sprChargeOverlay.Alpha * 10f);
                                    if (flickerInterval <= 1)
                                    {
                                        sprChargeOverlay.Visible = true;
                                    }
                                    else
                                    {
                                        sprChargeOverlay.Visible = (level.ticks % (ulong)flickerInterval == 0L);
                                    }
                                }
                                else
                                {
                                    // Launch: speed 24 toward a point 16 px above the hero's
                                    // center. Gravity pull is removed so the flight is straight.
                                    // The sprite is rotated by the direction plus 90°.
                                    actionTimer--;
                                    if (actionTimer <= 0)
                                    {
                                        AudioManager.PlaySound("RastaPirateBattleStartCharging", "sndGuardianJump");
                                        currentStatus = Status.ChargeJump;
                                        anims.setAnimation(25);
                                        gravity.MaxPull = 0f;
                                        gravity.PullDelay = 0f;
                                        velocity = Vector2.Zero;
                                        Vector2 point = level.hero.CenterPos + new Vector2(0f, -16f);
                                        float direction = Geometry.PointDirection(self.Position, Utility.AsPoint(point));
                                        velocity = Geometry.ToVector(24f, direction);
                                        CreateWallEffect(90, "sndBoulderLand", 3f);
                                        cam.SetShakeAmount(6f, 0.5f);
                                        pos = self.Pos;
                                        self.angle = direction + Utility.ToRadians(90);
                                        isJumpCharged = false;
                                    }
                                }
                            }
                            // The overlays copy the body's frame whatever the branch, and the
                            // second overlay stays at half the first one's alpha.
                            sprChargeOverlay.Animator.CurrentFrame = anims.CurrentFrame;
                            sprChargeOverlay2.Animator.CurrentFrame = anims.CurrentFrame;
                            sprChargeOverlay2.Alpha = sprChargeOverlay.Alpha / 2f;
                            break;
                        case Status.ChargeJump:
                            {
                                // Moves by the truncated velocity one pixel at a time, all of X
                                // first and then all of Y. A velocity of (23.7, −5.9) moves 23 px
                                // right and 5 px up. The first blocked pixel ends that axis and
                                // turns the sprite to face the surface it hit.
                                int stepsX = (int)velocity.X;
                                int stepsY = (int)velocity.Y;
                                bool hitSurface = false;
                                while (stepsX != 0)
                                {
                                    if (stepsX > 0)
                                    {
                                        self.X++;
                                        stepsX--;
                                        if (gravity.CheckRight(self))
                                        {
                                            self.X--;
                                            stepsX = 0;
                                            self.angle = Geometry.Rad(90);
                                            hitSurface = true;
                                        }
                                    }
                                    else
                                    {
                                        self.X--;
                                        stepsX++;
                                        if (gravity.CheckLeft(self))
                                        {
                                            self.X++;
                                            stepsX = 0;
                                            self.angle = Geometry.Rad(270);
                                            hitSurface = true;
                                        }
                                    }
                                }
                                while (stepsY != 0)
                                {
                                    if (stepsY > 0)
                                    {
                                        self.Y++;
                                        stepsY--;
                                        if (gravity.CheckBottom(self))
                                        {
                                            self.Y--;
                                            stepsY = 0;
                                            self.angle = Geometry.Rad(180);
                                            hitSurface = true;
                                        }
                                    }
                                    else
                                    {
                                        self.Y--;
                                        stepsY++;
                                        // The upward move checks the top side.
                                        if (gravity.CheckTop(self))
                                        {
                                            self.Y++;
                                            stepsY = 0;
                                            self.angle = 0f;
                                            hitSurface = true;
                                        }
                                    }
                                }
                                pos = self.Pos;
                                // On impact: landing dust, the position snaps back to where the
                                // previous tick ended, and the state becomes Hurt with the
                                // original collision rectangle restored. actionTimer 60 is the
                                // stun countdown that follows.
                                if (hitSurface)
                                {
                                    CreateLandingDust(self.CenterX, self.CenterY, Geometry.ToDegrees(self.angle));
                                    
                                    pos = lastPos;
                                    self.SetPosition(pos);
                                    
                                    currentStatus = Status.Hurt;
                                    gravity.MaxPull = 0f;
                                    gravity.PullDelay = 0f;
                                    anims.setAnimation("hitWall", false, 0);
                                    self.SetCollisionDefinition(colRect);
                                    gravity.RecalculateDetectors(self);
                                    level.cam.SetWildShake(12, 0.4f, 3);
                                    AudioManager.PlaySound("RastaPirateBattleHurtWall", "sndEnemyDeath");
                                    SetShakeAmount(3f, 0f, false);
                                    actionTimer = 60;
                                    velocity = Vector2.Zero;
                                }
                                // Deals contact damage on every tick the two rectangles overlap,
                                // unless the hero is grappling.
                                if (self.collisionRect.Intersects(level.hero.collisionRect) && !level.heroMove.IsGrappling)
                                {
                                    level.heroMove.HurtPlayer(35, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit");
                                }
                                // Leaves a fading afterimage each tick of the charge, drawn behind
                                // the scene at 0.8 alpha and losing 0.1 alpha per step.
                                string name = "Characters\\RastaPirate\\shadow_100x110";
                                TextureSprite shadow = TextureSprite.CreateSprite(level, name, 100, 110, self.X, self.Y, self.Layer, addToLayer: true);
                                shadow.angle = self.angle;
                                shadow.flipped = self.flipped;
                                shadow.origin = self.origin;
                                shadow.zOrder = -100000;
                                shadow.Alpha = 0.8f;
                                shadow.AddAnimator(new FadeOutAndDestroy(level, shadow, 0.1f));
                                break;
                            }
                        case Status.GrabbingWall:
                            {
                                // In stage 0, after slideDelay, the grip slips. The fall speed
                                // approaches 3 at 0.015 per tick before the first defeat (200
                                // ticks to reach it), or 1 at 0.01 per tick after it (100 ticks).
                                // Stage 1 hangs still.
                                if (currentStage == 0)
                                {
                                    slideDelay--;
                                    if (slideDelay <= 0)
                                    {
                                        if (daggerStage == 0)
                                        {
                                            velocity.Y = Utility.StepTowards(velocity.Y, 0.015f, 3f);
                                        }
                                        else
                                        {
                                            velocity.Y = Utility.StepTowards(velocity.Y, 0.01f, 1f);
                                        }
                                        pos.Y += velocity.Y;
                                        self.Y = (int)pos.Y;
                                    }
                                }
                                actionTimer--;
                                // Before the first defeat, the stage-0 timeline on a wall is
                                // throws at ticks 60, 90 and 120, then the slide at 150.
                                if (actionTimer <= 0)
                                {
                                    if (currentStage == 0)
                                    {
                                        numberOfThrows++;
                                        if (numberOfThrows >= 4)
                                        {
                                            currentStatus = Status.WallSlide;
                                            // The stage-0 slide turns gravity back on and resyncs
                                            // pos.Y before WallSlide adds to it.
                                            gravity.active = true;
                                            slideLength = 0f;
                                            pos.Y = self.Y;
                                        }
                                        else
                                        {
                                            // Alternates between throwing animations 20 and 21 on
                                            // each throw.
                                            anims.setAnimation((anims.CurrentAnimation == 20) ? 21 : 20, true);
                                            // A single dagger aimed at the hero at speed 12+2
                                            // every 30 ticks, or a three-dagger spread at ±5° and
                                            // speed 12 every 45 ticks.
                                            if (daggerStage == 0)
                                            {
                                                actionTimer = 30;
                                                ThrowDagger(0f, 14f);
                                            }
                                            else
                                            {
                                                actionTimer = 45;
                                                ThrowDagger(Utility.ToRadians(5), 12f);
                                                ThrowDagger(0f, 12f);
                                                ThrowDagger(-Utility.ToRadians(5), 12f);
                                            }
                                        }
                                    }
                                    else if (currentStage == 1)
                                    {
                                        // Stage 1 skips throwing and starts sliding as soon as the
                                        // 15-tick timer runs out.
                                        currentStatus = Status.WallSlide;
                                        slideLength = 0f;
                                        pos.Y = self.Y;
                                    }
                                }
                                if (velocity.Y > 0f)
                                {
                                    // Dust comes faster as the slide speeds up: 0.5 gives every 13
                                    // ticks, 3 gives every 3 ticks. The clamp to 1..15 keeps the
                                    // modulo divisor from reaching zero.
                                    int dustInterval = 15 - (int)(velocity.Y * 4f);
                                    dustInterval = Utility.Clamp(dustInterval, 1, 15);
                                    if (level.ticks % (ulong)dustInterval == 0L)
                                    {
                                        CreateSlideDust();
                                    }
                                }
                                break;
                            }
                        case Status.Dashing:
                            // The dash moves 24 px per tick through the stepper at the end of
                            // Update. Crossing x 508 going left, or 252 going right, fires one fan
                            // of five daggers. The check on animation 23 stops the fan from
                            // repeating within the same dash.
                            if (self.IsFlipped)
                            {
                                if (self.X < 508f && anims.CurrentAnimation != 23)
                                {
                                    anims.setAnimation(23);
                                    // When the pirate's Y is smaller than the hero's, the fan is
                                    // centered on 135° with 15° steps (105 to 165); otherwise it
                                    // is centered on 225° (195 to 255).
                                    if ((float)self.Y < level.hero.Y)
                                    {
                                        ThrowDaggerInDirection(Utility.ToRadians(135));
                                        ThrowDaggerInDirection(Utility.ToRadians(150));
                                        ThrowDaggerInDirection(Utility.ToRadians(120));
                                        ThrowDaggerInDirection(Utility.ToRadians(165));
                                        ThrowDaggerInDirection(Utility.ToRadians(105));
                                    }
                                    else
                                    {
                                        ThrowDaggerInDirection(Utility.ToRadians(225));
                                        ThrowDaggerInDirection(Utility.ToRadians(240));
                                        ThrowDaggerInDirection(Utility.ToRadians(210));
                                        ThrowDaggerInDirection(Utility.ToRadians(255));
                                        ThrowDaggerInDirection(Utility.ToRadians(195));
                                    }
                                }
                            }
                            else if (self.X > 252f && anims.CurrentAnimation != 23)
                            {
                                anims.setAnimation(23);
                                // The rightward dash uses the mirrored fans, centered on 45° or on
                                // 315°.
                                if ((float)self.Y < level.hero.Y)
                                {
                                    ThrowDaggerInDirection(Utility.ToRadians(45));
                                    ThrowDaggerInDirection(Utility.ToRadians(60));
                                    ThrowDaggerInDirection(Utility.ToRadians(30));
                                    ThrowDaggerInDirection(Utility.ToRadians(75));
                                    ThrowDaggerInDirection(Utility.ToRadians(15));
                                }
                                else
                                {
                                    ThrowDaggerInDirection(Utility.ToRadians(315));
                                    ThrowDaggerInDirection(Utility.ToRadians(330));
                                    ThrowDaggerInDirection(Utility.ToRadians(300));
                                    ThrowDaggerInDirection(Utility.ToRadians(345));
                                    ThrowDaggerInDirection(Utility.ToRadians(285));
                                }
                            }
                            // Reaching the far wall grabs it with a 15-tick timer. Stage 1 then
                            // goes straight back to sliding.
                            if (collided)
                            {
                                gravity.PullDelay = 0f;
                                gravity.MaxPull = 0f;
                                gravity.force = 0f;
                                pos = self.Pos;
                                currentStatus = Status.GrabbingWall;
                                actionTimer = 15;
                                slideDelay = 30;
                                anims.setAnimation(10, false);
                                self.IsFlipped = velocity.X > 0f;
                                CreateWallEffect((velocity.X > 0f) ? 0 : 180, "crush");
                                velocity = Vector2.Zero;
                            }
                            break;
                        case Status.WallSlide:
                            if (velocity.Y > 0f)
                            {
                                int dustInterval = 15 - (int)(velocity.Y * 4f);
                                dustInterval = Utility.Clamp(dustInterval, 1, 15);
                                if (level.ticks % (ulong)dustInterval == 0L)
                                {
                                    CreateSlideDust();
                                }
                            }
                            // Stage 0 slides down, speeding up by 0.05 per tick while at or below
                            // 3, and jumps off with force −2 once below y 420.
                            if (currentStage == 0)
                            {
                                if (velocity.Y <= 3f)
                                {
                                    velocity.Y += 0.05f;
                                }
                                pos.Y += velocity.Y;
                                self.Y = Utility.Floor(pos.Y);
                                if (self.Y > 420)
                                {
                                    JumpOffWall(-2f);
                                }
                                break;
                            }
                            // Stage 1 slides at 0.1 per tick. After 48 px of sliding, it dashes
                            // across at ±24 if still above y 400, or jumps off with force −3
                            // otherwise, in which case JumpOffWall replaces the 24 with 6.
                            if (velocity.Y <= 3f)
                            {
                                velocity.Y += 0.1f;
                            }
                            slideLength += velocity.Y;
                            pos.Y += velocity.Y;
                            self.Y = Utility.Floor(pos.Y);
                            if (!(slideLength >= 48f))
                            {
                                break;
                            }
                            if (self.IsFlipped)
                            {
                                velocity.X = -24f;
                            }
                            else
                            {
                                velocity.X = 24f;
                            }
                            if (self.Y < 400f)
                            {
                                anims.setAnimation(22);
                                currentStatus = Status.Dashing;
                                collided = false;
                                slideLength = 0f;
                                velocity.Y = 0f;
                                level.cam.SetWildShake(12, 0.5f, 3);
                                if (self.IsFlipped)
                                {
                                    // The dust points toward the direction of the dash.
                                    CreateLandingDust(self.CenterX, self.CenterY, 270f);
                                }
                                else
                                {
                                    CreateLandingDust(self.CenterX, self.CenterY, 90f);
                                }
                            }
                            else
                            {
                                JumpOffWall(-3f);
                                velocity.Y = 0f;
                            }
                            break;
                    }
                }
                if (anims.CurrentAnimation == 35)
                {
                    // Plays a randomly numbered spark sound on frames 8 and 10 of animation 35.
                    if (anims.ChangedFrameTo(8))
                    {
                        int sparkNumber = 1 + Utility.Randomize(4);
                        string sparkSoundId = "spark" + sparkNumber;
                        AudioManager.PlaySound("RastaPirateBattleSparks", sparkSoundId, -6f);
                    }
                    if (anims.ChangedFrameTo(10))
                    {
                        int sparkNumber = 1 + Utility.Randomize(4);
                        string sparkSoundId = "spark" + sparkNumber;
                        AudioManager.PlaySound("RastaPirateBattleSparks", sparkSoundId, -6f);
                    }
                }
                // Horizontal stepper shared by every state except ChargeJump and Hurt. It moves
                // |(int)velocity.X| pixels one at a time, so a speed of 0.75 moves nothing, and
                // stops at the first blocked pixel. Velocity is not zeroed here, so collided stays
                // set until a state reacts to it.
                if (currentStatus != Status.ChargeJump && currentStatus != Status.Hurt)
                {
                    int stepsX = (int)velocity.X;
                    while (stepsX != 0)
                    {
                        if (stepsX > 0)
                        {
                            stepsX--;
                            self.X++;
                            if (gravity.CheckRight(self))
                            {
                                self.X--;
                                collided = true;
                            }
                        }
                        else
                        {
                            stepsX++;
                            self.X--;
                            if (gravity.CheckLeft(self))
                            {
                                self.X++;
                                collided = true;
                            }
                        }
                        if (collided)
                        {
                            stepsX = 0;
                        }
                    }
                    pos.X = self.X;
                }
                // Recorded after the switch so the next tick's Moving case can detect a frame
                // change.
                oldAnimFrame = anims.CurrentFrame;
                // The overlays follow the body's position and flip on every active tick, whether
                // or not they are visible.
                sprChargeOverlay.SetPosition(self.Position);
                sprChargeOverlay2.SetPosition(self.Position);
                sprChargeOverlay.flipped = self.flipped;
                sprChargeOverlay2.flipped = self.flipped;
            }
            if (anims.CurrentAnimation == 31)
            {
                anims.ChangedFrameTo(5);
            }
            // Sounds tied to animation frames run even while inactive, so animations played by
            // events still get their audio.
            if (anims.CurrentAnimation == 40 && anims.ChangedFrameTo(10))
            {
                AudioManager.PlaySound("RastaPirateBattleOtherClickSound", "sndSand");
                AudioManager.PlaySound("RastaPirateBattleOtherClickSound2", "click");
                AudioManager.PlaySound("RastaPirateBattleOtherClickSound3", "Ice Impact 1");
            }
            if (anims.CurrentAnimation == 6 && anims.ChangedFrameTo(12))
            {
                AudioManager.PlaySound("RastaPirateBattleFlash", "flash");
            }
            // Written last, after all movement, so ChargeJump restores the final position of the
            // previous tick.
            lastPos = Utility.AsVector2(self.Position);
        }

        /// <summary>
        /// Does the same work as the end of the get-up: faces the arena center, runs again and
        /// restores health to 10.
        /// </summary>
        public void StartStage2()
        {
            self.IsFlipped = self.X > 380;
            currentStatus = Status.Moving;
            health = 10;
        }

        public void Focus()
        {
        }

        /// <summary>
        /// Webs never hold this boss: the web is destroyed and the search stops without looking for
        /// another enemy.
        /// </summary>
        public override void TangleInWeb(TwigWebController webController, TextureSprite parent, out bool endSearch, ref Vector2 pos, out bool searchForEnemy)
        {
            webController.DestroyThisWeb();
            endSearch = true;
            searchForEnemy = false;
        }

        /// <summary>
        /// Maps a side to dust placement: 0 puts dust at the right edge rotated 270, 90 below the
        /// feet (+16) unrotated, 180 at the left edge rotated 90, and 270 at the top rotated 180.
        /// Any other angle only shakes the camera and plays the sound.
        /// </summary>
        private void CreateWallEffect(int angle, string soundName = "crush", float shakeAmount = 3f)
        {
            switch (angle)
            {
                case 0:
                    CreateLandingDust(self.collisionRect.Right, self.CenterY, 270f);
                    break;
                case 90:
                    CreateLandingDust(self.CenterX, self.collisionRect.Bottom + 16, 0f);
                    break;
                case 180:
                    CreateLandingDust(self.collisionRect.Left, self.CenterY, 90f);
                    break;
                case 270:
                    CreateLandingDust(self.CenterX, self.collisionRect.Top, 180f);
                    break;
            }
            level.cam.SetShakeAmount(shakeAmount, 0.5f);
            AudioManager.PlaySound("RastaPirateBattleWallEffect", soundName);
        }

        /// <summary>
        /// Caps horizontal speed at ±6, so a run at 12 leaves the ground at 6, then restores
        /// gravity pull and jumps with the given force. Unlike JumpOffWall, it does not add to
        /// timesJumped.
        /// </summary>
        private void JumpOffGround(float jumpStrength)
        {
            
            velocity.X = Utility.Clamp(velocity.X, -6f, 6f);
            gravity.MaxPull = 0.5f;
            gravity.PullDelay = 0.5f;
            currentStatus = Status.Jumping;
            gravity.force = jumpStrength;
            anims.setAnimation(8, false);
            CreateWallEffect(90, "jumpHard", 2f);
            
        }

        /// <summary>
        /// Pushes 6 px per tick away from the wall the pirate faces away from, with dust on that
        /// wall's side. It counts a wall jump toward the charge and clears the throw count and the
        /// collision flag for the next wall.
        /// </summary>
        private void JumpOffWall(float jumpStrength)
        {
            anims.setAnimation(8);
            if (self.IsFlipped)
            {
                velocity.X = -6f;
                CreateWallEffect(0, "break");
            }
            else
            {
                velocity.X = 6f;
                CreateWallEffect(180, "break");
            }
            gravity.force = jumpStrength;
            timesJumped++;
            currentStatus = Status.Jumping;
            collided = false;
            gravity.MaxPull = 0.5f;
            gravity.PullDelay = 0.5f;
            numberOfThrows = 0;
        }

        /// <summary>
        /// Starts the get-up animation, which Update's Hurt chain turns back into running. It also
        /// restores the contact damage that a defeat set to 0.
        /// </summary>
        public void Recover()
        {
            anims.setAnimation(37);
            enemyDamage = 30;
        }

        /// <summary>
        /// Creates the hurt spark attached to the pirate and keeps it in hurtSpark so BreakMask can
        /// remove it.
        /// </summary>
        public void StartHurtSpark()
        {
            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\hurtSpark_43x35_strip4", 43, 35, self.Pos, self.Layer);
            hurtSpark = new HurtSpark(level, textureSprite, self);
            hurtSpark.AddTo(textureSprite);
        }

        /// <summary>
        /// Spawns a dagger at the pirate's center height, aimed at the hero's center plus
        /// offsetAngle. The sprite is flipped vertically while the pirate faces left.
        /// </summary>
        private void ThrowDagger(float offsetAngle = 0f, float speed = 16f)
        {
            AudioManager.PlaySound("RastaPirateBattleThrowDagger", "throw");
            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Characters\\RastaPirate\\sprThrowingDagger_45x22", 45, 22, self.X, self.CenterY, level.spriteLayer, addToLayer: true);
            textureSprite.setOriginMiddle();
            if (self.IsFlipped)
            {
                textureSprite.flipped = SpriteEffects.FlipVertically;
            }
            float aimAngle = Geometry.PointDirection(textureSprite.Pos, level.hero.CenterPos) + offsetAngle;
            textureSprite.AddAnimator(new ThrownDagger(level, textureSprite, aimAngle, speed));
        }

        /// <summary>
        /// Same as ThrowDagger, but with a fixed angle instead of aiming at the hero, at speed 16.
        /// </summary>
        private void ThrowDaggerInDirection(float angle)
        {
            AudioManager.PlaySound("RastaPirateBattleThrowDagger", "throw");
            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Characters\\RastaPirate\\sprThrowingDagger_45x22", 45, 22, self.X, self.CenterY, level.spriteLayer, addToLayer: true);
            textureSprite.setOriginMiddle();
            if (self.IsFlipped)
            {
                textureSprite.flipped = SpriteEffects.FlipVertically;
            }
            textureSprite.AddAnimator(new ThrownDagger(level, textureSprite, angle, 16f));
        }

        /// <summary>
        /// Event dagger: always flipped, and aimed from 32 px left of the pirate toward a point 48
        /// px above the hero's center. stickToWall is set before the animator is attached.
        /// </summary>
        public void ThrowKnifeCutscene()
        {
            AudioManager.PlaySound("RastaPirateBattleThrowDagger", "knifeHit");
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Characters\\RastaPirate\\sprThrowingDagger_45x22", 45, 22, self.X, self.CenterY, level.spriteLayer, addToLayer: true);
			textureSprite.setOriginMiddle();
			textureSprite.flipped = SpriteEffects.FlipVertically;
			ThrownDagger thrownDagger=new ThrownDagger(level, textureSprite, Geometry.PointDirection(self.X - 32, self.CenterY, level.hero.X, level.hero.CenterY - 48), 16f);
            thrownDagger.stickToWall = true;
            textureSprite.AddAnimator(thrownDagger);
        }

        /// <summary>
        /// A twig swish plays a hit sound, shakes the pirate and starts 12 ticks of blinking. Every
        /// action is still passed on to the base class.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "twigSwish")
            {
                AudioManager.PlaySound("swishPirate", "sndHit");
                SetShakeAmount(3f, 3f);
                invinsiDelay = 12;
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// Spawns 10 explosions at random offsets around the sprite and 25 dust bursts, plays a big
        /// explosion with a camera shake, and hides the sprite without destroying it.
        /// </summary>
        public void Explode()
        {
            for (int i = 0; i < 10; i++)
            {
                level.effects.CreateExplosionEffect(self.X + (16 - Utility.Randomize(32)), self.Y + (16 - Utility.Randomize(48)), level.spriteLayer);
            }
            for (int i = 0; i < 25; i++)
            {
                level.effects.CreateDustEffect(self.X, self.Y, 64, level.spriteLayer, 0.005f, -1f, -3f, -2f, 2f, 1f);
            }
            AudioManager.PlaySound("RastaPirateBattleExplode", "sndExplodeBig");
            level.cam.SetShakeAmount(6f, 0.25f);
            self.Visible = false;
        }

        /// <summary>
        /// Begins the fight at the running state. Both flags must be set for Update to run the
        /// state machine.
        /// </summary>
        public void StartBattle()
        {
            battleStarted = true;
            currentStatus = Status.Moving;
            active = true;
        }

        /// <summary>
        /// Dust anchored at its bottom edge and rotated by the given degrees. It animates 8 frames
        /// and fades out by 0.015 per step until it is destroyed.
        /// </summary>
        public void CreateLandingDust(int x, int y, float rotation)
        {
            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "sprLandingDust_79x50_strip8", 79, 50, x, y, level.spriteLayer, addToLayer: true);
            textureSprite.setOriginBottom();
            textureSprite.angle = Utility.ToRadians(rotation);
            textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 8, 0.12f, true, false));
            textureSprite.AddAnimator(new FadeOutAndDestroy(level, textureSprite, 0.015f));
        }

        /// <summary>
        /// Spawns two beams from just below the pirate's center. The shared angle advances by 180
        /// plus a random jitter before each beam, so the pair points in roughly opposite directions
        /// and each call continues from where the last one ended.
        /// </summary>
        private void CreateChargeBeam()
        {
            chargeOffsetAngle += 180 + (20 - Utility.Randomize(40));
            TextureSprite firstBeam = TextureSprite.CreateSprite(level, "Effects\\chargeBeam_70x1_strip12", 70, 1, self.X, self.CenterY + 8, self.Layer, addToLayer: true);
            firstBeam.origin = new Vector2(0f, 0f);
            firstBeam.angle = chargeOffsetAngle;
            chargeOffsetAngle += 180 + (20 - Utility.Randomize(40));
            TextureSprite secondBeam = TextureSprite.CreateSprite(level, "Effects\\chargeBeam_70x1_strip12", 70, 1, self.X, self.CenterY + 8, self.Layer, addToLayer: true);
            secondBeam.origin = new Vector2(0f, 0f);
            secondBeam.angle = chargeOffsetAngle;
            firstBeam.AddAnimator(new LightweightAnimator(level, firstBeam, 12, 0.06f, true, true));
            secondBeam.AddAnimator(new LightweightAnimator(level, secondBeam, 12, 0.06f, true, true));
        }

        private void CreateLightningEffect()
        {
            // One duration used for both the circle's death delay and the hue fade's start delay,
            // so both last the same number of ticks.
            int effectDuration = 100;
            TextureSprite circleSprite = TextureSprite.CreateSprite(level, "Effects\\circle_320x320", 320, 320, self.X, self.Y, self.Layer, addToLayer: true);
            CircleLightningEffect circleLightningEffect = new CircleLightningEffect(level, circleSprite);
            circleLightningEffect.SetDeathDelay(effectDuration);
            circleLightningEffect.AddTo(circleSprite);
            TextureSprite burstSprite = TextureSprite.CreateSprite(level, "Effects\\sprLightningBurst_216x100", 216, 100, self.X, self.Y - 22, self.Layer, addToLayer: true);
            burstSprite.setOriginMiddle();
            // Two animations are defined; the burst sprite is destroyed when its animation
            // finishes and is drawn above everything (zOrder int.MaxValue).
            burstSprite.CreateAnimations(level, 2, active: true);
            burstSprite.DefineAnimation(8, 0, 0, 0.08f, 1);
            burstSprite.DefineAnimation(5, 0, 0, 0.08f, -1);
            burstSprite.UpdateOffscreen = true;
            burstSprite.AddAnimator(new DestroyAfterAnimation(_spriteHandler, burstSprite.Animator));
            burstSprite.zOrder = int.MaxValue;
            // An invisible carrier sprite that exists only to host the hue fade effect.
            TextureSprite hueFadeCarrier = TextureSprite.CreateSprite(level, "white", 32, 32, self.Pos, self.Layer);
            hueFadeCarrier.Visible = false;
            HueFadeEffect hueFadeEffect = new HueFadeEffect(level, hueFadeCarrier, -32f, -4f, 56f, -32f, -20f);
            hueFadeEffect.SetFadeDelay(effectDuration);
            hueFadeEffect.SetFadePerStep(0.02f);
            hueFadeEffect.AddTo(hueFadeCarrier);
            AudioManager.PlaySound("RastaPirateBattleLightningEffect", "disturbance", 4f);
        }

        /// <summary>
        /// Places one pooled dust puff 48 px above the center, 16 px toward the wall side: left
        /// when facing right, right when facing left. The rotation is 90° in both cases, and the
        /// sprite is flipped vertically when facing left. Nothing is placed if the pool has no free
        /// sprite.
        /// </summary>
        private void CreateSlideDust()
        {
            int dustOffsetX = -16;
            float rotation = 90f;
            bool flipDust = false;
            if (self.IsFlipped)
            {
                dustOffsetX = 16;
                rotation = 90f;
                flipDust = true;
            }
            GamedevUtility.Option<ReuseSprite> option = feetDustPool.PlaceParticle(self.CenterX + dustOffsetX, self.CenterY - 48, self.Layer);
            if (option.HasValue)
            {
                FeetDustEffect feetDustEffect = option.Value.MustGetAnimator<FeetDustEffect>();
                feetDustEffect.SetAngle(Geometry.Rad(rotation), false);
                if (flipDust)
                {
                    feetDustEffect.self.flipped = SpriteEffects.FlipVertically;
                }
            }
        }

        /// <summary>
        /// Starts the white blend from zero. Update then raises it every tick and begins the screen
        /// fade once it passes 0.5.
        /// </summary>
        public void StartBlend()
        {
            isBlend = true;
            blendFactor = 0f;
        }

        /// <summary>
        /// Forces a full white screen flash before the base class cleanup runs.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            level.MainGameFrame.ForceScreenFlashEffect(Color.White, 1f, 0.005f);
            base.OnDestroy(parent);
        }
    }
}
