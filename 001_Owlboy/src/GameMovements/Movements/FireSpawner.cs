/*
 * Emits fire-breath particles from the position and angle set through its properties, one every
 * frequency frames, but only while active. Tick turns it on for a single update so a caller can
 * drive it step by step. Each particle carries a light registered with the darkness control, a
 * HeroHurter that deals 20 damage on contact, and a LightweightAnimator. HeroHurter hurts the hero
 * on every frame its sprite collides with the hero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.GameMovements.Movements {
    public class FireSpawner : SpriteAnimator {

        readonly int frequency;

        int spawnDelay;

        ParticleCreator fireCreator;
        DarknessControlMovement darknessControl;

        public FireSpawner(Level level, TextureSprite self, int frequency, DarknessControlMovement darknessControl) : base(level, self) {
            this.darknessControl = darknessControl;

            fireCreator = new ParticleCreator(level, "levels\\Dungeon2\\sprFireBreath_39x53_strip8", 39, 53);
            fireCreator.LoadTexture();
            fireCreator.Layer = self.Layer;

            // spawnDelay counts down from frequency. With a frequency of 0 or less the countdown
            // never starts and nothing spawns.
            this.frequency = this.spawnDelay = frequency;
        }

        public int X {get; set;}
        public int Y {get; set;}
        public float Angle {get; set;}

        public void Tick() {
            active = true;
            // Ordinary frame updates while inactive do nothing beyond the base update; only Tick
            // lets the countdown advance.
            Update(self);
            active = false;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            if (active == false) {
                return;
            }

            // Example: with frequency 4, a particle appears on every fourth active update.
            if(spawnDelay > 0){
                spawnDelay --;
                if(spawnDelay == 0){
                    CreateFireParticle();
                    spawnDelay = frequency;
                }
            }
        }

        void CreateFireParticle(){
            TextureSprite sprite = fireCreator.GetSprite();
            sprite.X = X;
            sprite.Y = Y;
            // Particles leave at 4 pixels per frame along Angle, which is given in radians.
            Vector2 mov = Geometry.ToVector(4f, Angle);
            ParticleMovement movement = new ParticleMovement(level, sprite, false, mov.X, mov.Y, Utility.Randomize(4f), 0.0f);
            sprite.AddAnimator(movement);

            TextureSprite lightSprite = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
            lightSprite.LoadTexture();
            lightSprite.setOriginMiddle();
            DestructibleLight lightMove = new DestructibleLight(level, lightSprite, darknessControl);
            lightMove.AddRadius(100.0f);
            sprite.AddAnimator(lightMove);
            // The light rides on the particle as an animator and is also handed to the darkness
            // control so it takes part in lighting.
            darknessControl.AddLightSource(lightMove);
            
            var hurt = new HeroHurter(level, sprite, 20);
            sprite.AddAnimator(hurt);

            var update = new LightweightAnimator(level, sprite, 9, 0.04f);
            sprite.AddAnimator(update);
        }
    }

    public class HeroHurter : SpriteAnimator {
        readonly TextureSprite hero;
        readonly int damage;
        public HeroHurter(Level level, TextureSprite self, int damage) : base(level, self){
            hero = level.hero;
            this.damage = damage;
        }
        public override void Update(Sprite parent) {
            base.Update(parent);

            if(self.CollidesWith(hero)){
                // No cooldown is kept here; the hurt call repeats on every frame of contact.
                level.heroMove.HurtPlayer(damage, false, false, true, 30);
            }
        }
    }
}
