/*
 * Shows a single-frame marker at the highest zOrder, holds it for 30 updates after Reset, then
 * fades it by 0.05 per update and destroys it 20 updates later.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class SurpriseEffect : SpriteAnimator, IResettable
	{
		private int fadeDelay;

		public SurpriseEffect(Level level, TextureSprite self) : base(level, self)
		{
			self.CreateAnimations(level, 1, true, null);
			self.DefineAnimation(5, 0, 0, 0.1f, -1, "", null);
			self.setOriginMiddle();
			self.zOrder = 2147483647;
		}

		public override void Update(Sprite parent)
		{
			// Until Reset is called, fadeDelay is 0, so fading starts on the first update.
			this.fadeDelay--;
			if (this.fadeDelay <= 0)
			{
				this.self.Alpha -= 0.05f;
				if (this.self.Alpha <= 0f)
				{
					this.self.UpdateOffscreen = false;
					this.self.destroy();
				}
			}
			base.Update(parent);
		}

		public void Reset()
		{
			this.fadeDelay = 30;
			this.self.UpdateOffscreen = true;
			this.self.Alpha = 1f;
		}
	}
}
