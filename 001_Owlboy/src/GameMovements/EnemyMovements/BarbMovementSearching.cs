/*
 * Drives a burrowing enemy that switches between crawling through open space and lying hidden in a
 * wall. Update runs the crawl as a series of collision-checked one-pixel steps each frame.
 * GoIntoHiding snaps the barb into the surface it touched and stores that side in direction. While
 * hidden, it waits for the hero to line up within attackRadius and winds up over attackCooldown
 * frames, spawning debris through CheckSandEffect. LaunchAttackInDirection then picks a lunge
 * angle, and the crawl resumes along it. bulletDamage sets health, hitCooldown and deathTimer,
 * which Update counts down to stun the barb and later destroy it.
 */
using System;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    using System.Diagnostics.CodeAnalysis;
    using Owlboy.GameMovements.NPCMovements;
    using Owlboy.ScreenManagement.SpriteClasses;

    public class BarbMovementSearching : BaseEnemyMovement
    {
        /// <summary>
        /// Its collision flags, indexed 0 to 3, are filled by the four collision checks in the
        /// crawl loop and read by GoIntoHiding to choose which side to burrow into.
        /// </summary>
        private Gravity gravity;
        private Sprite hero;
        private TextureSpriteAnimator anims;
        private Random random;
        private CameraMovement camera;
        /// <summary>
        /// Heading in radians. It is used both for crawling, as a cos/sin step per pixel, and as
        /// the lunge direction set by LaunchAttackInDirection; the crawling sprite is drawn rotated
        /// 270 degrees from it.
        /// </summary>
        private float angle;
        /// <summary>
        /// Number of one-pixel steps taken per frame while crawling; with 4, each update makes four
        /// moves, each followed by its own collision checks.
        /// </summary>
        private float speed;
        /// <summary>
        /// Float position accumulators, so fractional cos/sin steps add up over time; the sprite
        /// itself only receives the truncated integer values.
        /// </summary>
        private float x;
        private float y;
        public int moveXMin = -1,
                   moveXMax = -1;
        private bool isHiding;
        /// <summary>
        /// Which collision flag caused the last burrow, 0 to 3. It is -1 until the first burrow, a
        /// value that matches no case in the direction switches.
        /// </summary>
        private int direction;
        /// <summary>
        /// Frames before the barb may burrow again. At zero, GoIntoHiding is tried on every crawl
        /// step; a miss sets it to 120.
        /// </summary>
        private int hideDelay;
        /// <summary>
        /// Frames of hit stun. While it is positive, the animator is paused and crawl movement is
        /// frozen.
        /// </summary>
        private int hitCooldown;
        private NormalExplosionCreator explosions;
        /// <summary>
        /// Maximum distance along the surface's axis at which a hidden barb starts its windup. The
        /// axis is X for directions 1 and 3 and Y otherwise.
        /// </summary>
        public int attackRadius = 180;
        /// <summary>
        /// Windup counter. Its starting value of 30 means the first burrow begins a windup at once.
        /// When it counts down to zero the attack launches, and it stays zero until the hero comes
        /// within range again.
        /// </summary>
        public int attackCooldown = 30;
        private int dustCooldown;
        private bool flipDust;

        /// <summary>
        /// Set on the first finished dig-in, so that orgPos, orgAngle and orgDirection hold the
        /// spot the barb returns to after leaving searchRectangle.
        /// </summary>
        private bool originalPositionSet;
        private Vector2 orgPos = new Vector2();
        private float orgAngle;
        private int orgDirection;
        /// <summary>
        /// Bounds checked each time a dig-in animation finishes; a barb outside them is sent back
        /// to its recorded position and deactivated.
        /// </summary>
        public Rectangle searchRectangle;
        /// <summary>
        /// Set when the barb was reset for leaving searchRectangle. The inactive branch of Update
        /// then re-enables it once the camera is no longer close to it.
        /// </summary>
        private bool hideTillOutsideCam;

        /// <summary>
        /// Countdown between debris spawns during a windup; it is reset to 3 on each spawn and
        /// carries over between windups.
        /// </summary>
        private int sandTimer;
        /// <summary>
        /// Limits the sand sound to one play per windup; it is cleared when the attack launches.
        /// </summary>
        private bool sandSoundPlayed;

        /// <summary>
        /// Frames left between the lethal hit and destruction; 0 means no death is pending.
        /// </summary>
        private int deathTimer = 0;
        
        /// <summary>
        /// Copies the sprite position into the float accumulators and starts in crawl mode with
        /// hideDelay at 0. The barb therefore moves along startAngle and burrows into the first
        /// suitable surface it touches.
        /// </summary>
        public BarbMovementSearching(SpriteHandler sprites, Gravity gravity, Sprite hero, SpriteList currentLayer, TextureSpriteAnimator anims, float startAngle, Sprite barb, CameraMovement camera, AnimatedParticleController barbDust, BulletParticles barbRocks, NormalExplosionCreator explosions)
            : base(sprites.level, barb as TextureSprite)
        {
            this.health = 5;
            this.hero = hero;
            this.anims = anims;
            this.gravity = gravity;
            this.angle = startAngle;
            this.speed = 4;
            this.isHiding = false;
            this.direction = -1;
            this.active = true;
            this.camera = camera;
            this.x = barb.X;
            this.y = barb.Y;
            this.random = new Random();
            this.enemyDamage = 17;
            this.hideDelay = 0;

            // Registers the textures that the dust and debris sprites later load by name.
            this._spriteHandler.AddCustomTexture("barb-dust");
            this._spriteHandler.AddCustomTexture("barb-debris");

            this.heroCollisionSoundEffect = "strike2";
            this.bulletCollision = BulletCollisionType.Destroy;

            this.explosions = explosions;

            this.dropChance = 25;
            this.itemName = "YELLOW_ISH";
            this.movementType = "BarbMovement";
        }

        /// <summary>
        /// Damage is applied only while the animation is 0, 2 or 3, so a barb resting in animation
        /// 1 loses no health here. The base call still runs in every case, with the damage possibly
        /// zeroed.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (anims.CurrentAnimation == 0 || anims.CurrentAnimation == 2 || anims.CurrentAnimation == 3)
            {
                if (health > 0)
                {
                    // A spin attack still flashes, stuns and shakes the barb, but subtracts
                    // nothing from health.
                    if (bullet.bulletType == BulletType.HeroSpinAttack) damage = 0;

                    this.health -= damage;
                    // Twelve frames of stun. Update pauses the animator and movement until the
                    // count runs out, then turns the hit effect back off.
                    hitCooldown = 12;

                    parent.SpriteRenderer.SetUseEffect(true);
                    CreatePixelParticle(self.CenterX, self.CenterY, bullet.Angle + GamedevUtility.Utility.ToRadians(180), 35, 8, 8, bullet.pixelColorList);
                    if (health > 0)
                    {
                        SetShakeAmount(3, 0, true);
                        AudioManager.PlaySound("barbSearchingHit", "sndHit");
                        CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 2, 8, null);
                    }
                    else
                    {
                        SetShakeAmount(6, 0, true);
                        AudioManager.PlaySound("barbSearchingDeath", "sndEnemyDeath");
                        CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1.0f);
                        CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 5, 8, null);
                        var shade = self.SpriteRenderer.shader as FullColorShader;
                        shade.SetColor(Color.Red);
                        // The dying barb stops hurting the hero for the 60-frame countdown that
                        // Update runs before destroying it.
                        enemyDamage = 0;
                        deathTimer = 60;
                    }
                }
            }

            // Receives the adjusted damage and a null newBullet, whether or not the animation
            // check above passed.
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // An inactive or disabled barb skips all of this and only checks for reactivation in
            // the else branch at the end.
            if (active && level.CheckEnemyEnabled(parent))
            {
                // Push the Gunner out of the way
                if (level.sprGunner != null)
                {
                    if (parent.collisionRect.Intersects(level.sprGunner.collisionRect))
                    {
                        level.CurrentGunnerMovement.TeleportOutOfDanger();
                    }
                }

                // Death also lands here. With health at or below zero the animator stays paused
                // until destruction, because only a living barb whose stun has expired turns it
                // back on.
                if (hitCooldown > 0 || health <= 0)
                {
                    hitCooldown--;
                    anims.active = false;

                    if (hitCooldown <= 0 && health > 0)
                    {
                        anims.active = true;
                        parent.SpriteRenderer.SetUseEffect(false);
                    }
                }

                // Counted once per frame, so a value of 120 lasts 120 updates unless the open-air
                // check in the crawl loop clears it first.
                if (hideDelay > 0) hideDelay--;

                // Movement
                if (!isHiding)
                {
                    // Crawling uses animation 0, which bulletDamage treats as vulnerable and which
                    // lets a death drop an item.
                    anims.setAnimation(0, false);

                    parent.angle = angle + MathHelper.ToRadians(270);

                    IgnoreCollision = false;

                    // Moving one unit per step and checking collision after each step stops the
                    // barb at the first solid pixel instead of passing through thin walls. A
                    // stunned or dead barb still runs the checks but does not move.
                    for (var i = 0; i < speed; i++)
                    {
                        // If isHiding is true on this loop, do not make additional loops
                        if (!isHiding)
                        {
                            if (hitCooldown <= 0 && health > 0)
                            {
                                x += (float)Math.Cos(angle);
                                y += (float)Math.Sin(angle);
                            }

                            else
                            {
                                anims.CurrentFrame = anims.CurrentFrame;
                            }

                            // Truncation drops the fraction only on the sprite; x and y keep it
                            // for the next step.
                            parent.X = (int)x;
                            parent.Y = (int)y;

                            // Collision detection
                            level.col.CheckRight(parent, gravity);
                            level.col.CheckTop(parent, gravity);
                            level.col.CheckLeft(parent, gravity);
                            level.col.CheckBottom(parent, gravity);

                            // After a miss sets hideDelay to 120, the first frames down to 115 are
                            // a grace period while the barb leaves its own wall. Once a step finds
                            // no contact on any side, the delay is cleared, so the barb burrows
                            // into the next surface it touches.
                            if (hideDelay > 0 && hideDelay < 115 &&
                                !gravity.collision[1] && !gravity.collision[0] && !gravity.collision[2] && !gravity.collision[3])
                            {
                                hideDelay = 0;
                            }

                            // GoIntoHiding acts only when one collision flag is set and its
                            // opposite is clear, so an open-air step leaves the barb crawling.
                            if (hideDelay == 0) GoIntoHiding(parent);

                            if (isHiding)
                            {
                                createBarbDust(parent, 0);

                                anims.setAnimation(3, false);

                                // Play sound
                                if (camera.IsInCurrentView(parent.X, parent.Y) && !AudioManager.isSoundPlaying("digging"))
                                {
                                    AudioManager.PlaySound("barbSearchingDig", "sndRockSmash");
                                    AudioManager.PlaySound("barbSearchingDig", "digging");
                                }
                            }
                        }
                    }
                }

                // Attacking
                else
                {
                    // While hidden the barb does not move; it only advances animations, counts
                    // down the windup and waits. attackType below is true for directions 1 and 3,
                    // which compare the hero's distance on X and must launch with a steep vertical
                    // component.
                    IgnoreCollision = true;

                    //     This is to determine if it's horizontal or vertical
                    bool attackType = (direction == 1 || direction == 3);

                    // This is her animation changes
                    if (anims.CurrentAnimation == 3 && anims.AnimationFinished)
                    {
                        // Check for out of bounds
                        if (parent.X < searchRectangle.Left || parent.X > searchRectangle.Right ||
                            parent.Y > searchRectangle.Bottom || parent.Y < searchRectangle.Top)
                        {
                            // Leaving searchRectangle on a dig-in restores the recorded burrow
                            // spot and hides the barb. It stays inactive until the camera moves
                            // away, which the else branch at the end of Update checks through
                            // hideTillOutsideCam.
                            parent.X = (int)orgPos.X;
                            parent.Y = (int)orgPos.Y;
                            parent.angle = orgAngle;
                            direction = orgDirection;
                            hideTillOutsideCam = true;
                            parent.Visible = false;
                            active = false;
                        }

                        else
                        {
                            // Turns the sprite around to face out of the wall once digging in is
                            // done.
                            parent.angle += MathHelper.ToRadians(180);
                        }

                        // Animation 1 is the resting state; the hero range check below runs only
                        // while it is showing.
                        anims.setAnimation(1, false);

                        //     Hide Her
                        hideDelay = 60;

                        // Only the first finished dig-in is recorded, including the angle after
                        // the 180-degree turn; later dig-ins leave these values unchanged.
                        if (!originalPositionSet)
                        {
                            originalPositionSet = true;
                            orgPos.X = parent.X;
                            orgPos.Y = parent.Y;
                            orgAngle = parent.angle;
                            orgDirection = direction;
                        }
                    }

                    // Windup counts down once per frame. Debris and the sand sound appear only
                    // when the barb is in the camera's current room, but the countdown runs either
                    // way.
                    if (attackCooldown > 0)
                    {
                        attackCooldown--;

                        // Play starting sound once
                        if (camera.IsInCurrentRoom(parent.X, parent.Y))
                        {
                            if (!sandSoundPlayed)
                            {
                                sandSoundPlayed = true;
                                AudioManager.PlaySound("barbSearchingSand", "sndSand");
                            }
                            CheckSandEffect(parent);
                        }

                        // Launch the Attack
                        if (attackCooldown <= 0)
                        {
                            // Clearing the flag lets the next windup play the sand sound again.
                            sandSoundPlayed = false;
                            LaunchAttackInDirection(parent, attackType);
                        }
                    }

                    // Get into attack stance
                    else if (anims.CurrentAnimation == 1)
                    {
                        // Check for whether hero is at the ready
                        int heroDistance;
                        // Example: a direction 1 barb at X 400 with the hero at X 250 gives a
                        // distance of 150, within the default 180, so a 30-frame windup starts.
                        if (attackType)
                        {
                            heroDistance = parent.X - hero.X;
                        }

                        else
                        {
                            heroDistance = parent.Y - hero.Y;
                        }

                        if (Math.Abs(heroDistance) <= attackRadius)
                        {
                            attackCooldown = 30;
                        }
                    }


                    // Animation 2 is the lunge. When it ends, the barb returns to crawl mode along
                    // the launch angle, first moving 20 pixels along it so that it starts clear of
                    // the wall.
                    if (anims.CurrentAnimation == 2 && anims.AnimationFinished)
                    {
                        // Miss attack behaviour
                        if (camera.IsInCurrentRoom(parent.X, parent.Y) && !AudioManager.isSoundPlaying("miss"))
                        {
                            AudioManager.PlaySound("barbSearchingMiss", "sndRockSmash");
                            AudioManager.PlaySound("barbSearchingMiss", "miss");
                        }

                        isHiding = false;
                        // 120 frames before it may burrow again, which the open-air check in the
                        // crawl loop can cut short.
                        hideDelay = 120;

                        // Back up then Do creation of Barb-Dust
                        x = parent.X;
                        // Resyncs the float position from the sprite, which GoIntoHiding moved
                        // while snapping it to the tile grid.
                        y = parent.Y;

                        x += 20 * (float)Math.Cos(angle);
                        y += 20 * (float)Math.Sin(angle);

                        parent.X = (int)x;
                        parent.Y = (int)y;

                        createBarbDust(parent, MathHelper.ToRadians(180));

                        parent.angle = angle + MathHelper.ToRadians(90);
                    }
                }

                // Counts down the 60 frames set by the lethal hit. An item drops only if the barb
                // dies while in crawl animation 0.
                if (health <= 0 && deathTimer > 0)
                {
                    deathTimer--;
                    if (deathTimer <= 0)
                    {
                        if (anims.CurrentAnimation == 0)
                        {
                            DropItem(parent.X, parent.Y);
                        }

                        AudioManager.PlaySound("barbSearchingKill", "strike");
                        explosions.CreateNewParticle(parent.collisionRect.Center.X, parent.collisionRect.Center.Y, 0);
                        parent.destroy();
                        // Returning here keeps the rest of Update from touching the destroyed
                        // sprite this frame.
                        return;
                    }
                }
            }

            else
            {
                if (hideTillOutsideCam)
                {
                    if (!camera.IsCloseWithinView(parent.X, parent.Y))
                    {
                        active = true;
                        parent.Visible = true;
                    }
                }
            }
        }

        protected void createBarbDust(Sprite parent, float angleMod)
        {
            camera.IsInCurrentRoom(parent.X, parent.Y);
        }

        /// <summary>
        /// Points straight out from the wall side stored in direction and starts the lunge
        /// animation, with no aiming.
        /// </summary>
        private void LaunchAttack(Sprite parent, bool isHorizontal)
        {
            //     Find Out which direction is the most promising
            switch (direction)
            {
                case 0:
                    angle = MathHelper.ToRadians(180);
                    break;
                case 1:
                    angle = MathHelper.ToRadians(90);
                    break;
                case 2:
                    angle = MathHelper.ToRadians(0);
                    break;
                case 3:
                    angle = MathHelper.ToRadians(270);
                    break;
            }

            anims.setAnimation(2, false);

            // Play Sound
            if (camera.IsCloseWithinView(parent.X, parent.Y))
            {
                AudioManager.PlaySound("barbSearchingLaunchAttack", "digging");
            }
        }

        /// <summary>
        /// Aims the lunge at where the hero is predicted to be and forces the angle to leave the
        /// wall steeply enough. If the aim points back into the wall, it falls back to a fixed
        /// outward direction with random spread.
        /// </summary>
        private void LaunchAttackInDirection(Sprite parent, bool isHorizontal)
        {
            // Consider as if the barb is still
            //     The difference in hero positions
            int instintX = (hero.collisionRect.Center.X + (hero.EarlierX - hero.EarliestX) * 30);
            // The X lead is the difference between the hero's two stored earlier X positions,
            // times 30; for example, a difference of 2 aims 60 pixels ahead. Y uses the top of the
            // hero's box rather than its center.
            int instintY = (hero.collisionRect.Y + (hero.EarlierY - hero.EarliestY) * 30);

            // This works great for shooting towards you

            float deltaX = (instintX - parent.collisionRect.Center.X);
            float deltaY = (instintY - (parent.collisionRect.Y + parent.collisionRect.Height / 2));
            // Atan2 gives the angle, in the range -pi to pi, from the barb's box center to the
            // predicted point.
            angle = (float)Math.Atan2(deltaY, deltaX);

            // Normalize Angle accordingly

            //     Horizontally
            if (isHorizontal && Math.Abs(Math.Sin(angle)) < 0.8)
            {
                // For directions 1 and 3, an aim with |sin| under 0.8 is too shallow, so it is
                // replaced by one with sin exactly ±0.9 in the same quadrant. For example,
                // -(asin(0.9)+pi) is about -4.26 rad, whose sine is 0.9 and cosine about -0.44.
                if (Math.Sin(angle) < 0)
                {
                    if (Math.Cos(angle) > 0)
                    {
                        angle = (float)Math.Asin(-0.9);
                    }

                    else
                    {
                        angle = (-1 * ((float)Math.Asin(-0.9) + (float)Math.PI));
                    }
                }

                else
                {
                    if (Math.Cos(angle) > 0)
                    {
                        angle = (float)Math.Asin(0.9);
                    }

                    else
                    {
                        angle = (-1 * ((float)Math.Asin(0.9) + (float)Math.PI));
                    }
                }
            }

            //     Vertically
            if (!isHorizontal && Math.Abs(Math.Cos(angle)) < 0.8)
            {
                //     Move Upwards
                if (Math.Cos(angle) < 0)
                {
                    // The vertical case mirrors this on the cosine. acos(0.9) is about 0.45 rad
                    // and acos(-0.9) about 2.69 rad, and each is negated when the sine was
                    // negative, keeping the original side.
                    if (Math.Sin(angle) > 0)
                    {
                        angle = (float)Math.Acos(-0.9);
                    }

                    else
                    {
                        angle = -(float)Math.Acos(-0.9);
                    }
                }

                else
                {
                    // Move Downward
                    if (Math.Sin(angle) > 0)
                    {
                        angle = (float)Math.Acos(0.9);
                    }

                    else
                    {
                        angle = -(float)Math.Acos(0.9);
                    }
                }
            }

            // * If direction is ok, then launch attack
            bool isAttackd = false;
            // The steepness test is repeated because a value of exactly 0.8 passes neither check.
            // The aim must then point away from the wall: cos below zero for direction 0, sin
            // above zero for 1, cos above zero for 2 and sin below zero for 3.
            if (((isHorizontal && Math.Abs(Math.Sin(angle)) > 0.8) || (!isHorizontal && Math.Abs(Math.Cos(angle)) > 0.8)))
            {
                if ((direction == 0 && Math.Cos(angle) < 0) ||
                   (direction == 1 && Math.Sin(angle) > 0) ||
                   (direction == 2 && Math.Cos(angle) > 0) ||
                   (direction == 3 && Math.Sin(angle) < 0))
                {
                    isAttackd = true;

                    anims.setAnimation(2, false);

                    // Play Sound
                    if (camera.IsCloseWithinView(parent.X, parent.Y))
                    {
                        AudioManager.PlaySound("barbSearchinigLaunchAttack2", "digging");
                    }
                }
            }

            // Reached when the aim is too shallow or points back into the wall, and also for
            // direction -1.
            if (!isAttackd)
            {
                //     Old system
                switch (direction)
                {
                    case 0:
                        angle = MathHelper.ToRadians(180);
                        break;
                    case 1:
                        angle = MathHelper.ToRadians(90);
                        break;
                    case 2:
                        angle = MathHelper.ToRadians(0);
                        break;
                    case 3:
                        angle = MathHelper.ToRadians(270);
                        break;
                }

                // This is just to create an imperfect attack angle
                var randomAngleImprovement = 45 - GameInfo.random.Next(90);

                // Next(90) returns 0 to 89, so the offset runs from 45 down to -44 degrees. For
                // example, a roll of 10 turns direction 2's 0 degrees into 35.
                angle += MathHelper.ToRadians(randomAngleImprovement);

                anims.setAnimation(2, false);

                // Play Sound
                if (camera.IsCloseWithinView(parent.X, parent.Y))
                {
                    AudioManager.PlaySound("barbSearchingLaunchAttack2", "digging");
                }
            }
        }

        /// <summary>
        /// Spawns one debris sprite on every third call, starting as soon as sandTimer has run
        /// down. With the 30-frame windup that Update sets, the attackCooldown &lt;= 60 test holds
        /// throughout, giving about ten debris sprites per windup.
        /// </summary>
        private void CheckSandEffect(Sprite parent)
        {
            sandTimer--;
            bool condition = attackCooldown <= 60 && sandTimer <= 0;
            if (condition)
            {
                sandTimer = 3;
                CreateSandEffect(parent);
            }
        }

        /// <summary>
        /// Builds a standalone debris particle with a random rotation, a random frozen frame out of
        /// four, a fade-out animator, and a particle movement whose launch velocity depends on
        /// direction.
        /// </summary>
        public void CreateSandEffect(Sprite p)
        {
            var newSprSand = new TextureSprite(_spriteHandler, "barb-debris", 12, 13);
            newSprSand.SpriteRenderer.loadTexture();
            newSprSand.setOriginMiddle();
            newSprSand.zOrder = int.MaxValue - 1;
            newSprSand.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
            var newSprAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            newSprAnim.setAnimationDetails(0, 4, 0, 0, 0.12f);
            // The animator is inactive, so the sprite keeps the random frame chosen below instead
            // of cycling through the animation.
            newSprAnim.active = false;
            newSprAnim.CurrentFrame = GameInfo.random.Next(4);
            newSprSand.AddAnimator(newSprAnim);

            var fo = new FadeOutAndDestroy(_spriteHandler, 0.025f, newSprSand);
            newSprSand.AddAnimator(fo);

            level.spriteLayer.AddSprite(newSprSand);

            // Next(10) returns 0 to 9, so debris appears from 5 pixels before to 4 pixels after
            // the barb's position on each axis.
            newSprSand.X = p.X - 5 + GameInfo.random.Next(10);
            newSprSand.Y = p.Y - 5 + GameInfo.random.Next(10);

            var moveTest = new ParticleMovement(_spriteHandler, newSprSand);
            // Spin between -2 and 2 per update, because NextDouble returns a value in [0, 1).
            moveTest.rotateSpeed = (float)(-2 + 4 * GameInfo.random.NextDouble());
            moveTest.gravity = 0.10f;
            newSprSand.AddAnimator(moveTest);

            // Direction 0 gets an hspeed of -1 to -2 and a vspeed of 0 to -1, and direction 2
            // mirrors it with a positive hspeed. Direction 1 gets a vspeed of 1 to 2. Direction 3
            // gets a vspeed of -1 to -2 with an hspeed from -1 to 1. Any other value leaves only
            // gravity acting.
            switch (direction)
            {
                default:
                    break;

                case 0:
                    moveTest.vspeed = -(float)(1 * GameInfo.random.NextDouble());
                    moveTest.hspeed = -(1 + (float)(1 * GameInfo.random.NextDouble()));
                    break;

                case 1:
                    moveTest.vspeed = (float)(1 + 1 * GameInfo.random.NextDouble());
                    break;

                case 2:
                    moveTest.vspeed = -(float)(1 * GameInfo.random.NextDouble());
                    moveTest.hspeed = 1 + (float)(1 * GameInfo.random.NextDouble());
                    break;

                case 3:
                    moveTest.vspeed = -(1 + (float)(1 * GameInfo.random.NextDouble()));
                    moveTest.hspeed = 1 - 2 * (float)(1 * GameInfo.random.NextDouble());
                    break;
            }
        }

        /// <summary>
        /// Burrows only when one collision flag is set and its opposite is clear, testing the pairs
        /// 0/2, 1/3, 2/0 and 3/1 in that order. It then steps the sprite one pixel at a time until
        /// a probe one or two tiles away finds an obstacle, records the side in direction, and
        /// snaps the other axis to the tile grid.
        /// </summary>
        private void GoIntoHiding(Sprite parent)
        {
            //     This one is if they're on the floor
            if (gravity.collision[0] && !gravity.collision[2])
            {
                isHiding = true;
                parent.angle = MathHelper.ToRadians(270);

                //     Either go up or down
                if (!level.col.IsObstacleTile(parent.X + gravity.detectorRight.X, parent.Y + Tile.tileHeight, gravity))
                {
                    // Each pass shifts the probe point along with the sprite, so the loop stops at
                    // the first position where the probed tile is solid.
                    while (!level.col.IsObstacleTile(parent.X + gravity.detectorRight.X, parent.Y + Tile.tileHeight, gravity))
                    {
                        parent.Y -= 1;
                    }
                }

                else if (!level.col.IsObstacleTile(parent.X + gravity.detectorRight.X, parent.Y - Tile.tileHeight, gravity))
                {
                    while (!level.col.IsObstacleTile(parent.X + gravity.detectorRight.X, parent.Y - Tile.tileHeight, gravity))
                    {
                        parent.Y += 1;
                    }
                }

                direction = 0;

                // Integer division floors X plus the right detector offset down to a tile
                // boundary, and then one tile is subtracted. For example, with 16-pixel tiles, 53
                // becomes 48 and then 32.
                parent.X = ((parent.X + gravity.detectorRight.X) / Tile.tileWidth) * Tile.tileWidth - Tile.tileWidth;
            }
            else if (gravity.collision[1] && !gravity.collision[3])
            {
                //     This one is if they're on the right
                isHiding = true;

                parent.angle = MathHelper.ToRadians(180);

                //     Determines whether to go to either the left or right
                if (!level.col.IsObstacleTile(parent.X + (Tile.tileWidth * 2), parent.Y + gravity.detectorTop.Y, gravity))
                {
                    while (!level.col.IsObstacleTile(parent.X + (Tile.tileWidth * 2), parent.Y + gravity.detectorTop.Y, gravity))
                    {
                        parent.X -= 1;
                    }
                }

                else if (!level.col.IsObstacleTile(parent.X - (Tile.tileWidth * 2), parent.Y + gravity.detectorTop.Y, gravity))
                {
                    while (!level.col.IsObstacleTile(parent.X - (Tile.tileWidth * 2), parent.Y + gravity.detectorTop.Y, gravity))
                    {
                        parent.X += 1;
                    }
                }

                direction = 1;

                // Same grid snap on Y using the top detector offset, but one tile is added instead
                // of subtracted.
                parent.Y = ((parent.Y + gravity.detectorTop.Y) / Tile.tileHeight) * Tile.tileHeight + Tile.tileHeight;
            }

            else if (gravity.collision[2] && !gravity.collision[0])
            {
                // This one is if they are going up
                isHiding = true;

                parent.angle = MathHelper.ToRadians(90);

                //     Determines whether to go to either up or down
                if (!level.col.IsObstacleTile(parent.X + gravity.detectorLeft.X, parent.Y + (Tile.tileHeight * 2), gravity))
                {
                    while (!level.col.IsObstacleTile(parent.X + gravity.detectorLeft.X, parent.Y + (Tile.tileHeight * 2), gravity))
                    {
                        parent.Y -= 1;
                    }
                }

                else if (!level.col.IsObstacleTile(parent.X + gravity.detectorLeft.X, parent.Y - (Tile.tileHeight * 2), gravity))
                {
                    while (!level.col.IsObstacleTile(parent.X + gravity.detectorLeft.X, parent.Y - (Tile.tileHeight * 2), gravity))
                    {
                        parent.Y += 1;
                    }
                }

                direction = 2;

                // Grid snap on X from the left detector offset, one tile further along.
                parent.X = ((parent.X + gravity.detectorLeft.X) / Tile.tileWidth) * Tile.tileWidth + Tile.tileWidth;
            }

            else if (gravity.collision[3] && !gravity.collision[1])
            {
                // This one is if they are to the left
                isHiding = true;

                parent.angle = MathHelper.ToRadians(0);

                //     Determines whether to go to either the left or right
                if (!level.col.IsObstacleTile(parent.X + (Tile.tileWidth * 2), parent.Y + gravity.detectorBottom.Y, gravity))
                {
                    while (!level.col.IsObstacleTile(parent.X + (Tile.tileWidth * 2), parent.Y + gravity.detectorBottom.Y, gravity))
                    {
                        parent.X -= 1;
                    }
                }

                else if (!level.col.IsObstacleTile(parent.X - (Tile.tileWidth * 2), parent.Y + gravity.detectorBottom.Y, gravity))
                {
                    while (!level.col.IsObstacleTile(parent.X - (Tile.tileWidth * 2), parent.Y + gravity.detectorBottom.Y, gravity))
                    {
                        parent.X += 1;
                    }
                }
                direction = 3;

                // Grid snap on Y from the bottom detector offset, one tile back.
                parent.Y = ((parent.Y + gravity.detectorBottom.Y) / Tile.tileHeight) * Tile.tileHeight - Tile.tileHeight;
            }
        }
    }
}
