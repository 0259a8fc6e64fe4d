/*
 * ParticleMagnetItem lets a particle fly freely for a random delay of at least 15 frames, then
 * turns off the particle's movement and gravity. It then eases itself from that stopping point to
 * the hero's center with an ease-in sine, over roughly 40 frames in 0.025 steps. On arrival it
 * snaps to the hero, plays the given pickup sound at a randomized pitch, spawns a small effect and
 * destroys itself.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
	namespace GameMovements
	{
		namespace EnemyMovements
		{
			public class ParticleMagnetItem : SpriteAnimator
			{
				public ParticleMagnetItem(Level level, TextureSprite self, Movements.ParticleMovement particleMove, string pickupSound)
				: base(level, self)
				{
					this.particleMove = particleMove;
					magnetDelay       = 15 + GamedevUtility.Utility.Randomize(15);
					magnetFactor      = 1.0f;
					this.pickupSound  = pickupSound;
				}

				public override void Update(Sprite parent)
				{
					if(magnetDelay > 0)
					{
						magnetDelay--;
						if(magnetDelay <= 0)
						{
							particleMove.grav.active = false;
							particleMove.active = false;
							magnetFactor = 0;
							magnetPos = self.Pos;
						}
					}
					// magnetFactor starts at 1, so no easing happens before the delay expires. The
					// hero's center is re-read each frame, so the item follows a moving hero.
					if(magnetFactor < 1)
					{
						magnetFactor += 0.025f;
						Microsoft.Xna.Framework.Vector2 distPos = Tween.ByFunction(magnetPos, level.hero.CenterPos, magnetFactor, Tween.EaseInSine);
						self.SetPosition(distPos);
						
						if(magnetFactor >= 1)
						{
							self.SetPosition(level.hero.CenterPos);
							PickUp();
						}
					}
					base.Update(parent);
				}

				private void PickUp()
				{
					AudioManager.PlaySoundPitched("ParticleMagnetItemPickUp", pickupSound, 0.3f + GamedevUtility.Utility.Randomize(0.2f), -5, true);
					level.effects.CreateSmallItemParticleEffect(self.X, self.Y);
					self.destroy();
				}

			  private Movements.ParticleMovement particleMove;
			  private int  magnetDelay;
			  private float magnetFactor;
			  private Microsoft.Xna.Framework.Vector2 magnetPos;
			  private string pickupSound;
			}
		}
	}
}
