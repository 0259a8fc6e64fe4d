/*
 * An iced block that shows the texture region at source X 200 and breaks exactly like the base
 * class.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.NPCMovements {
	public class IcedSteambomb : IcedEnemy {
		public IcedSteambomb(Level level, TextureSprite self) : base(level, self) {
			self.SetSourceRectX(200);
		}

		protected override void Break() {
			base.Break();
		}
	}
}
