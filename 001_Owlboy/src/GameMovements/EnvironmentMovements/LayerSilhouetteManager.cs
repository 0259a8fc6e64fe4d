/*
 * Fades a colour blend in over every level layer while the hero touches any defined rectangle, and
 * fades it out when the hero does not. The constructor installs one BlendColorShader per layer at
 * zero strength. Update steps a shared alpha and sets each layer's strength to that layer's
 * coefficient times the alpha.
 */
using System.Linq;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class LayerSilhouetteManager : SpriteAnimator
	{
		private float alpha;

		private List<float> blendCoefficients;

		private List<Color> colors;

		private List<SpriteList> layers;

		private List<Rectangle> insideRects;

		private bool HeroInRect => insideRects.Any((Rectangle rect) => rect.Intersects(level.hero.collisionRect));

        public bool Opaque { get; set; }


        public LayerSilhouetteManager(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			// Arguments alternate coefficient and colour, so ["0.5", c0, "1", c1] gives
			// coefficients 0.5 and 1 with colours c0 and c1. There must be a colour for every
			// layer.
			string[] blendArgs = new string[args.Length / 2];
			string[] colorArgs = new string[args.Length / 2];
			for (int i = 0; i < args.Length; i++)
			{
				if ((i & 1) == 0)
				{
					blendArgs[i / 2] = args[i];
				}
				else
				{
					colorArgs[i / 2] = args[i];
				}
			}
			colors = Parse.ToColorArray(colorArgs).ToList();
			blendCoefficients = Parse.ToFloatArray(blendArgs).ToList();
			layers = new List<SpriteList>();
			for (int j = 0; j < level.sprites.SpriteListCount; j++)
			{
				SpriteList layer = level.sprites.GetLayer(j);
				layer.LayerShader = new BlendColorShader(_spriteHandler, colors[j], 0f);
				layer.LayerShader.LoadEffect();
				layer.LayerShader.Active = true;
				layers.Add(layer);
			}
			self.UpdateOffscreen = true;
			insideRects = self.definedRectangles;
			Opaque = true;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
            // When the hero starts inside a rectangle, the blend goes straight to full strength
            // instead of fading in.
            if (HeroInRect)
            {
                alpha = 1f;
                for (int i = 0; i < layers.Count; i++)
                {
                    SpriteList spriteList = layers[i];
                    ((BlendColorShader)spriteList.LayerShader).Alpha = blendCoefficients[i] * alpha;
                }
            }
        }

		public override void Update(Sprite parent)
		{
			if (HeroInRect)
			{
				// Fading in takes 50 ticks at 0.02 per tick and fading out takes 25 ticks at 0.04.
				// When alpha is close to 0 the shaders are switched off. A coefficient of 0.6 at
				// alpha 0.5 gives a strength of 0.3.
				alpha = Utility.StepTowards(alpha, 0.02f, 1f);
			}
			else
			{
				alpha = Utility.StepTowards(alpha, 0.04f, 0f);
			}
			if (Utility.IsCloseTo(alpha, 0f))
			{
				foreach (SpriteList layer in layers)
				{
					layer.LayerShader.Active = false;
				}
			}
			else
			{
				foreach (SpriteList layer in layers)
				{
					layer.LayerShader.Active = true;
				}
			}
			for (int i = 0; i < layers.Count; i++)
			{
				SpriteList spriteList = layers[i];
				((BlendColorShader)spriteList.LayerShader).Alpha = blendCoefficients[i] * alpha;
			}
		}
	}
}
