/*
 * Delivers a mine's area damage on a delay. It is attached to the explosion cloud, waits for the
 * cloud's animation to reach frame 2, and then explodes exactly once. The blast damages visible
 * enemies in a 128-pixel square centered on the cloud. It also sets off every unexploded mine in
 * that square, and each of those spawns its own cloud and carries the chain on. A white flash and
 * a stop-time screen start unless a stop-time screen is already showing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.BulletMovements
{
	public class KernelleMineExplosion : SpriteAnimator
	{
		/// <summary>
		/// Guards Update so the blast runs only once, even though the cloud stays on frame 2 for
		/// several updates.
		/// </summary>
		private bool exploded;
		private LightweightAnimator anim;

		public KernelleMineExplosion(Level level, TextureSprite self, LightweightAnimator anim) : base(level, self)
		{
			this.anim = anim;
		}


		public override void Update(Sprite parent)
		{
			if (!this.exploded && this.anim.CurrentFrame == 2)
			{
				this.exploded = true;
				this.Explode();
			}
		}

		private void Explode()
		{
			this.level.cam.SetShakeAmount(3f, 0.5f);
			AudioManager.PlaySound("KernelleMineExplode", "sndExplodeBig");
			Rectangle rectangle = new Rectangle(self.X - 64, self.Y - 64, 128, 128);
			// A throwaway bullet that only carries explosiveDamage 10 into each enemy's
			// bulletDamage call.
			BulletMovement bulletMove = new BulletMovement(this.level, self, BulletType.None);
			bulletMove.explosiveDamage = 10;
			foreach (Sprite sprite in this.level.enemyList.Values)
			{
				if (sprite.Visible && rectangle.Intersects(sprite.collisionRect))
				{
					BaseEnemyMovement animator = sprite.GetAnimator<BaseEnemyMovement>();
					if (animator != null)
					{
						animator.bulletDamage(bulletMove, self, 10, false, null);
					}
				}
			}
			// Mines are collected first and triggered after the loop, because each Remove would
			// change interactiveObjectList while it is being enumerated.
			List<KernelleMineBullet> list = new List<KernelleMineBullet>();
			foreach (SpriteAnimator spriteAnimator in this.level.interactiveObjectList)
			{
				KernelleMineBullet kernelleMineBullet = spriteAnimator as KernelleMineBullet;
				if (kernelleMineBullet != null && rectangle.Intersects(kernelleMineBullet.self.collisionRect) && kernelleMineBullet != null && !kernelleMineBullet.exploded)
				{
					// Flagging here stops later blasts in the same chain from picking this mine
					// again.
					kernelleMineBullet.exploded = true;
					list.Add(kernelleMineBullet);
				}
			}
			foreach (KernelleMineBullet kernelleMineBullet in list)
			{
				this.level.interactiveObjectList.Remove(kernelleMineBullet);
				kernelleMineBullet.Explode();
			}
			// Chained blasts each reach this check, but only the first one adds a stop-time
			// screen.
			if (!GameInfo.ScreenManager.ContainsScreen(typeof(StopTimeScreen)))
			{
				this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
				GameInfo.ScreenManager.AddScreen(new StopTimeScreen(this.level, 7), -1);
			}
		}
	}
}
