/*
 * Animates a flickering starfield that drifts upward. It can add a full-screen black underlay and
 * a faint white flash overlay, both pinned to the camera, on layers named by the first two unnamed
 * arguments. The constructor builds the optional sprites and a hue shader on the stars; each
 * Update re-randomizes the shader, the alpha and the overlay, then moves the stars.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
	public class D3RocketBackground : SpriteAnimator
	{
		public D3RocketBackground(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// Either argument may be missing; a missing name leaves that sprite null, and Update
			// skips it.
			var layerBelow = args.UnnamedArgs.GetMaybe(0).Map(s => level.layerDictionary[s]);
			var layerAbove = args.UnnamedArgs.GetMaybe(1).Map(s => level.layerDictionary[s]);

			self.SetNewTexture(137, 41, "Levels\\OwlboyLibrary\\_Stars\\star0_137x41");
			
			if (layerBelow.HasValue)
			{
				blackUnderlay = TextureSprite.CreateSprite(level, "white", 32, 32, layerBelow.Value);
				blackUnderlay.SetDestinationRectBounds(1280, 720);
				blackUnderlay.Tint = Color.Black;
			}

			if (layerAbove.HasValue)
			{
				whiteOverlay = TextureSprite.CreateSprite(level, "white", 32, 32, layerAbove.Value);
				whiteOverlay.SetDestinationRectBounds(1280, 720);
			}
			
			hue = new HueShader(_spriteHandler, hue: 1f);
			self.Shader = hue;
			self.UseEffect = true;
			self.Visible = true;
			self.UpdateOffscreen = true;

			pos = self.Pos;
		}
		
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			hue.Hue = 0.75f + Utility.Randomize(0.25f);
			hue.Value = 0.7f + Utility.Randomize(0.4f);
			self.Alpha = 0.4f + Utility.Randomize(0.6f);
			
			if (blackUnderlay != null)
			{
				// Placing the sprite at the camera's left and top for its layer's scroll
				// coefficient keeps the 1280x720 rectangle over the view as the camera moves.
				Vector2 scrollCoeff = blackUnderlay.Layer.scrollingCoeff;
				blackUnderlay.X = level.cam.Left(scrollCoeff.X);
				blackUnderlay.Y = level.cam.Top(scrollCoeff.Y);
				blackUnderlay.Alpha = 0.5f;
			}
			
			if (whiteOverlay != null)
			{
				Vector2 scrollCoeff = whiteOverlay.Layer.scrollingCoeff;
				whiteOverlay.X = level.cam.Left(scrollCoeff.X);
				whiteOverlay.Y = level.cam.Top(scrollCoeff.Y);
				whiteOverlay.Alpha = Utility.Randomize(0.05f);
			}

			// The stars rise 0.4 pixels per tick, so 60 ticks lift them 24 pixels.
			pos.Y -= 0.4f;
			self.SetPosition(pos);
		}
		
		private readonly TextureSprite blackUnderlay;
		private readonly TextureSprite whiteOverlay;
		private readonly HueShader hue;
		private Vector2 pos;
	}
}
