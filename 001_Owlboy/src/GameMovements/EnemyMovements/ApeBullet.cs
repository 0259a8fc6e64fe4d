/*
 * Drives a pooled projectile thrown by LogApe. Each frame it adds 0.16 of gravity to its velocity,
 * moves, and destroys itself once it falls below the camera or ApeCoverManager reports it inside a
 * cover's radius. Destruction hands it back to the Pool it came from, so Place must resync the
 * stored position before a reused bullet flies again.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements {
    public class ApeBullet : BaseEnemyMovement, IRecycler {
        private readonly Pool<ApeBullet> creator;
        private readonly ApeCoverManager manager;
        
        private Vector2 pos;
        private Vector2 velocity;
        
        public ApeBullet(Level level, TextureSprite self, Pool<ApeBullet> creator, ApeCoverManager manager) : base(level, self) {
            this.creator = creator;
            this.manager = manager;
            self.setOriginMiddle();
            // Keeps updating while off-screen so the below-camera check can still end it.
            self.UpdateOffscreen = true;
            pos = self.Pos;
            Velocity = Vector2.Zero;
        }

        public Vector2 Velocity {
            get => velocity;
            set => velocity = value;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            velocity.Y += 0.16f;
            pos += velocity;
            self.SetPosition(pos);

            if (self.DestinationRect.Top > level.cam.Bottom()) {
                self.destroy();
            }

            if (manager.CollidedWithCover(this)) {
                self.destroy();
            }
        }

        public override void OnDestroy(Sprite parent) {
            base.OnDestroy(parent);
            Requeue();
        }

        public void Requeue() {
            creator.Requeue(this);
        }

        public void Place() {
            pos = self.Pos;
        }
    }
}
