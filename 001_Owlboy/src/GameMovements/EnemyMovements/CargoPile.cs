/*
 * Base for cargo stores. It reads the hover point from the first defined rectangle and the pickup
 * point from the second, so the sprite needs at least two rectangles. It adds itself to the NPC
 * list so that a CargoGawk can find it by id.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public abstract class CargoPile : SpriteAnimator, ICargoStore {
        protected readonly Point hoverPoint;
        protected readonly Point pickupPoint;

        public CargoPile(Level level, TextureSprite self) : base(level, self) {
            hoverPoint = self.definedRectangles[0].ToPoint();
            pickupPoint = self.definedRectangles[1].ToPoint();
            level.AddToNpcList(self);
        }

        public Point GetHoverPoint() => hoverPoint;
        public Point GetPickupPoint() => pickupPoint;

        public virtual Point GetCarryOffset() => new Point(0, -20);

        public abstract Option<ReuseSprite> GetPickupSprite();
    }
}
