/*
 * An iced block that shows the texture region at source X 100 and breaks exactly like the base
 * class.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.NPCMovements {
	public class IcedTorque : IcedEnemy {
		
		public IcedTorque(Level level, TextureSprite self) : base(level, self) {
			self.SetSourceRectX(100);
		}

		protected override void Break() {
			base.Break();
		}
	}
}
