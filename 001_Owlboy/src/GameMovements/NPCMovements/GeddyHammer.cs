/*
 * A hammer that whacks enemies it overlaps and splashes damage onto enemies near it. Every update
 * the cooldown ticks down. Once it has run out, nearby sprites from the enemy searcher are checked
 * against the hammer's collision box grown by 10 px. All damage goes through one BulletMovement of
 * type GeddyHammer, created in the constructor and reused for every hit.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.NPCMovements {
	public class GeddyHammer : SpriteAnimator {
		private readonly FastClearList<BaseEnemyMovement> enemyHitList;
		private readonly BulletMovement bullet;
		private int whackCooldown;

		public GeddyHammer(Level level, TextureSprite self) : base(level, self) {
			enemyHitList = new FastClearList<BaseEnemyMovement>();
			bullet = new BulletMovement(level, self, BulletType.GeddyHammer);
		}

		public override void Update(Sprite parent) {
			if (!active)
				return;
			base.Update(parent);
			// hitEnemy stays set for the rest of the scan once any enemy overlaps, so later sprites in
			// the loop also apply damage.
			bool hitEnemy = false;
			enemyHitList.Clear();
			// The cooldown keeps falling below zero between whacks, and a successful whack sets it
			// back to 10.
			whackCooldown--;
			if (whackCooldown <= 0) {
				Rectangle rectangle = self.collisionRect.WithInflate(10, 10);
				FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self);
				for (int i = 0; i < closeSprites.Count; i++) {
					Sprite sprite = closeSprites[i];
					// A visible enemy touching the enlarged box counts as a direct hit. An enemy
					// flagged IgnoredByHammer still sets hitEnemy but is not added to the damage
					// list in this branch.
					if (sprite.Visible && rectangle.Intersects(sprite.collisionRect)) {
						Option<BaseEnemyMovement> option = sprite.TryGetAnimator<BaseEnemyMovement>();
						if (option.HasValue) {
							hitEnemy = true;
							BaseEnemyMovement value = option.Value;
							if (!value.IgnoredByHammer) {
								// Toggles between animations 27 and 28 on each whack.
								self.Animator.setAnimation(self.Animator.CurrentAnimation == 27 ? 28 : 27);
								whackCooldown = 10;
								AudioManager.PlaySound("GeddyHammerWhack", "sndHit");
								enemyHitList.Add(value);
							}
						}
					} else if (Geometry.DistanceSquared(self.Center, sprite.Center) < 100f * 100f) {
						Option<BaseEnemyMovement> option = sprite.TryGetAnimator<BaseEnemyMovement>();
						if (option.HasValue) {
							enemyHitList.Add(option.Value);
						}
					}
					// Every listed enemy takes 10 damage from the shared bullet, set to the
					// hammer's angle, with the current loop sprite passed as the parent. Clearing
					// the list afterwards keeps any enemy from being damaged twice by the same
					// batch.
					if (hitEnemy) {
						foreach (BaseEnemyMovement enemyHit in enemyHitList) {
							bullet.Angle = self.angle;
							enemyHit.bulletDamage(bullet, sprite, 10, false);
						}
						enemyHitList.Clear();
					}
				}
			}
		}
	}
}
