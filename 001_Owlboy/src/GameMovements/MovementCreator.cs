/*
 * Attaches behaviour animators to sprites while a level is being built. Each Create method sets up
 * one kind of map object: it adjusts the sprite's collision shapes, textures or animations, then
 * adds one or more SpriteAnimator objects through AddAnimator. The parameterless creators read the
 * static build context (currentSprite, currentArgs, currentAnim, currentCustomLayer,
 * buildingLevel), so the caller must fill these for each sprite before calling. Objects that fall
 * or walk get a Gravity from a CreateGravityMovement overload, which derives its edge detectors
 * from the sprite's collisionDefinition, so that box must be final beforehand. Map arguments
 * arrive as strings and go through int.Parse, float.Parse or bool.Parse, which throw on malformed
 * text, and several creators throw on purpose to reject an object type or a missing defined
 * rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.LightMovements;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;


namespace Owlboy.GameMovements {
	/// <summary>
	/// Every member is static, so the "current" and "building" fields form one build context shared
	/// by the whole program. One sprite has to be finished before the context is refilled for the
	/// next.
	/// </summary>
	public class MovementCreator {
		/// <summary>
		/// Picks the starting animation of the next bird. Because the field is static and nothing
		/// here resets it, the sequence 0, 1, 2, 0, ... continues across every bird created in the
		/// process.
		/// </summary>
		private static int _birdCounter;

		/// <summary>
		/// The sprite that the parameterless creators configure. It must be assigned before each
		/// such call, because those methods never check it for null.
		/// </summary>
		public static TextureSprite currentSprite;
		/// <summary>
		/// Animator of currentSprite, read by the elevator pirate, torch lightable, lava pillar
		/// door, Saunaman and Mandolyn creators and the free barb.
		/// </summary>
		public static TextureSpriteAnimator currentAnim;
		/// <summary>
		/// Raw map arguments for currentSprite. Many creators index into it without checking its
		/// length, so a missing entry raises IndexOutOfRangeException and a malformed number raises
		/// FormatException from the parse call.
		/// </summary>
		public static string[] currentArgs;
		public static SpriteList currentLayer;
		/// <summary>
		/// Index of the custom layer holding the sprite. The dreadnought creator reads this layer
		/// and the one before it, so there it must be at least 1. The fire pillar passes it, or the
		/// next index, on to its movement.
		/// </summary>
		public static int currentCustomLayer;
		public static string currentMovementName = null;

		/// <summary>
		/// The level under construction. Most creators take its SpriteHandler, collision map,
		/// sprite lists, hero and darkness control from here instead of from parameters.
		/// </summary>
		public static Level buildingLevel;
		/// <summary>
		/// Sprite handler read only by AddFlashShader; every other creator uses
		/// buildingLevel.sprites. It therefore has to be set separately before a flash shader is
		/// added.
		/// </summary>
		public static SpriteHandler buildingSprites;


		/// <summary>
		/// Adds the beehive behaviour and then gives the sprite's renderer a solid white
		/// FullColorShader. The renderer is cast with as, so a sprite without a
		/// TextureSpriteRenderer leaves renderer null here. The effect is loaded straight after the
		/// shader is assigned.
		/// </summary>
		public static void CreateBeehiveMovement() {
			var ts = currentSprite;
			string[] args = currentArgs;
			ts.AddAnimator(new BeehiveMovement(buildingLevel, ts, args));
			
			var renderer = ts.SpriteRenderer as TextureSpriteRenderer;
			renderer.shader = new FullColorShader(buildingLevel.sprites,"solidColor", Color.White);
			renderer.shader.LoadEffect();
		}
		
		/// <summary>
		/// Turns the sprite into a hidden pulse light. A radius is applied only when args[0] is
		/// non-empty and not "-1". args[1] switches the light off only when it is exactly "false";
		/// any other text, including "False", leaves it active.
		/// </summary>
		public static void CreateLightSourceMovement() {
			var ts = currentSprite;
			string[] args = currentArgs;
			ts.Visible = false;
			var lightSource = new PulseLight(buildingLevel, ts, false, 0f);
			if(args.Length >= 1 && !string.IsNullOrEmpty(args[0])) {
				if(args[0] != "-1") {
					// The same length is added as a radius, stored as the maximum and set as the
					// current radius, so "120" yields a light that starts at its full 120.
					int length = int.Parse(args[0]);
					lightSource.AddRadius(length);
					lightSource.MaxRadius = length;

					lightSource.SetRadius(length);
				}
				// This test sits inside the args[0] check, so an empty first argument also causes
				// args[1] to be ignored.
				if(args.Length >= 2) {
					lightSource.active = (args[1] != "false");
				}
			}
			
			ts.AddAnimator(lightSource);
		}
		
		/// <summary>
		/// Builds a throwable oil lamp. The sprite gets two 34×32 textures, a single unlit frame
		/// and an 11-frame lit strip, plus a two-slot animator matching them. OilLampLightable
		/// receives the PulseLight, that animator and the map args.
		/// </summary>
		public static void CreateOilLampLightMovement() {
			TextureSprite ts = currentSprite;
			var lightSource = new PulseLight(buildingLevel, ts, false, 0f);
			string[] args = currentArgs;
			ts.SetNewTexture(34, 32, new[] {"Levels\\DungeonPirate\\spr_OilLamp_34x32", "Levels\\DungeonPirate\\spr_OilLampLit_34x32_strip11"});
			// Collision box 32 wide, from 16 pixels above the origin down to the origin.
			ts.SetCollisionDefinition(new Rectangle(-16, -16, 32, 16));

			var anim = new TextureSpriteAnimator(buildingLevel.sprites, 2);
			// Slot 0 shows the one-frame unlit image; slot 1 plays the 11 lit frames at 0.15 per
			// frame.
			anim.setAnimationDetails(0, 1, 0, 0, 0f, -1, "", 0, null);
			anim.setAnimationDetails(1, 11, -1, 0, 0.15f, -1, "", 0, null);
			anim.active = true;
			ts.AddAnimator(anim);
			
			// The light is not registered with the darkness control here; it is handed only to
			// OilLampLightable.
			ts.AddAnimator(new OilLampLightable(buildingLevel, ts, lightSource, anim, args));

			// Added after the lightable behaviour. It gets no Gravity (null), a speed cap of 4,
			// and is marked throwable.
			PickUpItem throwableMovement = new PickUpItem(buildingLevel, ts, null, 0, 0, -1, false);
			throwableMovement.IsThrowable = true;
			throwableMovement.SpeedMax = 4.0f;
			ts.AddAnimator(throwableMovement);
		}

		/// <summary>
		/// Falls back to buildingLevel. Unlike RegisterLightSource it does not check
		/// darknessControl, so the level's DarknessControlMovement must already be installed or a
		/// NullReferenceException follows.
		/// </summary>
		public static void RegisterDarknessSource(DarknessSource darkness, Level level=null) {
			if (level == null) level = buildingLevel;
			level.darknessControl.AddDarknessSource(darkness);
		}
		/// <summary>
		/// When the level has no darkness control, the light is silently dropped rather than
		/// queued, so lights built before CreateDarknessControlMovement runs are never registered
		/// through this call.
		/// </summary>
		public static void RegisterLightSource(LightSource light, Level level=null) {
			if (level == null) level = buildingLevel;
			if (level.darknessControl != null) {
				level.darknessControl.AddLightSource(light);
			}
		}
		/// <summary>
		/// Creates a 256×256 light-circle sprite centred 52 pixels above the torch. It is wrapped
		/// in a PulseLight and passed to TorchLightable together with currentAnim and the level's
		/// current darknessControl, which may still be null at this point. The light sprite itself
		/// is not added to any layer here.
		/// </summary>
		public static void CreateTorchLightableMovement() {
			var ts = currentSprite;
			string[] args = currentArgs;
			TextureSprite lightSprite = new TextureSprite(buildingLevel.sprites, "spr_light_circle", 256, 256);
			lightSprite.LoadTexture();
			lightSprite.setOriginMiddle();
			lightSprite.X = ts.X;
			lightSprite.Y = ts.Y - 52;

			var lightSource = new PulseLight(buildingLevel, lightSprite, false, 0f);
			var anim = currentAnim;
			ts.AddAnimator(new TorchLightable(buildingLevel, ts, args, lightSource, anim, buildingLevel.darknessControl));
		}

		/// <summary>
		/// Installs the level-wide darkness controller and stores it on
		/// buildingLevel.darknessControl. Sprites built earlier saw a null controller:
		/// RegisterLightSource skipped them and chests got no light, so the map order decides which
		/// objects are lit.
		/// </summary>
		public static void CreateDarknessControlMovement() {
			TextureSprite ts = currentSprite;
			var darkness = new DarknessControlMovement(buildingLevel, ts, currentArgs);
			ts.AddAnimator(darkness);
			buildingLevel.darknessControl = darkness;
		}

		public static void CreateOwlboyMovement() {
			TextureSprite ts = currentSprite;
			ts.AddAnimator(new OwlboyFight(buildingLevel, ts));
		}
        
		/// <summary>
		/// Spawns the Mechanic as a follower only when the save's gunnerData contains "Mechanic"
		/// and no sprite with that ID is already in gunnerList or npcList. Repeated calls therefore
		/// do not create a second Mechanic.
		/// </summary>
		public static void CreateGunnerMechanic() {
			var level = buildingLevel;
			bool alreadyFollowing = false;
			foreach(Sprite sprite in level.gunnerList) {
				if(sprite.spriteID == "Mechanic") {
					alreadyFollowing = true;
				}
			}
			if(level.npcList.ContainsKey("Mechanic")) alreadyFollowing = true;
			if(!alreadyFollowing && level.CurrentPlayerInfo.gunnerData.ContainsKey("Mechanic")) {
				// Created at (-1000, -1000) on the main sprite layer with a 96×96 frame.
				var mechanic = TextureSprite.CreateSprite(level, "Characters\\Geddy\\spr_mechanic_96x96", 96, 96, -1000, -1000, level.spriteLayer);
				mechanic.spriteID = "Mechanic";
				mechanic.setOriginBottom();
				TextureSpriteAnimator mechanicAnims = AnimationCreator.CreateMechanicAnims(level.sprites, mechanic);
				mechanic.AddAnimator(mechanicAnims);
				// The animator has to be attached first, because CreateMechanicMovement passes
				// anims to several behaviours. LoadAdditionalContent then runs on every animator,
				// including the ones that call just added.
				CreateMechanicMovement(mechanic, mechanicAnims);
				foreach(var anim in mechanic.SpriteAnimators) {
					anim.LoadAdditionalContent();
				}
				level.AddToNpcList(mechanic);
				// Writes the Mechanic into slot 0 of gunnerList, replacing whatever sprite was
				// stored there.
				level.gunnerList[0] = mechanic;
				// storedSprites keeps the first sprite stored under an ID; an existing entry is
				// left unchanged.
				if(!level.storedSprites.ContainsKey(mechanic.spriteID)) {
					level.storedSprites[mechanic.spriteID] = mechanic;
				}
			}
		}

		/// <summary>
		/// Reuses an Alphonse already in npcList. A new one with gunner behaviour is built only
		/// when there is no entry, or when the entry is not a TextureSprite (the as cast then
		/// yields null).
		/// </summary>
		public static void CreateGunnerAlphonse() {
			var level = buildingLevel;
			TextureSprite alphonse = null;
			if(level.npcList.ContainsKey("Alphonse")) {
				alphonse = level.npcList["Alphonse"] as TextureSprite;
			}
			if(alphonse == null) {
				alphonse = TextureSprite.CreateSprite(level, "Levels\\Level2\\alphonsesheet115x110", 115, 110, -1000, -1000, level.spriteLayer);
				alphonse.spriteID = "Alphonse";
				alphonse.setOriginBottom();
				TextureSpriteAnimator alphonseAnims = AnimationCreator.CreateAlphonseAnims(level.sprites, alphonse);
				alphonse.AddAnimator(alphonseAnims);
				CreateAlphonseGunnerMovement(level, alphonse, alphonseAnims);
				foreach(var anim in alphonse.SpriteAnimators) {
					anim.LoadAdditionalContent();
				}
				level.AddToNpcList(alphonse);
				if(!level.storedSprites.ContainsKey(alphonse.spriteID)) {
					level.storedSprites[alphonse.spriteID] = alphonse;
				}
			} else {
				alphonse.MustGetAnimator<GunnerAlphonseMovement>();
			}
		}
		
		/// <summary>
		/// Same duplicate check as the Mechanic, with one exception: when the level flag
		/// ForceTwigSpawn equals 1, Twig is created even if he already follows the player or is
		/// missing from gunnerData.
		/// </summary>
		public static void CreateGunnerTwig() {
			var level = buildingLevel;
			bool alreadyFollowing = false;
			foreach(Sprite sprite in level.gunnerList) {
				if(sprite.spriteID == "Spiderguy") {
					alreadyFollowing = true;
				}
			}
			if(level.npcList.ContainsKey("Spiderguy")) alreadyFollowing = true;
			bool forceTwigSpawn = (level.Flags["ForceTwigSpawn"] == 1);
			if((!alreadyFollowing && level.CurrentPlayerInfo.gunnerData.ContainsKey("Spiderguy")) || forceTwigSpawn) {
				var twig = TextureSprite.CreateSprite(level, "Characters\\Twig\\spr_twig_128x128", 128, 128, -1000, -1000, level.spriteLayer);
				twig.spriteID = "Spiderguy";
				twig.setOriginBottom();
				var twigAnims = AnimationCreator.CreateSpiderAnims(level.sprites, twig);
				// The level's collision map, camera, lists and speech bubble layer are passed
				// along. The sprite ID "Spiderguy" set above is what the duplicate check looks
				// for.
				CreateSpiderguyGunnerMovement(level, twig, level.collisions, level.cam, level.sprites, level.spriteLayer, level.hero, twigAnims, level.bulletList, level.enemyList, level.obstacleList, level.gameEvents, level.availableEvents, level.layerDictionary["speechBubbleLayer"], level.shadowRender);
				foreach(var anim in twig.SpriteAnimators) {
					anim.LoadAdditionalContent();
				}
				level.AddToNpcList(twig);
				if(!level.storedSprites.ContainsKey(twig.spriteID)) {
					level.storedSprites[twig.spriteID] = twig;
				}
			}
		}

		/// <summary>
		/// Same spawn rule as the Mechanic, keyed on "Kernelle". Kernelle's behaviours are built by
		/// CreateKernelleGunnerMovement after her animator is attached.
		/// </summary>
		public static void CreateGunnerKernelle() {
			var level = buildingLevel;
			bool alreadyFollowing = false;
			foreach(Sprite sprite in level.gunnerList) {
				if(sprite.spriteID == "Kernelle") {
					alreadyFollowing = true;
				}
			}
			if(level.npcList.ContainsKey("Kernelle")) alreadyFollowing = true;
			if(!alreadyFollowing && level.CurrentPlayerInfo.gunnerData.ContainsKey("Kernelle")) {
				var kernelle = TextureSprite.CreateSprite(level, "sprkernelle100x100", 100, 100, -1000, -1000, level.spriteLayer);
				kernelle.spriteID = "Kernelle";
				kernelle.setOriginBottom();
				var kernelleAnims = AnimationCreator.CreateKernelleAnims(level.sprites, kernelle);
				kernelle.AddAnimator(kernelleAnims);
				CreateKernelleGunnerMovement(kernelle, level.collisions, level.cam, level.sprites, level.spriteLayer, level.hero, kernelleAnims, level.bulletList, level.enemyList, level.obstacleList, level.gameEvents, level.availableEvents, level.layerDictionary["speechBubbleLayer"], level.shadowRender);
				level.AddToNpcList(kernelle);
				if(!level.storedSprites.ContainsKey(kernelle.spriteID)) {
					level.storedSprites[kernelle.spriteID] = kernelle;
				}
			}
		}
		
		/// <summary>
		/// Swaps in the two four-frame house textures before attaching the house behaviour.
		/// </summary>
		public static void CreateOtusHouseMovement() {
			var ts = currentSprite;
			ts.SetNewTexture(294, 264, new[] {@"Levels\OtusHouse\spr_OtusHousePart1_294x264_strip4", @"Levels\OtusHouse\spr_OtusHousePart2_294x264_strip4"});
			ts.AddAnimator(new OtusHouseMovement(buildingLevel, ts));
		}
		
		/// <summary>
		/// Needs a defined rectangle from the map editor, and only the first one's height is used.
		/// A 64×480 rectangle, for example, gives a 480-pixel waterfall.
		/// </summary>
		public static void CreateWaterfallRepeatableMovement() {
			var ts = currentSprite;
			var level = buildingLevel;
			if(ts.definedRectangles == null) {
				throw new ArgumentException("Define a rect for how high this waterfall should be. Waterfall stops at lowest coord in rect.");
			}
			int height = ts.definedRectangles[0].Height;
			ts.AddAnimator(new WaterfallRepeatable(level, level.sprites, ts, height));
		}

		/// <summary>
		/// Bottom origin with the X origin moved to 24. The collision box is 32×32, from 48 to 16
		/// pixels above the origin.
		/// </summary>
		public static void CreateBushMovement() {
			var ts = currentSprite;
			ts.setOriginBottom();
			ts.SetOriginX(24);
			ts.SetCollisionDefinition(new Rectangle(-16, -48, 32, 32));
			ts.AddAnimator(new BushMovement(buildingLevel.sprites, ts));
		}
		
		/// <summary>
		/// The floor blocks movement through one obstacle box, a fixed 320×128 rectangle centred
		/// horizontally that ends at the origin. args[0] and args[1] must both exist.
		/// </summary>
		public static void CreateDestructableFloorMovement() {
			var ts = currentSprite;
			ts.collisionDefinition = new Rectangle(-160, -128, 320, 128);
			ts.ObstacleCollisionList = new Rectangle[1];
			ts.ObstacleCollisionList[0] = ts.collisionDefinition;
			string[] args = currentArgs;

			// Assigning X and Y to themselves runs their setters again. Elsewhere in this class
			// that is used to refresh derived collision data after collisionDefinition changes.
			ts.X = ts.X;
			ts.Y = ts.Y;

			ts.AddAnimator(new DestructableFloor(buildingLevel, ts, args[0], args[1]));
		}

		public static void CreateSnowflakeSpawnerMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new SnowflakeSpawner(buildingLevel, ts));
		}

		/// <summary>
		/// Always throws, so any map still placing this object stops loading with this message.
		/// </summary>
		public static void CreateMolstromBattleMovement() {
			throw new Exception("Molstrom battle is obsolete. Please remove from maps.");
		}

		public static void CreateShockPlugMovement() {
			var ts = currentSprite;
			// args[0] must be an integer and becomes the plug's starting charge.
			int currentCharge = int.Parse(currentArgs[0]);
			ts.AddAnimator(new ShockPlug(buildingLevel, ts, currentCharge));
		}
		public static void CreateEnemyPirateElevatorMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new EnemyPirateElevatorMovement(buildingLevel, ts, currentAnim));
		}

		public static void CreatePirateMinionBlueMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new PirateMinionBlueMovement(buildingLevel, ts));
		}
		/// <summary>
		/// Tells the game that we are inside or outside.
		/// </summary>
		public static void CreateInsideCheckerMovement() {
			// The checker is added only while the flag named in args[1] is missing from the
			// player's gameFlags. The area is the first defined rectangle, or else args[2..5] read
			// as left, top, right, bottom: 100,50,300,250 becomes a 200×200 rectangle at (100,50).
			var level = buildingLevel;
			var ts = currentSprite;
			string[] args = currentArgs;
			string cameraEvent = args[0];
			string flag = args[1];
			Rectangle rect = new Rectangle(0,0,0,0);

			if(ts.definedRectangles != null) {
				rect = ts.definedRectangles[0];
			}
			else {
				int x = int.Parse(args[2]);
				int y = int.Parse(args[3]);
				int width = int.Parse(args[4])-x;
				int height = int.Parse(args[5])-y;

				rect = new Rectangle(x,y,width,height);
			}

			if(!level.CurrentPlayerInfo.gameFlags.ContainsKey(flag)) {
				InsideCheckerMovement moveThing = new InsideCheckerMovement(buildingLevel.sprites, ts, cameraEvent, flag, rect);
				ts.AddAnimator(moveThing);
			}
		}

		/// <summary>
		/// args[0] equal to "true" makes the point immortal, args[1] is its priority and args[2]
		/// its distance. args[3] is a percentage turned into a multiplier ("150" gives 1.5);
		/// without it the multiplier is -1.
		/// </summary>
		public static void CreateFocusPointMovement() {
			var level = buildingLevel;
			var ts = currentSprite;
			string[] args = currentArgs;
			
			bool immortal = (args[0] == "true");
			int focusPriority = int.Parse(args[1]);
			int distance = int.Parse(args[2]);
			float multiplier = -1f;
			if(args.Length > 3) {
				multiplier = (float.Parse(args[3])/100f);
			}

			var focusPoint = new FocusPointMovement(buildingLevel.sprites, ts, focusPriority, immortal, distance, multiplier);
			// A fifth argument, when present, is parsed and written into focusPointPriority after
			// construction, replacing the value from args[1].
			if(args.Length > 4) {
				var shrinkFactor = int.Parse(args[4]);
				focusPoint.focusPointPriority = shrinkFactor;
			}
			ts.AddAnimator(focusPoint);
		}

		public static void CreateBoulderWebbedMovement() {
			var movement = new BoulderWebbedMovement(buildingLevel, currentSprite, currentArgs);
			currentSprite.AddAnimator(movement);
		}

		/// <summary>
		/// args[0] is the starting charge; args[1] is passed on as the name of the desired object.
		/// </summary>
		public static void CreatePuzzleTorchMovement() {
			var level = buildingLevel;
			var ts = currentSprite;
			string[] args = currentArgs;

			int currentCharge = int.Parse(args[0]);
			string desiredObj = args[1];

			PuzzleTorch puzzleTorch = new PuzzleTorch(buildingLevel, ts, desiredObj, currentCharge);
			ts.AddAnimator(puzzleTorch);
		}

		/// <summary>
		/// bool.Parse accepts "true" or "false" in any letter case and throws on anything else,
		/// such as "1". Every argument after the third becomes a hit event, in order.
		/// </summary>
		public static void CreateHazardActivatedPillarMovement() {
			var level = buildingLevel;
            var sprite = currentSprite;
            var movementArgs = currentArgs;

            bool shouldDamage = bool.Parse(movementArgs[0]);
            float damageCooldown = float.Parse(movementArgs[1]);
            bool isActive = bool.Parse(movementArgs[2]);
            string[] hitEvents = movementArgs.Skip(3).ToArray();

			HazardActivatedPillar pillar = new HazardActivatedPillar(level, sprite, shouldDamage, damageCooldown, hitEvents) {active = isActive};
            sprite.AddAnimator(pillar);
		}

		/// <summary>
		/// The emitter is fixed at the sprite's position at the moment of creation, with the values
		/// 120 and 0.4π. With at least one argument, it is active only when args[0] is exactly "1";
		/// without arguments it keeps its own default.
		/// </summary>
		public static void CreateChimneySmokeEmitterMovement(Level level, TextureSprite ts, SmokeParticleController chimneySmokeParticles, string[] movementArgs) {
			ChimneySmokeEmitter movement = new ChimneySmokeEmitter(level, chimneySmokeParticles, 120, ts.X, ts.Y, (float)(Math.PI * 0.4f));
			if(movementArgs.Length > 0) {
				movement.active = ((movementArgs[0] == "1"));
			}
			ts.AddAnimator(movement);
		}

		/// <summary>
		/// Builds the Mechanic's behaviour stack in this order: gravity, a disabled LookAtHero, the
		/// Geddy pickup, his bullet particles, then MechanicMovement, which receives the gravity,
		/// the pickup and anims. Two levels, recognised by file name, add scripted checks.
		/// </summary>
		public static void CreateMechanicMovement(TextureSprite t, TextureSpriteAnimator anims) {
			var level = buildingLevel;
			var sprites = level.sprites;
			var heroMove = level.heroMove;
			var hero = level.hero;
			var gameEvents = level.gameEvents;
			var availableEvents = level.availableEvents;
			t.setOriginBottom();
			t.collisionDefinition = new Rectangle(-13, -50, 22, 46);
			// With the box (-13,-50,22,46) and offset 0, the bottom detector starts at Y -4 and
			// the side strips are 43 high, starting at Y -49.
			var mechanicGrav = CreateGravityMovement(level, t, 0);
			// The detectors are then recalculated once more for the same sprite with offset 0.
			mechanicGrav.RecalculateDetectors(t, 0);
			mechanicGrav.ShadowRender = level.shadowRender;
			t.AddAnimator(mechanicGrav);
			LookAtHero mechanicLook = new LookAtHero(level, t, hero);
			mechanicLook.active = false;
            t.AddAnimator(mechanicLook);
            
			PickUpGeddy mechPickup = new PickUpGeddy(level, t, mechanicGrav, anims, "teleport_mechanic", 18, -16, 0);
			t.AddAnimator(mechPickup);

			BulletParticles mechBP = new BulletParticles(sprites, level.spriteLayer, 20, "mechanicBullet2", 38, 31, 0, 5, -1, 0, 0, 1, 500, 1, level.enemyList, level.collisions, level.bulletList, new Rectangle(-3, -3, 6, 7), 0f, true, false, false, true, 0, false, false, "", 0f, 1f);
			t.AddAnimator(mechBP);
			
			var mech = new MechanicMovement(sprites, mechanicGrav, anims, mechPickup, t, level.dustParticles, 0);
			t.AddAnimator(mech);
			// On firstSettlement the Mechanic also gets a gawk checker, a PlayerAboveYChecker for
			// "mechanic_saved" at Y 230 and a totem-pole check, and the custom event
			// "vellie_pirate_attack" is registered.
			if(level.fileName == "firstSettlement") {
				MechanicCheckGawks mechCheckGawks = new MechanicCheckGawks(sprites, gameEvents, availableEvents, level.enemyList);
				t.AddAnimator(mechCheckGawks);
				PlayerAboveYChecker mechCheckSaved = new PlayerAboveYChecker(sprites, t, gameEvents, availableEvents, "mechanic_saved", 230, false);
				t.AddAnimator(mechCheckSaved);
				
				t.AddAnimator(new MechanicCheckForIncomingTotempole(sprites, t, anims));

				level.sprites.AddCustomEvent("vellie_pirate_attack");
			}
			
			// Here the checker is attached to the hero rather than the Mechanic, with event
			// "mechanic_cloud_entrance" and Y value 368.
			if(level.fileName == "cloud_entrance") {
				PlayerAboveYChecker mechRushTalkChecker = new PlayerAboveYChecker(sprites, hero, gameEvents, availableEvents, "mechanic_cloud_entrance", 368, false);
				level.hero.AddAnimator(mechRushTalkChecker);
			}
		}

		/// <summary>
		/// Gunner-only Alphonse: gravity with the level's shadow renderer, his four-frame bullet
		/// strip, then GunnerAlphonseMovement, which shares the gravity and anims. That last
		/// movement is returned to the caller.
		/// </summary>
		public static GunnerAlphonseMovement CreateAlphonseGunnerMovement(Level level, TextureSprite t, TextureSpriteAnimator anims) {
			t.SetCollisionDefinition(new Rectangle(-12, -74, 24, 63));
			var gunnerGravity = CreateGravityMovement(level, t, 0);
			gunnerGravity.ShadowRender = level.shadowRender;
			t.AddAnimator(gunnerGravity);
			
			BulletParticles alphonseBP = new BulletParticles(level.sprites, level.spriteLayer, 20, "alphonseBullet_strip4", 32, 20, 0, 4, -1, 0, 0, 1, 500, 1, level.enemyList, level.collisions, level.bulletList, new Rectangle(-3, -3, 6, 7), 0f, true, false, false, true, 0, false, false, "", 0f, 1f);
			t.AddAnimator(alphonseBP);
			
			var alphonse = new GunnerAlphonseMovement(level, gunnerGravity, anims, t);
			t.AddAnimator(alphonse);
			return alphonse;
		}

		/// <summary>
		/// Builds Alphonse for both roles at once: AlphonseMovement and GunnerAlphonseMovement
		/// share one gravity and animator, and the save decides which of the two is left active.
		/// Gravity stays active off-screen and his bullets get fire damage 1.
		/// </summary>
		public static GunnerAlphonseMovement CreateAlphonseMovement(TextureSprite t, TextureSpriteAnimator anims, SpriteList currentLayer) {
			var level = buildingLevel;
			var sprites = level.sprites;
			var hero = level.hero;
			var shadowRender = level.shadowRender;
			var tiles = level.collisions;
			var enemyList = level.enemyList;
			var bulletList = level.bulletList;
			t.SetCollisionDefinition(new Rectangle(-12, -74, 24, 63));
			var gunnerGravity = CreateGravityMovement(level, t, 0);
			gunnerGravity.ActiveOffScreen = true;
			gunnerGravity.ShadowRender = shadowRender;
			t.AddAnimator(gunnerGravity);
			// He starts facing the other way, through a horizontal flip.
			t.flipped = SpriteEffects.FlipHorizontally;
			BulletParticles alphonseBP = new BulletParticles(sprites, currentLayer, 20, "alphonseBullet_strip4", 32, 20, 0, 4, -1, 0, 0, 1, 500, 1, enemyList, tiles, bulletList, new Rectangle(-3, -3, 6, 7), 0f, true, false, false, true, 0, false, false, "", 0f, 1f);
            alphonseBP.SetFireDamage(1);
			t.AddAnimator(alphonseBP);
			var alphonse = new AlphonseMovement(sprites, t, gunnerGravity, anims, hero, currentLayer);
			t.AddAnimator(alphonse);
			var gunnerMovement = new GunnerAlphonseMovement(level, gunnerGravity, anims, t);
			t.AddAnimator(gunnerMovement);
			// If the save holds Alphonse as a gunner, outside the piratesOutsideVellie level, the
			// gunner role is switched on and "Alphonse" is removed from enemyList. Otherwise he
			// acts through AlphonseMovement and gets a focus point with priority 400, not
			// immortal, distance 25.
			if(level.CurrentPlayerInfo.gunnerData.ContainsKey("Alphonse") && level.fileName != "piratesOutsideVellie") {
				gunnerMovement.SetActive(true);
				alphonse.active = false;
				level.enemyList.Remove("Alphonse");
			} else {
				gunnerMovement.SetActive(false);
				alphonse.active = true;
				t.AddAnimator(new FocusPointMovement(sprites, t, 400, false, 25));
			}
			return gunnerMovement;
		}

		public static void CreateSpiderguyGunnerMovement(Level level, TextureSprite t, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites, SpriteList currentLayer, Sprite hero, TextureSpriteAnimator Anims, SortedList<string, Sprite> bulletList, SortedList<string, Sprite> enemList, SortedList<string, Sprite> obstacles, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, SpriteList speechBubbleLayer, ShadowRenderer shadowRenderer)
		{
			// Twig's 20×60 box starts 85 pixels above the origin. With offset 0 below, the bottom
			// detector sits at Y -25.
			t.SetCollisionDefinition(-10, -85, 20, 60);

			var gunnerGravity = CreateGravityMovement(level, t, 0);
			gunnerGravity.ShadowRender = buildingLevel.shadowRender;
			t.AddAnimator(gunnerGravity);
			
			// The pickup and GunnerSpiderguyMovement share this gravity and the passed animator;
			// the pickup offset is (16, -16).
			PickUpNPC twigPickup = new PickUpNPC(buildingLevel, t, gunnerGravity, Anims, "", 16, -16, 0);
			t.AddAnimator(twigPickup);
			
			GunnerSpiderguyMovement twig =
				new GunnerSpiderguyMovement(
					sprites, gunnerGravity, Anims, level.heroMove,
					twigPickup, currentLayer, t
				);
			t.AddAnimator(twig);
		}

		public static void CreateKernelleGunnerMovement(TextureSprite t, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites, SpriteList currentLayer, Sprite hero, TextureSpriteAnimator Anims, SortedList<string, Sprite> bulletList, SortedList<string, Sprite> enemList, SortedList<string, Sprite> obstacles, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, SpriteList speechBubbleLayer, ShadowRenderer shadowRenderer)
		{
			var level = buildingLevel;
			// Box 24×53 from 60 pixels above the origin. The gravity built next has offset 0, so
			// its bottom detector sits at Y -7 and the side strips are 50 high.
			t.collisionDefinition = new Rectangle(-12, -60, 24, 53);

			var gunnerGravity = CreateGravityMovement(level, t, 0);
			gunnerGravity.ShadowRender = level.shadowRender;
			t.AddAnimator(gunnerGravity);
			
			PickUpNPC kernellePickup = new PickUpNPC(level, t, gunnerGravity, Anims, "", 22, 16, 0);
			t.AddAnimator(kernellePickup);
			
			// Kernelle's six-frame 31×16 bullet strip. It is also passed to GunnerKernelleMovement
			// as its last argument.
			BulletParticles kernelleBP = new BulletParticles(
				sprites, currentLayer, 20, "Bullets\\sprBulletKernelle_31x16_strip6", 31, 16, 0, 6, -1, 0, 0, 1,
				500, 1, enemList, collisionMap, bulletList, new Rectangle(-3, -3, 6, 7),
				0f, true, false, false, true, 0, false, false, "", 0f, 1f
			);
			t.AddAnimator(kernelleBP);

			GunnerKernelleMovement kernelleGunner = new GunnerKernelleMovement(
				sprites, gunnerGravity, Anims, level.heroMove, kernellePickup, hero, bulletList, currentLayer, enemList, t, kernelleBP
			);
			t.AddAnimator(kernelleGunner);
		}
		
		public static void CreateLookAtHeroMovement(TextureSprite t, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites, SpriteList currentLayer, Sprite hero, SortedList<string, Sprite> obstacles, ShadowRenderer shadowRenderer)
		{
			// The first overload adds 13 pixels below the box, so this gravity reaches further
			// down than the offset-0 versions used for the gunners.
			Gravity npcGravity = CreateGravityMovement(sprites, t, collisionMap, obstacles);
			npcGravity.ShadowRender = shadowRenderer;
			t.AddAnimator(npcGravity);

			LookAtHero animLookAtHero = new LookAtHero(buildingLevel, t, hero);
			t.AddAnimator(animLookAtHero);
		}

		public static void CreateWalkRandomlyMovement(
			TextureSprite t, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites,
			SpriteList currentLayer, Sprite hero, SortedList<string, Sprite> obstacles,
			ShadowRenderer shadowRenderer, string[] args
		) {
			Gravity npcGravity = CreateGravityMovement(sprites, t, collisionMap, obstacles);
			npcGravity.ShadowRender = shadowRenderer;
			t.AddAnimator(npcGravity);

			// Takes the first attached animator that is an AnimationController. If there is none
			// yet, null is passed on. args[0] and args[1] are required integers.
			AnimationController animController = null;
			foreach(SpriteAnimator animator in t.SpriteAnimators) {
				animController = animator as AnimationController;
				if(animController != null) break;
			}

			RandomWalkingMovement animRandomLookRandomWalk =
				new RandomWalkingMovement(
					sprites, animController, npcGravity, int.Parse(args[0]), int.Parse(args[1])
				);
			t.AddAnimator(animRandomLookRandomWalk);
		}
		
		public static void CreateProfessorMovement(
			TextureSprite t, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites,
			SpriteList currentLayer, Sprite hero, SortedList<string, Sprite> obstacles,
			TextureSpriteAnimator anims, ShadowRenderer shadowRenderer
		) {
			// In any level whose name contains "dream", a single 64×64 still frame replaces the
			// sprite's texture before its behaviours are added.
			if(GameInfo.levelName.Contains("dream")) {
				t.SetNewTexture(64, 64, new[] { "professorStillFrame_64x64" });
			}
			
			Gravity npcGravity = CreateGravityMovement(sprites, t, collisionMap, obstacles);
			npcGravity.ShadowRender = shadowRenderer;
			t.AddAnimator(npcGravity);

			LookAtHero animLookAtHero = new LookAtHero(buildingLevel, t, hero);
			t.AddAnimator(animLookAtHero);

			ProfessorAnimationController animController = new ProfessorAnimationController(sprites, anims);
			t.AddAnimator(animController);
		}
		
		public static void CreateMentorMovement(Level level, TextureSprite self) {
			MentorMainMovement mentor = new MentorMainMovement(level, self);
			self.AddAnimator(mentor);
		}
		public static void CreateSpiderMovement(Level level, TextureSprite t, TextureSpriteAnimator anims, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites, SpriteList currentLayer, Sprite hero, SortedList<string, Sprite> obstacles, ShadowRenderer shadowRenderer) {
			// Box 48×55 starting 80 pixels above the origin; gravity offset 0, and the spider
			// animation controller also receives the gravity.
			t.SetCollisionDefinition(-24, -80, 48, 55);
			Gravity npcGravity = CreateGravityMovement(level, t, 0);
			npcGravity.ShadowRender = shadowRenderer;
			t.AddAnimator(npcGravity);

			SpiderAnimationController animController = new SpiderAnimationController(sprites, t, anims, npcGravity);
			t.AddAnimator(animController);
		}

		public static void CreateGawkMovement(
			TextureSprite t, Tile[,] collisionMap, TextureSpriteAnimator anims, CameraMovement camera,
			SpriteHandler sprites, SpriteList currentLayer, Sprite hero, SortedList<string, Sprite> enemyList,
			NormalExplosionCreator explosions, ShadowRenderer shadowRenderer, string[] args
		) {
			// This gravity does not use the overloads below. Its four detectors are placed by hand
			// as 1×1 points, platforms are ignored, and it stops off-screen. MaxPull is lowered to
			// 0.16 after the gravity is attached.
			Gravity npcGravity = new Gravity(sprites, collisionMap);
			npcGravity.ShadowRender = shadowRenderer;
			npcGravity.DelaySeconds = 0;
			npcGravity.detectorBottom = new Rectangle(-7, -2, 1, 1);
			npcGravity.detectorTop = new Rectangle(-7, -45, 1, 1);
			npcGravity.detectorRight = new Rectangle(14, -43, 1, 1);
			npcGravity.detectorLeft = new Rectangle(-9, -43, 1, 1);
			npcGravity.IgnorePlatforms = true;
			npcGravity.ActiveOffScreen = false;
			t.AddAnimator(npcGravity);

			npcGravity.MaxPull = 0.16f;


			int maxPeeks = 2;
			bool startInDarkness = false;
			// args[0] must exist; an empty string keeps the default of two peeks. args[1], when
			// present and non-empty, starts the gawk in darkness only if it parses to 1.
			if(args[0] != "")
				maxPeeks = int.Parse(args[0]);
			if( (args.Length > 1) && (args[1] != "") )
				startInDarkness = int.Parse(args[1]) == 1;

			FlyingEnemyMovement1 animRandomFlyMove2 =
				new FlyingEnemyMovement1(
					sprites, npcGravity, anims, hero, camera, t, enemyList, currentLayer,
					explosions, maxPeeks, startInDarkness
				);
			t.AddAnimator(animRandomFlyMove2);
		}
		
		/// <summary>
		/// args[0..3] are left, top, right, bottom of the spawn area, args[4] a radius, and
		/// args[5..6] the point used for the hero check. Everything from args[7] on is passed
		/// through unchanged.
		/// </summary>
		public static void CreateGawkSpawnerMovement() {
			var ts = currentSprite;
			string[] args = currentArgs;

			var x = int.Parse(args[0]);
			var y = int.Parse(args[1]);
			var width = int.Parse(args[2]) - x;
			var height = int.Parse(args[3]) - y;

			var radius = int.Parse(args[4]);
			var heroCheck = new Point(int.Parse(args[5]), int.Parse(args[6]));

			var area = new Rectangle(x, y, width, height);
			GawkSpawner gawkSpawner = new GawkSpawner(buildingLevel, ts, area, heroCheck, radius, args.Skip(7).ToArray());
			ts.AddAnimator(gawkSpawner);
		}
		public static void CreateSpikeballMovement(TextureSprite t, SpriteHandler sprites, Sprite hero, Tile[,] collisionMap, string[] args) {
			string[] position = null;
			SpikeballMovement anim = null;
			if(args.Length > 0) {
				// A direction word, in any case, makes the spikeball patrol. Gravity is attached
				// but inactive, and MoveBackAndForth runs at speed 3; its first flag is true for
				// RIGHT or DOWN, its second for RIGHT or LEFT. The patrol is linked to the
				// spikeball through anim.move.
				if(args[0].ToUpperInvariant() == "RIGHT" || args[0].ToUpperInvariant() == "LEFT" || args[0].ToUpperInvariant() == "UP" || args[0].ToUpperInvariant() == "DOWN") {
					anim = new SpikeballMovement(buildingLevel, t);
					Gravity npcGravity = CreateGravityMovement(sprites, t, collisionMap, null);
					npcGravity.active = false;
					t.AddAnimator(npcGravity);
					MoveBackAndForth moveThing = new MoveBackAndForth(sprites, t, 3f, args[0].ToUpperInvariant() == "RIGHT" || args[0].ToUpperInvariant() == "DOWN", npcGravity, args[0].ToUpperInvariant() == "RIGHT" || args[0].ToUpperInvariant() == "LEFT");
					t.AddAnimator(moveThing);
					anim.move = moveThing;
				}
			}
			// Direction words never contain ':', so this branch and the patrol branch cannot both
			// apply. A colon hands the whole args array to the position constructor; with neither
			// form, a plain SpikeballMovement is created.
			if(args.Length > 0 && args[0].Contains(":"))
				position = args;
			if(position != null) 
				anim = new SpikeballMovement(sprites.level, t, position);
			if(anim == null)
				anim = new SpikeballMovement(sprites.level, t);
			
			t.AddAnimator(anim);
		}
		
		public static void CreateFishMovement(TextureSprite t, SpriteHandler sprites, Sprite hero, Tile[,] collisionMap, TextureSpriteAnimator anims, string[] args) {
			// The box is shortened by 12 before the gravity reads it, so the detectors follow the
			// reduced height. The gravity is then switched off, and MoveBackAndForth runs at 0.5
			// with both flags true.
			t.collisionDefinition.Height -= 12;
			Gravity npcGravity = CreateGravityMovement(sprites, t, collisionMap, null);
			npcGravity.active = false;
			t.AddAnimator(npcGravity);
			// zOrder is set to the largest int value.
			t.zOrder = int.MaxValue;
			MoveBackAndForth moveThing = new MoveBackAndForth(sprites, t, 1f/2f, true, npcGravity, true);
			t.AddAnimator(moveThing);

			FlipSprite flipSprite = new FlipSprite(sprites);
			t.AddAnimator(flipSprite);
		}
		
		public static void CreateBirdMovement(TextureSprite t, SpriteHandler sprites, TextureSpriteAnimator anims) {
			// Birds take animations 0, 1, 2, 0, ... in creation order. Each moves through a
			// BulletMovement with an empty target list, the values 0.08 and -π/4 (−45°), and no
			// further target.
			anims.setAnimation(_birdCounter, true, 0);
			_birdCounter = (_birdCounter + 1) % 3;
			BulletMovement bm = new BulletMovement(sprites, new SortedList<string, Sprite>(), -1, 0, 0.08f, (float)((-1.0/4.0)*Math.PI), t, null);
			t.AddAnimator(bm);
		}

		public static void CreateTeapotMovement(
			TextureSprite t, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites,
			SpriteList currentLayer, Sprite hero, TextureSpriteAnimator Anims, SortedList<string, Sprite> bulletList,
			SortedList<string, Sprite> enemList, ShadowRenderer shadowRenderer
		) {
			var level = buildingLevel;
			TeapotMovement teaMove = new TeapotMovement(level, t);
			t.AddAnimator(teaMove);
		}

		public static Gravity CreateGravityMovement(SpriteHandler sprites, TextureSprite t, Tile[,] collisionMap, SortedList<string, Sprite> obstacles) {
			Gravity npcGravity = new Gravity(sprites, collisionMap);
			npcGravity.self = t;
			npcGravity.DelaySeconds = 0;
			// Detectors are thin strips around the box, with 13 pixels added below. For the box
			// (-12,-60,24,53), the bottom strip is (-12,6,24,2) and the top (-12,-60,24,2); the
			// sides are 2 wide at X 13 and -13, starting at Y -59 with height 63. They are
			// computed from the box as it stands now.
			npcGravity.detectorBottom = new Rectangle(t.collisionDefinition.X, t.collisionDefinition.Y + t.collisionDefinition.Height + 13, t.collisionDefinition.Width, 2);
			npcGravity.detectorTop = new Rectangle(t.collisionDefinition.X, t.collisionDefinition.Y, t.collisionDefinition.Width, 2);
			npcGravity.detectorRight = new Rectangle(t.collisionDefinition.X + t.collisionDefinition.Width + 1, t.collisionDefinition.Y + 1, 2, t.collisionDefinition.Height + 13 - 3);
			npcGravity.detectorLeft = new Rectangle(t.collisionDefinition.X - 1, t.collisionDefinition.Y + 1, 2, t.collisionDefinition.Height + 13 - 3);
			npcGravity.ObstacleList = obstacles;
			return npcGravity;
		}
		/// <summary>
		/// Like the above CreateGravityMovement except we make the assumption that the level we are currently building is the one this sprite belongs to, so we don't have to pass levels.
		/// </summary>
		public static Gravity CreateGravityMovement(TextureSprite t, Level level=null) {
			// Same detector layout as the first overload, including the 13 extra pixels. Sprites,
			// collisions and obstacles come from the level, which defaults to buildingLevel.
			if (level == null) level = buildingLevel;
			var sprites = level.sprites;
			var collisionMap = level.collisions;
			var obstacles = level.obstacleList;
			Gravity npcGravity = new Gravity(sprites, collisionMap);
			npcGravity.DelaySeconds = 0;
			npcGravity.self = t;
			npcGravity.detectorBottom = new Rectangle(t.collisionDefinition.X, t.collisionDefinition.Y + t.collisionDefinition.Height + 13, t.collisionDefinition.Width, 2);
			npcGravity.detectorTop = new Rectangle(t.collisionDefinition.X, t.collisionDefinition.Y, t.collisionDefinition.Width, 2);
			npcGravity.detectorRight = new Rectangle(t.collisionDefinition.X + t.collisionDefinition.Width + 1, t.collisionDefinition.Y + 1, 2, t.collisionDefinition.Height + 13 - 3);
			npcGravity.detectorLeft = new Rectangle(t.collisionDefinition.X - 1, t.collisionDefinition.Y + 1, 2, t.collisionDefinition.Height + 13 - 3);
			npcGravity.ObstacleList = obstacles;
			return npcGravity;
		}

		public static Gravity CreateGravityMovement(Level level, TextureSprite t, int heightOffset) {
			var sprites = level.sprites;
			var collisionMap = level.collisions;
			var obstacles = level.obstacleList;
			Gravity npcGravity = new Gravity(sprites, collisionMap);
			npcGravity.self = t;
			npcGravity.DelaySeconds = 0;
			// heightOffset takes the place of the fixed 13. With 0, the bottom strip starts
			// exactly at the box's lower edge and the side strips are 3 shorter than the box;
			// weights pass 2.
			npcGravity.detectorBottom = new Rectangle(t.collisionDefinition.X, t.collisionDefinition.Y + t.collisionDefinition.Height + heightOffset, t.collisionDefinition.Width, 2);
			npcGravity.detectorTop = new Rectangle(t.collisionDefinition.X, t.collisionDefinition.Y, t.collisionDefinition.Width, 2);
			npcGravity.detectorRight = new Rectangle(t.collisionDefinition.X + t.collisionDefinition.Width + 1, t.collisionDefinition.Y + 1, 2, t.collisionDefinition.Height + heightOffset - 3);
			npcGravity.detectorLeft = new Rectangle(t.collisionDefinition.X - 1, t.collisionDefinition.Y + 1, 2, t.collisionDefinition.Height + heightOffset - 3);
			npcGravity.ObstacleList = obstacles;
			return npcGravity;
		}
		
		/// <summary>
		/// Spawns amount smoke puffs around (x, y) on explosionLayer. Each puff fades out, drifts
		/// and destroys itself through its own animators; no reference to any puff is kept.
		/// </summary>
		public static void CreateDustCloud(int x, int y, int amount, int maxRadius, SpriteList explosionLayer) {
			var level = buildingLevel;
			int smokeWitdh = 37, smokeHeight = 25;
			for(int i = 0; i < amount; i++) {
				TextureSprite ts = new TextureSprite(buildingLevel.sprites, "sprSmoke_37x25", 37, 25);
				ts.SpriteRenderer.loadTexture();
				ts.setOriginBottom();
				explosionLayer.AddSprite(ts);
				// Next(2r) returns 0 to 2r-1, so each puff lands between x-r+1 and x+r (and
				// likewise on Y). With maxRadius 0 every puff sits at (x, y); a negative value
				// makes Next throw.
				ts.X = x + maxRadius - GameInfo.random.Next(maxRadius*2);
				ts.Y = y + maxRadius - GameInfo.random.Next(maxRadius*2);
				// The multiplier lies in [1, 2), so the 37×25 puff is drawn between 37×25 and,
				// after truncation, 73×49.
				var scaleMultiplier = 1.0f + (float)GameInfo.random.NextDouble();
				var scaleX = smokeWitdh * scaleMultiplier;
				var scaleY = smokeHeight * scaleMultiplier;
				ts.SetDestinationRectWidth((int)scaleX);
				ts.SetDestinationRectHeight((int)scaleY);

				var anim = new TextureSpriteAnimator(level.sprites, 1);
				anim.setAnimationDetails(0, 7, -1, 0, 0.12f, -1, "", 0, null);
				anim.active = true;
				anim.setAnimation(0, true, 0);
				// A random starting frame from 0 to 6 keeps the puffs out of step with each other.
				anim.CurrentFrame  = GameInfo.random.Next(7);
				ts.AddAnimator(anim);

				// Fade speed lies in [0.01, 0.03).
				float fadespeed = 0.01f + (float)(0.02f * GameInfo.random.NextDouble());
				FadeOutAndDestroy fadeMove = new FadeOutAndDestroy(level.sprites, fadespeed, ts);
				ts.AddAnimator(fadeMove);

				ParticleMovement particleMove = new ParticleMovement(level.sprites, ts);

				particleMove.gravity = 5.0f/1000.0f;
				// Vertical speed lies in (-2, -1] against a gravity of 0.005 and horizontal
				// friction of 0.05. Horizontal speed lies in (-2, 2].
				particleMove.vspeed = -(float)(1.0f + GameInfo.random.NextDouble() * 1.0f);
				particleMove.frictionX = 50f/1000f;

				particleMove.hspeed = (float)(2f - GameInfo.random.NextDouble() * 4f);

				ts.AddAnimator(particleMove);

			}
		}
		
		public static void CreateRockMovement(
			TextureSprite t, TextureSpriteAnimator Anims, bool loadAllTextures, bool isParticle,
			ShadowRenderer shadowRenderer
		) {
			// Always throws, so any map calling this old rock setup stops loading;
			// CreateRockMovement2 builds rocks instead.
			throw new Exception("The old rock movement has been removed.");
		}

		/// <summary>
		/// Builds a throwable rock in this order: gravity, PickUpItem, ThrowableRockMovement, then
		/// a BulletMovement that starts inactive. The ThrowableRockMovement is returned so the
		/// caller can reach the rest of the stack.
		/// </summary>
		public static ThrowableRockMovement CreateRockMovement2(TextureSprite t, bool ignoreEnemy, TextureSprite spriteToIgnore, Level level=null) {
			if (level == null) level = buildingLevel;
			SpriteHandler sprites = level.sprites;

			Gravity rockGravity = CreateGravityMovement(level, t, 0);
			rockGravity.ActiveOffScreen = true;
			rockGravity.IgnorePlatforms = false;
			rockGravity.ShadowRender = level.shadowRender;
			// MaxHeight is taken from the sprite's Y at the moment of creation.
			rockGravity.MaxHeight = t.Y;
			// The chained assignment gives both MaxPull and PullDelay the value 0.32.
			rockGravity.MaxPull = rockGravity.PullDelay = 0.32f;
			rockGravity.FloatingPointPrecision = true;

            t.AddAnimator(rockGravity);

			// Both the hero and enemies can pick the rock up. It deals 15 damage to either, plays
			// "strike2" on hero collision and is destroyed on impact with the rock effect.
			PickUpItem throwableMovement = new PickUpItem(level, t, rockGravity, 0, -24, -1, false);
			throwableMovement.IsThrowable = true;
			throwableMovement.CanEnemyPickUp = true;
			throwableMovement.SpeedMax = 8f;
			throwableMovement.HeroDamage = 15;
			throwableMovement.EnemyDamage = 15;
			throwableMovement.heroCollisionSoundEffect = "strike2";
			throwableMovement.destroyOnImpact = true;
			throwableMovement.destroyEffect = DestroyEffectType.Rock;
            t.AddAnimator(throwableMovement);

			ThrowableRockMovement thrownRockMovement = new ThrowableRockMovement(level, throwableMovement, rockGravity, t);
			t.AddAnimator(thrownRockMovement);
			
			// spriteToIgnore and ignoreEnemy from the parameters are applied to this bullet, along
			// with DoActualDestroy and IgnoreEnemyReflection.
			BulletMovement bulletMovement = new BulletMovement(level, t, -1, 15, 0f, 0f);
			bulletMovement.spriteToIgnore = spriteToIgnore;
			bulletMovement.IgnoreEnemyReflection = true;
			bulletMovement.DoActualDestroy = true;
			bulletMovement.active = false;
			bulletMovement.ignoreEnemy = ignoreEnemy;
			t.AddAnimator(bulletMovement);

            return thrownRockMovement;
		}
		public static void CreatePlugMovement(TextureSprite t, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites, SpriteList currentLayer, Sprite hero, TextureSpriteAnimator Anims, SortedList<string, Sprite> enemList, bool loadAllTextures, SortedList<string, Sprite> obstacles, ShadowRenderer shadowRenderer)
		{
			var level = buildingLevel;
	 
			// 18×18 box centred on the origin, set before the gravity reads it; the plug then
			// fades in at 0.1.
			t.SetCollisionDefinition(-9, -9, 18, 18);

			Gravity rockGravity = CreateGravityMovement(level, t, 0);
			rockGravity.ActiveOffScreen = false;
			rockGravity.ShadowRender = shadowRenderer;
			t.AddAnimator(rockGravity);

			PickupPlug pickMove = new PickupPlug(level, t, rockGravity);
			t.AddAnimator(pickMove);

			FadeInSprite fadeIn = new FadeInSprite(sprites, 0.1f, t);
			t.AddAnimator(fadeIn);
		}

		public static void CreateSteambombCreatorMovement(TextureSprite t, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites, 
			SteambombParticles particles, Sprite hero, TextureSpriteAnimator Anims, 
			SortedList<string, Sprite> enemList, SortedList<string, Sprite> pickUpObjectList, 
			SortedList<string, Sprite> obstacleList, string[] movementArgs) {

			Rectangle? spawnArea = null;

			bool spawnNPCs = false;
			// args[4] equal to "spawnnpc" turns on NPC spawning with no area. Any other fifth
			// argument starts a left, top, right, bottom spawn area in args[4..7], so all four
			// must then exist.
			if(movementArgs.Length > 4) {
				//args are xmin, ymin, xmax and ymax of area defined
				if(movementArgs[4] == "spawnnpc") {
					spawnNPCs = true;
				} else {
					var x = int.Parse(movementArgs[4]);
					var y = int.Parse(movementArgs[5]);
					var width = int.Parse(movementArgs[6])-x;
					var height = int.Parse(movementArgs[7])-y;
					spawnArea = new Rectangle(x, y, width, height);
				}
			}
			
			SteambombCreatorMovement bombCreator;
			// Both constructors read definedRectangles[0], so the sprite needs at least one
			// defined rectangle.
			if(!spawnArea.HasValue) {
				bombCreator = new SteambombCreatorMovement(sprites, t, particles, pickUpObjectList, t.definedRectangles[0]);
			} else {
				bombCreator = new SteambombCreatorMovement(buildingLevel, t, particles, t.definedRectangles[0], spawnArea);
			}
			bombCreator.SpawnNpcs = spawnNPCs;
			t.AddAnimator(bombCreator);
		}

		public static void CreateSteamCreatorMovement(TextureSprite t, SpriteHandler sprites, SpriteList currentLayer) {
			SteamCreator steamCreator = new SteamCreator(sprites, currentLayer);
			t.AddAnimator(steamCreator);
		}

		public static void CreatePlugSpawnerMovement() {
			TextureSprite t = currentSprite;
			string[] args = currentArgs;

			var x = int.Parse(args[0]);
			var y = int.Parse(args[1]);
			// Corner form: args[0..3] are left, top, right, bottom, so 0,0,320,160 becomes a
			// 320×160 area. args[4] is the radius.
			var width = int.Parse(args[2]) - x;
			var height = int.Parse(args[3]) - y;

			Rectangle rect = new Rectangle(x, y, width, height);

			var radius = int.Parse(args[4]);

			PlugSpawner plugSpawner = new PlugSpawner(buildingLevel, t, rect, radius);
			t.AddAnimator(plugSpawner);
		}

		public static void CreateGnomeMovement(
			TextureSprite t, Tile[,] collisionMap, TextureSpriteAnimator anims, CameraMovement camera,
			SpriteHandler sprites, SpriteList currentLayer, Sprite hero, SortedList<string, Sprite> enemyList,
			SortedList<string, Sprite> pickUpList, SortedList<string, Sprite> obstacles,
			NormalExplosionCreator explosions, ShadowRenderer shadowRenderer
		) {
			// Gravity stops off-screen. The gnome takes the hero's PlatformMovement from
			// buildingLevel rather than from a parameter.
			Gravity npcGravity = CreateGravityMovement(sprites, t, collisionMap, obstacles);
			npcGravity.ActiveOffScreen = false;
			npcGravity.ShadowRender = shadowRenderer;
            t.AddAnimator(npcGravity);

			PlatformMovement heroMove = buildingLevel.heroMove;

			GnomeEnemyMovement gnomeAnim = new GnomeEnemyMovement(buildingLevel, t, npcGravity, anims, hero, enemyList, explosions, heroMove);
			t.AddAnimator(gnomeAnim);
		}

		public static void CreateGnomeDoorMovement(TextureSprite t, SpriteHandler sprites, TextureSpriteAnimator anims, SpriteList sprLayer) {
			GnomeDoorMovement gdMove = new GnomeDoorMovement(sprites, anims, sprLayer);
			t.AddAnimator(gdMove);
		}
		
		public static void CreateTeleportEffectMovement(TextureSprite t, SpriteHandler sprites, TextureSpriteAnimator anims, SpriteList sprLayer) {
			TeleportEffectMovement tmove = new TeleportEffectMovement(sprites, anims, sprLayer);
			t.AddAnimator(tmove);
		}
		public static void CreateRuinMovement(TextureSprite t, SpriteHandler sprites, TextureSpriteAnimator anims, SpriteList sprLayer) {
			RuinMovement tmove = new RuinMovement(sprites, anims, sprLayer);
			t.AddAnimator(tmove);
		}
		
		/// <summary>
		/// Creates seven PlayerAboveYChecker instances, each with its own event queue name and Y
		/// value. The "brick_fall" checker is attached to the hero; the other six are attached to
		/// this sprite.
		/// </summary>
		public static void CreateMentorTooHighCheckerMovement(SpriteHandler sprites, TextureSprite t, Sprite hero, GameEventHandler eventHandler, Dictionary<string, EventQueue> availableEvents) {
			PlayerAboveYChecker aboveRockFallChecker = new PlayerAboveYChecker(sprites, hero, eventHandler, availableEvents, "brick_fall", 2200, false);
			hero.AddAnimator(aboveRockFallChecker);
			
			PlayerAboveYChecker aboveMentorTalkChecker = new PlayerAboveYChecker(sprites, hero, eventHandler, availableEvents, "mentor_toohigh", 4950, false);
			t.AddAnimator(aboveMentorTalkChecker);
			
			PlayerAboveYChecker tutorialChecker1 = new PlayerAboveYChecker(sprites, hero, eventHandler, availableEvents, "mentor_tutorial1", 5123, true);
			t.AddAnimator(tutorialChecker1);
			
			PlayerAboveYChecker tutorialChecker2 = new PlayerAboveYChecker(sprites, hero, eventHandler, availableEvents, "mentor_tutorial_throw_rock", 2609, true);
			t.AddAnimator(tutorialChecker2);
			
			PlayerAboveYChecker skipSpiderChecker = new PlayerAboveYChecker(sprites, hero, eventHandler, availableEvents, "mentor_skip_spider_rocks", 4235, false);
			t.AddAnimator(skipSpiderChecker);
			PlayerAboveYChecker skipChecker = new PlayerAboveYChecker(sprites, hero, eventHandler, availableEvents, "mentor_skip_rocks", 1700, false);
			t.AddAnimator(skipChecker);
			
			PlayerAboveYChecker professorChecker = new PlayerAboveYChecker(sprites, hero, eventHandler, availableEvents, "professor_outside", 232, true);
			t.AddAnimator(professorChecker);
		}
		
		public static void CreateBreakableBlockMovement(TextureSprite t, SpriteHandler sprites, Tile[,] collisionMap, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, SortedList<string, Sprite> npcList, SpriteList currentLayer, CameraMovement camera, SortedList<string, Sprite> enemyList, string[] movementArgs) {
			int questItemId = -1;
			// An empty args[0] keeps questItemId at -1; args[0] itself must still exist.
			if(movementArgs[0] != "") questItemId = int.Parse(movementArgs[0]);
			// The obstacle box is a copy of the 48×32 collision box, and the brick cannot be
			// punched.
			t.collisionDefinition = new Rectangle(-24, -24, 48, 32);
			t.ObstacleCollisionList = new Rectangle[1];
			t.ObstacleCollisionList[0] = t.collisionDefinition;
			BrickMovement compBlock = new BrickMovement(buildingLevel, t, currentLayer, questItemId);
			compBlock.InvulnerableToPunch = true;
			t.AddAnimator(compBlock);
		}

		public static void CreateDungeonBreakableBlockMovement(TextureSprite t, SpriteHandler sprites, Tile[,] collisionMap, SpriteList currentLayer, CameraMovement camera, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, string[] movementArgs) {
			DungeonBrickMovement dungeonBrickMovement = new DungeonBrickMovement(buildingLevel, t, sprites, collisionMap, currentLayer, camera, gameEvents, movementArgs[0]);
			t.AddAnimator(dungeonBrickMovement);
		}

		public static void CreateSearchShipMovement(TextureSprite t, Level level) {
			// Reads currentArgs instead of a parameter, and passes buildingLevel rather than the
			// level argument.
			SearchShipMovement searchShipMovement = new SearchShipMovement(buildingLevel, t, currentArgs);
			t.AddAnimator(searchShipMovement);
		}

		public static void CreateCrashedPirateShipMovement(Level level, TextureSprite t) {
			var move = new CrashedPirateShipMovement(level, t);
			t.AddAnimator(move);
		}

		public static void CreateHeroOverlappingRectangleMovement(Level level, TextureSprite t, string[] args) {
			PlayerInRectangleChecker rectMove = new PlayerInRectangleChecker(level, t, args);
			t.AddAnimator(rectMove);
		}
		
		public static void CreateEventZoneMovement() {
			var ts = currentSprite;
			// Needs a defined rectangle and args[0], which names the event queue.
			Rectangle actualRect = ts.definedRectangles[0];
			string queueName = currentArgs[0];

			EventZone ezm = new EventZone(buildingLevel, ts, actualRect, queueName);
			ts.AddAnimator(ezm);
		}


		public static void CreateBarbNestMovement(TextureSprite ts, SpriteHandler sprites, Sprite hero, SpriteList layer1, SortedList<string, Sprite> enemList, string[] args) {
			// Egg mode is on only when args[0] lowercased equals "eggs".
			BarbNestBattleManager barbNestBattleManager =
				new BarbNestBattleManager(
					sprites, hero, (args.Length >= 1) && (args[0].ToLowerInvariant() == "eggs"), ts
				);
			ts.AddAnimator(barbNestBattleManager);
		}
		public static void CreateBarbMovement(
			TextureSprite ts, SpriteHandler sprites, TextureSpriteAnimator anims, Sprite hero,
			string[] movementArgs, SpriteList layer1, Tile[,] collisionMap, CameraMovement camera,
			AnimatedParticleController barbDust, BulletParticles barbRocks,
			NormalExplosionCreator explosionCreator
		) {
			// The first overload adds 13 pixels below the box. The tweaks then move each detector
			// 2 pixels outward and take 13 off the side heights: for a box 40 high, the side
			// strips go from 50 to 37.
			Gravity npcGravity = CreateGravityMovement(sprites, ts, collisionMap, null);
			npcGravity.detectorTop.Y -= 2;
			npcGravity.detectorLeft.X -= 2;
			npcGravity.detectorLeft.Height -= 13;
			npcGravity.detectorRight.X += 2;
			npcGravity.detectorRight.Height -= 13;
			npcGravity.detectorBottom.Y += 2;
			npcGravity.active = false;
			npcGravity.IgnoreSlopes = true;
			ts.AddAnimator(npcGravity);

			// The default heading 3π/2 is used for any first argument other than DOWN (π/2), RIGHT
			// (0) or LEFT (π), including UP or no argument at all.
			float direction = (float)((3f/2f) * Math.PI);
			if(movementArgs.Length >= 1 && movementArgs[0].ToUpperInvariant() == "DOWN") {
				direction = (float)((1f)/2f * Math.PI);
			} else if(movementArgs.Length >= 1 && movementArgs[0].ToUpperInvariant() == "RIGHT") {
				direction = 0f;
			} else if(movementArgs.Length >= 1 && movementArgs[0].ToUpperInvariant() == "LEFT") {
				direction = (float)(1.0f * Math.PI);
			}

			BarbMovementSearching animRandomFlyingMovement = new BarbMovementSearching(sprites, npcGravity, hero, layer1, anims, direction, ts, camera, barbDust, barbRocks, explosionCreator);
			animRandomFlyingMovement.InvulnerableToPunch = true;

			// The first defined rectangle becomes the search area. With args[1] equal to "true",
			// horizontal movement is also clamped to that rectangle's left and right edges.
			if(ts.definedRectangles != null) {
				animRandomFlyingMovement.searchRectangle = ts.definedRectangles[0];
				if(movementArgs.Length > 1 && movementArgs[1] == "true") {
					int xMin = ts.definedRectangles[0].Left;
					int xMax = ts.definedRectangles[0].Right;
					animRandomFlyingMovement.moveXMin = xMin;
					animRandomFlyingMovement.moveXMax = xMax;
				}
			}
			ts.AddAnimator(animRandomFlyingMovement);
		}
		/// <summary>
		/// Same gravity tweaks and heading rules as CreateBarbMovement, but every input comes from
		/// the build context and buildingLevel. An optional args[1] sets the attack radius.
		/// </summary>
		public static void CreateBarbFreeMovement(
		) {
			var level = buildingLevel;
			var sprites = level.sprites;
			TextureSprite t = currentSprite;
			TextureSpriteAnimator Anims = currentAnim;
			string[] movementArgs = currentArgs;
			SpriteList layer1 = level.spriteLayer;
			Tile[,] collisionMap = level.collisions;
			CameraMovement camera = level.cam;
			NormalExplosionCreator explosionCreator = level.explosionType1;
			Gravity npcGravity = CreateGravityMovement(sprites, t, collisionMap, null);
			npcGravity.detectorTop.Y -= 2;
			npcGravity.detectorLeft.X -= 2;
			npcGravity.detectorLeft.Height -= 13;
			npcGravity.detectorRight.X += 2;
			npcGravity.detectorRight.Height -= 13;
			npcGravity.detectorBottom.Y += 2;
			npcGravity.active = false;
			npcGravity.IgnoreSlopes = true;
			t.AddAnimator(npcGravity);

			float direction = (float)((3f/2f) * Math.PI);
			if(movementArgs.Length >= 1 && movementArgs[0].ToUpperInvariant() == "DOWN") {
				direction = (float)((1f)/2f * Math.PI);
			} else if(movementArgs.Length >= 1 && movementArgs[0].ToUpperInvariant() == "RIGHT") {
				direction = 0f;
			} else if(movementArgs.Length >= 1 && movementArgs[0].ToUpperInvariant() == "LEFT") {
				direction = (float)(1.0f * Math.PI);
			}

			BarbMovement animRandomFlyingMovement = new BarbMovement(
				sprites, npcGravity, level.hero, Anims, direction,
				t, camera, explosionCreator
			);
			animRandomFlyingMovement.InvulnerableToPunch = true;
			if(movementArgs.Length > 1) {
				int radius = int.Parse(movementArgs[1]);
				animRandomFlyingMovement.attackRadius = radius;
			}
			t.AddAnimator(animRandomFlyingMovement);
		}

		public static void CreateDropDoorMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new DropDoorMovement(buildingLevel, ts));
		}

		public static void CreateCutoutShaderMovement(TextureSprite ts, SpriteHandler sprites, string[] movementArgs, SpriteList[] layers) {
			// Movement with two arguments, first one is the sprite's layer,
			// second one is what the texture should be changed to.
			if(movementArgs.Length == 2) {
				// In the Shader 2.0 path, args[0] indexes the layer whose tiles receive a cutout.
				// In the other path only args[1] is used, to swap the texture name.
				if(GameInfo.ShaderTwoPointZero) {
					var layer = layers[int.Parse(movementArgs[0])];
					for(int i = 0; i < layer.tiles.Length; i++) {
						var rect = layer.tiles[i].destRect;
						// The sprite's rectangle is built from its position minus its origin,
						// using the destination size.
						var spriteRect = new Rectangle(ts.X - (int)ts.origin.X, ts.Y - (int)ts.origin.Y, ts.DestinationRect.Width, ts.DestinationRect.Height);
                        if(rect.Intersects(spriteRect)) {
							// Offsets are measured relative to the tile and the sizes are tile
							// over sprite: a tile (0,0,64,64) and a sprite (16,32,32,32) give x
							// 0.25, y 0.5, w 2, h 2.
							float x = (float)(spriteRect.X - rect.X)/layer.tiles[i].destRect.Width;
							float y = (float)(spriteRect.Y - rect.Y)/layer.tiles[i].destRect.Height;
							float w = (float)rect.Width/spriteRect.Width;
							float h = (float)rect.Height/spriteRect.Height;

							var renderer = ts.SpriteRenderer as TextureSpriteRenderer;
							SpriteShader shader = new CutoutShader(buildingLevel.sprites,"cutout",renderer.textureName[0], x,y,w,h);
							shader.Active = true;
							layer.BackdropShaders.Add(shader);
							// Each intersecting tile stores the index of the shader just appended,
							// so tiles and BackdropShaders stay paired by position.
							layer.tiles[i].shaderNum = layer.BackdropShaders.Count-1;
						}
					}
					// The sprite is destroyed once the shaders hold its texture name, so it
					// survives only as those tile cutouts.
					ts.destroy();
				} else {
					var renderer = ts.SpriteRenderer as TextureSpriteRenderer;
					renderer.textureName[0] = movementArgs[1];
				}
			}

		}

		public static void CreateRingMovement(
			TextureSprite ts, Level level, SpriteHandler sprites, TextureSpriteAnimator anims,
			SpriteList currentLayer, Sprite hero, string[] movementArgs,
			SortedList<string, Sprite> ringList, BulletParticles ringParticles
		) {
			float angle = 0;

			// An empty or "-1" first argument leaves the angle at 0. Otherwise the degrees are
			// negated: "30" gives -30°.
			if(movementArgs.Length > 0 && movementArgs[0] != "" && movementArgs[0] != "-1") {
				angle = -MathHelper.ToRadians(int.Parse(movementArgs[0]));
			}
			float[] possibleAngles = new float[] {MathHelper.ToRadians(-90),
			                                      MathHelper.ToRadians(-45),
			                                      MathHelper.ToRadians(0),
			                                      MathHelper.ToRadians(45)};
			float closestAngle = 0;
			float closestDistance = float.MaxValue;
			// Picks the nearest of -90°, -45°, 0° and 45°; on a tie the earlier entry wins. For
			// -30° the distances are 60, 15, 30 and 75 degrees, so -45° is chosen.
			foreach(float a in possibleAngles) {
				float distance = Math.Abs(a-angle);
				if(distance < closestDistance) {
					closestDistance = distance;
					closestAngle = a;
				}
			}
			// Exact float comparison works here because closestAngle is always one of the same
			// ToRadians values computed above.
			if(closestAngle == MathHelper.ToRadians(-90)) {
				anims.setAnimation(0,false,0);
			} else if(closestAngle == MathHelper.ToRadians(-45)) {
				anims.setAnimation(2, false, 0);
				ts.flipped = SpriteEffects.FlipHorizontally;
			} else if(closestAngle == MathHelper.ToRadians(0)) {
				anims.setAnimation(1, false, 0);
			} else if(closestAngle == MathHelper.ToRadians(45)) {
				anims.setAnimation(2,false,0);
			}
			// Only the remainder is applied as sprite rotation: -30° minus -45° leaves +15° on top
			// of the flipped diagonal animation.
			ts.angle = angle-closestAngle;

			RingMovement rotate = new RingMovement(level, hero, anims, angle, ts, currentLayer, ringList, ringParticles);
			// The obstacle rectangles come from the RingMovement before it is attached, and the
			// hover, when present, is added ahead of it.
			ts.ObstacleCollisionList = rotate.GetCollisionRects();
			
			// args[1] is an integer passed as is and args[2] a percentage divided by 100; both are
			// needed once three arguments exist.
			if(movementArgs.Length >= 3) {
				var hover = new RingHoverMovement(
					sprites, int.Parse(movementArgs[1]), (int.Parse(movementArgs[2]))/100f, rotate, ts
				);
				ts.AddAnimator(hover);
				
			}
			ts.AddAnimator(rotate);
		}

		public static void CreateBalloonMovement(
			TextureSprite ts, SpriteHandler sprites, TextureSpriteAnimator anims,
			SortedList<string, Sprite> ringList, SpriteList currentLayer, string[] movementArgs
		) {
			// Without at least two arguments no balloon behaviour is attached. args[1] equal to
			// "0" sets the constructor's boolean flag.
			if(movementArgs.Length >= 2) {
				BalloonMovement balloon = new BalloonMovement(sprites, movementArgs[0], anims, ringList, (movementArgs[1] == "0"), currentLayer, ts.SpriteRenderer as TextureSpriteRenderer);
				ts.AddAnimator(balloon);
			}
		}
		public static void CreateStationaryBalloonMovement(
			TextureSprite ts, SpriteHandler sprites, TextureSpriteAnimator anims,
			SpriteList currentLayer, string[] movementArgs
		) {
			// Needs three arguments. args[0] equal to "0" sets the flag, args[1] is passed as an
			// integer and args[2] is divided by 100.
			if(movementArgs.Length >= 3) {
				StationaryBalloonMovement balloon = new StationaryBalloonMovement(sprites, anims, (movementArgs[0] == "0"), currentLayer, ts.SpriteRenderer as TextureSpriteRenderer, int.Parse(movementArgs[1]), int.Parse(movementArgs[2])/100f, ts);
				ts.AddAnimator(balloon);
			}
		}

		public static void CreateCutsceneActorMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new CutsceneActorMovement(buildingLevel, ts));
		}

		public static SteambombMovement CreateSteambombMovement(TextureSprite t, Tile[,] collisionMap, CameraMovement camera, SpriteHandler sprites, 
		                                SpriteList currentLayer, Sprite hero, TextureSpriteAnimator Anims, 
		                                SortedList<string, Sprite> enemList, bool loadAllTextures,
		                                SortedList<string, Sprite> obstacles, AnimatedParticleController fumes, 
		                                                        bool isParticle, ShadowRenderer shadowRender) {
            var level = buildingLevel;
			// Gravity from the first overload, stopped off-screen. Its detectors are set again at
			// the end of this method.
			Gravity npcGravity = CreateGravityMovement(sprites, t, collisionMap, obstacles);
			npcGravity.ActiveOffScreen = false; 

			npcGravity.ShadowRender = shadowRender;

			t.AddAnimator(npcGravity);

			// The pickup gets no gravity of its own and a max speed of 12. It deals no damage, can
			// be taken by enemies and bounces.
			PickUpItem throwableMovement = new PickUpItem(level, t, null, 0, 0, 4, false);
			throwableMovement.IsThrowable = true;
			throwableMovement.CanEnemyPickUp = true;
			throwableMovement.SpeedMax = 12f;
			throwableMovement.HeroDamage = 0;
			throwableMovement.EnemyDamage = 0;
			throwableMovement.heroCollisionSoundEffect = "strike2";
			throwableMovement.canBounce = true;

			// Receives throwableMovement.Gravity as read at this point, before the PickUpItem is
			// attached to the sprite.
			SteambombMovement steambombMovement = new SteambombMovement(sprites, throwableMovement, throwableMovement.Gravity, Anims, fumes, t, isParticle);
			t.AddAnimator(steambombMovement);

			t.AddAnimator(throwableMovement);

			FadeInSprite fadeIn = new FadeInSprite(sprites, 0.1f, t);
			t.AddAnimator(fadeIn);

			// The detectors are rebuilt from collisionDefinition after every animator is attached.
			// The bomb is then registered in the level's enemy list.
			npcGravity.SetDetectorsNoSillyOffset(t.collisionDefinition);
			level.AddToEnemyList(t);

			return steambombMovement;
		}

		public static void CreateTooltipMovement(TextureSprite ts, SpriteHandler sprites, GuiUpdater updater, string[] movementArgs) {
			// Needs exactly two arguments; they are passed to ShowTooltip in order, along with the
			// GUI updater.
			if(movementArgs.Length == 2) {
				var tooltip = new ShowTooltip(sprites, movementArgs[0], movementArgs[1], updater);
				ts.AddAnimator(tooltip);
			}
		}
		public static void CreateRaincloudMovement(
			TextureSprite ts, SpriteHandler sprites, Tile[,] collisionMap, SortedList<string, Sprite> obstacleList,
			Sprite hero, SpriteList currentLayer, SortedList<string, Sprite> npcList, CameraMovement camera,
			string[] args
		) {
			int maxRadius = 0;
			// args[0] must exist and parse. From three arguments on, args[2..5] are read together,
			// so three to five arguments throw IndexOutOfRangeException.
			maxRadius = int.Parse(args[0]);
			float MaxFall = 0.01f;
			if(args.Length > 1)
				MaxFall = (int.Parse(args[1])/1000f);
			Rectangle? moveRect = null;
			if(args.Length > 2) {
				int minX = int.Parse(args[2]);
				int minY = int.Parse(args[3]);
				int maxX = int.Parse(args[4]);
				int maxY = int.Parse(args[5]);
				moveRect = new Rectangle(minX, minY, maxX-minX, maxY-minY);
			}

			// The gravity reads the original box; only afterwards does the box grow 10 pixels left
			// and right and 20 upward, so the detectors keep the smaller size.
			Gravity npcGravity = CreateGravityMovement(sprites, ts, collisionMap, obstacleList);
			ts.AddAnimator(npcGravity);
			npcGravity.ConvergeToZero = true;
			npcGravity.ActiveOffScreen = false;

			ts.collisionDefinition.X -= 10;
			ts.collisionDefinition.Width += 20;
			ts.collisionDefinition.Y -= 20;
			ts.collisionDefinition.Height += 20;
			ts.X = ts.X;  //recalculate dynamic collisionRect etc  stuff
			Raincloud rcm;
			if(!moveRect.HasValue) {
				rcm = new Raincloud(buildingLevel, ts) {PersistsWhenIdle = true};
			} else {
				rcm = new Raincloud(buildingLevel, ts) {PersistsWhenIdle = true};
			}

			ts.AddAnimator(rcm);
		}

		/// <summary>
		/// Cloud water spawned during level1 on top of storm cloud.
		/// </summary>
		public static void CreateCloudWaterMovement(SpriteHandler sprites, SortedList<string, Sprite> npcList, SortedList<string, Sprite> enemyList, SortedList<string, Sprite> itemList, Tile[,] collisionMap, Sprite hero, CameraMovement camera, TextureSprite thisWater, SpriteList currentLayer, string[] movementArgs, GameEventHandler gameEvents, Dictionary<string, EventQueue> events, SortedList<string, Sprite> bulletList)
		{
			// Nothing is attached without args[0], which must be an integer. args[1] optionally
			// names the event queue.
			if(movementArgs.Length >= 1) {
				string waterEventQueue = "";
				if(movementArgs.Length >= 2)
					waterEventQueue = movementArgs[1];//This can be defined in argument to spawn event when water is taken.

				CloudWaterMovement cwm = new CloudWaterMovement(sprites, int.Parse(movementArgs[0]), itemList, thisWater, currentLayer, gameEvents, waterEventQueue, bulletList);
				thisWater.AddAnimator(cwm);

			}
		}

		public static void CreateDoorMovement(SpriteHandler sprites, TextureSpriteAnimator anims, TextureSprite ts, string[] movementArgs) {
			// The obstacle box is a copy of the collision box. The door keeps updating off-screen
			// and starts open when args[0] is "true" or "open".
			ts.ObstacleCollisionList = new Rectangle[1];
			ts.ObstacleCollisionList[0] = ts.collisionDefinition;
			ts.UpdateOffscreen = true;
			var isOpen = (movementArgs.Length > 0) && ((movementArgs[0] == "true") || (movementArgs[0] == "open"));
			DoorMovement dm = new DoorMovement(sprites, anims, ts, isOpen);
			ts.AddAnimator(dm);
		}

		public static void CreateTorchMovement(TextureSprite ts, SpriteHandler sprites, TextureSpriteAnimator anims, Sprite hero, string[] movementArgs, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, GuiUpdater updater) {
			// Needs at least two arguments: args[0] is the starting animation index and args[1]
			// the event name.
			if(movementArgs.Length > 1) {
				anims.setAnimation(int.Parse(movementArgs[0]), false, 0);

				string event1 = "";
				if(movementArgs.Length >= 2) {
					event1 = movementArgs[1];
				}
				TorchMovement torchMovement = new TorchMovement(sprites, anims, hero, event1, gameEvents, availableEvents, updater);
				ts.AddAnimator(torchMovement);
			}
		}
		/// <summary>
		/// Timer, arg1 = how many seconds until eventQueue runs.
		/// </summary>
		public static void CreateTimerMovement(TextureSprite ts, SpriteHandler sprites, string[] movementArgs, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents) {
			// Needs two arguments. args[0] is in seconds and multiplied by 60, so "5" becomes 300;
			// args[1] names the event queue.
			if(movementArgs.Length >= 2) {
				TimerMovement timer = new TimerMovement(sprites, int.Parse(movementArgs[0])*60, gameEvents, availableEvents, movementArgs[1]);
				ts.AddAnimator(timer);
			}
		}

		public static void CreateContainerWaterMovement(SpriteHandler sprites, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, SpriteList currentLayer, TextureSprite parent, string[] movementArgs) {
			// Same argument rules as cloud water: args[0] is an integer, and args[1] is an
			// optional event queue name.
			if(movementArgs.Length >= 1) {
				string waterEventQueue = "";
				if(movementArgs.Length >= 2)
					waterEventQueue = movementArgs[1];//This can be defined in argument to spawn event when water is taken.

				ContainerWaterMovement cwm = new ContainerWaterMovement(sprites, int.Parse(movementArgs[0]), gameEvents, availableEvents, waterEventQueue, currentLayer, parent);
				parent.AddAnimator(cwm);


			}
		}

		public static void CreateSpikeMovement(SpriteHandler sprites, TextureSprite ts, string[] movementArgs) {
			// The spike's enemy part reflects bullets, deals 25 damage, collides with gunners,
			// never always-pushes and cannot be punched. SpikeMovement is attached before it.
			BaseEnemyMovement em = new BaseEnemyMovement(sprites);
			em.InvulnerableToPunch = true;
			em.bulletCollision = BulletCollisionType.Reflect;
			em.EnemyDamage = 25;
            em.heroCollisionSoundEffect = "strike2";
			em.AlwaysPush = false;
			em.CollideWithGunner = true;
			em.movementType = "Spikes";
			ts.AddAnimator(new SpikeMovement(sprites));
			ts.AddAnimator(em);
			if(movementArgs.Length >= 1 && movementArgs[0] != "") {
				// A value of 1 flips the spikes vertically and gives them a 40×20 box centred on
				// the origin. Re-setting X afterwards refreshes the collision data derived from
				// that box.
				if(int.Parse(movementArgs[0]) == 1) {
					ts.flipped = SpriteEffects.FlipVertically;
					ts.collisionDefinition = new Rectangle();
					ts.collisionDefinition = new Rectangle(-20, -10, 40, 20);
					ts.X = ts.X;//Recalculate related stuff.
				}
			}
		}
		public static void CreateWaterfallMovement(SpriteHandler sprites, TextureSprite ts, Sprite hero, SpriteList currentLayer, string[] args)
		{
			var level = buildingLevel;
			// Once the save holds "Dungeon1\guardian_1_defeated", the sprite is destroyed instead
			// of getting waterfall behaviour.
			if(!level.CurrentPlayerInfo.gameFlags.ContainsKey("Dungeon1\\guardian_1_defeated")) {
				ts.AddAnimator(new WaterfallMovement(level, hero, currentLayer));
			} else {
				ts.destroy();
			}
		}


		public static void CreateDistantSoundMovement(SpriteHandler sprites, TextureSprite ts, Sprite hero, string[] args) {
			string soundName = args[0];
			ts.UpdateOffscreen = true;

			int maxRange, maxClose, minClose, maxVol, minVol;
			if(args.Length > 2) {
				maxRange = int.Parse(args[1]);
				maxClose = int.Parse(args[2]);
				minClose = int.Parse(args[3]);
				maxVol = int.Parse(args[4]);
				minVol = int.Parse(args[5]);
			} else {
				int maxRange2 = int.Parse(args[1]);
			}
		}

		public static void CreateWindHoleMovement(
			SpriteHandler sprites, TextureSprite ts, Sprite hero, SpriteList currentLayer,
			SortedList<string, Sprite> enemList, SortedList<string, Sprite> npcList,
			SortedList<string, Sprite> itemList, SortedList<string, Sprite> obstacleList,
			string[] movementArgs, CameraMovement camera, WindholeParticleController windParticles
		) {
			Rectangle r;
			int hardCodedMaxWindForce;
			// A defined rectangle is required, otherwise an ArgumentException naming the sprite is
			// thrown. The sprite's rotation is passed on as whole degrees.
			if(ts.definedRectangles != null) {
				r = ts.definedRectangles[0];
				if(r.Width > r.Height) {
					hardCodedMaxWindForce = r.Width - 80;
				} else	{
					hardCodedMaxWindForce = r.Height - 80;
				}
			} else {
				throw new ArgumentException("Missing defined rectangle for sprite with Windhole Movement: "+ts.spriteID);
			}
			int angle = GamedevUtility.Utility.Round(GamedevUtility.Geometry.Deg(ts.angle));
			WindHoleMovement whm = new WindHoleMovement(sprites, currentLayer, ts, enemList, npcList, itemList, obstacleList, camera, false, windParticles, angle, movementArgs);
			ts.AddAnimator(whm);
		}
		public static void CreateSwitchMovement(SpriteHandler sprites, TextureSprite ts, TextureSpriteAnimator anims, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, Sprite hero, SortedList<string, Sprite> npcList, string[] args) {
			// Both event queues default to an empty string when their argument is missing.
			string eventQueue1 = "";
			string eventQueue2 = "";
			if(args.Length > 0)
				eventQueue1 = args[0];
			if(args.Length > 1)
				eventQueue2 = args[1];

			SwitchMovement sm = new SwitchMovement(sprites, ts, anims, gameEvents, availableEvents, hero, npcList, eventQueue1, eventQueue2);
			ts.AddAnimator(sm);

		}
		public static void CreateTargetMovement(SpriteHandler sprites, TextureSprite ts, SpriteList currentLayer, Sprite hero) {
			TargetMovement tm = new TargetMovement(sprites, hero, currentLayer);
			ts.AddAnimator(tm);
		}
		public static void CreateFlyingTargetMovement(SpriteHandler sprites, TextureSprite ts, SpriteList currentLayer, Sprite hero) {
			FlyingTargetMovement ftm = new FlyingTargetMovement(sprites, hero, currentLayer);
			ts.AddAnimator(ftm);
		}
		public static void CreateCheckpointMovement() {
			Level level = buildingLevel;
			var self = currentSprite;
			string[] args = currentArgs;

			// A defined rectangle is required. A null args array selects the constructor without
			// arguments, while an empty array still goes to the argument version.
			if(self.definedRectangles != null) {
				if(args != null) {
					var move = new CheckpointMovement(level, self, args);
					self.AddAnimator(move);
				} else {
					CheckpointMovement move = new CheckpointMovement(level, self);
					self.AddAnimator(move);
				}
			} else {
				throw new ArgumentException("Set Defined Rect for checkpoint: " + self.spriteID + " in mapeditor");
			}
		}
		public static void CreatePirateBlock(Level level, SpriteHandler sprites, TextureSprite ts, string[] args, Tile[,] collisionMap, SortedList<string, Sprite> obstacles, SortedList<string, Sprite> enemyList, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents)
		{
			PirateBlock pb = new PirateBlock(level, args, ts);
			ts.AddAnimator(pb);
		}
		public static void CreateMoltMovement(
			SpriteHandler sprites, TextureSprite parent, TextureSpriteAnimator anims,
			Tile[,] collision, Sprite hero, SpriteList currentLayer,
			SortedList<string, Sprite> enemList, string[] movementArgs,
			NormalExplosionCreator explosions, BulletParticles damageParticles,
			FlameParticleController flameParticles
		) {
			// Always throws, so maps must use MoltAimed instead.
			throw new Exception("Don't use MoltMovement. It's been removed. Instead, use MoltAimed.");
		}

		public static void CreateJugMovement(
			TextureSprite t, string[] args, Tile[,] collisionMap, CameraMovement camera,
			SpriteHandler sprites, SpriteList currentLayer, Sprite hero, TextureSpriteAnimator Anims,
			SortedList<string, Sprite> enemList, bool loadAllTextures, SortedList<string, Sprite> obstacles,
			ShadowRenderer shadowRenderer, BulletParticles jugParticles, AnimatedParticleController dust,
			JugWaterParticleController waterParticles
		) {
			var level = buildingLevel;
			// Any level whose file name contains "dream" gets a DreamJug, which is not given the
			// animator. Every jug is added to the level's pickup list.
			var isDreamJug = level.fileName.Contains("dream");
			Gravity npcGravity = CreateGravityMovement(sprites, t, collisionMap, obstacles);
			npcGravity.ActiveOffScreen = false;
			npcGravity.ShadowRender = shadowRenderer;
			t.AddAnimator(npcGravity);

			t.Animator = Anims;

			JugMovement jugMovement = isDreamJug
				? new DreamJug(level, t, npcGravity, jugParticles, dust, waterParticles)
				: new JugMovement(level, t, npcGravity, jugParticles, dust, waterParticles, Anims);
			// Respawning is switched off only for the exact text "false".
			if(args.Length>0 && args[0]=="false")
				jugMovement.Respawn = false;
			t.AddAnimator(jugMovement);

			level.AddToPickupList(t);
		}

		public static void CreateSpikePillarMovement(
			SpriteHandler sprites, Sprite hero, TextureSprite parent,
			SortedList<string, Sprite> obstacleList, SortedList<string, Sprite> enemList, SpriteList currentLayer,
			Tile[,] collisionMap, BulletParticles barbRocks, string[] args
		) {
			Gravity npcGravity = CreateGravityMovement(sprites, parent, collisionMap, null);
			SpikePillarMovement movementArg;
			// An empty args[0] selects the constructor that takes the hero, gravity, lists and
			// particles. Any other value passes the whole args array to the level-based
			// constructor.
			if(args[0] == "") {
				movementArg = new SpikePillarMovement(sprites, hero, npcGravity, parent, obstacleList, enemList, currentLayer, barbRocks);
            } else {
				movementArg = new SpikePillarMovement(buildingLevel, parent, args);
			}
			parent.AddAnimator(movementArg);
		}

		public static void CreatePirateEntranceBlockMovement(SpriteHandler sprites, Level level, TextureSprite parent, TextureSpriteAnimator Anims, SpriteList currentLayer) {
			PirateEntranceBlock pdmovement = new PirateEntranceBlock(level, Anims, parent, currentLayer);
			parent.AddAnimator(pdmovement);
		}
		public static void CreateMovingSpikePillarMovement(
			SpriteHandler sprites, Sprite hero, TextureSprite parent,
			SortedList<string, Sprite> obstacleList, SortedList<string, Sprite> enemList, SpriteList currentLayer,
			string[] args
		) {
			// Nothing is attached when args[0] is empty. The presence of any second argument is
			// passed on as a boolean.
			if(args[0] != "") {
				MovingSpikePillarMovement movementArg = new MovingSpikePillarMovement(sprites, hero, parent, obstacleList, enemList, currentLayer, args.Length > 1, int.Parse(args[0]));
				parent.AddAnimator(movementArg);
			}
		}
		public static void CreateSeismMovement() {
			var level = buildingLevel;
			var ts = currentSprite;
			string[] args = currentArgs;
			EnemySeism seisMul = new EnemySeism(level, ts, args);
			ts.AddAnimator(seisMul);
		}
		public static void CreatePlantMovement(SpriteHandler sprites, TextureSprite parent, SpriteList currentLayer, string[] args, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, SortedList<string, Sprite> npcList, BulletParticles wallParticles, TextureSpriteAnimator anims) {
			// args[0] and args[1] are both required strings.
			PlantMovement plantMove = new PlantMovement(sprites, currentLayer, args[0], args[1], gameEvents, parent, npcList, wallParticles, anims);
			parent.AddAnimator(plantMove);
		}

		public static void CreateOneWayDoorMovement(SpriteHandler sprites, TextureSprite ts, TextureSpriteAnimator anims, Sprite hero) {
			ts.ObstacleCollisionList = new Rectangle[1];
			// One 60×32 obstacle box starting 92 pixels above the origin also becomes the
			// collision box. Re-setting X refreshes the derived data.
			ts.ObstacleCollisionList[0] = new Rectangle(-32, -92, 60, 32);
			ts.collisionDefinition = ts.ObstacleCollisionList[0];
			ts.X = ts.X;
			OneWayDoorMovement dm = new OneWayDoorMovement(sprites, anims, hero, ts);
			ts.AddAnimator(dm);
		}

		public static void CreatePatrollingPirateMovement() {
			var pm = new PirateMinionMovement(buildingLevel, currentSprite, currentArgs);
			currentSprite.AddAnimator(pm);
		}

		public static void CreatePirateRoomMovement(TextureSprite ts, string[] args) {
		}

		public static void CreateHidingSpotMovement(TextureSprite ts, string[] args) {
			List<Rectangle> rects = new List<Rectangle>();
			if(ts.definedRectangles != null) {
				rects.AddRange(ts.definedRectangles);
			} else {
				int x = int.Parse(args[0]);
				int y = int.Parse(args[1]);
				int width = int.Parse(args[2]);
				int height = int.Parse(args[3]);
				rects.Add(new Rectangle(x, y, width, height));
			}
		}
		
		public static void CreatePirateLadderMovement(TextureSprite ts, string[] args) {
		}
		public static void CreatePirateDreadnoughtMovement() {
			Level level = buildingLevel;
			var self = currentSprite;
			string[] args = currentArgs;
			int arrayPosition = currentCustomLayer;
			// Uses the sprite's own custom layer and the one below it, so currentCustomLayer must
			// be at least 1.
			SpriteList layerOne = level.listOfLayers[arrayPosition-1];
			SpriteList layerTwo = level.listOfLayers[arrayPosition];
			string roomId = args[0];
			int actNum = int.Parse(args[1]);
			int index = int.Parse(args[2]);
			// Needs four arguments: room ID, act number, index, and 1 when the piece belongs to a
			// hole.
			bool belongsToHole = int.Parse(args[3]) == 1;
			
			PirateDreadnought pd = new PirateDreadnought(level, self, layerOne, layerTwo, roomId, actNum, index, belongsToHole);
			self.AddAnimator(pd);
		}

		public static void CreatePirateExplosivesMovement() {
			throw new Exception("Pirate explosives have been removed.");
		}

		public static void CreateLanternMovement() {
			throw new Exception("Lantern has been removed.");
		}
		public static void CreatePirateMovement(TextureSprite t) {
			// The pirate starts hidden on every level except dungeon2_lava.
			if(GameInfo.levelName != "dungeon2_lava") {
				t.Visible = false;
			}
			EnemyMovements.PirateMovement pirMove = new EnemyMovements.PirateMovement(buildingLevel, t);
			t.AddAnimator(pirMove);
		}
		#region Turrets
		public static void CreatePirateTurretMovement(SpriteHandler sprites, TextureSprite ts, TextureSpriteAnimator anims) {
			PirateTurretMovement turret = new PirateTurretMovement(sprites, anims);
			// The turret starts on animation 1.
			turret.animations.setAnimation(1, false, 0);
			ts.AddAnimator(turret);
		}
		#endregion

		public static void CreateTotemMovement(
			SpriteHandler sprites, TextureSprite parent, TextureSpriteAnimator anims, string[] args,
			SortedList<string, Sprite> npcList, Tile[,] collisionMap, SortedList<string, Sprite> obstacleList,
			Sprite hero, SortedList<string, Sprite> enemList, Dictionary<string, EventQueue> availableEvents,
			GameEventHandler gameEvents
		) {
			// Nothing happens when args[0] is empty. Otherwise it selects the totem type, which is
			// both the animation index and the case below that sets the obstacle box.
			if(args[0] != "") {
				var totemType = int.Parse(args[0]);
				anims.setAnimation(totemType, false, 0);
				parent.ObstacleCollisionList = new Rectangle[1];
				switch(totemType) {
					case 0:
						parent.ObstacleCollisionList[0] = new Rectangle(-20, 4, 40, 12);
						break;
					case 1:
						parent.AddOriginY(12);
						parent.ObstacleCollisionList[0] = new Rectangle(-20, -16, 40, 25);
						break;
					case 2:
						parent.AddOriginY(15);
						parent.ObstacleCollisionList[0] = new Rectangle(-20, -12, 40, 17);
						break;
					case 3:
						parent.AddOriginY(10);
						parent.ObstacleCollisionList[0] = new Rectangle(-20, -2, 40, 14);
						break;
				}
				// Rectangle is a value type, so the 13 pixels added to the obstacle below do not
				// reach collisionDefinition. For type 3 the collision box is extended 16 pixels
				// upward only after the gravity has read it.
				parent.collisionDefinition = parent.ObstacleCollisionList[0];
				parent.ObstacleCollisionList[0].Height += 13;
				
				Gravity npcGravity = CreateGravityMovement(sprites, parent, collisionMap, obstacleList);
				parent.AddAnimator(npcGravity);

				if(totemType == 3) {
					parent.collisionDefinition.Y -= 16;
					parent.collisionDefinition.Height += 16;
				}
				// Sets deceleration to 0.1 on every InertiaMovement already attached at this
				// point.
				foreach(SpriteAnimator anim in parent.SpriteAnimators) {
                    if(anim is InertiaMovement) {
						((InertiaMovement)anim).Deceleration = 0.1f;
					}
				}
				PlatformMovement heroMove = null;
				foreach(SpriteAnimator anim in hero.SpriteAnimators) {
					heroMove = anim as PlatformMovement;
					if(heroMove != null) break;
				}					
				PickUpItem throwableMovement = new PickUpItem(buildingLevel, parent, npcGravity, 0, 0, -1, false);
				throwableMovement.CanEnemyPickUp = false;
				throwableMovement.HeroDamage = 0;
				throwableMovement.EnemyDamage = 0;
				throwableMovement.active = false;
				throwableMovement.IsThrowable = true;
				throwableMovement.SpeedMax = 1f;

				// Up to three switch positions come from args[1..3]; each missing one becomes an
				// empty string.
				string switchPosition1 = args.Length > 1 ? args[1] : "";
				string switchPosition2 = args.Length > 2 ? args[2] : "";
				string switchPosition3 = args.Length > 3 ? args[3] : "";
				// SortedList.Add throws when this spriteID is already in the enemy list.
				enemList.Add(parent.spriteID, parent);
				parent.addListSubscription(enemList);

				TotemMovement totemMove = new TotemMovement(
					sprites, totemType, npcGravity, throwableMovement, npcList, switchPosition1,
					switchPosition2, switchPosition3, gameEvents, 
					availableEvents, parent
				);
				// The totem cannot be tangled. BaseEnemyMovement, TotemMovement and the inactive
				// PickUpItem are attached in that order.
				BaseEnemyMovement bae = new BaseEnemyMovement(buildingLevel.sprites);
				bae.canBeTangled = false;
				parent.AddAnimator(bae);
				parent.AddAnimator(totemMove);
				parent.AddAnimator(throwableMovement);
			}
		}

		public static void CreateSignPostMovement(SpriteHandler sprites, TextureSprite ts, Sprite hero, string[] movementArgs) {
			// The collision box is 256×256 around the middle origin. Unlike the spawners,
			// args[0..3] are x, y, width and height rather than corners.
			ts.setOriginMiddle();
			ts.collisionDefinition = new Rectangle(-128, -128, 256, 256);
			Rectangle rect = new Rectangle(int.Parse(movementArgs[0]), int.Parse(movementArgs[1]), int.Parse(movementArgs[2]), int.Parse(movementArgs[3]));
			SignPostMovement signMove = new SignPostMovement(sprites, hero, rect);
			ts.canTalk = false;
			ts.AddAnimator(signMove);
		}

		public static void CreateChestMovement(SpriteHandler sprites, TextureSprite ts, TextureSpriteAnimator anims, Sprite hero, SpriteList currentLayer, SortedList<string, Sprite> obstacleList, TextureSpriteAnimator heroAnims, string[] args) {
			// The chest's obstacle box copies its 50×60 collision box.
			ts.setOriginBottom();
			ts.collisionDefinition = new Rectangle(-25, -28, 50, 60);
			ts.ObstacleCollisionList = new Rectangle[1];
			ts.ObstacleCollisionList[0] = ts.collisionDefinition;
			// Slot 1 holds 21 frames and slot 3 holds 3; slots 0 and 2 are single frames.
			TextureSpriteAnimator chestScrewAnims = new TextureSpriteAnimator(sprites, 4);
			chestScrewAnims.setAnimationDetails(0, 1, 0, 0, 0.12f, -1, "", 0, null);
			chestScrewAnims.setAnimationDetails(1, 21, 0, 0, 0.12f, -1, "", 0, null);
			chestScrewAnims.setAnimationDetails(2, 1, 0, 0, 0.12f, -1, "", 0, null);
			chestScrewAnims.setAnimationDetails(3, 3, -1, 0, 0.12f, -1, "", 0, null);
			chestScrewAnims.active = true;
			chestScrewAnims.Loop = true;
			ts.AddAnimator(chestScrewAnims);
			// A separate 29×36 screw sprite is placed 1 pixel left of and 20 above the chest and
			// given the ID of the chest plus "Screw". It is added to the obstacle list and the
			// current layer and gets its own two-slot animator.
			TextureSprite screw = new TextureSprite(sprites, "sprChestScrew29x36", 29, 36);
			screw.setOriginBottom();
			screw.X = ts.X-1;
			screw.Y = ts.Y-20;
			screw.SetCollisionDefinition(-10, -29, 20, 20);
			screw.ObstacleCollisionList = new Rectangle[1];
			screw.ObstacleCollisionList[0] = screw.collisionDefinition;
			screw.spriteID = ts.spriteID + "Screw";
			buildingLevel.AddToObstacleList(screw);
			currentLayer.AddSprite(screw);
			TextureSpriteAnimator screwAnims = new TextureSpriteAnimator(sprites, 2);
			screwAnims.setAnimationDetails(0, 1, -1, 0, 0.15f, -1, "", 0, null);
			screwAnims.setAnimationDetails(1, 4, -1, 0, 0.15f, -1, "", 0, null);
			screwAnims.active = true;
			screwAnims.Loop = true;
			screw.AddAnimator(screwAnims);
			
			string questItemToRemove = "";
			if(args.Length > 1) questItemToRemove = args[1];
			
			ChestMovement2 chestMovement = new ChestMovement2(sprites, chestScrewAnims, hero, screw, screwAnims, heroAnims, ts.spriteID, "OWL_CANTEEN", ts);
			ts.AddAnimator(chestMovement);
			// The chest gets a light only if the darkness control was built earlier in the map.
			if(buildingLevel.darknessControl != null) {
				PulseLight chestLight = new PulseLight(buildingLevel, ts, false, 0f);
				chestMovement.AddLight(chestLight);
			}
		}

		public static void CreateVineMovement(
			SpriteHandler sprites, TextureSprite ts, TextureSpriteAnimator anims,
			string[] args
		) {
			Level level = buildingLevel;
			// args[0..3] are x, y, width and height; args[4] equal to "true" sets the final flag.
			// The vine is also listed as an interactive object.
			var x = int.Parse(args[0]);
			var y = int.Parse(args[1]);
			var width = int.Parse(args[2]);
			var height = int.Parse(args[3]);
			Rectangle rect = new Rectangle(x, y, width, height);
			var isley = args[4];
			VineMovement vineMovement = new VineMovement(level, ts, anims, rect, isley == "true");
			ts.AddAnimator(vineMovement);
			level.interactiveObjectList.Add(vineMovement);
		}
		
		public static void CreateGrassDryMovement(SpriteHandler sprites, TextureSprite ts, TextureSpriteAnimator anims)
		{
			ts.setOriginBottom();
			// 32×22 box above the bottom origin. The grass is added to the level's grassList as
			// well as to its own sprite.
			ts.collisionDefinition = new Rectangle(-16, -22, 32, 22);
			GrassDryMovement gdm = new GrassDryMovement(sprites, anims, ts);
			ts.AddAnimator(gdm);
			
			buildingLevel.grassList.Add(gdm);
		}
		
		public static void CreateDryGrassPatchMovement(TextureSprite ts, string[] args) {
			var level = buildingLevel;
			// The host sprite is hidden and inactive. It only marks a Y position and spans args[0]
			// to args[1]; grass is planted every 24 pixels with the last one below x2, so 100 to
			// 170 gives grass at 100, 124 and 148.
			ts.Visible = false;
			ts.Active = false;
			var x1 = int.Parse(args[0]);
			var x2 = int.Parse(args[1]);
			
			for(int x_ = x1; x_ < x2; x_ += 24) {
				TextureSprite grass = new TextureSprite(buildingLevel.sprites, @"Levels\Dungeon2\grassDry_35x22", 35, 22);
				grass.SpriteRenderer.loadTexture();
				grass.setOriginBottom();
				grass.collisionDefinition = new Rectangle(-16, -22, 32, 22);
				TextureSpriteAnimator anims = AnimationCreator.CreateGrassDryAnims(level.sprites, grass);
				grass.AddAnimator(anims);
				GrassDryMovement gdm = new GrassDryMovement(level.sprites, anims, grass);
				grass.AddAnimator(gdm);
				// zOrder falls between -1999 and -1000. Grass below -1500, roughly half of it, is
				// flipped horizontally.
				DepthMovement depthOrder = new DepthMovement(level.sprites, (-1000 - GameInfo.random.Next(1000)));
				grass.AddAnimator(depthOrder);
				if(depthOrder.zOrder < -1500) {
					grass.flipped = SpriteEffects.FlipHorizontally;
				}
				grass.X = x_;
				grass.Y = ts.Y;
				level.grassList.Add(gdm);
				// The grass goes on the "foreground" layer, whatever layer the host sprite is on.
				level.layerDictionary["foreground"].AddSprite(grass);
			}
		}
		
		public static void CreateTreeMovement(SpriteHandler sprites, TextureSprite ts, SpriteList currentLayer, SpriteList layerForeground) {
			// The trunk blocks with a 200×32 box starting 180 pixels above the origin.
			ts.collisionDefinition = new Rectangle(-100, -180, 200, 32);
			ts.ObstacleCollisionList = new Rectangle[1];
			ts.ObstacleCollisionList[0] = ts.collisionDefinition;

			TextureSprite treeForeParts = new TextureSprite(sprites, @"Levels/Dungeon2/propTreeMiddle", 21, 51);
			TextureSprite treeForeParts1 = new TextureSprite(sprites, @"Levels/Dungeon2/propTreeMiddle", 21, 51);
			TextureSprite treeTopBack = new TextureSprite(sprites, @"Levels/Dungeon2/propTreeTopBack", 95, 50);
			TextureSprite treeTopFront = new TextureSprite(sprites, @"Levels/Dungeon2/propTreeTopFront", 114, 80);
			// The trunk sits at zOrder -5 and the two middle parts and the back top at -2, -3 and
			// -4. The front top keeps its default zOrder and goes on the foreground layer.
			ts.zOrder = -5;
			treeForeParts.X = ts.X-12;
			treeForeParts.Y = ts.Y-94;
			treeForeParts.zOrder = ts.zOrder+3;
			treeForeParts1.X = ts.X-12;
			treeForeParts1.Y = ts.Y-136;
			treeForeParts1.zOrder = ts.zOrder+2;
			treeTopBack.X = ts.X-46;
			treeTopBack.Y = ts.Y-151;
			treeTopBack.zOrder = ts.zOrder+1;
			treeTopFront.X = ts.X-55;
			treeTopFront.Y = ts.Y-192;

			currentLayer.AddSprite(treeForeParts);
			currentLayer.AddSprite(treeForeParts1);
			currentLayer.AddSprite(treeTopBack);
			layerForeground.AddSprite(treeTopFront);

			TreeMovement tm = new TreeMovement(sprites, treeForeParts, treeForeParts1, treeTopBack, treeTopFront, ts);
			ts.AddAnimator(tm);
			buildingLevel.treeList.Add(tm);
		}
		
		public static void CreateBoulderRollingMovement(Level level, TextureSprite ts) {
			BoulderRollingMovement boulderRolling = new BoulderRollingMovement(level, ts, null);
			ts.AddAnimator(boulderRolling);
		}
		
		public static void CreateStalagmiteSpikeFallingMovement(SpriteHandler sprites, TextureSprite ts, string[] movementArgs, Tile[,] collisionMap, SortedList<string, Sprite> obstacleList, TextureSpriteAnimator anims) {
			ts.setOriginBottom();
			// 40×32 box starting 71 pixels above the bottom origin; the falling behaviour shares
			// the gravity and the animator.
			ts.collisionDefinition = new Rectangle(-20, -71, 40, 32);
			Gravity npcGravity = CreateGravityMovement(sprites, ts, collisionMap, obstacleList);
			ts.AddAnimator(npcGravity);
			StalagmiteSpikeFallingMovement ssfm = new StalagmiteSpikeFallingMovement(sprites, movementArgs, npcGravity, anims);
			ts.AddAnimator(ssfm);
		}

		public static void CreatePenguinShopMovement(SpriteHandler sprites, TextureSprite ts, Sprite hero, TextureSpriteAnimator anims, string[] args) {
			var psm = new PenguinShopMovement(buildingLevel, ts, anims, args);
			ts.AddAnimator(psm);
		}
		public static void CreateOwlTempleGuardianMovement(SpriteHandler sprites, TextureSprite ts, Tile[,] collisionMap, SortedList<string, Sprite> obstacleList) {
		}

		public static void CreateGuardian3Movement() {
			var ts = currentSprite;
			ts.AddAnimator(new Guardian3Movement(buildingLevel, ts));
		}

		public static void CreateGuardian2Movement(TextureSprite ts, TextureSpriteAnimator anims, string[] movementArgs) {
			var level = buildingLevel;
			Guardian2Movement g2m = new Guardian2Movement(level, ts, anims, movementArgs);
			ts.AddAnimator(g2m);
		}
		public static void CreateLavaMonkeyMovement() {

		}
		public static void CreateSporePlantMovement(SpriteHandler sprites, TextureSprite ts, Sprite hero, TextureSpriteAnimator anims, SpriteList layer, string[] movementArgs, SortedList<string, Sprite> obstacleList, SortedList<string, Sprite> npcList, SortedList<string, Sprite> enemyList) {
			Level level = buildingLevel;
			// The spore plant is also added to the level's interactive objects.
			ts.setOriginBottom();
			SporePlantMovement2 spm = new SporePlantMovement2(level, ts);
			ts.AddAnimator(spm);
			level.interactiveObjectList.Add(spm);
		}
		public static void CreateLavaMovement() {
			var ts = currentSprite;
			LavaMovement lavaMove = new LavaMovement(buildingLevel, ts);
			ts.AddAnimator(lavaMove);
		}
		public static void CreateBoulderBlockMovement() {
			Level level = buildingLevel;
			TextureSprite ts = currentSprite;
			string[] args = currentArgs;
			// Random zOrder between -1999 and -1000. The block is listed both as a boulder block
			// and as an interactive object.
			ts.zOrder = -1000 - GameInfo.random.Next(1000);
			BoulderBlockMovement bbm = new BoulderBlockMovement(level, ts, args);
			ts.AddAnimator(bbm);
			level.boulderBlockList.Add(bbm);
			level.interactiveObjectList.Add(bbm);
		}
		public static void CreateBoulderRollingCheckerMovement(SpriteHandler sprites, TextureSprite ts, string[] args) {
			Level level = buildingLevel;
			ts.setOriginMiddle();
			// args[0] must be an integer. The checker is also added to the level's
			// boulderRollingCheckerList.
			BoulderRollingCheckerMovement brcm = new BoulderRollingCheckerMovement(level, ts, int.Parse(args[0]));
			ts.AddAnimator(brcm);
			level.boulderRollingCheckerList.Add(brcm);
		}
		public static void CreateBoulderRollingSpawnerMovement(SpriteHandler sprites, TextureSprite ts, string[] args) {
			ts.setOriginMiddle();
			// The spawner keeps updating off-screen and receives the raw args.
			ts.UpdateOffscreen = true;
			BoulderRollingSpawner brsm = new BoulderRollingSpawner(sprites, args, ts);
			ts.AddAnimator(brsm);
		}
		public static void CreateSporePlantDudMovement(SpriteHandler sprites, TextureSprite ts, TextureSpriteAnimator anims, string[] args) {
			ts.UpdateOffscreen = true;
			// 32×48 box above the origin. The dud keeps updating off-screen and is listed as an
			// interactive object.
			ts.collisionDefinition = new Rectangle(-16, -48, 32, 48);
			SporePlantDudMovement splm = new SporePlantDudMovement(sprites, anims, args, ts);
			ts.AddAnimator(splm);
			buildingLevel.interactiveObjectList.Add(splm);
		}
		public static void CreateFireHoleMovement(SpriteHandler sprites, TextureSprite ts, string[] args) {
			ts.setOriginMiddle();
			// args[0] is the rotation in degrees; an optional args[1] sets the cooldown.
			ts.angle = MathHelper.ToRadians(int.Parse(args[0]));
			FireHoleMovement fhm = new FireHoleMovement(sprites);
			ts.AddAnimator(fhm);
			if(args.Length > 1) {
				fhm.cooldown = int.Parse(args[1]);
			}
			// Only four angles set a direction: 0 gives fireVSpeed -4 with offsetY -8, 90 gives
			// fireHSpeed 4 with offsetX 8, 180 gives fireVSpeed 4 with offsetY 8, and 270 gives
			// fireHSpeed -4 with offsetX -8. Any other angle keeps the defaults of
			// FireHoleMovement.
			int angle = (int)(MathHelper.ToDegrees(ts.angle));
			switch(angle) {
				case 0:
					fhm.fireVSpeed = -4;
					fhm.offsetY = -8;
					break;
				case 90:
					fhm.fireHSpeed = 4;
					fhm.offsetX = 8;
					break;
				case 180:
					fhm.fireVSpeed = 4;
					fhm.offsetY = 8;
					break;
				case 270:
					fhm.fireHSpeed = -4;
					fhm.offsetX = -8;
					break;
			}
			// On dungeon2_boss the fire is made constant. At 45° both speeds become 2.4 in size
			// (vertical -2.4), and at 0° and 180° the vertical speed grows to -4.8 and 4.8.
			if(GameInfo.levelName == "dungeon2_boss") {
				fhm.Constant = true;
				if(angle == 45) {
					fhm.fireVSpeed = -4f * 0.6f;
					fhm.fireHSpeed = 4f * 0.6f;
				}
				if(angle == 0) {
					fhm.fireVSpeed -= 4f * 0.2f;
				} else if(angle == 180) {
					fhm.fireVSpeed += 4f * 0.2f;
				}
			}
		}

		public static void CreateHazardFirePillarMovement() {
			var level = buildingLevel;
			var ts = currentSprite;
			var movementArgs = currentArgs;
			int customLayerNumber = currentCustomLayer;
			bool hasSecondLayer = false;
			// The first three arguments are parsed with bool.Parse, float.Parse and bool.Parse, so
			// they must be literal true/false values and a number.
			bool shouldDamage = bool.Parse(movementArgs[0]);
			float damageCooldown = float.Parse(movementArgs[1]);
			bool isActive = bool.Parse(movementArgs[2]);
			List<string> hitEvents = new List<string>();
            
			List<string> layerEvents = new List<string>();
			int x = 3;
			// Arguments after the third are hit events up to the first "|", and layer events after
			// it. "true,30,false,a,b,|,c" gives hit events a and b and layer event c; any later
			// "|" counts as a layer event.
			while(x < movementArgs.Length) {
				string arg = movementArgs[x];
				if(arg != "|" && !hasSecondLayer) {
					hitEvents.Add(arg);
				} else if(hasSecondLayer) {
					layerEvents.Add(arg);
				} else {
					hasSecondLayer = true;
				}
				x++;
			}

			HazardFirePillar pillar;
			// When a "|" was found, the pillar is given the next custom layer along with the layer
			// events; otherwise it gets the current layer and null.
			if(hasSecondLayer) {
				pillar = new HazardFirePillar(level, ts, shouldDamage, damageCooldown, hitEvents.ToArray(), layerEvents.ToArray(), customLayerNumber+1);
			} else {
				pillar = new HazardFirePillar(level, ts, shouldDamage, damageCooldown, hitEvents.ToArray(), null, customLayerNumber);
			}
			pillar.active = isActive;
			ts.AddAnimator(pillar);
		}
		
		public static void CreateScrewMovement() {
			TextureSprite ts = currentSprite;
			var sm = new ScrewMovement(buildingLevel.sprites, ts, currentArgs);
			ts.AddAnimator(sm);
		}
		
		public static void CreateEnemyStatueMovement() {
            // Always throws, so maps containing this statue fail to load.
            throw new Exception("EnemyStatue has been removed.");
		}

		public static void CreateMiniBossDungeon2Movement(SpriteHandler spriteHandler, TextureSprite self, TextureSpriteAnimator Anims) {
			var level = buildingLevel;
			// self keeps the miniboss behaviour, while a separate 242×223 body sprite carries the
			// 29 boss textures.
			self.setOriginBottom();

			var boss = new TextureSprite(spriteHandler, 242, 223, new[] {
				@"Levels\Dungeon2\sprMinibossIdle_242x223",
				@"Levels\Dungeon2\sprMinibossJump_242x223_strip2",
				@"Levels\Dungeon2\sprMinibossDescend_242x223_strip2",
				@"Levels\Dungeon2\sprMinibossLand_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossAsleepFalling_242x223",
				@"Levels\Dungeon2\sprMinibossDamaged_242x223_strip2",
				@"Levels\Dungeon2\sprMinibossEmerge_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossHeadshot_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossPunch_242x223_strip2",
				@"Levels\Dungeon2\sprMinibossReactivate_242x223_strip6",
				@"Levels\Dungeon2\sprMinibossShock_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossPrepareToSlamWithHat_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossSlamWithHat_242x223_strip5",
				@"Levels\Dungeon2\sprMinibossStunnedPart1_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossStunnedPart2_242x223_strip2",
				@"Levels\Dungeon2\sprMinibossWake_242x223_strip4",
				@"Levels\Dungeon2\sprMinibossHanging_242x223_strip4",
				@"Levels\Dungeon2\sprMinibossLiftArms_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossSlamGround_242x223_strip5",
				@"Levels\Dungeon2\sprMinibossHangingBreathe_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossHangingWiggle_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossHangingWake_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossLandToPuddlePart1_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossLandToPuddlePart2_242x223_strip6",
				@"Levels\Dungeon2\sprMinibossPuddleToIdlePart1_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossPuddleToIdlePart2_242x223_strip5",
				@"Levels\Dungeon2\sprMinibossEnterShockPart1_242x223_strip8",
				@"Levels\Dungeon2\sprMinibossEnterShockPart2_242x223",
				@"Levels\Dungeon2\sprMinibossReturnFromShock_242x223_strip3"
			});
			boss.SpriteRenderer.loadTexture();
			boss.X = self.X;
			// The body is placed 136 pixels below self with a zOrder one lower. It is flipped and
			// stored as "BossBody" in both npcList and storedSprites, overwriting any earlier
			// entry under that key.
			boss.Y = self.Y + 136;
			boss.zOrder = self.zOrder - 1;
			boss.setOriginBottom();
			boss.SetCollisionDefinition(-15, -140, 30, 82);
			boss.flipped = SpriteEffects.FlipHorizontally;
			boss.spriteID = "BossBody";
			level.AddToNpcList(boss);
			
			// 29 slots, one per texture above and in the same order, so animation index and
			// texture index match.
			var bossAnims = new TextureSpriteAnimator(level.sprites, 29);
			bossAnims.setAnimationDetails(0, 1, 0, 0, 0f, -1, "idle", 0, null);
			bossAnims.setAnimationDetails(1, 2, 0, 0, 0.3f, -1, "jump", 0, null);
			bossAnims.setAnimationDetails(2, 2, 0, 0, 0.3f, -1, "descend", 0, null);
			bossAnims.setAnimationDetails(3, 6, 0, 0, 0.08f, -1, "land", 0, null);
			bossAnims.setAnimationDetails(4, 1, -1, 0, 0.12f, -1, "fallFromHub", 0, null);
			bossAnims.setAnimationDetails(5, 2, 0, 1, 0.3f, -1, "leanBack", 0, null);
			bossAnims.setAnimationDetails(6, 8, 0, 0, 0.08f, -1, "emerge", 0, null);
			bossAnims.setAnimationDetails(7, 8, 0, 0, 0.09f, -1, "sparksFromHead", 0, null);
			bossAnims.setAnimationDetails(8, 2, 0, 0, 0.3f, -1, "punch", 0, null);
			bossAnims.setAnimationDetails(9, 6, 0, 0, 0.12f, -1, "reactivate", 0, null);
			bossAnims.setAnimationDetails(10, 8, -1, 0, 0.06f, -1, "shocked", 0, null);
			bossAnims.setAnimationDetails(11, 8, 0, 0, 0.12f, -1, "liftArms", 0, null);
			bossAnims.setAnimationDetails(12, 5, 0, 0, 0.12f, -1, "slamGround", 0, null);
			bossAnims.setAnimationDetails(13, 8, 0, 0, 0.12f, -1, "stunned", 0, null);
			bossAnims.setAnimationDetails(14, 2, 0, 0, 0.12f, -1, "stunned2", 0, null);
			bossAnims.setAnimationDetails(15, 4, 0, 0, 0.12f, -1, "wake", 0, null);
			bossAnims.setAnimationDetails(16, 4, -1, 0, 0.12f, -1, "hang", 0, null);
			bossAnims.setAnimationDetails(17, 8, 0, 0, 0.12f, -1, "liftArmNoHat", 0, null);
			bossAnims.setAnimationDetails(18, 5, 0, 0, 0.12f, -1, "slamGroundNoHat", 0, null);
			bossAnims.setAnimationDetails(19, 8, -1, 0, 0.12f, -1, "hangAndBreathe", 0, null);
			bossAnims.setAnimationDetails(20, 8, -1, 0, 0.10f, -1, "hangWiggle", 0, null);
			bossAnims.setAnimationDetails(21, 8, 0, 0, 0.12f, -1, "hangWake", 0, null);
			// The sixth argument links 22 to 23, 23 to 24, 24 to 25 and 25 to 0, and likewise 26
			// to 27, 27 to 13 and 28 to 0; the other slots pass -1.
			bossAnims.setAnimationDetails(22, 8, 0, 0, 0.09f, 23, "landToPuddle", 0, null);
			bossAnims.setAnimationDetails(23, 6, 1, 0, 0.12f, 24, "landToPuddle2", 0, null);
			bossAnims.setAnimationDetails(24, 8, 0, 0, 0.12f, 25, "puddleToIdle", 0, null);
			bossAnims.setAnimationDetails(25, 5, 0, 0, 0.12f, 0, "puddleToIdle2", 0, null);
			bossAnims.setAnimationDetails(26, 8, 0, 0, 0.08f, 27, "enterShock", 0, null);
			bossAnims.setAnimationDetails(27, 1, 0, 0, 0.08f, 13, "enterShock2", 0, null);
			bossAnims.setAnimationDetails(28, 3, 0, 0, 0.12f, 0, "returnFromShock", 0, null);
			bossAnims.active = true;
			// The animator is both set as the body's main Animator and added to its animator list.
			boss.Animator = bossAnims;
			boss.AddAnimator(bossAnims);

			MiniBossDungeon2 miniBoss2Move = new MiniBossDungeon2(spriteHandler, self, Anims, boss, bossAnims);
			self.AddAnimator(miniBoss2Move);

			level.storedSprites[boss.spriteID] = boss;
		}

		public static void CreateLavaCorridorMovement(SpriteHandler spriteHandler, TextureSprite self, string[] args)
		{
			self.setOriginMiddle();
			LavaCorridor lavaCorridor = new LavaCorridor(spriteHandler, self, args);
			self.AddAnimator(lavaCorridor);
		}

		public static void CreateBuccanaryItemsMovement(SpriteHandler spriteHandler, TextureSprite self, Dictionary<string, EventQueue> availableEvents) {
			Level level = buildingLevel;
			// The shopkeeper is created at the fixed point (350, 323) on the "shoplayer" layer,
			// which must exist. Checking him runs "buccanary_welcome".
			var shopLayer = level.layerDictionary["shoplayer"];

			var sprite = TextureSprite.CreateSprite(level, @"Levels\BuccanaryShop\sprBuccanaryIdle_46x60", 46, 60, 350, 323, shopLayer, true);
			sprite.setOriginBottom();
			sprite.spriteID = "Buccanary";
			sprite.SetCollisionDefinition(-32, -64, 64, 128);
			sprite.AlterableStrings["eventOnCheck"] = "buccanary_welcome";
			level.storedSprites[sprite.spriteID] = sprite;
			// The shop layer is switched to sorted drawing once the shopkeeper is placed on it.
			shopLayer.sortList = true;
			var spriteAnims = new TextureSpriteAnimator(level.sprites, 6);
			spriteAnims.active = true;
			spriteAnims.setAnimationDetails(0, 1, 0, 0, 0.0f, "idle", null);
			spriteAnims.setAnimationDetails(1, 11, -1, 0, 0.12f, "talk", null);
			spriteAnims.setAnimationDetails(2, 8, 0, 0, 0.12f, "welcome", null);
			spriteAnims.setAnimationDetails(3, 6, 0, 0, 0.12f, -1, "pull", 0, null);
			spriteAnims.setAnimationDetails(4, 2, 0, 0, 0.12f, -1, "release", 0, null);
			spriteAnims.setAnimationDetails(5, 1, 0, 0, 0.12f, -1, "wield", 0, null);
			spriteAnims.setAnimation(0, true, 0);
			sprite.AddAnimator(spriteAnims);
			sprite.Animator = spriteAnims;

			var bs = new BuccanaryShop(buildingLevel, sprite);
			sprite.AddAnimator(bs);

			level.AddToNpcList(sprite);
		}

		public static void CreateFlippingPlatformMovement(SpriteHandler sprHandler, TextureSprite self) {
			self.setOriginBottom();
			// The box is 30×30 above the bottom origin. collisionRect is resized directly, so it
			// matches the box without re-setting X.
			self.collisionDefinition = new Rectangle(-15, -30, 30, 30);
			self.ObstacleCollisionList = new Rectangle[1];
			self.ObstacleCollisionList[0] = self.collisionDefinition;
			self.collisionRect.Width = self.collisionDefinition.Width;
			self.collisionRect.Height = self.collisionDefinition.Height;
			self.UpdateOffscreen = false;

			var level = buildingLevel;

			var platformMovement = new FlippingPlatformMovement(sprHandler, self);
			self.AddAnimator(platformMovement);
		}
		
		
		public static void CreatePlatformPillarMovement(Level level, TextureSprite self, string[] arguments) {
			var movement = new PlatformPillar(level, self, arguments);
			self.AddAnimator(movement);
		}

		public static void CreateLoopedAnimationMovement() {
			var ts = currentSprite;
			string[] args = currentArgs;
			var amountOfFrames = int.Parse(args[0]);
			// Commas are turned into dots and the value is parsed with the invariant culture, so
			// "0,15" and "0.15" both give 0.15.
			var speed = float.Parse(args[1].Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
			var anim = new TextureSpriteAnimator(buildingLevel, ts, 1);
			anim.setAnimationDetails(0, amountOfFrames, -1, 0, speed, -1, "", 0, null);
			anim.active = true;
			ts.AddAnimator(anim);
		}

		public static void CreateInstaDeathAreaMovement(SpriteHandler sprHandler, TextureSprite self, string[] arguments) {
			// Hidden, always updated off-screen, with args[0] as a required integer passed to the
			// death area.
			self.Visible = false;
			var level = buildingLevel;

			var movementInstaDeath = new InstaDeathArea(level, self, int.Parse(arguments[0]));
			self.AddAnimator(movementInstaDeath);
			self.UpdateOffscreen = true;
		}
		
		public static void CreateAirLockDoorMovement(SpriteHandler sprHandler, TextureSprite self) {
			// 56×183 box from 183 pixels above the origin. Width and height are mirrored into
			// collisionRect straight away.
			self.collisionDefinition = new Rectangle(-28, -183, 56, 183);
			self.ObstacleCollisionList = new Rectangle[1];
			self.ObstacleCollisionList[0] = self.collisionDefinition;
			self.collisionRect.Width = self.collisionDefinition.Width;
			self.collisionRect.Height = self.collisionDefinition.Height;
			self.SetNewTexture(94, 169, new[] {@"Levels\Dungeon3\spr_AirlockClose_94x169_strip10", @"Levels\Dungeon3\spr_AirlockOpen_94x169_strip11"});
			self.SpriteRenderer.loadTexture();
			string[] args = currentArgs;
			var triggerOpen = false;
			if(!string.IsNullOrEmpty(args[0])) {
				self.angle = MathHelper.ToRadians(int.Parse(args[0]));
				// At 90° or 270° the box is turned into a 183×56 strip to the right of the origin,
				// and the obstacle copy is replaced. Re-setting X then refreshes the derived data
				// for any non-empty angle.
				if(self.angle == MathHelper.ToRadians(90) || self.angle == MathHelper.ToRadians(270)) {
					self.collisionDefinition = new Rectangle(0, -28, 183, 56);
					self.ObstacleCollisionList[0] = self.collisionDefinition;
				}
				self.X = self.X;  //recalculate collisionrect etc stuff?
			}
			if(args.Length > 1) triggerOpen = bool.Parse(args[1]);

			var level = buildingLevel;
			DoorAirlock doorMovement = new DoorAirlock(sprHandler, self);
			if(self.definedRectangles != null) {
				var rect = self.definedRectangles[0];
				// Integer division by 16, with width and height at least 1: a rectangle
				// (40,100,8,40) becomes (2,6,1,2).
				int tx = (rect.X / 16);
				int ty = (rect.Y / 16);
				int tw = Math.Max(rect.Width / 16, 1);
				int th = Math.Max(rect.Height / 16, 1);
				doorMovement.TileRect = new Rectangle(tx, ty, tw, th);
			}
			self.AddAnimator(doorMovement);
		}

		public static void CreateAirLockButtonMovement(SpriteHandler sprHandler, TextureSprite self, string[] args) {
			AirLockButton airLockButton = new AirLockButton(sprHandler, self, args);

			self.UpdateOffscreen = true;
			self.AddAnimator(airLockButton);
		}

		public static void CreateButtonSpikeMovement(SpriteHandler sprHandler, TextureSprite self) {

			string[] args = currentArgs;
			var level = buildingLevel;

			ButtonSpike buttonSpikemovement = new ButtonSpike(sprHandler, self, args);
			int? id = null;
			// Only when exactly one argument is given does it become the spike's event name, and
			// that event is registered with the level through LevelCreator.AddEvent.
			if(currentArgs.Length == 1) {
				buttonSpikemovement.eventName = currentArgs[0];
				LevelCreator.AddEvent(level, buttonSpikemovement.eventName);
			}
			self.AddAnimator(buttonSpikemovement);
		}

		public static void CreateButtonMovement() {
			throw new Exception("Button has been removed. Use ButtoBig, ButtonLight, HeavyButton instead.");
		}

		public static void CreateBombomanHouseManagerMovement(SpriteHandler sprHandler, TextureSprite self) {
			ManagerBombomanHouse managerBombomanHouse = new ManagerBombomanHouse(sprHandler);

			self.AddAnimator(managerBombomanHouse);
		}

		public static void CreateEnemySpriteBatMovement(SpriteHandler sprHandler, TextureSprite ts, string[] args, Tile[,] collisionMap, SortedList<string, Sprite> obstacleList) {
			ts.setOriginMiddle();
			ts.collisionDefinition = new Rectangle(-30, -28, 60, 40);
			var battype = 0;
			// A missing or empty first argument keeps bat type 0. The bat's gravity starts
			// inactive and stops off-screen.
			if(args.Length >= 1) {
				if(args[0] != "") {
					battype = int.Parse(args[0]);
				}
			}

			Gravity npcGravity = MovementCreator.CreateGravityMovement(sprHandler, ts, collisionMap, obstacleList);

			npcGravity.active = false;
			npcGravity.ActiveOffScreen = false;

			ts.AddAnimator(npcGravity);

			EnemySpiteBat sbm = new EnemySpiteBat(sprHandler, ts, battype, npcGravity);

			ts.AddAnimator(sbm);
		}

		public static void CreateEnemyTurnerMovement(SpriteHandler sprHandler, TextureSprite ts) {

			EnemyTurner et = new EnemyTurner(sprHandler, ts);

			ts.AddAnimator(et);
			// Every turner is also collected in the level's enemyTurnerList.
			buildingLevel.enemyTurnerList.Add(et);
		}

		public static void CreateBlockerMovement(SpriteHandler sprHandler, TextureSprite self, string[] arguments) {
			// Corner form, moved to the top-left with origin (0,0): 100,200,164,232 places a 64×32
			// blocker at (100,200). Only an obstacle box is set; no animator is added.
			var x = int.Parse(arguments[0]);
			var y = int.Parse(arguments[1]);
			var width = int.Parse(arguments[2])-x;
			var height = int.Parse(arguments[3])-y;

			self.X = x;
			self.Y = y;
			self.origin = new Vector2(0, 0);
			self.collisionDefinition = new Rectangle(0, 0, width, height);
			self.ObstacleCollisionList = new Rectangle[1];
			self.ObstacleCollisionList[0] = self.collisionDefinition;
		}

		public static void CreateSpawnerEnemyBattleMovement(SpriteHandler sprHandler, TextureSprite self)
		{
			self.AddAnimator(new SpawnerEnemyBattle(sprHandler, self));
		}

		public static void CreateGuardianDoorMovement(SpriteHandler sprHandler, TextureSprite self) {
			// 60×192 box above the origin, mirrored into the obstacle list and into
			// collisionRect's size.
			self.collisionDefinition = new Rectangle(-30, -192, 60, 192);
			self.ObstacleCollisionList = new Rectangle[1];
			self.ObstacleCollisionList[0] = self.collisionDefinition;
			self.collisionRect.Width = self.collisionDefinition.Width;
			self.collisionRect.Height = self.collisionDefinition.Height;

			self.AddAnimator(new GuardianDoor(sprHandler, self));
		}

		public static void CreateGuardian1BlockageMovement(SpriteHandler sprHandler, TextureSprite self) {
			Level level = buildingLevel;

			// Adds a separate background sprite at the fixed point (1233, 3800) with ID
			// "GuardianBlockageBackground". It goes into the main sprite layer and npcList, and
			// the background subscribes to npcList.
			TextureSprite background = new TextureSprite(sprHandler, "levels//level1//dungeon_cloud_center", 64, 64);
			background.SpriteRenderer.loadTexture();
			background.X = 1233;
			background.Y = 3800;
			background.spriteID = "GuardianBlockageBackground";
			level.spriteLayer.Add(background);
			level.AddToNpcList(background);
			background.addListSubscription(level.npcList);

			// The blockage itself only blocks, with a 256×32 box; no animator is attached.
			self.collisionDefinition = new Rectangle(-128, -32, 256, 32);
			self.ObstacleCollisionList = new Rectangle[1];
			self.ObstacleCollisionList[0] = self.collisionDefinition;
			self.collisionRect.Width = self.collisionDefinition.Width;
			self.collisionRect.Height = self.collisionDefinition.Height;
		}
		
		public static void CreateFiringRangeControllerMovement(TextureSprite ts) {
			var movement = new FiringRangeManager(buildingLevel, ts);
			ts.AddAnimator(movement);
		}
		
		public static void CreateFiringRangeTargetMovement(TextureSprite ts, string[] movementArgs) {
			var speed = int.Parse(movementArgs[0]);
			// The direction is compared in lowercase, and any unknown word falls back to Still.
			// args[0] is an integer speed.
			var direction = movementArgs[1].ToLowerInvariant();
			FiringRangeTargetMovement.Movement movement;
			switch(direction) {
				case "still":	  movement = FiringRangeTargetMovement.Movement.Still; break;
				case "rightleft": movement = FiringRangeTargetMovement.Movement.RightLeft; break;
				case "leftright": movement = FiringRangeTargetMovement.Movement.LeftRight; break;
				case "topdown":   movement = FiringRangeTargetMovement.Movement.TopDown; break;
				case "downup":	  movement = FiringRangeTargetMovement.Movement.DownUp; break;
				default:		  movement = FiringRangeTargetMovement.Movement.Still; break;
			}
			var animation = new FiringRangeTargetMovement(buildingLevel, ts, speed, movement);
			ts.AddAnimator(animation);
		}

		public static void CreateEndOfTheWorldMovement() {
			var ts = currentSprite;
			EndOfTheWorldManager endOfTheWorldManager = new EndOfTheWorldManager(buildingLevel, ts);

			ts.AddAnimator(endOfTheWorldManager);
		}
		
		public static void CreateInvisibleNPCMovement(TextureSprite ts, string[] movementArgs) {
			// The NPC stays Visible but fully transparent, unlike the sprites elsewhere that are
			// hidden with Visible = false.
			ts.Visible = true;
			ts.Alpha = 0f;
		}
		
		public static void CreateRespawnerMovement(TextureSprite ts, string[] movementArgs) {
			var level = buildingLevel;
			TextureSprite target = null;
			// Scans npcList in key order and keeps the last sprite whose ID starts with args[0].
			// With no match, target stays null. args[1..4] are required integers.
			foreach(var sprite in level.npcList.Values) {
				if(sprite.spriteID.StartsWith(movementArgs[0])) {
					target = sprite as TextureSprite;
				}
			}
			var turns = int.Parse(movementArgs[1]);
			var x = int.Parse(movementArgs[2]);
			var y = int.Parse(movementArgs[3]);
			var overrideOnTurn = int.Parse(movementArgs[4]);
			var movement = new RespawnerMovement(level, ts, target, turns, x, y, overrideOnTurn);
			ts.AddAnimator(movement);
		}
		
		public static void CreateSporeSpawnAreaMovement(TextureSprite ts, string[] args) {
			var sporeSpawnAreaMovement = new SporeSpawnerArea(buildingLevel.sprites, args);
			ts.AddAnimator(sporeSpawnAreaMovement);
		} 
		
		public static void CreateAdventAttackManagerMovement() {
			TextureSprite t = currentSprite;
			string[] args = currentArgs;
			Level level = buildingLevel;
			AdventAttackManager aam = new AdventAttackManager(level);
			t.AddAnimator(aam);
		}

		public static void CreateAdventElevatorMovement() {
			Level level = buildingLevel;
			TextureSprite self = currentSprite;
			AdventElevatorMovement aem = new AdventElevatorMovement(level, self);
			self.AddAnimator(aem);
		}
		
		public static void CreateTalkingNPCMovement(TextureSprite ts, string[] args) {
			Level level = buildingLevel;
			// The collision box covers the sprite's full size, standing on the origin: (0,
			// -Height, Width, Height).
			ts.collisionDefinition = new Rectangle(0, -ts.Height, ts.Width, ts.Height);
			Gravity grav = CreateGravityMovement(level.sprites, ts, level.collisions, level.obstacleList);
			ts.AddAnimator(grav);
		}

		public static void CreateLavaPillarDoorMovement() {
			var ts = currentSprite;
			var anim = currentAnim;
			string[] args = currentArgs;
			var pillarDM = new LavaPillarDoor(buildingLevel, ts, anim, args);
			ts.AddAnimator(pillarDM);
		}
		public static void CreateLavaFillerMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new LavaFillerMovement(buildingLevel, ts));
		}

		public static void CreateCoilMovement() {
			// Always throws, so maps using a coil stop loading.
			throw new Exception("Coil has been removed.");
		}

		public static void CreateChandelierMovement() {
			var ts = currentSprite;
			ts.ObstacleCollisionList = new Rectangle[1];
			// A thin 82×6 obstacle ten pixels above the origin, enabled and also used as the
			// collision box.
			ts.ObstacleCollisionList[0] = new Rectangle(-41, -10, 82, 6);
			ts.ObstacleEnabled = true;
			ts.SetCollisionDefinition(ts.ObstacleCollisionList[0]);

			Chandelier chan = new Chandelier(buildingLevel, ts, currentArgs);
			ts.AddAnimator(chan);
		}

		public static void CreateWireDoorMovement() {
			Level level = buildingLevel;
			TextureSprite t = currentSprite;
			string[] movementArg = currentArgs;
			// args[0] goes through Parse.AsBool, but the optional args[1] uses bool.Parse and so
			// must be literally true or false.
			var open = GamedevUtility.Parse.AsBool(movementArg[0]);
			var notAffected = false;
			if(movementArg.Length > 1)
				notAffected = bool.Parse(movementArg[1]);
			var doorMove = new WireDoor(level, t, open) {UnaffectedBySparks = notAffected};
			t.AddAnimator(doorMove);
		}

		public static void CreateWireLightningMovement(Level level) {
			TextureSprite t = currentSprite;
			WireLightning wireLight = new WireLightning(level, t);
			t.AddAnimator(wireLight);
		}

		public static void CreateLeverMovement() {
			var lever = currentSprite;
			string[] levelArg = currentArgs;

			var event1 = levelArg[0];
			var reverseEvent = "";
			if(levelArg.Length > 1)
				reverseEvent = levelArg[1];

			var levers = new Lever(buildingLevel, lever, event1);
			levers.ReverseEvent = reverseEvent;
		}

		public static void CreateWireRoomManagerMovement(Level level) {
			TextureSprite t = currentSprite;
			var wireRoomMove = new WireRoomManager(level, t);
			t.AddAnimator(wireRoomMove);
		}

		public static void CreateAmbientSoundManagerMovement() {
			TextureSprite ts = currentSprite;
			string[] args = currentArgs;

			List<string> sounds = new List<string>();
			List<int> delays = new List<int>();
			int i;
			// Arguments come in pairs of sound name and delay, and the loop steps over both
			// through ++i. An odd count makes args[++i] read past the end and throw
			// IndexOutOfRangeException.
			for(i = 0; i < args.Length; i++) {
				sounds.Add(args[i]);
				delays.Add(GamedevUtility.Parse.AsInt(args[++i]));
			}

			var phlString = new AmbientSoundManager(buildingLevel, ts, sounds.ToArray(), delays.ToArray());
			ts.AddAnimator(phlString);
		}

		public static void CreateMirrorMovement() {
			var ts = currentSprite;
			var movement = new MirrorMovement(buildingLevel, ts);
			ts.AddAnimator(movement);
		}
		
		public static void CreateWebsMovement() {
			var ts = currentSprite;
			var movement = new WebsMovement(buildingLevel, ts);
			ts.AddAnimator(movement);
		}

		public static void CreateBatSpawnerMovement() {
			var ts = currentSprite;
			var movement = new BatSpawner(buildingLevel, ts, currentArgs);
			ts.AddAnimator(movement);
		}
		
		public static void CreateBreakableBrickMovement() {
            throw new Exception("Breakable brick has been removed.");
		}
		
		public static void CreateSaunaWaterMovement() {
			var ts = currentSprite;
			var movement = new SaunaWaterMovement(buildingLevel, ts);
			ts.AddAnimator(movement);
		}

		public static void CreateBomboShopMovement() {
			TextureSprite ts = currentSprite;
			Level level = buildingLevel;

			// Six animation slots are created and then filled in order by the DefineAnimation
			// calls below, from "idle" to "uncrossArms". The shop behaviour starts inactive.
			ts.CreateAnimations(level, 6, true, null);
			ts.DefineAnimation(1, -1, 0, 0.12f, -1, "idle");
			ts.DefineAnimation(5, 0, 0, 0.12f, -1, "crossArms");
			ts.DefineAnimation(10, -1, 0, 0.12f, -1, "drum");
			ts.DefineAnimation(10, -1, 0, 0.12f, -1, "crossArmsTalk");
			ts.DefineAnimation(11, -1, 0, 0.12f, -1, "talk");
			ts.DefineAnimation(3, 0, 0, 0.12f, -1, "uncrossArms");

			var ms = new BomboShop(level, ts);
			ms.active = false;
			ts.AddAnimator(ms);
		}

		public static void CreateBombomanHouseExplosionMovement() {
			var ts = currentSprite;
			var movement = new BombomanHouseExplosion(buildingLevel, ts);
			ts.AddAnimator(movement);
		}
		
		public static void CreateBomboFireballMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			var fireball = new BomboFireball(buildingLevel, ts, args);
			ts.AddAnimator(fireball);
		}

		public static void CreateFibMovement() {
			TextureSprite ts = currentSprite;
			Level level = buildingLevel;

			// The animations are created before FibMovement is constructed; the same order is used
			// for Bonacci below.
			AnimationCreator.CreateAnimationsForFib(level, ts);

			FibMovement fs = new FibMovement(level, ts);
			ts.AddAnimator(fs);
		}
		
		public static void CreateBonacciMovement() {
			TextureSprite ts = currentSprite;
			Level level = buildingLevel;

			AnimationCreator.CreateAnimationsForBonacci(level, ts);

			Bonacci bs = new Bonacci(level, ts);
			ts.AddAnimator(bs);
		}

		public static void CreateBomboRoofBurningMovement() {
			TextureSprite ts = currentSprite;

			ts.CreateAnimations(buildingLevel, 2, true, null);
			ts.DefineAnimation(2, -1, 0, 0.12f, -1, "");
			// The two-frame burn animation is frozen on frame 0.
			ts.Animator.FreezeFrame = 0;
		}

		public static void CreateBomboHouseEmbersMovement() {
			TextureSprite ts = currentSprite;

			ts.CreateAnimations(buildingLevel, 1, true, null);
			ts.DefineAnimation(4, -1, 0, 0.12f, -1, "");

			Level level = buildingLevel;
			BomboHouseEmbers smokeController = new BomboHouseEmbers(level, ts);
			ts.AddAnimator(smokeController);
		}
		public static void CreateSaunamanMovement() {
			var ts = currentSprite;
			var saunamanMovement = new Saunaman(buildingLevel, ts, currentAnim);
			ts.AddAnimator(saunamanMovement);
		}
		
		public static void CreateMandolynMovement() {
			var ts = currentSprite;
			// When args[0] is exactly "stillFrame", a 96×96 still image replaces the texture
			// before the animation controller is added.
			if(GamedevUtility.Option.GetMaybe<string>(currentArgs, 0) == (GamedevUtility.Option<string>)"stillFrame") {
				ts.SetNewTexture(96, 96, new[] {"mandolynStillFrame_96x96"});
			}
			var anims = new MandolynAnimationController(buildingLevel, ts, currentAnim);
			ts.AddAnimator(anims);
		}

		#region Battle stuff
		
		public static void CreateStatueBattleBladeMovement() {
			throw new Exception("Battle blade has been removed.");
		}
		#endregion Battle stuff

		public static void CreateAdventMillMovement() {
			var ts = currentSprite;
			var movement = new AdventMill(buildingLevel, ts);
			ts.AddAnimator(movement);
		}
		
		public static void CreateFrogMovement() {
		}

		public static void CreateMusicFadeMovement() {
			currentSprite.AddAnimator(new MusicFade(buildingLevel, currentSprite, currentArgs));
		}
		public static void CreateTintAreaMovement() {
			var ta = currentSprite;
			var args = currentArgs;
			float r, g, b;
			// Needs at least five arguments: three colour components parsed as floats and a
			// non-empty sound name in args[4]. An optional speed in args[3] defaults to 2.
			// Everything after args[4] is passed on unchanged.
			if(args.Length >= 3) {
				r = float.Parse(args[0]);
				g = float.Parse(args[1]);
				b = float.Parse(args[2]);
			} else {
				throw new ArgumentException("Color was not defined properly, need 3 values(range 0-255) at start of sprite's arguments");
			}
			float speed = 2f;
			if(args.Length >= 4) {
				speed = GamedevUtility.Parse.AsFloat(args[3]);
			}
			var sound = "";
			if(args.Length >= 5 && !string.IsNullOrEmpty(args[4])) {
				sound = args[4];
			} else {
				throw new ArgumentException("No sound defined in arguments. Define a soundname or null if no sound should be played");
			}
			var movement = new TintAreaMovement(buildingLevel, ta,
			                                    r, g, b,
			                                    speed, sound, -48f,
			                                    args.Skip(5).ToArray());
			ta.AddAnimator(movement);

		}

		public static void CreateTintAreaManagerMovement() {
			var ts = currentSprite;
			string[] movementArgs = currentArgs;
			var movement = new TintAreaManager(buildingLevel, ts, movementArgs);
			ts.AddAnimator(movement);
		}
		public static void CreateCloudMovementManagerMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			var movement = new CloudMovementManager(buildingLevel, ts, args);
			ts.AddAnimator(movement);
		}
		public static void CreateLavaAreaEffectManagerMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			var movement = new LavaAreaEffectManager(buildingLevel, ts, args);
			ts.AddAnimator(movement);
		}
		public static void CreateLavaStatueMovement() {
			var lavaStatue = currentSprite;
			var movement = new LavaStatueMovement(buildingLevel, lavaStatue);
			lavaStatue.AddAnimator(movement);
		}
		public static void CreateMonkeySpawnerMovement() {
			var spawner = currentSprite;
			var args = currentArgs;
			var wave = -1;
			// A missing or empty args[0] keeps wave -1 and selects the plain
			// MonkeySpawnerMovement. Any other value selects the wave spawner with the optional ID
			// in args[1].
			if(args.Length != 0 && !string.IsNullOrEmpty(args[0])) {
				wave = GamedevUtility.Parse.AsInt(args[0]);
			}
			var id = "";
			if(args.Length > 1 && !string.IsNullOrEmpty(args[1])) {
				id = args[1];
			}

			if(wave != -1) {
				spawner.AddAnimator(new MonkeySpawnerWaveMovement(buildingLevel, spawner, wave, id));
			} else {
				spawner.AddAnimator(new MonkeySpawnerMovement(buildingLevel, spawner));
			}
		}

		public static void CreateOwlStatueGlimpsingMovement() {
			var ts = currentSprite;
			var movement = new OwlStatueGlimpsing(buildingLevel, ts);
			ts.AddAnimator(movement);
		}

		public static void CreateButtonShieldMovement() {
			var ts = currentSprite;
			var movement = new ButtonShieldMovement(buildingLevel, ts);
			ts.AddAnimator(movement);
			ts.ObstacleCollisionList = new Rectangle[1];
			// The obstacle box is derived from the collision box by WithInflate(-6, 0) after the
			// behaviour is attached.
			ts.ObstacleCollisionList[0] = GamedevUtility.PositionStructExtensions.WithInflate(ts.collisionDefinition, -6, 0);
		}
        
		public static void CreatePuzzleScrewMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			var id = int.Parse(args[0]);
			var questEvent = "";
			// A non-empty args[1] is registered as an event with the level before
			// PuzzleScrewMovement receives it. args[0] is a required integer ID.
			if(args.Length > 1 && !string.IsNullOrEmpty(args[1])) {
				questEvent = args[1];

				LevelCreator.AddEvent(buildingLevel, questEvent);
			}
			
			ts.AddAnimator(new PuzzleScrewMovement(buildingLevel, ts, id, questEvent));

			ts.ObstacleCollisionList = new Rectangle[1];
			ts.ObstacleCollisionList[0] = GamedevUtility.PositionStructExtensions.WithInflate(ts.collisionDefinition, -6, 0);
		}
		
		public static void CreateAnimatedGrassTileSpawnerMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new AnimatedGrassTilesSpawner(buildingLevel, ts));
		}
		
		public static void CreateTorchWoodenMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new WoodenTorchMovement(buildingLevel, ts));
		}
		
		public static void CreateDayNightCycleManagerMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			ts.AddAnimator(new DayNightCycleManager(buildingLevel, ts, args));
		}
		
		public static void CreateSignMapMovement() {
			throw new Exception("SignMap has been removed.");
		}
		
		public static void CreateViewPointMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new ViewPointMovement(buildingLevel, ts));
		}

		/// <summary>
		/// Creates a hitbox and web for sprite sprToTrap between x1,2 and y1,2.
		/// </summary>
		public static WebController TrapSpriteInWeb(TextureSprite sprToTrap, int x1, int y1, int x2, int y2) {
			// Creates an invisible 32×32 sprite at the trapped sprite's centre, attaches the
			// WebController to it and puts it on the main sprite layer. The controller is returned
			// to the caller.
			Level level = buildingLevel;
			TextureSprite web = new TextureSprite(buildingLevel.sprites, 32, 32,
			                                                         new[] {"sprite"});
			web.Visible = false;
			web.X = sprToTrap.CenterX;
			web.Y = sprToTrap.CenterY;

			WebController webC = new WebController(level, web, sprToTrap, x1, y1, x2, y2);
			web.AddAnimator(webC);
			web.AddToLayer(level.spriteLayer);
			return webC;
		}

		public static void CreateWeightMovement() {
			Level level = buildingLevel;
			TextureSprite t = currentSprite;

			// heightOffset 2: for a box (-16,-32,32,32), the bottom detector starts at Y 2 and the
			// side strips are 31 high.
			Gravity npcGravity = CreateGravityMovement(level, t, 2);
			npcGravity.ShadowRender = level.shadowRender;
			t.AddAnimator(npcGravity);

			t.AddAnimator(new WeightMovement(level, t, npcGravity));
		}
		
		public static void CreateWeightBigMovement() {
			Level level = buildingLevel;
			TextureSprite t = currentSprite;

			Gravity npcGravity = CreateGravityMovement(level, t, 2);
			// Same offset as the small weight, with PullDelay and MaxPull both raised to 0.32.
			npcGravity.PullDelay = npcGravity.MaxPull = 0.32f;
			npcGravity.ShadowRender = level.shadowRender;
			t.AddAnimator(npcGravity);

			t.AddAnimator(new WeightBigMovement(level, t, npcGravity));
		}

		public static void CreateDestructableObjectMovement() {
			var ts = currentSprite;
			string[] args = currentArgs;
			// The obstacle box copies the collision box. A non-empty args[0] names the event run
			// on destruction.
			ts.ObstacleCollisionList = new Rectangle[1];
			ts.ObstacleCollisionList[0] = ts.collisionDefinition;
			var movement = new DestructableObjectMovement(buildingLevel, ts);
			ts.AddAnimator(movement);

			if(args.Length != 0 && args[0] != "")
				movement.EventOnDestroy = args[0];
		}
		
		public static void CreateEnemyMaskedTortoiseMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new EnemyMaskedTortoise(buildingLevel, ts));
		}
		
		public static void CreateRottenTreeMovement() {
			var ts = currentSprite;
			ts.AddAnimator(new RottenTreeMovement(buildingLevel, ts));
		}
		
		public static void CreateWebbedObjectManagerMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			ts.AddAnimator(new WebbedObjectManagerMovement(buildingLevel, ts, args));
		}
		
		public static void CreateWebbedObjectMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			
			var movement = new WebbedObjectMovement(buildingLevel, ts);
			ts.AddAnimator(movement);
			if(args.Length != 0 && args[0] != "")
				movement.EventOnDestroy = args[0];
		}
		
		public static void CreateStoneDoorMovement() {
			var ts = currentSprite;
			var movementArgs = currentArgs;
			ts.AddAnimator(new StoneDoorMovement(buildingLevel, ts, movementArgs));
		}
		
		public static void CreateDoorDungeonMovement() {
			var ts = currentSprite;
			string[] args = currentArgs;
			// Throws when the defined-rectangle list is empty. Only the first rectangle is passed
			// on, together with the raw args.
			if(ts.definedRectangles.Count <= 0) { throw new ArgumentException("Please add a defined rectangle to " + ts.spriteID + " in mapeditor");}
			var movement = new DoorDungeonMovement(
				buildingLevel, ts, ts.definedRectangles[0],
				args
			);
			ts.AddAnimator(movement);			
		}
		
		public static void CreateEnemyGawkMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			var movement = new EnemyGawkMovement(buildingLevel, ts);
			ts.AddAnimator(movement);
			// args[0], unless empty or "0", is parsed and AddPeek is called that many times. Every
			// later argument is taken as the ID of a fellow gawk.
			if(args.Length != 0 && args[0] != "" && args[0] != "0") {
				var amount = GamedevUtility.Parse.AsInt(args[0]);
				for(var i = 0; i < amount; i++) {
					movement.AddPeek();
				}
			}
			if(args.Length > 1) {
				var movementIds = new string[args.Length - 1];
				for(var i = 1; i < args.Length; i++) {
					movementIds[i - 1] = args[i];
				}

				movement.SetFellowGawks(movementIds);
			}
		}

		public static void CreateRelicMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			
			// args[1], the relic quest, is required. A non-empty args[0] sets the hammer event
			// after the movement is attached.
			string relicQuest = args[1];
			RelicMovement relicMovement = new RelicMovement(buildingLevel, ts, relicQuest);
			ts.AddAnimator(relicMovement);
			
			if(!string.IsNullOrEmpty(args[0])) {
				relicMovement.SetHammerEvent(args[0]);
			}
		}
		
		public static void CreateScarecrowMovement() {
			var ts = currentSprite;
			
			ts.AddAnimator(new ScarecrowMovement(buildingLevel, ts));
		}
		
		public static void CreateBugMovement() {
			var ts = currentSprite;
			var args = currentArgs;
			ts.AddAnimator(new BugMovement(buildingLevel, ts, args[0]));
		}

		public static void CreateHatchMovement()
		{
			var ts = currentSprite;
			// Eight 32×32 obstacle boxes at the sprite origin are created before the gravity and
			// HatchMovement; the hatch is also listed as an interactive object.
			ts.ObstacleCollisionList = new Rectangle[8];
			ts.ObstacleCollisionList[0] = new Rectangle(0, 0, 32, 32);
			ts.ObstacleCollisionList[1] = new Rectangle(0, 0, 32, 32);
			ts.ObstacleCollisionList[2] = new Rectangle(0, 0, 32, 32);
			ts.ObstacleCollisionList[3] = new Rectangle(0, 0, 32, 32);
			ts.ObstacleCollisionList[4] = new Rectangle(0, 0, 32, 32);
			ts.ObstacleCollisionList[5] = new Rectangle(0, 0, 32, 32);
			ts.ObstacleCollisionList[6] = new Rectangle(0, 0, 32, 32);
			ts.ObstacleCollisionList[7] = new Rectangle(0, 0, 32, 32);

			var gravity = CreateGravityMovement(buildingLevel, ts, 0);
			ts.AddAnimator(gravity);
			var movement = new HatchMovement(buildingLevel, ts, gravity);
			ts.AddAnimator(movement);
			buildingLevel.interactiveObjectList.Add(movement);
		}
		
		/// <summary>
		/// Places the item sprite 16 pixels above y with zOrder 100000 and returns its DroppedItem,
		/// while the sprite itself goes on buildingLevel.spriteLayer.
		/// </summary>
		public static DroppedItem CreateItem(Level level, string itemName, int x, int y) {
			var sprite = TextureSprite.CreateSprite(level, @"Items\" + itemName, 32, 32, x, y - 16, buildingLevel.spriteLayer);
			sprite.setOriginMiddle();
			sprite.SetCollisionDefinition(new Rectangle(-8, -8, 8, 8));
			sprite.zOrder = 100000;
			var itemMove = new DroppedItem(buildingLevel, sprite, itemName);
			sprite.AddAnimator(itemMove);
			return itemMove;
		}
		
		/// <summary>
		/// Same placement as CreateItem, but every level reference comes from buildingLevel.
		/// </summary>
		public static DroppedQuestItem CreateQuestItem(string itemName, int x, int y) {
			Level level= buildingLevel;
			var sprite = TextureSprite.CreateSprite(level, @"Items\" + itemName, 32, 32, x, y - 16, level.spriteLayer);
			sprite.setOriginMiddle();
			sprite.SetCollisionDefinition(new Rectangle(-8, -8, 8, 8));
			sprite.zOrder = 100000;
			var itemMove = new DroppedQuestItem(level, sprite, itemName);
			sprite.AddAnimator(itemMove);
			return itemMove;
		}

		/// <summary>
		/// Uses buildingSprites rather than buildingLevel.sprites, so that field must be set before
		/// this is called.
		/// </summary>
		public static void AddFlashShader(TextureSprite ts) {
			var renderer = ts.SpriteRenderer as TextureSpriteRenderer;
			renderer.shader = new FullColorShader(MovementCreator.buildingSprites,"solidColor", Color.White);
			renderer.shader.LoadEffect();
		}

	}
}
