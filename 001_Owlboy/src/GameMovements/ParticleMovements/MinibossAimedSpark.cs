/*
 * Drives a spark fired at the hero from a given sprite position, with an optional angle offset,
 * that speeds up every frame until it hits a wall, the hero or a bullet of the GeddyBullet type.
 * Each Update advances a float position and then walks the sprite there one pixel at a time, using
 * a gravity movement only for its wall checks. Explode is the shared ending for every hit case. It
 * scatters pooled sparks, shakes the camera, plays a sound and destroys the sprite.
 */
using GamedevUtility;

using Microsoft.Xna.Framework;

using Owlboy.GameMovements.EnemyMovements;

using Owlboy.GameMovements.Movements;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class MinibossAimedSpark : SpriteAnimator, IShootable
    {
        /// <summary>
        /// Built with the level's collision data but not added as an animator here, so it never
        /// moves the sprite. Only its Check calls are used.
        /// </summary>
        private readonly Gravity gravity;
        private readonly Pool<ReuseSprite> sparkPool;
        /// <summary>
        /// Sub-pixel position of the spark. The sprite's integer X and Y trail it and are stepped
        /// toward it in Update.
        /// </summary>
        private Vector2 pos;
        private Vector2 move;

        public MinibossAimedSpark(Level level, TextureSprite self, MiniBossDungeon2 boss, float angleOffset, Pool<ReuseSprite> sparkPool) : base(level, self)
        {
            pos = self.Pos;
            self.SetCollisionDefinition(-15, -10, 30, 20);
            // Aims at the hero's center at the moment of spawning. The offset is added to that
            // angle, so several sparks with different offsets fan out around the same target.
            Rad angle = Rad.Direction(pos.AsPoint(), level.hero.Center) + angleOffset;
            // Starting velocity of length 0.6 along the aimed angle.
            move = Geometry.ToVector(0.6f, angle);

            gravity = MovementCreator.CreateGravityMovement(level.sprites, self, level.collisions, null);
            AudioManager.PlaySound("minibossAimedSparkStart", "sndBulletChargeShot");

            this.sparkPool = sparkPool;
        }

        public bool IgnoreAim => true;

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Speed grows by 2.5% per frame, so it compounds. After 10 frames it is about 0.6
                // × 1.28 ≈ 0.77 pixels per frame.
                move *= 1.025f;
                pos += move;

                // Whole-pixel distance from the sprite's current position to the truncated float
                // position, as a signed count for each axis.
                var xDiff = (int)pos.X - self.X;
                var yDiff = (int)pos.Y - self.Y;

                // Steps continue until both axes reach zero, so every pixel on either axis is
                // checked against walls.
                while (xDiff != 0 || yDiff != 0)
                {
                    // Both axes step in the same iteration, so while both differences are nonzero
                    // the sprite moves diagonally. For example, (3, 1) is walked as (1,1), (1,0),
                    // (1,0).
                    if (xDiff < 0)
                    {
                        self.X--;
                        xDiff++;
                    }
                    else if (xDiff > 0)
                    {
                        self.X++;
                        xDiff--;
                    }

                    if (yDiff < 0)
                    {
                        self.Y--;
                        yDiff++;
                    }
                    else if (yDiff > 0)
                    {
                        self.Y++;
                        yDiff--;
                    }

                    if (gravity.CheckLeft() || gravity.CheckRight() || gravity.CheckTop() || gravity.CheckBottom())
                    {
                        Explode();
                        break;
                    }
                }

                self.SetPosition(pos);

                // Only the overlap at the final position is tested against the hero, not the
                // overlap at each pixel step.
                if (level.hero.CollidesWith(self))
                {
                    Explode();
                    // Exploding on the hero also applies 10 damage through the hero's movement.
                    level.heroMove.HurtPlayer(10, true, false, true, 30, null);
                }
            }
        }

        /// <summary>
        /// Shared ending for a wall hit, a hero hit and a GeddyBullet hit.
        /// </summary>
        private void Explode()
        {
            for (var i = 0; i < 15; i++)
            {
                // Each of the 15 sparks lands at a random distance from Utility.Randomize(32), in
                // a random direction, from the spark's position.
                Vector2 sparkPos = self.Pos + Geometry.ToVector(Utility.Randomize(32), Geometry.Rad(Utility.Randomize(360f)));
                // Sparks are placed on the same layer as this spark.
                sparkPool.PlaceParticle(sparkPos, (NonNull<SpriteList>)self.Layer);
            }

            level.cam.SetWildShake(6, .5f, 3);
            AudioManager.PlaySound("MinibossAimedSparkImpact", "impact");
            self.destroy();
        }

        #region IShootable implementation

        /// <summary>
        /// Set to Destroy by any non-null bullet, so every bullet that strikes the spark is
        /// reported as destroyed, whether or not the spark explodes.
        /// </summary>
        public BulletCollisionType bulletCollision { get; private set; }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            if (bullet != null)
            {
                bulletCollision = BulletCollisionType.Destroy;
                // Only a GeddyBullet makes the spark explode. Other bullet types leave it flying.
                switch (bullet.GetBulletType)
                {
                    case BulletMovements.BulletType.GeddyBullet:
                        Explode();
                        break;
                }
            }
        }

        /// <summary>
        /// Always returns false, so damage routed through this method never hurts the spark.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            return false;
        }

        #endregion
    }
}
