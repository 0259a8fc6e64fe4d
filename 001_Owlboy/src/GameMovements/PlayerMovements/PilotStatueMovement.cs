/*
 * Lets the hero ride and steer a statue. While it is piloted, the hero's controls are disabled and
 * this class reads input each update to run, double-tap dash, jump, raise a bullet-reflecting
 * shield, slash or eject. Behaviour is a small state machine: assigning Step runs a state's entry
 * actions, and Update dispatches on the state before running shared steps for the shield,
 * momentum, pilot position, ground contact and timers, in that order. A blade clash with another
 * statue enters BladeLocked, which shifts the involved sprites by half a screen, opens a
 * StatueGrappleScreen and turns the clash into a button-mashing contest. Ejecting releases the
 * hero's input request and hands control back to the OldMove statue.
 */
namespace Owlboy.GameMovements.PlayerMovements
{
    using System;
    using System.Linq;
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Owlboy.GameMovements.EnemyMovements;
    using Owlboy.GameMovements.Movements;
    using Owlboy.Screens;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    using Animators = Owlboy.ScreenManagement.Animators;
    using SpriteClasses = Owlboy.ScreenManagement.SpriteClasses;
    using Owlboy.Shaders;
    using Owlboy.GameMovements.BulletMovements;

    public class PilotStatueMovement : Owlboy.GameMovements.EnemyMovements.EnemyStatue
    {
        private enum Action
        {
            FreeToMove,
            Slashing,
            Shooting,
            Spinning,
            BladeLocked,
            Deactivated
        }

        /// <summary>
        /// Shared by all instances and only incremented here; its value is appended to each new
        /// statue's spriteID, so piloted statues and their shields get distinct IDs.
        /// </summary>
        private static int numPilotableStatues;
        private Action state;
        private readonly TextureSprite pilot;
        private readonly Owlboy.ScreenManagement.Animators.TextureSpriteAnimator pilotAnims;
        private readonly int pilotAnimation;
        private int jumpTimer;
        private bool jumping;
        private bool hasReleasedJump;
        private bool stoodLastStep;
        private float jumpDirection;
        private float cumulativeMoveX;
        private bool dashLeft;
        /// <summary>
        /// Updates left in the double-tap window in which a second press in the same direction
        /// starts a dash.
        /// </summary>
        private int dashDoublePressTime;
        private int timeDashing;
        /// <summary>
        /// General countdown: it blocks MoveFreely while positive and, once blade-locked, paces the
        /// player's stamina loss.
        /// </summary>
        private int timer;
        /// <summary>
        /// Mashing contest counters: enemyStamina is the number of presses still needed to win, and
        /// yourStamina is the time left before losing.
        /// </summary>
        private int yourStamina;
        private int enemyStamina;
        private TextureSprite shield;
        private Vector2 shieldPos;
        private float shieldAngle;
        /// <summary>
        /// Updates left of the white flash drawn on the shield after it reflects a bullet.
        /// </summary>
        private int reflectBlink;
        private Blade enemyBlade;
        private StatueGrappleScreen struggleScreen;
        private TextureSprite origArrow;
        private Input currentInput;
        private bool m_raiseShield;

        public PilotStatueMovement(Level level, TextureSprite self, TextureSprite pilot)
            : base(level, self, null)
        {
            // Step is assigned before the Animator and Blade properties are set, which is why the
            // FreeToMove entry code checks anims for null.
            Step = Action.FreeToMove;
            this.pilot = pilot;
            self.spriteID += numPilotableStatues.ToString(System.Globalization.CultureInfo.InvariantCulture);
            numPilotableStatues++;
            DontDamageHero = true;
            // Controls are ignored for the first 60 updates because MoveFreely returns while timer
            // is positive.
            timer = 60;
            xSpeed = 1.8f;
            // EjectPlayer cancels this same "pilotstatue" request and resets DisableOnlyControls.
            level.heroMove.InputDisabled.AddRequest("pilotstatue");
            level.heroMove.DisableOnlyControls = true;
            pilotAnims = pilot.SpriteAnimators.OfType<TextureSpriteAnimator>().First();
            // Starting as if already grounded keeps CheckCollisions from playing the landing dust
            // and sound on the first update.
            stoodLastStep = true;

            if(pilot.spriteID == "hero")
            {
                pilotAnimation = 0;
            }

            // The shield starts invisible and transparent; its solid white shader is switched on
            // only while reflectBlink counts down after a reflection.
            shield = TextureSprite.CreateSprite("Enemies\\ArmMonster\\ArmParts\\shield_41x70_strip8", 41, 70, self.X, self.Y, "frontLayer", level);
            shield.setOriginMiddle();
            shield.SetCollisionDefinition(-32, -32, 64, 64);
            shield.spriteID = self.spriteID + "Shield";
            shield.CreateAnimations(level, 1);
            shield.DefineAnimation(8, "openAndIdle", 0, 0, 0.02f, -1);
            shield.Alpha = 0f;
            shield.zOrder = int.MaxValue;
            shield.Visible = false;
            shield.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            shield.Shader.LoadEffect();
        }

        public bool Slashing
        {
            get { return state == Action.Slashing; }
        }

        private bool RaiseShield
        {
            get { return m_raiseShield; }
            // Only a change of value resets the animation: raising plays forward from frame 0 and
            // schedules the dust effect with Delay(14), and lowering plays in reverse from the
            // last frame. The animator is reactivated in both cases, so repeated assignments keep
            // it running.
            set
            {
                if(m_raiseShield != value)
                {
                    shield.Animator.Reversed = !value;

                    if(value)
                    {
                        shield.Animator.CurrentFrame = 0;
                        Delay(14, CreateShieldEffect);
                    }
                    else
                    {
                        shield.Animator.CurrentFrame = shield.Animator.CurrentMaxFrame - 1;
                    }
                }

                m_raiseShield = value;
                shield.Animator.active = true;
            }
        }

        private Action Step
        {
            get
            {
                return state;
            }

            set
            {
                // Every assignment re-enables the sprite layer; only the BladeLocked entry turns
                // it off again afterwards.
                state = value;
                level.spriteLayer.Active = true;

                switch(state)
                {
                    case Action.FreeToMove:
                        // ResetBetweenStates calls ResetBlade, whose override moves Slashing back
                        // to FreeToMove; because state is already updated above, this nested call
                        // does not recurse.
                        ResetBetweenStates();

                        if(anims != null)
                        {
                            blade.Visible = false;
                            enemyStamina = 0;
                            yourStamina = 0;
                            CheckKnockback();
                            anims.SetAnimationFrame(8, 1);
                        }

                        break;

                    case Action.Slashing:
                        blade.Visible = true;
                        RaiseShield = false;
                        // The swing's sub-pixel drift accumulator starts from zero; jumpDirection
                        // is left as set by the last free-moving update, so an airborne slash
                        // keeps its drift.
                        cumulativeMoveX = 0;
                        attackingWithBlade = true;
                        break;

                    case Action.Shooting:
                        ResetBetweenStates();
                        break;

                    case Action.Spinning:
                        ResetBetweenStates();
                        break;

                    case Action.BladeLocked:
                        RaiseShield = false;
                        shield.Animator.CurrentFrame = 0;
                        shield.Alpha = 0f;
                        // The current crosshair is saved so ResetStruggleScreen can restore it
                        // when the struggle screen is removed.
                        origArrow = level.cam.CrossHairSprite;
                        // Both statues, both blades and the hero are shifted by half the screen
                        // size; both ways out of the struggle in CheckBladeStruggle call
                        // MoveBackAcrossScreen with the same five sprites to undo it.
                        MoveHalfwayAcrossScreen(self, blade, enemyBlade.Parent.self, enemyBlade.self, level.hero);
                        struggleScreen = new StatueGrappleScreen(level, self, blade, enemyBlade.Parent.self, enemyBlade.self);
                        // Pausing the sprite layer freezes the level while the struggle screen
                        // runs; the next Step assignment re-enables it.
                        level.spriteLayer.Active = false;
                        GameInfo.ScreenManager.AddScreen(struggleScreen);
                        anims.PlayAnimation(11);
                        anims.CurrentFrame = 7;
                        // With timer at 200 and yourStamina at 20, UpdateTimer removes a stamina
                        // point whenever timer is a multiple of 5. That gives the player about 100
                        // updates to land the 10 presses that enemyStamina requires.
                        timer = 200;
                        enemyStamina = 10;
                        yourStamina = 20;
                        break;

                    case Action.Deactivated:
                        ResetBetweenStates();
                        anims.setAnimation(8);
                        anims.active = false;
                        // Deactivation hands control back to the statue's previous movement and
                        // stops this one.
                        OldMove.active = true;
                        active = false;
                        break;
                }
            }
        }

        public override bool Damageable
        {
            // The statue can't be damaged while its blade is locked with another.
            get { return !IsDead() && Step!=Action.BladeLocked; }
        }

        public Gravity Gravity
        {
            set { gravity = value; }
        }

        public Owlboy.ScreenManagement.Animators.TextureSpriteAnimator Animator
        {
            get { return anims; }
            // Every newly assigned animator gets speed 0.04 for animation 1.
            set { anims = value; anims.setAnimationSpeed(1, 0.04f); }
        }

        public TextureSprite Blade
        {
            set { blade = value; }
        }

        public Owlboy.GameMovements.EnemyMovements.EnemyStatue OldMove { get; set; }

        public string OrigSpriteID { get; set; }

        public override bool ChargeSwing
        {
            // Reports whether X is held in the input sampled at the start of the update.
            get { return currentInput.X; }
        }

        public override void Update(Sprite parent)
        {
            if(!active)
            {
                return;
            }

            // Input is sampled once per update so the checks below see the same state; SwingBlade
            // reads Input.State again itself.
            currentInput = Input.State;

            // Spinning and Deactivated have no per-update action here; Deactivated also clears
            // active, so Update returns early on later calls.
            switch(state)
            {
                case Action.FreeToMove:

                    // Movement pauses during cutscenes, but the shared steps below still run.
                    if(!level.CutsceneIsPlaying)
                    {
                        MoveFreely();
                    }

                    break;

                case Action.Slashing:
                    SwingBlade();
                    break;

                case Action.Shooting:
                    ShootLasersFromEyes();
                    break;

                case Action.BladeLocked:
                    CheckBladeStruggle();
                    break;
            }

            // The shield steps run in this order so position, visibility and alpha are current
            // before the reflection test, which needs alpha exactly 1.
            PositionShield();
            CheckHideShield();
            CheckShieldBlock();
            CheckMomentumMovement();
            LockPilotToStatue();
            CheckCollisions();
            UpdateTimer();
        }

        private void CreateShieldEffect()
        {
            // Dust is placed at the statue's center on the front layer and rotated by 90 degrees,
            // with the sign mirrored when the statue is flipped.
            var dust = level.effects.CreateLandingDust(self.X, self.CenterY, level.layerDictionary["frontLayer"]);

            if(dust != null)
            {
                if(self.IsFlipped)
                {
                    dust.angle = -Geometry.Rad(90);
                }
                else
                {
                    dust.angle = Geometry.Rad(90);
                }
            }
        }

        private void CheckShieldBlock()
        {
            TextureSpriteAnimator shieldAnim = shield.Animator;

            // Reflection works only when the shield is fully open (on its last frame) and fully
            // opaque; every IEnemyBullet animator on any sprite touching it is reflected.
            if(shieldAnim.CurrentFrame >= shieldAnim.CurrentMaxFrame - 1 && shield.Alpha == 1f)
            {
                SpriteClasses.FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(shield.collisionRect);

                foreach(var closeSprite in closeSprites)
                {
                    if(closeSprite.CollidesWith(shield))
                    {
                        foreach(var animator in closeSprite.SpriteAnimators)
                        {
                            IEnemyBullet bullet = animator as IEnemyBullet;

                            if(bullet != null)
                            {
                                bullet.Reflect();
                                // reflectBlink is decremented in this same call, so a reflection
                                // shows the flash for 3 updates (3, 2, 1) and turns it off at 0.
                                reflectBlink = 4;
                            }
                        }
                    }
                }
            }

            if(reflectBlink > 0)
            {
                reflectBlink--;
            }

            shield.TexRenderer.SetUseEffect(reflectBlink > 0);
        }

        private void PositionShield()
        {
            // The shield sits 30 pixels in front of the statue at its vertical center, tilted 5
            // degrees and mirrored with the statue's facing.
            if(!self.IsFlipped)
            {
                shield.X = self.X + 30;
                shield.IsFlipped = false;
                shield.angle = -Geometry.Rad(5);
            }
            else
            {
                shield.X = self.X - 30;
                shield.IsFlipped = true;
                shield.angle = Geometry.Rad(5);
            }

            shield.Y = self.CenterY;
        }

        private void CheckHideShield()
        {
            // The shield is hidden only once the reversed (lowering) animation is back at frame 0
            // or has finished; at all other times, including mid-lowering, it is fully opaque.
            if(shield.Animator.Reversed == true
               && (shield.Animator.CurrentFrame == 0 || shield.Animator.AnimationFinished == true))
            {
                shield.Alpha = 0f;
            }
            else
            {
                shield.Alpha = 1f;
            }
        }

        public void Jump(int force = 3)
        {
            // Negative force is upward, matching the -5 that CheckJump applies while a jump is
            // held.
            gravity.force = -force;
        }

        private void MoveHalfwayAcrossScreen(params TextureSprite[] textureSprites)
        {
            foreach(var sprite in textureSprites)
            {
                MoveHalfwayAcrossScreen(sprite);
            }
        }

        private void MoveBackAcrossScreen(params TextureSprite[] textureSprites)
        {
            foreach(var sprite in textureSprites)
            {
                MoveBackAcrossScreen(sprite);
            }
        }

        private void MoveHalfwayAcrossScreen(TextureSprite textureSprite)
        {
            // Uses integer halves of the current screen size; MoveBackAcrossScreen subtracts the
            // same amounts, so the round trip returns sprites to where they were as long as the
            // screen size is unchanged.
            textureSprite.X += level.cam.getRealScreenWidth() / 2;
            textureSprite.Y += level.cam.getRealScreenHeight() / 2;
        }

        private void MoveBackAcrossScreen(TextureSprite textureSprite)
        {
            textureSprite.X -= level.cam.getRealScreenWidth() / 2;
            textureSprite.Y -= level.cam.getRealScreenHeight() / 2;
        }

        private void MoveFreely()
        {
            if(timer > 0)
            {
                return;
            }

            // Horizontal input counts either the d-pad or the left stick past 0.5 in that
            // direction.
            bool leftPressed = currentInput.Left || currentInput.LeftThumbstick.X < -0.5f;
            bool rightPressed = currentInput.Right || currentInput.LeftThumbstick.X > 0.5f;
            bool xPressed = currentInput.XPressed;
            bool bPressed = currentInput.B;
            bool leftPressedThisFrame = currentInput.LeftPressed;
            bool rightPressedThisFrame = currentInput.RightPressed;
            bool dashing = !Utility.IsCloseTo(momentum, 0f);
            
            // Double-tap dash: while the 20-update window is open or a dash is under way,
            // CheckStartDash applies momentum on a new press in the recorded direction, or while
            // it is held during the first 30 dashing updates.
            if(dashDoublePressTime > 0 || dashing == true)
            {
                if(dashLeft) 
                {
                    CheckStartDash(leftPressedThisFrame, leftPressed, dashing, dashLeft);
                }
                else
                {
                    CheckStartDash(rightPressedThisFrame, rightPressed, dashing, dashLeft);
                }
            }

            // A first press opens the window only when no window or dash is active, so the same
            // press cannot also start the dash; if both directions are pressed in one update,
            // right wins because it is checked last.
            if(dashDoublePressTime == 0 && dashing == false)
            {
                if(leftPressedThisFrame)
                {
                    dashDoublePressTime = 20;
                    dashLeft = true;
                }

                if(rightPressedThisFrame)
                {
                    dashDoublePressTime = 20;
                    dashLeft = false;
                }
            }

            // Re-evaluated because CheckStartDash may just have given momentum; timeDashing counts
            // consecutive updates with momentum and resets on the first update without.
            dashing = !Utility.IsCloseTo(momentum, 0f);

            if(dashing)
            {
                timeDashing++;
            }
            else
            {
                timeDashing = 0;
            }

            // Starting a slash returns at once, skipping the shield, running, jumping and wall
            // push-out for this update.
            if(xPressed)
            {
                Step = Action.Slashing;
                return;
            }

            if(bPressed)
            {
                RaiseShield = true;
            }
            else
            {
                RaiseShield = false;
            }

            jumpDirection = 0f;
            // Running needs exactly one direction held and the shield lowered, so holding B keeps
            // the statue in place.
            bool moving = leftPressed != rightPressed && !RaiseShield;

            if(moving)
            {
                if(leftPressed)
                {
                    RunLeft();

                    if(!jumping)
                    {
                        anims.PlayAnimation(10, false);
                    }
                }

                if(rightPressed)
                {
                    RunRight();

                    if(!jumping)
                    {
                        anims.PlayAnimation(10, false);
                    }
                }
            }

            CheckJump();

            // The idle pose is applied only when the statue is grounded, not running and not
            // jumping.
            if(!moving && jumping == false && level.col.CheckBottom(self, gravity))
            {
                // CheckJump plays animation 14 and freezes it on frame 1 while force is positive;
                // on the ground the freeze is released so it can finish, and then frame 1 of
                // animation 8 is shown.
                if(anims.CurrentAnimation == 14)
                {
                    if(anims.AnimationFinished)
                    {
                        anims.SetAnimationFrame(8, 1);
                    }
                    else if(anims.CurrentFrame == 1)
                    {
                        anims.FreezeFrame = -1;
                    }
                }
                else
                {
                    // With the shield up, the statue holds a fixed pose: animation 11 stopped on
                    // frame 1.
                    if(RaiseShield)
                    {
                        shield.Visible = true;
                        anims.setAnimation(11);
                        anims.active = false;
                        anims.CurrentFrame = 1;
                    }
                    else
                    {
                        anims.SetAnimationFrame(8, 1);
                    }
                }
            }

            // Pushes the statue out of walls one pixel per check until neither side reports a
            // collision.
            while(level.col.CheckLeft(self, gravity, null))
            {
                self.X++;
            }

            while(level.col.CheckRight(self, gravity, null))
            {
                self.X--;
            }
        }

        private void CheckStartDash(bool pressedButton, bool holdingButton, bool dashing, bool left)
        {
            // A dash starts on a fresh press, or is kept up while the button is held for fewer
            // than 30 dashing updates. When it runs, GiveMomentum(5f, left) is applied and
            // animation 13 is stopped on frame 4. The take-off cloud appears only on the first
            // dashing update.
            if(pressedButton || (dashing && holdingButton && timeDashing < 30))
            {
                if(timeDashing == 0)
                {
                    CreateTakeOffCloud();
                }

                GiveMomentum(5f, left);
                anims.setAnimation(13);
                anims.active = false;
                anims.CurrentFrame = 4;
            }
        }

        protected override void CheckMomentumMovement()
        {
            // Momentum is cleared before the base class applies it, so the statue cannot slide
            // while blade-locked.
            if(Step == Action.BladeLocked)
            {
                momentum = 0f;
            }

            base.CheckMomentumMovement();
        }

        protected override float CurrentMomentumFriction()
        {
            // On the ground outside a slash the friction value is 0.6, or 0.8 with the shield
            // raised; in the air or while slashing the base value is used.
            if(jumping == false && Step != Action.Slashing)
            {
                if(RaiseShield == false)
                {
                    return 0.6f;
                }

                return 0.8f;
            }
            else
            {
                return base.CurrentMomentumFriction();
            }
        }

        private void CheckJump()
        {
            bool upPressed = currentInput.Up || currentInput.LeftThumbstick.Y < -0.5f;
            bool upPressedThisFrame = currentInput.UpPressed;
            bool releaseUpThisFrame = currentInput.UpPressed;

            if(upPressed)
            {
                // A jump starts only from the ground: the statue is lifted one pixel clear of the
                // floor, and put back if CheckTop reports a ceiling.
                if(jumping == false && level.col.CheckBottom(self, gravity))
                {
                    anims.PlayAnimation(13);
                    jumping = true;
                    jumpTimer = 7;
                    self.Y--;
                    level.effects.CreateLandingDust(self.X, self.Y - 20);

                    level.col.CheckTop(self, gravity);

                    if(gravity.collision[Gravity.UP])
                    {
                        self.Y++;
                    }
                }

                // Holding Up keeps force at -5 while jumpTimer is positive, so a held jump pushes
                // upward for up to 7 updates and letting go earlier shortens it.
                if(jumpTimer > 0)
                {
                    gravity.force = -5f;
                }
            }
            else if(releaseUpThisFrame && hasReleasedJump == false)
            {
                anims.PlayAnimation(14);
                // MaxPull and PullDelay are raised to 0.5 here and set back to 0.3 on landing in
                // CheckCollisions.
                gravity.MaxPull = 0.5f;
                gravity.PullDelay = 0.5f;
                hasReleasedJump = true;
            }

            // While the statue moves downward in the air, animation 14 plays and is held on frame
            // 1.
            if(gravity.force > 0f)
            {
                if(jumping || level.col.CheckBottom(self, gravity) == false)
                {
                    if(anims.CurrentAnimation != 14)
                    {
                        anims.PlayAnimation(14);
                    }
                    else if(anims.CurrentFrame == 1)
                    {
                        anims.FreezeFrame = 1;
                    }
                }
            }

            // A second Up press while airborne ejects the hero once jumpTimer is below 4.
            // jumpTimer is 7 on the takeoff update and drops by one at the end of each update, so
            // this first becomes possible on the fourth update after takeoff.
            if(jumping && upPressedThisFrame && jumpTimer < 4)
            {
                EjectPlayer();
            }
        }

        private void LockPilotToStatue()
        {
            int forceX = 0;

            // Each update the pilot is held in one animation and mirrored with the statue.
            pilotAnims.setAnimation(pilotAnimation);
            pilot.flipped = self.flipped;

            // Per-frame horizontal offsets move the pilot with the statue's body in animations 10,
            // 13 and 14; any other animation or frame uses 0.
            switch(anims.CurrentAnimation)
            {
                case 10:
                    switch(anims.CurrentFrame)
                    {
                        case 0:
                            forceX = 3;
                            break;

                        case 1:
                            forceX = 1;
                            break;

                        case 2:
                            forceX = 0;
                            break;

                        case 3:
                            forceX = -3;
                            break;

                        case 4:
                            forceX = -6;
                            break;

                        case 5:
                            forceX = -2;
                            break;

                        case 6:
                            forceX = 2;
                            break;
                    }

                    break;

                case 13:
                    switch(anims.CurrentFrame)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            forceX = 4;
                            break;
                    }

                    break;

                case 14:
                    switch(anims.CurrentFrame)
                    {
                        case 0:
                            forceX = -4;
                            break;

                        case 1:
                            forceX = -5;
                            break;

                        case 2:
                            forceX = 1;
                            break;
                    }

                    break;
            }

            // Offsets are written for the unflipped statue and negated when it is flipped; for
            // example, animation 10 frame 4 gives -6, or +6 when flipped.
            if(self.flipped == SpriteEffects.FlipHorizontally)
            {
                forceX = -forceX;
            }

            pilot.X = self.X + forceX;
            // The pilot is placed 50 pixels above the statue's Y.
            pilot.Y = self.Y - 50;
        }

        protected override void ResetBlade()
        {
            base.ResetBlade();

            // When the base class ends a blade swing during a slash, control returns to free
            // movement.
            if(Step == Action.Slashing)
            {
                Step = Action.FreeToMove;
            }
        }
        
        private void ResetStruggleScreen()
        {
            // Guarded so it does nothing when no struggle screen is open; it also restores the
            // crosshair saved on entering BladeLocked.
            if(GameInfo.ScreenManager.GetScreens().Contains(struggleScreen))
            {
                GameInfo.ScreenManager.RemoveScreen(struggleScreen);
                level.cam.CrossHairSprite = origArrow;
                struggleScreen = null;
            }
        }

        private void ResetBetweenStates()
        {
            ResetBlade();
            ResetStruggleScreen();
        }

        protected override void ShootLasersFromEyes()
        {
            // The lasers aim at the adjusted mouse position.
            LaserTarget = new Point((int)Input.adjustedMousePos.X, (int)Input.adjustedMousePos.Y);
            anims.PlayAnimation(15, false);
            base.ShootLasersFromEyes();
            CumulativeInertia();

            bool bPressed = currentInput.BPressed;

            // The shooting state ends once animation 0 is current and B was not pressed this
            // update.
            if(anims.CurrentAnimation == 0 && bPressed == false)
            {
                Step = Action.FreeToMove;
            }
        }

        protected override void SwingBlade()
        {
            // A blade clash is checked first because it can switch Step to BladeLocked, in which
            // case the base swing is skipped.
            CheckCollidedWithOtherBlade();

            if(Step == Action.Slashing)
            {
                base.SwingBlade();
            }
            
            Input input = Input.State;
            bool xPressed = input.XPressed;

            // Pressing X during a swing sets swingAgain for the base class.
            if(xPressed)
            {
                swingAgain = true;
            }

            // attackingWithBlade is set when the slash begins; once it is false, the slash is over
            // and free movement resumes.
            if(attackingWithBlade == false)
            {
                Step = Action.FreeToMove;
            }

            CumulativeInertia();
        }

        private void CheckBladeStruggle()
        {
            int bladeAnimCrossFrame;
            // Each update the statue switches at random between frames 7 and 8, and the blade,
            // held 45 pixels in front and 60 pixels up, jitters by Randomize(0.2f) around a fixed
            // angle.
            double randomNumber = GameInfo.random.NextDouble();

            if(randomNumber > 0.5)
            {
                bladeAnimCrossFrame = 7;
            }
            else
            {
                bladeAnimCrossFrame = 8;
            }

            anims.CurrentFrame = bladeAnimCrossFrame;
            blade.X = self.flipped == 0 ? self.X + 45 : self.X - 45;
            blade.Y = self.Y - 60;

            if(self.flipped == 0)
            {
                blade.angle = Microsoft.Xna.Framework.MathHelper.ToRadians(-45f) + Utility.Randomize(0.2f);
            }
            else
            {
                blade.angle = Microsoft.Xna.Framework.MathHelper.ToRadians(225f) + Utility.Randomize(0.2f);
            }

            // Any one of these presses counts as a single push in the contest.
            bool pressedButton = currentInput.LeftPressed ||
                                 currentInput.RightPressed ||
                                 currentInput.XPressed ||
                                 currentInput.BPressed ||
                                 currentInput.UpPressed;
            bool inputState = false;

            if(pressedButton)
            {
                enemyStamina--;

                // enemyStamina starts at 10, so the tenth counted press wins.
                if(enemyStamina <= 0)
                {
                    EnemyStatue statue = enemyBlade.Parent;

                    inputState = true;
                    // The losing statue is launched up and away on the side this statue faces.
                    statue.LaunchedAngle = this.self.flipped == 0 ? Microsoft.Xna.Framework.MathHelper.ToRadians(-45f) : Microsoft.Xna.Framework.MathHelper.ToRadians(-135f);

                    // Re-centering the origin would move the sprite, so its Y is shifted by the
                    // change in origin, and its collision rectangle by the same amount, before its
                    // gravity detectors are rebuilt from the new rectangle.
                    int olderYLoc = (int)statue.self.origin.Y;

                    statue.self.setOriginMiddle();

                    int yDiff = (int)(olderYLoc - statue.self.origin.Y);

                    statue.self.Y -= yDiff;

                    Rectangle statueRect = statue.self.collisionDefinition;

                    statue.self.SetCollisionDefinition(new Microsoft.Xna.Framework.Rectangle(statueRect.X, statueRect.Y + yDiff, statueRect.Width, statueRect.Height));

                    foreach(var animator in statue.self.SpriteAnimators)
                    {
                        Gravity gravity = animator as Gravity;

                        if(gravity != null)
                        {
                            gravity.SetDetectors(statue.self.collisionDefinition);
                        }
                    }

                    Gravity enemyBladeGravity;

                    enemyBladeGravity = enemyBlade.Parent.self.GetAnimator<Gravity>();

                    Gravity statueGravity;

                    statueGravity = this.self.GetAnimator<Gravity>();

                    // Both statues' gravity animators are switched back on.
                    enemyBladeGravity.active = true;
                    statueGravity.active = true;

                    MoveBackAcrossScreen(self, blade, enemyBlade.Parent.self, enemyBlade.self, level.hero);
                    // Entering FreeToMove also removes the struggle screen and restores the
                    // crosshair through ResetBetweenStates.
                    Step = Action.FreeToMove;
                }
            }

            // inputState keeps the losing branch from running on the update in which the player
            // wins.
            if(yourStamina <= 0 && !inputState)
            {
                // Losing hurts the hero, frees the enemy statue and throws the hero out with the
                // stronger ejection.
                level.heroMove.HurtPlayer(20, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");
                enemyBlade.Parent.BladeLocked = false;

                Gravity enemyBladeGravity;

                enemyBladeGravity = enemyBlade.Parent.self.GetAnimator<Gravity>();

                Gravity statueGravity;

                statueGravity = this.self.GetAnimator<Gravity>();

                enemyBladeGravity.active = true;
                statueGravity.active = true;

                MoveBackAcrossScreen(self, blade, enemyBlade.Parent.self, enemyBlade.self, level.hero);
                EjectPlayer(true);
            }
        }

        private void CheckCollidedWithOtherBlade()
        {
            // Clashes are only detected while the statue stands on the ground.
            level.col.CheckBottom(self, gravity);

            if(!gravity.collision[Gravity.DOWN])
            {
                return;
            }

            var sprites = level.hazardList.Values;

            foreach(var sprite in sprites)
            {
                // The statue's own blade is skipped, and so is any pair in which either blade has
                // zero alpha.
                if(sprite.spriteID == blade.spriteID)
                {
                    continue;
                }

                if(sprite.Alpha <= 0f || blade.Alpha <= 0f)
                {
                    continue;
                }

                if(sprite.RealDestRect.Intersects(blade.RealDestRect))
                {
                    // The first Blade animator of the overlapping hazard becomes the opponent.
                    enemyBlade = sprite.SpriteAnimators.OfType<Blade>().First();
                    TextureSprite enemySelf = enemyBlade.Parent.self;

                    // A lock needs the enemy statue on the side this statue faces: to the left
                    // when flipped, to the right when not.
                    if((enemySelf.X < self.X && self.flipped == SpriteEffects.FlipHorizontally) || (enemySelf.X > self.X && self.flipped == SpriteEffects.None))
                    {
                        if(Step != Action.BladeLocked)
                        {
                            enemyBlade.Parent.BladeLocked = true;
                            Step = Action.BladeLocked;
                            return;
                        }
                    }
                }
            }
        }

        private void EjectPlayer(bool powerful = false)
        {
            PlatformMovement move = level.heroMove;

            // Undoes the input request and control flags set in the constructor, then launches the
            // hero upward with force -6, or -10 after a lost struggle.
            move.InputDisabled.CancelRequest("pilotstatue");
            move.DisableOnlyControls = false;
            move.PilotedStatue = null;

            if(!powerful)
            {
                move.PlayerGravity.force = -6f;
            }
            else
            {
                move.PlayerGravity.force = -10f;
            }

            active = false;
            // The statue reverts to its original sprite ID and becomes a level obstacle again.
            self.spriteID = OrigSpriteID;
            level.AddToObstacleList(self);
            self.ObstacleEnabled = true;

            Step = Action.Deactivated;
        }

        protected override void RunRight()
        {
            base.RunRight();
            bool rightPressed = currentInput.Right || currentInput.LeftThumbstick.X > 0.5f;

            if(rightPressed)
            {
                // Running sets the air drift that CumulativeInertia applies during slashes and
                // laser attacks.
                jumpDirection = xSpeed;
            }
        }

        protected override void RunLeft()
        {
            base.RunLeft();
            bool leftPressed = currentInput.Left || currentInput.LeftThumbstick.X < -0.5f;

            if(leftPressed)
            {
                jumpDirection = -xSpeed;
            }
        }

        private void CumulativeInertia()
        {
            // Drift applies only while airborne; on the ground jumpDirection is cleared.
            level.col.CheckBottom(self, gravity);

            if(!gravity.collision[Gravity.DOWN])
            {
                if(jumpDirection > 0f)
                {
                    if(!gravity.CheckRight(self))
                    {
                        // Fractional drift is accumulated and only whole pixels are moved: at 1.8
                        // per update, moves of 1 and then 2 pixels leave remainders of 0.8 and
                        // then 0.6.
                        cumulativeMoveX += jumpDirection;
                        int pixelMove = (int)cumulativeMoveX;
                        self.X += pixelMove;
                        cumulativeMoveX -= pixelMove;

                        // If the move ends in a wall, the position and the accumulator are
                        // restored to their values from before this update.
                        if(gravity.CheckRight(self))
                        {
                            cumulativeMoveX += pixelMove;
                            self.X -= pixelMove;
                            cumulativeMoveX -= jumpDirection;
                        }
                    }
                }
                else
                {
                    if(!gravity.CheckLeft(self))
                    {
                        cumulativeMoveX += jumpDirection;
                        int pixelMove = (int)cumulativeMoveX;
                        self.X += pixelMove;
                        cumulativeMoveX -= pixelMove;

                        if(gravity.CheckLeft(self))
                        {
                            cumulativeMoveX += pixelMove;
                            self.X -= pixelMove;
                            cumulativeMoveX -= jumpDirection;
                        }
                    }
                }
            }
            else
            {
                jumpDirection = 0f;
            }
        }

        private void CheckCollisions()
        {
            CheckIntersectedWithSpinningBlade();

            // Touching the ground resets the jump state and restores the normal gravity pull of
            // 0.3.
            if(level.col.CheckBottom(self, gravity))
            {
                gravity.force = 0f;
                gravity.MaxPull = 0.3f;
                gravity.PullDelay = 0.3f;
                hasReleasedJump = false;
                jumpTimer = 0;
                jumping = false;

                // Landing dust and sound play only on the first grounded update after being
                // airborne.
                if(!stoodLastStep)
                {
                    level.effects.CreateLandingDust(self.X, self.Y - 20, level.layerDictionary["frontLayer"]);
                    AudioManager.PlaySound("PilotStatueLand", "sndBoulderLand");
                }
            }

            stoodLastStep = level.col.CheckBottom(self, gravity);
        }

        private void UpdateTimer()
        {
            if(timer > 0)
            {
                timer--;
            }

            if(jumpTimer > 0)
            {
                jumpTimer--;
            }

            if(dashDoublePressTime > 0)
            {
                dashDoublePressTime--;
            }

            // timer stays at 0 once it has counted down, so from then on yourStamina drops every
            // update.
            if(yourStamina > 0 && timer % 5 == 0)
            {
                yourStamina--;
            }
        }
    }
}
