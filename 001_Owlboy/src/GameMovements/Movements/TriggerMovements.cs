/*
 * Trigger animators that compare the hero with their own sprite's defined rectangles and switch
 * another sprite's animator. The target is looked up by sprite ID and animator name from args
 * during LoadAdditionalContent, and a missing animator throws. DeactivatorMovement only ever turns
 * the target off. ActivatorMovement turns it off at load, then sets it on or off according to
 * which rectangle the hero touches.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	/// <summary>
	/// Automatically disables the specififed SpriteAnimator when entering the collision rectangle
	/// </summary>
	public class DeactivatorMovement : SpriteAnimator
	{
		SpriteAnimator monitoredMovement;
		string[] args;
		public DeactivatorMovement(Level level, TextureSprite self, string[] args)
				: base(level, self)
		{
			// Needs at least a sprite ID and an animator name, plus defined rectangles.
			if (args.Length < 2 || self.definedRectangles == null) {
				throw new ArgumentException("Define spriteId, movementName and at least one rect value in args(mapeditor)");
			}
			this.args = args;

		}

		public override void LoadAdditionalContent()
		{
			string monitoredSprite = args[0];
			string monitoredMovementName = args[1];
			monitoredMovement = level.storedSprites[monitoredSprite].GetAnimator(monitoredMovementName);
			if (monitoredMovement == null) {
				throw new ArgumentException("Could not find " + monitoredMovementName + " among " + monitoredSprite + "'s SpriteAnimators");
			}

			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if (active) {
				// The first rectangle the hero touches turns the target off. Leaving the rectangle
				// does not turn it back on.
				for (int i = 0; i < self.definedRectangles.Count; i++) {
					if (level.hero.CollidesWith(self.definedRectangles[i])) {
						monitoredMovement.active = false;
						break;
					}
				}
			}
			base.Update(parent);
		}
	}

	/// <summary>
	/// Automatically activates/deactivates the specififed SpriteAnimator when entering the collision rectangle. Can be made to have different behaviours per rectangle
	/// </summary>
	public class ActivatorMovement : SpriteAnimator
	{
		SpriteAnimator monitoredMovement;
		bool[] activationValues;
		string[] args;
		public ActivatorMovement(Level level, TextureSprite self, string[] args)
				: base(level, self)
		{
			// Needs a sprite ID, an animator name and at least one rectangle setting.
			if (args.Length < 3) {
				throw new ArgumentException("Define spriteId, movementName and at least one rect value in args(mapeditor)");
			}
			this.args = args;
		}

		public override void LoadAdditionalContent()
		{
			string monitoredSprite = args[0];
			string monitoredMovementName = args[1];
			monitoredMovement = level.storedSprites[monitoredSprite].GetAnimator(monitoredMovementName);
			if (monitoredMovement == null) {
				throw new ArgumentException("Could not find " + monitoredMovementName + " among " + monitoredSprite + "'s SpriteAnimators");
			}
			// The target starts inactive until the hero reaches a rectangle.
			monitoredMovement.active = false;

			activationValues = new bool[args.Length - 2];

			for (int i = 2; i < args.Length; i++) {
				// Each argument from index 2 onward belongs to the rectangle at index i - 2:
				// ending in ":1" means activate, anything else deactivates. For example, args
				// {"door","DoorMove","a:1","b:0"} turn the target on in rectangle 0 and off in
				// rectangle 1. There must be at least as many settings as rectangles.
				activationValues[i - 2] = args[i].EndsWith(":1");
			}

			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if (active) {
				Rectangle heroHitbox = level.hero.collisionRect;

				// Only the first rectangle the hero's hitbox overlaps is applied, so overlapping
				// rectangles resolve in list order.
				for (int i = 0; i < self.definedRectangles.Count; i++) {
					Rectangle thisRect = self.definedRectangles[i];
					if (heroHitbox.Intersects(thisRect)) {
						monitoredMovement.active = activationValues[i];
						break;
					}
				}
			}
			base.Update(parent);
		}
	}
}
