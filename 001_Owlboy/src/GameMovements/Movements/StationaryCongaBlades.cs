/*
 * Conga blades that never move: positioning does nothing, and without an Update override all
 * blades stay where they were made.
 */
namespace Owlboy.GameMovements.Movements {
	using Movements;

	public class StationaryCongaBlades : UnscriptedCongaBlade {
		public StationaryCongaBlades(Level level, TextureSprite self, Arguments args) : base(level, self, args) {}

		protected override int CalculateTotalDistance() {return 1;}
		protected override void PositionBladesAlongScript(int betweenEach) {}
	}
}
