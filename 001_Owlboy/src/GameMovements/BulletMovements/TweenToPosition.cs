/*
 * Moves a sprite from where it stood at construction to a target point by stepping a 0–1 factor
 * each update through an easing function, EaseOutSine by default. It can optionally spin the
 * sprite one full turn on the way. When the factor reaches 1, it restores the saved angle, origin
 * and offset and removes itself from the sprite's animators.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.BulletMovements
{
	public class TweenToPosition : SpriteAnimator
	{
		public TweenToPosition(Level level, TextureSprite self, Vector2 endPos, float factorPerStep = 0.025f, bool doRotation = false, bool ignoreCollisions = false, TweenFunction tweenFunction = null) : base(level, self)
		{
			this.origPos = new Vector2(self.X, self.Y);
			this.pos = this.origPos;
			this.endPos = endPos;
			this.factorPerStep = factorPerStep;
			this.doRotation = doRotation;
			// Spinning needs a middle origin; the offset is set alongside it, and all three values
			// are restored at the end.
			if (doRotation)
			{
				this.origAngle = self.angle;
				this.origOrigin = self.origin;
				self.Offset = new Vector2(-self.origin.X, -32f);
				self.setOriginMiddle();
			}
			if (ignoreCollisions)
			{
				// Only affects a Gravity animator that is already attached.
				Gravity gravity = self.GetAnimator<Gravity>();
				if (gravity != null)
				{
					gravity.IgnoreCollisions = true;
				}
			}
			this.tweenFunction = tweenFunction;
			if (this.tweenFunction == null)
			{
				this.tweenFunction = Movements.Tween.EaseOutSine;
			}
		}

		public override void Update(Sprite parent)
		{
			// With the default step of 0.025, the tween takes about 40 updates.
			if (this.factor < 1f)
			{
				this.factor += this.factorPerStep;
				this.pos = Movements.Tween.ByFunction(this.origPos, this.endPos, this.factor, this.tweenFunction);
				this.self.SetPosition(this.pos);
				if (this.doRotation)
				{
					this.self.angle = this.origAngle + Utility.ToRadians(360) * this.factor;
				}
				if (this.factor >= 1f)
				{
					if (this.doRotation)
					{
						this.self.angle = this.origAngle;
						this.self.origin = this.origOrigin;
						this.self.Offset = new Vector2(0f, 0f);
					}
					this.self.SpriteAnimators.Remove(this);
				}
			}
			base.Update(parent);
		}

		private Vector2 pos;

		private Vector2 origPos;

		private Vector2 endPos;

		private float factor;

		private float factorPerStep;

		private bool doRotation;

		private Vector2 origOrigin;

		private float origAngle;

		private TweenFunction tweenFunction;
	}
}
