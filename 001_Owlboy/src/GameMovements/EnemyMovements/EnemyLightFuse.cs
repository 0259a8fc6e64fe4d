/*
 * Keeps an enemy sprite bobbing on a vertical sine wave and, once any bullet hits it, also runs
 * its scripted path from the level arguments. The script's vertical movement is folded into the
 * bob's base height so both motions combine.
 */
namespace Owlboy.GameMovements.EnemyMovements {
    using Owlboy.GameMovements.BulletMovements;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement.Animators;
    using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

    public class EnemyLightFuse : BaseEnemyMovement {
        readonly ScriptedMovement script;
        readonly VerticalSinWaveMovement bob;
        readonly TextureSpriteAnimator anims;

        bool lit;

        public EnemyLightFuse(Level level, TextureSprite self, string[] args) : base(level, self) {
            this.script = new ScriptedMovement(level, self, args);
            this.bob = new VerticalSinWaveMovement(level.sprites, self);
            this.anims = new TextureSpriteAnimator(level, self, 5);
        }

        public override void Update(Sprite parent) {
            if (!this.active) {
                return;
            }

            // The scripted step's change in Y is added to bob.OriginalY, so the bob continues
            // around the new height; for example, Y going from 100 to 97 gives diff -3.
            if (this.lit) {
                int before = this.self.Y;
                this.script.Tick();
                int after = this.self.Y;
                int diff = (before - after) * -1;
                this.bob.OriginalY += diff;
            }

            this.bob.Tick();
        }

        /// <summary>
        /// Any hit only lights the fuse; no damage is taken.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            if (!this.lit) {
                this.lit = true;
            }
        }
    }
}
