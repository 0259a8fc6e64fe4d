/*
 * A pullable jug holding 3 copper and 2 silver coins that works like the pull block. Landing
 * breaks it, drops the coins and sets a save flag keyed by sprite id and level name, and three
 * Geddy bullet hits pop it. A jug whose flag is already positive destroys itself on construction.
 * The coin counts are also copied into mp, mq and mr.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.NPCMovements
{
    public class PullJug : PulleyObject, IShootable, ICoinSpawner
    {
        #region Properties
        public int NumCopper => 3;
        public int NumSilver => 2;
        public int NumBlue => 0;
        public string FlagId => self.spriteID + GameInfo.levelName;
        public bool IgnoreAim => false;
        #endregion

        #region Fields
        int hp;
        #endregion

        #region Constructor
        public PullJug(Level level, TextureSprite self) : base(level, self)
        {
            // A 16x32 collision box centred on the origin.
            self.SetCollisionDefinition(-8, -16, 16, 32);
            grav.RecalculateDetectors(self, 0);

            HeroOffsetY = 18;

            RotateOnPull = true;

            hp = 3;

            if (Utility.IsNull(self.spriteID))
                self.spriteID = "pullBlock" + level.fileName + GameInfo.UniqueSpriteId;
          
            // Any positive flag counts as broken.
            if (level.Flags[FlagId] > 0)
                self.destroy();

            self.AddToEnemyList(level);

            mp = NumCopper;
            mq = NumSilver;
            mr = NumBlue;
        }
        #endregion

        #region Overrides
        protected override void Land()
        {
            // 3 copper plus 2 silver at 2 each gives a total of 7.
            int total = NumCopper + NumSilver * 2 + NumBlue * 5;
            level.CoinMaker.SaveCoinValue(total);

            DropCoins(this, self.CenterX, self.CenterY, self.Layer, true);
            level.effects.CreateSmallExplosion(self.CenterPos, level.spriteLayer, 0, -1);

            AudioManager.PlaySound("PullJugLand1", 
                "sndSand");

            AudioManager.PlaySound("PullJugLand2", 
                "crush2");

            level.Flags[FlagId] = 1;
            self.destroy();

            base.Land();
        }
        #endregion

        #region IShootable
        public BulletCollisionType bulletCollision { get; private set; }
        public void bulletDamage(BulletMovements.BulletMovement bullet, 
            Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Lighter bullets are ignored outright and leave bulletCollision as it was.
            if (bullet != null && bullet.bulletType == BulletType.AlphonseLighter) return;

            if (bullet != null && !isProjectile && hp > 0)
            {
                Point pos = self.collisionRect.Center;
                level.effects.CreateHitSteamEffect(pos.X, pos.Y, Geometry.Rad(90), 90, 2, 4, self.Layer, 99999, -1);

                ShakeMove.SetShake(3, 0);
                ms = 7;

                bulletCollision = BulletCollisionType.Destroy;

                AudioManager.PlaySound("PullJugHit", 
                    "sndHit");

                // Only Geddy bullets lower hp and the pull hit points. With hp 3 the third one
                // pops the jug, and earlier ones bump it 4 pixels up and tilt it randomly within
                // ±5 degrees.
                switch (bullet.GetBulletType)
                {
                    case BulletType.GeddyBullet:
                        hp--;
                        CurrentPullHp--;
                        if (hp <= 0)
                        {
                            Pop();
                        }
                        else
                        {
                            self.Y -= 4;
                            self.angle = Geometry.Rad(5 - Utility.Randomize(10f));
                        }
                        break;
                }
            }
            else
                bulletCollision = BulletCollisionType.Nothing;
        }
        /// <summary>
        /// Always returns false, whatever the damage.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, Owlboy.ScreenManagement.Animators.SpriteAnimator otherMovement = null)
        {
            return false;
        }
        #endregion
    }
}
