/*
 * Eases a sprite along EaseOutSine from its position to a target, with StepTowards capping the
 * factor at 1 so the sprite ends on the target. It stays attached afterwards, so Reset can start a
 * new tween from wherever the sprite now is, and IsFinished reports when the factor reaches 1.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.BulletMovements
{
	public class TweenToPositionEaseOut : SpriteAnimator
	{
		public bool IsFinished
		{
			get
			{
				return this.factor >= 1f;
			}
		}

		public TweenToPositionEaseOut(Level level, TextureSprite self, Vector2 endPos, float factorPerStep = 0.025f) : base(level, self)
		{
			this.origPos = new Vector2(self.X, self.Y);
			this.pos = this.origPos;
			this.endPos = endPos;
			this.factorPerStep = factorPerStep;
		}

		public override void Update(Sprite parent)
		{
			// Clearing active pauses the tween without losing progress.
			if (this.active && this.factor < 1f)
			{
				this.factor = Utility.StepTowards(this.factor, this.factorPerStep, 1f);
				this.pos = Movements.Tween.ByFunction(this.origPos, this.endPos, this.factor, Movements.Tween.EaseOutSine);
				this.self.SetPosition(this.pos);
			}
			base.Update(parent);
		}

		public void Reset(Vector2 endPos, float factorPerStep = 0.025f)
		{
			this.origPos = new Vector2(this.self.X, this.self.Y);
			this.pos = this.origPos;
			this.endPos = endPos;
			this.factorPerStep = factorPerStep;
			this.factor = 0f;
		}

		private Vector2 pos;

		private Vector2 origPos;

		private Vector2 endPos;

		private float factor;

		private float factorPerStep;
	}
}
