/*
 * Animators that set one sprite property from a progress ratio. The abstract base keeps the easing
 * curve, and AlphaAnimation and AngleAnimation pass their fixed start and target values, with that
 * ratio and curve, to Tween.ByFunction and write the result straight onto the sprite. Nothing here
 * advances the ratio, so the caller must supply it on every UpdateAt call.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public abstract class Animation : SpriteAnimator
	{
		protected readonly TweenFunction tween;

		/// <summary>
		/// Sets the property for the given progress. Each call recomputes from the stored
		/// endpoints, so calls may come in any order.
		/// </summary>
		public abstract void UpdateAt(float ratio);

		protected Animation(Level level, TextureSprite self, TweenFunction tween) : base(level, self)
		{
			this.tween = tween;
		}
	}


	public class AlphaAnimation : Animation
	{
		private readonly float startAlpha;
		private readonly float targetAlpha;


		public AlphaAnimation(Level level, TextureSprite self, TweenFunction tween, float startAlpha, float targetAlpha)
			: base(level, self, tween)
		{
			this.startAlpha = startAlpha;
			this.targetAlpha = targetAlpha;
		}

		public override void UpdateAt(float ratio)
		{
			self.Alpha = Tween.ByFunction(startAlpha, targetAlpha, ratio, tween);
		}
	}


	public class AngleAnimation : Animation
	{
		private readonly Rad startAngle;
		private readonly Rad targetAngle;


		public AngleAnimation(Level level, TextureSprite self, TweenFunction tween, Rad startAngle, Rad targetAngle)
			: base(level, self, tween)
		{
			this.startAngle = startAngle;
			this.targetAngle = targetAngle;
		}

		public override void UpdateAt(float ratio)
		{
			// The eased result is cast to float before it is stored in the sprite's angle field.
			self.angle = (float)Tween.ByFunction(startAngle, targetAngle, ratio, tween);
		}
	}


	public class AnimationStep : SpriteAnimator
	{
		private List<Animation> animations;
		private Option<AnimationStep> nextStep;
		private int animProperty;


		public AnimationStep(Level level, TextureSprite self) : base(level, self) { }
	}
}
