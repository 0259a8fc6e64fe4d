/*
 * Spawns raincloud sprites at this sprite's position. The first argument sets the mode: 0 (the
 * default) spawns nothing, and -1 spawns without limit on a timer whose length comes from the
 * second argument (default 300 ticks). Any other value keeps exactly one cloud alive, making a new
 * one once the last is deleted. The rounded angle picks a unit direction vector.
 */
using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class CloudHole : SpriteAnimator
	{
		private int spawnCooldown;
		private int spawnCooldownMax;
		private int maxCloudsToSpawn;
		private Vector2 cloudTargetVelocity;
		private bool IsPlugged;

		private Raincloud currentCloud;

		[Obsolete]
		public CloudHole(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			maxCloudsToSpawn = 0;
			spawnCooldownMax = 300;

			if(args.Length > 0 && !args[0].IsNull())
			{
				maxCloudsToSpawn = Parse.AsInt(args[0]);

				// The cooldown argument is read only when the count is -1, the only mode that
				// spawns on a timed interval.
				if(maxCloudsToSpawn == -1 && args.Length > 1 && !args[1].IsNull())
					spawnCooldownMax = Parse.AsInt(args[1]);
			}
			
			// The countdown starts full, so in timed mode the first cloud appears only after one
			// whole interval, for example 300 ticks by default.
			spawnCooldown = spawnCooldownMax;
			self.UpdateOffscreen = true;

			// Only angles that round to exactly 0, 90, 180 or 270 set a direction; any other angle
			// leaves the vector at zero.
			switch(self.angle.ToDegrees().Round())
			{
				case 0:
					cloudTargetVelocity = new Vector2(0, -1);
					break;
				case 90:
					cloudTargetVelocity = new Vector2(1, 0);
					break;
				case 180:
					cloudTargetVelocity = new Vector2(0, 1);
					break;
				case 270:
					cloudTargetVelocity = new Vector2(-1, 0);
					break;
			}
		}

		public override void Update(Sprite parent)
		{
			if(!IsPlugged && maxCloudsToSpawn != 0)
			{
				if(maxCloudsToSpawn == -1) //spawn infinite clouds
				{
					//Spawn clouds in specified interval
					spawnCooldown--;
					if(spawnCooldown <= 0)
					{
						spawnCooldown = spawnCooldownMax;

						TextureSprite spr = TextureSprite.CreateSprite(level, "raincloud", 95, 54, self.X, self.Y, level.spriteLayer);
						spr.AddAnimator(new Raincloud(level, spr));
					}
				}
				else
				{
					// The count is never decremented, so a value such as 3 behaves the same as 1:
					// one cloud at a time, replaced for as long as the hole exists.
					if(currentCloud == null || currentCloud.self.ShouldDelete())
					{
						TextureSprite spr = TextureSprite.CreateSprite(level, "raincloud", 95, 54, self.X, self.Y, level.spriteLayer);
						currentCloud = new Raincloud(level, spr);
						spr.AddAnimator(currentCloud);
					}
				}
			}

			base.Update(parent);
		}
	}
}
