/*
 * Drives a burrowing enemy that travels in a straight line, digs into the first wall, ceiling or
 * floor it touches, waits there and then bursts out toward the hero's predicted position. Update
 * switches between two phases selected by isHiding: a travel phase that steps the sprite one pixel
 * at a time and probes collision on all four sides, and a buried phase that runs the attack
 * countdown, sand particles and LaunchAttack. The direction field records the surface it is buried
 * in and is shared by the burial code, the aiming cone tests and the debris velocities. Animation
 * indices mark the phases: 0 travelling, 3 digging in, 1 buried and waiting, 2 bursting out.
 * StartBattle must be called for the countdown to run; before that the enemy deactivates itself
 * once buried.
 */
using System;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GamedevUtility;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BarbMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Collision helper whose collision flags are filled by the level.col checks; the detector
        /// offsets used with each flag show index 0 is right, 1 top, 2 left and 3 bottom.
        /// </summary>
        Gravity gravity;
        Sprite hero;
        TextureSpriteAnimator anims;
        private CameraMovement camera;
        public int moveXMin = -1;
        public int moveXMax = -1;

        /// <summary>
        /// Travel direction in radians in screen coordinates (positive Y is down); it is also the
        /// aim chosen by LaunchAttack and by the burst-out code.
        /// </summary>
        float angle;
        float speed;
        /// <summary>
        /// Sub-pixel position accumulators; the sprite's integer X and Y are rewritten from these
        /// on every travel step, so they must be reloaded from the sprite after it is moved
        /// directly, as the burst-out code does.
        /// </summary>
        float x, y;

        bool isHiding;
        /// <summary>
        /// Surface the barb is buried in: 0 right wall, 1 ceiling, 2 left wall, 3 floor; -1 until
        /// the first burial.
        /// </summary>
        int direction;
        /// <summary>
        /// Frames left before the barb may bury itself again; set to 120 on bursting out so it does
        /// not re-bury in the surface it has just left.
        /// </summary>
        int hideDelay = 0;

        /// <summary>
        /// Frames of hit-stun; while positive, movement and animation are frozen.
        /// </summary>
        int hitCooldown;
        public int attackRadius = 160;
        /// <summary>
        /// Countdown in frames to the next attack while buried: at or below 60 the sand warning
        /// runs, at zero LaunchAttack fires. The initial 120 applies only to the first attack.
        /// </summary>
        public int attackCooldown = 120;
        /// <summary>
        /// Pending forced shots; while positive the buried barb arms its attack whatever the hero's
        /// distance, and LaunchAttack bends an out-of-cone aim onto the cone's edge.
        /// </summary>
        private int manualShot = 1;
        NormalExplosionCreator explosions;

        int dustCooldown;
        bool flipDust;
        /// <summary>
        /// Grows by 10 per attack up to 60 and is subtracted from each new cooldown, so attacks
        /// come faster as a fight goes on.
        /// </summary>
        int cooldownReduction = 0;
        /// <summary>
        /// Frames until the next sand particle.
        /// </summary>
        int sandTimer;
        /// <summary>
        /// Frames between the fatal hit and the explosion.
        /// </summary>
        int deathTimer;

        bool battleStarted = false;
        /// <summary>
        /// Keeps the sand warning sound to once per countdown; cleared when the attack launches.
        /// </summary>
        private bool sandSoundPlayed;

        /// <summary>
        /// Starts active with 5 health, moving along startAngle from the sprite's position; speed
        /// is overwritten to 4 on every Update.
        /// </summary>
        public BarbMovement(SpriteHandler sprites, Gravity gravity, Sprite hero, TextureSpriteAnimator anims, float startAngle,
            TextureSprite barb, CameraMovement camera, NormalExplosionCreator explosions) : base(sprites, barb)
        {
            health = 5;
            this.hero = hero;
            this.anims = anims;
            this.gravity = gravity;
            angle = startAngle;
            speed = 5f;
            isHiding = false;
            direction = -1;
            this.active = true;
            this.camera = camera;
            this.x = barb.X;
            this.y = barb.Y;
            this.enemyDamage = 17;
            hideDelay = 0;

            // Registers two textures by name on the sprite handler; "barb-debris" is the one
            // CreateSandEffect loads.
            this._spriteHandler.AddCustomTexture("barb-dust");
            this._spriteHandler.AddCustomTexture("barb-debris");

            heroCollisionSoundEffect = "strike2";

            manualShot = 1;
            bulletCollision = BulletCollisionType.Destroy;

            this.explosions = explosions;

            this.dropChance = 25;
            this.itemName = "YELLOW_ISH";
            this.movementType = "BarbMovement";

            KnockOutHero = true;
        }

        /// <summary>
        /// Applies a hit only while the barb is travelling, digging in or bursting out (animations
        /// 0, 3, 2); while buried and waiting in animation 1 nothing happens here, though the base
        /// handler still runs. A spin attack still stuns and flashes but deals zero damage.
        /// Example: at 5 health a 2-damage bullet leaves 3, starts a 12-frame freeze and shakes by
        /// 3; a hit that takes health to 0 or below instead tints it red, removes its contact
        /// damage and starts the 60-frame death timer.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (anims.CurrentAnimation == 0 || anims.CurrentAnimation == 2 || anims.CurrentAnimation == 3)
            {
                if (health > 0)
                {
                    if (bullet.bulletType == BulletType.HeroSpinAttack)
                    {
                        damage = 0;
                    }

                    health -= damage;
                    hitCooldown = 12;
                    // Hit flash; Update turns the effect off again when the stun ends.
                    parent.SpriteRenderer.SetUseEffect(true);
                    // Particles fly back along the reverse of the bullet's angle (plus 180
                    // degrees).
                    CreatePixelParticle(self.CenterX, self.CenterY, bullet.Angle + GamedevUtility.Utility.ToRadians(180), 35f, 8, 8, bullet.pixelColorList);

                    if (health > 0)
                    {
                        SetShakeAmount(3, 0, true);
                        AudioManager.PlaySound("barbHit", "sndHit");
                        CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 2, 8);
                    }
                    else
                    {
                        SetShakeAmount(6, 0, true);
                        AudioManager.PlaySound("barbDeath", "sndEnemyDeath");
                        CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1);
                        CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 5, 8);
                        FullColorShader shader = self.SpriteRenderer.shader as FullColorShader;
                        shader.SetColor(Color.Red);

                        // A dying barb no longer hurts the hero during its death delay.
                        enemyDamage = 0;

                        deathTimer = 60;
                    }
                }
            }

            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        /// <summary>
        /// Sets the number of forced shots; a positive value makes the buried barb arm its attack
        /// whatever the hero's distance.
        /// </summary>
        public void DoManualShot(int numShots)
        {
            manualShot = numShots;
        }

        /// <summary>
        /// Reactivates a barb that deactivated itself after burying and lets attackCooldown count
        /// down; without this call it stays buried and never attacks.
        /// </summary>
        public void StartBattle()
        {
            active = true;
            battleStarted = true;
        }

        /// <summary>
        /// Runs one frame: the base update first, then, only while active and enabled by the level,
        /// the hit-stun, the travel or buried phase, and the death countdown.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active == true && level.CheckEnemyEnabled(parent) == true)
            {
                // If the barb's collision box overlaps the sprite in level.sprGunner, that
                // sprite's movement is told to teleport out of danger.
                if (level.sprGunner != null)
                {
                    if (parent.collisionRect.Intersects(level.sprGunner.collisionRect))
                    {
                        level.CurrentGunnerMovement.TeleportOutOfDanger();
                    }
                }

                // Speed is the number of one-pixel steps taken per frame, so the barb travels 4
                // pixels per frame.
                speed = 4;

                // Fixes the burst-out animation's speed every frame; the burst itself waits for
                // that animation to finish.
                anims.setAnimationSpeed(2, 0.01f);
                // While stunned or dead the animation is paused; on the frame the stun runs out
                // with health left, the animation resumes and the hit flash is cleared.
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

                if (hideDelay > 0)
                {
                    hideDelay--;
                }

                // Travel phase: the sprite art is offset by 270 degrees from the travel angle, and
                // the barb takes part in collisions again.
                if (isHiding == false)
                {
                    anims.setAnimation(0, false);
                    parent.angle = angle + MathHelper.ToRadians(270);
                    IgnoreCollision = false;

                    // Each step moves one pixel along the unit vector of angle, writes the
                    // truncated position to the sprite and probes all four sides, so burial is
                    // decided on the first step that touches a surface.
                    for (int i = 0; i < speed; i++)
                    {
                        // Once burial happens mid-loop, the remaining steps do nothing.
                        if (isHiding == false)
                        {
                            // A stunned or dead barb keeps its position but still runs the
                            // collision probes.
                            if (hitCooldown <= 0 && health > 0)
                            {
                                x += (float)Math.Cos(angle);
                                y += (float)Math.Sin(angle);
                            }
                            else
                            {
                                anims.CurrentFrame = anims.CurrentFrame;
                            }

                            parent.X = (int)x;
                            parent.Y = (int)y;

                            level.col.CheckRight(parent, gravity, null);
                            level.col.CheckTop(parent, gravity, null);
                            level.col.CheckLeft(parent, gravity, null);
                            level.col.CheckBottom(parent, gravity, null);

                            // A few frames after bursting out (hideDelay below 115), the block on
                            // burying is lifted as soon as the barb touches nothing, so it can
                            // bury in the next surface it reaches; while it still touches the
                            // surface it left, the block stays until it runs out.
                            if (hideDelay > 0 && hideDelay < 115)
                            {
                                if (gravity.collision[1] == false &&
                                    gravity.collision[0] == false &&
                                    gravity.collision[2] == false &&
                                    gravity.collision[3] == false)
                                {
                                    hideDelay = 0;
                                }
                            }

                            // Burial needs contact with one side without the opposite side; the
                            // checks run right, top, left, bottom, so a corner contact goes to the
                            // first match.
                            if (hideDelay == 0)
                            {
                                // Right wall: the sprite is turned to 270 degrees. The barb slides
                                // up while the wall point one tile below the contact is open, or
                                // else down while the point one tile above is open; then X is
                                // snapped to the wall's tile column and moved one tile back out.
                                // Example with 16-pixel tiles: a contact X of 75 gives 75/16*16 =
                                // 64, minus 16 = 48.
                                if (gravity.collision[0] == true && gravity.collision[2] == false)
                                {
                                    isHiding = true;
                                    parent.angle = MathHelper.ToRadians(270);

                                    if (level.col.IsObstacleTile(parent.X + gravity.detectorRight.X, parent.Y + Tile.tileHeight, gravity) == false)
                                    {
                                        while (level.col.IsObstacleTile(parent.X + gravity.detectorRight.X, parent.Y + Tile.tileHeight, gravity) == false)
                                        {
                                            parent.Y--;
                                        }
                                    }
                                    else
                                    {
                                        if (level.col.IsObstacleTile(parent.X + gravity.detectorRight.X, parent.Y - Tile.tileHeight, gravity) == false)
                                        {
                                            while (level.col.IsObstacleTile(parent.X + gravity.detectorRight.X, parent.Y - Tile.tileHeight, gravity) == false)
                                            {
                                                parent.Y++;
                                            }
                                        }
                                    }

                                    direction = 0;

                                    parent.X = (parent.X + gravity.detectorRight.X) / Tile.tileWidth *
                                        Tile.tileWidth - Tile.tileWidth;
                                }
                                else if (gravity.collision[1] == true && gravity.collision[3] == false)
                                {
                                    isHiding = true;
                                    parent.angle = MathHelper.ToRadians(180);

                                    if (level.col.IsObstacleTile(parent.X + Tile.tileWidth * 2, parent.Y + gravity.detectorTop.Y, gravity) == false)
                                    {
                                        while (level.col.IsObstacleTile(parent.X + Tile.tileWidth * 2, parent.Y + gravity.detectorTop.Y, gravity) == false)
                                        {
                                            parent.X--;
                                        }
                                    }
                                    else
                                    {
                                        if (level.col.IsObstacleTile(parent.X - Tile.tileWidth * 2, parent.Y + gravity.detectorTop.Y, gravity) == false)
                                        {
                                            while (level.col.IsObstacleTile(parent.X - Tile.tileWidth * 2, parent.Y + gravity.detectorTop.Y, gravity) == false)
                                            {
                                                parent.X++;
                                            }
                                        }
                                    }

                                    direction = 1;

                                    parent.Y = (parent.Y + gravity.detectorTop.Y) / Tile.tileHeight *
                                        Tile.tileHeight + Tile.tileHeight;
                                }
                                else if (gravity.collision[2] == true && gravity.collision[0] == false)
                                {
                                    isHiding = true;
                                    parent.angle = MathHelper.ToRadians(90);

                                    if (level.col.IsObstacleTile(parent.X + gravity.detectorLeft.X, parent.Y + Tile.tileHeight * 2, gravity) == false)
                                    {
                                        while (level.col.IsObstacleTile(parent.X + gravity.detectorLeft.X, parent.Y + Tile.tileHeight * 2, gravity) == false)
                                        {
                                            parent.Y--;
                                        }
                                    }
                                    else
                                    {
                                        if (level.col.IsObstacleTile(parent.X + gravity.detectorLeft.X, parent.Y - Tile.tileHeight * 2, gravity) == false)
                                        {
                                            while (level.col.IsObstacleTile(parent.X + gravity.detectorLeft.X, parent.Y - Tile.tileHeight * 2, gravity) == false)
                                            {
                                                parent.Y++;
                                            }
                                        }
                                    }

                                    direction = 2;

                                    parent.X = (parent.X + gravity.detectorLeft.X) / Tile.tileWidth *
                                        Tile.tileWidth + Tile.tileWidth;
                                }
                                else if (gravity.collision[3] == true && gravity.collision[1] == false)
                                {
                                    isHiding = true;
                                    parent.angle = 0;

                                    if (level.col.IsObstacleTile(parent.X + Tile.tileWidth * 2, parent.Y + gravity.detectorBottom.Y, gravity) == false)
                                    {
                                        while (level.col.IsObstacleTile(parent.X + Tile.tileWidth * 2, parent.Y + gravity.detectorBottom.Y, gravity) == false)
                                        {
                                            parent.X--;
                                        }
                                    }
                                    else
                                    {
                                        if (level.col.IsObstacleTile(parent.X - Tile.tileWidth * 2, parent.Y + gravity.detectorBottom.Y, gravity) == false)
                                        {
                                            while (level.col.IsObstacleTile(parent.X - Tile.tileWidth * 2, parent.Y + gravity.detectorBottom.Y, gravity) == false)
                                            {
                                                parent.X++;
                                            }
                                        }
                                    }

                                    direction = 3;

                                    parent.Y = (parent.Y + gravity.detectorBottom.Y) / Tile.tileHeight *
                                        Tile.tileHeight - Tile.tileHeight;
                                }
                            }

                            // Dig-in effects; checking whether "digging" is already playing stops
                            // the loop from restarting the sound on every step.
                            if (isHiding == true)
                            {
                                createBarbDust(parent, 0);

                                anims.setAnimation(3, false);

                                if (camera.IsInCurrentView(parent.X, parent.Y) == true &&
                                    AudioManager.isSoundPlaying("digging") == false)
                                {
                                    AudioManager.PlaySound("barbDig", "sndRockSmash");
                                    AudioManager.PlaySound("barbDig", "digging");
                                }
                            }
                        }
                    }
                }
                else    // is hiding
                {
                    // Buried phase: the barb ignores collision while it sits inside the surface.
                    IgnoreCollision = true;

                    // Ceiling and floor are horizontal surfaces, so shots from them must be mostly
                    // vertical; shots from walls must be mostly horizontal.
                    bool isHorizontal = (direction == 1 || direction == 3);

                    // At the end of the dig-in animation, a barb whose battle has not started
                    // deactivates here and stays buried. It also flips 180 degrees to face out of
                    // the surface and switches to the waiting animation 1.
                    if (anims.CurrentAnimation == 3 && anims.AnimationFinished == true)
                    {
                        if (battleStarted == false)
                        {
                            this.active = false;
                        }

                        parent.angle += MathHelper.ToRadians(180);
                        anims.setAnimation(1, false);
                        hideDelay = 60;
                    }

                    // The countdown runs only after StartBattle; the sand warning and its
                    // particles appear only while the barb is in the camera's current room, from
                    // 60 frames before the attack.
                    if (attackCooldown > 0)
                    {
                        if (battleStarted == true)
                        {
                            attackCooldown--;
                        }

                        if (camera.IsInCurrentRoom(parent.X, parent.Y) == true)
                        {
                            if (attackCooldown <= 60)
                            {
                                if (sandSoundPlayed == false)
                                {
                                    sandSoundPlayed = true;
                                    AudioManager.PlaySound("barbSand", "sndSand");
                                }

                                CheckSandEffect(parent);
                            }
                        }

                        // Each attack raises cooldownReduction by 10, up to 60; the new value
                        // applies to the next cooldown armed below.
                        if (attackCooldown <= 0)
                        {
                            if (cooldownReduction < 60)
                            {
                                cooldownReduction += 10;
                            }

                            sandSoundPlayed = false;
                            LaunchAttack(parent, isHorizontal);
                        }
                    }
                    else
                    {
                        // With the cooldown spent, a new one is armed only while waiting in
                        // animation 1, that is after a burst-out has ended in a new burial, and
                        // only if the hero's centre is within attackRadius or a forced shot is
                        // pending. Example: with a reduction of 30 and Next(30) = 12, the cooldown
                        // is 90 + 12 - 30 = 72, so sand starts 12 frames later. At a reduction of
                        // 60 the range is 30 to 59, so sand shows at once.
                        if (anims.CurrentAnimation == 1)
                        {
                            int distance = (int)Math.Sqrt(Math.Pow(parent.collisionRect.Center.X - hero.collisionRect.Center.X, 2) + Math.Pow(parent.collisionRect.Center.Y - hero.collisionRect.Center.Y, 2));
                            if (distance <= attackRadius || manualShot > 0)
                            {
                                attackCooldown = 90 + GameInfo.random.Next(30) - cooldownReduction;
                            }
                        }
                    }

                    // rotation

                    if (anims.CurrentAnimation == 2)
                    {
                        // Burst-out: the hero's position is extrapolated by 30 times the
                        // difference between its two stored earlier positions, and the vertical
                        // target is the top of the hero's box, not its centre. The new angle
                        // replaces the one LaunchAttack chose only if it lies in the allowed cone.
                        if (anims.AnimationFinished == true)
                        {
                            float distX = (hero.collisionRect.X + hero.collisionRect.Width / 2 + (hero.EarlierX - hero.EarliestX) * 30) - (parent.collisionRect.X + parent.collisionRect.Width / 2);
                            float distY = hero.collisionRect.Y + (hero.EarlierY - hero.EarliestY) * 30 - (parent.collisionRect.Y + parent.collisionRect.Height / 2);

                            float newAngle = (float)Math.Atan2(distY, distX);

                            // Cone test: |sin| > 0.8 (within about 37 degrees of vertical) on a
                            // ceiling or floor, |cos| > 0.8 on a wall. The sign test then requires
                            // moving away from the surface: left off a right wall, down off a
                            // ceiling, right off a left wall, up off a floor.
                            if ((isHorizontal == true && Math.Abs(Math.Sin(newAngle)) > 0.8) || (isHorizontal == false && Math.Abs(Math.Cos(newAngle)) > 0.8))
                            {
                                if ((direction == 0 && Math.Cos(newAngle) < 0) ||
                                    (direction == 1 && Math.Sin(newAngle) > 0) ||
                                    (direction == 2 && Math.Cos(newAngle) > 0) ||
                                    (direction == 3 && Math.Sin(newAngle) < 0))
                                {
                                    angle = newAngle;
                                }
                            }

                            if (camera.IsInCurrentRoom(parent.X, parent.Y) == true && AudioManager.isSoundPlaying("miss") == false)
                            {
                                AudioManager.PlaySound("barbAttackPlayer", "sndRockSmash");
                                AudioManager.PlaySound("barbAttackPlayer", "miss");
                            }

                            // Leaves the surface: travel resumes next frame, hideDelay blocks
                            // immediate reburial, and the float position is reloaded from the
                            // sprite that burial snapped, then jumps 20 pixels out along the
                            // angle.
                            isHiding = false;
                            hideDelay = 120;
                            x = parent.X;
                            y = parent.Y;

                            x += 20 * (float)Math.Cos(angle);
                            y += 20 * (float)Math.Sin(angle);

                            parent.X = (int)x;
                            parent.Y = (int)y;

                            createBarbDust(parent, MathHelper.ToRadians(180));

                            parent.angle = angle + MathHelper.ToRadians(90);
                        }
                    }

                    if (manualShot > 0)
                    {
                        parent.Tint = Color.White;
                    }
                    else
                    {
                        parent.Tint = Color.White;
                    }
                }

                // Death: after the 60-frame delay the barb explodes and is removed; DropItem is
                // called only if the barb is in the travel animation (0) when the timer runs out.
                if (health <= 0)
                {
                    deathTimer--;

                    if (deathTimer <= 0)
                    {
                        if (anims.CurrentAnimation == 0)
                        {
                            DropItem(parent.X, parent.Y);
                        }

                        AudioManager.PlaySound("barbExplode", "sndExplosionSmall2");
                        explosions.CreateNewParticle(parent.collisionRect.Center.X, parent.collisionRect.Center.Y, 0);
                        parent.destroy();
                    }
                }
            }
        }

        protected void createBarbDust(Sprite parent, float angleMod)
        {
            camera.IsInCurrentRoom(parent.X, parent.Y);
        }

        /// <summary>
        /// Called when the cooldown reaches zero: it aims at the hero's predicted position (the
        /// same extrapolation as the burst-out code) and starts the burst-out animation 2 in every
        /// case. The angle it leaves is what the burst uses if Update's own re-aim falls outside
        /// the cone.
        /// </summary>
        private void LaunchAttack(Sprite parent, bool isHorizontal)
        {
            float distX = hero.collisionRect.Center.X + (hero.EarlierX - hero.EarliestX) * 30 - parent.collisionRect.Center.X;
            float distY = hero.collisionRect.Y + (hero.EarlierY - hero.EarliestY) * 30 - (parent.collisionRect.Y + parent.collisionRect.Height / 2);

            angle = (float)Math.Atan2(distY, distX);

            // Forced shots bend an out-of-cone aim onto the cone's edge by setting the component
            // across the surface to ±0.9 while keeping the signs of sin and cos. Example on a
            // floor: an aim of -0.3 rad (sin about -0.30, cos positive) becomes asin(-0.9), about
            // -1.12 rad, which points up and passes the floor test. The side is not changed, so
            // the direction test below can still reject the result.
            if (manualShot > 0)
            {
                if (isHorizontal == true && Math.Abs(Math.Sin(angle)) < 0.8)
                {
                    if (Math.Sin(angle) < 0)
                    {
                        if (Math.Cos(angle) > 0)
                        {
                            angle = (float)Math.Asin(-0.9);
                        }
                        else
                        {
                            // Negating the sum gives an angle with the same sine in the left
                            // half-plane: for -0.9 it is about -2.02 rad.
                            angle = -1 * ((float)Math.Asin(-0.9) + MathHelper.ToRadians(180));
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
                            angle = -1 * ((float)Math.Asin(0.9) + MathHelper.ToRadians(180));
                        }
                    }
                }
                else if (isHorizontal == false && Math.Abs(Math.Cos(angle)) < 0.8)
                {
                    if (Math.Cos(angle) < 0)
                    {
                        if (Math.Sin(angle) > 0)
                        {
                            angle = (float)Math.Acos(-0.9);
                        }
                        else
                        {
                            angle = -1 * (float)Math.Acos(-0.9);
                        }
                    }
                    else
                    {
                        if (Math.Sin(angle) > 0)
                        {
                            angle = (float)Math.Acos(0.9);
                        }
                        else
                        {
                            angle = -1 * (float)Math.Acos(0.9);
                        }
                    }
                }
            }

            // The aim is accepted if it is inside the cone and points away from the surface, using
            // the same tests as Update's burst-out code.
            bool attackLaunched = false;

            if (isHorizontal == true && Math.Abs(Math.Sin(angle)) > 0.8 || isHorizontal == false && Math.Abs(Math.Cos(angle)) > 0.8)
            {
                if ((direction == 0 && Math.Cos(angle) < 0) ||
                    (direction == 1 && Math.Sin(angle) > 0) ||
                    (direction == 2 && Math.Cos(angle) > 0) ||
                    (direction == 3 && Math.Sin(angle) < 0))
                {
                    attackLaunched = true;

                    switch (manualShot)
                    {
                        case 0:
                            anims.setAnimation(2, false);
                            break;
                        default:
                            anims.setAnimation(2, false);
                            break;
                    }

                    if (camera.IsCloseWithinView(parent.X, parent.Y) == true)
                    {
                        AudioManager.PlaySound("barbLaunchAttack", "digging");
                    }
                }
            }

            // Otherwise the barb aims straight out of the surface (180 degrees off a right wall,
            // 90 down from a ceiling, 0 off a left wall, 270 up from a floor) plus a random 45 -
            // Next(90), giving -44 to +45 degrees. With direction still -1 no case matches, and
            // only the offset is added to the current angle.
            if (attackLaunched == false)
            {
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

                int addAngle = 45 - GameInfo.random.Next(90);

                angle += MathHelper.ToRadians(addAngle);

                switch (manualShot)
                {
                    case 0:
                        anims.setAnimation(2, false);
                        break;
                    default:
                        anims.setAnimation(2, false);
                        break;
                }

                if (camera.IsCloseWithinView(parent.X, parent.Y) == true)
                {
                    AudioManager.PlaySound("barbLaunchAttack2", "digging");
                }
            }
        }

        /// <summary>
        /// Spawns a debris particle every third call; the timer drops on every call, so the first
        /// particle appears at once when the timer starts at or below zero.
        /// </summary>
        private void CheckSandEffect(Sprite parent)
        {
            sandTimer--;

            if (attackCooldown <= 60 && sandTimer <= 0)
            {
                sandTimer = 3;
                CreateSandEffect(parent);
            }
        }

        /// <summary>
        /// Creates a short-lived debris sprite near the barb and throws it away from the surface
        /// the barb is buried in.
        /// </summary>
        public void CreateSandEffect(Sprite p)
        {
            TextureSprite sandEffect = new TextureSprite(_spriteHandler, "barb-debris", 12, 13);
            sandEffect.SpriteRenderer.loadTexture();
            sandEffect.setOriginMiddle();
            sandEffect.zOrder = int.MaxValue - 1;
            sandEffect.angle = MathHelper.ToRadians(GameInfo.random.Next(360));

            // The animator stays inactive on a random frame out of 4, so each particle shows one
            // fixed debris frame.
            TextureSpriteAnimator animator = new TextureSpriteAnimator(_spriteHandler, 1);
            animator.setAnimationDetails(0, 4, 0, 0, 0, -1, "", 0, null);
            animator.active = false;
            animator.CurrentFrame = GameInfo.random.Next(4);
            sandEffect.AddAnimator(animator);

            // Fading and removal are left to FadeOutAndDestroy; this class does not track the
            // particle.
            FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, 0.025f, sandEffect);
            sandEffect.AddAnimator(fade);

            level.spriteLayer.AddSprite(sandEffect);

            // Placed at the barb's position with -5 to +4 pixels of jitter on each axis.
            sandEffect.X = p.X - 5 + GameInfo.random.Next(10);
            sandEffect.Y = p.Y - 5 + GameInfo.random.Next(10);

            ParticleMovement vel = new ParticleMovement(_spriteHandler, sandEffect);
            // The spin rate is uniform in [-2, 2); gravity 0.1 pulls the particle down over time.
            vel.rotateSpeed = (float)(-2 + 4 * GameInfo.random.NextDouble());
            vel.gravity = 0.1f;
            sandEffect.AddAnimator(vel);

            // Velocities follow the burial surface (negative vspeed is upward): a right wall
            // throws left and slightly up, a ceiling straight down, a left wall right and slightly
            // up, and a floor upward with a horizontal spread of -1 to 1.
            switch (direction)
            {
                case 0:
                    vel.vspeed = -(float)(1 * GameInfo.random.NextDouble());
                    vel.hspeed = -(1 + (float)(1 * GameInfo.random.NextDouble()));
                    break;
                case 1:
                    vel.vspeed = (float)(1 + 1 * GameInfo.random.NextDouble());
                    break;
                case 2:
                    vel.vspeed = -(float)(1 * GameInfo.random.NextDouble());
                    vel.hspeed = 1 + (float)(1 * GameInfo.random.NextDouble());
                    break;
                case 3:
                    vel.vspeed = -(1 + (float)(1 * GameInfo.random.NextDouble()));
                    vel.hspeed = 1 - (float)(2 * GameInfo.random.NextDouble());
                    break;
            }
        }
    }
}
