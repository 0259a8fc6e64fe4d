/*
 * Slides its sprite from where it was placed to the fixed point (459, 608) with a slowing
 * ease-out, then fades the screen to white.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
	using Owlboy.GameMovements.Movements;
	using Owlboy.ScreenManagement;
	using Owlboy.ScreenManagement.Animators;

	using GamedevUtility;

	using Microsoft.Xna.Framework;

	public class MolstromSplitAdvent : SpriteAnimator
	{
		float moveFactor;

		Vector2 startPos;
		Vector2 targetPos;

		public MolstromSplitAdvent(Level level, TextureSprite self)
			: base(level, self)
		{
			self.CreateAnimations(level, 3, true);
			self.DefineAnimation(7, 0, 0, 0.12f, 1, "part1");
			self.DefineAnimation(6, 0, 0, 0.12f, 2, "part2");
			self.DefineAnimation(3, -1, 00, 0.12f, -1, "part3Loop");
			self.setOriginBottom();

			this.startPos = self.Pos;
			this.targetPos = new Vector2(459, 608);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			// The step shrinks as moveFactor grows: 0.04 at the start and about 0.0205 halfway, so
			// the approach slows down.
			float speed = Tween.ByFunction(0.04f, 0.001f, moveFactor, Tween.LinearTween);
			moveFactor += speed;
			var pos = Tween.ByFunction(startPos, targetPos, moveFactor, Tween.EaseOutSine);
			self.SetPosition(pos);

			// Once the sprite arrives, ScreenFade steps toward 255 by 2 a frame over a white back
			// buffer, which takes about 128 frames from zero.
			if(moveFactor >= 1)
			{
				moveFactor = 1;
				level.MainGameFrame.BackBufferColor = Color.White;
				level.MainGameFrame.ScreenFade = Utility.StepTowards(level.MainGameFrame.ScreenFade, 2, 255);
			}
		}
	}
}
