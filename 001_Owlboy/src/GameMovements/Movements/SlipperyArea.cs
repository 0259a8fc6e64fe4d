/*
 * Gives the hero sliding momentum while standing inside the sprite's first defined rectangle. Each
 * update, momentum first decays 0.02 toward zero unless the bottom detector meets a right slope
 * (moving left) or a left slope (moving right), at either the previous or the current position.
 * Then, if the hero is grounded inside, held movement pushes momentum 0.1 toward run speed and
 * momentum replaces the hero's speed. Outside, momentum just mirrors the hero's speed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	class SlipperyArea : SpriteAnimator {
		/// <summary>
		/// The inside hitbox, where the ground is slippery.
		/// </summary>
		private readonly Rectangle insideRect;
		/// <summary>
		/// The momentum.
		/// </summary>
		private float momentum;
		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="self"></param>
		public SlipperyArea(Level level, TextureSprite self)
			: base(level, self) {
			insideRect = self.definedRectangles[0];
		}
		/// <summary>
		/// Do the activation.
		/// </summary>
		/// <param name="parent"></param>
		public override void Update(Sprite parent) {
			base.Update(parent);
			TextureSprite hero = level.hero;
			PlatformMovement heroMove = level.heroMove;
			Gravity grav = heroMove.PlayerGravity;
			float heroSpeed = heroMove.horizontalSpeed;
			Rectangle bt = heroMove.PlayerGravity.detectorBottom;
			if (momentum < 0) {
				bool prevRightSlope = Collisions.RightSlope(hero.EarliestX + bt.Right, hero.EarliestY + bt.Bottom, grav);
				bool curRightSlope = Collisions.RightSlope(hero.X + bt.Right, hero.Y + bt.Bottom, grav);
				if (!curRightSlope && !prevRightSlope) {
					momentum = Utility.StepTowards(momentum, 0.02f, 0);
				}
			} else if (momentum > 0) {
				bool prevLeftSlope = Collisions.LeftSlope(hero.EarliestX + bt.Left, hero.EarliestY + bt.Bottom, grav);
				bool curLeftSlope = Collisions.LeftSlope(hero.X + bt.Left, hero.Y + bt.Bottom, grav);
				if (!curLeftSlope && !prevLeftSlope) {
					momentum = Utility.StepTowards(momentum, 0.02f, 0);
				}
			}
			if (hero.CollidesWith(insideRect) && grav.CheckBottom()) {
				if (heroSpeed != 0) {
					float dir = 0;
					if (heroSpeed > 0) {
						dir = heroMove.maxRunningSpeed;
					} else if (heroSpeed < 0) {
						dir = -heroMove.maxRunningSpeed;
					}
					// With maxRunningSpeed 3 and momentum 0, ten updates of running right reach
					// 1.0. Once heroSpeed stays 0, the 0.02 decay needs 50 updates to stop.
					momentum = Utility.StepTowards(momentum, 0.1f, dir);
				}
				heroMove.CustomSpeed = momentum;
				heroMove.floatingPrecisionMovement = true;
			} else {
				// Copying the speed makes stepping onto the area start from the hero's current
				// speed rather than zero. It also overwrites any decay applied above.
				momentum = heroMove.horizontalSpeed;
				heroMove.floatingPrecisionMovement = false;
				heroMove.CustomSpeed = Option<float>.None;
			}
		}
	}
}
