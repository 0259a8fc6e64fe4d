/*
 * Runs a scripted version of the pirate-ship elevator that breaks and drops to the foot of its
 * shaft. While the state is Rising it behaves exactly like the base elevator. A script names a new
 * state through SetState; the CurrentState setter plays that state's one-off effects, and Update
 * switches to the matching motion each tick. BreakingTwo tilts the car and lets it sag with the
 * chains stretching. Falling speeds the car down with the hero and camera attached until it passes
 * CrashY, where it scatters debris, stuns and frees the hero, and ends in Fallen; CrashInstantly
 * jumps to that pose directly.
 */
using System;
using Microsoft.Xna.Framework;

using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	public class CollapsingElevator : ElevatorPirateship
	{
		/// <summary>
		/// Tilt that CrashInstantly gives the car and gear; the animated path reaches its tilt
		/// through the bounce tween instead.
		/// </summary>
		private const float CrashedAngle = 0.19919011f;
		private const string RiseEvent = "DungeonPirate//elevatorBreaks";

		private enum State { Rising, Breaking, BreakingTwo, Falling, Fallen }

		/// <summary>
		/// Pool of SmallDust particles, filled with 60 entries in the constructor and placed by
		/// GrindAgainstWalls.
		/// </summary>
		private readonly Pool<ReuseSprite> dusts;
		/// <summary>
		/// Band taken from the second defined rectangle; while the falling car overlaps it, no wall
		/// dust or scrapes are made.
		/// </summary>
		private readonly Rectangle dontSpawnDebrisRect;
		private readonly ShakerMovement shaker;
		private readonly TweenFunction bounce;
		/// <summary>
		/// Read after the base constructor has grid-aligned the car and maybe restored a saved
		/// stop, so it holds the car's height at load.
		/// </summary>
		private readonly int origY;

		/// <summary>
		/// Progress of the BreakingTwo tweens; it grows by 0.02 per tick, so going from 0 to 1
		/// takes 50 ticks.
		/// </summary>
		private float ratio;
		private float fallSpeed;
		/// <summary>
		/// Float copy of the falling height so fractional speed adds up; self.Y only gets its
		/// truncated value.
		/// </summary>
		private float yPos;
		private int stopPoint;

		private State m_state;

		public CollapsingElevator(Level level, TextureSprite self, Arguments args)
			: base(level, self, args)
		{
			origY = self.Y;

			dusts = Pool.Populate<SmallDust>(level, 60, "dust", 46, 20);
			shaker = new ShakerMovement(level, self);
			bounce = new BounceOut(0.8f, 0.9f);
			dontSpawnDebrisRect = self.definedRectangles[1];

			AddEvent(RiseEvent);
			level.effects.PrepareMetalDebris(50);
		}

		/// <summary>
		/// Assigning a state runs its entry effects once. Rising and Fallen have none.
		/// </summary>
		private State CurrentState
		{
			get { return m_state; }
			set
			{
				m_state = value;
				switch (m_state)
				{
					case State.Breaking:
						animsGear.active = false;
						shaker.SetShakeAmount(4, 4);
						ratio = 0;

						level.cam.SetShakeAmount(6, 0.2f);
						level.effects.CreateHitSteamEffect(sprGear.X, sprGear.Y, Rad.Random);
						break;
					case State.BreakingTwo:
						// Recorded here because Falling moves the camera by this offset from the
						// car.
						relativeCamY = (int)(level.cam.y - self.Y);
						shaker.SetShakeAmount(4, 4);

						stopPoint = self.Y;
						level.cam.SetWildShake(5, 0.2f, 3);
						ratio = 0;
						break;
					case State.Rising:
						break;
					case State.Falling:
						// Seeds the float position from the current pixel so the fall starts where
						// the sag ended.
						yPos = self.Y;
						break;
				}
			}
		}

		private int CrashY { get { return destinationYPoints.Last() - 100; } }

		public void SetState(string stateStr)
		{
			// The string must match a State member name; Enum.Parse throws on anything else.
			CurrentState = (State)Enum.Parse(typeof(State), stateStr);
		}

		public void CrashInstantly()
		{
			self.Y = CrashY;
			sprGear.Y = self.Y;
			self.angle = CrashedAngle;
			sprGear.angle = CrashedAngle;
			sprFloor.destroy();
			active = false;
			CurrentState = State.Fallen;
		}

		public override void Update(Sprite parent)
		{
			// Breaking and Fallen have no case here, so in those states only the gear and floor
			// sync after the switch runs.
			switch (CurrentState)
			{
				case State.Rising:
					base.Update(parent);
					break;
				case State.BreakingTwo:
					ratio += .02f;
					self.angle = (float)Tween.ByFunction(new Rad(0), new Rad(.2f), ratio, bounce);
					// Both tweens share the same ratio: the angle bounces toward 0.2 rad while Y
					// eases 60 pixels down from stopPoint.
					self.Y = (int)Tween.ByFunction(stopPoint, stopPoint + 60, ratio, Tween.EaseOutSine);

					// Chains end at the gear, and setting both destination and source height keeps
					// the tiled texture unstretched.
					const int Offset = 90 - FloorOffset;
					int destChainL = self.Y - Offset - sprChainL.Y;
					int destChainR = self.Y - Offset - sprChainR.Y;

					sprChainL.SetDestinationRectHeight(destChainL);
					sprChainL.TexRenderer.SetSourceRectHeight(destChainL);

					sprChainR.SetDestinationRectHeight(destChainR);
					sprChainR.TexRenderer.SetSourceRectHeight(destChainR);

					if (level.ticks % 13 == 0)
						GrindAgainstWalls();

					break;
				case State.Falling:
					// Cheap hack to stop .NET rounding up the angles and spawning dust
					self.angle -= .00001f;

					fallSpeed += .5f;
					fallSpeed = Utility.Max(fallSpeed, 24f);
					yPos += fallSpeed;
					self.Y = (int)yPos;

					// Hero and camera keep the offsets recorded when the ride began, so they drop
					// with the car.
					level.hero.Y = self.Y + relativeHeroY;
					level.cam.y = self.Y + relativeCamY;

					Rectangle dontSpawn = dontSpawnDebrisRect;
					Rectangle checkCollision = self.DestinationRect;

					if (checkCollision.Bottom < dontSpawn.Top
						|| checkCollision.Top > dontSpawn.Bottom)
					{
						// Mark it to collapse into the wall
						if (level.ticks % 4 == 0)
							GrindAgainstWalls();

						// Create dusting decoration on both walls
						DustFromWalls();
					}

					int crashY = CrashY;
					// CrashY is 100 pixels above the lowest stop, so the car stops short of the
					// base elevator's bottom point.
					if (self.Y > crashY)
					{
						self.Y = crashY;

						level.cam.SetShakeAmount(5, .02f);
						level.effects.CreateDustEffect(self.X, self.Y, 30, 200, self.Layer);
						sprFloor.ObstacleEnabled = false;
						sprFloor.destroy();
						var tex = sprFloor;
						// Starts 45 pixels behind the floor against its tilt and steps 2 pixels
						// forward 20 times, so debris runs from 43 to 5 pixels behind it. Metal
						// debris on every third step gives 7 pieces.
						var start = tex.Pos + Geometry.ToVector(45, self.angle + Rad.Pi);
						var step = Geometry.ToVector(2, self.angle);
						for (int i = 0; i < 20; ++i)
						{
							start += step;
							var point = start.AsPoint();
							level.effects.CreateWoodDebris(point.X, point.Y, self.Layer, 0, 1, 0, Rad.PiOverTwo, 5, 2);
							if (i % 3 == 0)
								level.effects.CreateMetalDebris(point.X, point.Y, self.Layer, 0, 1, 0, Rad.PiOverTwo, 5, 2, false);
						}

						// Remove trapp on hero and do a slammin
						level.heroMove.CanJump = true;
						level.heroMove.StunHero(Rad.PiOverTwo.Deg.AngleAsDeg, 5);
						level.heroMove.InputDisabled.CancelRequest("elevator");
						active = false;

						CurrentState = State.Fallen;
					}
					break;
			}

			// This runs in every state, so the gear and floor always follow the car's position and
			// tilt.
			sprGear.SetPosition(self.Pos);
			sprFloor.SetPosition(self.Pos);

			sprGear.angle = self.angle;
			sprFloor.angle = self.angle;
		}

		private void DustFromWalls()
		{
			var fallingDest = self.DestinationRect;
			// Moves the rectangle left by half the width, then puffs dust at both side edges at
			// the same random height.
			fallingDest.X -= self.Width / 2;
			int left = fallingDest.Left;
			int right = fallingDest.Right;
			int yPos = fallingDest.Top + fallingDest.Height.Randomize();
			SpawnLargeDust(right, yPos);
			SpawnLargeDust(left, yPos);
		}

		private void GrindAgainstWalls()
		{
			float a = self.angle;
			var b = a + Geometry.Rad(90);
			// One particle goes 80 pixels back along the tilt plus a sideways offset, and the
			// other 80 pixels forward. Both are turned 90 degrees, in opposite directions.
			var downOffset = Geometry.ToVector(-80, a);
			var perpendicularOffset = Geometry.ToVector(60, a + b);
			var rightOffset = Geometry.ToVector(80, a);
			
			// Put the sliding dust on both side walls
			var pos = self.Pos + downOffset + perpendicularOffset;
			var placed = dusts.PlaceParticle(pos, self.Layer);
			if (placed.HasValue)
				placed.Value.angle = Geometry.Rad(90);
			pos = self.Pos + rightOffset;
			placed = dusts.PlaceParticle(pos, self.Layer);
			if (placed.HasValue)
				placed.Value.angle = -Geometry.Rad(90);
		}

		private void SpawnLargeDust(int x, int y)
		{
			level.effects.CreateDustEffect(x, y, 1, self.Layer, 0.005f, -1, -3, -2, 2, 1, 1);
		}

		protected override void OnStartMoving(bool up)
		{
			// The base class calls this before changing the stop index. Only an upward start
			// within 10 pixels of origY starts the rise script.
			if (up && self.Y <= origY + 10)
				StartEvent(RiseEvent);
		}

		/// <summary>
		/// Dust that drifts upward: each tick its vertical velocity drops by 0.06 and the whole
		/// velocity is damped by 1%.
		/// </summary>
		private class SmallDust : BaseParticle
		{
			public SmallDust(Level level, TextureSprite self)
				: base(level, self)
			{
				var anim = new LightweightAnimator(level, self, 8, 0.08f, true, false);
				self.AddAnimator(anim);
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				velocity.Y -= .06f;
				velocity *= .99f;
				UpdatePos();
			}
		}
	}
}
