/*
 * Releases chase bombs around an animated hole sprite while the sprite is active. Bombs come from
 * two sources: a counted burst from its own shared pool of 10, started by StartBombSpawn, and a
 * steady stream pulled from the level's AlarmSystem every 45 frames while Spawning is true. Each
 * bomb is unfolded at the hole's position plus a random offset, 60 times a length of 1 plus a
 * random amount, at an angle near the hole's angle plus 90 degrees, then set to "Appearing" with
 * zero velocity. LoadAdditionalContent must run before the stream starts, because it finds the
 * AlarmSystem.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ChaseBombHole : SpriteAnimator
	{
		public ChaseBombHole(Level level, TextureSprite self) : base(level, self)
		{
			self.CreateAnimations(level, 4, true, null);
			self.DefineAnimation(1, "closed", -1, 0, 0.12f, -1, null);
			self.DefineAnimation(10, 0, 0, 0.06f, 2, "opening", null);
			self.DefineAnimation(1, "opened", -1, 0, 0.12f, -1, null);
			self.DefineAnimation(5, 0, 0, 0.06f, 0, "close", null);
			// The dictionary indexer throws if the level has no "aboveLayer", so the constructor
			// fails for such levels.
			aboveLayer = level.layerDictionary["aboveLayer"];
			bombPool = Pool.SharedSprites<ChaseBomb>("chasebomb", level, 10, "Enemies\\Chasebomb\\spr_ChaseBomb_58x56", 58, 56);
			level.AddToInteractors(this);
		}

		public override void LoadAdditionalContent()
		{
			// Takes the first interactor that is an AlarmSystem; it supplies bombs for the
			// Spawning stream.
			alarmSystem = Utility.First<AlarmSystem>(level.Interactors.Equals<AlarmSystem>());
		}

		public void StartBombSpawn(int numberOfBombs)
		{
			bombsToSpawn = numberOfBombs;
			// Each burst bomb also resets this to 45, so the stream cannot fire again until 45
			// frames after the burst ends.
			timer = 45;
		}

		public bool Spawning { get; set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			if (bombsToSpawn > 0)
			{
				// When the pool has no free bomb, nothing is placed and bombsToSpawn is not
				// decremented, so the same bomb is tried again next frame.
				Option<ReuseSprite> maybeBomb = bombPool.PlaceParticle(self.X, self.Y, aboveLayer);
				if (maybeBomb.HasValue)
				{
					ReuseSprite bombSprite = maybeBomb.Value;
					ChaseBomb chaseBomb = bombSprite.MustGetAnimator<ChaseBomb>();
					// The base angle is the hole's angle plus 90 degrees minus 20 degrees, plus a
					// random amount up to 40 degrees.
					Vector2 spread = Geometry.ToVector(1f + Utility.Randomize(1f), self.angle + Geometry.Rad(90) - Geometry.Rad(20) + Utility.Randomize(Geometry.Rad(40)));
					Vector2 unfoldPos = self.Pos + spread * 60f;
					chaseBomb.UnfoldAt(unfoldPos);
					chaseBomb.SetState("Appearing");
					chaseBomb.SetVelocity(Vector2.Zero);
					bombsToSpawn--;
				}
				// Reset on every frame a burst is pending, even when no bomb was placed.
				timer = 45;
			}
			if (Spawning)
			{
				// Counts down only while Spawning; at zero one bomb is requested and the count
				// restarts at 45.
				timer--;
				if (timer <= 0)
				{
					Option<ReuseSprite> maybeBomb = alarmSystem.GetMaybeBomb(self.X, self.Y, aboveLayer);
					if (maybeBomb.HasValue)
					{
						ReuseSprite bombSprite = maybeBomb.Value;
						ChaseBomb chaseBomb = bombSprite.MustGetAnimator<ChaseBomb>();
						Vector2 spread = Geometry.ToVector(1f + Utility.Randomize(1f), self.angle + Geometry.Rad(90) - Geometry.Rad(20) + Utility.Randomize(Geometry.Rad(40)));
						Vector2 unfoldPos = self.Pos + spread * 60f;
						chaseBomb.UnfoldAt(unfoldPos);
						chaseBomb.SetState("Appearing");
						chaseBomb.SetVelocity(Vector2.Zero);
					}
					timer = 45;
					return;
				}
			}
			else
			{
				// Because the timer is held at 0 while not spawning, the first frame with Spawning
				// true takes it to -1 and releases a bomb at once.
				timer = 0;
			}
		}

		private int timer;

		private int bombsToSpawn;

		private AlarmSystem alarmSystem;

		private SpriteList aboveLayer;

		private Pool<ReuseSprite> bombPool;
	}
}
