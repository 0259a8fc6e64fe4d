/*
 * Runs a carried gunner companion that aims, charges and fires thrown mines. Each active update
 * first clears the record of the last bullet. While the companion is picked up, the update reads
 * mouse or right-stick aim, picks one of three aim poses, and places and rotates a separate arm
 * sprite. It then runs a hold-to-charge, release-to-fire cycle that spawns one bullet when the
 * shot animation reaches frame 2. When the companion is set down, the arm is hidden, any charge is
 * reset and idle plays. The charge effect sprite is updated from chargeCooldown on every call,
 * whether or not the movement is active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
    public class GunnerKernelleMovement : AnimationController, IGunner
    {
        const string bulletTexture = "alphonseBullet_strip4";
        const float TURN_THRESHOLD = 0.707106f; //sin(45°)

        private Gravity gravity;
        private TextureSpriteAnimator anims;
        private PlatformMovement playerMovement;
        private PickUpNPC pickUpNPC;

        private TextureSprite sprArm;
        private TextureSpriteAnimator armAnimations;

        private SortedList<string, Sprite> bulletList;
        private SortedList<string, Sprite> enemyList;
        private SpriteList spriteLayer;
        private SpriteHandler thisHandler;

        private BulletParticles bulletParticles;
        private bool shotBullet;
        private float shotAngle;
        private int shootDelay;
        /// <summary>
        /// Counts held-fire updates down from 120. At 90 the charge sound starts, and at 0 or below
        /// the shot is marked charged. Holding longer keeps it falling below 0. Only CreateBullet
        /// and setting the companion down put it back to 120.
        /// </summary>
        private int chargeCooldown = 120;
        
        private TextureSprite sprChargeEffect;
        private bool charged = false;
        /// <summary>
        /// Holds the bullet created during the current update. Update clears it to none at the top
        /// of each active call, and CreateBullet sets it.
        /// </summary>
        private GamedevUtility.Option<Sprite> justFiredBullet;

        public GunnerKernelleMovement(SpriteHandler spriteHandler, Gravity gravity, TextureSpriteAnimator animations, PlatformMovement playerMove, PickUpNPC npcMov,
                                      Sprite target, SortedList<string, Sprite> bList, SpriteList currentLayer, SortedList<string, Sprite> enemList, 
                                      TextureSprite self,
                                      BulletParticles bulletParticles)
            : base (spriteHandler, gravity, animations)
        {
            this.self = self;
            this.anims = animations;
            this.anims.movementType = "GunnerKernelleMovement";
            playerMovement = playerMove;
            pickUpNPC = npcMov;
            active = true;
            bulletList = bList;
            enemyList = enemList;
            spriteLayer = currentLayer;
            thisHandler = spriteHandler;
            this.shotBullet = false;
            this.gravity = gravity;
            this.shootDelay = 0;
            this.bulletParticles = bulletParticles;
            movementType = "GunnerMovement";
            this._spriteHandler.AddCustomTexture(bulletTexture);
            shotAngle = 0;

            // The arm is a sprite of its own, pivoting on origin (44, 26), so it can rotate to the
            // aim angle apart from the body.
            sprArm = new TextureSprite(_spriteHandler, "sprKernelleGun_strip5", 87, 52);
            sprArm.X = self.X;
            sprArm.Y = self.Y;
            spriteLayer.AddSprite(sprArm);
            sprArm.origin = new Vector2(44, 26);
            sprArm.zOrder = Int16.MinValue;
            pickUpNPC.AddGunnerPart(sprArm);

            DepthMovement spiral = new DepthMovement(_spriteHandler, int.MinValue);
            sprArm.AddAnimator(spiral);
            self.addLinkedSprite(sprArm);
            // Left inactive because Update sets the arm's frame by hand each tick, copying the
            // body's current frame.
            armAnimations = new TextureSpriteAnimator(thisHandler, 1);
            armAnimations.active = false;
            sprArm.AddAnimator(armAnimations);


            // The body animation stays inactive while aiming, to hold a pose. Update turns it on
            // only to play a shot or idle.
            this.anims.active = false;
            self.TalkOffMap = false;

            // Starts fully transparent; Update recomputes its alpha, spin and scale from
            // chargeCooldown every call.
            this.sprChargeEffect = new TextureSprite(_spriteHandler, 64, 64, "sprChargeEffect_Kernelle_64x64");
            sprChargeEffect.SpriteRenderer.loadTexture();
            sprChargeEffect.setOriginMiddle();
            sprChargeEffect.Alpha = 0;
            level.spriteLayer.AddSprite(sprChargeEffect);
        }

        public override void PlayWalkingAnimation()
        {
            base.PlayWalkingAnimation();
            anims.setAnimation("walkCarry", false, 0);
        }

        public override void RestoreAnimation()
        {
            base.RestoreAnimation();
            anims.setAnimation("aimForward", false, 0);
        }

        public override void MoveParts(int x, int y)
        {
            sprArm.SetPosition(x, y);
        }

        public override void Update(Sprite parent)
        {
            TextureSprite s = parent as TextureSprite;
            

            if (s != null && active)
            {
               justFiredBullet = (Sprite)null;
                double currentTime = _spriteHandler.CurrentElapsedTime - StartSeconds;
                if (currentTime >= DelaySeconds)
                {
                    if (pickUpNPC.IsPickedUp && pickUpNPC.active)
                    {
                        Input input = Input.State;
                        // The stick counts as leaned when its squared length is over 0.6, so its
                        // length is over about 0.775.
                        bool stickFullyLeaned = (input.RightThumbstick.X * input.RightThumbstick.X + input.RightThumbstick.Y * input.RightThumbstick.Y) > 0.6;
                        float sinAngle = (float)Math.Sin(pickUpNPC.AimAngle);

                        if (Input.mouseControl || stickFullyLeaned)
                        {
                            // Re-aiming waits until no shot animation is running, so a shot in
                            // progress is not cut short. Frame 0 with the animator off holds the
                            // chosen pose.
                            if (anims.AnimationFinished || !anims.active)
                            {
                                this.SetAimAnimation(sinAngle);
                                anims.CurrentFrame = 0;
                                anims.active = false;

                                // Aim angles strictly between -π/2 and π/2 face unflipped.
                                // Otherwise the sprite is flipped, and π is added to the arm angle
                                // so the mirrored arm still points along the aim. For example,
                                // aiming at π gives an arm angle of 2π on a flipped sprite.
                                if (pickUpNPC.AimAngle < Math.PI / 2 && pickUpNPC.AimAngle > -Math.PI / 2)
                                    parent.flipped = SpriteEffects.None;
                                else
                                    parent.flipped = SpriteEffects.FlipHorizontally;

                                if (parent.flipped == SpriteEffects.FlipHorizontally)
                                    sprArm.angle = pickUpNPC.AimAngle + (float)Math.PI;
                                else
                                    sprArm.angle = pickUpNPC.AimAngle;
                            }
                        }
                        else if (anims.CurrentAnimation != anims.GetAnimNum("aimRight") &&
                                 anims.CurrentAnimation != anims.GetAnimNum("aimLeft") &&
                                 anims.CurrentAnimation != anims.GetAnimNum("aimForward"))
                        {
                            this.SetAimAnimation(sinAngle);
                        }

                        // Copying the body frame keeps the gun's rotation frame matched to the aim
                        // pose.
                        armAnimations.setAnimation(armAnimations.GetAnimNum("gunRotation"), true, 0);
                        armAnimations.CurrentFrame = anims.CurrentFrame;
                        sprArm.flipped = parent.flipped;
                        // The arm sits 34 px above the parent and 3 px toward the side it faces.
                        sprArm.Y = parent.Y - 34;
                        if (parent.flipped == SpriteEffects.FlipHorizontally)
                            sprArm.X = parent.X - 3;
                        else
                            sprArm.X = parent.X + 3;
                        if (parent.Visible)
                            sprArm.Visible = true;
                        else
                            sprArm.Visible = false;

                        // A finished shot animation returns to frame 0 and stops, which lets the
                        // re-aim branch run on the next update.
                        if (anims.AnimationFinished && anims.active)
                        {
                            anims.CurrentFrame = 0;
                            anims.active = false;
                        }

                        if (!playerMovement.InputDisabled)
                        {
                            bool shotDown = false;
                            // After a shot, charging and release detection are both skipped for
                            // shootDelay updates: 5 with rapid fire, otherwise 20.
                            if (shootDelay > 0)
                                --shootDelay;
                            else
                            {
                                // Charging needs the body to be idle, the hero's attackCooldown at
                                // or below 0, and X or LT held. Each such update lowers
                                // chargeCooldown by one, so the charge sound at 90 plays after 30
                                // held updates.
                                if (!anims.active && level.heroMove.attackCooldown <= 0 && (input.X || input.LT))
                                {
                                    chargeCooldown--;

                                    if (chargeCooldown == 90)
                                    {
                                        AudioManager.PlaySound("GunnerKernelleCharge", "sndBulletCharge");
                                    }

                                    // Once fully charged, the one-shot charge sound gives way to
                                    // the loop, which is started only if it is not already
                                    // playing.
                                    if (chargeCooldown <= 0)
                                    {
                                        if (!AudioManager.isSoundPlaying("sndBulletChargeLoop"))
                                        {
                                            AudioManager.stopSound("sndBulletCharge");
                                            AudioManager.PlaySound("GunnerKernelleChargeLoop", "sndBulletChargeLoop");
                                        }

                                        charged = true;
                                    }
                                }
                                else
                                {
                                    // chargeCooldown is not reset here. Its progress carries into
                                    // the bullet and is cleared when the bullet spawns.
                                    AudioManager.stopSound("sndBulletCharge");
                                }

                                // Firing is triggered by releasing X or LT, not by pressing them.
                                shotDown = input.XReleased || input.LTReleased;
                            }
                            // Restarting at frame 0 and clearing shotBullet makes the bullet spawn
                            // once, when frame 2 is reached.
                            if (shotDown)
                            {
                                anims.CurrentFrame = 0;
                                anims.active = true;
                                shotBullet = false;
                                if (level.heroMove.rapidFire)
                                {
                                    anims.setAnimationSpeed(anims.CurrentAnimation, 1f / 20);
                                    shootDelay = 5;
                                }
                                else
                                {
                                    anims.setAnimationSpeed(anims.CurrentAnimation, 1f / 10);
                                    shootDelay 	= 20;
                                }

                                // The aim is captured at release and later sets the bullet's
                                // velocity direction. The spawn position uses the arm angle
                                // instead.
                                shotAngle = pickUpNPC.AimAngle;
                            }

                            // shotBullet ensures one bullet per shot animation, even though the
                            // animation stays on frame 2 for several updates.
                            if (!shotBullet && anims.CurrentFrame == 2 && (anims.CurrentAnimation == anims.GetAnimNum("aimForward") ||
                                                                           anims.CurrentAnimation == anims.GetAnimNum("aimRight") ||
                                                                           anims.CurrentAnimation == anims.GetAnimNum("aimLeft")))
                            {
                                this.shotBullet = true;
                                this.ShootBullet();
                            }
                        }

                    }
                    else
                    {
                        // Not carried: the arm is hidden and the body animates again. If any
                        // charge had built up, it and both charge sounds are reset.
                        sprArm.Visible = false;
                        anims.active = true;
                        if (chargeCooldown < 120)
                        {
                            chargeCooldown = 120;
                            charged = false;
                            AudioManager.stopSound("sndBulletCharge");
                            AudioManager.stopSound("sndBulletChargeLoop");
                        }
                        if (!gravity.collision[Gravity.DOWN])
                            anims.setAnimation("idle", false, 0);
                        else
                            anims.setAnimation("idle", true, 0);
                    }
                }
            }

            // The effect sits 28 px from the arm along the aim angle.
            sprChargeEffect.X = (int)(sprArm.X + Math.Cos(pickUpNPC.AimAngle) * 28);
            sprChargeEffect.Y = (int)(sprArm.Y + Math.Sin(pickUpNPC.AimAngle) * 28);
            // The spin per update is alpha × 20 degrees, using the previous update's alpha.
            sprChargeEffect.angle += MathHelper.ToRadians(sprChargeEffect.Alpha * 20);
            // chargeCooldown 120 gives alpha 0, 60 gives 0.5 and 0 gives 1. Values below 0 would
            // give more than 1, so alpha is capped at 1 below.
            sprChargeEffect.Alpha = 1 - (float)chargeCooldown / 120;
            if (sprChargeEffect.Alpha > 1)
            {
                sprChargeEffect.Alpha = 1;
            }

            // The scale shrinks from 2 at no charge to 0.5 at full charge.
            sprChargeEffect.SetScale(2 - sprChargeEffect.Alpha * 1.5f);
        }

        /// <summary>
        /// The pose is chosen from the sine of the aim angle. Over 0.707106 picks aimRight, under
        /// -0.707106 picks aimLeft, and anything between picks aimForward. For example, an angle of
        /// π/2 has sine 1 and picks aimRight.
        /// </summary>
        public void SetAimAnimation(float sinAngle)
        {
            if (sinAngle > TURN_THRESHOLD)
            {
                anims.setAnimation("aimRight", true, 0);
            }
            else if (sinAngle < -TURN_THRESHOLD)
            {
                anims.setAnimation("aimLeft", true, 0);
            }
            else
            {
                anims.setAnimation("aimForward", true, 0);
            }
        }

        void ShootBullet()
        {
            // Any earlier shot sound is stopped so that repeated shots do not stack.
            for (int i = 1; i <= 3; i++)
            {
                AudioManager.stopSound("shot" + i.ToString());
            }

            if (charged)
            {
                AudioManager.stopSound("sndBulletChargeLoop");
                AudioManager.PlaySound("GunnerKernelleChargeShot", "sndBulletChargeShot");
            }
            else
            {
                AudioManager.PlayRandomSound("shot1", "shot2", "shot3");
            }

            // xoffset mirrors the spawn offset to match the π added to a flipped arm's angle.
            int xoffset = 1;
            if (sprArm.flipped == SpriteEffects.FlipHorizontally)
                xoffset = -1;
            // Both branches create the same bullet. Only the charged branch also clears charged.
            if (charged)
            {
                this.CreateBullet(xoffset);
                this.charged = false;
                this.chargeCooldown = 120;
            }
            else
            {
                CreateBullet(xoffset);
            }
        }

        private void CreateBullet(int xoffset)
        {
            // The bullet spawns 24 px from the arm along its angle. Unflipped at angle 0, that is
            // 24 px to the right of the arm.
            Vector2 pos = new Vector2(sprArm.X + (int)(xoffset * 24 * Math.Cos(sprArm.angle)),
                                      sprArm.Y + (int)(xoffset * 24 * Math.Sin(sprArm.angle)));

            var sprite = "Bullets\\KernelleMine\\thrown_59x46_strip6";
            TextureSprite tSprite = TextureSprite.CreateSprite(level, sprite, 59, 46, (int)pos.X, (int)pos.Y, level.spriteLayer, true);
            // Speed grows with how long fire was held: at chargeCooldown 60 the multiplier is 0.5
            // and speed 6 + 3 = 9; fully charged gives 12. A value below 0 still counts as full,
            // as the multiplier is capped at 1.
            float chargeMultiplier = Math.Min(1f, (120 - this.chargeCooldown) / (120f));
            float charge = 6 * chargeMultiplier;
            // The reset drops the charge effect back to alpha 0 for the next charge.
            this.chargeCooldown = 120;


            tSprite.zOrder = 9999999;
            tSprite.SetCollisionDefinition(new Rectangle(-12, -32, 24, 32));
            tSprite.UpdateOffscreen = true;
            tSprite.setOriginBottom();

            // The bullet's flip is the opposite of the companion's.
            tSprite.IsFlipped = !self.IsFlipped;
            Vector2 playerVelocity;
            playerVelocity = new Vector2(0, 0);
            // The speed is 6 plus the charge bonus, in the direction captured at release.
            Geometry.MoveInDirection(ref playerVelocity, 6 + charge, shotAngle);

            tSprite.AddAnimator(new KernellePowerOrb(level, tSprite, playerVelocity));
            // The level-wide counter gives each bullet its own spriteID.
            this.level.currentBulletId++;
            tSprite.spriteID = "bulletKernelle" + this.level.currentBulletId;
            this.level.AddToBulletList(tSprite);
            
            this.justFiredBullet = tSprite;
        }

        /// <summary>
        /// True only while the hero's carried sprite is this companion's sprite.
        /// </summary>
        public bool IsCarried
        {
            get
            {
                return this.level.heroMove.CarryingSprite == this.self;
            }
        }

        /// <summary>
        /// Always returns false, for any action or sprite.
        /// </summary>
        public bool EnemyCollisionAction(string action, TextureSprite other)
        {
            return false;
        }

        /// <summary>
        /// Yields the bullet fired during the current update, or nothing.
        /// </summary>
        public IEnumerable<Sprite> JustFiredBullets
        {
            get
            {
                return this.justFiredBullet.ToEnumerable();
            }
        }
    }
}
