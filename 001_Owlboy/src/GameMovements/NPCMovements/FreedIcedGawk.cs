/*
 * Flies off a gawk freed from ice. The gawk starts drifting right and up at (4, -1) while its
 * turnaround animation plays, and slows to a stop over a 90-update recover phase. It then switches
 * to flying: it flaps every 45 updates with an upward burst, sinks back toward 1.5 between flaps
 * and moves toward speed 2 in the direction it faces.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.NPCMovements {
	public class FreedIcedGawk : BaseEnemyMovement {
		private enum GawkState {
			Recover,
			Wait,
			Fly
		}
		
		private GawkState state;
		private Vector2 pos;
		private Vector2 velocity;
		private int actionDelay;
		private int flapDelay;

		public FreedIcedGawk(Level level, TextureSprite self) : base(level, self) {
			self.CreateAnimations(level, 4, true);
			self.DefineAnimation(6, 0, 0, 0.12f, -1, "fly");
			self.DefineAnimation(2, -1, 0, 0.12f, -1, "upsideDown");
			self.DefineAnimation(10, 0, 0, 0.12f, -1, "turnAround");
			self.DefineAnimation(1, -1, 0, 0.12f, -1, "");

			velocity = new Vector2(4, -1);
			pos = self.Pos;
			self.setOriginMiddle();
			
			state = GawkState.Recover;
			actionDelay = 90;
			self.Animator.setAnimation("turnAround", true, 5);
			self.IsFlipped = true;
		}

		public override void Update(Sprite parent) {
			switch (state) {
				case GawkState.Recover:
					velocity.X = Utility.StepTowards(velocity.X, 0.1f, 0);
					velocity.Y = Utility.StepTowards(velocity.Y, 0.025f, 0);
					actionDelay--;
					if (actionDelay <= 0) {
						state = GawkState.Fly;
						// A flap delay of 1 makes the first flap fire on the next update.
						flapDelay = 1;
					}
					break;
				
				case GawkState.Fly:
					velocity.Y = Utility.StepTowards(velocity.Y, 0.15f, 1.5f);
					if (self.IsFlipped) {
						// The constructor flips the sprite, so it flies left toward -2.
						velocity.X = Utility.StepTowards(velocity.X, 0.05f, -2f);
					}
					else {
						velocity.X = Utility.StepTowards(velocity.X, 0.05f, 2f);
					}
					break;
			}
			
			if (flapDelay > 0) {
				flapDelay--;
				if (flapDelay <= 0) {
					flapDelay = 45;
					velocity.Y = -4f;
					self.Animator.setAnimation(0, true, 0);
				}
			}

			// By definition order, animation 2 is turnAround; when it finishes, the fly animation
			// takes over.
			if (self.Animator.AnimationFinished && self.Animator.CurrentAnimation == 2) {
				self.Animator.setAnimation(0);
			}

			pos += velocity;
			self.SetPosition(pos);

			base.Update(parent);
		}
	}
}
