/*
 * Shows two text lines that fade in, stay for a while and then fade out. The lines sit at the
 * pane's X, at heights that depend on whether a title-screen bubble is showing. SetAnnoyingBubble
 * must be called before ShowMessage or Update, because positioning reads the bubble's show flag.
 */
using Owlboy.Screens;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;

using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.MenuMovements
{
	internal class MessagePane : MenuSpriteAnimator
	{
		private readonly BitmapFontLabel line1;
		private readonly BitmapFontLabel line2;

		private TitleScreenBubble annoying;

		private float alpha;
		private float targetAlpha;
		private int hideDelay;

		public MessagePane(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			TextureSprite line1Sprite = new TextureSprite (screen.Sprites, "sprite");
			TextureSprite line2Sprite = new TextureSprite (screen.Sprites, "sprite");

			line1 = new BitmapFontLabel (screen, line1Sprite, (Arguments)"bitmapfont:PaddedFloatFont");
			line2 = new BitmapFontLabel (screen, line2Sprite, (Arguments)"bitmapfont:PaddedFloatFont");
		}

		public void SetAnnoyingBubble(TitleScreenBubble annoying)
		{
			this.annoying = annoying;
		}

		public void ShowMessage(string one, string two)
		{
			line1.Text = one;
			line2.Text = two;

			if (line1.Text != null) { line1.self.Visible = true; }
			if (line2.Text != null) { line2.self.Visible = true; }

			// The lines stay fully shown for 280 updates before the fade-out starts.
			hideDelay = 280;
			SetPosition ();
		}

		public override void Update(Sprite parent)
		{
			if (hideDelay > 0)
			{
				hideDelay--;
			}

			targetAlpha = hideDelay > 0 ? 1 : 0;
			// Fading in moves 0.08 per update, which takes about 13 updates. Fading out moves
			// 0.02, which takes 50 updates.
			float step = (targetAlpha > alpha) ? 0.08f : 0.02f;
			alpha = Utility.StepTowards (alpha, step, targetAlpha);

			if (line1.mBitmapFont.HasValue) { line1.mBitmapFont.Value.Alpha = alpha; }
			if (line2.mBitmapFont.HasValue) { line2.mBitmapFont.Value.Alpha = alpha; }

			SetPosition ();

			// The lines are hidden only after the fade-out has fully finished.
			if (hideDelay <= 0 && alpha <= 0f)
			{
				line1.self.Visible = false;
				line2.self.Visible = false;
			}
		}

		private void SetPosition()
		{
			line1.self.X = self.X;
			line2.self.X = self.X;

			// The two lines are always 20 apart and sit 30 higher while the bubble is showing.
			if (annoying.show)
			{
				line1.self.Y = 284;
				line2.self.Y = 304;
			}
			else
			{
				line1.self.Y = 314;
				line2.self.Y = 334;
			}
		}
	}
}
