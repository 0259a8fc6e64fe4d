/*
 * Runs a scripted beam bombardment. Once the hero touches the trigger rectangle, the animator
 * releases its prebuilt beams one at a time on a fixed interval. Each beam flies in from about 800
 * px back along a shared angle, and a beam that has a collide area bursts into rocks, smoke, fire
 * and a camera shake when it strikes an obstacle tile. The outer class owns the beams and calls
 * their updates itself. Starting the attack sets a level flag; if that flag is already set at
 * construction, the trigger is destroyed and its aftermath is applied at once.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class AdventAttackExplosion : SpriteAnimator
	{
		private Option<List<string>> toRemove;

		/// <summary>
		/// Beams already released, in release order; its count is also the index of the next beam
		/// to release.
		/// </summary>
		private List<AdventAttackExplosion.Beam> activeOnes;

		/// <summary>
		/// Every beam, built up front in the constructor.
		/// </summary>
		private AdventAttackExplosion.Beam[] beams;

		/// <summary>
		/// Trigger area, the sprite's first defined rectangle; the hero's collision rect touching
		/// it starts the attack.
		/// </summary>
		private Rectangle insideRect;

		private bool started;

		/// <summary>
		/// Frames counted since the attack started.
		/// </summary>
		private int timer;

		private int interval;

		private int delay;

		public AdventAttackExplosion(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// Defaults are an interval of 20 frames, no delay, and three beams at 120 degrees.
			this.interval = args.GetMaybe<int>("interval").OrElse(20);
			this.delay = args.GetMaybe<int>("delay").OrElse(0);
			int beamCount = args.GetMaybe<int>("beams").OrElse(3);
			int angleDeg = args.GetMaybe<int>("angleDeg").OrElse(120);
			Option<string> deathEvent = args.GetMaybe<string>("deathEvent");
			bool extraBoom = args.GetMaybe<bool>("extraBoom").OrElse(false);
			Option<List<string>> toDestroy = args.GetMaybe<List<string>>("toDestroy");
			Deg deg = new Deg(angleDeg);
			Rad angle = deg.Rad;
			beams = new AdventAttackExplosion.Beam[beamCount];
			activeOnes = new List<AdventAttackExplosion.Beam>();
			insideRect = self.definedRectangles[0];
			for (int i = 0; i < beamCount; i++)
			{
				// Every beam shares speed 40, the angle and the death event; beams differ only in
				// their random start jitter when there is no death event.
				TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\sprHyperBeam_19x112", 19, 112, self.X, self.Y, level.spriteLayer, true);
				textureSprite.Alpha = 0f;
				textureSprite.setOriginBottom();
				// The sprite is taken off the sprite layer and given zero alpha, so it shows only
				// after Place; the outer Update then drives it directly.
				level.spriteLayer.Remove(textureSprite);
				AdventAttackExplosion.Beam item = new AdventAttackExplosion.Beam(level, textureSprite, 40f, angle, deathEvent)
				{
					ExtraBoom = extraBoom
				};
				beams[i] = item;
			}
			// Only the third beam gets the second defined rectangle as its collide area, so this
			// line needs at least three beams.
			beams[2].CollideArea = self.definedRectangles[1];
			// Flag index 1 is the one Update sets once the attack runs; if it is already
			// qualified, the trigger is removed and its aftermath is applied now.
			if (level.IsQualified(self, 1))
			{
				self.destroy();
				if (toDestroy.HasValue)
				{
					// The first entry names the layer and the rest name backdrops, each looked up
					// as layer-name for a tile index; for example, ["walls", "a"] hides the tile
					// stored under "walls-a".
					List<string> entries = toDestroy.Value;
					string layerName = entries[0];
					using (var enumerator = entries.Skip(1).GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							string text = enumerator.Current;
							int index = level.storedBackdrops[layerName + "-" + text];
							level.layerDictionary[layerName].tiles[index].visible = false;
						}
					}
				}
				// An optional third defined rectangle gives a collision area to take out of the
				// level.
				Option<Rectangle> maybeRect = Option.GetMaybe(self.definedRectangles, 2);
				if (maybeRect.HasValue)
				{
					Rectangle removedArea = maybeRect.Value;
					level.col.RemoveCollisionArea(removedArea);
				}
			}
		}

		/// <summary>
		/// Releases a beam: it becomes visible on the animator's own layer and joins activeOnes, so
		/// Update drives it from then on.
		/// </summary>
		private void Place(AdventAttackExplosion.Beam beam)
		{
			beam.self.Alpha = 1f;
			beam.self.Layer = self.Layer;
			activeOnes.Add(beam);
		}

		public override void Update(Sprite parent)
		{
			TextureSprite hero = level.hero;
			bool running;
			// started latches, so once the hero overlaps insideRect the attack keeps running even
			// after the hero leaves.
			this.started = running = (this.started || this.insideRect.Intersects(hero.collisionRect));
			if (running)
			{
				level.Flag(this.self, 1);
				this.timer++;
				// The next beam goes out when timer is past delay and a multiple of interval,
				// until all are out; with delay 30 and interval 20, beams go out at frames 40, 60
				// and 80.
				if (this.timer > this.delay && this.timer % this.interval == 0 && this.activeOnes.Count != this.beams.Length)
				{
					AdventAttackExplosion.Beam beam = this.beams[this.activeOnes.Count];
					this.Place(beam);
				}
			}
			// Released beams update here every frame, because they are not on the sprite layer.
			foreach (AdventAttackExplosion.Beam activeBeam in activeOnes)
			{
				activeBeam.Update(activeBeam.self);
			}
		}

		/// <summary>
		/// One projectile that moves by move each frame; inside its collide area it sweeps pixel by
		/// pixel for obstacle tiles and explodes on contact.
		/// </summary>
		private class Beam : SpriteAnimator
		{
			private ParticleCreator rocks;
			private HitlinesCreator hitlineCreator;
			private SpriteList upperLayer;
			/// <summary>
			/// Float position, copied to the sprite at the end of each update.
			/// </summary>
			private Vector2 pos;
			private Vector2 move;
			/// <summary>
			/// Length of move, which is how many pixels the wall sweep covers per frame.
			/// </summary>
			private float movePerStep;
			private Option<Rectangle> collideArea;
			private Option<string> maybeDeathEvent;

			public Option<Rectangle> CollideArea
			{
				set
				{
					this.collideArea = value;
				}
			}

			public bool ExtraBoom { get; set; }

			public Beam(Level level, TextureSprite self, float speed, Rad angle, Option<string> deathEvent)
				: base(level, self)
			{
				// The death event is registered with the level here and only started when this
				// beam hits a wall.
				this.maybeDeathEvent = deathEvent;
				this.maybeDeathEvent.Try(delegate(string str)
				{
					LevelCreator.AddEvent(level, str);
				});
				// The drawn angle is the travel angle minus 90 degrees.
				self.angle = angle.Angle - Geometry.Rad(90);
				this.move = Geometry.ToVector(speed, angle);
				this.movePerStep = this.move.Length();
				// The start point lies 800 px behind the anchor, against the direction of travel;
				// at speed 40 the beam reaches the anchor after 20 frames.
				Vector2 vector = self.Pos + Geometry.ToVector(-800f, Geometry.GetAngle(this.move));
				if (!deathEvent.HasValue)
				{
					// With no death event, each beam's start is shifted randomly on both axes, so
					// beams on the same path spread apart.
					vector.X += -100 + Utility.Randomize(200);
					vector.Y += -100 + Utility.Randomize(200);
				}
				this.pos = vector;
				self.SetPosition(this.pos);
				self.UpdateOffscreen = true;
				this.hitlineCreator = HitlinesCreator.GetOrNew(level);
				this.rocks = new ParticleCreator(level, "Levels\\Strato\\fallingRockSmall_28x22_strip6", 28, 22);
				this.rocks.Layer = self.Layer;
				this.rocks.LoadTexture();
				this.upperLayer = level.layerDictionary["aboveLayer"];
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				if (!this.active)
				{
					return;
				}
				// Walls are tested only while the floored position is inside the collide area;
				// otherwise the beam moves a full step unchecked.
				if (this.collideArea.SuchThat((Rectangle rect) => rect.Contains(Utility.Floor(this.pos.X), Utility.Floor(this.pos.Y))))
				{
					// The start position is tested first, so a beam already inside an obstacle
					// explodes without moving.
					bool hitWall = level.col.HasObstacleTile(Utility.Floor(this.pos.X), Utility.Floor(this.pos.Y));
					float stepped = 0f;
					Vector2 vector = this.move;
					vector.Normalize();
					// Steps one pixel at a time along the unit direction, up to movePerStep
					// pixels, so a 40 px move cannot skip a thin wall; a tile 13 px ahead stops
					// the beam after 13 steps.
					while (stepped < this.movePerStep && !hitWall)
					{
						this.pos += vector;
						stepped += 1f;
						hitWall |= level.col.HasObstacleTile(Utility.Floor(this.pos.X), Utility.Floor(this.pos.Y));
					}
					if (hitWall)
					{
						this.maybeDeathEvent.Try(delegate(string str)
						{
							LevelCreator.StartEvent(level, str);
						});
						this.BigExplode();
					}
				}
				else
				{
					this.pos += this.move;
				}
				this.self.SetPosition(this.pos);
			}

			/// <summary>
			/// Impact burst of rocks, smoke, a fire flare, an explosion cloud, hitlines, a screen
			/// shake and a white flash; active then turns false, so later updates return early.
			/// </summary>
			private void BigExplode()
			{
				if (!this.ExtraBoom)
				{
					this.CreateRock(20, null);
				}
				else
				{
					// ExtraBoom fans six bursts of 10 rocks along X at -100, -60, -20, 20, 60 and
					// 100 px, then restores X, giving 60 rocks instead of 20.
					this.self.X -= 100;
					this.CreateRock(10, null);
					this.self.X += 40;
					this.CreateRock(10, null);
					this.self.X += 40;
					this.CreateRock(10, null);
					this.self.X += 40;
					this.CreateRock(10, null);
					this.self.X += 40;
					this.CreateRock(10, null);
					this.self.X += 40;
					this.CreateRock(10, null);
					this.self.X -= 100;
				}
				float flashTime = 0.05f;
				int shakeTime = 10;
				level.cam.SetWildShake(shakeTime, 0.8f, 3, null);
				level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, flashTime);
				if (!this.ExtraBoom)
				{
					// In normal mode, smoke goes both ways along the sprite's axis.
					this.CreateSmoke(10, 0f, 2f, this.self.angle);
					this.CreateSmoke(10, 0f, 2f, this.self.angle + Geometry.Rad(180));
				}
				else
				{
					this.self.X -= 100;
					// In ExtraBoom mode, every smoke burst is pushed straight up.
					this.CreateSmoke(10, 0f, 2f, -Geometry.Rad(90));
					this.self.X += 40;
					this.CreateSmoke(10, 0f, 2f, -Geometry.Rad(90));
					this.self.X += 40;
					this.CreateSmoke(10, 0f, 2f, -Geometry.Rad(90));
					this.self.X += 40;
					this.CreateSmoke(10, 0f, 2f, -Geometry.Rad(90));
					this.self.X += 40;
					this.CreateSmoke(10, 0f, 2f, -Geometry.Rad(90));
					this.self.X += 40;
					this.CreateSmoke(10, 0f, 2f, -Geometry.Rad(90));
					this.self.X -= 100;
				}
				TextureSprite fireSprite = TextureSprite.CreateSprite(level, "Effects\\fireSpread_56x114_strip8", 56, 114, this.self.X, this.self.Y, this.self.Layer, true);
				// The origin sits at the frame's right edge and vertical middle, so the flare
				// turns about its end at the impact point.
				fireSprite.origin = new Vector2(56f, 57f);
				Vector2 value = Utility.AsVector2(fireSprite.Position);
				fireSprite.SetPosition(value);
				fireSprite.angle = this.self.angle + Geometry.Rad(90);
				LightweightAnimator lightweightAnimator = new LightweightAnimator(level, fireSprite, 8, 0.06f, false, true);
				fireSprite.AddAnimator(lightweightAnimator);
				// The destroyer removes the flare once its 8 frames have played.
				fireSprite.AddAnimator(new LightweightAnimatorDestroyer(level, fireSprite, lightweightAnimator, 8));
				// The very large zOrder places these effects above the other sprites on the layer.
				fireSprite.zOrder = 10000000;
				TextureSprite cloudSprite = TextureSprite.CreateSprite(level, "Effects\\explosionCloud_104x128_strip18", 104, 128, this.self.X, this.self.Y, this.self.Layer, true);
				cloudSprite.setOriginBottom();
				cloudSprite.angle = this.self.angle;
				lightweightAnimator = new LightweightAnimator(level, cloudSprite, 18, 0.06f, false, true);
				cloudSprite.AddAnimator(lightweightAnimator);
				cloudSprite.AddAnimator(new LightweightAnimatorDestroyer(level, cloudSprite, lightweightAnimator, 18));
				cloudSprite.zOrder = 10000000;
				this.hitlineCreator.PutSpriteOnLayer(this.self.X, this.self.Y, this.self.Layer, 4);
				this.self.destroy();
				AudioManager.PlaySound("DreadnoughtBeamImpact", "sndExplosionSmall");
				this.self.destroy();
				this.active = false;
			}

			/// <summary>
			/// Spawns amount rock particles one move step behind the beam, or at blewUp, that fly
			/// back along the incoming path, then spin, fade out and are deleted off screen.
			/// </summary>
			private void CreateRock(int amount, Point? blewUp = default(Point?))
			{
				Vector2 a = (blewUp != null) ? Utility.AsVector2(blewUp.Value) : (Utility.AsVector2(self.Position) - move);
				for (int i = 0; i < amount; i++)
				{
					TextureSprite sprite = rocks.GetSprite();
					sprite.SetPosition(a);
					sprite.LoadTexture();
					sprite.spriteID = "FlameParticle" + GameInfo.UniqueSpriteId;
					sprite.setOriginMiddle();
					sprite.Alpha = 1f;
					sprite.UpdateOffscreen = true;
					int speed = 4 + Utility.Randomize(4);
					// self.angle plus 90 is the travel angle; adding 180 reverses it, and 22.5
					// minus a random 45 spreads it into a cone; a blewUp point flips it forward
					// again.
					float angle = self.angle + Geometry.Rad(90) + Geometry.Rad(180) + Geometry.Rad(22.5f) - Utility.Randomize(Geometry.Rad(45));
					if (blewUp != null)
					{
						angle += Geometry.Rad(180);
					}
					Vector2 vector = Geometry.ToVector(speed, angle);
					ParticleMovement particleMovement = new ParticleMovement(level, sprite, false, vector.X, vector.Y, Utility.Randomize(0.5f), 0.16f + Utility.Randomize(0.04f))
					{
						rotateSpeed = -10f + Utility.Randomize(20f),
						frictionX = 0.02f
					};
					sprite.AddAnimator(particleMovement);
					sprite.AddAnimator(new FadeOutAndDestroy(level, sprite, 0.01f, 120, false));
					sprite.AddAnimator(new DeleteOffScreen(level, sprite));
					sprite.AddToLayer(level);
				}
			}

			/// <summary>
			/// Adds amount grey smoke puffs to the aboveLayer layer, scattered around the beam and
			/// pushed along angle with minForce plus a random part; negative gravity makes them
			/// rise, and they zoom out after 60 frames.
			/// </summary>
			private void CreateSmoke(int amount, float minForce, float randomForce, float angle)
			{
				for (int i = 0; i < amount; i++)
				{
					float force = minForce + Utility.Randomize(randomForce);
					float s = 0.3f + Utility.Randomize(1f);
					TextureSprite textureSprite = new TextureSprite(level.sprites, "Effects\\sprYellowSmoke_37x25", 37, 25);
					textureSprite.SpriteRenderer.loadTexture();
					textureSprite.setOriginBottom();
					this.upperLayer.AddSprite(textureSprite);
					textureSprite.Tint = new Color(180, 180, 180);
					textureSprite.SetScale(s);
					textureSprite.X = this.self.X + 60 - Utility.Randomize(120);
					textureSprite.Y = this.self.Y + 60 - Utility.Randomize(120);
					textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 7, 0.12f, false, false));
					OldZoomOutAndDestroy oldZoomOutAndDestroy = new OldZoomOutAndDestroy(level, textureSprite, 0.02f)
					{
						ZoomOutDelay = 60
					};
					textureSprite.AddAnimator(oldZoomOutAndDestroy);
					ParticleMovement particleMovement = new ParticleMovement(level, textureSprite);
					Vector2 vector = Geometry.ToVector(force, angle);
					particleMovement.gravity = -0.01f;
					particleMovement.frictionX = 0.01f;
					particleMovement.vspeed = vector.Y;
					particleMovement.hspeed = vector.X;
					textureSprite.AddAnimator(particleMovement);
				}
			}

			private void Explode()
			{
				TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\explosionCloud_104x128_strip18", 104, 128, this.self.X, this.self.Y, this.self.Layer, true);
				textureSprite.SetScale(3f);
				textureSprite.setOriginMiddle();
				LightweightAnimator animator = new LightweightAnimator(level, textureSprite, 18, 0.06f, true, false);
				textureSprite.AddAnimator(animator);
				self.destroy();
				this.active = false;
			}
		}
	}
}
