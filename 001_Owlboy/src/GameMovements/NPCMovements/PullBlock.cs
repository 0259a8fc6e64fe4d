/*
 * A pullable block worth 5 copper coins. It breaks when it lands or is popped after three Geddy
 * bullet hits. Landing sets a save flag keyed by sprite id and level name, and a block whose flag
 * is 1 destroys itself on construction. Bullet hits play effects and report destruction to the
 * bullet system; only Geddy bullets lower its hp and pull hit points together.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;


namespace Owlboy.GameMovements.NPCMovements
{
    public class PullBlock : PulleyObject, IShootable, ICoinSpawner
    {
        #region Properties
        public int NumCopper => 5;
        public int NumSilver => 0;
        public int NumBlue => 0;
        /// <summary>
        /// Sprite id plus level name; the constructor assigns a generated id when none is set, so
        /// each block gets its own flag.
        /// </summary>
        public string FlagId => self.spriteID + GameInfo.levelName;
        public bool IgnoreAim => false;
        #endregion

        #region Fields
        private int hp = 3;
        #endregion

        #region Constructor
        public PullBlock(Level level, TextureSprite self) : base(level, self)
        {
            Vector2 origin = self.origin;
            self.setOriginBottom();

            // Switching to a bottom origin would move the drawn sprite, so the position is shifted
            // by the change in origin; going from (8,8) to (8,16) adds 8 to Y.
            self.X += (int)(self.origin.X - origin.X);
            self.Y += (int)(self.origin.Y - origin.Y);

            var halfWidth = self.Width / 2;

            // Full width centred on X, with the full height above the bottom origin.
            self.SetCollisionDefinition(-halfWidth, -self.Height, self.Width, self.Height);
            grav.RecalculateDetectors(self, 0);

            HeroOffsetY = 0;
            mp = 5;

            if (Utility.IsNull(self.spriteID))
                self.spriteID = "pullBlock" + level.fileName + GameInfo.UniqueSpriteId;

            // Already broken in this save, so the block removes itself.
            if (level.Flags[FlagId] == 1)
                self.destroy();

            self.AddToEnemyList(level);

            RotateOnPull = true;
        }
        #endregion

        #region Methods
        protected override void Land()
        {
            // 5 copper with no silver or blue saves a value of 5.
            level.CoinMaker.SaveCoinValue(NumCopper + NumSilver * 2 + NumBlue * 5);
            DropCoins(this, self.CenterX, self.CenterY, self.Layer, true);
            level.effects.CreateSmallExplosion(self.CenterPos, level.spriteLayer, 0, -1);
            AudioManager.PlaySound("PullBlockLand", "sndRockSmash");
            self.destroy();

            level.Flags[FlagId] = 1;

            base.Land();
        }

        #region IShootable
        public BulletCollisionType bulletCollision { get; private set; }
        public void bulletDamage(
            BulletMovements.BulletMovement bullet, 
            Sprite parent, 
            int damage, 
            bool isProjectile, 
            LightweightBullet newBullet = null)
        {
            // Lighter bullets return before bulletCollision is touched, so it keeps its previous
            // value.
            if (bullet != null && bullet.bulletType == BulletType.AlphonseLighter) return;
            
            // Projectiles, and any hit after hp reaches 0, report Nothing instead.
            if (bullet != null && !isProjectile && hp > 0)
            {
                Point pos = self.collisionRect.Center;
                level.effects.CreateHitSteamEffect(pos.X, pos.Y, Geometry.Rad(90), 90, 2, 4, self.Layer, 99999, -1);

                ShakeMove.SetShake(3, 0);
                ms = 7;

                bulletCollision = BulletCollisionType.Destroy;

                AudioManager.PlaySound("PullBlockHit",
                    "sndHit");

                // Only Geddy bullets do damage. Starting from hp 3, the third one pops the block,
                // and the first two bump it 4 pixels up and tilt it by up to 5 degrees either way.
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

        public bool HurtEnemy(int damage, string action = null, Owlboy.ScreenManagement.Animators.SpriteAnimator otherMovement = null)
        {
            return false;
        }
        #endregion # IShootable

        #endregion
    }

}
