/*
 * A pullable barrel that breaks when it lands after a pull or when enough hits pop it. Breaking
 * drops coins worth 5 and saves a level flag so the barrel does not come back. The flag key joins
 * the spriteID with the level name, so the id must be set before the flag is read. Only
 * non-projectile bullets affect it, and only GeddyBullet hits use up its 3 hit points.
 */
using System;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class PullBarrel : PulleyObject, IShootable, ICoinSpawner
    {
        public int NumCopper => 5;
        public int NumSilver => 0;
        public int NumBlue => 0;
        public string FlagId => self.spriteID + GameInfo.levelName;
        public bool IgnoreAim => false;

        private int hp;
        
        public PullBarrel(Level level, TextureSprite self) : base(level, self)
        {
            self.SetCollisionDefinition(-8, -16, 16, 32);
            grav.RecalculateDetectors(self, 0);
            HeroOffsetY = 18;
            mp = 5;
            RotateOnPull = true;
            hp = 3;
            // A missing id is replaced with one built from the level file name and
            // GameInfo.UniqueSpriteId. This keeps FlagId distinct for each barrel.
            if (Utility.IsNull(self.spriteID))
            {
                self.spriteID = "pullBlock" + level.fileName + GameInfo.UniqueSpriteId;
            }
            // A barrel already broken in this level destroys itself at once.
            if (level.Flags[FlagId] == 1)
            {
                self.destroy();
            }
            self.AddToEnemyList(level);
        }

        protected override void Land()
        {
            // The saved value is 5×1 + 0×2 + 0×5 = 5.
            level.CoinMaker.SaveCoinValue(NumCopper + NumSilver * 2 + NumBlue * 5);
            DropCoins(this, self.CenterX, self.CenterY, self.Layer, true);
            // The constructor checks this flag, so a broken barrel stays gone.
            level.Flags[FlagId] = 1;
            level.effects.CreateSmallExplosion(self.CenterPos, level.spriteLayer, 0, -1);
            AudioManager.PlaySound("PullBarrelLand", "sndBarrelBreak");
            self.destroy();
            base.Land();
        }

        public BulletCollisionType bulletCollision { get; private set; }
        public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
            LightweightBullet newBullet = null)
        {
            // Null bullets, projectiles, and hits after hp has reached 0 go to the else branch,
            // which leaves the bullet unaffected.
            if (bullet != null && isProjectile == false && hp > 0)
            {
                var pos = self.collisionRect.Center;
                level.effects.CreateHitSteamEffect(pos.X, pos.Y, Geometry.Rad(90), 90, 2, 4, self.Layer);
                ShakeMove.SetShake(3, 0);
                ms = 7;
                // Any other bullet that gets this far is still destroyed and shows the hit
                // effects, but deals no damage.
                bulletCollision = BulletCollisionType.Destroy;
                AudioManager.PlaySound("PullBarrelHit", "sndHit");
                BulletType bt = bullet.GetBulletType;
                if (bt == BulletType.GeddyBullet)
                {
                    // Three GeddyBullet hits pop the barrel. The first two knock it up 4 pixels
                    // and give it a random tilt.
                    hp--;
                    CurrentPullHp--;
                    if (hp <= 0)
                    {
                        Pop();
                    }
                    else
                    {
                        self.Y -= 4;
                        self.angle = Geometry.Rad(5 - Utility.Randomize(10));
                    }
                    return;
                }
            }
            else
            {
                bulletCollision = BulletCollisionType.Nothing;
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // Always returns false, so damage through this path never hurts the barrel.
            return false;
        }
    }
}
