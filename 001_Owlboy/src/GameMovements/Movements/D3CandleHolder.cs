/*
 * Makes a candle holder that bullets pass through but a spin attack shatters. The constructor
 * gives it a collision box and an id, then adds it to the level's enemy list so melee hits reach
 * HurtEnemy. Bullet hits change nothing here. A "heroSpin" hit plays two sounds and throws seven
 * debris pieces away from the attacker, with gravity, bouncing and a fade-out. It then destroys
 * the holder and returns true. Any other action returns false and leaves it standing.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.Movements
{
    public class D3CandleHolder : SpriteAnimator,IShootable
    {
        public D3CandleHolder(Level level, TextureSprite self) : base(level, self)
        {
            self.SetCollisionDefinition(16, 0, 32, 100);
            self.spriteID = "candleHolder" + GameInfo.UniqueSpriteId;
            level.AddToEnemyList(this.self);
        }

        /// <summary>
        /// Bullets have no effect: the collision type is Nothing, aim ignores the holder and
        /// bulletDamage does nothing.
        /// </summary>
        public BulletCollisionType bulletCollision => BulletCollisionType.Nothing;

        public bool IgnoreAim => true;

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            
        }

        public bool HurtEnemy(int damage,string action, SpriteAnimator otherMovement)
        {
            // Only the spin breaks the holder; every other action falls through to return false.
            if (action == "heroSpin")
            {

                AudioManager.PlaySoundPitched("candleBreak", "chainCount1", 0.5f, 0f, true);
                AudioManager.PlaySoundPitched("candleBreak2", "step2Echo", 0.5f, 0f, true);
                
                // Each pass cuts one piece from the debris strip at source x i * 32, so piece 3
                // starts at 96. Pieces 5 and 6 switch to x 64 further down.
                for (int i = 0; i < 7; i++)
                {
                    TextureSprite debris = TextureSprite.CreateSprite(
                        level, 
                        "Levels\\Dungeon3\\candleDebris_32x26_strip5", 
                        32, 26, self.X, self.Y, 
                        level.spriteLayer, true);
                    debris.setOriginMiddle();
                    debris.SetSourceRectX(i * 32);
                    debris.SetCollisionDefinition(-8, 0, 16, 16);
                    debris.IsFlipped = otherMovement.self.IsFlipped;

                    // The launch angle mirrors with the attacker's facing: 315 degrees normally
                    // and 225 when flipped. Both lie 45 degrees off the horizontal, on opposite
                    // sides.
                    int deg = 315;
                    if (otherMovement.self.IsFlipped)
                    {
                        deg = 225;
                    }
                    float rad = Geometry.Rad(deg);

                    // Speed is 3 plus a random extra from Utility.Randomize(1f), so pieces scatter
                    // instead of moving together.
                    Vector2 vel = Geometry.ToVector(3f + Utility.Randomize(1f), rad);
                    ParticleMovement particle = new ParticleMovement(this.level, debris, true, vel.X, vel.Y, 0, 0);
                    particle.bounceFromGround = true;
                    particle.grav.active = true;
                    particle.grav.PullDelay = particle.grav.MaxPull = 0.2f;
                    // The gravity force starts from the launch's vertical component.
                    particle.grav.force = vel.Y;
                    particle.grav.DisableShadow = false;
                    particle.rotateOnBounce= false;
                    debris.AddAnimator(particle);
                    // A second animator fades the piece and removes it, so debris does not pile
                    // up.
                    debris.AddAnimator(new FadeOutAndDestroy(level, debris, 0.05f, 60, false));

                    // These positions replace the shared creation point, so each piece starts at
                    // its own part of the holder; piece 0 goes to (X + 32, Y + 85).
                    if (i == 0)
                    {
                        debris.SetPosition(self.X + 32, self.Y + 85);
                    }

                    if (i == 1)
                    {
                        debris.SetPosition(self.X + 32, self.Y + 76);
                    }
                    if (i == 2)
                    {
                        debris.SetPosition(self.X + 32, self.Y + 64);
                    }
                    if (i == 3)
                    {
                        debris.SetPosition(self.X + 32, self.Y + 29);
                    }

                    if (i == 4)
                    {
                        debris.SetPosition(self.X + 20, self.Y + 16);
                    }
                    if (i == 5)
                    {
                        debris.SetSourceRectX(64);
                        debris.SetPosition(self.X + 32, self.Y + 50);
                        // Randomize(100) < 50 flips roughly half of these reused pieces, so the
                        // two copies do not look identical.
                        debris.IsFlipped = Utility.Randomize(100) < 50;
                    }
                    if (i == 6)
                    {
                        debris.SetSourceRectX(64);
                        debris.SetPosition(self.X + 32, self.Y + 56);
                        debris.IsFlipped = Utility.Randomize(100) <50;
                    }
                }

                // The holder goes away only after all seven pieces exist, because each piece was
                // placed from self.X and self.Y.
                self.destroy();
                return true;
            }
            return false;
        }
    }
}
