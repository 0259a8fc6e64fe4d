/*
 * Hatch floor that cycles with no outside trigger: closed and solid, then shaking, then open.
 * Close turns the obstacle on and waits closeToShake. Shake starts the jitter and waits
 * shakeToOpen. Open plays the animation, drops the collision 20 ticks later, and waits openToClose
 * before closing again. The constructor starts the cycle by calling Close. Defaults are 60, 120
 * and 120.
 */
namespace Owlboy.GameMovements.Movements {
	using Microsoft.Xna.Framework;
	using Owlboy.ScreenManagement.Animators;

	public class TreacherousGround : SpriteAnimator {
		private readonly int shakeToOpen;
		private readonly int openToClose;
		private readonly int closeToShake;

		private int step;

		public TreacherousGround(Level level, TextureSprite self, Arguments args) : base(level, self) {
			this.shakeToOpen = args.GetMaybe<int>("shakeToOpen").OrElse(60);
			this.openToClose = args.GetMaybe<int>("openToClose").OrElse(120);
			this.closeToShake = args.GetMaybe<int>("closeToShake").OrElse(120);

			// Gives the sprite a unique ID when it has none.
			if (string.IsNullOrEmpty(self.spriteID)) {
				self.spriteID = GameInfo.UniqueSpriteId;
			}

			self.SetNewTexture(self.Width, self.Height,
				"levels\\dungeon3\\temphatch_102x34_strip10",
				"levels\\dungeon3\\temphatch_102x34_strip4"
			);
			self.CreateAnimations(level, 2, false);
			self.DefineAnimation(10, 0, 0, 0.06f, -1, "open");
			self.DefineAnimation(4, 0, 0, 0.06f, -1, "close");
			// The solid area starts 13 px below the top of the sprite.
			self.SetCollisionDefinition(0, 13, self.DestinationRect.Width, self.DestinationRect.Height);
			self.IsPlatform = true;
			self.ObstacleEnabled = true;
			self.ObstacleCollisionList = new[] { self.collisionDefinition };

			level.AddToObstacleList(self);

			Close();
		}

		public override void Update(Sprite parent) {
			base.Update(parent);

			// Alternates the parent's offsetY between 1 and -1 while step counts down, and resets
			// it to 0 on the last tick.
			if (step > 0) {
				--step;
				if (step == 0) {
					parent.offsetY = 0;
				} else if (step % 2 == 0) {
					parent.offsetY = 1;
				} else {
					parent.offsetY = -1;
				}
			}
		}

		private void Shake() {
			// With the default 60, the jitter lasts 40 updates, leaving a still pause before the
			// hatch opens.
			this.step = this.shakeToOpen * 2 / 3;
			this.Delay(this.shakeToOpen, this.Open);
		}

		private void Open() {
			this.self.Animator.PlayAnimation("open");
			this.Delay(20, () => this.self.ObstacleEnabled = false);
			this.Delay(this.openToClose, this.Close);
		}

		private void Close() {
			this.self.ObstacleEnabled = true;
			this.self.Animator.PlayAnimation("close");
			this.Delay(this.closeToShake, this.Shake);
		}
	}
}
