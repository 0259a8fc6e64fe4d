/*
 * A secret wall that is drawn fully transparent and starts as a non-obstacle, yet still takes
 * bullet hits; four qualifying hits break it. Each hit that does not break it sprays four rubble
 * particles from the side facing the shooter. The breaking hit instead sprays eleven, removes the
 * wall from the level's obstacle list and collision area, and then destroys the sprite. Hits are
 * counted in a separate hp field, so the damage amount only has to be positive.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.Movements
{
    public class HiddenWall : ShootableObject
    {
        public enum WallType
        {
            VellieRock,
            JungleRock,
            LavaRock,
        }

        /// <summary>
        /// Hits left before the wall breaks; each qualifying hit removes exactly one, whatever its
        /// damage.
        /// </summary>
        private int hp;

        #region Constructor

        public HiddenWall(Level level, TextureSprite self) :
            base(level, self)
        {
            #region Create Wall

            // The first defined rectangle is in level coordinates, so its position is made
            // relative to the sprite before it becomes the collision definition.
            Microsoft.Xna.Framework.Rectangle collRect = self.definedRectangles[0];
            self.SetCollisionDefinition(collRect.X - self.X, collRect.Y - self.Y, collRect.Width, collRect.Height);

            // The obstacle rectangle reuses the collision definition, but the obstacle starts
            // disabled. The sprite is kept visible at zero alpha.
            self.ObstacleCollisionList = new Microsoft.Xna.Framework.Rectangle[1] {self.collisionDefinition};
            self.ObstacleEnabled = false;
            self.Visible = true;
            self.Alpha = 0;

            #endregion

            this.hp = 4;
        }

        #endregion

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // A hit counts only while hp remains, with positive damage and no fire damage. Four
            // such hits take hp from 4 through 3, 2 and 1 to 0, and the last one breaks the wall.
            if (this.hp > 0 && damage > 0 && bullet.fireDamage <= 0)
            {
                bulletCollision = BulletCollisionType.Destroy;
                
                this.hp--;

                if (this.hp <= 0)
                {
                    // DestroyWall runs before self.destroy because it reads the sprite's collision
                    // rectangle and first defined rectangle.
                    this.DestroyWall(bullet.self);
                    self.destroy();
                }
                else
                    this.HitEffect(bullet.self);
            }


            // This is reached for every bullet, whether or not it counted.
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        protected override void HitEffect(TextureSprite other)
        {
            AudioManager.PlaySound("HiddenWallHit", "sndHit");
            // Four pieces, one for each rubble texture numbered 1 to 4.
            for (int i = 1; i < 5; i++)
            {
                int xpos = self.collisionRect.Left;
                float direction = Utility.ToRadians(190 + Utility.Randomize(45));
                // If the shooter is to the right, pieces leave the right edge at 305 degrees plus
                // up to 45. Otherwise they leave the left edge at 190 degrees plus up to 45.
                if (other.X > self.X)
                {
                    xpos = self.collisionRect.Right;
                    direction = Utility.ToRadians(305 + Utility.Randomize(45));
                }
                // Each piece starts at a random height within the collision rectangle.
                int ypos = self.collisionRect.Y + Utility.Randomize(self.collisionRect.Height);

                TextureSprite spr = TextureSprite.CreateSprite(level,
                    @"Effects\RockRubble\" + i,
                    9, 8, xpos, ypos, self.Layer);
                spr.setOriginMiddle();
                spr.SetCollisionDefinition(-3, -3, 6, 6);
                var spd = Geometry.ToVector(3f + Utility.Randomize(1f), direction);

                float rotateSpeed = -10 + Utility.Randomize(20f);
                var movement = new ParticleMovement(level, spr, true, spd.X, spd.Y,
                    rotateSpeed , 0.12f);

                movement.bounceFromGround = true;

                movement.grav.active = true;

                // This is a chained assignment, so PullDelay and MaxPull both become 0.3.
                movement.grav.PullDelay =
                movement.grav.MaxPull = 0.3f;
                movement.grav.force = movement.vspeed;
                movement.grav.FloatingPointPrecision = true;

                movement.grav.Bounce = true;
                movement.grav.RecalculateDetectors(spr);
                

                movement.IgnoreObstacles = true;

                movement.frictionX = 0.02f;
                movement.PlaySound = false;
                spr.AddAnimator(movement);
                var destroyMovement = new FadeOutAndDestroy(level, spr, 0.05f, 0);
                // Fading starts only after a 30-step delay.
                destroyMovement.delaySteps = 30;
                spr.AddAnimator(destroyMovement);
            }

            base.HitEffect(other);
        }

        private void DestroyWall(TextureSprite other)
        {
            AudioManager.PlaySound("HiddenWallDestroy", "sndCrack");
            bulletCollision = BulletCollisionType.Nothing;
            level.RemoveFromObstacleList(self);
            // Also clears the wall's first defined rectangle from the level collision data.
            level.col.RemoveCollisionArea(self.definedRectangles[0]);

            int ii = 0;
            // Eleven pieces. ii cycles through the textures, so pieces 1 to 11 use
            // 1,2,3,4,1,2,3,4,1,2,3.
            for (int i = 1; i < 12 ; i++)
            {
                ii++;
                if (ii > 4)
                {
                    ii = 1;
                }
                int xpos = self.collisionRect.Left;
                float direction = Utility.ToRadians(190 + Utility.Randomize(45));
                if (other.X > self.X)
                {
                    xpos = self.collisionRect.Right;
                    direction = Utility.ToRadians(305 + Utility.Randomize(45));
                }
                int ypos = self.collisionRect.Y + Utility.Randomize(self.collisionRect.Height);

                TextureSprite spr = TextureSprite.CreateSprite(level,
                    @"Effects\RockRubble\" + ii,
                    9, 8, xpos, ypos, self.Layer);
                spr.setOriginMiddle();
                spr.SetCollisionDefinition(-3, -3, 6, 6);
                spr.setOriginMiddle();
                // The later call sets an 8x8 box centred on the origin, larger than the 6x6 box
                // used by HitEffect.
                spr.SetCollisionDefinition(-4, -4, 8, 8);
                // Speed is 3 plus up to 2, faster on average than the pieces from a normal hit.
                var spd = Geometry.ToVector(3f + Utility.Randomize(2f), direction);

                float rotateSpeed = -10 + Utility.Randomize(20f);
                var movement = new ParticleMovement(level, spr, true, spd.X, spd.Y,
                    rotateSpeed, 0.12f);

                movement.bounceFromGround = true;

                movement.grav.active = true;

                movement.grav.PullDelay =
                movement.grav.MaxPull = 0.3f;
                movement.grav.force = movement.vspeed;
                movement.grav.FloatingPointPrecision = true;


                movement.grav.Bounce = true;
                movement.grav.RecalculateDetectors(spr);


                movement.IgnoreObstacles = true;

                movement.frictionX = 0.02f;
                movement.PlaySound = false;
                spr.AddAnimator(movement);
                var destroyMovement = new FadeOutAndDestroy(level, spr, 0.05f, 0);
                destroyMovement.delaySteps = 30;
                spr.AddAnimator(destroyMovement);
            }

         


            base.DestroyEffect();
        }
    }
}
