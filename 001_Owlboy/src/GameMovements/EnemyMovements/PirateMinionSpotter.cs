/*
 * Throws a chasing bomb from a pool sized one, 32 units above the spotter, forward at 13 units
 * toward 305 degrees when flipped or 235 otherwise. When the pool gives no sprite, no bomb is
 * thrown.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{

	public class PirateMinionSpotter : PirateMinionSpotterBase
	{

		public PirateMinionSpotter(Level level, TextureSprite self, Arguments args) : base(level, self, args)
		{
			bombPool = new Pool<ReuseSprite>(1, CreateBomb);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();

			foreach (var proj in bombPool)
			{
				foreach (var s in proj.SpriteAnimators)
				{
					s.LoadAdditionalContent();
				}
			}
		}

		protected override void ThrowBomb(int recoverTimer)
		{
			base.ThrowBomb(recoverTimer);

			var bomb = bombPool.PlaceParticle(self.X, self.Y - 32, self.Layer);
			if (bomb.HasValue)
			{
				var cb = bomb.Value.MustGetAnimator<ChaseBomb>();
				float angle = 305f; //forward
				if (!self.IsFlipped)
				{
					angle = 235f;
				}
				int d = 13;
				Vector2 impulse = Geometry.ToVector(d, angle.Rad());

				cb.Throw(impulse, 35);
			}
		}

	}
}
