using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	/// <summary>
	/// Wall faded by grates when they pop off; until then Update computes alpha from the darkness
	/// control.
	/// </summary>
	public class GrateWall : SpriteAnimator {
		public bool fade;

		/// <summary>
		/// The dakrness control.
		/// </summary>
		private DarknessControlMovement darknessControl;
		public GrateWall(Level level, TextureSprite self)
			: base(level, self) {
		}
		public override void LoadAdditionalContent() {
			// Requires an npc named DarknessControl in the level, or loading throws.
			darknessControl = level.npcList["DarknessControl"].GetAnimator<DarknessControlMovement>();
			base.LoadAdditionalContent();
		}
		public override void Update(Sprite parent) {
			if (fade) {
				// Once a grate pops off, the wall fades away for good.
				self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, 0);
			} else if (darknessControl.IsInsideDarkness) {
				// Inside darkness the wall shows the inverse of the darkness alpha.
				self.Alpha = 1 - darknessControl.self.Alpha;
			} else {
				self.Alpha = 1;
			}
			base.Update(parent);
		}
	}
}
