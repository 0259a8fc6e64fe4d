/*
 * Moves a particle in a straight line at a decaying speed and hurts the hero while touching it.
 * Speed drops by accel each frame until it reaches 0, so speed 3 with the default 0.12 stops after
 * 25 frames, having travelled 36 units. pos keeps the sub-pixel position between frames.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class FireParticleMovement : SpriteAnimator
	{
		private float speed;
		private float angle;
		private float accel;

		private Vector2 pos;

		public FireParticleMovement(Level level, TextureSprite self, float speed, float angle, float accel = 0.12f)
			: base(level, self)
		{
			this.accel = accel;
			this.speed = speed;
			this.angle = angle;
			active = true;
			pos = self.Position.AsVector2();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
			{
				level.CurrentGunnerMovement.TeleportOutOfDanger();
			}

			speed = speed.StepTowards(accel, 0);
			pos += Geometry.ToVector(speed, angle);

			parent.SetPosition(pos);

			PlatformMovement platformMovement = level.heroMove;

			// The 10 damage and the sound are applied on each frame the particle overlaps the
			// hero.
			if (parent.collisionRect.Intersects(platformMovement.self.collisionRect))
			{
				platformMovement.HurtPlayer(10, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
				AudioManager.PlaySound("FireParticleHitPLayer", "Flame");
			}
		}
	}
}
