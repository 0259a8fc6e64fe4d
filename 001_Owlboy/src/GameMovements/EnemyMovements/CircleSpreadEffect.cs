/*
 * Grows a centred, grey-tinted sprite from scale 0 to 2.5 with a sine ease-out as radiusFactor
 * climbs toward 1, then fades it once past halfway and destroys it at zero alpha.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class CircleSpreadEffect : ShaderShockwave
	{
		private float radiusFactor;

		private float alphaPerStep = 0.025f;

		public CircleSpreadEffect(Level level, TextureSprite self) : base(level, self)
		{
			self.SetScale(0f);
			self.setOriginMiddle();
			self.Tint = new Color(200, 200, 200);
			self.UpdateOffscreen = true;
			this.alphaPerStep = 0.1f;
		}

		public void SetAlphaPerStep(float a)
		{
			this.alphaPerStep = a;
		}

		public override void Update(Sprite parent)
		{
			this.radiusFactor = Utility.StepTowards(this.radiusFactor, 0.1f, 1f);
			if (this.radiusFactor > 0.5f)
			{
				// The constructor sets the fade to 0.1 per update, so a full-alpha sprite is gone
				// 10 updates after fading starts; SetAlphaPerStep changes the rate.
				this.self.Alpha -= this.alphaPerStep;
				if (this.self.Alpha <= 0f)
				{
					this.self.destroy();
				}
			}
			float scaleFactor = Tween.ByFunction(0f, 2.5f, this.radiusFactor, Tween.EaseOutSine);
			this.self.SetScale(scaleFactor);
		}
	}
}
