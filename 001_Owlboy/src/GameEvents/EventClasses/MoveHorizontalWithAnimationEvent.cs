/*
 * Walks a sprite horizontally toward an evaluated X at a fixed step per update. The sprite faces
 * the direction of travel and is forced into the given animation on every moving frame. currentX
 * tracks the position as a float so fractional speeds add up, and target.X receives its truncated
 * value. When wait is false, onFinish fires in createEvent but the movement keeps running. When
 * wait is true, onFinish fires on arrival. On arrival, the first animation controller found
 * restores its animation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class MoveHorizontalWithAnimationEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		string spriteName;

		Sprite target;

		PositionExpression targetX;

		int newX, animationNum;

		float speed, currentX;

		bool waitUntilFinish, moveRight;

		IAnimationController anims;

		public MoveHorizontalWithAnimationEvent (EventQueue thisQueue, string spriteName, PositionExpression targetX, int animation, float speed, bool wait) : base (thisQueue)
		{
			this.spriteName = spriteName;
			this.targetX = targetX;
			this.speed = speed;
			animationNum = animation;
			waitUntilFinish = wait;
		}

		public override void createEvent ()
		{
			base.createEvent ();

			target = thisQueue.GetSprite (spriteName);
			currentX = target.X;
			newX = EvaluatePosition (targetX);
			// The direction is fixed once. If the start equals the target, the left branch sees
			// currentX > newX as false and finishes on the first update.
			moveRight = target.X < newX;
			if (moveRight) {
				target.flipped = SpriteEffects.None;
			} else {
				target.flipped = SpriteEffects.FlipHorizontally;
			}
			anims = null;
			// Only the first IAnimationController among the animators is kept.
			foreach (SpriteAnimator sa in target.SpriteAnimators) {
				if (anims == null) {
					anims = sa as IAnimationController;
				}
			}
			if (!waitUntilFinish) {
				onFinish.Invoke (this, new EventFinishedArgs ());
			}
		}

		public override void update (GameTime gameTime)
		{
			base.update (gameTime);
			Sprite target = thisQueue.GetSprite (spriteName);
			// For a flying hero, gravity is zeroed every frame so the scripted move is not pulled
			// down.
			if (spriteName == "hero" && level.heroMove.IsFlying) {
				level.heroMove.gravity.MaxPull = 0f;
				level.heroMove.gravity.PullDelay = 0f;
				level.heroMove.gravity.force = 0f;
			}
			if (moveRight) {
				if (currentX < newX) {
					// The step is not clamped. For start 0, target 10 and speed 3, the position
					// goes 3, 6, 9, 12; the next update sees 12 ≥ 10 and finishes, leaving X at
					// 12.
					currentX += speed;

					foreach (SpriteAnimator thisSA in target.SpriteAnimators) {
						TextureSpriteAnimator thisTSA = thisSA as TextureSpriteAnimator;
						if (thisTSA != null) {
							thisTSA.setAnimation (animationNum, false, 0);
						}
					}
				} else {
					if (anims != null) {
						anims.RestoreAnimation ();
					}
					destroy ();
					if (waitUntilFinish) {
						onFinish.Invoke (this, new EventFinishedArgs ());
					}
				}
			} else {
				if (currentX > newX) {
					currentX -= speed;
					foreach (SpriteAnimator thisSA in target.SpriteAnimators) {
						TextureSpriteAnimator thisTSA = thisSA as TextureSpriteAnimator;
						if (thisTSA != null) {
							thisTSA.setAnimation (animationNum, false, 0);
						}
					}
				} else {
					if (anims != null) {
						anims.RestoreAnimation ();
					}
					destroy ();
					if (waitUntilFinish) {
						onFinish.Invoke (this, new EventFinishedArgs ());
					}
				}
			}
			// This runs after arrival too, so the last position is written even on the finishing
			// frame.
			target.X = (int)currentX;
			// Once the event is marked for deletion, its sprite and controller references are
			// released.
			if (ShouldDelete) {
				target = null;
				anims = null;
			}
		}
	}
}
