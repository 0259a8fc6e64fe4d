/*
 * Spawns one arm monster at a time at its own position. While the hero's collision box lies inside
 * the sprite's defined rectangles, or anywhere if it has none, a countdown runs from the delay in
 * args[0]; at zero it creates an EnemyArmMonster, then waits until that monster's sprite is marked
 * for deletion before counting again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ArmMonsterSpawner : SpriteAnimator
	{
		const string Texture = "Enemies\\ArmMonster\\spr_ArmMonster_180x192";
		const int Width = 180;
		const int Height = 192;

		readonly int delayTime;
		int timeUntilSpawn;
		string eventName;
		EnemyArmMonster currentlySpawned;
		
		public ArmMonsterSpawner(Level level, TextureSprite self) 
			: this(level, self, new[] { "500" })
		{ }
		
		public ArmMonsterSpawner(Level level, TextureSprite self, string[] args)
			: base(level, self)
		{
			// A second argument of "cutsceneControlled" starts the spawner inactive; a third names
			// an event that is loaded here and stored as each spawned sprite's eventOnDestroy.
			if (args.Length > 1 && args[1] == "cutsceneControlled")
			{
				active = false;
			}

			if (args.Length > 2)
			{
				eventName = args[2];
				LevelCreator.LoadEvent(level, eventName);
			}
			
			delayTime = Parse.AsInt(args[0]);
			timeUntilSpawn = delayTime;
			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active) { return; }

			if (currentlySpawned != null)
			{
				if (currentlySpawned.self.ShouldDelete())
				{
					currentlySpawned = null;
				}

				return;
			}
			
			Rectangle heroCollBox = level.hero.collisionRect;
			bool inArea = self.definedRectangles == null || Geometry.ContainedInRects( heroCollBox, self.definedRectangles );

			// The countdown advances only while the hero is in the area and pauses, not resets,
			// when the hero leaves; with the default 500 the first spawn comes after 500 in-area
			// updates.
			if (inArea && timeUntilSpawn > 0)
			{
				timeUntilSpawn--;
				if (timeUntilSpawn == 0)
				{
					timeUntilSpawn = delayTime;
					EnemyArmMonster spawned = SpawnArmMonster();
					currentlySpawned = spawned;
				}
			}
		}

		public EnemyArmMonster SpawnArmMonster()
		{
			TextureSprite spawned = TextureSprite.CreateSprite(level, Texture, Width, Height, self.X, self.Y, self.Layer);
			spawned.spriteID = self.spriteID + GameInfo.UniqueSpriteId;
			spawned.AlterableStrings["eventOnDestroy"] = eventName;

			var armMonster = new EnemyArmMonster(level, spawned);
			spawned.AddAnimator(armMonster);
			level.AddToEnemyList(spawned);
			return armMonster;
		}
	}
}
