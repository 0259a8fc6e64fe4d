using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.LightMovements
{
	// Its presence in a level keeps the hero's light from being created
	public class HeroLightDisabler : SpriteAnimator
	{
		public HeroLightDisabler(Level level, TextureSprite self) : base(level, self)
		{
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
		}
	}
}
