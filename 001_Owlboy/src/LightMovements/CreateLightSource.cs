/*
 * Turns a placed sprite into a light. The constructor picks a light texture by name from the first
 * argument. It places a new light sprite at the placed sprite's origin and position, then hides
 * the placed sprite. LoadAdditionalContent attaches a LightSource animator built on that light
 * sprite.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.LightMovements
{
	public class CreateLightSource : SpriteAnimator
	{
		TextureSprite sprLight;

		public CreateLightSource(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			// An unknown name falls back to the 150-pixel light. args must hold at least one
			// element, or indexing it throws.
			switch (args[0])
			{
				case "light_150":
					sprLight = new TextureSprite(this._spriteHandler, "Levels\\Lights\\light_150", 150, 150);
					break;
				case "light_96":
					sprLight = new TextureSprite(this._spriteHandler, "Levels\\Lights\\light_96", 96, 96);
					break;
				case "light_320":
					sprLight = new TextureSprite(this._spriteHandler, "Levels\\Lights\\light_320", 320, 320);
					break;
				case "spr_Light64_64x64":
					sprLight = new TextureSprite(this._spriteHandler, "Levels\\Lights\\spr_Light64_64x64", 64, 64);
					break;
				case "spr_LightFly_35x35":
					sprLight = new TextureSprite(this._spriteHandler, "Levels\\Lights\\spr_LightFly_35x35", 35, 35);
					break;
				default:
					sprLight = new TextureSprite(this._spriteHandler, "Levels\\Lights\\light_150", 150, 150);
					break;
			}
			sprLight.LoadTexture();
			sprLight.origin = self.origin;
			sprLight.SetPosition(self.Pos);
			self.Visible = false;
		}

		public override void LoadAdditionalContent()
		{
			// The radius is half the light sprite's destination width, with integer division, so a
			// destination width of 96 gives a radius of 48.
			self.AddAnimator(new LightSource(level, sprLight, true, sprLight.DestinationRect.Width / 2));
			base.LoadAdditionalContent();
		}
	}
}
