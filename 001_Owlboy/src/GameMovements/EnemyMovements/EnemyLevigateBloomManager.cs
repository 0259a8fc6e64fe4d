/*
 * Spawns and tracks one-shot Levigate Bloom enemies while the hero stands in a trigger area. The
 * sprite needs two defined rectangles: index 0 is where the hero must be for the countdown to run,
 * and index 1 is the box on whose edges blooms appear. Each active Update ticks the countdown,
 * creates a bloom on a random edge when it runs out, and then drops tracked blooms whose sprites
 * are marked for deletion.
 */
namespace Owlboy.GameMovements.EnemyMovements;

using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.ScreenManagement.Animators;

public class EnemyLevigateBloomManager : SpriteAnimator
{
	/// <summary>
	/// Frames until the next spawn; it counts down only while the hero is inside rectangle 0, and
	/// it resets to 60 plus a random extra after each spawn.
	/// </summary>
	private int spawnTimer;
	private bool activeOnTouch;
	private bool verticalSpawn;
	private List<EnemyLevigateBloomOneTime> bloomList;

	public EnemyLevigateBloomManager(Level level, TextureSprite self)
		: base(level, self)
	{
		spawnTimer = 60;
		activeOnTouch = true;
		verticalSpawn = true;
		if (self.definedRectangles.Count < 2)
		{
			throw new ArgumentException("Define a patrolRect and a spawnRect");
		}

		bloomList = [];
		self.UpdateOffscreen = true;
	}

	public EnemyLevigateBloomManager(Level level, TextureSprite self, string[] args)
		: this(level, self)
	{
		// A first argument other than "true" switches spawning to the left and right edges; a
		// second argument of "false" leaves the trigger off until Activate is called.
		if (args.Length != 0)
		{
			verticalSpawn = (args[0] == "true");
		}

		if (args.Length > 1 && args[1] == "false")
		{
			activeOnTouch = false;
		}
	}

	public void Activate()
	{
		activeOnTouch = true;
	}

	/// <summary>
	/// The caller picks the position and the launch angle here; the sprite is created at the
	/// manager's position and then moved.
	/// </summary>
	public void SpawnBloom(int x, int y, int angle)
	{
		TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Enemies\\LevigateBloom\\spr_LevigateBloom_62x44_strip8", 62, 44, self.X, self.Y, level.spriteLayer);
		EnemyLevigateBloomOneTime enemyLevigateBloomOneTime = new(level, textureSprite);
		textureSprite.AddAnimator(enemyLevigateBloomOneTime);
		textureSprite.SetPosition(x, y);
		enemyLevigateBloomOneTime.Spawn(angle);
		bloomList.Add(enemyLevigateBloomOneTime);
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			TextureSprite hero = level.hero;
			if (activeOnTouch && hero.collisionRect.Intersects(self.definedRectangles[0]))
			{
				spawnTimer--;
				if (spawnTimer <= 0)
				{
					Rectangle rectangle = self.definedRectangles[1];
					int edge = Utility.Randomize(2);
					spawnTimer = 60 + Utility.Randomize(30);
					TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Enemies\\LevigateBloom\\spr_LevigateBloom_62x44_strip8", 62, 44, self.X, self.Y, level.spriteLayer);
					EnemyLevigateBloomOneTime enemyLevigateBloomOneTime = new(level, textureSprite);
					textureSprite.AddAnimator(enemyLevigateBloomOneTime);
					// Vertical mode puts blooms at a random X on the top or bottom edge, aimed at
					// 180 or 0 degrees; otherwise they go at a random Y on the left or right edge,
					// aimed at 90 or 270 degrees.
					if (verticalSpawn)
					{
						if (edge == 0)
						{
							textureSprite.SetPosition(rectangle.X + Utility.Randomize(rectangle.Width), rectangle.Top);
							enemyLevigateBloomOneTime.Spawn(Utility.ToRadians(180));
						}
						else
						{
							textureSprite.SetPosition(rectangle.X + Utility.Randomize(rectangle.Width), rectangle.Bottom);
							enemyLevigateBloomOneTime.Spawn(0f);
						}
					}
					else if (edge == 0)
					{
						textureSprite.SetPosition(rectangle.Left, rectangle.Y + Utility.Randomize(rectangle.Height));
						enemyLevigateBloomOneTime.Spawn(Utility.ToRadians(90));
					}
					else
					{
						textureSprite.SetPosition(rectangle.Right, rectangle.Y + Utility.Randomize(rectangle.Height));
						enemyLevigateBloomOneTime.Spawn(Utility.ToRadians(270));
					}

					bloomList.Add(enemyLevigateBloomOneTime);
				}
			}

			// Removing from a list inside its own foreach throws, so the scan breaks after each
			// removal and restarts until a full pass removes nothing.
			bool bloomRemoved = true;
			while (bloomRemoved)
			{
				bloomRemoved = false;
				foreach (EnemyLevigateBloomOneTime bloom in bloomList)
				{
					if (bloom.self.ShouldDelete())
					{
						bloomList.Remove(bloom);
						bloomRemoved = true;
						break;
					}
				}
			}
		}

		base.Update(parent);
	}

	public void DestroyBlooms()
	{
		foreach (EnemyLevigateBloomOneTime bloom in bloomList)
		{
			bloom.self.destroy();
		}

		bloomList.Clear();
	}
}
