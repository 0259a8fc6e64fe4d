/*
 * Fires a cannon on a countdown while the hero is inside its first defined rectangle, or at any
 * time when it has no rectangle list. Each shot plays the shoot animation and sound, shakes the
 * camera and places a smoke blast from a one-item pool. It also flashes the screen white when the
 * cannon is in view.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class FreePirateCannon : SpriteAnimator
	{
		private readonly Pool<ReuseSprite> blast;

		private int shootDelay;

		public FreePirateCannon(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			blast = new Pool<ReuseSprite>(1, PremakeBlast);
			self.CreateAnimations(level, 3, true);
			self.DefineAnimation(1, -1, 0, 0.12f);
			self.DefineAnimation(12, 0, 0, 0.06f, 2, "shoot");
			self.DefineAnimation(6, 0, 0, 0.09f, 0, "reload");
			// The first shot waits a random delay unless a "delay" argument is given. A delay of 0
			// skips the countdown, so no shot is fired.
			shootDelay = Utility.Randomize(480);
			if (args.GetMaybe<int>("delay").HasValue)
			{
				shootDelay = args.Get<int>("delay");
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			bool heroInside = true;
			if (self.definedRectangles != null)
			{
				heroInside = level.hero.CollidesWith(self.definedRectangles[0]);
			}
			if (!heroInside)
			{
				return;
			}
			if (shootDelay > 0)
			{
				shootDelay--;
				if (shootDelay == 0)
				{
					// After the first shot, shots repeat every 300 ticks.
					shootDelay = 300;
					self.Animator.PlayAnimation("shoot", false, 0);
					AudioManager.PlaySound("FreePirateCannonShoot", "sndCannon", 4f);
					level.cam.SetWildShake(12, 0.5f, 3);
					blast.PlaceParticle(self.Pos.WithOffset(10f, 40f), self.Layer);
					if (self.IsInsideView(level))
					{
						level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.3f, 0.04f);
					}
				}
			}
		}

		private ReuseSprite PremakeBlast(Pool<ReuseSprite> pool)
		{
			ReuseSprite self = new ReuseSprite(level, pool, "Levels\\AdventAttack\\cannonSmoke_80x77_strip11", 80, 77);
			self.setOriginBottom();
			// The blast's zOrder is one above the cannon's. Its animator loops the 11 frames of
			// the smoke strip.
			self.zOrder = base.self.zOrder + 1;
			LightweightAnimator a = new LightweightAnimator(level, self, 11, 0.06f, loops: true);
			self.AddAnimator(a);
			return self;
		}
	}
}
