/*
 * Deals damage from a short fire blast. While its animation is on frames 0 to 3, it hits every
 * visible shootable sprite within 80 times the sprite's scale. After that it zeroes its damage
 * values and does nothing more. The shared BulletMovement carries the blast's fire damage, power
 * value and direction into each bulletDamage call.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.BulletMovements
{
	public class SpreadFireBullet : LightweightBullet
	{
		private readonly LightweightAnimator anim;
		/// <summary>
		/// Sprites already hit by this blast, filled only when AlphonseHitsOnce is set.
		/// </summary>
		private readonly List<Sprite> collidedWith;

		public SpreadFireBullet(Level level, TextureSprite self, LightweightAnimator anim) : base(level, self)
		{
			this.anim = anim;
			this.collidedWith = new List<Sprite>();
			this.bulletMove = new BulletMovement(level, self, BulletType.AlphonseShotgunBlast);
			this.bulletMove.fireDamage = 10;
			this.bulletMove.powerValue = 10;
			if (self.IsFlipped)
			{
				// A flipped blast points the opposite way, so 180 degrees are added to its angle.
				this.bulletMove.Angle = self.angle + Geometry.Rad(180);
			}
			else
			{
				this.bulletMove.Angle = self.angle;
			}
			// The collision box is a square centered on the sprite. For example, scale 0.5 gives
			// 80 pixels, matching the 40-pixel hit radius below.
			int collisionSize = (int)(160f * self.GetScale());
			self.SetCollisionDefinition(-collisionSize / 2, -collisionSize / 2, collisionSize, collisionSize);
			this.indestructable = true;
			this.canReflect = false;
			this.ignoreView = true;
			this.ignoreWalls = true;
		}

		public override void Update(Sprite parent)
		{
			if (this.anim.CurrentFrame > 3)
			{
				this.bulletMove.fireDamage = 0;
				this.bulletMove.powerValue = 0;
				this.fireDamage = 0;
				this.damage = 0;
				return;
			}
			if (!self.ShouldDelete())
			{
				FastClearList<Sprite> closeSprites = this.level.enemySearcher.GetCloseSprites(self);
				foreach (Sprite sprite in closeSprites)
				{
					if (sprite.Visible)
					{
						float distance = GeometryExtensions.PointDistance(self, sprite);
						if (distance < 80f * self.GetScale())
						{
							var animator = sprite.TryGetAnimator<IShootable>();
							// With AlphonseHitsOnce set, each sprite is hit only once per blast;
							// otherwise it is hit on every frame it stays in range during the
							// damage window.
							bool canHit = !GameInfo.AlphonseHitsOnce || !this.collidedWith.Contains(sprite);
							if (animator.HasValue && canHit)
							{
								animator.Value.bulletDamage(this.bulletMove, sprite, this.damage, true, this);
								animator.Value.HurtEnemy(0, "fireBlast", this);
								if (GameInfo.AlphonseHitsOnce)
								{
									this.collidedWith.Add(sprite);
								}
							}
						}
					}
				}
			}
		}
	}
}
