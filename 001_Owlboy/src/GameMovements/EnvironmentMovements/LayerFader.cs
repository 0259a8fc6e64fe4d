/*
 * Applies colour-blend shaders to named level layers. FadeLayersToColors sets a fixed blend when
 * SetLayerFade is called. FadeLayerGradual blends colour and strength according to the hero's
 * horizontal position in its first defined rectangle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class FadeLayersToColors : SpriteAnimator
	{
		public FadeLayersToColors(Level level, TextureSprite self) : base(level, self)
		{
		}

		public void SetLayerFade(string layerName, int r, int g, int b, int a)
		{
			// The layer name must be a key of layerDictionary. The a argument becomes a shader
			// strength of a/255, while the colour's own alpha stays 255.
			SpriteList spriteList = level.layerDictionary[layerName];
			Color value = Color.FromNonPremultiplied(r, g, b, 255);
			spriteList.LayerShader = new BlendColorShader(_spriteHandler, value, a / 255f);
			spriteList.LayerShader.LoadEffect();
			spriteList.LayerShader.Active = true;
		}
	}
	public class FadeLayerGradual : SpriteAnimator
	{
		private string layerName;

		private SpriteList layer;

		private int origR;

		private int origG;

		private int origB;

		private int origA;

		private int targetR;

		private int targetG;

		private int targetB;

		private int targetA;

		private Color origColor;

		private Color targetColor;

		public FadeLayerGradual(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// Takes nine arguments: the layer name, then the start red, green, blue and alpha,
			// then the target red, green, blue and alpha.
			layerName = args[0];
			origR = Parse.AsInt(args[1]);
			origG = Parse.AsInt(args[2]);
			origB = Parse.AsInt(args[3]);
			origA = Parse.AsInt(args[4]);
			targetR = Parse.AsInt(args[5]);
			targetG = Parse.AsInt(args[6]);
			targetB = Parse.AsInt(args[7]);
			targetA = Parse.AsInt(args[8]);
			origColor = new Color(origR, origG, origB);
			targetColor = new Color(targetR, targetG, targetB);
			self.UpdateOffscreen = true;
		}

		public override void LoadAdditionalContent()
		{
			// The layer is looked up here and not in the constructor, so this must run before
			// Update.
			layer = level.layerDictionary[layerName];
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			Rectangle fadeArea = self.definedRectangles[0];
			if (level.hero.CollidesWith(fadeArea))
			{
				float time = (float)(level.hero.X - fadeArea.Left) / (fadeArea.Right - fadeArea.Left);
				time = Utility.Clamp(time, 0f, 1f);
				Color c = Tween.ByFunction(origColor, targetColor, time, Tween.LinearTween);
				// Example: a start alpha of 0 and a target of 255 with the hero halfway across
				// give 127.5, a strength of 0.5. A new shader is built every tick inside the area,
				// and the last one stays once the hero leaves.
				float alpha = Tween.ByFunction(origA, targetA, time, Tween.LinearTween);
				layer.LayerShader = new BlendColorShader(_spriteHandler, c, alpha / 255f);
				layer.LayerShader.LoadEffect();
				layer.LayerShader.Active = true;
			}
		}
	}
}
