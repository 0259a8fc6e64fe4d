/*
 * Spinning blade hazard. On each active update it hurts the hero for 20 when the hero's collision
 * rectangle touches a 40-pixel circle around the sprite's centre, then turns the sprite by 0.2
 * radians.
 */
namespace Owlboy.GameMovements.EnemyMovements {
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

public class D3ElevBladeUnderObstacle : SpriteAnimator {
	public D3ElevBladeUnderObstacle(Level level, TextureSprite self) : base(level, self) {
		self.setOriginMiddle();
	}

	public override void Update(Sprite parent) {
		base.Update(parent);
		if (!this.active)
			return;

		if (Geometry.CircleCollision(this.self.X, this.self.Y, 40, this.level.hero.collisionRect)) {
			this.level.heroMove.HurtPlayer(20, true, false, false, 30);
		}

		this.self.UnsafeSetAngle(this.self.angle + 0.2f);
	}
}
}
