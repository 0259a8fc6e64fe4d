/*
 * House explosion effect. The constructor prepares a fire emitter with its own wind manager and
 * keeps it and the house sprite inactive. Explode turns both on and spawns one burst of smoke,
 * fireball and wood debris sprites. Every burst sprite starts 10 pixels right and 30 up from the
 * house, updates offscreen, moves with a ParticleMovement and removes itself by fading or when its
 * animation ends. numSplosions numbers their spriteIDs.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    //House explosion fx for Bomboman cameo in Molten
    public class BombomanHouseExplosion : SpriteAnimator
    {
        private readonly FireParticleSource fireParticleSource;
        /// <summary>
        /// One counter is shared by all three sprite kinds, so the first Explode yields
        /// FlameParticle0 to 24, Fireball25 to 44 and Wood45 to 54.
        /// </summary>
        private int numSplosions = 0;
        public BombomanHouseExplosion(Level level, TextureSprite self ) : base(level, self)
        {
            WindManager windManager = new WindManager(level, self);
            fireParticleSource = CreateFireSource(windManager);
            self.AddAnimators(windManager, fireParticleSource);
            // Registers the texture that the smoke particles use.
            _spriteHandler.AddCustomTexture("Levels\\Level2\\molt-fire");
            // Stays inactive, along with the fire emitter, until Explode runs.
            self.Active = false;
            fireParticleSource.self.Active = false;
        }
        public void Explode()
        {
            self.Active = true;
            fireParticleSource.self.Active = true;

            // Smoke comes first, then fireballs, then debris; this order fixes which id numbers
            // each kind receives.
            for (int i = 0; i < 25; i++)
                CreateSmokeParticle();

            for (int i = 0; i < 20; i++)
                CreateFireball();

            for (int i = 0; i < 10; i++)
                CreateWoodDebris();
        }

        private void CreateWoodDebris()
        {
            TextureSprite debris = new TextureSprite(_spriteHandler, "Levels\\DungeonVellie\\sprRottenTreeParts_15x16_strip3", 15, 16);
            debris.X = self.X + 10;
            debris.Y = self.Y - 30;
            // Picks one of the three 15-pixel frames in the strip at random.
            debris.SetSourceRect(Utility.Randomize(3) * debris.Width, 0, 15, 16);
            debris.LoadTexture();
            debris.spriteID = "Wood" + numSplosions++;

            debris.setOriginMiddle();
            debris.angle = Geometry.Rad(Utility.Randomize(360));

            debris.Alpha = 1;
            debris.UpdateOffscreen = true;
            debris.zOrder = 5000;

            // Add animators
            FadeOutAndDestroy fade = new FadeOutAndDestroy(level.sprites, 0.02f, debris) { delaySteps = 50 };
            // Debris stays fully visible for 50 steps before fading at 0.02 per step.
            debris.AddAnimator(fade);

            // gravity is 0, so falling is left to the grav component; hspeed lies roughly between
            // -1 and 2, and vspeed is negative, starting below -2.
            var particle = new ParticleMovement(level, debris, true, 0, 0, 0f, 0.12f)
            { 
                gravity = 0, 
                bounceFromGround = true,
                hspeed = -Utility.Randomize(3f) + 2, 
                vspeed = -Utility.Randomize(3) - 2, 
                rotateSpeed = 0.02f 
            };
            // The grav force starts at the initial vertical speed, with a pull of 0.12.
            particle.grav.force = particle.vspeed;
            particle.grav.PullDelay = 0.12f;
            particle.grav.MaxPull = 0.12f;
            particle.grav.active = true;

            debris.AddAnimator(particle);

            debris.AddToLayer(level);
        }

        private void CreateSmokeParticle()
        {
            TextureSprite smoke = new TextureSprite(_spriteHandler, "Levels\\Level2\\molt-fire", 55, 55);
            smoke.X = self.X + 10;
            smoke.Y = self.Y - 30;
            smoke.LoadTexture();
            smoke.spriteID = "FlameParticle" + numSplosions++;

            smoke.setOriginMiddle();

            smoke.Alpha = 1;
            smoke.UpdateOffscreen = true;

            TextureSpriteAnimator flameAnimator = new TextureSpriteAnimator(level.sprites, 1);
            // 9 frames at a random speed between 0.1 and 0.2, starting on a random early frame.
            flameAnimator.setAnimationDetails(0, 9, 0, 0, 0.2f - Utility.Randomize(0.1f), -1, "", 0, null);
            flameAnimator.CurrentFrame = Utility.Randomize(4);
            flameAnimator.active = true;
            // The smoke is destroyed either when this animation ends or when the fade, delayed by
            // 60 steps, finishes.
            DestroyAfterAnimation destroyFlame = new DestroyAfterAnimation(level.sprites, flameAnimator);
            smoke.AddAnimator(destroyFlame);

            FadeOutAndDestroy fade = new FadeOutAndDestroy(level.sprites, 0.1f + Utility.Randomize(0.1f), smoke){ delaySteps = 60 };
            smoke.AddAnimator(fade);

            var particle = new ParticleMovement(level, smoke, false, 0, 0, 0f, 0.12f)
            {
                gravity = 0.06f,
                hspeed = -Utility.Randomize(3.5f) + 3, 
                vspeed = -Utility.Randomize(2f) - 2, 
                rotateSpeed = 0.02f 
            };
            smoke.AddAnimator(particle);

            // Added after the destroy watcher that refers to it.
            smoke.AddAnimator(flameAnimator);
            smoke.AddToLayer(level);
        }

        private FireParticleSource CreateFireSource(WindManager windManager)
        {
            TextureSprite fireOriginObject = new TextureSprite(_spriteHandler);
            // The emitter is invisible and sits 80 pixels left of and 60 pixels above the house.
            fireOriginObject.SetPosition(self.X - 80, self.Y - 60);
            fireOriginObject.Visible = false;
            fireOriginObject.UpdateOffscreen = true;
            
            // Points the emitter at 200 degrees with zero force.
            FireParticleSource particleSource = new FireParticleSource(level, fireOriginObject)
            {
                WindManager = windManager,
                Force = 0,
                Radius = 10,
                Angle = (float)Rad.FromDeg(200),
            };

            return particleSource;
        }

        private void CreateFireball()
        {
            TextureSprite flame = new TextureSprite(_spriteHandler, "Levels\\Dungeon2\\sprGuardianFireball_26x28_strip5", 26, 28);
            flame.X = self.X + 10;
            flame.Y = self.Y - 30;
            flame.LoadTexture();
            flame.spriteID = "Fireball" + numSplosions++;

            flame.setOriginMiddle();

            flame.Alpha = 1;
            flame.UpdateOffscreen = true;
            flame.zOrder = 5000;

            // Fireballs start fading at once, at 0.02 to 0.04 per step.
            FadeOutAndDestroy fade = new FadeOutAndDestroy(level.sprites, 0.02f + Utility.Randomize(0.02f), flame);
            flame.AddAnimator(fade);

            // hspeed is 3 minus up to 3.5, so it lies between -0.5 and 3, mostly to the right.
            var particle = new ParticleMovement(level, flame, false, 0, 0, 0f, 0.12f)
            {
                gravity = 0.06f, 
                hspeed = -Utility.Randomize(3.5f) + 3, 
                vspeed = -Utility.Randomize(2f) - 2,
                rotateSpeed = 0.02f 
            };
            flame.AddAnimator(particle);

            flame.AddToLayer(level);
        }
    }
}
