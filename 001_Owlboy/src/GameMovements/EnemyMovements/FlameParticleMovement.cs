/*
 * Animates one flame particle tied to a bullet. While fully opaque it plays its animation and
 * slightly slows the bullet; after the animation ends it fades, shrinks and slows the bullet
 * harder until it destroys itself.
 */
namespace Owlboy.GameMovements.EnemyMovements {
    using Owlboy.GameMovements.BulletMovements;
    using Owlboy.ScreenManagement.Animators;

    public class FlameParticleMovement : SpriteAnimator {
        readonly TextureSpriteAnimator anims;
        readonly BulletMovement bullet;

        int zOrder;

        public FlameParticleMovement(SpriteHandler sprites, TextureSpriteAnimator anims, BulletMovement bullet) : base(sprites) {
            this.anims = anims;
            this.bullet = bullet;
        }

        public float BulletLifeSpan { get; set; }

        public override void Update(Sprite parent) {
            base.Update(parent);

            if (!this.active) {
                return;
            }

            // Each frame lowers the z-order by one (0, -1, -2, ...), changing how the particle
            // sorts as it ages.
            parent.zOrder = this.zOrder--;

            // Alpha stays exactly 1 until the animation ends; the first 0.1 step then moves the
            // particle into the fade branch for good.
            if (parent.Alpha == 1f) {
                parent.Visible = true;

                if (this.anims.AnimationFinished) {
                    parent.Alpha -= .1f;
                }

                this.bullet.Speed -= .04f * (float)this._spriteHandler.RandomGenerator.NextDouble();

                return;
            }

            // Each fade frame removes 0.1 alpha and 4 pixels of width and height, so from 0.9 it
            // takes about nine more frames to reach zero and be destroyed.
            parent.Alpha -= .1f;
            parent.AddDestinationRectWidth(-4);
            parent.AddDestinationRectHeight(-4);

            this.bullet.Speed -= .6f * (float)this._spriteHandler.RandomGenerator.NextDouble();

            if (parent.Alpha <= 0f) {
                parent.destroy();
            }
        }
    }
}
