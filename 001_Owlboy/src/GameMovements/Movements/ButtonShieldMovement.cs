/*
 * Enemy movement for a shield that reflects ordinary bullets but gets knocked away by the hero's
 * spin-attack bullet or a heroRoll hit. Launch sets frame 1, drops health to 0, turns off obstacle
 * and bullet collision, and starts a ParticleMovement that throws the sprite up and away from the
 * hitter. From frame 1 on, Update fades the sprite and destroys it when its alpha reaches zero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Movement for reflective Button Shields
    /// </summary>
    public class ButtonShieldMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Added inactive in the constructor; Launch turns it on to move the sprite.
        /// </summary>
        ParticleMovement particleMovement;

        int fadeDelay;

        public ButtonShieldMovement(Level level, TextureSprite self)
            : base(level, self)
        {
            self.CreateAnimations(level, 1, false);
            // Two still frames: 0 before launch and 1 after, which Update uses to begin fading.
            self.DefineAnimation(2, 0, 0, 0f, -1);

            particleMovement = new ParticleMovement(level, self);
            particleMovement.active = false;
            self.AddAnimator(particleMovement);

            //Set Collision
            self.SetCollisionDefinition(-32, 6, 64, 32);

            health = 1;
            knockBackAmount = .5f;

            reflectShader = new ReflectShader(_spriteHandler, self, 0.07f, 0.1f);

            fadeDelay = 0;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
			if (bullet.bulletType == BulletType.HeroSpinAttack)
			{
				Launch(bullet.self);
	
				AudioManager.PlaySound("ShieldBreak", "shieldBreak1");

				level.cam.SetShakeAmount(2f, .5f);

				level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
				for (int i = 0; i < 5; i++)
				{
					Vector2 pos = Utility.RandomPos(self.RealDestRect);

					level.effects.CreateSmallExplosion(pos, self.Layer);
				}
			}
			else
			{
	            // Any other bullet bounces off: collision becomes Reflect, the shield shakes, and
	            // reflectDelay is set from the shader's tick count.
	            bulletCollision = BulletCollisionType.Reflect;
	            SetShakeAmount(0f, 2f, true);
                reflectDelay = reflectShader.Ticks.Value;
			}

            // The base handler runs in both cases, after bulletCollision has been set.
            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // A heroRoll hit launches the shield and returns true without calling the base damage
            // handling.
            if (action == "heroRoll")
            {
                Launch(level.hero);
                return true;
            }
            else
            {
                return base.HurtEnemy(damage, action, otherMovement);
            }
        }

        void Launch(TextureSprite other)
        {
            health = 0;
            bulletCollision = BulletCollisionType.Nothing;
            self.Animator.CurrentFrame = 1;
            self.ObstacleEnabled = false;

            particleMovement.active = true;
            particleMovement.gravity = .12f;
            particleMovement.frictionX = .12f;

            particleMovement.vspeed = -(3 + Utility.Randomize(3));

            // Horizontal speed is positive when the hitter is to the left and negative when it is
            // not, so the shield flies away from it.
            if (other.X < self.X)
            {
                particleMovement.hspeed = 4 + Utility.Randomize(2);
            }
            else
            {
                particleMovement.hspeed = -(4 + Utility.Randomize(2));
            }
        }

        public override void Update(Sprite parent)
        {
            UpdateFlashEffect();

            if (active)
            {
                // fadeDelay starts at 0, so fading begins on the first frame on frame 1. At 0.02
                // alpha per frame, a fully opaque shield is gone in about 50 frames.
                if (self.Animator.CurrentFrame == 1)
                {
                    fadeDelay--;

                    if (fadeDelay < 0)
                    {
                        self.Alpha -= .02f;

                        if (self.Alpha <= 0)
                        {
                            self.destroy();
                        }
                    }
                }
            }

            base.Update(parent);
        }
    }
}
