/*
 * Runs the elevator sequence's hazards. While active, the outer class forwards each tick count to
 * four pooled spawners and re-places two side blades. After NoMoreBoulders switches stage, it
 * clears the rising debris and drives only the owl statue spawner. All spawners share one
 * countdown rule in Spawner.UpdateAt: delay drops by one per call, and Spawn fires once it is at
 * or below zero inside the spawner's tick range. Spawn then resets delay from spawnDelays. The
 * statue is a single reused sprite that shakes the camera as it nears the view centre and then
 * bursts into seven fragments.
 */
namespace Owlboy.GameMovements.EnemyMovements {
	using System.Collections.Generic;
	using System.Linq;
	using GamedevUtility;
	using Microsoft.Xna.Framework;
	using Owlboy.ScreenManagement;
	using Shaders;
	using Owlboy.ScreenManagement.Animators;
	using Movements;
	using BulletMovements;

	public class D3ElevBoulderSpawner : SpriteAnimator {

		private enum Stage {
			SpawningRubble,
			SpawningStatues
		}

		private Stage CurrentStage { get; set; }

		public abstract class Spawner : SpriteAnimator {

			protected Pool<ReuseSprite> pool;
			protected Pattern<int> spawnDelays;
			protected Range spawnRange;
			protected int delay;
			/// <summary>
			/// Ticks per second, used to express delays; 40 * second is 2400 ticks.
			/// </summary>
			protected int second = 60;

			protected abstract void Spawn();

			protected Spawner(Level level, TextureSprite self) : base(level, self) {
				// The default window covers ticks 0 to 9600; subclasses may narrow it.
				spawnRange = new Range(0, 9600);
			}

			/// <summary>
			/// Precomputes a delay list by stepping a simulated tick forward by each delay until it
			/// reaches 9600. Each delay is therefore evaluated at the tick where its spawn would
			/// happen.
			/// </summary>
			protected IEnumerable<int> GetSpawnDelays(SpawnDistribution distribution) {
				for (int tick = 0; tick < 9600;) {
					int delay = DelayFunction(tick, distribution);
					tick += delay;
					yield return delay;
				}
			}

			protected virtual int DelayFunction(int tick, SpawnDistribution distribution) {
				var distRange = distribution.DistRange;
				var delayRange = distribution.DelayRange;
				var midPoint = distribution.MidPoint;

				var maxDist = distRange.max;
				var minDist = distRange.min;
				var minDelay = delayRange.min;
				var maxDelay = delayRange.max;

				// The delay scales linearly with distance from midPoint: distPos is 0 at minDist
				// or closer and 1 at maxDist or farther. With a distance range of 30..120, a
				// distance of 75 gives 0.5, a delay halfway between minDelay and maxDelay.
				var dist = Geometry.Distance(midPoint, tick);

				var distPos = Utility.Clamp((dist - minDist) / (maxDist - minDist), 0f, 1f);
				var delay = minDelay + (maxDelay - minDelay) * distPos;

				return (int)delay;
			}

			public HashSet<ReuseSprite> ActiveParticles {
				get { return pool.ActiveParticles; }
			}

			/// <summary>
			/// While outside spawnRange, delay keeps counting below zero, so the first spawn fires
			/// on the first call whose tick is inside the range.
			/// </summary>
			public virtual void UpdateAt(uint ticks) {
				if (!active) return;
				delay--;
				if (delay <= 0 && spawnRange.Contains((int)ticks)) Spawn();
			}

			protected Vector2 PositionAlongBottom() {
				return new Vector2(level.cam.x - 150 + Utility.Randomize(300), level.cam.Bottom() + 100);
			}

			/// <summary>
			/// Picks a random point on the padded view border and mirrors any point in the upper
			/// half into the lower half, so spawns come from below or the lower sides.
			/// </summary>
			protected Vector2 PositionAroundLowerViewRect(int padding) {
				var spawnRect = level.cam.ViewRect.Inflated(padding, padding);
				var pos = Geometry.RandomPosOnBorder(spawnRect);
				if (pos.Y < spawnRect.Center.Y) pos = Geometry.MirrorVerticallyAround(pos, spawnRect.Center.Y);
				return pos;
			}

			/// <summary>
			/// Immutable inputs for DelayFunction: delay bounds, distance bounds and the tick at
			/// which distance is zero.
			/// </summary>
			protected class SpawnDistribution {
				private readonly Range delayRange;
				private readonly Range distRange;
				private readonly int midPoint;

				public SpawnDistribution(Range delayRange, Range distRange, int midPoint) {
					this.delayRange = delayRange;
					this.distRange = distRange;
					this.midPoint = midPoint;
				}

				public Range DelayRange {
					get { return delayRange; }
				}

				public Range DistRange {
					get { return distRange; }
				}

				public int MidPoint {
					get { return midPoint; }
				}
			}

		}

		public class MetallicChunkSpawner : Spawner {

			public MetallicChunkSpawner(Level level, TextureSprite self) : base(level, self) {
				pool = Pool.Populate<D3MetallicChunk>(level, 4, "Levels\\Dungeon3\\sprOwlHead_151x138", 151, 138);
				// Four owl-head chunks, one every 1200 ticks, and only from tick 3000 on.
				spawnDelays = new Pattern<int>(1200);
				spawnRange = new Range(3000, 9600);
				level.AddToInteractors(this);
			}

			protected override void Spawn() {
				// Delay is reset before placing, so when the pool is full the next attempt still
				// waits a full interval.
				delay = spawnDelays.GetNext();
				var option = pool.PlaceParticle(
					level.cam.x - 200 + Utility.Randomize(400),
					level.cam.Bottom() + 100,
					self.Layer
				);

				if (option.HasValue) {
					var reuseSprite = option.Value;
					var animator = reuseSprite.MustGetAnimator<D3MetallicChunk>();
					animator.SetVelocity(0, Rad.FromDeg(0));
				}
			}

		}

		public class BoulderSpawner : Spawner {

			private int spawnCount;

			public BoulderSpawner(Level level, TextureSprite self) : base(level, self) {
				pool = Pool.Populate<D3ElevatorBoulder>(level, 30, Sprites.VellieGrayBoulders);

				// The boulder delay curve is centred on tick 2400 and baked into a fixed array
				// once, at construction.
				var midPoint = 40 * second;
				var delayRange = new Range(10 * second, 20 * second);
				var distRange = new Range(30, 120);
				var distribution = new SpawnDistribution(distRange, delayRange, midPoint);

				spawnDelays = new Pattern<int>(GetSpawnDelays(distribution).ToArray());
				spawnRange = new Range(120, 9600);

				level.AddToInteractors(this);
			}

			protected override void Spawn() {

				delay = spawnDelays.GetNext();
				
				//spawn regular
				int yOffset = level.cam.Bottom() + 100;
				float gravity = -0.08f;
				float foreVelocity = 0 + Utility.Randomize(8f);

				//spawn inverted
				if (spawnCount > 10 && spawnCount % 4 == 0) {
					yOffset = level.cam.Top() - 200;
					gravity = 0.08f;
					foreVelocity = 0;
				}

				var position = PositionAlongBottom();
				// Only the X of PositionAlongBottom is kept; Y comes from the regular or inverted
				// case above.
				position.Y = yOffset;

				var option = pool.PlaceParticle(position, self.Layer);

				if (option.HasValue) {
					var reuseSprite = option.Value;
					var animator = reuseSprite.MustGetAnimator<D3ElevatorBoulder>();
					animator.SetVelocity(foreVelocity, Rad.Between(-(float)Rad.PiOverTwo, (float)Rad.PiOverTwo));
					animator.Gravity = gravity;
				}

				// Counted even when the pool had no free boulder, so the inverted cadence follows
				// spawn attempts.
				spawnCount++;
			}

		}

		private class RubbleSpawner : Spawner {

			public RubbleSpawner(Level level, TextureSprite self) : base(level, self) {
				pool = Pool.Populate<D3ElevatorRubble>(level, 30, Sprites.GreyRubble);
				// A rubble piece is attempted every 10 ticks, within the default 0..9600 window.
				spawnDelays = new Pattern<int>(10);
			}

			protected override void Spawn() {

				// Requires the level's vars to be a D3Elevator; rubble goes on its particle layer
				// rather than on this sprite's layer.
				var same = (D3Elevator) level.vars;

				delay = spawnDelays.GetNext();
				pool.PlaceParticle(PositionAlongBottom(), same.ParticleLayer);
			}

		}

		private class RandomEnemySpawner : Spawner {

			private readonly Pool<ReuseSprite>[] allPools;

			public RandomEnemySpawner(Level level, TextureSprite self) : base(level, self) {
				var torquePool = Pool.Populate<D3ElevTorque>(level, 2, "Enemies\\Torque\\spr_Torque_100x70", 100, 70);
				var moltPool = Pool.Populate<D3ElevatorMolt>(level, 2, "levels\\level2\\molt", 112, 112);
				var gawkPool = Pool.Populate<D3ElevGawk>(level, 2, Sprites.Gawk);
				allPools = new[] {
					torquePool,
					gawkPool,
					moltPool
				};
				spawnDelays = new Pattern<int>(1200);
				spawnRange = new Range(1200, 9600);
			}

			protected override void Spawn() {

				delay = spawnDelays.GetNext();

				float foreVelocity = 0 + Utility.Randomize(2f);

				// Chooses a pool first. If that pool has no free sprite, the spawn is skipped with
				// no fallback to the other pools.
				var pool = allPools.GetRandomItem();

				var spawnPos = PositionAlongBottom();

				var option = pool.PlaceParticle(spawnPos, self.Layer);

				if (!option.HasValue) return;

				var spawnedSprite = option.Value;
				var animator = spawnedSprite.MustGetAnimator<BaseParticle>();
				// Random speed, with a heading within ±90° of angle zero.
				animator.SetVelocity(foreVelocity, Rad.Between(-(float)Rad.PiOverTwo, (float)Rad.PiOverTwo));
			}

		}

		private class BladeSpawner : Spawner {

			public BladeSpawner(Level level, TextureSprite self) : base(level, self) {
				pool = Pool.Populate<D3ElevBlade>(level, 3, "Levels\\Hazards\\spr_blade_119x119", 119, 119);
				spawnDelays = new Pattern<int>(400);
			}

			protected override void Spawn() {
				delay = spawnDelays.GetNext();

				var option = pool.PlaceParticle(
					level.cam.x - 200 + Utility.Randomize(400),
					level.cam.Bottom() + 100,
					self.Layer
				);

				if (option.HasValue) {
					var reuseSprite = option.Value;
					var animator = reuseSprite.MustGetAnimator<D3ElevBlade>();

					// The sign of a random value picks a launch angle of -135° or -45°, at speed
					// 4.
					var angle = Rad.FromDeg(Utility.Randomize(1f) < 0f ? -135 : -45);
					animator.SetVelocity(4, angle);
				}
			}

		}

		private readonly MetallicChunkSpawner metals;
		private readonly BoulderSpawner boulders;
		private readonly RubbleSpawner rubble;
		private readonly RandomEnemySpawner animals;
		private readonly OwlStatueSpawner statues;

		private readonly D3ElevatorSideBlade bladeLeft;
		private readonly D3ElevatorSideBlade bladeRight;

		/// <summary>
		/// All sub-spawners share this sprite and therefore its layer. Nothing runs until active is
		/// set true.
		/// </summary>
		public D3ElevBoulderSpawner(Level level, TextureSprite self) : base(level, self) {
			metals = new MetallicChunkSpawner(level, self);
			rubble = new RubbleSpawner(level, self);
			boulders = new BoulderSpawner(level, self);
			animals = new RandomEnemySpawner(level, self);
			statues = new OwlStatueSpawner(level, self);
			bladeLeft = CreateSideBlade();
			bladeRight = CreateSideBlade();
			active = false;
		}

		/// <summary>
		/// The statue spawner looks up the StatueSetPiece among the level's interactors, so its
		/// setup waits for content loading.
		/// </summary>
		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();
			statues.LoadAdditionalContent();
		}

		/// <summary>
		/// Switching stage stops updates to the four rising spawners and the blades. Live rubble,
		/// boulder and metal sprites are destroyed one tick later through Delay rather than inside
		/// the loops over ActiveParticles. Enemies already spawned are left alone.
		/// </summary>
		public void NoMoreBoulders() {
			CurrentStage = Stage.SpawningStatues;

			foreach (var part in rubble.ActiveParticles) {
				Delay(1, part.destroy);
			}

			foreach (var part in boulders.ActiveParticles) {
				Delay(1, part.destroy);
			}

			foreach (var part in metals.ActiveParticles) {
				Delay(1, part.destroy);
			}

			bladeLeft.self.destroy();
			bladeRight.self.destroy();
		}

		public void UpdateAt(uint ticks) {
			if (!active) return;
			switch (CurrentStage) {
				case Stage.SpawningRubble:
					metals.UpdateAt(ticks);
					rubble.UpdateAt(ticks);
					boulders.UpdateAt(ticks);
					animals.UpdateAt(ticks);
					// Both side blades are re-placed every tick while this stage runs.
					bladeLeft.Place(false);
					bladeRight.Place(true);
					break;
				case Stage.SpawningStatues:
					statues.UpdateAt(ticks);
					break;
			}
		}

		private D3ElevatorSideBlade CreateSideBlade() {
			var bladeSprite = TextureSprite.CreateSprite(level, "Levels\\Hazards\\spr_blade_119x119", 119, 119, 0, 0, self.Layer, true);
			var blade = new D3ElevatorSideBlade(level, bladeSprite);
			bladeSprite.AddAnimator(blade);
			return blade;
		}

		private class OwlStatueSpawner : Spawner {

			private TextureSprite statueSprite;

			public OwlStatueSpawner(Level level, TextureSprite self) : base(level, self) {
				// The first statue comes after 300 ticks of the statue stage, then one every 800.
				delay = 300;
				spawnDelays = new Pattern<int>(800);
				level.AddToInteractors(this);
			}

			public override void LoadAdditionalContent() {
				base.LoadAdditionalContent();
				// Takes the set piece's sprite and its defined rectangles and attaches the
				// OwlStatue behaviour to that same sprite.
				var setPiece = level.Interactors.Is<StatueSetPiece>();
				var statueBasePos = setPiece.self.Pos;
				var colRects = setPiece.self.definedRectangles.ToArray();
				statueSprite = setPiece.GetSprite();
				var statue = new OwlStatue(level, statueSprite);
				statue.SetCollisionRectangles(statueBasePos, colRects);
				statueSprite.AddAnimator(statue);
			}

			protected override void Spawn() {
				delay = spawnDelays.GetNext();

				var spawnX = (int)(level.cam.x - 120);
				var spawnY = level.cam.Bottom() + 300;
				var spawnRef = self.Layer;

				// The single statue sprite is reused. It is moved 300 below the camera and removed
				// from any layer that holds it, so it is never in two. It is then added to this
				// spawner's layer and reset.
				statueSprite.SetPosition(spawnX, spawnY);

				if (statueSprite.Layer != null) {
					statueSprite.Layer.RemoveSprite(statueSprite);
				}

				spawnRef.Add(statueSprite);
				statueSprite.MustGetAnimator<OwlStatue>().Reset();
			}

			/// <summary>
			/// Rising statue that shakes the camera by proximity, hurts the hero, reflects
			/// lightweight bullets and finally splits into seven fragments.
			/// </summary>
			private class OwlStatue : BaseParticle {
				private readonly PreciseCollisionChecker colChecker;
				private readonly TextureSprite[] parts;
				private readonly Vector2[] offsets;

				private Vector2[] colRectCenters;
				private Vector2[] colRectSizes;
				private Rad rotateSpeed;

				public OwlStatue(Level level, TextureSprite self) : base(level, self) {
					self.setOriginMiddle();
					self.SetOriginY(310);
					self.Shader = new FullColorShader(_spriteHandler, Color.White);
					// parts and offsets are index-matched: offsets[i] is where parts[i] sits
					// relative to the statue origin before rotation.
					parts = new TextureSprite[7];
					parts[0] = MakeSprite("01", 102, 173);
					parts[1] = MakeSprite("02", 103, 96);
					parts[2] = MakeSprite("03", 225, 255);
					parts[3] = MakeSprite("04", 145, 268);
					parts[4] = MakeSprite("05", 119, 291);
					parts[5] = MakeSprite("06", 401, 269);
					parts[6] = MakeSprite("10", 195, 175);

					offsets = new Vector2[7];
					offsets[0] = new Vector2(-185, -202);
					offsets[1] = new Vector2(34, -230);
					offsets[2] = new Vector2(-10, -135);
					offsets[3] = new Vector2(-184, -60);
					offsets[4] = new Vector2(184, -206);
					offsets[5] = new Vector2(0, 0);
					offsets[6] = new Vector2(-10, 135);
					colChecker = new PreciseCollisionChecker(level, self);
				}

				/// <summary>
				/// Stores each rectangle's centre as an offset from basePos, with distance and
				/// direction turned back into a vector (centre minus basePos), along with its size.
				/// </summary>
				public void SetCollisionRectangles(Vector2 basePos, Rectangle[] values) {
					colRectCenters = new Vector2[values.Length];
					colRectSizes = new Vector2[values.Length];
					for (int i = 0; i < values.Length; i++) {
						var rect = values[i];
						var center = rect.Center.AsVector2();
						var size = new Vector2(rect.Width, rect.Height);
						var dist = Geometry.PointDistance(basePos, center);
						var dir = Geometry.PointDirection(basePos, center);
						var offset = Geometry.ToVector(dist, dir);
						colRectCenters[i] = offset;
						colRectSizes[i] = size;
					}

				}

				private TextureSprite MakeSprite(string name, int width, int height) {
					var s = TextureSprite.CreateSprite(level, "levels\\level1\\dungeon_statue" + name, width, height, self.Layer, false);
					s.setOriginMiddle();
					s.AddAnimator(new OwlStatueFragment(level, s));
					return s;
				}

				public override void Update(Sprite parent) {
					base.Update(parent);

					if (!active) return;

					// The upward pull with 10% drag settles near -1.44 per tick, the fixed point
					// of v = 0.9·(v − 0.16).
					velocity.Y -= 0.16f;
					velocity *= 0.9f;

					//shake camera
					const int lowShake = 0;
					const int highShake = 12;
					
					const float lowDist = 100;//the distance at which we'll have max shake power
					const float highDist = 480;//the distance at which the shake starts.

					var camPos = level.cam.ViewRect.Center.Y;
					var dist = Geometry.Distance(ob.Y, camPos);

					//ensuring that dist is in between low and high dist.
					var clampedDist = Utility.Clamp(dist, lowDist, highDist);
					var distPos = (highDist - clampedDist) / (highDist - lowDist);
					var shake = lowShake + (highShake - lowShake) * distPos;

					// Within 10 px of the view centre the flash countdown restarts each tick. The
					// explosion happens when the countdown below reaches zero.
					if (dist < 10) flashDelay = 7;
					
					level.cam.SetWildShake(shake.Round(), 0.5f, 3);

					self.angle += (float)rotateSpeed;
					UpdatePos();
					if (flashDelay > 0) {
						flashDelay--;
						if (flashDelay <= 0) Explode();
					}
					self.UseEffect = flashDelay > 0;
					CheckCollisions();

				}

				private void CheckCollisions() {
					colChecker.RecalculateTransform();
					// The whole hero rect counts here, unlike fragments, which test only its
					// centre; contact costs 20.
					if (colChecker.CollidesWith(level.hero.collisionRect)) {
						level.heroMove.HurtPlayer(20, true);
					}
					foreach (var bullet in level.bulletList.Values) {
						var rect = bullet.collisionRect;
						if (!colChecker.CollidesWith(rect)) continue;
						// Only bullets carrying a LightweightBullet animator are reflected; other
						// bullets are left untouched.
						var enemBullet = bullet.TryGetAnimator<LightweightBullet>();
						if (enemBullet.HasValue) {
							var bla = enemBullet.Value;
							bla.Reflect(self);
						}
					}
				}

				private void Explode() {
					// remove this sprite and spawn all the body parts
					// and apply their individual spawn positions and velocities
					self.destroy();

					// Each part is placed by rotating its offset by the statue's current angle,
					// and is launched outward along that same direction.
					for (int i = 0; i < parts.Length; i++) {
						var part = parts[i];
						var offset = offsets[i];
						var dist = offset.Length();
						var offsetAngle = offset.GetAngle().AsRad();
						var ownAngle = offsetAngle + self.angle.AsRad();
						var offsetPos = Geometry.ToVector(dist, ownAngle);
						part.SetPosition(self.Pos + offsetPos);

						var behaviour = part.MustGetAnimator<OwlStatueFragment>();
						behaviour.SetAngle(self.angle.AsRad(), ownAngle);
						behaviour.Reset();

						// manual replacement since we don't have parenting system
						if (part.Layer != null) part.Layer.RemoveSprite(part);
						part.Layer = self.Layer;
					}
				}

				public override void Reset() {
					base.Reset();
					self.Recover();
					velocity.X = 0;
					// A slow fixed spin of 0.007 rad per tick, from a start angle of 1.5π + 0.3
					// rad.
					rotateSpeed = new Rad(0.007f);
					self.angle = (float)(Rad.Pi + Rad.PiOverTwo + new Rad(0.3f));
				}

				private class OwlStatueFragment : BaseParticle {
					private readonly PreciseCollisionChecker colChecker;

					private Rad rotateSpeed;

					public OwlStatueFragment(Level level, TextureSprite self) : base(level, self) {
						colChecker = new PreciseCollisionChecker(level, self);
						self.Shader = new FullColorShader(_spriteHandler, Color.White);
					}

					public void SetAngle(Rad angle, Rad moveAngle) {
						// Speed is 2 plus a random amount along the outward direction, and spin
						// restarts at zero.
						velocity = Geometry.ToVector(2 + Utility.Randomize(2), moveAngle);
						self.angle = (float)angle;
						rotateSpeed = new Rad(0);
					}

					public override void Update(Sprite parent) {
						base.Update(parent);
						velocity.Y -= 0.04f;
						velocity *= 0.98f;
						// Drag alone would slow fragments to a stop, so speed is floored at 2
						// while direction is kept.
						const int minSpeed = 2;
						var speed = velocity.Length();
						var angle = velocity.GetAngle();
						velocity = Geometry.ToVector(Utility.Max(speed, minSpeed), angle);
						self.angle += (float)rotateSpeed;
						UpdatePos();
						CheckCollisions();
						// Counts down every tick and may go negative; the shader effect shows only
						// while it is positive.
						flashDelay--;
						self.UseEffect = flashDelay > 0;
					}

					private void CheckCollisions() {
						colChecker.RecalculateTransform();
						var playerRect = level.hero.collisionRect;
						//rect with size one is very small
						var hitbox = playerRect
							.WithInflate(-playerRect.Width / 2, -playerRect.Height / 2)
							.WithWidth(1).WithHeight(1);

						if (colChecker.CollidesWith(hitbox)) {
							level.heroMove.HurtPlayer(20, true);
						}

						foreach (var bullet in level.bulletList.Values) {
							var rect = bullet.collisionRect;
							if (!colChecker.CollidesWith(rect)) continue;
							// Each overlapping bullet is destroyed, nudges the fragment 0.25 along
							// the bullet's angle, adds 0.0004 rad per tick of spin and flashes it
							// for 5 ticks.
							const float force = 0.25f;
							var velocityAngle = bullet.angle;
							rotateSpeed += new Rad(0.0004f);
							velocity += Geometry.ToVector(force, velocityAngle);
							flashDelay = 5;
							bullet.destroy();
						}
					}
				}
			}
		}
	}
}
