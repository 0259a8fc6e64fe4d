/*
 * Hurts the hero on pixel-precise contact with this sprite's texture. The sprite's transform and
 * texture pixels are captured once at creation. Each active update tests rectangle overlap first,
 * then compares pixels against the hero's collision rectangle, passing no pixel data for the
 * hero's side.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class HeroDamager : SpriteAnimator
	{
		Matrix selfTransform;
		Microsoft.Xna.Framework.Color[] data;

		public HeroDamager(Level level, TextureSprite self) : base(level, self)
		{
			// The transform is built only here, so the check always uses where and how the sprite
			// was placed at creation.
			selfTransform =
			Matrix.CreateTranslation(new Vector3(-self.origin, 0.0f)) *
			Matrix.CreateRotationZ(self.angle) *
			Matrix.CreateTranslation(new Vector3(new Vector2(self.X, self.Y), 0.0f));

			data = TextureHandler.LoadTextureAndGetData(self.TexRenderer.textureName[0], level.sprites.LoadHandle);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active)
				return;

			var hero = level.hero;
			Rectangle self1BoundRect = self.RealDestRect;
			Rectangle self2BoundRect = hero.collisionRect;

			if (self2BoundRect.Intersects(self1BoundRect))
			{
				Rectangle destRect = self.DestinationRect;

				int x = self2BoundRect.X;
				int y = self2BoundRect.Y;
				int width = self2BoundRect.Width;
				int height = self2BoundRect.Height;


				// The hero's rectangle is placed by translation only, with no rotation.
				Matrix otherTransform = Matrix.CreateTranslation(new Vector3(x, y, 0));

				bool collision = Collisions.IntersectPixels(otherTransform, width, height, null, selfTransform, destRect.Width, destRect.Height, data);

				if (collision)
					HurtHero();
			}
		}

		void HurtHero()
		{
			level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit", false);
		}
	}
}
