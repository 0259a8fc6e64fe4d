/*
 * Freezes a statue sprite's LightweightAnimator on its first frame at load. A sprite without that
 * animator is left as it is.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements {
	public class OwlStatueNoAnim : SpriteAnimator {
		public OwlStatueNoAnim(Level level, TextureSprite self) : base(level, self) { }

		public override void LoadAdditionalContent() {
			Option<LightweightAnimator> maybeAnimator = self.TryGetAnimator<LightweightAnimator>();
			if (maybeAnimator.HasValue) {
				LightweightAnimator animator = maybeAnimator.Value;

				animator.active = false;
				animator.CurrentFrame = 0;
			}
			base.LoadAdditionalContent();
		}
	}
}
