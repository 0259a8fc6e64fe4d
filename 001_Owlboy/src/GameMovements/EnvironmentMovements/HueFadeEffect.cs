/*
 * Tints the whole screen through a hue post shader and holds the tint for an optional delay. It
 * then weakens the tint each tick until it reaches zero, removes the shader from the main frame
 * and destroys its own sprite.
 */
using GamedevUtility;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class HueFadeEffect : SpriteAnimator
	{
		private int fadeDelay;

		private float factor;

		private float fadePerStep;

		private HueShader shader;

		private HueShaderValue hue;

		public HueFadeEffect(Level level, TextureSprite self, float r, float g, float b, float brightness, float saturation) : base(level, self)
		{
			factor = 1f;
			fadePerStep = 0.035f;
			// Channel inputs are divided by 255, so callers give them on a 0–255 scale.
			hue = new HueShaderValue(r / 255f, g / 255f, b / 255f, brightness / 255f, saturation / 255f);
			shader = new HueShader(_spriteHandler, 0f, false);
			shader.LoadEffect();
			shader.Active = true;
			level.MainGameFrame.UsePostShader = true;
			level.MainGameFrame.ScreenEffect = shader;
		}

		public void SetFadeDelay(int f)
		{
			fadeDelay = f;
		}

		public void SetFadePerStep(float f)
		{
			fadePerStep = f;
		}

		public override void Update(Sprite parent)
		{
			shader.rOffset = hue.r * factor;
			shader.gOffset = hue.g * factor;
			shader.bOffset = hue.b * factor;
			shader.Value = hue.brightness * factor;
			shader.Saturation = hue.saturation * factor;
			// The post shader is reassigned every tick, so it replaces any other screen effect set
			// in the meantime.
			level.MainGameFrame.UsePostShader = true;
			level.MainGameFrame.ScreenEffect = shader;
			if (fadeDelay > 0)
			{
				fadeDelay--;
			}
			else
			{
				// With the default step of 0.035, the fade lasts 29 ticks after the delay ends.
				factor -= fadePerStep;
				if (factor <= 0f)
				{
					shader.rOffset = 0f;
					shader.gOffset = 0f;
					shader.bOffset = 0f;
					shader.Value = 0f;
					shader.Saturation = 0f;
					level.MainGameFrame.UsePostShader = false;
					level.MainGameFrame.ScreenEffect = null;
					shader = null;
					self.destroy();
				}
			}
			base.Update(parent);
		}
	}
}
