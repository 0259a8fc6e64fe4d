/*
 * Spawns rolling boulders from a fixed point, one each time a frame countdown runs out. The
 * constructor reads the cooldown from args[0]. With more arguments it also sets an activation
 * area, either a defined rectangle or args[1..4] as edges, and can attach a cutscene; such a
 * spawner stays idle until the hero touches that area or its game flag already exists. While
 * activated, Update counts spawnTimer down and shows sand and sound near the end of each countdown
 * if the camera is close. At zero it resets the timer and calls SpawnBoulder, which builds the
 * boulder sprite and passes this spawner to its BoulderRollingMovement.
 */
using System.Collections.Generic;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.Movements;

public class BoulderRollingSpawner : SpriteAnimator
{
	/// <summary>
	/// Frames between spawns; replaced by args[0] in the constructor.
	/// </summary>
	private int spawnCooldown = 180;

	/// <summary>
	/// Decremented once per active Update; a boulder spawns when it reaches zero or below.
	/// </summary>
	private int spawnTimer;

	private bool activated;

	/// <summary>
	/// Frames until the next sand particle during the pre-spawn window; reset to 3 after each
	/// particle.
	/// </summary>
	private int sandTimer = 5;

	/// <summary>
	/// Area the hero must touch to activate a spawner that starts idle.
	/// </summary>
	private Rectangle rectangleChecker;

	private bool playCutscene;

	private string cutsceneName;

	/// <summary>
	/// When above zero, the spawns left before the spawner turns itself off; zero means spawning
	/// never stops.
	/// </summary>
	private int bouldersToSpawn;

	/// <summary>
	/// Sand starts once spawnTimer drops below this, and the sand sound plays when the timer equals
	/// it; raised to 90 when a cutscene is attached.
	/// </summary>
	private int minEffectTimer = 45;

	private TextureSprite currentBoulder;

	private bool _firstBoulderSpawned;

	private int numBoulders;

	/// <summary>
	/// Refreshed on every active Update; SpawnBoulder uses it to scale camera shake.
	/// </summary>
	private float distanceToCam;

	private Sprite sprCam;

	/// <summary>
	/// A camera position inside this area also counts as "in view" for effects and shake.
	/// </summary>
	private Rectangle updateRect;

	private List<Rectangle> shakeRects;

	/// <summary>
	/// args[0] must parse as an int. With a single argument the spawner starts active and
	/// self.definedRectangles[0] becomes updateRect, so that rectangle must exist.
	/// </summary>
	public BoulderRollingSpawner(SpriteHandler sprites, string[] args, TextureSprite self)
		: base(sprites, self)
	{
		sprCam = level.CameraSprite as TextureSprite;
		spawnCooldown = int.Parse(args[0]);
		spawnTimer = spawnCooldown;
		movementType = "BoulderRollingSpawner";
		activated = true;
		// Zero makes the first boulder spawn on the first active Update.
		spawnTimer = 0;
		updateRect = new Rectangle(self.X, self.Y, 1, 1);
		if (args.Length > 1)
		{
			activated = false;
			// A defined rectangle takes priority over coordinate arguments, and args[1] is then
			// read as the cutscene name.
			if (self.definedRectangles != null)
			{
				rectangleChecker = self.definedRectangles[0];
				if (level.CurrentPlayerInfo.gameFlags.ContainsKey(self.spriteID))
				{
					activated = true;
					spawnTimer = 0;
				}
				else
				{
					playCutscene = true;
					cutsceneName = args[1];
					_spriteHandler.AddCustomEvent(cutsceneName);
					minEffectTimer = 90;
				}
				return;
			}
			int left = int.Parse(args[1]);
			int top = int.Parse(args[2]);
			// args[3] and args[4] are the right and bottom edges, e.g. 100,200,300,260 gives a
			// 200x60 rectangle at (100,200).
			int width = int.Parse(args[3]) - left;
			int height = int.Parse(args[4]) - top;
			rectangleChecker = new Rectangle(left, top, width, height);
			if (level.CurrentPlayerInfo.gameFlags.ContainsKey(self.spriteID))
			{
				activated = true;
				spawnTimer = 0;
				return;
			}
			// In the coordinate form the cutscene name in args[5] is optional.
			if (args.Length <= 5)
			{
				return;
			}
			playCutscene = true;
			cutsceneName = args[5];
			_spriteHandler.AddCustomEvent(cutsceneName);
			minEffectTimer = 90;
		}
		else
		{
			updateRect = self.definedRectangles[0];
		}
	}

	/// <summary>
	/// Activates every FocusPointMovement already on the latest boulder, or adds and activates one
	/// if there is none. The spawner with ID "SpawnerBoulderPuzzle" gets 600/75 instead of 350/25.
	/// Does nothing before the first spawn.
	/// </summary>
	public void FocusOnCurrentBoulder()
	{
		bool hasFocusPoint = false;
		if (currentBoulder != null)
		{
			foreach (SpriteAnimator spriteAnimator in currentBoulder.SpriteAnimators)
			{
				if (spriteAnimator is FocusPointMovement focusPointMovement)
				{
					hasFocusPoint = true;
					focusPointMovement.ActivateAndFocus();
				}
			}
			if (!hasFocusPoint)
			{
				FocusPointMovement newFocusPoint = ((!(self.spriteID == "SpawnerBoulderPuzzle")) ? new FocusPointMovement(_spriteHandler, currentBoulder, 350, activeFromStart: true, 25, -1f, true) : new FocusPointMovement(_spriteHandler, currentBoulder, 600, activeFromStart: true, 75, -1f, true));
				currentBoulder.AddAnimator(newFocusPoint);
				newFocusPoint.ActivateAndFocus();
			}
		}
	}

	/// <summary>
	/// Forces a single spawn. Update's decrement turns activated off after it, and the boulder gets
	/// a numbered ID with no first-boulder focus point.
	/// </summary>
	public void SpawnOneBoulder()
	{
		activated = true;
		bouldersToSpawn = 1;
		_firstBoulderSpawned = true;
	}

	public override void Update(Sprite parent)
	{
		base.Update(parent);
		if (active && activated)
		{
			sprCam = level.CameraSprite;
			distanceToCam = Vector2.Distance(parent.Pos, sprCam.Pos);
			spawnTimer--;
			// The countdown runs even off-screen; only the sand and sound need the spawner near
			// the camera view or the camera inside updateRect.
			if (level.cam.IsCloseWithinView(parent.X, parent.Y) || updateRect.Contains(sprCam.Position))
			{
				// With cooldown 180 and minEffectTimer 45, sand appears over the last 44 frames of
				// each cycle, one particle every 3 frames.
				if (spawnTimer < minEffectTimer)
				{
					sandTimer--;
					if (sandTimer <= 0)
					{
						CreateSandEffect(parent);
						sandTimer = 3;
					}
				}
				if (spawnTimer == minEffectTimer)
				{
					Vector2 posA = self.Pos;
					Vector2 posB = sprCam.Pos;
					AudioManager.PlaySoundAtDist("BoulderSpawnerSand", "sndSand", posA, posB, 1000f, 400f, 0f);
				}
			}
			if (spawnTimer <= 0)
			{
				spawnTimer = spawnCooldown;
				SpawnBoulder();
				// The count is only touched when it is positive, so the default of zero keeps the
				// spawner running forever.
				if (bouldersToSpawn > 0)
				{
					bouldersToSpawn--;
					activated = bouldersToSpawn > 0;
				}
			}
		}
		else if (rectangleChecker.Intersects(level.hero.collisionRect))
		{
			// An idle spawner turns on when the hero touches rectangleChecker.
			activated = true;
			// Storing the flag under this sprite's ID makes the constructor start the spawner
			// active on later loads, with no cutscene.
			level.CurrentPlayerInfo.gameFlags.Add(parent.spriteID, 1);
			spawnTimer = 0;
			if (playCutscene)
			{
				level.availableEvents[cutsceneName].AddNextEvent(null, null);
				// With a cutscene, the first boulder waits 120 frames instead of appearing at
				// once.
				spawnTimer = 120;
			}
			else
			{
				spawnTimer = 0;
			}
		}
	}

	public void SpawnBoulder()
	{
		CameraMovement cam = level.cam;
		if (cam.IsCloseWithinView(self.X, self.Y) || updateRect.Contains(sprCam.Position))
		{
			// Shake falls off linearly with camera distance, e.g. 320 px gives 0.75 and a
			// wild-shake strength of (int)4.5 = 4. At 1280 px or more there is neither shake nor
			// rock burst.
			float shakeFactor = 1f - distanceToCam / 1280f;
			if (shakeFactor > 0f)
			{
				cam.SetWildShake((int)(6f * shakeFactor), 0.3f, 3);
				CreateRockSpawnEffect(self);
			}
		}
		TextureSprite sprite = TextureSprite.CreateSprite(_spriteHandler, "levels\\dungeon2\\boulderRolling_81x83", 81, 83, self.Pos, level.spriteLayer);
		sprite.setOriginMiddle();
		BoulderRollingMovement boulderRollingMovement = new BoulderRollingMovement(level, sprite, this);
		sprite.AddAnimator(boulderRollingMovement);
		currentBoulder = sprite;
		// The unique ID is overwritten below with a name based on this spawner's ID.
		sprite.spriteID = GameInfo.UniqueSpriteId;
		// The first boulder gets an inactive focus point and the fixed suffix "BoulderFirst";
		// later ones are suffixed with the running count.
		if (!_firstBoulderSpawned)
		{
			_firstBoulderSpawned = true;
			sprite.AddAnimator(new FocusPointMovement(_spriteHandler, sprite, 800, activeFromStart: false, 35, -1f, true));
			sprite.spriteID = self.spriteID + "BoulderFirst";
			level.AddToNpcList(sprite);
		}
		else
		{
			sprite.spriteID = self.spriteID + numBoulders;
		}
		level.AddToNpcList(sprite);
		numBoulders++;
	}

	/// <summary>
	/// Drops one stone particle within 25 px left or right of p and up to 10 px above it, falling
	/// with gravity and fading out.
	/// </summary>
	public void CreateSandEffect(Sprite p)
	{
		TextureSprite textureSprite = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprStalagmiteParticle_13x10_strip4", 13, 10);
		textureSprite.SpriteRenderer.loadTexture();
		textureSprite.setOriginMiddle();
		// One below int.MaxValue, so the particle draws above nearly everything else.
		textureSprite.zOrder = 2147483646;
		textureSprite.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
		TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(_spriteHandler, 1);
		textureSpriteAnimator.setAnimationDetails(0, 4, 0, 0, 0.12f);
		// With the animator inactive, the random frame picked below stays fixed.
		textureSpriteAnimator.active = false;
		textureSpriteAnimator.CurrentFrame = GameInfo.random.Next(4);
		textureSprite.AddAnimator(textureSpriteAnimator);
		FadeOutAndDestroy sprAnim = new FadeOutAndDestroy(_spriteHandler, 0.025f, textureSprite);
		textureSprite.AddAnimator(sprAnim);
		level.spriteLayer.AddSprite(textureSprite);
		textureSprite.X = p.X - 25 + GameInfo.random.Next(50);
		textureSprite.Y = p.Y - GameInfo.random.Next(10);
		ParticleMovement particleMovement = new ParticleMovement(_spriteHandler, textureSprite);
		particleMovement.rotateSpeed = (float)(-2.0 + 4.0 * GameInfo.random.NextDouble());
		particleMovement.vspeed = (float)(1.0 + 2.0 * GameInfo.random.NextDouble());
		particleMovement.gravity = 0.1f;
		textureSprite.AddAnimator(particleMovement);
	}

	/// <summary>
	/// Bursts 12 particles up to 50 px either side of p with a positional sound. Each particle's
	/// horizontal speed is its offset divided by 20, e.g. 40 px right moves at 2 px per frame
	/// outward and slows by friction. The particles go to layer 5, not spriteLayer.
	/// </summary>
	public void CreateRockSpawnEffect(Sprite p)
	{
		Vector2 posA = p.Pos;
		Vector2 posB = sprCam.Pos;
		AudioManager.PlaySoundAtDist("BoulderSpawnerSpawn", "sndScrewInPlace2", posA, posB, 1000f, 400f, 0f);
		for (int i = 0; i < 12; i++)
		{
			TextureSprite textureSprite = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprStalagmiteParticle_13x10_strip4", 13, 10);
			textureSprite.SpriteRenderer.loadTexture();
			textureSprite.setOriginMiddle();
			textureSprite.zOrder = 2147483646;
			textureSprite.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
			TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(_spriteHandler, 1);
			textureSpriteAnimator.setAnimationDetails(0, 4, 0, 0, 0.12f);
			textureSpriteAnimator.active = false;
			textureSpriteAnimator.CurrentFrame = GameInfo.random.Next(4);
			textureSprite.AddAnimator(textureSpriteAnimator);
			FadeOutAndDestroy sprAnim = new FadeOutAndDestroy(_spriteHandler, 0.025f, textureSprite);
			textureSprite.AddAnimator(sprAnim);
			level.listOfLayers[5].AddSprite(textureSprite);
			textureSprite.X = p.X + (50 - GameInfo.random.Next(100));
			textureSprite.Y = p.Y - GameInfo.random.Next(10);
			ParticleMovement particleMovement = new ParticleMovement(_spriteHandler, textureSprite);
			particleMovement.rotateSpeed = (float)(-4.0 + 8.0 * GameInfo.random.NextDouble());
			particleMovement.vspeed = 2f + (float)(1.0 * GameInfo.random.NextDouble());
			particleMovement.hspeed = (textureSprite.X - p.X) / 20f;
			particleMovement.frictionX = 0.025f;
			particleMovement.gravity = 0.1f;
			textureSprite.AddAnimator(particleMovement);
		}
	}
}
