/*
 * A pooled ice chunk that falls with bounciness 0.5 and carries a fade-out animator. On its first
 * bounce it throws two ice shards and destroys itself, so it never bounces twice.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class SmashableIceParticle : ParticleMovement
	{
		readonly Pool<ReuseSprite> shardPool;

		public SmashableIceParticle(Level level, TextureSprite self)
		: base(level, self, true, 0f, 0f, 0f, 0.12f)
		{
			self.setOriginMiddle();
			var initialBounciness = 0.5f;

			grav.PullDelay = grav.MaxPull = 0.2f; 
			hBounciness    = initialBounciness;
			vBounciness    = initialBounciness;
			grav.Bounciness     = initialBounciness;
			grav.active = true;
			bounceFromGround = true;
			PlaySound = false;
			collisionDetection = true;
			rotateOnBounce = false;

			var fadeOut      = new FadeOutAndDestroy(level, self, 0.05f, 120, false);
			self.AddAnimators(fadeOut);
			self.CreateAnimations(level, 3, false, null);
			self.DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
			self.DefineAnimation(3, -1, 0, 0.12f, -1, "", null);
			self.DefineAnimation(7, -1, 0, 0.12f, -1, "", null);
			self.Animator.setAnimation(1, true, Utility.Randomize(3));
			self.SetCollisionDefinition(-8, -8, 16, 16);

			// Detectors are recalculated after the 16x16 collision box is set, so the gravity
			// checks match the new size.
			grav.RecalculateDetectors(self);
			// This asks for the shared iceShards key with a count of 100, while the ice blocks ask
			// for 50 under the same key.
			shardPool = Pool.SharedSprites<IceShardParticle>("iceShards", level, 100, "Effects\\icefragments_44x45", 44, 45);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (grav.JustBounced)
			{
				for (var i = 0; i < 2; i++)
				{
					var rs = shardPool.PlaceParticle(self.X, self.Y - 16, self.Layer);
					if (rs.HasValue)
					{
						var particle = rs.Value.MustGetAnimator<IceShardParticle>();
						var spd = 3f + Utility.Randomize(4f); 
						// Shards fly at 315 degrees minus a small random amount, or at 225 degrees
						// plus one when the chunk moves left, so their angle follows the chunk's
						// horizontal direction.
						var ang = 315f - Utility.Randomize(10f);
						if (hspeed < 0)
						{
							ang = 225f + Utility.Randomize(10f);
						}
						particle.SetVelocity(spd, Geometry.Rad(ang));
					}
				}
				self.destroy();
			}
		}
	}
}
