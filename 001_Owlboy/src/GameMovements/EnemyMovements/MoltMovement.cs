/*
 * Runs one enemy that sits fixed to a floor, ceiling or wall and walks along it until a hero comes
 * within range, then swings a firing arm toward the hero and shoots particles. The constructor
 * rotates the sprite and its collision box to match the mounting angle, then slides the sprite
 * onto the nearest surface. Each Update either counts down and plays the death sequence, or picks
 * between shooting and walking. During the shooting phase Update eases aimAngle toward a target,
 * and that angle sets facing, arm frame and shot direction. bulletDamage shares health and
 * flashingDelay with Update, which turns them into blinking and the timed death.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements;
using Owlboy.Screens;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class MoltMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Distance in pixels between the collision-box centres of this enemy and the hero below
        /// which shooting starts and the walk timer is reset.
        /// </summary>
        private const int PLAYER_DISTANCE = 140;
        private Sprite hero;
        private Gravity gravity;
        /// <summary>
        /// Arm angle in radians, kept within 0 to pi: 0 points along baseDirectionSpeed, pi points
        /// the opposite way and pi/2 points straight out from the surface.
        /// </summary>
        private float aimAngle;
        /// <summary>
        /// Mounting angle in degrees; the switches below only handle 0, 90, 180 and 270.
        /// </summary>
        private int angle;
        /// <summary>
        /// +1 or -1, derived from the mounting angle; it is both the sign of the offset toward the
        /// surface and the forward direction along it.
        /// </summary>
        private int baseDirectionSpeed;
        /// <summary>
        /// Current walking direction along the surface, always either baseDirectionSpeed or its
        /// negation.
        /// </summary>
        private int currentDirection;

        /// <summary>
        /// Countdown in updates that delays walking and keeps the arm raised after the hero leaves
        /// range.
        /// </summary>
        private int waitToWalk;
        /// <summary>
        /// Counts down between shots, so a particle is fired on one update in every four.
        /// </summary>
        private int fireDelay;
        private bool isVertical;
        private bool isShooting;

        /// <summary>
        /// While above zero the hit effect is shown and further hits do no damage; after death it
        /// times the blinking before removal.
        /// </summary>
        private int flashingDelay;
        /// <summary>
        /// Rectangle is a value type, so this keeps the unrotated collision box even after the
        /// vertical case swaps the parent's copy.
        /// </summary>
        private Rectangle realRect;
        /// <summary>
        /// Inset subtracted from the distance to the surface, so the probe point sits inside the
        /// tile rather than just past the box edge; it is zero for floor mounting.
        /// </summary>
        private int collisionModifier = 0;
        private TextureSpriteAnimator anims;
        private TextureSpriteRenderer render;
        private NormalExplosionCreator explosions;
        private MoltParticleController particles;
        private BulletParticles damageParticles;

        public MoltMovement(SpriteHandler sprites, Sprite parent, 
                            TextureSpriteAnimator anims, 
                            Gravity g, Sprite hero,
                            SpriteList currentLayer, 
                            SortedList<String, Sprite> enemList, int angle,
                            NormalExplosionCreator explosions,
                            MoltParticleController particles,
                            BulletParticles damageParticles) : base(sprites)
        {

            this.flashingDelay = 0;
            // Bullets bounce off by default; bulletDamage switches this to Destroy only for hits
            // on the muzzle side.
            this.bulletCollision = BulletCollisionType.Reflect;
            this.health = 3;
            this.gravity = g;
            this.render = parent.SpriteRenderer as TextureSpriteRenderer;

            this.active = true;

            this.waitToWalk = 0;
            this.fireDelay = 0;

            this.InvulnerableToPunch = true;

            this.anims = anims;
            this.hero = hero;
            this.angle = angle;
            this.explosions = explosions;
            this.damageParticles = damageParticles;

            // The same degree value is later used for the muzzle position, the aim maths and the
            // shot angle, so the sprite rotation must agree with it.
            parent.angle = MathHelper.ToRadians(angle);

            this.realRect = parent.collisionDefinition;
            this.collisionModifier = (int)(Tile.tileHeight * 0.75);

            // move the enemy onto the surface it is attached to
            if (angle == 0 || angle == 180)
            {
                isVertical = false;
                if (angle == 0)
                {
                    this.collisionModifier = 0;
                    baseDirectionSpeed = 1;
                }
                else
                {
                    baseDirectionSpeed = -1;
                }
                // Moves one pixel at a time toward the surface until the probe point below (angle
                // 0) or above (angle 180) the box lands in an obstacle; with angle 0,
                // baseDirectionSpeed 1 and modifier 0, the probe is at Y + realRect.Y +
                // realRect.Height.
                while (!CollisionHandler.isObstacle(parent.X, 
                            parent.Y + baseDirectionSpeed * (this.realRect.Y + this.realRect.Height - this.collisionModifier), 
                                gravity))
                {
                    parent.Y += baseDirectionSpeed;
                }
            }
            else
            {
                // Any angle other than 0 or 180 takes this branch, and every value except 90 uses
                // -1 as 270 does.
                isVertical = true;
                if (angle == 90)
                {
                    baseDirectionSpeed = 1;
                }
                else
                {
                    baseDirectionSpeed = -1;
                }

                // Swaps X with Y and Width with Height so the collision box matches the sprite
                // turned by a quarter turn.
                int tempX = parent.collisionDefinition.X;
                int tempWidth = parent.collisionDefinition.Width;

                parent.collisionDefinition.X = parent.collisionDefinition.Y;
                parent.collisionDefinition.Width = parent.collisionDefinition.Height;

                parent.collisionDefinition.Y = tempX;
                parent.collisionDefinition.Height = tempWidth;

                // Slides horizontally by -baseDirectionSpeed per step; for angle 90 that moves
                // left until the probe point beside the box enters a wall.
                while (!CollisionHandler.isObstacle(parent.X - baseDirectionSpeed * 
                        (this.realRect.Y + this.realRect.Height- this.collisionModifier), parent.Y, gravity))
                {
                    parent.X -= baseDirectionSpeed;
                }
            }

            // The enemy starts out facing its base direction, which matches aimAngle 0.
            this.currentDirection = baseDirectionSpeed;

            this.particles = particles;

            this.dropChance = 25;
            itemName = "RED_ISH";
        }

        /// <summary>
        /// Takes one pixel step along the surface and returns true only if the surface continues
        /// under the leading half-width point and nothing blocks that point at body level; a false
        /// result makes Update play the turning animation. The half-width comes from the unrotated
        /// realRect, so it measures along the surface in both orientations.
        /// </summary>
        private bool tryWalk(Sprite parent)
        {
            if (isVertical)
            {
            // The first probe is offset toward the surface by the same distance the constructor
            // used, so it checks that there is still ground ahead.
            if (CollisionHandler.isObstacle(
                    parent.X - baseDirectionSpeed * (this.realRect.Y + this.realRect.Height - this.collisionModifier) ,
                    parent.Y + currentDirection * realRect.Width / 2,
                    gravity))
            {
                // The second probe stays at the sprite's own distance from the surface, so an
                // obstacle here means a wall in the way.
                if (!CollisionHandler.isObstacle(
                        parent.X, 
                        parent.Y + currentDirection * realRect.Width / 2, 
                        gravity))
                {
                    parent.Y += currentDirection;
                    return true;
                }
            }   
            return false;
            }
            else
            {
                if (CollisionHandler.isObstacle(
                        parent.X + currentDirection * realRect.Width / 2,
                        parent.Y + baseDirectionSpeed * (this.realRect.Y + this.realRect.Height - this.collisionModifier),
                        gravity))
                {
                    if (!CollisionHandler.isObstacle(
                            parent.X + currentDirection * realRect.Width / 2,
                            parent.Y,
                            gravity))
                    {
                        parent.X += currentDirection;
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Normalizes the angle to a value between 0 and two pi
        /// </summary>
        /// <param name="angle">Angle to normalize</param>
        /// <returns>Angle in the range (0, 2*pi)</returns>
        private float WrapAngle(float angle)
        {
            while (angle < 0)
                angle += (float)(Math.PI * 2);

            // Values equal to exactly 2*pi pass through unchanged, so the actual upper bound is
            // inclusive.
            if (angle > (float)(Math.PI * 2))
                angle %= (float)(Math.PI * 2);

            return angle;
        }

        /// <summary>
        /// Calculates the minimum between two angles
        /// </summary>
        /// <param name="angle1">First angle</param>
        /// <param name="angle2">Second angle</param>
        /// <returns>Absolute difference between angle1 and angle2</returns>
        private float AngleDiff(float angle1, float angle2)
        {
            return (float)Math.Abs(MathHelper.WrapAngle(angle1 + (float)Math.PI - angle2) - (float)Math.PI);
        }

        public override void bulletDamage(Sprite bullet, Sprite parent, int damage, bool isProjectille)
        {
            // Muzzle point is 4 pixels inside the collision edge on the side the sprite faces,
            // rotated with the mounting angle; for angle 0 unflipped it is (Left + 4, Center.Y).
            // It stays at (0, 0) for any other angle.
            int muzzleX = 0, muzzleY = 0;
            switch (angle)
            {
                case 0:
                    if (parent.flipped == (SpriteEffects)SpriteEffects.FlipHorizontally)
                    {
                        muzzleX = parent.collisionRect.Right - 4;
                    }
                    else
                    {
                        muzzleX = parent.collisionRect.Left + 4;
                    }
                    muzzleY = parent.collisionRect.Center.Y;
                    break;
                case 90:
                    if (parent.flipped == (SpriteEffects)SpriteEffects.FlipHorizontally)
                    {
                        muzzleY = parent.collisionRect.Bottom - 4;
                    }
                    else
                    {
                        muzzleY = parent.collisionRect.Top + 4;
                    }
                    muzzleX = parent.collisionRect.Center.X;
                    break;
                case 180:
                    if (parent.flipped == (SpriteEffects)SpriteEffects.FlipHorizontally)
                    {
                        muzzleX = parent.collisionRect.Left + 4;
                    }
                    else
                    {
                        muzzleX = parent.collisionRect.Right - 4;
                    }
                    muzzleY = parent.collisionRect.Center.Y;
                    break;
                case 270:
                    if (parent.flipped == (SpriteEffects)SpriteEffects.FlipHorizontally)
                    {
                        muzzleY = parent.collisionRect.Top + 4;
                    }
                    else
                    {
                        muzzleY = parent.collisionRect.Bottom - 4;
                    }
                    muzzleX = parent.collisionRect.Center.X;
                    break;
            }

            // Reset each hit so a previous Destroy choice does not carry over.
            this.bulletCollision = BulletCollisionType.Reflect;
            // A bullet is absorbed only when it arrives from the same side as the muzzle point;
            // e.g. angle 0 unflipped absorbs bullets with X left of the sprite, matching the
            // muzzle at Left + 4.
            switch (angle)
            {
                case 0:
                    if (parent.flipped == (SpriteEffects)SpriteEffects.FlipHorizontally)
                    {
                        if (bullet.X > parent.X) { this.bulletCollision = BulletCollisionType.Destroy; }
                    }
                    else
                    {
                        if (bullet.X < parent.X) { this.bulletCollision = BulletCollisionType.Destroy; }
                    }
                    break;
                case 90:
                    if (parent.flipped == (SpriteEffects)SpriteEffects.FlipHorizontally)
                    {
                        if (bullet.Y > parent.Y) { this.bulletCollision = BulletCollisionType.Destroy; }
                    }
                    else
                    {
                        if (bullet.Y < parent.Y) { this.bulletCollision = BulletCollisionType.Destroy; }
                    }
                    break;
                case 180:
                    if (parent.flipped == (SpriteEffects)SpriteEffects.FlipHorizontally)
                    {
                        if (bullet.X < parent.X) { this.bulletCollision = BulletCollisionType.Destroy; }
                    }
                    else
                    {
                        if (bullet.X > parent.X) { this.bulletCollision = BulletCollisionType.Destroy; }
                    }
                    break;
                case 270:
                    if (parent.flipped == (SpriteEffects)SpriteEffects.FlipHorizontally)
                    {
                        if (bullet.Y < parent.Y) { this.bulletCollision = BulletCollisionType.Destroy; }
                    }
                    else
                    {
                        if (bullet.Y > parent.Y) { this.bulletCollision = BulletCollisionType.Destroy; }
                    }
                    break;          
            }

            // The base call runs after bulletCollision is chosen so it sees this hit's reflect or
            // destroy decision.
            base.bulletDamage(bullet, parent, damage, isProjectille);
            if (this.bulletCollision == BulletCollisionType.Destroy)
            {
                // Four hit particles burst from the muzzle point in random directions over a full
                // circle at speed 1.
                int count = 4;
                for (int i = 0; i < count; i++)
                {
                    damageParticles.CreateNewParticle(muzzleX, muzzleY, (float)_spriteHandler.RandomGenerator.NextDouble() * ((float)Math.PI) * 2, 1f);
                }

                // Only one point of health is lost per 18-update flash window, so rapid hits
                // during a flash only spawn particles.
                if (flashingDelay == 0)
                {
                    this.health--;
                    flashingDelay = 18;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (this.active)
            {

                // Overlap with the gunner sprite, when present, moves that character away instead
                // of leaving it inside this enemy.
                if (MainGameFrame.sprGunner != null)
                {
                    if (parent.collisionRect.Intersects(MainGameFrame.sprGunner.collisionRect))
                    {
                        MainGameFrame.currentGunnerMovement.TeleportOutOfDanger();
                    }
                }

                if (this.flashingDelay > 0)
                {
                    this.flashingDelay--;
                    if (this.health > 0)
                    {
                        parent.SpriteRenderer.SetUseEffect(true);
                    }
                    else
                    {
                        // Dead enemies blink: the effect is on when flashingDelay mod 15 is 8 to
                        // 14, so seven of every fifteen updates.
                        parent.SpriteRenderer.SetUseEffect(((this.flashingDelay % 15) > 7));
                    }
                }
                else
                {
                    parent.SpriteRenderer.SetUseEffect(false);
                }

                if (this.health <= 0)
                {
                    // Runs once on the first dead update, because animation 9 is set here; it
                    // starts a 40-update blink, turns off collision and gravity, and plays the
                    // death animation.
                    if (this.health <= 0 && this.anims.CurrentAnimation != 9)
                    {
                        flashingDelay = 40;
                        IgnoreCollision = true;
                        this.anims.setAnimation(9, false);
                        gravity.Active = false;
                    }

                    // flashingDelay is decremented earlier in Update, so removal comes 40 updates
                    // after the death sequence starts.
                    if (this.health <= 0 && this.flashingDelay == 0)
                    {
                        AudioManager.playSound("strike");
                        this.explosions.CreateNewParticle(parent.collisionRect.Center.X, parent.collisionRect.Center.Y, 0);
                        parent.destroy();
                    }
                }
                else
                {
                    // Shooting and walking only run while the enemy overlaps the camera bounds.
                    if (this._spriteHandler.Camera.GetOverallBoundingBox().Intersects(parent.collisionRect))
                    {
                        int distance = 500;
                        // Euclidean distance between collision centres, truncated to int; the 500
                        // above is always overwritten.
                        distance = (int)Math.Sqrt(Math.Pow(parent.collisionRect.Center.X - hero.collisionRect.Center.X, 2) 
                                    + Math.Pow(parent.collisionRect.Center.Y - hero.collisionRect.Center.Y, 2));
                        if (distance < PLAYER_DISTANCE || isShooting)
                        {
                            // First update in range raises the arm: animation 3 plays once and
                            // waitToWalk is 60.
                            if (!isShooting)
                            {
                                this.waitToWalk = 60;
                                this.isShooting = true;
                                anims.setAnimation(3, false);
                            }
                            else
                            {
                                // When the raise animation ends, the aim starts along the surface
                                // on the side the enemy faces and the first shot fires on this
                                // update's next pass.
                                if (anims.CurrentAnimation == 3 && anims.AnimationFinished)
                                {
                                    anims.setAnimation(4, false);
                                    fireDelay = 0;

                                    if (currentDirection == baseDirectionSpeed)
                                    {
                                        aimAngle = 0.0f;
                                    }
                                    else
                                    {
                                        aimAngle = (float)Math.PI;
                                    }
                                }
                                else
                                {
                                    // Animations 4 to 8 are the aiming poses, so aiming only runs
                                    // after the raise has finished.
                                    if (anims.CurrentAnimation > 3)
                                    {
                                        float destinationAngle;

                                        float dX, dY;

                                        // While the hero is in range waitToWalk is held at 80, so
                                        // the 80-update linger only starts counting once the hero
                                        // leaves.
                                        if (distance < PLAYER_DISTANCE || waitToWalk > 0)
                                        {
                                            if (distance < PLAYER_DISTANCE)
                                            {
                                                this.waitToWalk = 80;
                                            }
                                            // The direction is measured from the sprite position,
                                            // not its collision centre, to the hero's centre.
                                            dX = hero.collisionRect.Center.X - parent.X;
                                            dY = hero.collisionRect.Center.Y - parent.Y;

                                            if (isVertical)
                                            {
                                                destinationAngle = WrapAngle(-1 * ((float)Math.Atan2(dY, dX) + (float)Math.PI));
                                            }
                                            else
                                            {
                                                // Screen Y grows downward, so -dY gives an angle
                                                // measured counter-clockwise from +X; e.g. the hero
                                                // 10 right and 10 up gives pi/4.
                                                destinationAngle = WrapAngle((float)Math.Atan2(-dY, dX));
                                            }

                                            // Subtracting the mounting angle puts the target in
                                            // the surface's own frame, where 0 to pi is the
                                            // half-plane in front of the surface.
                                            destinationAngle = WrapAngle(destinationAngle - WrapAngle(MathHelper.ToRadians(angle)));
                                            // Targets behind the surface are split at 3*pi/2: e.g.
                                            // a hero below-right on a floor gives 7*pi/4, which
                                            // wraps to -pi/4 and clamps to 0, while below-left
                                            // gives 5*pi/4 and clamps to pi.
                                            if (destinationAngle > (float)(Math.PI * 3 / 2))
                                            {
                                                destinationAngle = MathHelper.WrapAngle(destinationAngle);
                                            }

                                            destinationAngle = MathHelper.Clamp(destinationAngle, 0, (float)Math.PI);
                                        }
                                        else
                                        {
                                            // With the hero gone and the linger over, the arm
                                            // lowers back along the surface on the side it faces.
                                            if (currentDirection == baseDirectionSpeed)
                                            {
                                                destinationAngle = 0.0f;
                                            }
                                            else
                                            {
                                                destinationAngle = (float)Math.PI;
                                            }
                                        }

                                        // Eases 10% of the gap plus 0.03 rad per update without
                                        // overshooting; e.g. 0 toward pi/2 moves about 0.187 rad
                                        // first.
                                        if (aimAngle < destinationAngle)
                                        {
                                            aimAngle += (destinationAngle - aimAngle) * 0.1f + 0.03f;
                                            if (aimAngle > destinationAngle)
                                            {
                                                aimAngle = destinationAngle;
                                            }
                                        }
                                        else if (aimAngle > destinationAngle)
                                        {
                                            aimAngle -= (aimAngle - destinationAngle) * 0.1f + 0.03f;
                                            if (aimAngle < destinationAngle)
                                            {
                                                aimAngle = destinationAngle;
                                            }
                                        }

                                        // Passing straight up turns the enemy around, so aiming
                                        // past pi/2 also reverses the later walking direction.
                                        if (aimAngle > MathHelper.PiOver2)
                                        {
                                            this.currentDirection = -1 * this.baseDirectionSpeed;
                                            parent.flipped = (SpriteEffects)SpriteEffects.FlipHorizontally;
                                        }
                                        else
                                        {
                                            this.currentDirection = this.baseDirectionSpeed;
                                            parent.flipped = (SpriteEffects)SpriteEffects.None;
                                        }


                                        // Picks one of five aim poses from the distance to
                                        // straight out: diff is 0 to pi/2, which is 0 to 4, so the
                                        // animation runs from 8 (straight out) down to 4 (along
                                        // the surface).
                                        float diff = Math.Abs(MathHelper.PiOver2 - aimAngle);
                                        float toAssign = (float)Math.PI / 8;
                                        int which = (int)(diff / toAssign);
                                        anims.setAnimation(8 - which, false);

                                        if (distance >= PLAYER_DISTANCE && waitToWalk == 0)
                                        {
                                            // Exact equality only holds once the easing has
                                            // clamped aimAngle to 0 or pi, so shooting ends after
                                            // the arm is fully lowered, with a 20-update pause
                                            // before walking.
                                            if (aimAngle == (float)Math.PI || aimAngle == 0.0f)
                                            {
                                                this.isShooting = false;
                                                this.waitToWalk = 20;
                                                anims.setAnimation(0, false);
                                            }
                                        }
                                        else
                                        {
                                            if (waitToWalk > 0)
                                            {
                                                this.waitToWalk--;
                                            }
                                        }

                                        if (fireDelay == 0)
                                        {
                                            // Shot angle is the mounting angle minus the aim plus
                                            // up to 0.05 rad jitter either way, e.g. angle 0 and
                                            // aim pi/4 gives about -pi/4; speed is random in 2.5
                                            // to 3.0.
                                            float particleAngle = MathHelper.ToRadians(angle) - aimAngle + ((float)_spriteHandler.RandomGenerator.NextDouble() * 0.1f - 0.05f);
                                            float particleSpeed = ((float)_spriteHandler.RandomGenerator.NextDouble() * 0.5f + 2.5f);

                                            this.particles.CreateNewParticle(parent.X, parent.Y, particleAngle, particleSpeed, -500);
                                            fireDelay = 3;
                                        }
                                        else
                                        {
                                            fireDelay--;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Walking waits for the pause left by the shooting phase to end.
                            if (waitToWalk > 0)
                            {
                                waitToWalk--;
                            }
                            else
                            {
                                // Animation 2 plays for a successful step and animation 1 when
                                // blocked; walking is not retried while animation 1 is running.
                                if (anims.CurrentAnimation != 1)
                                {
                                    bool success = this.tryWalk(parent);

                                    if (!success)
                                    {
                                        anims.setAnimation(1, false);
                                    }
                                    else
                                    {
                                        anims.setAnimation(2, false);
                                    }
                                }
                                else
                                {
                                    // After the blocked animation finishes, the sprite flips and
                                    // walks the other way from the next update.
                                    if (anims.AnimationFinished)
                                    {
                                        if (parent.flipped == (SpriteEffects)SpriteEffects.FlipHorizontally)
                                        {
                                            parent.flipped = (SpriteEffects)SpriteEffects.None;
                                        }
                                        else
                                        {
                                            parent.flipped = (SpriteEffects)SpriteEffects.FlipHorizontally;
                                        }
                                        currentDirection *= -1;

                                        anims.setAnimation(0, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
