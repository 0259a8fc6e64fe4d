/*
 * Runs one of a pair of shootable chains that react to damage together and break together. The
 * partner is named by args[0] and looked up in LoadAdditionalContent, so bulletDamage needs that
 * to have run first. Each accepted hit shakes and flashes both chains and lowers this chain's hp.
 * At zero, both chains lose their collision box and bullet collision, their animators are switched
 * on, and a level flag is set so that later loads build the pair already broken.
 */
using System;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class Dungeon2EntranceChain : SpriteAnimator, IShootable
    {
		public BulletCollisionType bulletCollision
		{
			get; private set;
		}
        public bool IgnoreAim
        {
            get
            {
                return true;
            }
        }
		
		string otherChainName;
		Dungeon2EntranceChain otherChain;
		int flashDelay;
        ShakerMovement shakeMove;
		int hp;
        
        public Dungeon2EntranceChain(Level level, TextureSprite self, string[] args) : base(level, self)
        {
			otherChainName = args[0];
			// Seven accepted hits on either chain break both: each chain counts its own hp, and
			// the one that breaks sets its partner's hp to zero.
			hp = 7;
			
			// Each chain draws one random frame interval, and all four of its animations share it.
			float interval = .12f - .05f.Randomize();
			
			self.CreateAnimations(level, 4);
            self.DefineAnimation(7, 0, 0, interval, 1);
            self.DefineAnimation(7, 0, 0, interval, 2);
            self.DefineAnimation(7, 0, 0, interval, 3);
            self.DefineAnimation(6, 0, 0, interval, -1);

            if (self.IsFlipped)
            {
                // A flipped chain extends its 80-high collision box leftward from its origin
                // instead of rightward.
                self.SetCollisionDefinition(-self.Width, 0, self.Width, 80);
            }
            else
            {
                self.SetCollisionDefinition(0, 0, self.Width, 80);
            }
			
			// Registering here lets the partner's LoadAdditionalContent find this chain in
			// level.enemyList by name.
			level.AddToEnemyList(self);
			
			shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
			
			self.Shader = new FullColorShader(this._spriteHandler, Color.White);

            // Already broken: show animation 3, drop the collision box and set bullet collision to
            // Nothing.
            if (level.Flags["OpenedDungeon1Entrance"] == 1)
            {
                level.RemoveCollisions(self.definedRectangles[0]);

                self.Animator.setAnimation(3, true, 5);
                bulletCollision = BulletCollisionType.Nothing;
            }
        }
        
        public override void Update(Sprite parent)
        {
            if (flashDelay > 0)
            {
                flashDelay   -= 1;
                // After a hit sets the count to 7, the white full-color effect stays on for six
                // updates and turns off on the seventh, when the count reaches 0.
                self.UseEffect = flashDelay > 0;
            }
            
            base.Update(parent);
        }

        public override void LoadAdditionalContent()
        {
            otherChain = level.enemyList[otherChainName].MustGetAnimator<Dungeon2EntranceChain>();
            
            base.LoadAdditionalContent();
        }
        
        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Lighter bullets do nothing, and neither does any hit once hp has reached zero.
            if (this.hp > 0 && bullet.bulletType != BulletType.AlphonseLighter)
            {
				shakeMove.SetShakeAmount(2, 2, true);
				flashDelay = 7;
				
				otherChain.shakeMove.SetShakeAmount(2, 2, true);
				otherChain.flashDelay = 7;
				
                hp--;
                
                if (this.hp <= 0)
                {
                    level.cam.SetWildShake(6, .5f, 3);
                    AudioManager.PlaySound("Dungeon2EntranceChainDestroyed", "impact");
                    level.effects.CreateSmallExplosion(new Vector2(4981, 3185), self.Layer);
                    level.RemoveCollisions(self.definedRectangles[0]);
                    self.Animator.active = true;
                    bulletCollision = BulletCollisionType.Nothing;
					
					otherChain.hp = 0;
					level.RemoveCollisions(otherChain.self.definedRectangles[0]);
					otherChain.self.Animator.active = true;
					otherChain.bulletCollision = BulletCollisionType.Nothing;
					
					level.Flags["OpenedDungeon1Entrance"] = 1;
                }
                else
                {
                    AudioManager.PlaySound("Dungeon2EntranceChainHit", "crush", 3f);
                }
            }
        }
		
		/// <summary>
		/// Always reports no damage; this chain reacts only through bulletDamage.
		/// </summary>
		public bool HurtEnemy(int damage, String action = null, SpriteAnimator otherMovement = null)
		{
			return false;
		}
    }
}
