/*
 * A bush that rustles when the hero or the gunner sprite moves through it, and that holds flies
 * that scatter on contact. Flies are created around the bush into flyList, the flies still tied to
 * it, and spawnedFlyList, the flies it created. When a fly count is set, Update regularly replaces
 * one spawned fly whose sprite is marked for deletion. If a "CaveWindManager" npc's rectangles
 * overlap the bush, the bush loops its sway at a wind-driven speed instead of rustling on contact.
 * With a target list, scattered flies receive targets in turn and are released from the bush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
public class StratoBush : SpriteAnimator
{
	public StratoBush(Level level, TextureSprite self) : base(level, self)
	{
		self.CreateAnimations(level, 1, true, null);
		self.DefineAnimation(8, 1, 0, 0.08f, -1, "", null);
		// BrushBush only restarts the rustle while the bush is on frame 7, so starting there lets
		// the first contact rustle.
		self.Animator.CurrentFrame = 7;
		self.SetCollisionDefinition(0, 0, 64, 50);
		flyList = new List<ShrubberyFlyMovement>();
		// The first replacement check waits 240 updates; later checks come every 180.
		spawnFlyCooldown = 240;
	}

	public StratoBush(Level level, TextureSprite self, string[] args) : this(level, self)
	{
		// args[0] is the fly count, parsed with int.Parse, which throws on text that is not a
		// number. args[1] onward are fly target names.
		if (args.Length > 0 && !Utility.IsNull(args[0]))
		{
			numberOfFlies = int.Parse(args[0]);
		}
		if (args.Length > 1 && !string.IsNullOrEmpty(args[1]))
		{
			nextTargetList = args.Skip(1).ToList();
		}
	}

	public override void LoadAdditionalContent()
	{
		// CreateFly adds to spawnedFlyList, so the list must exist before any fly is created.
		// Flies made here are not loaded or light-registered by this method, unlike in SpawnFlies
		// and SpawnNewFly.
		if (numberOfFlies > 0)
		{
			spawnedFlyList = new List<ShrubberyFlyMovement>();
			for (int i = 0; i < numberOfFlies; i++)
			{
				CreateFly();
			}
		}
		if (level.npcList.ContainsKey("CaveWindManager"))
		{
			windManager = level.npcList["CaveWindManager"].GetAnimator<CaveWindManager>();
			bool insideWind = false;
			// The wind manager is kept only when one of its defined rectangles overlaps the bush's
			// collision rectangle; otherwise the field is cleared and contact rustling applies.
			foreach (Rectangle r in windManager.self.definedRectangles)
			{
				if (self.collisionRect.Intersects(r))
				{
					insideWind = true;
					break;
				}
			}
			if (insideWind)
			{
				self.Animator.active = true;
				self.Animator.setAnimLoops(0, -1);
				self.Animator.setAnimationSpeed(0, 0.2f);
			}
			else
			{
				windManager = null;
			}
		}
		base.LoadAdditionalContent();
	}

	public void SpawnFlies(int number)
	{
		// Overwrites numberOfFlies, so any positive number also switches on the periodic
		// replacement in Update.
		numberOfFlies = number;
		if (spawnedFlyList == null)
		{
			spawnedFlyList = new List<ShrubberyFlyMovement>();
		}
		for (int i = 0; i < number; i++)
		{
			ShrubberyFlyMovement fly = CreateFly();
			fly.LoadAdditionalContent();
			MovementCreator.RegisterLightSource(fly.Light, level);
		}
	}

	public ShrubberyFlyMovement CreateFly()
	{
		// Places the fly 16 px plus a random distance of up to 24 px from the bush's position, at
		// a random angle. Example: a distance of 20 at 90 degrees gives (X, Y + 20).
		int length = 16 + Utility.Randomize(24);
		float angle = Utility.ToRadians((float)Utility.Randomize(360));
		int x = (int)(self.X + length * Math.Cos(angle));
		int y = (int)(self.Y + length * Math.Sin(angle));
		TextureSprite sprite = TextureSprite.CreateSprite(level, "Effects\\fly_3x3_strip9", 3, 3, x, y, level.layerDictionary["darknessLayer"], true);
		sprite.zOrder = 1000000;
		ShrubberyFlyMovement flyMove = new ShrubberyFlyMovement(level, sprite, self, false);
		sprite.AddAnimator(flyMove);
		flyList.Add(flyMove);
		spawnedFlyList.Add(flyMove);
		return flyMove;
	}

	public void SpawnNewFly()
	{
		ShrubberyFlyMovement fly = CreateFly();
		fly.LoadAdditionalContent();
		MovementCreator.RegisterLightSource(fly.Light, level);
		// A fly spawned out of view appears silently; only an on-screen bush plays sounds,
		// restarts its rustle and scatters the new fly.
		if (self.IsInsideView(level))
		{
			AudioManager.PlaySound("StratoBushSpawnNewFly", "sndBeeDie", -16f);
			AudioManager.PlaySound("StratoBushSpawnNewFly2", "bushes", 0f);
			self.Animator.setAnimationSpeed(0, 0.08f + Utility.Randomize(0.03f));
			self.Animator.setAnimation(0, true, 0);
			fly.Scatter();
		}
	}

	public void AddFly(ShrubberyFlyMovement flyMove)
	{
		flyList.Add(flyMove);
	}

	public int NumberOfFlies()
	{
		return flyList.Count;
	}

	/// <summary>
	/// Finds the fly nearest to (x, y). The starting distance of 10000 means that if every fly is
	/// farther away, the first fly in the list is killed.
	/// </summary>
	public void KillClosestFly(int x, int y)
	{
		if (flyList.Count > 0)
		{
			float closestDistance = 10000f;
			ShrubberyFlyMovement closestFly = flyList[0];
			foreach (ShrubberyFlyMovement fly in flyList)
			{
				float distance = Geometry.PointDistance(x, y, fly.self.X, fly.self.Y);
				if (distance < closestDistance)
				{
					closestDistance = distance;
					closestFly = fly;
				}
			}
			KillFly(closestFly);
		}
	}

	public void SetTarget(string targetName)
	{
		// Replaces the whole target list with a single name.
		nextTargetList = new List<string>
		{
			targetName
		};
	}

	public void KillFly(ShrubberyFlyMovement fly)
	{
		// The fly leaves flyList only. It stays in spawnedFlyList, where Update's replacement
		// check looks for deleted sprites.
		fly.Kill();
		flyList.Remove(fly);
	}

	private void BrushBush()
	{
		// A rustle already in progress is not restarted; only a bush at rest on frame 7 reacts.
		if (self.Animator.CurrentFrame != 7)
		{
			return;
		}
		// Picks one of the numbered bush sounds. A sound that is already playing is stopped first,
		// so it starts over.
		int soundIndex = 1 + Utility.Randomize(5);
		string soundName = "bush" + soundIndex.ToString();
		if (AudioManager.isSoundPlaying(soundName))
		{
			AudioManager.stopSound(soundName);
		}
		AudioManager.PlaySound("StratoBushBrushBush", soundName, 0f);
		self.Animator.setAnimationSpeed(0, 0.08f + Utility.Randomize(0.03f));
		// Plays the sway once at a slightly random speed, in contrast to the endless loop used in
		// wind.
		self.Animator.setAnimLoops(0, 1);
		self.Animator.setAnimation(0, true, 0);
	}

	public override void Update(Sprite parent)
	{
		// Nothing happens during cutscenes, not even fly replacement.
		if (active && !level.CutsceneIsPlaying)
		{
			if (numberOfFlies > 0)
			{
				spawnFlyCooldown--;
				if (spawnFlyCooldown <= 0 && self.IsInsideView(level))
				{
					spawnFlyCooldown = 180;
					// Replaces at most one fly per check. The break right after Remove also stops
					// the foreach from continuing over the changed list.
					foreach (ShrubberyFlyMovement spawnedFly in spawnedFlyList)
					{
						if (spawnedFly.self.ShouldDelete())
						{
							spawnedFlyList.Remove(spawnedFly);
							SpawnNewFly();
							break;
						}
					}
				}
			}
			TextureSprite hero = level.hero;
			PlatformMovement heroMove = level.heroMove;
			bool heroBrushing = false;
			// The hero counts as brushing only while overlapping the bush and moving horizontally
			// or with a nonzero gravity force.
			if (self.collisionRect.Intersects(hero.collisionRect) && (Utility.Abs(heroMove.horizontalSpeed) > 0f || Utility.Abs(heroMove.gravity.force) > 0f))
			{
				heroBrushing = true;
			}
			bool gunnerBrushing = false;
			TextureSprite sprGunner = level.sprGunner;
			if (sprGunner != null)
			{
				bool gunnerTouching = self.collisionRect.Intersects(sprGunner.DestinationRect);
				// The gunner counts as brushing when its destination rectangle overlaps the bush
				// and its position differs from EarliestX or EarliestY.
				gunnerBrushing = (gunnerTouching && (sprGunner.X != sprGunner.EarliestX || sprGunner.Y != sprGunner.EarliestY));
			}
			if (windManager != null)
			{
				// Example: a WindSpeed of 3.5 gives an animation speed of 0.2 - 0.1 = 0.1.
				self.Animator.setAnimationSpeed(0, 0.2f - windManager.WindSpeed / 35f);
			}
			if (heroBrushing || gunnerBrushing)
			{
				// A bush in wind is already swaying, so contact does not restart its rustle; its
				// flies still scatter.
				if (windManager == null)
				{
					BrushBush();
				}
				if (flyList.Count > 0)
				{
					AudioManager.PlaySound("StratoBushBeesScatter", "sndBeeDie", -16f);
					foreach (ShrubberyFlyMovement fly in flyList)
					{
						fly.Scatter();
						if (nextTargetList != null)
						{
							// Targets are handed out in turn. Example: with three flies and two
							// targets, the flies get A, B, A, and the index carries over to the
							// next scatter.
							fly.ChangeTarget(nextTargetList[currentTargetIndex]);
							currentTargetIndex++;
							if (currentTargetIndex >= nextTargetList.Count)
							{
								currentTargetIndex = 0;
							}
						}
					}
					if (nextTargetList != null)
					{
						// With targets, scattered flies are released from flyList but stay in
						// spawnedFlyList. Without targets, they stay and scatter again on the next
						// contact.
						flyList.Clear();
					}
				}
			}
		}
		base.Update(parent);
	}

	private List<ShrubberyFlyMovement> flyList;

	private List<ShrubberyFlyMovement> spawnedFlyList;

	private List<string> nextTargetList;

	private int numberOfFlies;

	private int currentTargetIndex;

	private int spawnFlyCooldown;

	private CaveWindManager windManager;

	private float oldWindSpeed;
}
}
