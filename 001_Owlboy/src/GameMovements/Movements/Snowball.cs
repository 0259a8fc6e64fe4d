using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
	/// <summary>
	/// Snowball movement? On destroy do a particle movement.
	/// </summary>
	public class Snowball : SpriteAnimator
	{

		/// <summary>
		/// The SnowballMovement.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="self"></param>
		public Snowball(Level level, TextureSprite self)
			: base(level, self)
		{
		}

		/// <summary>
		/// On sprite destroy.
		/// </summary>
		/// <param name="parent"></param>
		public override void OnDestroy(Sprite parent)
		{
			// Two white bursts fire out each side, perpendicular to the ball's angle.
			base.OnDestroy(parent);
			Rad direction = new Rad(self.angle);
			level.effects.CreatePixelParticleEffect(self.X, self.Y, 4, direction - Rad.FromDeg(90), 25, 8, Color.White, 2, 4, 0.08f, 0.025f, 0.1f);
			level.effects.CreatePixelParticleEffect(self.X, self.Y, 4, direction + Rad.FromDeg(90), 25, 8, Color.White, 2, 4, 0.08f, 0.025f, 0.1f);
		}
	}
}
