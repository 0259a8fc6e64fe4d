/*
 * Shakes a bush sprite when the hero enters or leaves it, and while inside when certain hero
 * animations start. At load, each bush registers with the "TrappedGuy" NPC, if there is one, so
 * that NPC can shake all its bushes together.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements {
	public class ShakeBush : SpriteAnimator {
		private ShakerMovement shakeMove;
		/// <summary>
		/// Tracks the hero being inside so that only the change between inside and outside plays an
		/// entry or exit shake.
		/// </summary>
		private bool isPlayerInside;
		private Pool<ReuseSprite> leafParticles;

		public ShakeBush(Level level, TextureSprite self) : base(level, self) {
			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);
		}

		public override void LoadAdditionalContent() {
			if (level.npcList.ContainsKey("TrappedGuy")) {
				FirstAdventian fa = level.npcList["TrappedGuy"].MustGetAnimator<FirstAdventian>();
				fa.AddBush(this);
			}
			
			base.LoadAdditionalContent();
		}

		public void Shake() {
			AudioManager.PlayRandomSound("bushes", "bushes");
			shakeMove.SetShake(3, 3);
		}

		public void Shake(float amount) {
			AudioManager.PlayRandomSound("ShakeBushShake", 3, "bushes", "bushes");
			shakeMove.SetShake(amount, amount);
		}

		public override void Update(Sprite parent) {
			if (isPlayerInside) {
				if (!level.hero.CollidesWith(self.RealDestRect)) {
					isPlayerInside = false;
					Shake(2);
				}

				// Hero animations 80 and 81 shake the bush during their first three frames. The
				// Shaking check stops a new shake from restarting one still running.
				if ((level.heroMove.animator.CurrentAnimation == 80 || level.heroMove.animator.CurrentAnimation == 81) && level.heroMove.animator.CurrentFrame < 3 && !shakeMove.Shaking) {
					Shake(3);
				}
			} else {
				if (level.hero.CollidesWith(self.RealDestRect)) {
					isPlayerInside = true;
					Shake(2);
				}
			}

			base.Update(parent);
		}
	}
}
