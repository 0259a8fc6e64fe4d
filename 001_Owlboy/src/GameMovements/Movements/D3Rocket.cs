/*
 * Drives a large rocket sprite that is also a platform obstacle. It stays idle until Drop makes it
 * fall and tilt with a burst of smoke, or Liftoff makes it accelerate upward. During liftoff it
 * plays looping flame and rumble sounds, shows a nozzle overlay, and adds screen flashes, camera
 * shake and pooled flame particles. Assigning CurrentState runs a state's one-time setup, and
 * Update moves the rocket only in Dropping and LiftingOff. RocketFire is the pooled flame, which
 * requeues itself when destroyed.
 */
using System.Linq;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
	public class D3Rocket : BaseParticle
	{
		/// <summary>
		/// Set from outside. During liftoff, a camera shake of this size is issued every fifth tick
		/// when the value is at least 1.
		/// </summary>
		public float wildShakeAmount;
		public float maxVolume;

		private readonly TextureSprite nozzleOverlay;
		private readonly Pool<RocketFire> fires;
		private readonly Microsoft.Xna.Framework.Rectangle fireRect;
		private readonly GameCue flameSound;
		private readonly GameCue rumble;

		private Microsoft.Xna.Framework.Rectangle smokeTip;
		private float flameVolume;
		private float rumbleVolume;
		private int flashDelay;

		public D3Rocket(Level level, TextureSprite self) : base(level, self)
		{
			nozzleOverlay = TextureSprite.CreateSprite(level, "Levels\\Vellie\\Rocket\\rocketNozzleOverlay_strip4", 144, 50, self.X, self.Y);
			nozzleOverlay.Alpha = 0;
			nozzleOverlay.origin = new Microsoft.Xna.Framework.Vector2(74.0f, -234.0f);
			nozzleOverlay.CreateAnimations(level, 1);
			nozzleOverlay.DefineAnimation(4, 0, 0, 2.0f, animName: "");
			fires = Pool.CreateAnims<RocketFire>(level, 600, "Effects\\Explosions\\flameExplode_39x77_strip15", 39, 77);
			self.CreateAnimations(level, 2);
			self.DefineAnimation(2, 0, 0, 0.12f, animName: "");
			self.DefineAnimation(2, -1, 0, 0.05f, animName: "liftoff");
			self.SetCollisionDefinition(85, 570, 110, 10);
			self.UpdateOffscreen = true;
			self.origin = Microsoft.Xna.Framework.Vector2.Zero;
			// Captured after the collision box is set and the origin is zeroed, so flames spawn
			// along that 110-wide strip.
			fireRect = self.collisionDefinition;

			active = false;

			// The first defined rectangle is left out of the obstacle shapes because Dropping uses
			// it as the smoke tip. The remaining rectangles are made relative to the sprite.
			self.ObstacleCollisionList = self.definedRectangles.Skip(1).Select(r => r.WithOffset(-self.Pos)).ToArray();
			self.IsPlatform = true;
			self.ObstacleEnabled = true;

			maxVolume = -12;
			flameVolume = -96;
			flameSound = new GameCue("rocketLoop");
			rumble = new GameCue("sndRumble");

			level.AddToObstacleList(self);
			CurrentState = State.Idle;
		}

		private enum State
		{
			Idle,
			Dropping,
			Suspended,
			LiftingOff
		}

		private State m_state;

		/// <summary>
		/// Every assignment reruns the chosen state's setup, so setting the same state twice
		/// repeats its sounds and effects.
		/// </summary>
		private State CurrentState
		{
			get
			{
				return m_state;
			}
			set
			{
				m_state = value;
				switch (m_state)
				{
					case State.Idle:
						break;
					case State.Dropping:
					{
						// Centring the origin makes the tilt applied in Update pivot about the
						// middle of the sprite.
						MoveHelper.SafeSetOriginMiddle(self);
						smokeTip = self.definedRectangles[0].WithOffset(-self.Pos);
						ob = self.Pos;

						AudioManager.PlaySound("D3RocketDrop", "rocketDetach");
						self.Animator.CurrentFrame = 1;

						level.cam.SetWildShake(8, 0.2f, 3);

						Microsoft.Xna.Framework.Vector2 rotatedSmokeTip = RotateWithSprite(smokeTip.ToVector2());
						for (int i = 0; i < 20; i++)
						{
							// Twenty puffs land at random points inside the tip rectangle. Each
							// offset is rotated by the sprite's angle so the puffs follow the
							// tilt.
							Microsoft.Xna.Framework.Vector2 xRandomOffset = RotateWithSprite(new Microsoft.Xna.Framework.Vector2(smokeTip.Width.Randomize(), 0));
							Microsoft.Xna.Framework.Vector2 yRandomOffset = RotateWithSprite(new Microsoft.Xna.Framework.Vector2(0, smokeTip.Height.Randomize()));
							Microsoft.Xna.Framework.Point smokePos = Utility.AsPoint(self.Pos + rotatedSmokeTip + xRandomOffset + yRandomOffset);
							level.effects.CreateSmokeEffect(smokePos.X, smokePos.Y, 1, 0, self.Layer);
						}
					}
					break;
					case State.LiftingOff:
					{
						// Starts one above 200 so the first liftoff tick decrements it to 200 and
						// fires the first flash.
						flashDelay = 201;

						nozzleOverlay.Layer = level.layerDictionary["above1"];
						nozzleOverlay.Alpha = 1;
						nozzleOverlay.Animator.CurrentFrame = 2;

						flameVolume = -96;
						rumbleVolume = -96;
						rumble.Play(rumbleVolume);
						flameSound.Play(flameVolume);
						self.angle = 0;

						self.Animator.PlayAnimation("liftoff");
						ob = self.Pos;
						velocity = Microsoft.Xna.Framework.Vector2.Zero;

						break;
					}
					case State.Suspended:
						break;
				}
			}
		}

		public void Drop()
		{
			active = true;
			CurrentState = State.Dropping;
		}

		public void Suspend()
		{
			CurrentState = State.Suspended;
		}

		public void Liftoff()
		{
			active = true;
			CurrentState = State.LiftingOff;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			switch (CurrentState)
			{
				case State.Dropping:
				{
					// Gravity of 0.08 with damping of 0.975 settles at a fall speed near 3.1,
					// where v = (v + 0.08) × 0.975 balances.
					velocity.Y += 0.08f;
					velocity *= 0.975f;
					self.angle -= 0.002f;

					UpdatePos();

				}
				break;
				case State.LiftingOff:
				{
					nozzleOverlay.Animator.CurrentFrame = self.Animator.CurrentFrame + 2;
					nozzleOverlay.SetPosition(self.Pos);
					nozzleOverlay.angle = self.angle;

					// While the rocket is more than 400 below the camera top, both loops rise by 1
					// per tick toward maxVolume. Once it is higher, they ease toward -48 at 0.1
					// per tick.
					if (self.Y > level.cam.Top() + 400)
					{
						flameVolume = Utility.StepTowards(flameVolume, 1f,  maxVolume);
						flameSound.SetVolume(flameVolume);

						rumbleVolume = Utility.StepTowards(rumbleVolume, 1f,  maxVolume);
						rumble.SetVolume(rumbleVolume);
					}
					else
					{
						flameVolume = Utility.StepTowards(flameVolume, 0.1f,  -48);
						rumbleVolume = Utility.StepTowards(rumbleVolume, 0.1f,  -48);

						flameSound.SetVolume(flameVolume);
						rumble.SetVolume(rumbleVolume);
					}

					// Velocity starts at zero from the setter and gains 0.01 upward per tick. It
					// is -1 after 100 ticks and -2 after 200.
					velocity.Y -= 0.01f;
					ob.Y += velocity.Y;
					self.Y = (int)ob.Y;

					// Shake is 2 while speed is under 1, 1 while under 2, and 0 after that, so it
					// dies away as the rocket speeds off.
					float shakeAmount = GetShakeAmount(velocity.Y);
					float offset = Utility.Randomize(shakeAmount / 3f);

					float clouds = level.cam.y;
					Microsoft.Xna.Framework.Rectangle smoke = self.RealDestRect;

					float visibleAmount = Geometry.Distance(clouds, smoke.Top);

					float half = level.cam.getRealScreenHeight() * 0.5f;

					// t is 1 when the rocket's top is at the camera's y and 0 at half a screen
					// height or more away. It scales the flash strength.
					float t = 1f - Utility.Clamp(visibleAmount / half, 0f, 1f);

					offset *= t;

					flashDelay--;
					// The countdown gives a flash with a sound at 200 and at 100. Below 100, a
					// silent flash repeats every tick.
					if (flashDelay == 200)
					{
						AudioManager.PlaySound("D3RocketFlash1", "rocketFlash1");
						level.MainGameFrame.SetScreenFlashEffect(Microsoft.Xna.Framework.Color.White, offset, 0.02f);
					}
					else if (flashDelay == 100)
					{
						AudioManager.PlaySound("D3RocketFlash1", "rocketFlash2");

						level.MainGameFrame.SetScreenFlashEffect(Microsoft.Xna.Framework.Color.White, offset, 0.02f);

					}
					else
					{
						if (flashDelay < 100)
						{
							level.MainGameFrame.SetScreenFlashEffect(Microsoft.Xna.Framework.Color.White, offset, 0.02f);
						}
					}
					
					SetShakeAmount(shakeAmount, 0, true);
					SpawnFire();
					SpawnFire();
					SpawnFire();
					SpawnFire();
					
					if (level.ticks % 5 == 0 && (int)wildShakeAmount > 0)
					{
						level.cam.SetWildShake((int)wildShakeAmount, 0.2f, 3);
					}
				}
				break;
			}
			
		}

		protected void SpawnFire()
		{
			// A flame spawns 20 above the strip at a random fraction t across its width. The same
			// t also sets the flame's scale through Tween.Hop.
			Microsoft.Xna.Framework.Rectangle r = fireRect.WithOffset(self.Pos - self.origin);
			float t = Utility.Randomize(1.0f);
			float x = r.X + r.Width * t;
			int y = r.Y - 20;
			float scale = Tween.ByFunction(0, 1, t, Tween.Hop);

			Option<RocketFire> smoke = fires.PlaceParticle(x, y, self.Layer);
			if (smoke.HasValue)
			{
				RocketFire s = smoke.Value;
				s.SetScale(scale);
			}
		}

		protected float GetShakeAmount(float vel)
		{
			float abs = Utility.Abs(vel);
			if (abs < 1)
			{
				return 2;
			}
			else if (abs < 2)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}


		private Microsoft.Xna.Framework.Vector2 RotateWithSprite(Microsoft.Xna.Framework.Vector2 vec)
		{
			// Keeps the vector's length and adds the sprite's angle to its direction.
			return Geometry.ToVector(vec.Length(), vec.GetAngle() + self.angle);
		}

		private class RocketFire : BaseParticle, IRecycler
		{
			private readonly LightweightAnimator anims;
			private readonly Pool<RocketFire> pool;

			public RocketFire(Level level, TextureSprite self, Pool<RocketFire> pool) : base(level, self)
			{
				this.pool = pool;
				anims = new LightweightAnimator(level, self, 15, 0.02f, true);
				self.AddAnimator(anims);
				self.UpdateOffscreen = true;
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				if (!active)
				{
					return;
				}

				// Eases the downward speed toward zero. The flame is destroyed once it drops fully
				// below the camera.
				velocity.Y = Utility.EaseTowards(velocity.Y, 0.01f, 0);
				UpdatePos();
				if (self.RealDestRect.Top > level.cam.Bottom())
				{
					self.destroy();
				}
			}

			public void SetScale(float scale)
			{
				// Animation speed runs from 0.015 at scale 0 to 0.02 at scale 1, which is the
				// speed the animator was built with.
				anims.Speed = 0.015f + 0.005f * scale;
				// Scales the downward speed that Place set. With 10 set there, a scale of 0.5
				// gives 5.
				velocity.Y = velocity.Y * scale;
				self.SetScale(scale);
			}

			public override void OnDestroy(Sprite parent)
			{
				base.OnDestroy(parent);
				// Returning to the pool on destroy keeps the 600 flames reusable.
				Requeue();
			}

			public void Requeue()
			{
				pool.Requeue(this);
			}

			public void Place()
			{
				Reset();
				velocity.Y = 10;
			}

		}
	}
}
