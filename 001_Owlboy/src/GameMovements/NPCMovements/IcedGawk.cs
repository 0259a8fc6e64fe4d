/*
 * An iced block whose break first spawns an 81x70 gawk sprite at its position, driven by
 * FreedIcedGawk, and then runs the base break.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
	public class IcedGawk : IcedEnemy {
		public IcedGawk(Level level, TextureSprite self) : base(level, self) {
			
		}

		protected override void Break() {
			const string spr = "Enemies\\Gawk\\sprGawkSheet_81x70";
			var gawk = TextureSprite.CreateSprite(level, spr, 81, 70, self.X, self.Y, level.spriteLayer);
			gawk.AddAnimator(new FreedIcedGawk(level, gawk));
			base.Break();
		}
	}
}
