/*
 * Drives a heavy flying enemy that speeds toward the hero, bounces off solid tiles and is knocked
 * back when shot. Update runs the same steps each frame: end knockback when its timer runs out,
 * update the white flash, reflect velocity off walls, then add the acceleration from GetAccel, cap
 * the speed at 10 and move. The CurrentState setter is the one place that loads per-state values.
 * Entering Knockbacked starts a 60-update timer and weakens the chase; entering Chasing starts a
 * 6-update white flash and restores full chase force. bulletDamage sets Knockbacked, throws metal
 * debris and launches the enemy along the bullet's angle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyToughGuy : BaseEnemyMovement
    {
        private enum State
        {
            Chasing, Knockbacked
        }
        

        private Vector2 pos;

        private Vector2 velocity;
        private float chaseForce;

        private int flashDelay;
        private int knockbackDelay;
        
        private State m_state;

        /// <summary>
        /// Every assignment reruns the setup below, even when the state is unchanged, so a second
        /// hit during knockback restarts the 60-update timer.
        /// </summary>
        private State CurrentState
        {
            get => m_state;
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case State.Chasing:
                    {
                        flashDelay = 6;
                        chaseForce = 0.3f;
                        break;
                    }
                    case State.Knockbacked:
                    {
                        knockbackDelay = 60;
                        chaseForce = 0.05f;
                        break;
                    }
                }
            }
        }
        
        public EnemyToughGuy(Level level, TextureSprite self) : base(level, self)
        {
            pos = self.Pos;
            
            // Solid white shader, switched on only while flashDelay is positive (see
            // CheckFlashing).
            self.Shader = new FullColorShader(_spriteHandler,"solidColor",Color.White);
            self.Shader.LoadEffect();

            // A 60x60 box centred on the sprite's position, matching the origin that
            // setOriginMiddle puts at the sprite's middle.
            self.SetCollisionDefinition(-30,-30, 60,60);
            self.setOriginMiddle();
            // It starts knocked back: for 60 updates it sinks with a weak chase, then it starts
            // chasing.
            CurrentState = State.Knockbacked;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            CheckRecoverFromKnockback();
            CheckFlashing();
            CheckWallCollision();
            var accel = GetAccel();
            velocity += accel;
            // Caps the speed at 10 and keeps the direction, by rebuilding the vector from its
            // angle.
            if (velocity.Length() > 10)
            {
                velocity = Geometry.ToVector(10, Geometry.GetAngle(velocity));
            }
            pos += velocity;
            self.SetPosition(pos);
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage,
            bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage,isProjectile , newBullet);
            CurrentState = State.Knockbacked;
            CreateDebris(3);
            AudioManager.PlaySound("EnemyToughGuyKnockbacked", "sndExplosionSmall2");
            // Velocity is replaced outright, so knockback always starts at the speed cap of 10 in
            // the bullet's direction; GetAccel then pulls the enemy back toward the hero.
            velocity = Geometry.ToVector(10, bullet.Angle);
        }

        private void CheckWallCollision()
        {
            var collider = self.collisionRect;
            var left = collider.Left;
            var right = collider.Right;
            var top = collider.Top;
            var bottom = collider.Bottom;
            var middleX = left + collider.Width / 2;
            var middleY = top + collider.Height / 2;
            var cam = level.cam;
            // -1 means no wall was hit; any other value is the dust angle in degrees. A vertical
            // hit overwrites a horizontal one in the same update.
            var angle = -1;
            
            // Only the side facing the direction of travel is probed, at its midpoint; with zero X
            // speed the left side is probed.
            if (velocity.X > 0)
            {
	            if (level.col.IsObstacleTile(right, middleY))
	            {
                    velocity = FlipVectorHorizontal(velocity);
                    angle = -90;
	            }
            }
            else
            {
                if (level.col.IsObstacleTile(left, middleY))
                {
                    velocity = FlipVectorHorizontal(velocity);
                    angle = 90;
                }
            }
            
            if (velocity.Y > 0)
            {
                if (level.col.IsObstacleTile(middleX, bottom))
                {
                    velocity = FlipVectorVertical(velocity);
                    angle = 0;
                }
            }
            else
            {
                if (level.col.IsObstacleTile(middleX, top))
                {
                    velocity = FlipVectorVertical(velocity);
                    angle = 180;
                }
            }

            // Shake, dust and sound play once per update, however many sides were hit.
            if (angle != -1)
            {
                cam.SetWildShake(4, 0.2f, 3);
                CreateDust(angle);
                AudioManager.PlaySound("EnemyToughGuyCollideWithWall", "sndBoulderLand");
            }
        }

        /// <summary>
        /// Reflects angle θ to π − θ at the same length. With angles measured from the X axis this
        /// negates X and keeps Y, e.g. (3, 4) becomes (-3, 4).
        /// </summary>
        private Vector2 FlipVectorHorizontal(Vector2 input)
        {
            var angle = Geometry.GetAngle(input);
            var newAngle = MathHelper.Pi - angle;
            input = Geometry.ToVector(input.Length(), newAngle);
            return input;
        }
        /// <summary>
        /// Reflects θ to 2π − θ at the same length, negating Y and keeping X, e.g. (3, 4) becomes
        /// (3, -4).
        /// </summary>
        private Vector2 FlipVectorVertical(Vector2 input)
        {
            var angle = Geometry.GetAngle(input);
            var newAngle = MathHelper.Pi + MathHelper.Pi - angle;
            input = Geometry.ToVector(input.Length(), newAngle);
            return input;
        }

        /// <summary>
        /// Switches to Chasing once, on the update the timer reaches 0; at 0 the timer stays idle.
        /// </summary>
        private void CheckRecoverFromKnockback()
        {
            if (knockbackDelay > 0)
            {
                knockbackDelay--;
                if (knockbackDelay == 0)
                {
                    CurrentState = State.Chasing;
                }
            }
        }
        private void CheckFlashing()
        {
            if (flashDelay > 0)
            {
                flashDelay--;
            }
            // Runs every update, so the shader turns off on the same update flashDelay reaches 0.
            self.TexRenderer.SetUseEffect(flashDelay > 0);
        }

        private Vector2 GetAccel()
        {
            var hero = level.hero;

            var myAngle = Geometry.PointDirection(self.Pos, hero.Pos);

            var chase = Geometry.ToVector(chaseForce, myAngle);
            if (CurrentState == State.Knockbacked)
            {
                // While knocked back it also sinks 0.16 per update on top of the weak 0.05 pull
                // toward the hero.
                chase += new Vector2(0, 0.16f);
            }
            return chase;
        }

        private void CreateDebris(int number)
        {
            for (var i = 0; i < number; i++)
            {
                // Picks one of the numbered metal debris textures.
                var rand = Utility.Randomize(4) + 1;
                TextureSprite spr = TextureSprite.CreateSprite(level, $@"Destructables\Debris\Metal\{rand}", 13,17,self.X,self.Y, self.Layer);
                spr.SetCollisionDefinition(-4,-4, 8,8);
                spr.AddAnimator(new FadeOutAndDestroy(level, spr, 0.02f,60));
                // Launch speed is 3 plus Utility.Randomize(2.0f), in a direction drawn from a full
                // turn.
                var accel = Geometry.ToVector(3 + Utility.Randomize(2.0f), Utility.Randomize(MathHelper.Pi * 2.0f));
                var particle = new ParticleMovement(level, spr, true, accel.X,accel.Y,Utility.Randomize(0.5f), 0.12f);
                particle.bounceFromGround = true;
                particle.grav.active = true;
                // Gravity is on with a pull of 0.16, seeded with the particle's vertical speed,
                // and bounces on ground.
                particle.grav.PullDelay = particle.grav.MaxPull = 0.16f;
                particle.grav.force = particle.vspeed;
                particle.grav.FloatingPointPrecision = true;
                particle.grav.Bounce = true;
                particle.grav.RecalculateDetectors(spr);
                particle.rotateSpeed = -10 + Utility.Randomize(20.0f);
                particle.frictionX = 0.02f;
                spr.AddAnimator(particle);
            }
        }

        private void CreateDust(float angle)
        {
            var dust = level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
            // CreateLandingDust can return null, and then no dust is angled.
            if (dust != null)
            {
	            // The dust angle arrives in degrees from CheckWallCollision.
	            dust.angle = Geometry.Rad(angle);	            
            }
        }
    }
}
