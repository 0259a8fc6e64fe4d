/*
 * Fits the Bonacci animations into CrateCarrier. Flying and landing play "fly" and standing plays
 * "idle". The upward push fires once, on the update when frame 3 is entered.
 */
namespace Owlboy.GameMovements.Movements {
	using Owlboy.ScreenManagement.Animators;

	public class BonacciCarryingStuff : CrateCarrier {
		private readonly TextureSpriteAnimator anims;

		public BonacciCarryingStuff(Level level, TextureSprite self) : base(level, self) {
			this.anims = AnimationCreator.CreateAnimationsForBonacci(level, self);
		}

		protected override void FlapWings() {
			self.Animator.PlayAnimation("fly");
		}

		protected override bool EnteredFlapFrame() {
			return this.anims.CurrentFrame == 3 && this.anims.LastFrame != 3;
		}

		protected override void RestoreAnimation() {
			this.anims.PlayAnimation("idle");
		}
	}
}
