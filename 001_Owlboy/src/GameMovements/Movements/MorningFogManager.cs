/*
 * Covers the view with two gray full-screen overlays, a dense one behind the background layer and
 * a faint one on the above layer, until Fade is called. Then both fade out together and everything
 * is destroyed. The constructor removes itself at once if the Tropos entry flag is 1.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class MorningFogManager : SpriteAnimator
	{
		TextureSprite fogScreenBack;
		TextureSprite fogScreenFront;
		bool isFade;
		float fadeFactor = 1;
		float fadeFactorPerStep = 0.003f;

		public MorningFogManager(Level level, TextureSprite self)
			: base(level, self)
		{
			if (level.Flags["Tropos\\EnterTropos"] == 1)
			{
				self.destroy();
				return;
			}

			var backgroundlayer = level.layerDictionary["background"];
			// A 32 px white sprite scaled by 20 spans 640 px, and Update keeps its corner 32 px
			// above and left of the view.
			fogScreenBack = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, backgroundlayer, true);
			fogScreenBack.SetScale(20);
			fogScreenBack.Alpha = 0.93f;
			fogScreenBack.Tint = Color.Gray;

			var abovelayer = level.layerDictionary["above"];
			fogScreenFront = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, abovelayer, true);
			fogScreenFront.SetScale(20);
			fogScreenFront.Alpha = 0.3f;
			fogScreenFront.Tint = Color.Gray;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		public void SetFadeFactorPerStep(float f)
		{
			fadeFactorPerStep = f;
		}

		public override void Update(Sprite parent)
		{
			Rectangle camRect = level.cam.GetViewRect();
			fogScreenBack.SetPosition(camRect.X - 32, camRect.Y - 32);
			fogScreenFront.SetPosition(camRect.X - 32, camRect.Y - 32);

			if (isFade)
			{
				// fadeFactor scales both starting alphas down together. At the default 0.003 per
				// update, the fog is gone after about 334 updates, and then all three sprites are
				// destroyed.
				fadeFactor -= fadeFactorPerStep;
				fogScreenBack.Alpha = 0.93f * fadeFactor;
				fogScreenFront.Alpha = 0.3f * fadeFactor;
				if (fadeFactor <= 0)
				{
					fogScreenBack.destroy();
					fogScreenFront.destroy();
					self.destroy();
				}
			}
		}

		public void Fade()
		{
			isFade = true;
		}
	}
}
