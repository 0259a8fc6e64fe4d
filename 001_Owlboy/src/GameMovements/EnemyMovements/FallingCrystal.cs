/*
 * Drives a falling crystal that counts as an enemy. It sets up its looping animation, a light of
 * radius 35 and a centred 20×20 hitbox, then falls with a vertical speed that StepTowards adjusts
 * each tick. A bullet hit or reaching y 1180 ends it the same way: DestroyEffect plays a crack
 * sound, makes an explosion and sprays ten shard particles, and then the sprite is destroyed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FallingCrystal : BaseEnemyMovement
    {
        private Vector2 pos;
        private float ySpeed;

        public FallingCrystal(Level level, TextureSprite self) : base(level, self)
        {
            // A unique suffix keeps the ids of several crystals from colliding.
            self.spriteID = "fallingCrystal" + GameInfo.UniqueSpriteId;
            pos = self.Pos;
            self.setOriginMiddle();
            // The hitbox runs from −10 to +10 around the middle origin set just above.
            self.collisionDefinition = new Rectangle(-10, -10, 20, 20);
            LightweightAnimator anm = new LightweightAnimator(level, self, 8, 0.12f, false, true);
            self.AddAnimator(anm);
            DestructibleLight light = DestructibleLight.CreateDefault(level, 35);
            light.SetRadius(35);
            self.AddAnimator(light);
            // Registering in the enemy list lets bullets reach bulletDamage.
            level.AddToEnemyList(self);
        }

        /// <summary>
        /// Any hit destroys the crystal, whatever the damage. The effect runs first, while
        /// collisionRect still describes the live sprite.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            DestroyEffect();
            self.destroy();
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            ySpeed = Utility.StepTowards(ySpeed, 0.1f, 4f);
            // pos is kept as a Vector2 so fractional speed builds up across ticks before it is
            // written to the sprite.
            pos.Y += ySpeed;
            self.SetPosition(pos);

            // The crystal breaks on reaching the fixed height of 1180.
            if (self.Y >= 1180)
            {
                DestroyEffect();
                self.destroy();
            }
        }

        void DestroyEffect()
        {
            AudioManager.PlaySoundPitched("FallingCrystalDestroyEffect", "sndCrack", 0.4f + Utility.Randomize(0.1f), -6f);
            level.effects.CreateExplosionEffect(self.collisionRect.Center.X, self.collisionRect.Center.Y, this.level.spriteLayer);

            // Create crystal particles
            for (int i = 0; i < 10; i++)
            {
                string name = "levels\\dungeon2\\_lava\\sprCrystalParticle1_15x23";
                int w = 15;
                int h = 23;
                // Types 1 and 2 pick the smaller shard sprites; any other roll keeps the 15×23
                // default set above.
                int type = 1 + Utility.Randomize(2);

                switch (type)
                {
                    case 1:
                        name = "levels\\dungeon2\\_lava\\sprCrystalParticle2_13x21";
                        w = 13;
                        h = 21;
                        break;
                    case 2:
                        name = "levels\\dungeon2\\_lava\\sprCrystalParticle3_15x15";
                        w = 15;
                        h = 15;
                        break;

                }

                TextureSprite crystal = TextureSprite.CreateSprite(
                    level,
                    name,
                    w,
                    h,
                    self.collisionRect.Center.X,
                    self.collisionRect.Center.Y + 10,
                    level.spriteLayer,
                    true
                    );
                ParticleMovement movement = new ParticleMovement(level.sprites, crystal);
                // Each shard gets a speed of 5 plus up to 2, aimed 300 degrees minus up to 60, and
                // then gravity 0.16 and friction 0.05 on both axes.
                Vector2 dir = Geometry.ToVector(
                    5 + Utility.Randomize(2),
                    Geometry.Rad(300 - Utility.Randomize(60))
                    );
                movement.hspeed = dir.X;
                movement.vspeed = dir.Y;
                movement.gravity = 0.16f;
                movement.frictionX = 0.05f;
                movement.frictionY = 0.05f;
                // The spin rate is spread around zero, from 10 down toward −10.
                movement.rotateSpeed = 10 - Utility.Randomize(20);
                crystal.AddAnimator(movement);
                crystal.AddAnimator(new FadeOutAndDestroy(level, crystal, 0.05f, 30, false));
            }
        }
    }
}
