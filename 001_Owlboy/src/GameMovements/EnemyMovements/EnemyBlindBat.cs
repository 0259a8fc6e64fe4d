/*
 * Flies a blind bat enemy that steers toward the last point it has seen and sends out rings of
 * expanding sonar waves to find the hero. EnemyBlindBat.Update speeds the bat up horizontally
 * toward that point and applies a vertical pull. Every 120 updates it calls CreateSonar to spawn a
 * ring of twelve waves. Each wave carries a BatSonar animator that grows the wave and resizes its
 * collision box. When a wave touches the hero, the animator destroys the wave and calls
 * SetSeenPosition on its bat, so the bat's target changes only when a wave hits.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyBlindBat : BaseEnemyMovement
    {
        private float gravPull;
        private float gravity;
        private float xSpeed;
        
        /// <summary>
        /// Float position written to the sprite each update, so speeds with fractions build up
        /// across frames.
        /// </summary>
        private Vector2 pos;

        private Point seen;

        private int sonarCooldown;
        
        public EnemyBlindBat(Level level, TextureSprite self) : base(level, self)
        {
            gravPull = 0.16f;
            pos = self.Pos;
            seen = self.Position;
            // The first target is 50 units left of the spawn point, so the bat drifts left until a
            // wave finds the hero.
            seen.X -= 50;
            sonarCooldown = 120;
            enemyDamage = 20;
            self.CreateAnimations(level, 1);
            self.DefineAnimation(6,-1,0, 0.12f);

            // The box is centred horizontally on the sprite's X and reaches upward from its Y by
            // the sprite's height.
            self.SetCollisionDefinition(-self.Width / 2,-self.Height, self.Width, self.Height);
        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }

            float dir;
            if (self.X < seen.X)
            {
                dir = 0.2f;
            }
            else
            {
                dir = -0.2f;
            }

            // While the target is above, vertical speed is reset to -4 every update, so after the
            // 0.16 pull the bat rises 3.84 per update. Otherwise the pull keeps adding up to the
            // cap of 7.
            if (seen.Y < self.Y)
            {
                gravity = -4;
            }
            
            if (sonarCooldown > 0)
            {
                sonarCooldown--;
                if (sonarCooldown == 0)
                {
                    // Twelve waves 30 degrees apart. The start is offset at random, so the gaps in
                    // the ring shift between bursts.
                    var offset = Utility.Randomize(30);
                    for (var i = offset; i < 360 + offset; i+= 30)
                    {
                        CreateSonar(i);
                    }

                    sonarCooldown = 2 * 60;
                }
            }
            
            
            // Horizontal speed moves 0.2 per update toward the target and is clamped to ±4, so
            // turning from full speed one way to full speed the other takes 40 updates.
            xSpeed += dir;
            xSpeed = Utility.Clamp(xSpeed, -4 , 4);
            self.IsFlipped = xSpeed > 0;
            gravity += gravPull;
            if (gravity > 7)
            {
                gravity = 7;
            }
            pos.X += xSpeed;
            pos.Y += gravity;
            self.SetPosition(pos);
        }

        public void SetSeenPosition(Point position)
        {
            seen = position;
        }

        private void CreateSonar(float angle)
        {
            // Angles arrive in degrees from the loop in Update.
            angle = Geometry.Rad(angle);
	            var spr = TextureSprite.CreateSprite(level,@"Enemies\SpiteBat\sonar_89x115",89,115, self.X, self.Y, self.Layer);
	            spr.spriteID = "Sonar" + GameInfo.UniqueSpriteId;
                spr.SetScale(0.1f);
	            spr.angle = angle;
	            
	            // Velocity of length 6 along the wave's angle, handed to ParticleMovement.
	            var accel = Geometry.ToVector(6, angle);
	            
	            var particle = new ParticleMovement(level, spr, false, accel.X, accel.Y);

	            var detector = new BatSonar(level, spr, this);
	            spr.AddAnimator(detector);
	            spr.AddAnimator(particle);
        }
    }

    public class BatSonar : SpriteAnimator
    {
        private ISonarCollisionDetector detector;
        private EnemyBlindBat bat;
        private bool fadingOut;
        
        public BatSonar(Level level, TextureSprite self, EnemyBlindBat bat) : base(level, self)
        {
            this.bat = bat;
            self.SetCollisionDefinition(-16,-16,32,32);
            // The origin sits at the middle of the left edge, so the wave rotates about its spawn
            // point and grows away from the bat.
            self.origin = new Vector2(0, self.Height / 2.0f);
            detector = new SonarCollisionDetector();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var hero = level.hero;

            var scale = self.GetScale();
            self.SetScale(scale + 0.02f);
            // The scale tested is the one read before the increase. Starting from 0.1, it passes
            // 1.8 after about 85 updates, and fadingOut stops the fade animator from being added
            // twice.
            if (scale > 1.8f && !fadingOut)
            {
                fadingOut = true;
                self.AddAnimator(new FadeOutAndDestroy(level,self, 0.02f));
            }

            // Keeps the collision box equal to the grown drawn size, so the detector's box test
            // grows with the wave.
            ResizeCollisions();
            
            if(detector.Collided(self, hero))
            {
                self.destroy();
                // The hero's centre becomes the bat's new target.
                bat.SetSeenPosition(hero.Center);
            }
        }

        private void ResizeCollisions()
        {
            var world = self.DestinationRect;
            self.SetCollisionDefinition(-world.Width / 2, -world.Height /2, world.Width, world.Height);
        }
    }
}
