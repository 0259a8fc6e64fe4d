/*
 * Plays a countdown of explosions on a sprite. Each time the cooldown runs out it adds an
 * explosion at a random point in the collision box, restarts the sound, turns the sprite's shader
 * effect on for 5 frames and raises OnExplosion. The last one adds seven explosions, shakes the
 * camera, destroys the sprite, stops itself and raises OnDeath. Tick lets an owner run Update
 * directly.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
    public class BigExplodeSequence : SpriteAnimator
    {
        public delegate void DeathHandler();

        
        public event DeathHandler OnDeath;
        public event DeathHandler OnExplosion;

        public int NumberOfExplosions { get; set; }

        public int StepsPerExplosion { get; set; }

        int cooldown;

        int tintTimer;

        public BigExplodeSequence(Level level, TextureSprite self, int numberOfExplosions = 10) : base(level, self) {
            this.StepsPerExplosion = 25;
            this.cooldown = StepsPerExplosion;
            this.NumberOfExplosions = numberOfExplosions;
        }

        public override void Update(Sprite parent) {

            this.tintTimer--;

            // Counts the explosions left. With the default 10, nine single explosions come before
            // the final burst.
            if (NumberOfExplosions > 0) {
                cooldown--;
                if (cooldown <= 0) {
                    NumberOfExplosions--;
                    if (NumberOfExplosions == 0) {
                        this.level.cam.SetShakeAmount(3, 0.5f);
                        this.self.destroy();
                        active = false;
                        this.CreateExplosion(7);
                        this.PlayExplodeSound();
                        if (OnDeath != null)
                            OnDeath();
                    }
                    else {
                        // Gaps shrink by 5 with a floor of 10. From the start, the gaps between
                        // explosions are 25, 25, 20, 15, 10 and then stay at 10.
                        cooldown = StepsPerExplosion;
                        StepsPerExplosion -= 5;
                        if (cooldown < 10) {
                            cooldown = 10;
                        }
                        tintTimer = 5;
                        this.CreateExplosion();
                        this.PlayExplodeSound();
                        if (OnExplosion != null)
                            OnExplosion();
                    }
                }

            }

            // The effect is on for the 5 frames after each explosion. The timer keeps going below
            // zero, which just leaves the effect off.
            this.self.TexRenderer.SetUseEffect(tintTimer > 0);
        }

        void PlayExplodeSound() {
            // Stops any explosion sound still playing so the new one starts fresh.
            if (AudioManager.isSoundPlaying("explode"))
                AudioManager.stopSound("explode");
            AudioManager.PlaySound("bigExplodeSequence", "explode");
        }

        void CreateExplosion(int amount = 1) {
            for(int i = 0; i < amount; i++) {
                var rct = this.self.collisionRect;
                // A random offset based on the box size is added to the box corner.
                int x = rct.X + rct.Width.Randomize();
                int y = rct.Y + rct.Height.Randomize();
                this.level.effects.CreateExplosionEffect(x, y, self.Layer);
            }
        }

        public void Tick() {
            this.Update(self);
        }
    }
}
