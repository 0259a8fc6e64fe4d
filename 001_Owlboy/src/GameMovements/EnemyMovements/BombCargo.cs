/*
 * Supplies bombs as the pickup sprite of a cargo pile, from a pool sized by the optional
 * cargoCapacity argument, 5 when absent. Each bomb is centred on its origin and drawn one zOrder
 * below the pile, and the layer is flagged for re-sorting so the new order takes effect.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public class BombCargo : CargoPile {
        private readonly Pool<ReuseSprite> cargo;

        public BombCargo(Level level, TextureSprite self, Arguments arg) : base(level, self) {
            var maybeCapacity = arg.GetMaybe<int>("cargoCapacity");
            var capacity = maybeCapacity.OrElse(5);

            cargo = new Pool<ReuseSprite>(capacity, CreateBomb);
        }

        public override Option<ReuseSprite> GetPickupSprite() {
            return cargo.PlaceParticle(self.X, self.Y, self.Layer);
        }

        private ReuseSprite CreateBomb(Pool<ReuseSprite> pool) {
            var bomb = new ReuseSprite(level, pool, "Levels\\Hazards\\sprPirateSmallBomb_43x55", 43, 55);
            bomb.setOriginMiddle();
            bomb.zOrder = self.zOrder - 1;
            self.Layer.sortList = true;
            return bomb;
        }
    }
}
