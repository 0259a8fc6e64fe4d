/*
 * Holds a vertical offset read from the named yOffset argument, which is -100 when absent, and
 * keeps its sprite updating offscreen; Update only runs the base update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	class D3StairsCameraManager : SpriteAnimator
	{
		public D3StairsCameraManager(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			yOffset = args.GetMaybe<int>("yOffset").OrElse(-100);
			self.UpdateOffscreen = true;
		}
		
		public override void Update(Sprite parent)
		{
			base.Update(parent);
		}
		
		private readonly int yOffset;
		private Vector2 origHeroOffset;
		private float ratioFromOrigX;
	}
}
