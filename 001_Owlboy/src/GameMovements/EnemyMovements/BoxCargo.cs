/*
 * Supplies crates as the pickup sprite of a cargo pile, from a pool sized by the optional
 * cargoCapacity argument, 5 when absent.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public class BoxCargo : CargoPile {
        private readonly Pool<ReuseSprite> cargo;

        public BoxCargo(Level level, TextureSprite self, Arguments args) : base(level, self) {
            var maybeCapacity = args.GetMaybe<int>("cargoCapacity");
            var capacity = maybeCapacity.OrElse(5);
            cargo = new Pool<ReuseSprite>(capacity, CreateCargoBox);
        }

        public override Option<ReuseSprite> GetPickupSprite() {
            return cargo.PlaceParticle(self.X, self.Y, self.Layer);
        }

        private ReuseSprite CreateCargoBox(Pool<ReuseSprite> pool) {
            var box = new ReuseSprite(level, pool, "Levels\\DungeonPirate\\PropCrate2", 73, 67);
            // Puts the origin at the top centre of the crate, so the carry position set by
            // CargoGawk places the crate's top edge rather than its middle.
            box.origin = new Microsoft.Xna.Framework.Vector2(box.Width / 2f, 0);
            box.zOrder = self.zOrder - 1;
            self.Layer.sortList = true;
            return box;
        }
    }
}
