/*
 * Drives the central tower through standing, shaking, exploding and a thrown arc. It is hidden at
 * first and registered as an interactor. StartBreaking only sets a state in which Update shakes
 * the sprite. Explode shows the tower and replaces a backdrop and a gunner with particles, rubble
 * and explosions. Throw moves it to the above layer, has the mill follow it and launches it. While
 * thrown, Update applies gravity and spin, keeps the camera shaking while the tower is visible,
 * and emits dust, plus bricks where enabled, from areas that rotate with the tower.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Steamworks;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BrokenTowerCenter : BreakableTower
	{
		private readonly Pool<ReuseSprite> sprawlingGunner;
		private readonly Pool<ReuseSprite> collapseBricks;
		private readonly BrokenTowerCenter.SpawnDustArea[] smokeSpawnAreas;
		private readonly bool[] spawnsBricks;
		/// <summary>
		/// Per-area toggle so brick-enabled areas emit a brick on every second dust emission only.
		/// </summary>
		private readonly bool[] hasSpawned;
		private Vector2 velocity;
		private Vector2 pos;
		private AdventMill mill;
		private AdventAttackManager attackManager;
		private SpriteList aboveLayer;
		/// <summary>
		/// Spin applied while thrown, set to 0.02 at launch and decayed by 1% each frame.
		/// </summary>
		private float rotateSpeed;
		private float shakeIntensity;
		private BrokenTowerCenter.State m_state;

		public BrokenTowerCenter(Level level, TextureSprite self, Arguments args) : base(level, self, args)
		{
			// One interval per remaining defined rectangle (the base constructor has already
			// removed the rubble rectangles), giving the frames between dust puffs for that area.
			string intervalSplit = args.Get<string>("intervals");
			int[] intervals = (from str in intervalSplit.Split(new char[]
			{
				'\''
			}, StringSplitOptions.RemoveEmptyEntries)
			select int.Parse(str)).ToArray<int>();
			this.smokeSpawnAreas = new BrokenTowerCenter.SpawnDustArea[self.definedRectangles.Count];
			int i;
			for (i = 0; i < self.definedRectangles.Count; i++)
			{
				// Areas are stored relative to the tower's position so they can be rotated with it
				// later.
				Rectangle dustArea = self.definedRectangles[i].WithOffset(-self.Pos);
				int interval = intervals[i];
				this.smokeSpawnAreas[i] = new BrokenTowerCenter.SpawnDustArea(dustArea, interval);
			}
			// spawnsRubble lists area indices that also throw bricks, e.g. "0'2" enables areas 0
			// and 2.
			int[] brickSpawns = (from str in args.Get<string>("spawnsRubble").Split(new char[]
			{
				'\''
			})
			select str.AsInt()).ToArray<int>();
			this.spawnsBricks = new bool[self.definedRectangles.Count];
			int[] array = brickSpawns;
			for (i = 0; i < array.Length; i++)
			{
				int spawnIndex = array[i];
				this.spawnsBricks[spawnIndex] = true;
			}
			this.hasSpawned = new bool[4];
			this.sprawlingGunner = Pool.Populate<BrokenTowerCenter.SprawlingGunner>(level, 1, "Characters\\AdventSoldier\\spr_MaleSoldier_75x70", 75, 70);
			this.collapseBricks = Pool.Populate<BrokenTowerCenter.CollapseBoulder>(level, 50, "Levels\\Strato\\yellowBrickSmall_28x22_strip6", 28, 22);
			self.Visible = false;
			this.CurrentState = BrokenTowerCenter.State.JustStandingAround;
			// Registering as an interactor lets other objects find this tower through
			// level.Interactors.
			level.AddToInteractors(this);
		}


		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			this.attackManager = level.Interactors.Is<AdventAttackManager>();
			this.mill = level.Interactors.Is<AdventMill>();
			this.aboveLayer = level.layerDictionary["aboveLayer"];
		}

		private BrokenTowerCenter.State CurrentState
		{
			get
			{
				return this.m_state;
			}
			// Entering Thrown captures the current position as the integration base and launches
			// at speed 20 toward -75 degrees; the other states need no setup here.
			set
			{
				this.m_state = value;
				BrokenTowerCenter.State currentState = this.m_state;
				if (currentState != BrokenTowerCenter.State.Breaking)
				{
					if (currentState != BrokenTowerCenter.State.Thrown)
					{
						return;
					}
					// The mill lookup happens in LoadAdditionalContent, so Throw must not be
					// called before content is loaded.
					self.Layer = this.aboveLayer;
					this.pos = self.Pos;
					this.mill.FollowBaseTower(self);
					this.velocity = 20f.ToVector(Rad.FromDeg(-75f));
					this.rotateSpeed = 0.02f;
					return;
				}
			}
		}

		public void StartBreaking()
		{
			this.CurrentState = BrokenTowerCenter.State.Breaking;
		}

		public void Throw()
		{
			this.CurrentState = BrokenTowerCenter.State.Thrown;
		}

		public void Explode()
		{
			self.Visible = true;
			level.HideBackdrop("backlayer", "backCenterTower");
			this.attackManager.HideGunner(0);
			// The sprawling gunner appears at the tower's top, taken as Y minus the origin's Y.
			this.sprawlingGunner.PlaceParticle(self.X, self.Y - self.origin.Y, level.spriteLayer);
			base.PartialCollapse();
			SpriteList layer = level.layerDictionary["topMostLayer"];
			for (int i = 0; i < 50; i++)
			{
				// Explosions scatter around a point 10 right of and 300 above the tower, each
				// offset by a random length from 80.Randomize() in a random direction.
				Vector2 offsetPos = self.Pos.WithOffset(10f, -300f) + ((float)80.Randomize()).ToVector(Geometry.Rad(360.Randomize()));
				level.effects.CreateSmallExplosion(offsetPos, layer, 0f, -1f);
			}
			level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.04f);
			level.cam.SetWildShake(10, 0.1f, 3, null);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!this.active)
			{
				return;
			}
			BrokenTowerCenter.State currentState = this.CurrentState;
			if (currentState != BrokenTowerCenter.State.Breaking)
			{
				if (currentState != BrokenTowerCenter.State.Thrown)
				{
					return;
				}
				// Thrown flight: gravity of 0.16 per frame while the spin decays by 1% each frame.
				this.velocity.Y += 0.16f;
				this.rotateSpeed *= 0.99f;
				self.angle += this.rotateSpeed;
				this.UpdatePos();
				float targetShakeIntensity = self.IsInsideView(level) ? 8f : 0f;
				// Shake eases toward 8 while the tower is in view and toward 0 otherwise, by 0.4
				// per frame, e.g. 20 frames to reach full shake.
				this.shakeIntensity = this.shakeIntensity.StepTowards(0.4f, targetShakeIntensity);
				level.cam.SetWildShake((int)this.shakeIntensity, 0.2f, 3, null);
				for (int i = 0; i < this.smokeSpawnAreas.Length; i++)
				{
					BrokenTowerCenter.SpawnDustArea smoke = this.smokeSpawnAreas[i];
					smoke.delay--;
					// Each area counts down separately; with interval 3, dust comes at frames 3,
					// 6, 9 and bricks at frames 6, 12 in an enabled area, since hasSpawned starts
					// false.
					if (smoke.delay <= 0)
					{
						Point spawnPoint = this.SpawnDustInArea(smoke.area);
						this.SpawnDustInArea(smoke.area);
						smoke.delay = smoke.interval;
						// Dust is sent along the tower's current travel direction with up to 0.02
						// rad of jitter, at the tower's speed.
						float particleDirection = this.velocity.GetAngle() + (float)Rad.Between(-0.02f, 0.02f);
						float particleSpeed = this.velocity.Length();
						if (this.spawnsBricks[i] && this.hasSpawned[i])
						{
							Option<ReuseSprite> brick = this.collapseBricks.PlaceParticle(spawnPoint, level.spriteLayer);
							if (brick.HasValue)
							{
								ReuseSprite sprite = brick.Value;
								BrokenTowerCenter.CollapseBoulder anim = sprite.MustGetAnimator<BrokenTowerCenter.CollapseBoulder>();
								// Bricks inherit 90% of the tower's velocity instead of their
								// default launch.
								anim.Velocity = this.velocity * 0.9f;
							}
						}
						level.effects.CreateDustEffectInDirection(spawnPoint.X, spawnPoint.Y, particleDirection, 0f, particleSpeed, self.Layer, 0.005f, 1f, 1f, 0.05f, 0.1f);
						this.hasSpawned[i] = !this.hasSpawned[i];
					}
				}
				return;
			}
			// In Breaking the tower only shakes in place.
			base.SetShakeAmount(2f, 2f, true);
		}

		/// <summary>
		/// Turns the area's top-left offset into an angle and distance and rotates it by the
		/// tower's angle. It then adds random lengths from Width and Height along the tower's own
		/// axes, so the point falls inside the area as rotated with the tower.
		/// </summary>
		private Point SpawnDustInArea(Rectangle area)
		{
			Vector2 offset = new Vector2(area.X, area.Y);
			float direction = offset.GetAngle();
			float distance = offset.Length();
			Vector2 xOffset = Geometry.ToVector(distance, direction + self.angle);
			Vector2 extraX = Geometry.ToVector(area.Width.Randomize(), self.angle);
			Vector2 extraY = Geometry.ToVector(area.Height.Randomize(), self.angle + (float)Rad.PiOverTwo);
			Point spawnPoint = (self.Pos + xOffset + extraX + extraY).AsPoint();
			return spawnPoint;
		}

		private void UpdatePos()
		{
			this.pos += this.velocity;
			self.SetPosition(this.pos);
		}

		private enum State
		{
			JustStandingAround,
			Breaking,
			Thrown
		}

		private class SpawnDustArea
		{
			public readonly Rectangle area;
			public readonly int interval;
			public int delay;
			public SpawnDustArea(Rectangle area, int interval)
			{
				this.interval = interval;
				this.area = area;
				this.delay = interval;
			}
		}

		/// <summary>
		/// Brick thrown from a falling tower; it bounces on obstacle tiles and then fades out.
		/// </summary>
		private class CollapseBoulder : BaseParticle
		{
			private float rotateSpeed;

			public CollapseBoulder(Level level, TextureSprite self) : base(level, self)
			{
				this.velocity = 4f.ToVector(Rad.FromDeg(-60f));
				this.rotateSpeed = (float)Rad.Between(-0.02f, 0.02f);
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				// After settling the brick loses 0.02 alpha per frame, so it is gone 50 frames
				// after coming to rest.
				if (!this.active)
				{
					self.Alpha -= 0.02f;
					if (self.Alpha <= 0f)
					{
						self.destroy();
					}
					return;
				}
				this.velocity.Y += 0.2f;
				this.velocity *= 0.98f;
				this.rotateSpeed *= 0.999f;
				self.angle += this.rotateSpeed;
				this.UpdatePos();
				// Ground is tested 10 pixels below the brick's position.
				if (level.col.IsObstacleTile((int)this.ob.X, (int)this.ob.Y + 10))
				{
					// A brick that meets ground while moving down slower than 0.4 comes to rest
					// instead of bouncing.
					if (this.velocity.Y < 0.4f)
					{
						this.active = false;
						return;
					}
					float velocityX = this.velocity.X * 0.45f;
					// Bounce sends the brick upward at half its vertical speed and scatters its
					// horizontal speed by a random amount.
					this.velocity.Y = -this.velocity.Y.Abs() * 0.5f;
					this.velocity.X += velocityX / 2f - velocityX.Randomize();
					float mountainDistanceDown = self.angle.AngleDistance(2.59f);
					float mountainDistanceUp = self.angle.AngleDistance(0f);
					// Angle snaps to -2.59 or 0 depending on which of the two AngleDistance
					// results is smaller, so bounced bricks lie in one of two poses.
					self.angle = ((mountainDistanceDown < mountainDistanceUp) ? -2.59f : 0f);
					this.rotateSpeed *= 0.9f;
				}
			}
		}

		/// <summary>
		/// Beaten soldier flung out of the exploding tower, falling until it leaves the camera.
		/// </summary>
		private class SprawlingGunner : BaseParticle
		{
			public SprawlingGunner(Level level, TextureSprite self) : base(level, self)
			{
				self.CreateAnimations(level, 3, true, null);
				self.DefineAnimation(0, -1, 0, 0.12f, -1, "", null);
				self.DefineAnimation(0, -1, 0, 0.12f, -1, "", null);
				self.DefineAnimation(10, -1, 0, 0.12f, -1, "", null);
				// Plays and holds the beaten freeze frame of the third animation, so the particle
				// shows one still pose.
				self.Animator.AddNamedFreezeFrame("beaten", 2, 8);
				self.Animator.PlayAnimation("beaten", false, 0);
				this.ob = self.Pos;
				self.IsFlipped = true;
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				if (!this.active)
				{
					return;
				}
				this.velocity.Y += 0.3f;
				this.UpdatePos();
				if (this.ob.Y > level.cam.Bottom())
				{
					self.destroy();
				}
			}

			public override void Reset()
			{
				base.Reset();
				// Every reuse relaunches the soldier at speed 16 toward -35 degrees.
				this.Velocity = 16f.ToVector(Rad.FromDeg(-35f));
			}
		}
	}
}
