/*
 * Runs the hero's dive as a sprite animator, along with a variant dive and a small scale-in
 * helper. SetVelocity starts a dive by storing a polar velocity (flyAngle, flySpeed) and switching
 * the shared Gravity object to free movement. Each Update then steers and moves the hero through
 * CheckFall, Move and CheckRecover, or, while the "flip" animation plays, drifts and hands control
 * back to heroMove. Move ends the dive on contact: slopes lead to LandOnGround, and fast sideways
 * hits lead to CrashWithWall. A landing freezes the stun pose; touching the ground starts a
 * recovery timer, and RestoreHeroControl undoes the dive setup. The flags falling and hitWall, and
 * the Gravity fields force, MaxPull, PullDelay and active, carry this state between the methods.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.PlayerMovements
{
    /// <summary>
    /// Grows the sprite from scale 0 by scalePerStep on each update until it reaches 1, then
    /// detaches itself; with the default 0.1 this takes roughly ten updates.
    /// </summary>
    public class ScaleInMovement : SpriteAnimator
    {
        float scale;
        float scalePerStep;

        public ScaleInMovement(Level level, TextureSprite self, float scalePerStep = 0.1f) : base(level, self)
        {
            // Starting at zero means the sprite is drawn at no size until its first update.
            scale = 0;
            this.scalePerStep = scalePerStep;
            self.SetScale(scale);
        }

        public override void Update(Sprite parent)
        {
            scale += scalePerStep;
            self.SetScale(scale);
            // Overshoot is clamped, so steps of 0.3 reach 1.2 on the fourth update and are set
            // back to exactly 1 before the animator removes itself; base.Update still runs on that
            // last update.
            if (scale >= 1)
            {
                scale = 1;
                self.SetScale(1);
                self.SpriteAnimators.Remove(this);
            }
            base.Update(parent);
        }
    }

    /// <summary>
    /// Obsolete variant where the sprite angle is the heading and velocity is built from drag along
    /// the travel direction, a sideways push and a constant downward pull, instead of turning
    /// toward set angles.
    /// </summary>
    [Obsolete]
    public class PhysicalHeroDive: HeroDiveBackup
    {
        public PhysicalHeroDive(Level level, TextureSprite self, Gravity grav, AnimatedParticleController dustParticles, PlatformMovement heroMove)
            :base(level, self, grav, dustParticles, heroMove)
        {
            
        }
        protected override Vector2 CalculateVelocity(Input input, Vector2 velocity)
        {
            Rad rad = new Rad(self.angle);

            // Each held direction rotates the heading by 0.1 radians per update, so holding both
            // cancels out.
            if (input.Left)
            {
                rad -= 0.1f;
            }
            if (input.Right)
            {
                rad += 0.1f;
            }
            var perperdicularToHeadingVelocity = Vector2.Zero;

            // A press of X adds a one-off push of length 2 toward the mouse, measured from the
            // fixed point (200, 150).
            if (input.XPressed) {
                var mouseAngle = Geometry.PointDirection(200, 150, Input.mousePos.X, Input.mousePos.Y);
                perperdicularToHeadingVelocity = Geometry.ToVector(2, mouseAngle);
            }

            self.angle = rad;
            // forward is the heading turned by 90 degrees, so the sprite angle sits a quarter turn
            // off the direction the velocity is compared with.
            float forward = self.angle + Geometry.Rad(90);

            float currentSpeed = velocity.Length();
            float velocityAngle = Geometry.GetAngle(velocity);

            bool downwards = velocity.Y < 0;

            // The forward term is applied opposite the velocity direction: a positive power such
            // as 0.005 acts as drag, and the negative -0.002 used when velocity.Y is below zero
            // adds speed instead.
            float power = downwards ? -0.002f : 0.005f;

            float goingAngle = Geometry.TurnDistance(forward, velocityAngle);
            // turnFactor is 1 when heading and velocity agree and falls linearly with the angle
            // between them, never below 0.1; an angle of 45 degrees gives 1 - 0.5 = 0.5.
            float turnFactor = Math.Max(0.1f, 1 - Math.Min(Geometry.Rad(90), goingAngle) / Geometry.Rad(90));

            float forwardVelocity = currentSpeed * power * turnFactor;
            float perpendicularToHeadingSpeed = 0.2f;

            float perpendicularVelocityAngle = 0;

            Rad heading = new Rad(forward);
            Rad quarterTurn = new Deg(90).Rad;

            // The sideways push points 60 degrees from the heading while Up is held and 90 degrees
            // otherwise, on the side chosen by whether the heading is past a quarter turn.
            float variance = input.Up ? Geometry.Rad(60) : Geometry.Rad(90);

            if (heading > quarterTurn)
            {
                perpendicularVelocityAngle = forward + variance;
            }
            else
            {
                perpendicularVelocityAngle = forward - variance;
            }

            float angleDifference = Geometry.TurnDistance(forward, velocityAngle);
            // The complement of turnFactor, floored at 0 instead of 0.1: it is 0 when aligned and
            // 1 at 90 degrees or more. At 45 degrees and speed 10 this gives a sideways speed of
            // 10 * 0.2 * 0.5 = 1.
            float perpendicularTurnFactor = Math.Max(0, Math.Min(Geometry.Rad(90), angleDifference) / Geometry.Rad(90));

            float perpendicularSpeed = currentSpeed * perpendicularToHeadingSpeed * perpendicularTurnFactor;
            var perpendicularVelocity = Geometry.ToVector(perpendicularSpeed, perpendicularVelocityAngle);
            var forwardVelocityVector2 = Geometry.ToVector(forwardVelocity, (float)(velocityAngle + Geometry.Rad(180)));

            // A constant 0.16 per update is added directly, apart from the Gravity object.
            var g = new Vector2(0, 0.16f);

            velocity += forwardVelocityVector2 + perpendicularVelocity + g
                + perperdicularToHeadingVelocity;
            return velocity;
        }


    }

	public class HeroDiveBackup : SpriteAnimator
	{
        /// <summary>
        /// Dive velocity in polar form, in radians; 90 degrees is the resting target the steering
        /// returns to, and 45 to 135 degrees counts as pointing downwards.
        /// </summary>
        float flyAngle;
        float flySpeed;
        /// <summary>
        /// Cartesian speeds kept beside velocity: the wall checks, air-recovery drift and hand-off
        /// to heroMove use these.
        /// </summary>
        float velocityX;
        float velocityY;
        /// <summary>
        /// Set to 90 by SetVelocity(angle, speed); while above zero, steering input is ignored and
        /// the angle drifts toward 90 degrees.
        /// </summary>
        float regainControlTimer;

        /// <summary>
        /// A recovery input only counts once this has counted down; it starts at 60 and is reset to
        /// 10 by each SetVelocity.
        /// </summary>
        int airRecoveryCooldown;
        /// <summary>
        /// Set to 3 when a dive starts; floor contact is ignored until it has counted down, while
        /// ceiling contact is always checked.
        /// </summary>
        int checkBotTimer;
        /// <summary>
        /// Set to 30 when the stunned hero touches ground; reaching zero starts the
        /// "recoverFromStun" animation.
        /// </summary>
        int recoverTimer;
        /// <summary>
        /// Number of updates the solid-color shader stays on after a landing or crash.
        /// </summary>
        int flashDelay;
        
        bool dead = false;
        bool falling = false;
        /// <summary>
        /// Set only by the parameterless SetVelocity and consumed on the first falling update,
        /// which flips the sprite and plays the dive-start feedback.
        /// </summary>
        bool flipOnUpdate = false;
        bool hitWall = false;
        /// <summary>
        /// Set when a wall check finds no tile beside the hero, which makes CheckFall restore the
        /// normal pull of 0.2.
        /// </summary>
        bool slideOffWall = false;

        Gravity grav;
        GameCue sndGust;
        Vector2 velocity;

        PlatformMovement heroMove;
        AnimatedParticleController dustParticles;

        public float FlySpeed { get { return flySpeed; } }
        public float FlyAngle { get { return flyAngle; } }

        /// <summary>
        /// Move runs only while this is true, so a wall crash halts steering even though falling
        /// stays true.
        /// </summary>
        public bool IsFlying { get { return !hitWall && falling; } }

        public HeroDiveBackup(Level level, TextureSprite self, Gravity grav, AnimatedParticleController dustParticles, PlatformMovement heroMove) : base(level, self) { 
            this.grav = grav;
            this.dustParticles = dustParticles;
            this.heroMove = heroMove;
            
            airRecoveryCooldown = 60;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            sndGust = new GameCue("sndGustyWindLoop");

            // White solid-color shader that UpdateFlash and RestoreHeroControl switch on and off.
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
        }
		public override void Update(Sprite parent)
		{
			if (active)
			{
                heroMove.UpdateFlashing();

                var input = Input.State;

                checkBotTimer = Utility.StepTowards(checkBotTimer, 1);
                regainControlTimer = Utility.StepTowards(regainControlTimer);
                UpdateFlash();

                // The dive logic runs whenever "flip" is not playing; during "flip" the else
                // branch drifts the hero and waits to hand control back.
                if (self.Animator.AnimationPlaying != "flip")
                {
                    CheckFall(input);
                    if (IsFlying)
                    {
                        Move(input);
                    }
                    CheckRecover();

                    airRecoveryCooldown = Utility.StepTowards(airRecoveryCooldown);

                    bool airRecoveryInput = false;

                    // Stuck on a wall, any direction press counts as a recovery input; in open air
                    // only X or B does.
                    if ( hitWall ) {
                        airRecoveryInput = input.DownPressed || input.UpPressed || input.LeftPressed || input.RightPressed;
                    } else {
                        airRecoveryInput = input.XPressed || input.BPressed;
                    }

                    if (airRecoveryInput && airRecoveryCooldown <= 0)
                    {
                        // PerformRecover ends this animator through RestoreHeroControl, so nothing
                        // else in this branch acts on later updates.
                        PerformRecover(input);
                    }
                }
                else
                {
                    MoveDuringAirRecovery();
                    float targetVelocityX = 0.1f;
                    float targetVelocityY = 0.1f;

                    if (input.Left)
                    {
                        // The value used depends on whether the held direction matches the current
                        // horizontal motion: 0.08 when it does and 0.12 when it is against it.
                        targetVelocityX = velocityX < 0 ? 0.08f : 0.12f;
                    }
                    if (input.Right)
                    {
                        targetVelocityX = velocityX > 0 ? 0.08f: 0.12f;
                    }
                    
                    velocityX = Utility.StepTowards(velocityX, targetVelocityX);
                    velocityY = Utility.StepTowards(velocityY, targetVelocityY);

                    bool playerWantsToMove = input.Left || input.Right || input.Up || input.Down;

                    // Control returns when the animation ends, or early from heroMove's frame 10
                    // if any direction is held.
                    if (self.Animator.AnimationFinished || ( heroMove.animator.CurrentFrame >= 10 & playerWantsToMove ) ) {
                        
                        heroMove.HideSpeedlines();
                        sndGust.Stop();
                        heroMove.active = true;

                        heroMove.PlayIdleAnimation();

                        heroMove.hurtDelay = 0;
                        heroMove.flashingDelay = 60;

                        // Horizontal speed carries over into normal flight so the hand-off does
                        // not stop the hero.
                        heroMove.horizontalSpeed = velocityX;

                        heroMove.StartFlight();

                        // The checks run in order, so the last match wins: Left overrides Right,
                        // and Up or Down overrides both, with Down winning over Up.
                        if (playerWantsToMove)
                        {
                            if (input.Left || input.Right)
                            {
                                if (input.Right)
                                {
                                    heroMove.animator.setAnimation(velocityX > 0 ? "turnFly" : "startFly");
                                }
                                if (input.Left)
                                {
                                    heroMove.animator.setAnimation(velocityX < 0 ? "turnFly" : "startFly");
                                }
                            }

                            if (input.Up)
                            {
                                heroMove.animator.setAnimation("startFlyUp");
                                // Vertical speed becomes the gravity force and its target, so
                                // upward or downward motion continues after the hand-off.
                                heroMove.gravity.force = velocityY;
                                heroMove.SetTargetGravityForce(velocityY);
                            }

                            if (input.Down)
                            {
                                heroMove.animator.setAnimation("startDescend");
                                heroMove.gravity.force = velocityY;
                                heroMove.SetTargetGravityForce(velocityY);
                            }
                        }
                        
                        // Restores the normal fall cap of 7, which the dive raises to 11, before
                        // gravity is turned back on.
                        grav.MaxFallSpeed = 7f;
                        grav.active = true;
                        active = false;
                    }
                }

                // The quit screen can be opened at any point of the dive, including during "flip".
                if (input.BackPressed) {
                    level.heroMove.OpenQuitScreen();
                }
            }
			base.Update(parent);
		}

        /// <summary>
        /// Counts flashDelay down and keeps the shader on while it is above zero; a value of 7
        /// gives six updates with the effect on before it is switched off on the step that reaches
        /// zero.
        /// </summary>
        void UpdateFlash()
        {
            if (flashDelay > 0)
            {
                flashDelay--;
                self.TexRenderer.SetUseEffect(flashDelay > 0);
            }
        }

        /// <summary>
        /// Turns flyAngle within rate limits, rebuilds velocity from flyAngle and flySpeed, then
        /// updates facing, speed, wind sound, speedlines and animation speed. The incoming velocity
        /// is only read for the sign of its X.
        /// </summary>
        protected virtual Vector2 CalculateVelocity(Input input, Vector2 velocity)
        {
            bool leftPressed = input.Left;
            bool rightPressed = input.Right;



            if (regainControlTimer <= 0)
            {
                if (leftPressed)
                {
                    // Above speed 8, holding Left turns toward 225 degrees at 2.5 degrees per
                    // update. At 8 or less, the angle only straightens toward 90 degrees, at 1
                    // degree per update or 2.5 when moving against the held direction.
                    if (flySpeed > 8)
                    {
                        Geometry.MoveTowardsAngle(ref flyAngle, Utility.ToRadians(225), Utility.ToRadians(2.5f));
                    }
                    else
                    {
                        float targetTurn = 1f;
                        if (velocity.X > 0)
                        {
                            targetTurn = 2.5f;
                        }
                        Geometry.MoveTowardsAngle(ref flyAngle, Utility.ToRadians(90), Utility.ToRadians(targetTurn));
                    }
                }
                else if (rightPressed)
                {
                    if (flySpeed > 8)
                    {
                        Geometry.MoveTowardsAngle(ref flyAngle, Utility.ToRadians(-45), Utility.ToRadians(2.5f));
                    }
                    else
                    {
                        float targetTurn = 1f;
                        if (velocity.X < 0)
                        {
                            targetTurn = 2.5f;
                        }
                        Geometry.MoveTowardsAngle(ref flyAngle, Utility.ToRadians(90), Utility.ToRadians(targetTurn));
                    }
                }
                else
                {
                    // Without horizontal input, or while regainControlTimer runs, the angle drifts
                    // back to 90 degrees at 2 degrees per update.
                    Geometry.MoveTowardsAngle(ref flyAngle, Utility.ToRadians(90), Utility.ToRadians(2));
                }
            }
            else
            {
                Geometry.MoveTowardsAngle(ref flyAngle, Utility.ToRadians(90), Utility.ToRadians(2));
            }

            velocity = Geometry.ToVector(flySpeed, flyAngle);

            float currentAngle = new Rad(flyAngle).Wrapped;
            float degree = Geometry.ToDegrees(currentAngle);
            if (degree < 0)
            {
                degree += 360;
            }

            // Facing only changes while steering, with a dead zone of ±0.1 on X so a near-vertical
            // dive does not flip back and forth.
            if (regainControlTimer <= 0 && (leftPressed || rightPressed))
            {
                if (velocity.X > 0.1)
                {
                    self.IsFlipped = true;
                }
                if (velocity.X < -0.1)
                {
                    self.IsFlipped = false;
                }
            }

            bool pointingDownwards = currentAngle >= Utility.ToRadians(45) && currentAngle <= Utility.ToRadians(135);
            if (pointingDownwards)
            {
                // The step shrinks as flySpeed grows: 0.25 * (1 - 12/24) = 0.125 at speed 12, and
                // 0 at 24.
                float offset = 1 - flySpeed / 24;
                flySpeed = Utility.StepTowards(flySpeed, 0.25f * offset, 24);
            }
            else
            {
                // Outside the downward range, the step is a flat 0.1 with 6 in place of 24.
                flySpeed = Utility.StepTowards(flySpeed, 0.1f, 6);
            }


            if (!sndGust.IsPlaying())
            {
                sndGust.Play();
            }

            if (velocity.Y > 5)
            {
                // Passes the negative of the excess over 5, so a vertical speed of 8 sends -3.
                heroMove.CheckSpeedlines(-(velocity.Y - 5));
            }
            // Volume rises one step per unit of speed (0 at speed 9), and pitch reaches 1 at speed
            // 17.
            float vol = -9 + flySpeed;
            float pitch = (flySpeed / 17);
            sndGust.SetVolume(vol);
            sndGust.SetPitch(pitch);

            float min = 0.2f;
            float max = 0;

            const float minForce = 0;
            const float maxForce = 28f;
            var force = (flySpeed - minForce) / (maxForce - minForce);
            force = Utility.Clamp(force, 0, 1f);

            // Animation speed goes linearly from 0.2 at flySpeed 0 to 0 at 28 and is clamped, so
            // speed 14 gives 0.1 and faster dives animate more slowly.
            var speed = min + (max - min) * force;


            heroMove.animator.setCustomSpeed(speed);

            return velocity;
        }
        /// <summary>
        /// Vertical motion is handed to the Gravity object through grav.force, while horizontal
        /// motion is done here in whole pixels; the fraction is truncated, so 2.9 moves 2 pixels.
        /// </summary>
        void Move(Input input)
        {
            velocity = CalculateVelocity(input, velocity);
            int xNum = (int)velocity.X;
            grav.force = velocity.Y;

            velocityX = velocity.X;

            // Steps one pixel at a time so a wall stops the hero at the first overlapping pixel.
            while (xNum > 0)
            {
                xNum--;
                self.X++;
                if (grav.CheckRight(self))
                {
                    xNum = 0;
                    Rectangle detector = grav.detectorRight;
                    int topmin = 0;
                    int topmax = 0;

                    // Probes the wall edge at the detector's top and 2 pixels below its bottom; a
                    // slope at either point counts as a landing rather than a crash.
                    topmin = detector.Top + this.self.Y;
                    topmax = detector.Bottom + this.self.Y + 2;

                    int rightpoint = detector.Right + this.self.X;

                    bool topSlope = Collisions.IsSlope(rightpoint, topmin, this.grav);
                    bool botSlope = Collisions.IsSlope(rightpoint, topmax, this.grav);
                    if (topSlope | botSlope)
                    {
                        LandOnGround();
                        velocityX = 0;
                    }
                    else
                    {
                        // Only a falling hero moving faster than 2 crashes, after backing off 12
                        // pixels; a slower falling hero just stops, and a non-falling one has the
                        // dive velocity's X zeroed.
                        if (falling)
                        {
                            if (velocityX > 2)
                            {
                                self.X -= 12;
                                CrashWithWall(Utility.ToRadians(270));
                            }
                        }
                        else
                        {
                            velocity.X = 0;
                        }
                    }
                    // Undoes the step that entered the wall, after any backoff.
                    this.self.X--;
                    break;
                }
            }

            while (xNum < 0)
            {
                xNum++;
                self.X--;
                if (grav.CheckLeft(self))
                {
                    xNum = 0;
                    Rectangle detector = grav.detectorLeft;
                    int topmin = 0;
                    int topmax = 0;

                    topmin = detector.Top + this.self.Y;
                    topmax = detector.Bottom + this.self.Y + 2;

                    int leftpoint = detector.Left + this.self.X;

                    bool topSlope = Collisions.IsSlope(leftpoint, topmin, this.grav);
                    bool botSlope = Collisions.IsSlope(leftpoint, topmax, this.grav);
                    if (topSlope | botSlope)
                    {
                        LandOnGround();
                        velocityX = 0;
                    }
                    else
                    {
                        if (falling)
                        {
                            // Mirror of the right-side check: the threshold is -2, the backoff is
                            // +12 and the crash angle is 90 degrees.
                            if (velocityX < -2)
                            {
                                self.X += 12;
                                CrashWithWall(Utility.ToRadians(90));
                            }
                        }
                        else
                        {
                            velocityX = 0;
                        }
                    }
                    this.self.X++;
                    break;
                }
            }

            float currentZoom = 1f;
            CameraMovement cam = level.cam;
            var comparisonZoom = cam.maxZoom;
            currentZoom = comparisonZoom;

            cam.ZoomWithoutPerspective = false;

            // Eases LayerScale toward cam.maxZoom and snaps on arrival: rising uses 1/30 of the
            // gap clamped to [0.005, 0.5], falling uses 1/15 clamped to [0.001, 0.5]. A gap of 0.3
            // gives steps of 0.01 and 0.02.
            if (cam.LayerScale != comparisonZoom)
            {
                if (cam.LayerScale < comparisonZoom)
                {
                    float zoomStep = Utility.Abs(cam.LayerScale - comparisonZoom);
                    zoomStep /= 30;
                    zoomStep = Utility.Clamp(zoomStep, .005f, .5f);

                    cam.LayerScale += zoomStep;
                    if (cam.LayerScale >= comparisonZoom)
                    {
                        cam.LayerScale = comparisonZoom;
                    }
                }
                else
                {
                    float zoomStep = cam.LayerScale - comparisonZoom;
                    zoomStep /= 15;
                    zoomStep = Utility.Clamp(zoomStep, .001f, .5f);
                    
                    cam.LayerScale -= zoomStep;
                    if (cam.LayerScale <= comparisonZoom)
                    {
                        cam.LayerScale = comparisonZoom;
                    }
                }
            }
        }
        /// <summary>
        /// The loops do not stop on contact; each remaining step moves into the wall and back, so
        /// the sprite ends up touching it with that velocity zeroed.
        /// </summary>
        void MoveDuringAirRecovery()
        {
            int xNum = (int)velocityX;
            while (xNum > 0)
            {
                xNum--;
                self.X++;
                if (grav.CheckRight(self))
                {
                    velocityX = 0;
                    self.X--;
                }
            }

            while (xNum < 0)
            {
                xNum++;
                self.X--;
                if (grav.CheckLeft(self))
                {
                    velocityX = 0;
                    self.X++;
                }
            }

            int yNum = (int)velocityY;
            while (yNum > 0)
            {
                yNum--;
                self.Y++;
                if (grav.CheckBottom(self))
                {
                    velocityY = 0;
                    self.Y--;
                }
            }

            while (yNum < 0)
            {
                yNum++;
                self.Y--;
                if (grav.CheckTop(self))
                {
                    velocityY = 0;
                    self.Y++;
                }
            }
        }

        /// <summary>
        /// The dead flag makes the death sequence, which saves hero and camera positions, stops
        /// audio and pushes the death screen, run only once, even if health keeps falling.
        /// </summary>
        void Hurt(int hp)
        {
            level.CurrentPlayerInfo.currentHealth -= hp; 
            heroMove.flashingDelay = 60;

            if (level.CurrentPlayerInfo.currentHealth <= 0 && !dead)
            {
                dead = true;
                GameInfo.heroPos = new Vector2(self.X, self.Y);
                GameInfo.cameraPos = new Vector2(level.cam.x, level.cam.y);
                AudioManager.StopAllSounds();
                AudioManager.StopMusic();
                GameInfo.ScreenManager.AddScreen(new DeathScreen(level, DeathEffect.Normal), -1);
            }
        }
        /// <summary>
        /// Ends the dive by freezing animation 38 on frame 9, the pose CheckFall watches for
        /// touchdown, and by moving the origin back from 48 to 96.
        /// </summary>
        void LandOnGround()
        {
            heroMove.HideSpeedlines();
            sndGust.Stop();
            heroMove.flashingDelay = 60;
            self.Animator.setAnimation(38);
            self.Animator.CurrentFrame = 9;
            self.Animator.active = false;
            AudioManager.PlaySound("HeroDiveLandOnGround", "jumpHard");
            AudioManager.PlaySound("HeroDiveLandOnGround2", "sndHit2");
            level.effects.CreateLandingDust(self.X, self.Y);
            self.angle = 0;
            self.SetOriginY(96);
            self.offsetY = 0;
            // A wall crash has already flipped the sprite, so the flip happens only for landings
            // that did not come from a wall.
            if (!hitWall)
            {
                self.IsFlipped = !self.IsFlipped;
            }

            falling = false;
            // A force of -2 gives a small bounce off the landing surface before the stun.
            grav.force = -2;
            flashDelay = 7;
            level.cam.SetShakeAmount(3f, 0.5f);
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, .05f);
            hitWall = false;
            grav.PullDelay = grav.MaxPull = 0.2f;

            // Large horizontal speeds are set to a fixed ±5 by sign, so -3.4 becomes -5, while 1.5
            // is kept.
            if (Utility.Abs(velocityX) > 2)
            {
                if (velocityX < 0)
                {
                    velocityX = -5;
                }
                else
                {
                    velocityX = 5;
                }
            }
        }
        /// <summary>
        /// Sticks the hero to a wall. hitWall turns IsFlying off so Move stops, the stun pose is
        /// frozen at the angle the caller passes (270 or 90 degrees), and a weak pull of 0.08 lets
        /// the hero slide down.
        /// </summary>
        void CrashWithWall(float angle)
        {
            heroMove.HideSpeedlines();
            sndGust.Stop();
            AudioManager.PlaySound("HeroDiveCrashWithWall", "hitWall1");
            AudioManager.PlaySound("HeroDiveCrashWithWall2", "sndHit");
            level.cam.SetWildShake(12, 0.5f, 3);
            flashDelay = 7;
            velocityX = 0;
            hitWall = true;
            slideOffWall = false;
            self.IsFlipped = !self.IsFlipped;
            self.Animator.setAnimation(38);
            self.Animator.CurrentFrame = 9;
            self.Animator.active = false;
            self.angle = angle;
            grav.PullDelay = grav.MaxPull = 0.08f;
            grav.force = 0;
            GameInfo.ScreenManager.AddScreen(new HurtWallScreen(level, 0, 3), -1);

            heroMove.flashingDelay = 60;
        }
        void CheckFall(Input input)
        {
            if (falling)
            {
                velocityX = Utility.StepTowards(velocityX, 0.1f );

                // Runs once per dive started by the parameterless SetVelocity: it raises the fall
                // cap to 11 and plays the flip sound, red flash and shake.
                if (flipOnUpdate)
                {
                    self.IsFlipped = !self.IsFlipped;
                    flipOnUpdate = false;

                    grav.MaxFallSpeed = 11f;
                    AudioManager.PlaySound("HeroDiveFlip", "crush");
                    level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.25f, .05f);
                    level.cam.SetShakeAmount(3f, 1f);
                    heroMove.TeleportGunnerOut();
                }
                
                // Rebuilt before Move steers on this update, so the sprite angle below follows the
                // previous update's heading.
                velocity = Geometry.ToVector(flySpeed, flyAngle);

                if (hitWall)
                {
                    if (slideOffWall)
                    {
                        // The MaxPull check means the normal pull is restored only once after the
                        // wall check reports open space.
                        if (grav.MaxPull != 0.2f)
                        {
                            grav.PullDelay = grav.MaxPull = 0.2f;
                            slideOffWall = false;
                        }
                    }
                    else
                    {
                        CheckWallSlide();
                    }
                }
                else
                {
                    // Rotates the sprite to its travel direction plus 270 degrees.
                    self.angle = Geometry.GetAngle(velocity) + Utility.ToRadians(270);
                }
                if (checkBotTimer <= 0 && grav.CheckBottom(self))
                {
                    LandOnGround();
                }
                if (grav.CheckTop(self))
                {
                    LandOnGround();
                }
            }
            else
            {
                velocityX = Utility.StepTowards(velocityX, 0.2f);
                // Only a stunned hero frozen on animation 38, frame 9, can touch down; doing so
                // resumes the animation from frame 10 and starts the 30-update recovery countdown.
                if (self.Animator.CurrentAnimation == 38 && self.Animator.CurrentFrame == 9)
                {
                    bool canLand = grav.CheckBottom(self);
                    if (canLand)
                    {
                        recoverTimer = 30;
                        self.Animator.active = true;
                        self.Animator.CurrentFrame = 10;
                        AudioManager.PlaySound("HeroDiveLand", "sndOtusLand");
                        dustParticles.CreateNewParticle(self.collisionRect.Center.X, self.collisionRect.Bottom, 0f);
                    }
                }
            }
        }
        void CheckRecover()
        {
            if (recoverTimer > 0)
            {
                recoverTimer--;
                if (recoverTimer <= 0)
                {
                    self.Animator.setAnimation("recoverFromStun");
                }
            }
            // When the recovery animation ends, control returns to heroMove with a jump of 3 and
            // the flash shader off.
            if (self.Animator.AnimationPlaying == "recoverFromStun" && self.Animator.AnimationFinished)
            {
                heroMove.HideSpeedlines();
                sndGust.Stop();
                RestoreHeroControl();
                heroMove.hurtDelay = 0;
                heroMove.flashingDelay = 60;
                heroMove.Jump(3);
                self.TexRenderer.SetUseEffect(false);
            }
        }

        /// <summary>
        /// Reverses the dive setup: it ends this animator, reactivates heroMove, resets the fall
        /// cap to 7, re-enables platforms and puts the origin back at 96.
        /// </summary>
        public void RestoreHeroControl()
        {
            this.active = false;
            heroMove.active = true;
            heroMove.PlayIdleAnimation();

            grav.MaxFallSpeed = 7f;
            grav.IgnorePlatforms = false;
            self.TexRenderer.SetUseEffect(false);
            self.angle = 0;
            self.SetOriginY(96);
            self.offsetY = 0;
        }
        /// <summary>
        /// Lets the hero roll out of a dive at once. heroMove is marked flying unless onGround is
        /// passed, and the current dive velocity is handed to the roll move.
        /// </summary>
        public void PerformRecover(Input input, bool onGround = false)
		{
			self.Animator.active = true;
            AudioManager.PlaySound("HeroDiveStart", "sndHit");
            AudioManager.PlaySound("HeroDiveStart2", "sndHeavyFlap01");
            self.Animator.setAnimation("roll", true);
			level.MainGameFrame.SetScreenFlashEffect(Color.Gold, 0.25f, .05f);

            grav.force = 0;
            self.angle = 0;
            self.SetOriginY(96);
            self.offsetY = 0;
            self.IsFlipped = !self.IsFlipped;
            heroMove.IsFlying = !onGround;
            RestoreHeroControl();

            heroMove.PerformRollMoveAfterFlight(velocity.X, velocity.Y, false);
            heroMove.HideSpeedlines();
            sndGust.Stop();
        }
        /// <summary>
        /// Runs on every fifth tick only. It looks 32 pixels to each side for a wall and spawns
        /// dust only while grav.force is above 1; finding nothing on either side sets slideOffWall.
        /// </summary>
        void CheckWallSlide()
        {
            if (level.ticks % 5 == 0)
            {
                bool slideCheck = false;
                if (level.col.IsObstacleTile(self.X - 32, self.CenterY, grav))
                {
                    if (grav.force > 1)
                    {
                        int i = 1 + Utility.Randomize(1);
                        string sprite = "Effects\\directDust" + i + "_40x26_strip6";
                        AudioManager.PlaySound("HeroDiveWallSlide", "throw");

                        TextureSprite directDust = TextureSprite.CreateSprite(level, sprite, 40, 26, self.X + 6 + Utility.Randomize(4), self.CenterY, self.Layer, true);
                        directDust.angle = GamedevUtility.Utility.ToRadians(90);
                        directDust.IsFlipped = true;
                        directDust.AddAnimator(new LightweightAnimator(level, directDust, 6, 0.08f, false, false));
                        directDust.AddAnimator(new FadeOutAndDestroy(level, directDust, 0.05f, 15, false));
                    }
                    slideCheck = true;
                }
                if (level.col.HasTile(self.X + 32, self.CenterY, grav))
                {
                    if (grav.force > 1)
                    {
                        int i = 1 + Utility.Randomize(1);
                        string sprite = "Effects\\directDust" + i + "_40x26_strip6";
                        AudioManager.PlaySound("HeroDiveWallSlide", "throw");
                        TextureSprite directDust = TextureSprite.CreateSprite(level, sprite, 40, 26, self.X - 6 - Utility.Randomize(4), self.CenterY, self.Layer, true);
                        directDust.angle = GamedevUtility.Utility.ToRadians(270);
                        directDust.AddAnimator(new LightweightAnimator(level, directDust, 6, 0.08f, false, false));
                        directDust.AddAnimator(new FadeOutAndDestroy(level, directDust, 0.05f, 15, false));
                    }
                    slideCheck = true;
                }
                slideOffWall = !slideCheck;
            }
        }

        /// <summary>
        /// Starts a dive from the hero's own input. It points 315 degrees up-right when unflipped
        /// or 225 degrees when flipped, at speed 6, with the Gravity object inactive and platforms
        /// ignored.
        /// </summary>
        public void SetVelocity()
        {
            sndGust.Play();
            sndGust.SetPitch(0);
            if (!self.IsFlipped)
            {
                flyAngle = GamedevUtility.Utility.ToRadians(315);
            }
            else
            {
                flyAngle = GamedevUtility.Utility.ToRadians(225);
            }

            flySpeed = 6;
            velocity = Geometry.ToVector(flySpeed, flyAngle);

            grav.MaxPull = grav.PullDelay = 0;
            grav.active = false;
            grav.IgnorePlatforms = true;
            falling = true;
            // Origin 48 with offset -48 is the dive pivot; LandOnGround, PerformRecover and
            // RestoreHeroControl set it back to 96 with offset 0.
            self.SetOriginY(48);
            self.offsetY = -48;
            level.heroMove.StopShake();
            flipOnUpdate = true;
            hitWall = false;
            checkBotTimer = 3;
            airRecoveryCooldown = 10;
        }

        /// <summary>
        /// Starts a dive from an outside angle and speed. Holding Right adds 1 degree, and the
        /// 90-update regainControlTimer blocks steering; no flip feedback is queued.
        /// </summary>
        public void SetVelocity(float angle, float speed)
        {
            sndGust.Play();
            sndGust.SetPitch(0);
            flyAngle = angle;
            flySpeed = speed;

            var input = Input.State;

            bool leftPressed = input.Left;
            bool rightPressed = input.Right;

            if (rightPressed)
            {
                flyAngle = angle + Geometry.Rad(1);
            }

            regainControlTimer = 90;
            velocity = Geometry.ToVector(flySpeed, flyAngle);

            grav.MaxPull = grav.PullDelay = 0;
            grav.active = false;
            grav.IgnorePlatforms = true;
            falling = true;
            self.SetOriginY(48);
            self.offsetY = -48;
            level.heroMove.StopShake();
            hitWall = false;
            checkBotTimer = 3;
            airRecoveryCooldown = 10;
        }
    }
}
