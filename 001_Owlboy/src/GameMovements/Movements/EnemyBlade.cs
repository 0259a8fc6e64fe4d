/*
 * Spinning hazard that hurts the hero whenever the hero's centre is within half the sprite width
 * of the blade position, and turns 0.33 per update.
 */
namespace Owlboy.GameMovements.Movements {
	using EnemyMovements;
	using GamedevUtility;
	using Shaders;

	public class EnemyBlade : BaseEnemyMovement {
		public EnemyBlade(Level level, TextureSprite self) : base(level, self) {
			this.enemyDamage = 0;
			this.reflectShader = new ReflectShader(this._spriteHandler, self);
			this.reflectShader.LoadEffect();
		}

		public override void Update(Sprite parent) {
			base.Update(parent);

			var bladePos = this.self.Position;
			var heroPos = this.level.hero.Center;

			int bladeRadius = this.self.DestinationRect.Width / 2;

			var distFromHero = Geometry.PointDistance(bladePos, heroPos);
			if (distFromHero < bladeRadius) {
				this.level.heroMove.HurtPlayer(20, true, false, true, 30, null);
			}

			this.self.UnsafeSetAngle(this.self.angle + 0.33f);
		}
	}
}
