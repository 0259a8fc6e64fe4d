/*
 * Holds the shared behaviour of pirate gunners that go about a job until they notice the hero.
 * CurrentState is a state machine whose setter runs each state's entry actions, and Update runs
 * the per-frame work of the current state. Subclasses supply the job through StartedWorking and
 * UpdateWorking, and can hook StartAttacking, BackToWorkBegin and BackToWorkUpdate. The gun is a
 * separate linked sprite, shown only while attacking and aimed each frame. Bullets come from a
 * pool, and InSightRange decides every detection.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;



namespace Owlboy.GameMovements.EnemyMovements
{
    public abstract class BusyPirate : BaseEnemyMovement, IAnimationController
    {
        /// <summary>
        /// SpotTime is the length of SpottedHero in frames. SurpriseTime drives the
        /// squash-and-stretch in CheckSurprise.
        /// </summary>
        private const int SpotTime = 40;
        private const int SurpriseTime = 20;
        
        /// <summary>
        /// Pool of PirateBullet sprites registered as "pBullets" with 10 entries. Shoot draws from
        /// it.
        /// </summary>
        protected readonly Pool<ReuseSprite> pb;
        protected readonly TextureSprite gun;
        
        /// <summary>
        /// Per-state countdowns. In SpottedHero, actionTimer drives the surprise squash and
        /// changeTimer the exit. In Attacking, actionTimer paces shots and changeTimer times giving
        /// up.
        /// </summary>
        protected int actionTimer;
        protected int changeTimer;
        /// <summary>
        /// Set when the pirate recovers from being tripped. It forces an attack even without sight
        /// of the hero, and is cleared by the next shot.
        /// </summary>
        protected bool needsToRetaliate;
        /// <summary>
        /// Only set if the level has an NPC called "CrateAreaManager". Otherwise InSightRange does
        /// no hiding check.
        /// </summary>
        protected CrateAreaManager hideManager;
        
        private State m_state;

        protected abstract void StartedWorking();
        protected abstract void UpdateWorking();

        protected BusyPirate(Level level, TextureSprite self) : base(level, self)
        {
            #region Textures And Animations

            // CreateGun is virtual and runs during this constructor, so an override runs before
            // any derived constructor body.
            gun = CreateGun();

            self.addLinkedSprite(gun);
            
            pb = Pool.SharedSprites<PirateBullet>("pBullets", level, 10, Sprites.SuperBullet);
            
            self.SetNewTexture("Enemies\\PirateMinionGunner\\", 100, 100,
                "sprIdle_strip16",
                "sprWalk_strip8",
                "sprStop_strip2",
                "sprRun_strip8",
                "sprClimb_strip8",
                "sprJumpUp_strip2",
                "sprJumpDown_strip3",
                "sprAimUp",
                "sprBrake_strip4",
                "spr_PirateMinionGunner_100x100",
                "trip_strip9",
                "dazed_strip4",
                "startDazeRecover_strip3",
                "recoverFromDaze_strip4",
                "webTrapped_strip3", //15
                "webCharge_strip7",
                "webBreak_strip5", //17
                "slash1_strip12",
                "confused_strip13",
                "bow_strip11");
            #endregion

            var textureAnimator =
                new TextureSpriteAnimator(level, self, SurpriseTime) {active = true};

            textureAnimator.setAnimationDetails(0, 16, -1, 0, ANIM_TIME_GENERAL, "idle");
            textureAnimator.setAnimationDetails(1, 8, -1, 0, ANIM_TIME_GENERAL, "walk");
            textureAnimator.setAnimationDetails(2, 5, -1, 0, ANIM_TIME_GENERAL, "stop");
            textureAnimator.setAnimationDetails(3, 8, -1, 0, ANIM_TIME_GENERAL, "run");
            textureAnimator.setAnimationDetails(4, 8, -1, 0, 0.04f, "climb");
            textureAnimator.setAnimationDetails(5, 2, 0, 0, ANIM_TIME_GENERAL, "jumpup");
            textureAnimator.setAnimationDetails(6, 3, 0, 0, ANIM_TIME_GENERAL, "jumpdown");
            textureAnimator.setAnimationDetails(7, 1, -1, 0, ANIM_TIME_GENERAL, "aimup");
            textureAnimator.setAnimationDetails(8, 4, -1, 0, ANIM_TIME_GENERAL, "brake");
            textureAnimator.setAnimationDetails(9, 1, -1, 0, ANIM_TIME_GENERAL, "idlenoarm");
            textureAnimator.setAnimationDetails(10, 9, 0, 0, .12f, jumpToAnimation: 11, animId: "trip");
            // Trip chains into dazed, startRecover and recover through jumpToAnimation. The end of
            // recover restores health to 5.
            textureAnimator.setAnimationDetails(11, 4, 9, 0, ANIM_TIME_GENERAL, jumpToAnimation: 12, animId: "dazed");
            textureAnimator.setAnimationDetails(12, 3, 0, 0, ANIM_TIME_GENERAL, jumpToAnimation: 13, animId: "startRecover");
            textureAnimator.setAnimationDetails(13, 4, 0, 0, ANIM_TIME_GENERAL, jumpToAnimation: -1, animId: "recover", actionOnEnd: () => health = 5);
            textureAnimator.setAnimationDetails(14, 3, 2, 0, ANIM_TIME_GENERAL, "webTrapped");
            textureAnimator.setAnimationDetails(15, 7, 3, 5, 0.1f, "webCharge");
            textureAnimator.setAnimationDetails(16, 5, 0, 0, ANIM_TIME_GENERAL, jumpToAnimation: -1, animId: "webBreak");
            textureAnimator.setAnimationDetails(17, 12, 0, 0, 0.1f, jumpToAnimation: -1, animId: "slash");
            textureAnimator.setAnimationDetails(18, 13, 0, 0, 0.1f, jumpToAnimation: -1, animId: "confused");
            textureAnimator.setAnimationDetails(19, 11, 0, 0, ANIM_TIME_GENERAL, jumpToAnimation: -1, animId: "bow");
            

            self.AddAnimator(textureAnimator);
            self.Animator = textureAnimator;

            // The collision box is 20 wide and 40 high, offset 10 left and 80 up from the sprite
            // position.
            self.SetCollisionDefinition(-10, -80, SurpriseTime, SpotTime);

            // Bullets bounce off, and the bulletDamage override below does nothing, so bullets
            // never hurt a pirate.
            bulletCollision = BulletCollisionType.Reflect;

            var reflectShader = new ReflectShader(_spriteHandler, self, 0.04f);
            self.Shader = reflectShader;
            this.reflectShader = reflectShader;

            var flashShader = new FullColorShader(_spriteHandler, Color.White);
            flashEffect = flashShader;

            // Setting the state here calls the abstract StartedWorking from the base constructor,
            // before the derived constructor body has run.
            CurrentState = State.Working;
        }

        public override void LoadAdditionalContent()
        {
            if (level.npcList.ContainsKey("CrateAreaManager"))
            {
                hideManager = level.npcList["CrateAreaManager"].MustGetAnimator<CrateAreaManager>();
            }

            base.LoadAdditionalContent();
        }

        protected State CurrentState
        {
            get { return m_state; }
            set
            {
                // lastState is kept so that leaving Attacking hides the gun after the new state's
                // entry actions.
                var lastState = m_state;
                m_state = value;

                switch (m_state)
                {
                    case State.Working:
                        StartedWorking();
                        break;
                    case State.SpottedHero:
                        // The hero is noticed: the pirate stands idle for 40 frames, and the first
                        // 20 of them play the surprise stretch.
                        changeTimer = SpotTime;
                        actionTimer = SurpriseTime;
                        self.Animator.PlayAnimation("idle");
                        break;
                    case State.Attacking:
                        self.Animator.PlayAnimation("idlenoarm");
                        // Aims the gun before it becomes visible, so it does not appear for one
                        // frame at a stale angle.
                        PositionAndAimGun(gun, hero.Center);
                        StartAttacking();
                        actionTimer = 60;
                        changeTimer = 60;
                        gun.Visible = true;
                        break;
                    case State.Tripped:
                        self.Animator.PlayAnimation("trip");
                        // While tripped, the pirate is off the level's enemy list. Update adds it
                        // back when recovery begins.
                        level.RemoveFromEnemyList(self);
                        break;
                    case State.Webbed:
                        self.Animator.PlayAnimation("webTrapped");
                        // Restores normal size in case the web lands during the surprise stretch.
                        self.SetDestinationRectBounds(self.Width, self.Height);
                        break;
                    case State.Confused:
                        self.Animator.PlayAnimation("confused");
                        break;
                    case State.BackToWork:
                        BackToWorkBegin();
                        break;
                }

                if (lastState == State.Attacking)
                {
                    gun.Visible = false;
                }
            }
        }

        public void SetState(string state)
        {
            // Uses enum names as written, for example "Attacking". Enum.Parse throws for a name
            // that is not in State.
            CurrentState = (State)Enum.Parse(typeof(State), state);
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // A web is always reported as handled, but only traps the pirate in the states
            // VulnerableToWebs accepts.
            if (action == "twigWeb")
            {
                if (VulnerableToWebs())
                {
                    CurrentState = State.Webbed;
                }

                return true;
            }
            
            // Bomb triggers are absorbed with no effect.
            if (action == "TriggerBomb")
            {
                return true;
            }

            if (action == "explode")
            {
                CurrentState = State.Tripped;
                return true;
            }
            
            return base.HurtEnemy(damage, action, otherMovement);
        }

        public override void Update(Sprite parent)
        {
            // The base update runs even when the pirate is inactive. Only the state logic below is
            // skipped.
            base.Update(parent);

            if (!active)
            {
                return;
            }

            switch (CurrentState)
            {
                case State.Working:
                    UpdateWorking();
                    break;
                case State.SpottedHero:
                    // Faces the hero. IsFlipped is true when the hero is to the right.
                    self.IsFlipped = self.X < hero.X;

                    int width, height;
                    CheckSurprise(out width, out height, actionTimer);

                    self.SetDestinationRectBounds(width, height);

                    actionTimer--;

                    changeTimer--;
                    // After the 40 frames, a pending retaliation always attacks. Otherwise the
                    // pirate attacks only if the hero is still in sight, and else becomes
                    // Confused.
                    if (changeTimer <= 0)
                    {
                        if (!needsToRetaliate)
                        {
                            CurrentState = !InSightRange(hero) ? State.Confused : State.Attacking;
                        }
                        else
                        {
                            CurrentState = State.Attacking;
                        }
                    }
                    break;
                case State.Attacking:
                    // The gun tracks the hero every frame, even when the hero cannot be seen.
                    PositionAndAimGun(gun, hero.Center);
                    self.IsFlipped = self.X < hero.X;
                    var tSighted = InSightRange(hero);

                    if (tSighted || needsToRetaliate)
                    {
                        if (actionTimer == 0)
                        {
                            actionTimer = 60;
                            changeTimer = 0;
                        }
                    }

                    // Fires every 60 frames. A shot clears any pending retaliation, and if the
                    // hero is out of sight it refills changeTimer to 60.
                    if (actionTimer > 0)
                    {
                        actionTimer--;
                        if (actionTimer <= 0)
                        {
                            actionTimer = 60;
                            Shoot();
                            needsToRetaliate = false;
                            if (!tSighted)
                            {
                                changeTimer = 60;
                            }
                        }
                    }
                    // The give-up countdown only runs while the hero is unseen and no retaliation
                    // is pending. When it reaches zero, the pirate goes back to work.
                    if (!tSighted && !needsToRetaliate)
                    {
                        if (changeTimer > 0)
                        {
                            changeTimer--;
                            if (changeTimer <= 0)
                            {
                                CurrentState = State.BackToWork;
                            }
                        }
                    }

                    break;
                case State.Tripped:

                    // The state changes as soon as the recover animation starts playing, not when
                    // it ends.
                    switch (self.Animator.AnimationPlaying)
                    {
                        case "recover":
                            needsToRetaliate = true;
                            level.AddToEnemyList(self);
                            CurrentState = State.Attacking;
                            break;
                    }

                    break;
                case State.Webbed:
                    var animationPlaying = self.Animator.AnimationPlaying;
                    // Steps through trapped, charge and break as each animation finishes, then
                    // attacks once the web breaks.
                    if (self.Animator.AnimationFinished)
                    {
                        switch (animationPlaying)
                        {
                            case "webTrapped":
                                self.Animator.PlayAnimation("webCharge");
                                break;
                            case "webCharge":
                                self.Animator.PlayAnimation("webBreak");
                                break;
                            case "webBreak":
                                CurrentState = State.Attacking;
                                break;
                        }
                    }

                    break;
                case State.Confused:
                    // The pirate gives up when the confused animation ends or has been replaced by
                    // another. Seeing the hero during it starts an attack instead.
                    if (self.Animator.AnimationFinished)
                    {
                        CurrentState = State.BackToWork;
                    }
                    else if (self.Animator.AnimationPlaying != "confused" && CurrentState == State.Confused)
                    {
                        CurrentState = State.BackToWork;
                    }
                    else if (InSightRange(hero))
                    {
                        CurrentState = State.Attacking;
                    }
                    break;
                case State.BackToWork:
                    BackToWorkUpdate();
                    break;
            }

            UpdateFlashEffect();
        }

        protected virtual void StartAttacking()
        {
        }

        protected virtual void BackToWorkBegin()
        {
        }

        /// <summary>
        /// Unless BackToWorkBegin sets changeTimer, it is already zero or below when entered from
        /// Attacking or Confused. In that case this default returns to Working on its first update.
        /// </summary>
        protected virtual void BackToWorkUpdate()
        {
            self.Animator.PlayAnimation("idle");
            changeTimer--;
            if (changeTimer <= 0)
            {
                CurrentState = State.Working;
            }
        }

        /// <summary>
        /// Gives a pixel step for walking, used only on the frame where the animation frame
        /// changes. The step is 3 px on frames 0–3, 5 and 6, and 6 px on frames 4 and 7. It is 0
        /// when the frame is unchanged or outside 0–7.
        /// </summary>
        protected int CheckFootMovement()
        {
            int step = 0;
            var textureAnimator = self.Animator;
            if (textureAnimator.CurrentFrame != textureAnimator.LastFrame)
            {
                switch (textureAnimator.CurrentFrame)
                {
                    case 0:
                        step = 3;
                        break;
                    case 1:
                        step = 3;
                        break;
                    case 2:
                        step = 3;
                        break;
                    case 3:
                        step = 3;
                        break;
                    case 4:
                        step = 6;
                        break; //Left foot lifts
                    case 5:
                        step = 3;
                        break;
                    case 6:
                        step = 3;
                        break;
                    case 7:
                        step = 6;
                        break; //Right foot lifts
                }
            }
            return step;
        }

        protected void PositionAndAimGun(TextureSprite gun, Point target)
        {
            // The gun sits 60 px above the pirate's position, and its angle points from there to
            // the target.
            gun.X = self.X;
            gun.Y = self.Y - 60;
            Rad angleRad = Rad.Direction(gun.X, gun.Y, target.X, target.Y);

            float angle = angleRad.Wrapped;

            // Past ±90 degrees the gun points left. The sprite is then flipped on both axes and
            // pivots on its left edge instead of its right, so it is not drawn upside down.
            bool flipped = angle < -Geometry.Rad(90) || angle > Geometry.Rad(90);

            gun.flipped = flipped ? SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically : SpriteEffects.FlipHorizontally;
            gun.origin = new Vector2(flipped ? 0 : gun.Width, gun.Height / 2);

            // The flip decision above uses the unclamped angle. The clamp then caps the angle at
            // 50 degrees when the pirate faces right, or raises it to at least 130 degrees when it
            // faces left.
            if (self.IsFlipped)
            {
                if (angleRad > Rad.FromDeg(50))
                {
                    angleRad = Rad.FromDeg(50);
                }
            }
            else
            {
                if (angleRad < Rad.FromDeg(130))
                {
                    angleRad = Rad.FromDeg(130);
                }
            }

            gun.angle = (float) angleRad;
        }

        protected virtual void Shoot()
        {
            gun.Animator.PlayAnimation(0, true);

            // The bullet spawns gun.Width - 3 px along the gun's angle from its pivot. SetAngle is
            // given 14 and that same angle.
            Vector2 bulletPos = gun.Pos + Geometry.ToVector(gun.Width - 3, gun.angle);
            var bullet = pb.PlaceParticle(bulletPos, gun.Layer);
            // PlaceParticle can return no sprite, and the shot is then silently skipped apart from
            // the gun animation.
            if (bullet.HasValue)
            {
                PirateBullet bulletMove = bullet.Value.MustGetAnimator<PirateBullet>();
                bulletMove.SetAngle(14, gun.angle.AsRad());
            }
        }

        private void CheckSurprise(out int width, out int height, int timer)
        {
            // t runs from 0 to 1 as the timer falls from 20 to 0. At 10, t is 0.5. Negative timers
            // clamp to 1, which gives the normal size.
            float t = 1 - timer / (float)SurpriseTime;
            t = Utility.Clamp(t, 0f, 1f);

            // With Tween.Hop the pirate moves towards 90% width and 120% height over the surprise.
            float targetWidth = self.Width * .9f;
            float targetHeight = self.Height * 1.2f;

            if (t >= 1)
            {
                width = self.Width;
                height = self.Height;
            }
            else
            {
                width = (int)Tween.ByFunction(self.Width, targetWidth, t, Tween.Hop);
                height = (int)Tween.ByFunction(self.Height, targetHeight, t, Tween.Hop);
            }
        }

        protected void TeleportOutSpottedGunners()
        {
            // Every gunner that the pirate can see, except the one the hero is carrying, is
            // teleported out through its PickUpNPC animator. Gunners without one are skipped.
            foreach (var sprite in level.gunnerList)
            {
                if (sprite != level.heroMove.CarryingSprite && InSightRange(sprite, self.definedRectangles))
                {
                    var pickupNpc = sprite.TryGetAnimator<PickUpNPC>();
                    if (pickupNpc.HasValue)
                    {
                        pickupNpc.Value.TeleportOutGunner(sprite);
                    }
                }
            }
        }

        protected bool InSightRange(Sprite target, List<Rectangle> hidingSpots = null)
        {
            bool noParents = false;
            if (self.definedRectangles != null)
            {
                // A target touching any of the pirate's own defined rectangles counts as not in
                // sight.
                foreach (var spot in self.definedRectangles)
                {
                    noParents |= target.CollidesWith(spot);
                }
            }

            // The pirate itself must be on screen, using the camera view shrunk by 30 px on each
            // side.
            var screenRect = level.cam.ViewRect.WithInflate(-30, -30);
            bool onScreen = self.RealDestRect.Intersects(screenRect);

            // All of these must hold. The target must be under 400 px away (399 passes, 400 fails)
            // and on the side the pirate faces, measured from its collision box edge. Its Y must
            // be less than the pirate's Y plus 50. The crate manager, if present, must not report
            // it hidden.
            float dist = self.PointDistance(target);
            bool inRange = dist < 400;
            bool inFront =
              (!self.IsFlipped) && target.X < self.collisionRect.Right
              || (self.IsFlipped) && target.X > self.collisionRect.Left;
            bool notTooHigh = target.Y < self.Y + 50;

            bool hidingBehind = false;

            if (hideManager != null)
            {
                hidingBehind = hideManager.IsHidden(target);
            }

            return !noParents && !hidingBehind && onScreen && inRange && inFront && notTooHigh;
        }



        protected virtual TextureSprite CreateGun()
        {
            TextureSprite gun = TextureSprite.CreateSprite(
                level,
                "Enemies\\PirateMinionGunner\\spr_PirateMinionGunnerGun_61x40_strip6",
                61,
                40,
                self.X,
                self.Y,
                self.Layer,
                true);

            // The gun has zOrder -1 and starts hidden. Its pivot (58, 25) is near its right end,
            // which PositionAndAimGun later moves with the flip. Its one animation has 6 frames
            // and is played again on each shot.
            gun.Layer.sortList = true;

            gun.Visible = false;
            gun.zOrder = -1;
            gun.origin = new Vector2(58, 25);
            gun.CreateAnimations(level, 1, false);
            gun.DefineAnimation(6, 0, 0, .06f);


            return gun;
        }

        protected virtual bool VulnerableToWebs()
        {
            // Webs only catch the pirate while it is Working, SpottedHero or BackToWork.
            bool vulnerable = false;

            State[] vulnerableStates =
            {
                State.Working, State.SpottedHero, State.BackToWork
            };
            foreach (var vulnerableState in vulnerableStates)
            {
                vulnerable |= CurrentState == vulnerableState;
            }

            return vulnerable;
        }

        #region Cutscene stuff

        public bool RunningInCutscene { get; set; }

        public virtual void RestoreAnimation()
        {
            self.Animator.PlayAnimation("idle");
            gun.Visible = false;
        }

        public virtual void PlayWalkingAnimation()
        {
            // Cutscenes use the run animation and show the gun. Normal walking uses walk and
            // leaves the gun as it is.
            self.Animator.PlayAnimation(RunningInCutscene ? "run" : "walk");

            if (RunningInCutscene)
            {
                gun.Visible = true;
                gun.Alpha = 1; //fixes problem with minion end on level 1
            }
        }
        #endregion

        #region Inner Workings

        protected enum State
        {
            Working,
            SpottedHero,
            Attacking,
            RaisingAlarm,
            BackToWork,
            Webbed,
            Tripped,
            Confused
        }
        #endregion
    }
}
