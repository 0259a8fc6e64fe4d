/*
 * Builds the frame-animation setups for sprites. Each Create method takes a sprite and may swap or
 * add its texture strips, set collision boxes, obstacle boxes or origins. It then fills numbered
 * slots on a TextureSpriteAnimator, or on the CustomTimingSpriteAnimator variant, with frame
 * counts, speeds and optional names, attaches the animator to the sprite and returns it.
 * TryHardCodedAnimations picks a creator from the lowercased texture path and writes the result
 * into the caller's animator reference; several public creators are not listed in its switch. Slot
 * numbers are positional: the animator is built with a slot count, and later calls refer back to
 * slots by index for freeze frames, aliases, transitions and linked follow-up slots. Texture name
 * lists are ordered so that their strip lengths line up with the slots they serve. A group of
 * creators only set collision or origin data and return null.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements
{
	/// <summary>
	/// Holds no fields. Every method works on the sprite, level or handler it is given, plus
	/// MovementCreator.buildingLevel and GameInfo.random where those are read.
	/// </summary>
	public static class AnimationCreator
	{
		/// <summary>
		/// The texture is matched after ToLowerInvariant and every case label is lowercase, so
		/// "Levels\\Level2\\Door" and "levels\\level2\\door" reach the same branch; a null texture
		/// throws at that call. anims is written only inside a matched case. An unknown texture,
		/// the default branch and the "sprite" case leave the caller's value untouched. Creators
		/// that return null, such as teapot, rock, the blocks and the spikes, overwrite it with
		/// null.
		/// </summary>
		public static void TryHardCodedAnimations(Level level, string texture, TextureSprite ts, string[] movementArgs, ref TextureSpriteAnimator anims)
		{
			switch (texture.ToLowerInvariant())
			{
			case "monster1":
				anims = CreateGawkAnims(level.sprites, ts);
				break;
			case "mechanic":
				anims = CreateMechanicAnims(level.sprites, ts);
				break;
			case "sprite":
				// Hides the sprite and sizes its box from the destination rectangle, centred on x
				// and rising from y 0. A 40 by 30 rectangle gives Rectangle(-20, -30, 40, 30).
				// Integer division drops the odd pixel, so a width of 41 still starts at -20.
				ts.Visible = false;
				ts.collisionDefinition = new Rectangle(-1 * (ts.DestinationRect.Width / 2), -1 * ts.DestinationRect.Height, 
					                         ts.DestinationRect.Width, ts.DestinationRect.Height);
				ts.X = ts.X;
				break;
			case "birds":
				anims = CreateBirdAnims(level.sprites, ts);
				break;
			
			case "teapot":
				anims = CreateTeapotAnims(level.sprites, ts);
				break;
			case "rock":
				anims = CreateRockAnims(level.sprites, ts);
				break;
			case "thrower":
				// The thrower creator is handed the Level itself rather than level.sprites,
				// because it passes the level to its animator constructor and reads level.sprites
				// for the shader.
				anims = CreateThrowerAnims(level, ts);
				break;
			case "fish_table":
				// fish_table and fish both pass canFlip false, so both also get a StillSprite;
				// only fish_nobowl passes true.
				anims = CreateFishAnims(level.sprites, ts, false);
				break;
			case "spiderman":
				anims = CreateSpiderAnims(level.sprites, ts);
				break;
			case "professor":
				anims = CreateProfessorAnims(level.sprites, ts);
				break;
			case "bed":
				anims = CreateBedAnims(level.sprites, ts);
				break;
			// The four block textures share one creator that only derives a collision box from the
			// sprite's size and returns null, so anims becomes null for them.
			case "levels\\level1\\block03":
			case "levels\\level1\\block04":
			case "levels\\level1\\block05":
			case "levels\\level1\\block06":
				anims = CreateBreakableBlockAnims(level.sprites, ts);
				break;
			
			case "ship_search":
				anims = CreateSearchShipAnims(level.sprites, ts);
				break;

			// level 1
			case "otus_house_book":
				// The plain looping props go through CreateOneAnimation. The two ints after the
				// frame count and the float are passed unchanged into slot 0. Most props pass -1
				// in the first of those ints; spiderweb and the lever pass 0.
				anims = CreateOneAnimation(level.sprites, ts, 16, -1, 0, 0.3f);
				break;
			case "otus_house_fire":
				anims = CreateOneAnimation(level.sprites, ts, 4, -1, 0, 0.2f);
				break;
			case "spiderweb":
				anims = CreateOneAnimation(level.sprites, ts, 12, 0, 0, 0.05f);
				break;
			case "levels\\level1\\lab-cogsbottom":
				anims = CreateOneAnimation(level.sprites, ts, 10, -1, 0, 0.15f);
				break;
			case "levels\\level1\\lab-oven1":
			case "levels\\level1\\lab-oven2":
			case "levels\\level1\\lab-machine1":
			case "levels\\level1\\lab-machine2":
				anims = CreateOneAnimation(level.sprites, ts, 8, -1, 0, 0.15f);
				break;
			case "levels\\level1\\lab-lever":
				anims = CreateOneAnimation(level.sprites, ts, 8, 0, 0, 0.15f);
				// The lever is the only case in this switch that changes the animator after
				// creating it. With active cleared, its eight frames stay still until something
				// sets active again.
				anims.active = false;
				break;
			case "levels\\level1\\lab-cogstop":
				anims = CreateOneAnimation(level.sprites, ts, 24, -1, 0, 0.15f);
				break;
			case "levels\\level1\\lab-piston":
				anims = CreateLabPistonAnims(level.sprites, ts);
				break;
			case "levels\\level1\\lab-screen":
				anims = CreateLabScreenAnims(level.sprites, ts);
				break;
			case "levels\\level1\\cloud_eyes":
				anims = CreateCloudEyesAnims(level.sprites, ts);
				break;
			case "levels\\level1\\dungeon_tile_block1":
				anims = CreateDungeonBlock1Anims(level.sprites, ts);
				break;
			case "levels\\level1\\dungeon_tile_block2":
				anims = CreateDungeonBlock2Anims(level.sprites, ts);
				break;
			case "levels\\level1\\dungeon_bgtile_water":
				anims = CreateDungeonWetTile(level.sprites, ts);
				break;
			case "levels\\level1\\dungeon_vine_light":
				// This is the only case that uses movementArgs, along with the shared
				// GameInfo.random. Every other texture ignores the arguments.
				anims = CreateVineLightAnims(level.sprites, ts, GameInfo.random, movementArgs);
				break;
			case "levels\\rings\\ring_wood":
				// Wood and stone rings share CreateRingAnims, which creates the animator with
				// active cleared.
				anims = CreateRingAnims(level.sprites, ts);
				break;
			case "levels\\level1\\balloons":
				anims = CreateBalloonAnims(level.sprites, ts);
				break;
			case "steambomb":
				anims = CreateSteambombAnims(level.sprites, ts);
				break;
			case "raincloud":
				anims = CreateRaincloudAnims(level.sprites, ts);
				break;

			// level 2
			case "levels\\level2\\waterclouds-bottom":
				anims = CreateCloudwaterAnims(level.sprites, ts);
				break;
			case "levels\\level2\\door":
			case "levels\\level2\\doorbrick":
				anims = CreateDoorAnims(level.sprites, ts);
				break;
			case "levels\\level2\\tortch":
				anims = CreateTorchAnims(level.sprites, ts);
				break;
			case "levels\\level2\\spikes":
			case "levels\\level2\\spikesbrick":
				anims = CreateSpikeAnims(level.sprites, ts);
				break;
			case "fish":
				anims = CreateFishAnims(level.sprites, ts, false);
				break;
			case "fish_nobowl":
				anims = CreateFishAnims(level.sprites, ts, true);
				break;
			case "levels\\level2\\nest-behind":
				anims = CreateBarbNestAnims(level.sprites, ts);
				break;
			case "levels\\level2\\waterfall":
				anims = CreateWaterfallAnims(level.sprites, ts);
				break;
			case "levels\\level2\\hole":
			case "levels\\level2\\holebrick":
				anims = CreateWindHoleAnims(level.sprites, ts);
				break;
			case "levels\\level2\\brick1":
			case "levels\\level2\\brick2":
				anims = CreateDungeonBreakableBrickAnims(level.sprites, ts);
				break;
			case "levels\\level2\\plug":
			case "levels\\level2\\plugbrick":
				anims = CreatePlugAnims(level.sprites, ts);
				break;
			case "levels\\level2\\switch":
				anims = CreateSwitchAnims(level.sprites, ts);
				break;
			
			case "levels\\level1\\target":
				anims = CreateTargetAnims(level.sprites, ts);
				break;

			case "levels\\rings\\ring_stone":
				anims = CreateRingAnims(level.sprites, ts);
				break;
			case "levels\\level2\\jug":
				anims = CreateJugAnims(level.sprites, ts);
				break;
			case "levels\\level2\\plant":
				anims = CreatePlantAnims(level.sprites, ts);
				break;
			case "levels\\level2\\spike-pillar":
				anims = CreateSpikePillarAnims(level.sprites, ts);
				break;
			case "levels\\level2\\gnome":
				anims = CreateGnomeAnims(level.sprites, ts);
				break;

			case "mandolyn":
				anims = CreateMandolynAnims(level.sprites, ts);
				break;
			case "levels\\level1\\totem":
				anims = CreateTotemAnims(level.sprites, ts);
				break;
			case "levels\\level2\\gnomedoor":
				anims = CreateGnomeDoorAnims(level.sprites, ts);
				break;

			case "teleporteffect":
				anims = CreateTeleportEffectAnims(level.sprites, ts);
				break;
			case "levels\\level1\\ruins":
				anims = CreateRuinAnimation(level.sprites, ts);
				break;
			case "levels\\level2\\torchsmall":
				anims = CreateSmallTorchAnims(level.sprites, ts);
				break;
			case "targetflying":
				anims = CreateTargetFlyingAnims(level.sprites, ts);
				break;
			case "onewaydoor":
				anims = CreateOneWayDoorAnims(level.sprites, ts);
				break;
			case "levels\\level2\\pirateshipcrash":
				anims = CreateCrashedPirateShipAnimation(level.sprites, ts);
				break;
			case "levels\\level2\\alphonsesheet115x110":
				anims = CreateAlphonseAnims(level.sprites, ts);
				break;
			case "levels\\level2\\pirateturretsheet98x98":
				anims = CreatePirateTurretAnims(level.sprites, ts);
				break;
			case "levels\\level2\\smallplatformwatersplash":
				anims = CreateWaterFallPlatformSplashAnims(level.sprites, ts);
				break;
			case "levels\\dungeon2\\growingvine_32x81":
				anims = CreateVineAnims(level.sprites, ts);
				break;
			case "levels\\dungeon2\\grassdry_35x22":
				anims = CreateGrassDryAnims(level.sprites, ts);
				break;
			case "levels\\dungeon2\\stalagmitespike_58x71":
				anims = CreateStalagmiteSpikeFallingAnims(level.sprites, ts);
				break;
			case "sprpenguinshop":
				anims = CreatePenguinShopAnims(level.sprites, ts);
				break;
			case "levels\\dungeon2\\sprguardianhead142x129":
				anims = CreateGuardian2Anims(level.sprites, ts);
				break;
			case "levels\\dungeon2\\sprmonkey98x89":
				anims = CreateLavaMonkeyAnims(level.sprites, ts);
				break;
			case "levels\\dungeon2\\sprfuse87x74":
				anims = CreateEnemyFuseAnims(level.sprites, ts);
				break;
			case "levels\\dungeon2\\sprspore_29x28":
				anims = CreateSporeAnims(level.sprites, ts);
				break;
			// Both this mini-boss sheet and sprminibosshub_181x80 further down build the same
			// four-slot animator.
			case "levels\\dungeon2\\minibossdungeon2_159x149":
				anims = CreateMiniBossDungeon2Anims(level.sprites, ts);
				break;
			case "sprkernelle100x100":
				anims = CreateKernelleAnims(level.sprites, ts);
				break;
			case "levels\\dream\\planet_821x232_strip4":
				anims = CreatePlanetAnims(level.sprites, ts);
				break;
			case "levels\\bombohouse\\sprdreamcatcher_28x43_strip12":
				anims = CreateBomboDreamCatcherAnims(level.sprites, ts);
				break;
			case "levels\\bombohouse\\sprfireplace_74x12_strip4":
				anims = CreateBomboFireplaceAnims(level.sprites, ts);
				break;
			case "levels\\bombohouse\\sprkettle_78x54_strip10":
				anims = CreateBomboKettleAnims(level.sprites, ts);
				break;
			case "sprasioprofflying_113x113":
				anims = CreateMentorWithProfessorAnims(level.sprites, ts);
				break;
			case "levels\\dungeon2\\sprminibosshub_181x80":
				anims = CreateMiniBossDungeon2Anims(level.sprites, ts);
				break;
			case "levels\\dungeon2\\sprlavapillarhorizontal_182x127":
			case "levels\\dungeon2\\sprlavapillarvertical_127x182":
				anims = CreateLavaPillarAnims(level.sprites, ts);
				break;
			case "levels\\vellie\\saunaman\\spr_saunaman_72x68":
				anims = CreateSaunamanAnims(level.sprites, ts);
				break;
			case "levels\\vellie\\buildings\\spr_bombohouse_212x119":
				// Like the thrower, the house creator takes the Level itself, because it calls
				// AddTextures and CreateAnimations with it.
				anims = CreateBomboHouseAnim(level, ts);
				break;
			case "mentor":
				anims = CreateMentorAnims(level.sprites, ts);
				break;
			// Textures not listed here change neither ts nor anims.
			default:
				break;
			}
		}

		/// <summary>
		/// Binds the new one-slot animator to MovementCreator.buildingLevel as that field reads at
		/// call time, not to a level passed in. It must therefore be called while that field holds
		/// the level being built. Slot 0 gets numFrames at the given speed with -1 in its third
		/// argument. The animator is switched on and attached to self before it is returned.
		/// </summary>
		public static TextureSpriteAnimator CreateLoopedAnimation(TextureSprite self, int numFrames, float speed)
		{
			TextureSpriteAnimator anim = new TextureSpriteAnimator(MovementCreator.buildingLevel, self, 1);
			anim.setAnimationDetails(0, numFrames, -1, 0, speed, -1, "");
			anim.active = true;
			self.AddAnimator(anim);
			return anim;
		}

		/// <summary>
		/// CreateAnimations makes nine slots on ts, and the DefineAnimation calls fill them in call
		/// order, since none of them passes an index. The trailing slot numbers therefore depend on
		/// this order, and inserting a call shifts every later slot. Two overloads are mixed: one
		/// takes the name second, the other takes it last after an extra int. The idle freeze frame
		/// points at slot 0 frame 0, FreezeFrame is set to 0, and ts.Animator is returned.
		/// </summary>
		public static TextureSpriteAnimator CreateAnimationsForBonacci(Level level, TextureSprite ts)
		{
			ts.CreateAnimations(level, 9, true);
			ts.DefineAnimation(9, "talk", -1, 0, 0.12f);              // 0 - talk
			ts.DefineAnimation(8, -1, 2, 0.12f, -1, "sadTalk");       // 1 - sadTalk
			ts.DefineAnimation(2, 0, 0, 0.12f, -1, "sadTalkEnd");     // 2 - sadTalkEnd
			ts.DefineAnimation(3, -1, 2, 0.12f, -1, "surprise");      // 3 - surprise
			ts.DefineAnimation(3, 0, 0, 0.12f, -1, "surpriseEnd");    // 4 - surpriseEnd
			ts.DefineAnimation(2, "scared", -1, 0, 0.12f);            // 5 - scared;
			ts.DefineAnimation(4, 0, 0, 0.04f, -1, "takeOff");        // 6 - takeOff
			ts.DefineAnimation(8, -1, 0, 0.04f, -1, "fly");           // 7 - fly
			ts.DefineAnimation(4, 0, 0, 0.12f, -1, "land");           // 8 - land

			ts.Animator.AddNamedFreezeFrame("idle", 0, 0);

			ts.Animator.FreezeFrame = 0;
			return ts.Animator;
		}

		/// <summary>
		/// Same shape as the Bonacci builder, with nine slots filled in call order. Here talk uses
		/// the name-last overload with -1 before its name. spreadWings, fly and land run at 0.09f,
		/// where the talking and scared slots run at 0.12f.
		/// </summary>
		public static TextureSpriteAnimator CreateAnimationsForFib(Level level, TextureSprite ts)
		{
			ts.CreateAnimations(level, 9, true);
			ts.DefineAnimation(10, -1, 0, 0.12f, -1, "talk");			// 0 - talk
			ts.DefineAnimation(6, "excited", -1, 0, 0.12f);	            // 1 - excited
			ts.DefineAnimation(2, "giggle", -1, 0, 0.12f);	            // 2 - giggle
			ts.DefineAnimation(2, "scared", -1, 0, 0.12f);              // 3 - scared;
			ts.DefineAnimation(2, 0, 0, 0.12f, -1, "scaredEnd");      // 4 - scaredEnd
			ts.DefineAnimation(9, "talkWorried", -1, 0, 0.12f);       // 5 - talkWorried
			ts.DefineAnimation(4, 0, 0, 0.09f, -1, "spreadWings");    // 6 - spreadWings
			ts.DefineAnimation(8, -1, 0, 0.09f, -1, "fly");           // 7 - fly
			ts.DefineAnimation(3, 0, 0, 0.12f, -1, "land");           // 8 - land

			ts.Animator.AddNamedFreezeFrame("idle", 0, 0);

			ts.Animator.FreezeFrame = 0;
			return ts.Animator;
		}

		/// <summary>
		/// Replaces t's textures with 31 sheets of 173 by 170 frames from one folder, then fills 47
		/// slots on a CustomTimingSpriteAnimator. For the first 31 slots, the strip length in each
		/// name matches the slot at the same position: talk1_strip3 is second and slot 1 has three
		/// frames, and grabAndThrow_strip11 is 27th and slot 26 has eleven. Slots 31 to 46 go past
		/// the 31 names. The animator is then marked active, given t as self, set as t.Animator and
		/// added to t.
		/// </summary>
		public static TextureSpriteAnimator CreateNewMolstromAnims(Level level, TextureSprite t)
		{
			t.SetNewTexture("Characters\\Molstrom\\", 173, 170, new string[]{ 
				"spr_Molstrom_173x170",
				"talk1_strip3",
				"talk2_strip9",
				"laugh1_strip3",
				"laugh2_strip4",
				"jumpCharge_strip3",
				"jumpUp_strip3",
				"jumpDown_strip3",
				"land_strip4",
				"stomp_strip11",
				"toss_strip10",
				"grab_strip5",
				"command_strip8",
				"tossCharge_strip5",
				"toss2_strip5",
				"blockidle_strip2",
				"blockjumpup_strip3",
				"blockjumpdown_strip3",
				"grabFloor_strip7",
				"grabFloorPull_strip2",
				"grabCeiling_strip4",
				"grabCeilingChargeThrow_strip4",
				"grabCeilingGrabAnchor_strip5",
				"chargeStomp_strip5",
				"stomp_strip5",
				"grabCeilingThrow_strip5",
				"grabAndThrow_strip11",
				"walk_strip11",
				"walk2_strip2",
				"molstromHeldBack_173x170",
				"molstromBlownBack_173x170_strip3"});

			// 47 slots cover indexes 0 to 46, one more than the highest index used below.
			CustomTimingSpriteAnimator spriteAnims = new CustomTimingSpriteAnimator(level, t, 47);
			spriteAnims.setAnimationDetails(0, 1, -1, 0, 0.12f, "idle");
			spriteAnims.setAnimationDetails(1, 3, -1, 0, 0.12f, "talk");
			spriteAnims.setAnimationDetails(2, 9, -1, 0, 0.12f, "talk2");
			spriteAnims.setAnimationDetails(3, 3, -1, 0, 0.12f, "laugh");
			spriteAnims.setAnimationDetails(4, 4, -1, 0, 0.12f, "laugh2");
			// chargeJump passes 3 as its third argument here, where CreateMolstromAnims passes 0.
			// This is the only slot definition that differs between the two builders.
			spriteAnims.setAnimationDetails(5, 3, 3, 2, 0.12f, "chargeJump");
			spriteAnims.setAnimationDetails(6, 3, -1, 0, 0.12f, "jump");
			spriteAnims.setAnimationDetails(7, 3, -1, 0, 0.12f, "fall");
			spriteAnims.setAnimationDetails(8, 4, 0, 0, 0.2f, "land");
			spriteAnims.setAnimationDetails(9, 11, 0, 0, 0.12f, "stomp");
			spriteAnims.setAnimationDetails(10, 10, 0, 0, 0.12f, "tossWhole");
			spriteAnims.setAnimationDetails(11, 5, 0, 0, 0.12f, 0, "grab");		//0 because Molstrom will end up holding on to second frame until otus is ready again, where he then closes his hand
			spriteAnims.setAnimationDetails(12, 8, -1, 6, 0.12f, "command");
			spriteAnims.setAnimationDetails(13, 5, 3, 3, 0.1f, "chargedToss");
			spriteAnims.setAnimationDetails(14, 5, 0, 0, 0.12f, "chargedToss2");
			spriteAnims.setAnimationDetails(15, 2, 0, 0, 0.05f, "block");
			spriteAnims.setAnimationDetails(16, 3, -1, 0, 0.05f, "blockJumping");
			spriteAnims.setAnimationDetails(17, 3, -1, 0, 0.05f, "blockFalling");
			spriteAnims.setAnimationDetails(18, 7, 0, 0, 0.12f, "grabFloor");
			spriteAnims.setAnimationDetails(19, 2, 0, 0, 0.12f, "grabFloorPull");
			spriteAnims.setAnimationDetails(20, 4, 0, 0, 0.12f, "grabCeiling");
			spriteAnims.setAnimationDetails(21, 4, 1, 2, 0.08f, "grabCeilingChargeAnchor");
			spriteAnims.setAnimationDetails(22, 5, 0, 0, 0.12f, "grabCeilingGrabAnchor");
			spriteAnims.setAnimationDetails(23, 5, -1, 3, 0.12f, "chargeStomp");
			spriteAnims.setAnimationDetails(24, 5, 0, 0, 0.12f, "chargeStomp2");
			spriteAnims.setAnimationDetails(25, 5, 0, 0, 0.12f, "grabCeilingThrowAnchor");
			spriteAnims.setAnimationDetails(26, 11, 0, 0, 0.08f, "grabAndThrow");
			spriteAnims.setAnimationDetails(27, 11, 0, 1, 0.12f, "walk");
			spriteAnims.setAnimationDetails(28, 2, 0, 0, 0.12f, "walk2");
			spriteAnims.setAnimationDetails(29, 1, 0, 0, 0.12f, "heldBack");
			spriteAnims.setAnimationDetails(30, 3, -1, 0, 0.06f, "blownBack");
			spriteAnims.setAnimationDetails(31, 5, 0, 0, 0.06f, "lowerAnchor");
			spriteAnims.setAnimationDetails(32, 10, 0, 0, 0.12f, "grabOtus");
			spriteAnims.setAnimationDetails(33, 8, 0, 0, 0.12f, "throwOtus");
			spriteAnims.setAnimationDetails(34, 8, 0, 0, 0.06f, "pickUpAnchor");
			spriteAnims.setAnimationDetails(35, 4, 0, 0, 0.06f, "takeOutRelic");
			spriteAnims.setAnimationDetails(36, 4, 0, 0, 0.06f, "openRelicHand");
			spriteAnims.setAnimationDetails(37, 2, -1, 0, 0.06f, "glowRelic");
			spriteAnims.setAnimationDetails(38, 5, -1, 1, 0.06f, "saiyan");
			spriteAnims.setAnimationDetails(39, 11, 0, 0, 0.06f, "throwAnchor");
			spriteAnims.setAnimationDetails(40, 6, 0, 0, 0.06f, "reverseAnchor");
			spriteAnims.setAnimationDetails(41, 10, 0, 0, 0.12f, "catchAnchor");
			spriteAnims.setAnimationDetails(42, 6, 0, 0, 0.09f, "openHandDeath");
			spriteAnims.setAnimationDetails(43, 10, -1, 0, 0.09f, "talkOpenHand");
			spriteAnims.setAnimationDetails(44, 5, 0, 0, 0.06f, "crush");
			// hexed names slot 46 in the int before its name, tying it to hexedLoop, the last
			// slot. grab likewise names slot 0, idle.
			spriteAnims.setAnimationDetails(45, 3, 0, 0, 0.12f, 46, "hexed");
			spriteAnims.setAnimationDetails(46, 2, 1, 0, 0.06f, "hexedLoop");

			// SetFrameDelay here takes a slot name, two frame numbers and a delay. For the
			// ten-frame grabOtus the numbers are 4 and 8; for the eight-frame throwOtus they are 1
			// and 6. Both set 0.06f, against the 0.12f speed those slots were given.
			spriteAnims.SetFrameDelay("grabOtus", 4, 8, 0.06f);
			spriteAnims.SetFrameDelay("throwOtus", 1, 6, 0.06f);
			// openHand freezes slot 43, talkOpenHand, on frame 0.
			spriteAnims.AddNamedFreezeFrame("openHand", 43, 0);
			spriteAnims.active = true;
			spriteAnims.self = t;
			t.Animator = spriteAnims;
			t.AddAnimator(spriteAnims);
			return spriteAnims;
		}

		/// <summary>
		/// Builds the 27-slot form of the same character. It uses the first 27 texture names and
		/// the same first 27 slot definitions as CreateNewMolstromAnims, except for chargeJump. It
		/// uses a plain TextureSpriteAnimator made from the SpriteHandler alone and adds no frame
		/// delays or freeze frames. self, t.Animator and AddAnimator are set in the same order as
		/// in the 47-slot builder.
		/// </summary>
		public static TextureSpriteAnimator CreateMolstromAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.SetNewTexture("Characters\\Molstrom\\", 173, 170, new string[]{ 
				"spr_Molstrom_173x170",
				"talk1_strip3",
				"talk2_strip9",
				"laugh1_strip3",
				"laugh2_strip4",
				"jumpCharge_strip3",
				"jumpUp_strip3",
				"jumpDown_strip3",
				"land_strip4",
				"stomp_strip11",
				"toss_strip10",
				"grab_strip5",
				"command_strip8",
				"tossCharge_strip5",
				"toss2_strip5",
				"blockidle_strip2",
				"blockjumpup_strip3",
				"blockjumpdown_strip3",
				"grabFloor_strip7",
				"grabFloorPull_strip2",
				"grabCeiling_strip4",
				"grabCeilingChargeThrow_strip4",
				"grabCeilingGrabAnchor_strip5",
				"chargeStomp_strip5",
				"stomp_strip5",
				"grabCeilingThrow_strip5",
				"grabAndThrow_strip11"});

			// The slot count of 27 matches the 27 names above and the highest index used, 26.
			TextureSpriteAnimator spriteAnims = new TextureSpriteAnimator(sprites, 27);
			spriteAnims.setAnimationDetails(0, 1, -1, 0, 0.12f, "idle");
			spriteAnims.setAnimationDetails(1, 3, -1, 0, 0.12f, "talk");
			spriteAnims.setAnimationDetails(2, 9, -1, 0, 0.12f, "talk2");
			spriteAnims.setAnimationDetails(3, 3, -1, 0, 0.12f, "laugh");
			spriteAnims.setAnimationDetails(4, 4, -1, 0, 0.12f, "laugh2");
			spriteAnims.setAnimationDetails(5, 3, 0, 2, 0.12f, "chargeJump");
			spriteAnims.setAnimationDetails(6, 3, -1, 0, 0.12f, "jump");
			spriteAnims.setAnimationDetails(7, 3, -1, 0, 0.12f, "fall");
			spriteAnims.setAnimationDetails(8, 4, 0, 0, 0.2f, "land");
			spriteAnims.setAnimationDetails(9, 11, 0, 0, 0.12f, "stomp");
			spriteAnims.setAnimationDetails(10, 10, 0, 0, 0.12f, "tossWhole");
			spriteAnims.setAnimationDetails(11, 5, 0, 0, 0.12f, 0, "grab");		//0 because Molstrom will end up holding on to second frame until otus is ready again, where he then closes his hand
			spriteAnims.setAnimationDetails(12, 8, -1, 6, 0.12f, "command");
			spriteAnims.setAnimationDetails(13, 5, 3, 3, 0.1f, "chargedToss");
			spriteAnims.setAnimationDetails(14, 5, 0, 0, 0.12f, "chargedToss2");
			spriteAnims.setAnimationDetails(15, 2, 0, 0, 0.05f, "block");
			spriteAnims.setAnimationDetails(16, 3, -1, 0, 0.05f, "blockJumping");
			spriteAnims.setAnimationDetails(17, 3, -1, 0, 0.05f, "blockFalling");
			spriteAnims.setAnimationDetails(18, 7, 0, 0, 0.12f, "grabFloor");
			spriteAnims.setAnimationDetails(19, 2, 0, 0, 0.12f, "grabFloorPull");
			spriteAnims.setAnimationDetails(20, 4, 0, 0, 0.12f, "grabCeiling");
			spriteAnims.setAnimationDetails(21, 4, 1, 2, 0.08f, "grabCeilingChargeAnchor");
			spriteAnims.setAnimationDetails(22, 5, 0, 0, 0.12f, "grabCeilingGrabAnchor");
			spriteAnims.setAnimationDetails(23, 5, -1, 3, 0.12f, "chargeStomp");
			spriteAnims.setAnimationDetails(24, 5, 0, 0, 0.12f, "chargeStomp2");
			spriteAnims.setAnimationDetails(25, 5, 0, 0, 0.12f, "grabCeilingThrowAnchor");
			spriteAnims.setAnimationDetails(26, 11, 0, 0, 0.08f, "grabAndThrow");

			spriteAnims.active = true;
			spriteAnims.self = t;
			t.Animator = spriteAnims;
			t.AddAnimator(spriteAnims);
			return spriteAnims;
		}

		/// <summary>
		/// The box is 64 by 98, centred on x and ending at y 0, so it spans x -32 to 32 and y -98
		/// to 0. The animator is switched on through the object initializer before its four slots
		/// are defined. Only the moving slot has more than one frame, with twelve.
		/// </summary>
		public static TextureSpriteAnimator CreateEnemyPirateElevatorAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-32, -98, 64, 98);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 4) { active = true };
			anims.setAnimationDetails(0, 1, 0, 0, 0.08f);	//	idle
			anims.setAnimationDetails(1, 12, 0, 0, 0.08f);   //	moving
			anims.setAnimationDetails(2, 1, 0, 0, 0.08f); //	triggered
			anims.setAnimationDetails(3, 1, 0, 0, 0.08f);  //	broken
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Five slots, all at 0.05f. charging, opening and closing carry 3 or 5 as their third
		/// argument, while dormant and triggered carry 0. Both lava pillar textures in the switch
		/// and CreateLavaPillarDoorAnims use this setup.
		/// </summary>
		public static TextureSpriteAnimator CreateLavaPillarAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 5);
			anims.setAnimationDetails(0, 5, 3, 0, 0.05f);           // charging
			anims.setAnimationDetails(1, 7, 3, 0, 0.05f); 			// opening
			anims.setAnimationDetails(2, 5, 0, 0, 0.05f);           // dormant
			anims.setAnimationDetails(3, 5, 5, 0, 0.05f);           // closing
			anims.setAnimationDetails(4, 7, 0, 0, 0.05f);           // triggered
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Delegates unchanged, so pillar doors and pillars get identical slots, and any change to
		/// CreateLavaPillarAnims changes both.
		/// </summary>
		public static TextureSpriteAnimator CreateLavaPillarDoorAnims(SpriteHandler sprites, TextureSprite t)
		{
			return CreateLavaPillarAnims(sprites, t);
		}

		/// <summary>
		/// Puts a white FullColorShader on the sprite's renderer and loads its effect before any
		/// slot exists. The as-cast yields null when the renderer is not a TextureSpriteRenderer,
		/// and the next line would then throw, so this creator requires that renderer type;
		/// CreateLavaMonkeyAnims and CreateSporeAnims test for null instead. The box spans x -10 to
		/// 18 and y -46 to -19.
		/// </summary>
		public static TextureSpriteAnimator CreateGawkAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteRenderer sr = t.SpriteRenderer as TextureSpriteRenderer;
			sr.shader = new FullColorShader(sprites, "solidColor", Color.White);
			sr.shader.LoadEffect();
			t.collisionDefinition = new Rectangle(-10, -46, 28, 27);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 4);
			anims.setAnimationDetails(0, 1, -1, 0, 0.12f); 	//	idle
			anims.setAnimationDetails(1, 6, 0, 0, 0.12f);   //	fly
			anims.setAnimationDetails(2, 3, 0, 0, 0.06f); //	upsidedown
			anims.setAnimationDetails(3, 5, 0, 0, 0.12f);  //	death
			anims.Loop = true;
			anims.active = true;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Seven slots are filled on ts in call order. upsideDown and fall get speeds computed
		/// through Randomize on each call, so two sprites built here can differ in those two slots
		/// while the other five stay fixed.
		/// </summary>
		public static TextureSpriteAnimator CreateNewGawkAnims(Level level, TextureSprite ts)
		{
			ts.CreateAnimations(level, 7, true);
			ts.DefineAnimation(6, "fly", 0, 0, 0.12f);
			ts.DefineAnimation(2, "upsideDown", -1, 0, 0.16f - (0.06f).Randomize());
			ts.DefineAnimation(5, "spread", 0, 0, 0.12f);
			ts.DefineAnimation(6, "fall", 0, 0, 0.08f + 0.02f.Randomize());
			ts.DefineAnimation(1, "hurt", 0, 0, 0.12f);
			ts.DefineAnimation(2, "webbed", -1, 0, 0.12f);
			ts.DefineAnimation(6, "flyMask", 0, 0, 0.12f);
			return ts.Animator;
		}

		/// <summary>
		/// Four slots: a one-frame idle, a 14-frame push, a 9-frame release and a one-frame broken.
		/// Loop and active are set before the animator is attached.
		/// </summary>
		public static TextureSpriteAnimator CreateLabPistonAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 4);
			anims.setAnimationDetails (0, 1, -1, 0, 0.12f); 			//	idle
			anims.setAnimationDetails (1, 14, 0, 0, 0.12f);        		//	push
			anims.setAnimationDetails (2, 9, 0, 0, 0.12f);  			//	release
			anims.setAnimationDetails (3, 1, -1, 0, 0.12f); 			//	broken
			anims.Loop = true;
			anims.active = true;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Five slots, where active release has 22 frames and passes 20 as its start value. The
		/// animator is also assigned to t.Animator, so anything that reads the sprite's main
		/// animator gets this one rather than only finding it among the added animators.
		/// </summary>
		public static TextureSpriteAnimator CreateLabScreenAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 5);
			anims.setAnimationDetails (0, 1, -1, 0, 0.12f); 			//	idle
			anims.setAnimationDetails (1, 22, -1, 20, 0.12f);        	//	active release
			anims.setAnimationDetails (2, 12, 0, 0, 0.12f);  			//	idle release
			anims.setAnimationDetails (3, 2, -1, 0, 0.12f); 			//	broken
			anims.setAnimationDetails (4, 4, 0, 0, 0.12f); 			//	dead
			anims.Loop = true;
			anims.active = true;
			t.Animator = anims;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Builds the 102-slot custom-timing animator on self from the level. Slots 0 to 101 are
		/// defined one by one except 88, which AddAdvancedAnimation fills last as drinkTea. Many
		/// slots name a follow-up slot in the int before the name: startRun and turn name 72 (run),
		/// startFly, turnFly and startFlyUp name 2 (fly), startDescend names 3, the carry variants
		/// name 6 and 7, nervousBegin names 56, exitSad names 13 and turnBack names 0. Renumbering
		/// any slot must update these references.
		/// </summary>
		public static TextureSpriteAnimator CreateHeroAnims(Level level, TextureSprite self)
		{
			CustomTimingSpriteAnimator anims = self.CreateCustomTimingAnimations(level, 102, true, null);
			anims.Loop = true;
			anims.active = true;
			//		frameCount, end,          start,      speed, name);
			anims.setAnimationDetails(0, 13, -1, 2, 0.12f, "land");			//0,  0-12				0-1
			anims.setAnimationDetails(1, 8, -1, 0, 0.12f, "walk");			//13,  13-20				0-7
			anims.setAnimationDetails(2, 11, 0, 5, 0.08f, "fly");			//21,  21-31		5-10
			anims.setAnimationDetails(3, 3, -1, 0, 0.12f, "descend");		//32,   32-34			0-2
			anims.setAnimationDetails(4, 3, -1, 0, 0.12f, "jumpUp");		//35,   35-37			0-2
			anims.setAnimationDetails(5, 5, -1, 2, 0.12f, "jumpDown");		//38,   38-42			0-4
			anims.setAnimationDetails(6, 11, 0, 5, 0.08f, "flyCarry");		//43,   43-54		5-10
			anims.setAnimationDetails(7, 3, -1, 0, 0.12f, "descendCarry");	//55,   55-57			0-2
			anims.setAnimationDetails(8, 10, 0, 0, 0.12f, "idle1");			//58,    58-67			0-9
			anims.setAnimationDetails(9, 8, 4, 6, 0.12f, "idle2");			//68,    68-75			0-7	no frame 4
			anims.setAnimationDetails(10, 12, 0, 0, 0.12f, -1, "twistThumbs");					//76,    76-87
			anims.setAnimationDetails(11, 3, -1, 1, 0.1f, -1, "angry");					//88,   88-90
			anims.setAnimationDetails(12, 5, -1, 4, 0.12f, -1, "happy");					//91,   91-95
			anims.setAnimationDetails(13, 14, -1, 1, 0.12f, -1, "sad");				//96,    96-109
			anims.setAnimationDetails(14, 5, -1, 0, 0.25f, "sleeping");		//110,    110-114			0-4
			anims.setAnimationDetails(15, 8, -1, 7, 0.15f, "wake");			//115,     115-122				0-7
			anims.setAnimationDetails(16, 2, 0, 1, 0.2f, "bedJump");			//123,     123-124			0-1
			anims.setAnimationDetails(17, 2, -1, 0, 0.15f, "hurtStand");		//125,     125-126			0-1
			anims.setAnimationDetails(18, 2, -1, 0, 0.15f, "hurtFly");		//127,     127-128			0-1
			anims.setAnimationDetails(19, 2, -1, 0, 0.15f, "hurtCarry");		//129,     129-130			0-1
			anims.setAnimationDetails(20, 2, -1, 1, 0.15f, -1, "surprised");					//131,     131-132
			anims.setAnimationDetails(21, 10, -1, 9, 0.22f);				//133,     133-142
			anims.setAnimationDetails(22, 2, -1, 1, 0.22f);					//143,     143-144
			anims.setAnimationDetails(23, 7, 0, 0, 0.22f);					//145,     145-151
			anims.setAnimationDetails(24, 2, -1, 1, 0.15f, -1, "annoyed");					//152,     152-153
			anims.setAnimationDetails(25, 6, 0, 1, 0.06f, "melee");		//154,     154-159				0-5
			anims.setAnimationDetails(26, 9, -1, 1, 0.03f, "meleeLoop");	//160,     160-168				0-8
			anims.setAnimationDetails(27, 7, 0, 0, 0.15f, "pushButton");	//169,     169-175			0-6
			anims.setAnimationDetails(28, 4, -1, 0, 0.1f, "fall");			//176,    176-179				0-3
			anims.setAnimationDetails(29, 17, 0, 0, 0.1f, "flip");			//180,    180-196-?				0-15-?
			anims.setAnimationDetails(30, 7, -1, 0, 0.1f);
			anims.setAnimationDetails(31, 9, 0, 0, 0.075f, "spreadWings");		//197,  	197-205
			anims.setAnimationDetails(32, 5, -1, 2, 0.05f, "dashDive");		//206,  	206-210
			anims.setAnimationDetails(33, 4, -1, 0, 0.12f);
			anims.setAnimationDetails(34, 5, 0, 0, 0.12f);

			//		frameCount, end,          start,      speed
			anims.setAnimationDetails(35, 1, -1, 0, 0.12f);
			anims.setAnimationDetails(36, 9, 0, 0, 0.12f);
			anims.setAnimationDetails(37, 9, 2, 1, 0.03f);
			anims.setAnimationDetails(38, 12, 0, 0, 0.12f);
			anims.setAnimationDetails(39, 7, 0, 0, 0.12f, "raiseItem");
			anims.setAnimationDetails(40, 1, 0, 0, 0.12f, "dash");			//qte
			anims.setAnimationDetails(41, 16, 0, 0, 0.12f, "drink");		//qte
			anims.setAnimationDetails(42, 8, 0, 0, 0.12f, "powerup");		//qte
			anims.setAnimationDetails(43, 1, -1, 0, 0.12f);
			anims.setAnimationDetails(44, 10, -1, 6, 0.12f, -1, "scared");		//qte
			anims.setAnimationDetails(45, 2, 0, 0, 0.12f, -1, "scaredEnd");	//qte
			anims.setAnimationDetails(46, 4, 0, 0, 0.12f);
			anims.setAnimationDetails(47, 2, 0, 0, 0.16f);
			anims.setAnimationDetails(48, 2, 0, 0, 0.16f);
			anims.setAnimationDetails(49, 2, 0, 0, 0.12f);
			anims.setAnimationDetails(50, 4, 0, 0, 0.12f);
			anims.setAnimationDetails(51, 2, 0, 0, 0.16f);
			anims.setAnimationDetails(52, 2, 0, 0, 0.16f);
			anims.setAnimationDetails(53, 3, 0, 0, 0.12f);
			anims.setAnimationDetails(54, 4, 0, 0, 0.16f, -1, "smile");		//smile
			anims.setAnimationDetails(55, 4, 0, 0, 0.16f, 56, "nervousBegin");		//nervous
			anims.setAnimationDetails(56, 6, -1, 0, 0.16f, -1, "nervous");
			anims.setAnimationDetails(57, 1, 0, 0, 0.16f, -1, "nervousEnd");
			anims.setAnimationDetails(58, 13, 0, 0, 0.1f, "enterDoor");	//qte
			anims.setAnimationDetails(59, 5, 12, 0, 0.03f, "eat");			//qte
			anims.setAnimationDetails(60, 6, 0, 0, 0.1f, 2, "throw");
			// webbed is one frame at speed 0. The mechanic's and the thrower's webbed slots use
			// the same one-frame, zero-speed form.
			anims.setAnimationDetails(61, 1, 0, 0, 0.0f, "webbed");
			anims.setAnimationDetails(62, 2, 0, 0, 0.12f);
			anims.setAnimationDetails(63, 8, -1, 0, 0.12f);
			anims.setAnimationDetails(64, 8, -1, 0, 0.12f);
			anims.setAnimationDetails(65, 8, -1, 0, 0.12f);
			anims.setAnimationDetails(66, 5, 0, 0, 0.1f, 72, "startRun");
			anims.setAnimationDetails(67, 5, 0, 0, 0.1f, 72, "turn");
			anims.setAnimationDetails(68, 8, 0, 0, 0.08f, 2, "startFly");
			anims.setAnimationDetails(69, 9, 0, 0, 0.08f, 2, "turnFly");
			anims.setAnimationDetails(70, 8, 0, 0, 0.08f, 2, "startFlyUp");
			anims.setAnimationDetails(71, 6, 0, 0, 0.08f, 3, "startDescend");
			anims.setAnimationDetails(72, 8, -1, 0, 0.12f, -1, "run");
			anims.setAnimationDetails(73, 8, -1, 0, 0.12f, -1, "flyTired");
			anims.setAnimationDetails(74, 8, 0, 0, 0.08f, 6, "startFlyCarry");
			// turnFlyCarry is the only slot in this builder with 0 after its name. exitEnd passes
			// 2 in that position, and exitSad and the sitting slots pass 1.
			anims.setAnimationDetails(75, 9, 0, 0, 0.08f, 6, "turnFlyCarry", 0);
			anims.setAnimationDetails(76, 8, 0, 0, 0.08f, 6, "startFlyUpCarry");
			anims.setAnimationDetails(77, 6, 0, 0, 0.08f, 7, "startDescendCarry");
			anims.setAnimationDetails(78, 4, 0, 0, 0.1f, -1, "recoverFromStun");
			anims.setAnimationDetails(79, 9, 0, 0, 0.1f, -1, "recoverSlowly");
			anims.setAnimationDetails(80, 8, 0, 0, 0.06f, "roll");		//qte
			anims.setAnimationDetails(81, 6, 0, 0, 0.06f, "rollGround");	//qte
			anims.setAnimationDetails(82, 9, 0, 0, 0.1f, 0, "turnBack");
			anims.setAnimationDetails(83, 7, 0, 0, 0.12f, "eatThrow");
			anims.setAnimationDetails(84, 3, 0, 0, 0.15f, "eatChomp");
			anims.setAnimationDetails(85, 8, -1, 0, 0.12f, 0, "exitLoop");
			anims.setAnimationDetails(86, 4, 0, 0, 0.12f, 0, "exitEnd", 2);
			anims.setAnimationDetails(87, 15, 0, 0, 0.12f, 13, "exitSad", 1);
			// The jump from 87 to 89 leaves slot 88 free for the AddAdvancedAnimation call below.
			anims.setAnimationDetails(89, 14, 0, 0, 0.14f, -1, "sitDown", 1);
			anims.setAnimationDetails(90, 17, -1, 0, 0.1f, -1, "sitTalk", 1);
			anims.setAnimationDetails(91, 6, 0, 0, 0.1f, -1, "standUp", 1);
			anims.setAnimationDetails(92, 6, 0, 0, 0.15f, -1, "turnBackToFront", 1);
			anims.setAnimationDetails(93, 2, -1, 0, 0.02f, -1, "twitching");
			anims.setAnimationDetails(94, 2, -1, 0, 0.02f, -1, "stirring");
			anims.setAnimationDetails(95, 8, 0, 0, 0.1f, -1, "sitUp");
			anims.setAnimationDetails(96, 2, -1, 0, 0.02f, -1, "twitchSitting");
			anims.setAnimationDetails(97, 7, 0, 0, 0.1f, -1, "turnToCrawl");
			anims.setAnimationDetails(98, 8, 0, 0, 0.1f, -1, "crawlRight");
			anims.setAnimationDetails(99, 8, 0, 0, 0.1f, -1, "crawlLeft");
			anims.setAnimationDetails(100, 7, 0, 0, 0.1f, -1, "crawlToSit");
			anims.setAnimationDetails(101, 6, 0, 0, 0.1f, -1, "sitToStand");

			//		frame 	speed
			anims.SetFrameDelay("sitDown", 7, 0.16f);
			// These calls give single frames their own delay. sitTalk frames 1, 4, 10 and 16 wait
			// 0.16f against the slot's 0.1f, and frame 16 is the last of its 17. sitDown frame 7
			// above gets 0.16f against 0.14f, and standUp frame 5 gets 0.16f against 0.1f.
			anims.SetFrameDelay("sitTalk", 1, 0.16f);
			anims.SetFrameDelay("sitTalk", 4, 0.16f);
			anims.SetFrameDelay("sitTalk", 10, 0.16f);
			anims.SetFrameDelay("sitTalk", 16, 0.16f);
			anims.SetFrameDelay("standUp", 5, 0.16f);
			// The index overload addresses slots directly: 97 turnToCrawl, 98 crawlRight, 99
			// crawlLeft (at frame 2 rather than 0) and 100 crawlToSit. Each gets 0.2f against its
			// 0.1f speed.
			anims.SetFrameDelay(97, 0, 0.2f);
			anims.SetFrameDelay(98, 0, 0.2f);
			anims.SetFrameDelay(99, 2, 0.2f);
			anims.SetFrameDelay(100, 0, 0.2f);

			// Fills slot 88 with a 20-entry list drawn from frames 0 to 14. Frames 1, 4 and 6
			// appear twice and frame 10 three times. The 88 just before the array is the slot's
			// own index.
			anims.AddAdvancedAnimation("drinkTea", 88, 0, 0, 0.12f, -1, 88, new int[]{ 0, 1, 1, 2, 3, 4, 4, 5, 6, 6, 7, 8, 9, 10, 10, 10, 11, 12, 13, 14 });

			// lieDown freezes slot 38 on frame 11, the last of its twelve frames. sit reuses frame
			// 0 of slot 90, sitTalk, and crawl uses frame 0 of slot 97.
			anims.AddNamedFreezeFrame("crawl", 97, 0);
			anims.AddNamedFreezeFrame("lieDown", 38, 11);
			anims.AddNamedFreezeFrame("sit", 90, 0);
			return anims;
		}

		/// <summary>
		/// Swaps in 34 sheets of 96 by 96 frames and fills 55 slots. From the second name on, each
		/// strip length matches slots 21 to 53 in order: sprWebbed goes with the one-frame slot 21,
		/// sprFlailLoop_strip8 with the eight-frame slot 25, and floatingTalk_strip9 with slot 53.
		/// Inserting a name or a slot in the middle shifts this correspondence. Slot 54 is filled
		/// last by AddAdvancedAnimationExtreme.
		/// </summary>
		public static TextureSpriteAnimator CreateMechanicAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.SetNewTexture("Characters\\Geddy\\", 96, 96, new string[]{ 
				"spr_mechanic_96x96",
				"sprWebbed",
				"sprWebbedTalk_strip9",
				"sprThrown",
				"sprFlailStart_strip3",
				"sprFlailLoop_strip8",
				"sprFlailEnd_strip2",
				"hammerChargeAir1_strip3",
				"hammerChargeAir2_strip3",
				"hammerDrawAirPart1NoBlink_strip11",
				"hammerDrawAirPart2NoBlink_strip11",
				"distressShoot_strip5",
				"distressTalk_strip11",
				"distressTalkStop_strip3",
				"distressHolster_strip6",
				"fallen",
				"madStart_strip5",
				"madTalk_strip14",
				"madThrow_strip13",
				"madEnd_strip2",
				"worried_strip5",
				"talkWorried_strip12",
				"endWorried_strip4",
				"wallSlide",
				"readyToHammer_strip6",
				"readyToHammerTalk_strip4",
				"sadIdle",
				"sadTalk_strip12",
				"sadWalk_strip6",
				"struggle_strip6",
				"climbPart1_strip14",
				"climbPart2_strip9",
                "floating_strip3",
                "floatingTalk_strip9"});

			TextureSpriteAnimator spriteAnims = new TextureSpriteAnimator(sprites, t, 55);
			spriteAnims.setAnimationDetails(0, 11, -1, 0, 0.12f, -1, "idle");		// idle
			spriteAnims.setAnimationDetails(1, 5, 0, 0, 0.08f);			// webbed submit
			spriteAnims.setAnimationDetails(2, 11, 0, 0, 0.08f);		// webbed talk
			spriteAnims.setAnimationDetails(3, 6, 0, 0, 0.08f);			// throwed
			spriteAnims.setAnimationDetails(4, 1, -1, 0, 0.15f, -1, "fall");// fall
			spriteAnims.setAnimationDetails(5, 3, 0, 0, 0.15f, -1, "land");// land
			spriteAnims.setAnimationDetails(6, 13, -1, 0, 0.08f, -1, "talk");		// talk
			spriteAnims.setAnimationDetails(7, 5, -1, 3, 0.15f, -1, "scared"); // scared idle
			spriteAnims.setAnimationDetails(8, 6, -1, 0, 0.15f, -1, "walk");		// walk
			spriteAnims.setAnimationDetails(9, 5, 0, 0, 0.12f, -1, "kick1");			// kick
			spriteAnims.setAnimationDetails(10, 3, 0, 0, 0.12f, -1, "kick2");		// kick aftershock
			spriteAnims.setAnimationDetails(11, 15, -1, 9, 0.13f, -1, "hammer");		// pose
			spriteAnims.setAnimationDetails(12, 8, 0, 0, 0.12f, 0, "stopHammer");
			spriteAnims.setAnimationDetails(13, 6, 0, 0, 0.08f);
			spriteAnims.setAnimationDetails(14, 6, 0, 0, 0.08f);
			spriteAnims.setAnimationDetails(15, 15, 0, 0, 0.12f, -1, "pushButton");
			spriteAnims.setAnimationDetails(16, 15, -1, 3, 0.08f, -1, "talkContemplate");
			spriteAnims.setAnimationDetails(17, 6, -1, 0, 0.08f, "run");
			spriteAnims.setAnimationDetails(18, 5, 0, 0, 0.08f);
			spriteAnims.setAnimationDetails(19, 5, 0, 0, 0.08f);
			spriteAnims.setAnimationDetails(20, 5, 0, 0, 0.08f);
			spriteAnims.setAnimationDetails(21, 1, 0, 0, 0.0f, -1, "webbed");
			spriteAnims.setAnimationDetails(22, 9, -1, 0, 0.1f, -1, "webbedTalk");
			spriteAnims.setAnimationDetails(23, 1, 0, 0, 0.0f, "thrown");
			// flailStart names 25 (flailLoop) and flailStop names 0 (idle). Further down,
			// drawHammer1 names 30, drawHammer2 names 27 (hammerChargeAir1) and madThrow names 36
			// (madStart). stopHammer, madEnd, worriedEnd and climbPart2 all name 0.
			spriteAnims.setAnimationDetails(24, 3, 0, 0, 0.12f, 25, "flailStart");
			spriteAnims.setAnimationDetails(25, 8, -1, 0, 0.12f, -1, "flailLoop");
			spriteAnims.setAnimationDetails(26, 2, 0, 0, 0.12f, 0, "flailStop");
			spriteAnims.setAnimationDetails(27, 3, -1, 1, 0.1f, "hammerChargeAir1");	   // airCharge stage 1
			spriteAnims.setAnimationDetails(28, 3, -1, 1, 0.1f, "hammerChargeAir2");		// airCharge stage 2
			spriteAnims.setAnimationDetails(29, 11, 0, 0, 0.06f, 30, "drawHammer1");    // airDraw Part 1
			spriteAnims.setAnimationDetails(30, 10, 0, 0, 0.06f, 27, "drawHammer2", 1);    // airDraw Part 2
			spriteAnims.setAnimationDetails(31, 5, 0, 0, 0.12f, -1, "distressShoot");	//	distress Part 1 - shooting with Molstrom
			spriteAnims.setAnimationDetails(32, 11, -1, 1, 0.12f, -1, "distressTalk");	//	distress Part 2 - telling Molstrom
			spriteAnims.setAnimationDetails(33, 3, 0, 0, 0.12f, -1, "distressTalkStop");//	distress Part 2 - telling Molstrom
			spriteAnims.setAnimationDetails(34, 6, 0, 0, 0.12f, -1, "distressHolster");	//	distress Part 3 - returning to Otus
			spriteAnims.setAnimationDetails(35, 1, 0, 0, 0.12f, -1, "fallen");
			spriteAnims.setAnimationDetails(36, 5, 0, 0, 0.12f, -1, "madStart");
			spriteAnims.setAnimationDetails(37, 14, -1, 0, 0.12f, -1, "madTalk");	// talk
			spriteAnims.setAnimationDetails(38, 13, 0, 0, 0.12f, 36, "madThrow", 4);
			spriteAnims.setAnimationDetails(39, 2, 0, 0, 0.12f, 0, "madEnd");
			spriteAnims.setAnimationDetails(40, 5, 0, 0, 0.12f, -1, "worriedStart");
			spriteAnims.setAnimationDetails(41, 12, -1, 0, 0.12f, -1, "worriedTalk");
			spriteAnims.setAnimationDetails(42, 4, 0, 0, 0.12f, 0, "worriedEnd");
			spriteAnims.setAnimationDetails(43, 1, 0, 0, 0.12f, "wallSlide");
			spriteAnims.setAnimationDetails(44, 6, 0, 0, 0.1f, -1, "readyToHammer");
			spriteAnims.setAnimationDetails(45, 4, -1, 0, 0.12f, -1, "readyToHammerTalk");
			spriteAnims.setAnimationDetails(46, 1, 0, 0, 0.1f, -1, "sadIdle");
			spriteAnims.setAnimationDetails(47, 12, -1, 0, 0.12f, -1, "sadTalk");
			spriteAnims.setAnimationDetails(48, 6, -1, 0, 0.16f, -1, "sadWalk");
			spriteAnims.setAnimationDetails(49, 6, -1, 0, 0.12f, -1, "struggle");
			spriteAnims.setAnimationDetails(50, 14, 0, 0, 0.08f, -1, "climbPart1");
			spriteAnims.setAnimationDetails(51, 9, 0, 0, 0.12f, 0, "climbPart2");
			spriteAnims.setAnimationDetails(52, 3, -1, 0, 0.09f, -1, "floating");
			spriteAnims.setAnimationDetails(53, 9, -1, 0, 0.11f, -1, "floatingTalk");

			// The values pair up as slot then frame: 24,0 24,1 24,2, then 25,0 through 25,4, then
			// 26,0 26,1. These ten pairs take all three frames of flailStart, the first five of
			// flailLoop's eight, and both frames of flailStop.
			spriteAnims.AddAdvancedAnimationExtreme("splash", 54, 0, 0, 0.12f, 0, new int[]{ 24, 0, 24, 1, 24, 2, 25, 0, 25, 1, 25, 2, 25, 3, 25, 4, 26, 0, 26, 1 });
			// madIdle and mad both point at slot 37 frame 1, so either name gives the same still
			// frame. worried points at slot 41 frame 4. The sad alias maps to slot 46, sadIdle.
			spriteAnims.AddNamedFreezeFrame("contemplate", 16, 2);
			spriteAnims.AddNamedFreezeFrame("madIdle", 37, 1);
			spriteAnims.AddNamedFreezeFrame("mad", 37, 1);
			spriteAnims.AddNamedFreezeFrame("worried", 41, 4);
			spriteAnims.AddAnimationAlias("sad", 46);

			// Links slot 16 to itself at frame 2, the same frame the contemplate freeze frame
			// uses.
			spriteAnims.AddFrameTransition(16, 16, 2);
			spriteAnims.Loop = true;
			spriteAnims.active = true;
			t.AddAnimator(spriteAnims);
			t.Animator = spriteAnims;
			return spriteAnims;
		}

		/// <summary>
		/// Uses the SpriteHandler overload of CreateAnimations with three slots filled in call
		/// order. It then adds four freeze frames, all inside slot 2 (talk, eight frames). beaten
		/// and onWall share the same slot and frame, so they show the same image.
		/// </summary>
		public static TextureSpriteAnimator CreateCityDefenderAnims(SpriteHandler spriteHandler, TextureSprite self)
		{
			self.CreateAnimations(spriteHandler, 3, true);

			self.DefineAnimation(10, "runGunRaised", -1, 0, 0.06f);		// run with gun raised
			self.DefineAnimation(10, "run", -1, 0, 0.06f);				// run
			self.DefineAnimation(8, "talk",-1,  0, 0.09f);				// talk

			self.Animator.AddNamedFreezeFrame("beaten", 2, 8);
			self.Animator.AddNamedFreezeFrame("beaten2", 2, 9);
			self.Animator.AddNamedFreezeFrame("onWall", 2, 8);
			self.Animator.AddNamedFreezeFrame("idle", 2, 0);
			return self.Animator;
		}

		/// <summary>
		/// Sets a 20 by 10 box, adds the gnomeAlert_strip6 sheet and puts a white FullColorShader
		/// on the renderer, whose as-cast must succeed. The animator is bound to
		/// MovementCreator.buildingLevel rather than sprites.level, so it belongs to whichever
		/// level that field holds when this runs.
		/// </summary>
		public static TextureSpriteAnimator CreateGnomeAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-10, -28, 20, 10);
			t.AddTextures(sprites.level, "Levels\\Level2\\", new string[]{
				"gnomeAlert_strip6"});
			TextureSpriteRenderer sr = t.SpriteRenderer as TextureSpriteRenderer;
			sr.shader = new FullColorShader(sprites, "solidColor", Color.White);

			TextureSpriteAnimator spriteAnims = new TextureSpriteAnimator(MovementCreator.buildingLevel, t, 15);
			spriteAnims.setAnimationDetails(0, 4, -1, 0, 0.15f);				//	idleAlert
			spriteAnims.setAnimationDetails(1, 5, -1, 0, 0.15f);         	//	idle
			spriteAnims.setAnimationDetails(2, 3, 0, 0, 0.15f);         		//	alertIdle
			spriteAnims.setAnimationDetails(3, 3, 0, 0, 0.15f);         		//	alert
			spriteAnims.setAnimationDetails(4, 4, -1, 0, 0.15f);            //	leave
			spriteAnims.setAnimationDetails(5, 8, -1, 0, 0.15f);			//	throw
			spriteAnims.setAnimationDetails(6, 13, 0, 12, 0.1f);			//	broke Gjoll
			spriteAnims.setAnimationDetails(7, 6, 0, 0, 0.15f);				//	wait
			spriteAnims.setAnimationDetails(8, 8, -1, 0, 0.15f);			//	trap
			spriteAnims.setAnimationDetails(9, 2, -1, 0, 0.15f);		//	climb
			spriteAnims.setAnimationDetails(10, 3, -1, 1, 0.15f);			//	charge
			spriteAnims.setAnimationDetails(11, 5, 0, 0, 0.15f);			//	release
			spriteAnims.setAnimationDetails(12, 5, -1, 0, 0.15f);			// chained
			spriteAnims.setAnimationDetails(13, 5, -1, 4, 0.15f);			// chainedTalk
			spriteAnims.setAnimationDetails(14, 6, 0, 0, 0.08f);			// drag
			spriteAnims.Loop = true;
			spriteAnims.active = true;
			t.AddAnimator(spriteAnims);
			return spriteAnims;
		}

		/// <summary>
		/// A single 13-frame slot, with Loop and active set before the animator is attached.
		/// </summary>
		public static TextureSpriteAnimator CreateTeleportEffectAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator spriteAnims = new TextureSpriteAnimator(sprites, 1);
			spriteAnims.setAnimationDetails(0, 13, -1, 0, 0.1f);
			spriteAnims.Loop = true;
			spriteAnims.active = true;
			t.AddAnimator(spriteAnims);
			return spriteAnims;
		}

		/// <summary>
		/// The box spans x -18 to 17 and y -57 to -14. Loop is set false here, whereas most
		/// creators in this class set it true or leave it untouched.
		/// </summary>
		public static TextureSpriteAnimator CreateSpikeballAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-18, -57, 35, 43);
			TextureSpriteAnimator spriteAnims = new TextureSpriteAnimator(sprites, 4);
			spriteAnims.setAnimationDetails(0, 4, 0, 0, 0.08f);				//  idle1
			spriteAnims.setAnimationDetails(1, 4, 0, 0, 0.08f);         	//  idle2
			spriteAnims.setAnimationDetails(2, 7, -1, 0, 0.12f);         	//  active
			spriteAnims.setAnimationDetails(3, 1, -1, 0, 0.12f, -1, "webbed");         	//  webbed
			spriteAnims.Loop = false;
			spriteAnims.active = true;
			t.AddAnimator(spriteAnims);
			return spriteAnims;
		}

		/// <summary>
		/// The three blink slots are attached first. A CloudEyesAnimationController holding
		/// spriteAnims is then attached as a second animator on the same sprite. The plain animator
		/// is what gets returned.
		/// </summary>
		public static TextureSpriteAnimator CreateCloudEyesAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator spriteAnims = new TextureSpriteAnimator(sprites, 3);
			spriteAnims.setAnimationDetails(0, 4, 0, 0, 0.2f);				//  idleBlink
			spriteAnims.setAnimationDetails(1, 4, 0, 0, 0.2f);         		//  idle2
			spriteAnims.setAnimationDetails(2, 3, 0, 0, 0.2f);         		//  idle3
			spriteAnims.Loop = true;
			spriteAnims.active = true;
			t.AddAnimator(spriteAnims);
			CloudEyesAnimationController animationController = new CloudEyesAnimationController(sprites, spriteAnims);
			t.AddAnimator(animationController);
			return spriteAnims;
		}

		/// <summary>
		/// The three slots have the same shape (ten frames at 0.15f), so only their index tells
		/// them apart.
		/// </summary>
		public static TextureSpriteAnimator CreateBirdAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator spriteAnims = new TextureSpriteAnimator(sprites, 3);
			spriteAnims.setAnimationDetails(0, 10, -1, 0, 0.15f);				//	idle
			spriteAnims.setAnimationDetails(1, 10, -1, 0, 0.15f);         	//	jumping
			spriteAnims.setAnimationDetails(2, 10, -1, 0, 0.15f);         	//	flying
			spriteAnims.Loop = true;
			spriteAnims.active = true;
			t.AddAnimator(spriteAnims);
			return spriteAnims;
		}

		/// <summary>
		/// Adds 29 sheets to t, then builds 42 custom-timing slots. From headupTalk_strip11 on,
		/// each name's strip length matches slots 13 to 41 in order: turn_strip3 goes with slot 14
		/// and standUp_strip12 with slot 41. Slot details are written through t.Animator, frame
		/// delays and transitions through the returned anims object, and the method returns
		/// t.Animator. CreateCustomTimingAnimations gets null for the level and sprites as the
		/// handler, the reverse of the hero builder.
		/// </summary>
		public static TextureSpriteAnimator CreateMentorAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.AddTextures(sprites.level, "Characters\\Asio\\", new string[]{
				"headupTalk_strip11",
				"turn_strip3",
				"turnUp_strip5",
				"turnUpTalk_strip11",
				"turnDown_strip4",
				"foldArms_strip5",
				"foldArmsAndTwitch_strip4",
				"foldArmsAndSnapTalk_strip9",
				"unfold_strip5",
				"shrug_strip6",
				"spreadWingsPart1_strip5",
				"run_strip8",
				"runTalking_strip8",
				"walkieTalkie_strip12",
				"exitOtusHouse_strip14",
				"spreadWingsPart2_strip8",
				"facepalmPart1_strip9",
				"facepalmPart2_strip4",
				"sad_strip4",
				"sadTalk_strip8",
				"sadEnd_strip6",
				"hugOtusPart1_strip9",
				"hugOtusPart2_strip6",
				"hugOtusTalk_strip2",
				"hugEnd_strip6",
				"sitDown_strip12",
				"sitTalk_strip14",
				"sitTalkPart2_strip4",
				"standUp_strip12"});
			// The box spans x -13 to 13 and y -84 to -24.
			t.collisionDefinition = new Rectangle(-13, -84, 26, 60);
			CustomTimingSpriteAnimator anims = t.CreateCustomTimingAnimations(null, 42, true, sprites);
			t.Animator.setAnimationDetails(0, 1, -1, 0, 0.15f, -1, "idle");         // IDLE
			t.Animator.setAnimationDetails(1, 7, -1, 6, 0.08f, "fly");       // HEADUP				
			t.Animator.setAnimationDetails(2, 4, 0, 0, 0.2f);     // HEADUPTALK
			t.Animator.setAnimationDetails(3, 4, -1, 3, 0.15f);          // TURN
			t.Animator.setAnimationDetails(4, 7, 0, 0, 0.15f);           // TURN-UP
			t.Animator.setAnimationDetails(5, 6, -1, 1, 0.14f, -1, "talk");         // POINT TALK
			t.Animator.setAnimationDetails(6, 9, -1, 3, 0.14f, -1, "talkAndPoint");         // POINT TALK WITH ARM
			t.Animator.setAnimationDetails(7, 6, -1, 0, 0.15f, -1, "walk");         // WALK
			t.Animator.setAnimationDetails(8, 5, 0, 0, 0.15f, -1, "land");          // LAND
			t.Animator.setAnimationDetails(9, 1, -1, 0, 0.15f, -1, "lookUp");    		// LOOK UP
			t.Animator.setAnimationDetails(10, 10, -1, 6, 0.15f, -1, "talkAndThink");        // TALK THOUGHTFULLY
			t.Animator.setAnimationDetails(11, 8, -1, 2, 0.15f, -1, "talkSkeptical");		//	talk skeptical
			t.Animator.setAnimationDetails(12, 1, -1, 0, 0.15f, -1, "idleThink");        //  idle thought
			t.Animator.setAnimationDetails(13, 11, -1, 2, 0.12f, -1, "headUpTalk");        //  headUp talk
			t.Animator.setAnimationDetails(14, 3, 0, 0, 0.12f, -1, "turn");         // TURN
			t.Animator.setAnimationDetails(15, 5, 0, 0, 0.12f, -1, "turnUp");          // TURN-UP
			t.Animator.setAnimationDetails(16, 11, -1, 0, 0.12f, -1, "turnUpTalk");        // TURN-UP-TALK
			t.Animator.setAnimationDetails(17, 4, 0, 0, 0.12f, -1, "turnDown");          // TURN-DOWN
			t.Animator.setAnimationDetails(18, 5, 0, 0, 0.16f, -1, "foldArms");          // FOLD-ARMS
			t.Animator.setAnimationDetails(19, 4, -1, 0, 0.16f, -1, "foldArmsTwitch");         // FOLDED-ARMS-TWITCH
			t.Animator.setAnimationDetails(20, 9, -1, 4, 0.16f, -1, "foldArmsTalk");         // TALK-FOLDED-ARMS
			t.Animator.setAnimationDetails(21, 5, 0, 0, 0.16f, -1, "unfoldArms");          // UNFOLD-ARMS
			t.Animator.setAnimationDetails(22, 6, 0, 0, 0.16f, -1, "shrug");          // SHRUG
			t.Animator.setAnimationDetails(23, 5, 0, 0, 0.16f, "spreadWings");       // SPREAD-WINGS
			t.Animator.setAnimationDetails(24, 8, -1, 0, 0.12f, -1, "run");       // RUN
			t.Animator.setAnimationDetails(25, 8, -1, 0, 0.12f, -1, "runTalking");	// RUN-TALK
			t.Animator.setAnimationDetails(26, 12, -1, 0, 0.15f, -1, "walkieTalkie");     // WALKIE-TALKIE-TALK#
			t.Animator.setAnimationDetails(27, 14, 0, 0, 0.15f, -1, "exitOtusHouse");     // exitOtusHouse
			t.Animator.setAnimationDetails(28, 8, 0, 0, 0.06f, -1, "spreadWingsPart2");			// SPREAD WINGS PART 2
			t.Animator.setAnimationDetails(29, 9, 0, 0, 0.06f, -1, "facepalm");		// facepalm part 1
			t.Animator.setAnimationDetails(30, 4, 0, 0, 0.06f, 0, "facepalmEnd");		// facepalm part 2
			t.Animator.setAnimationDetails(31, 4, 0, 0, 0.12f, -1, "sad");		// sad
			t.Animator.setAnimationDetails(32, 8, -1, 0, 0.12f, -1, "sadTalk");		// sadTalk
			t.Animator.setAnimationDetails(33, 6, 0, 0, 0.12f, 0, "sadEnd");		// sadEnd
			t.Animator.setAnimationDetails(34, 9, 0, 0, 0.12f, -1, "hugOtus1");	// hugOtusPart1
			t.Animator.setAnimationDetails(35, 6, 0, 0, 0.12f, -1, "hugOtus2");	// hugOtusPart2
			t.Animator.setAnimationDetails(36, 2, -1, 0, 0.2f, -1, "hugTalk");
			t.Animator.setAnimationDetails(37, 6, 0, 0, 0.12f, 31, "hugEnd", 3);
			t.Animator.setAnimationDetails(38, 12, 0, 0, 0.1f, -1, "sitDown");       // sitDown
			// sitTalk names 40 and sitTalk2 names 39, so the two slots refer to each other. hugEnd
			// above names 31 (sad) and adds 3 after its name.
			t.Animator.setAnimationDetails(39, 14, 0, 0, 0.1f, 40, "sitTalk");
			t.Animator.setAnimationDetails(40, 4, 0, 0, 0.1f, 39, "sitTalk2");
			t.Animator.setAnimationDetails(41, 12, 0, 0, 0.16f, -1, "standUp");

			// sitDown frame 5 gets 0.2f against the slot's 0.1f.
			anims.SetFrameDelay("sitDown", 5, 0.2f);
			anims.SetFrameDelay("standup", 6, 0.25f);

			t.Animator.AddNamedFreezeFrame("sit", 39, 0);
			// skeptical and skepticalIdle both point at slot 11 frame 0, so the two names are
			// interchangeable.
			t.Animator.AddNamedFreezeFrame("skeptical", 11, 0);
			t.Animator.AddNamedFreezeFrame("skepticalIdle", 11, 0);
			// sadTalk (32) and hugEnd (37) are both linked to slot 31, sad, at frame 3. This
			// matches the 31 and 3 already given in hugEnd's own definition.
			anims.AddFrameTransition(32, 31, 3);
			anims.AddFrameTransition(37, 31, 3);
			t.Animator.Loop = true;
			t.Animator.active = true;
			return t.Animator;
		}

		public static TextureSpriteAnimator CreateSpiderAnims(SpriteHandler sprites, TextureSprite t)
		{
			// The strip lengths in this list match slots 14 to 47 in order, from the six-frame
			// miss strips at 14 to 16 through floatingTalk_strip9 at 47, so adding a name or a
			// slot in that range shifts the pairing.
			string[] textures = new string[]{
				"miss_strip6",
				"missDown_strip6",
				"missUp_strip6",
				"throwBox_strip9",
				"worried_strip3",
				"worriedTalk_strip6",
				"worriedEnd_strip2",
				"sad_strip3",
				"sadTalk_strip6",
				"cower_strip4",
				"cowerBack_strip2",
				"dejectedIdle",
				"dejectedBlink_strip4",
				"dejectedJumpUp_strip2",
				"dejectedJumpDown_strip3",
				"laughLoop_strip8",
				"laughLoopEnd_strip2",
				"dejectedUncrossArms_strip2",
				"idleToDejected_strip4",
				"idleToMad_strip4",
				"madTalk_strip7",
				"madTalkEnd_strip3",
				"madToIdle_strip4",
				"running_strip6",
				"startled_strip6",
				"thrownUp_strip2",
				"thrownFalling_strip4",
				"thrownLand_strip7",
				"turned",
				"turnedTalk_strip9",
				"turnedToDejected_strip8",
                "struggle_strip4",
                "floating_strip3",
                "floatingTalk_strip9"};
			t.AddTextures(sprites.level, "Characters\\Twig", textures);
			// 49 slots: 0 to 47 are defined directly, and 48 comes from AddAdvancedAnimation at
			// the end.
			TextureSpriteAnimator spriteAnims = new TextureSpriteAnimator(sprites, t, 49);
			spriteAnims.setAnimationDetails(0, 8, -1, 7, 0.15f, "crossArms");                 // CROSSARMS			
			spriteAnims.setAnimationDetails(1, 2, -1, 0, 0.15f, "jumpUp");            // JUMPUP			
			spriteAnims.setAnimationDetails(2, 3, -1, 1, 0.15f, "jumpDown");            // JUMPDOWN

			spriteAnims.setAnimationDetails(3, 10, -1, 0, 0.1f, "talk");           // TALK START!
			spriteAnims.setAnimationDetails(4, 6, 0, 0, 0.1f, "point");             // POINT
			spriteAnims.setAnimationDetails(5, 10, -1, 0, 0.1f, "talkPoint");      // TALK POINT
			spriteAnims.setAnimationDetails(6, 3, -1, 0, 0.1f, "laugh");          // LAUGH
			spriteAnims.setAnimationDetails(7, 6, 0, 0, 0.12f, "uncrossArms");

			spriteAnims.setAnimationDetails(8, 11, 0, 0, 0.12f, "pullOutWeb");                 // PULLOUTWEB
			spriteAnims.setAnimationDetails(9, 4, -1, 2, 0.15f, "rideWeb");        // webRide
			spriteAnims.setAnimationDetails(10, 6, 0, 0, 0.15f);        // horizontalThrow
			spriteAnims.setAnimationDetails(11, 6, 0, 0, 0.15f);         // aboveThrow
			spriteAnims.setAnimationDetails(12, 6, 0, 0, 0.15f);        // belowThrow

			spriteAnims.setAnimationDetails(13, 1, -1, 0, 0.15f, "idle");

			spriteAnims.setAnimationDetails(14, 6, 0, 0, 0.08f, "missStraight");
			spriteAnims.setAnimationDetails(15, 6, 0, 0, 0.08f, "missUp");
			spriteAnims.setAnimationDetails(16, 6, 0, 0, 0.08f, "missDown");

			spriteAnims.setAnimationDetails(17, 9, 0, 0, 0.12f, "throwBox");

			spriteAnims.setAnimationDetails(18, 3, 0, 0, 0.12f, -1, "worried");

			spriteAnims.setAnimationDetails(19, 6, -1, 0, 0.12f, -1, "worriedTalk");
			// worriedEnd, laughLoopEnd, madToIdle, startled and thrownLand name slot 13 (idle).
			// dejectedBlink, dejectedUncrossArms, idleToDejected and turnedToDejected name slot 25
			// (dejected).
			spriteAnims.setAnimationDetails(20, 2, 0, 0, 0.12f, 13, "worriedEnd");
			spriteAnims.setAnimationDetails(21, 3, 0, 0, 0.12f, -1, "sad");

			spriteAnims.setAnimationDetails(22, 6, -1, 0, 0.12f, -1, "sadTalk");
			spriteAnims.setAnimationDetails(23, 4, -1, 2, 0.12f, -1, "cower");
			spriteAnims.setAnimationDetails(24, 2, -1, 0, 0.12f, -1, "cowerBack");
			spriteAnims.setAnimationDetails(25, 1, 0, 0, 0.12f, -1, "dejected");

			spriteAnims.setAnimationDetails(26, 4, 0, 0, 0.12f, 25, "dejectedBlink");
			spriteAnims.setAnimationDetails(27, 2, -1, 0, 0.12f, "dejectedUp");
			spriteAnims.setAnimationDetails(28, 3, -1, 1, 0.12f, "dejectedDown");

			spriteAnims.setAnimationDetails(29, 8, -1, 5, 0.08f, "laughLoop");
			spriteAnims.setAnimationDetails(30, 2, -1, 1, 0.12f, 13, "laughLoopEnd");

			spriteAnims.setAnimationDetails(31, 2, 0, 1, 0.12f, 25, "dejectedUncrossArms");
			spriteAnims.setAnimationDetails(32, 4, 0, 1, 0.12f, 25, "idleToDejected");
			spriteAnims.setAnimationDetails(33, 4, 0, 1, 0.12f, -1, "idleToMad");
			spriteAnims.setAnimationDetails(34, 7, -1, 1, 0.12f, -1, "madTalk");
			spriteAnims.setAnimationDetails(35, 3, 0, 1, 0.12f, -1, "madTalkEnd");
			spriteAnims.setAnimationDetails(36, 4, 0, 1, 0.12f, 13, "madToIdle");

			spriteAnims.setAnimationDetails(37, 6, -1, 1, 0.12f, -1, "running");

			spriteAnims.setAnimationDetails(38, 6, 0, 1, 0.12f, 13, "startled");

			spriteAnims.setAnimationDetails(39, 2, -1, 1, 0.09f, -1, "thrownUp");
			spriteAnims.setAnimationDetails(40, 4, 0, 1, 0.09f, -1, "thrownFalling");
			spriteAnims.setAnimationDetails(41, 7, 0, 1, 0.09f, 13, "thrownLand");

			spriteAnims.setAnimationDetails(42, 1, -1, 1, 0.12f, -1, "turned");

			spriteAnims.setAnimationDetails(43, 9, -1, 1, 0.12f, -1, "turnedTalk");

			spriteAnims.setAnimationDetails(44, 8, 0, 1, 0.12f, 25, "turnedToDejected");
			spriteAnims.setAnimationDetails(45, 4, 3, 2, 0.12f, -1, "struggle");

            spriteAnims.setAnimationDetails(46, 3, -1, 0, 0.09f, -1, "floating");
            spriteAnims.setAnimationDetails(47, 9, -1, 0, 0.11f, -1, "floatingTalk");

			// startledStill freezes slot 38 on frame 2. scared is an alias for slot 23, cower, and
			// mad freezes slot 34, madTalk, on frame 0.
			spriteAnims.AddNamedFreezeFrame("startledStill", 38, 2);
			spriteAnims.AddAnimationAlias("scared", 23);
			spriteAnims.AddNamedFreezeFrame("mad", 34, 0);
			// Each talk slot is linked to its matching non-talking slot at frame 2: worriedTalk
			// (19) to worried (18), and sadTalk (22) to sad (21).
			spriteAnims.AddFrameTransition(19, 18, 2);
			spriteAnims.AddFrameTransition(22, 21, 2);
			// Slot 48 refers back to slot 5, talkPoint, and lists frames 0, 4, 5 and 6 of
			// talkPoint's ten.
			spriteAnims.AddAdvancedAnimation("talkPointSingle", 48, 0, 0, 0.12f, -1, 5,
				 new int[] { 0, 4, 5, 6 });
			spriteAnims.active = true;
			t.Animator = spriteAnims;
			t.AddAnimator(spriteAnims);
			return spriteAnims;
		}

		/// <summary>
		/// Only sets an 18 by 5 box and returns null, so no animator is attached and the switch
		/// sets the caller's anims to null.
		/// </summary>
		public static TextureSpriteAnimator CreateTeapotAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-9, -14, 18, 5);
			return null;
		}

		/// <summary>
		/// The three obstacle boxes are chosen by IsFlipped as it reads now, so flipping the sprite
		/// later does not swap them. In the flipped set, the first two boxes start further left
		/// (-180 and -150 against -154 and -121), and the third box is 50 tall against 61. The
		/// method returns null.
		/// </summary>
		public static TextureSpriteAnimator CreateSearchShipAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.ObstacleCollisionList = new Rectangle[3];
			if(t.IsFlipped)
			{
				t.ObstacleCollisionList[0] = new Rectangle(-180, -224, 333, 17);
				t.ObstacleCollisionList[1] = new Rectangle(-150, -201, 278, 69);
				t.ObstacleCollisionList[2] = new Rectangle(-120, -118, 172, 50);
			}
			else
			{
				t.ObstacleCollisionList[0] = new Rectangle(-154, -224, 333, 17);
				t.ObstacleCollisionList[1] = new Rectangle(-121, -201, 278, 69);
				t.ObstacleCollisionList[2] = new Rectangle(-47, -118, 172, 61);
			}
			return null;
		}

		/// <summary>
		/// Centres the origin and sets a box spanning x -11 to 12 and y -5 to 2. No animator is
		/// made, and null is returned.
		/// </summary>
		public static TextureSpriteAnimator CreateRockAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.collisionDefinition = new Rectangle(-11, -5, 23, 7);
			return null;
		}

		/// <summary>
		/// Three slots of 6, 12 and 9 frames. When canFlip is false, a StillSprite is attached
		/// after the animator, so the sprite carries two added animators.
		/// </summary>
		public static TextureSpriteAnimator CreateFishAnims(SpriteHandler sprites, TextureSprite t, bool canFlip)
		{
			t.collisionDefinition = new Rectangle(-14, -39, 27, 24);
			TextureSpriteAnimator anims =  new TextureSpriteAnimator(sprites, 3);
			anims.setAnimationDetails(0, 6, -1, 0, 0.15f);
			anims.setAnimationDetails(1, 12, -1, 0, 0.11f);
			anims.setAnimationDetails(2, 9, 0, 0, 0.15f);
			anims.active = true;
			t.AddAnimator(anims);
			if(!canFlip)
			{
				t.AddAnimator(new StillSprite(sprites));
			}
			return anims;
		}

		/// <summary>
		/// Starts the single five-frame slot on its last frame before attaching it. With
		/// CurrentMaxFrame at 5, CurrentFrame becomes 4.
		/// </summary>
		public static TextureSpriteAnimator CreateBedAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims =  new TextureSpriteAnimator(sprites, 1);
			anims.setAnimationDetails(0, 5, 0, 0, 0.15f);
			anims.CurrentFrame = anims.CurrentMaxFrame - 1;
			t.AddAnimator(anims);
			anims.Loop = true;
			anims.active = true;
			return anims;
		}

		/// <summary>
		/// Uses the same size-based formula as the "sprite" case: a 42 by 42 block gets
		/// Rectangle(-21, -42, 42, 42). Returns null.
		/// </summary>
		public static TextureSpriteAnimator CreateBreakableBlockAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-(t.DestinationRect.Width/2), -t.DestinationRect.Height, t.DestinationRect.Width,
				t.DestinationRect.Height);
			return null;
		}

		/// <summary>
		/// Six named slots. The transition links angryTalk (4) to angry (3) at frame 2. The box
		/// spans x -12 to 11 and y -40 to -14.
		/// </summary>
		public static TextureSpriteAnimator CreateProfessorAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-12, -40, 23, 26);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 6);
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f, "idle");		// idle
			anims.setAnimationDetails(1, 6, -1, 0, 0.15f, "walk");			// walk	
			anims.setAnimationDetails(2, 8, -1, 1, 0.12f, "talk");			// talk	
			anims.setAnimationDetails(3, 8, -1, 2, 0.12f, "angry");			// angry
			anims.setAnimationDetails(4, 6, -1, 0, 0.12f, "angryTalk");			// angryTalk
			anims.setAnimationDetails(5, 1, -1, 0, 0.12f, "carried");			// carried
			anims.AddFrameTransition(4, 3, 2);
			anims.active = true;
			anims.Loop = true;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Two slots, flying and idle. A MentorCarryProfessor built from sprites.level, t and this
		/// animator is attached after the animator. The plain animator is what gets returned.
		/// </summary>
		public static TextureSpriteAnimator CreateMentorWithProfessorAnims(SpriteHandler sprites, TextureSprite t)
		{
			Level buildingLevel = sprites.level;
			t.collisionDefinition = new Rectangle(-12, -40, 23, 28);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.setAnimationDetails(0, 7, -1, 0, 0.1f);		// flying
			anims.setAnimationDetails(1, 1, -1, 0, 0.1f);			// idle						
			anims.active = true;
			anims.Loop = true;
			MentorCarryProfessor carryAnims = new MentorCarryProfessor(buildingLevel, t, anims);
			t.AddAnimator(anims);
			t.AddAnimator(carryAnims);
			return anims;
		}

		/// <summary>
		/// All four numeric arguments go into slot 0 unchanged. For the house book, (16, -1, 0,
		/// 0.3f) becomes setAnimationDetails(0, 16, -1, 0, 0.3f).
		/// </summary>
		public static TextureSpriteAnimator CreateOneAnimation(SpriteHandler sprites, TextureSprite t, int frames, int numloops, int loopframe, float speed)
		{
			TextureSpriteAnimator anims =  new TextureSpriteAnimator(sprites, 1);
			anims.setAnimationDetails(0, frames, numloops, loopframe, speed);
			anims.active = true;
			anims.Loop = true;	// makes it loop on world map - so it loops all the time, not just when on the map.
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// When onlyAnims is false (the default), this also sets a white FullColorShader through an
		/// as-cast that must succeed, a fixed origin of (53, 70), and a box spanning x -25 to 20
		/// and y -49 to -20. When it is true, only the nine slots are built and attached. hurt is
		/// two frames with 1 in its third argument, and webbed is one frame at speed 0.
		/// </summary>
		public static TextureSpriteAnimator CreateThrowerAnims(Level level, TextureSprite t, bool onlyAnims = false)
		{
			if(!onlyAnims)
			{
				TextureSpriteRenderer sr = t.SpriteRenderer as TextureSpriteRenderer;
				sr.shader = new FullColorShader(level.sprites, "solidColor", Color.White);
				t.origin = new Vector2(53, 70);
				t.collisionDefinition = new Rectangle(-25, -49, 45, 29);
				t.X = t.X;
			}

			TextureSpriteAnimator anims =  new TextureSpriteAnimator(level, t, 9);

			anims.setAnimationDetails(0, 6, -1, 0, 0.15f);
			anims.setAnimationDetails(1, 6, -1, 0, 0.15f);
			anims.setAnimationDetails(2, 3, -1, 1, 0.3f);
			anims.setAnimationDetails(3, 6, 0, 0, 0.15f);
			anims.setAnimationDetails(4, 2, 1, 0, 0.15f, -1, "hurt");
			anims.setAnimationDetails(5, 6, -1, 0, 0.15f);
			anims.setAnimationDetails(6, 6, -1, 0, 0.15f);
			anims.setAnimationDetails(7, 6, 0, 0, 0.15f);
			anims.setAnimationDetails(8, 1, 0, 0, 0.0f, -1, "webbed");
			anims.active = true;
			anims.Loop = true;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// The collision box spans x -21 to 22 and y -42 to 0, and the same box becomes the only
		/// obstacle entry. Rectangle is a struct, so the array holds a copy, and later changes to
		/// collisionDefinition do not reach it. Returns null.
		/// </summary>
		public static TextureSpriteAnimator CreateDungeonBlock1Anims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-21, -42, 43, 42);
			t.ObstacleCollisionList = new Rectangle[1];
			t.ObstacleCollisionList[0] = t.collisionDefinition;
			return null;
		}

		/// <summary>
		/// Same pattern as block 1, but two pixels taller (y -44 to 0).
		/// </summary>
		public static TextureSpriteAnimator CreateDungeonBlock2Anims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-21, -44, 43, 44);
			t.ObstacleCollisionList = new Rectangle[1];
			t.ObstacleCollisionList[0] = t.collisionDefinition;
			return null;
		}

		/// <summary>
		/// Unlike most creators here, this one never calls t.AddAnimator. The animator reaches the
		/// caller only through the return value, which TryHardCodedAnimations stores in anims.
		/// setAnimation(0, false, 0) runs only after slot 0 has been defined.
		/// </summary>
		public static TextureSpriteAnimator CreateDungeonWetTile(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims =  new TextureSpriteAnimator(sprites, 1);
			anims.active = true;
			anims.Loop = true;
			anims.setAnimationDetails(0, 3, -1, 0, 0.15f);
			anims.setAnimation(0, false, 0);
			return anims;
		}

		/// <summary>
		/// A 32 by 32 box centred on both axes (-16 to 16), with one looping eight-frame slot.
		/// </summary>
		public static TextureSpriteAnimator CreateDroppedItemAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-16, -16, 32, 32);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 1);
			anims.setAnimationDetails(0, 8, -1, 0, 0.15f);
			anims.active = true;
			anims.Loop = true;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// One eight-frame slot with 0 in its third argument and Loop cleared.
		/// </summary>
		public static TextureSpriteAnimator CreateDustAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 1);
			anims.setAnimationDetails(0, 8, 0, 0, 0.08f);
			anims.active = true;
			anims.Loop = false;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Three single-frame slots. An optional size word in args picks slot 1 or 2, and a
		/// FlickerLightMovement using the given Random is attached after the animator. Through the
		/// switch, every vine light shares GameInfo.random.
		/// </summary>
		public static TextureSpriteAnimator CreateVineLightAnims(SpriteHandler sprites, TextureSprite t, System.Random r, string[] args)
		{
			TextureSpriteAnimator anims =  new TextureSpriteAnimator(sprites, 3);
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);
			anims.setAnimationDetails(1, 1, -1, 0, 0.15f);
			anims.setAnimationDetails(2, 1, -1, 0, 0.15f);
			anims.active = true;
			// A null args array throws here; an empty one skips the choice. Matching uses
			// ToUpperInvariant, so "small", "Small" and "SMALL" all select slot 2, and any other
			// word selects nothing.
			if(args.Length > 0)
			{
				if(args[0].ToUpperInvariant() == "MEDIUM")
				{
					anims.setAnimation(1, true, 0);
				}
				else if(args[0].ToUpperInvariant() == "SMALL")
				{
					anims.setAnimation(2, true, 0);
				}
			}
			t.AddAnimator(anims);
			FlickerLightMovement flicker = new FlickerLightMovement(sprites, r);
			t.AddAnimator(flicker);
			return anims;
		}

		/// <summary>
		/// Centres the origin, then subtracts origin.Y from Y. The int cast truncates, so an
		/// origin.Y of 15.5 lowers Y by 15. The three two-frame slots are created with active
		/// cleared.
		/// </summary>
		public static TextureSpriteAnimator CreateRingAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.Y -= (int)t.origin.Y;
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 3);
			anims.setAnimationDetails(0, 2, -1, 0, 0.15f);
			anims.setAnimationDetails(1, 2, -1, 0, 0.15f);
			anims.setAnimationDetails(2, 2, -1, 0, 0.15f);
			anims.active = false;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Moves the origin to the bottom, then defines four single-frame slots at 0.15f.
		/// </summary>
		public static TextureSpriteAnimator CreateBalloonAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginBottom();
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 4);
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);
			anims.setAnimationDetails(1, 1, -1, 0, 0.15f);
			anims.setAnimationDetails(2, 1, -1, 0, 0.15f);
			anims.setAnimationDetails(3, 1, -1, 0, 0.15f);
			anims.active = true;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// The Y shift reads origin.Y after AddOriginY(8), so it includes whatever that call
		/// changed. The box spans x -16 to 16 and y -9 to 17. Eight slots follow, of which hide,
		/// step1, step2, shake and exitShell are named.
		/// </summary>
		public static TextureSpriteAnimator CreateSteambombAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.AddOriginY(8);
			t.Y -= (int)t.origin.Y;
			t.collisionDefinition = new Rectangle(-16, -9, 32, 26);

			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 8);
			//frameCount, end, start, speed
			anims.setAnimationDetails(0, 10, -1, 0, 0.08f);
			anims.setAnimationDetails(1, 1, -1, 0, 0.15f);
			anims.setAnimationDetails(2, 7, 6, 5, 0.13f);
			anims.setAnimationDetails(3, 8, 0, 0, 0.1f, "hide");
			anims.setAnimationDetails(4, 5, 0, 0, 0.06f, "step1");
			anims.setAnimationDetails(5, 5, 0, 0, 0.06f, "step2");
			anims.setAnimationDetails(6, 4, 5, 0, 0.1f, "shake");
			anims.setAnimationDetails(7, 4, 0, 0, 0.1f, "exitShell");
			anims.active = true;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// The collision box spans x -30 to 30. The single obstacle box is 90 wide, spanning x -40
		/// to 50, and both span y -32 to 0. IsPlatform is set, and one six-frame slot loops.
		/// </summary>
		public static TextureSpriteAnimator CreateRaincloudAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-30, -32, 60, 32);
			t.IsPlatform = true;

			t.ObstacleCollisionList = new Rectangle[1];
			t.ObstacleCollisionList[0] = new Rectangle(-40, -32, 90, 32);

			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 1);
			anims.active = true;
			anims.setAnimationDetails(0, 6, -1, 0, 0.15f);
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Folds the origin into the position and zeroes it. At X 200, Y 300 with origin (50, 30),
		/// the result is X 150, Y 270 with origin (0, 0). Fractions of the origin are truncated.
		/// Returns null.
		/// </summary>
		public static TextureSpriteAnimator CreateCloudwaterAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.X -= (int)t.origin.X;
			t.Y -= (int)t.origin.Y;
			t.origin = Vector2.Zero;
			return null;
		}

		/// <summary>
		/// Slots name their follow-ups in the int after the speed: opening (1) names 2, open idle
		/// (2) names 3, and broke (4) names 0. Closing (3) names none.
		/// </summary>
		public static TextureSpriteAnimator CreateDoorAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 5);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);			//	idle
			anims.setAnimationDetails(1, 4, 0, 0, 0.15f, 2);		// opening
			anims.setAnimationDetails(2, 4, 0, 0, 0.15f, 3);    	// open idle
			anims.setAnimationDetails(3, 4, 0, 0, 0.15f);         	//	closing
			anims.setAnimationDetails(4, 8, 0, 0, 0.15f, 0);		//	broke
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// The box spans x -14 to 14 and y -200 to -15. Five slots, where slot 1 passes 3 and slot
		/// 2 passes 2 as its start.
		/// </summary>
		public static TextureSpriteAnimator CreateTorchAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-14, -200, 28, 185);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 5);
			anims.active = true;
			anims.setAnimationDetails(0, 8, -1, 0, 0.15f);
			anims.setAnimationDetails(1, 8, 3, 0, 0.15f);
			anims.setAnimationDetails(2, 12, -1, 2, 0.15f);
			anims.setAnimationDetails(3, 2, 0, 0, 0.15f);
			anims.setAnimationDetails(4, 1, -1, 0, 0.15f);
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Same box as the torch, with only two slots: a one-frame idle and an eight-frame burning
		/// slot that starts at 4.
		/// </summary>
		public static TextureSpriteAnimator CreateTorch2Anims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-14, -200, 28, 185);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.active = true;
			anims.Loop = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);      		//	idle
			anims.setAnimationDetails(1, 8, -1, 4, 0.15f);        		//	burning
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// The box spans y -180 to 5, reaching five pixels below y 0. There is one four-frame slot.
		/// </summary>
		public static TextureSpriteAnimator CreateSmallTorchAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-14, -180, 28, 185);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 1);
			anims.active = true;
			anims.setAnimationDetails(0, 4, -1, 0, 0.15f);
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Centres the origin and shifts Y by it, then sets a box spanning x -28 to 26 and y -10 to
		/// 32. Returns null.
		/// </summary>
		public static TextureSpriteAnimator CreateSpikeAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.Y -= (int)t.origin.Y;
			t.collisionDefinition = new Rectangle(-28, -10, 54, 42);
			return null;
		}

		/// <summary>
		/// Only sets a box spanning x -25 to 22 and y -36 to -16, and returns null.
		/// </summary>
		public static TextureSpriteAnimator CreateBarbNestAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-25, -36, 47, 20);
			return null;
		}

		/// <summary>
		/// A 516 by 602 box, centred on x and rising from y 0. Returns null.
		/// </summary>
		public static TextureSpriteAnimator CreateWaterfallAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-258, -602, 516, 602);
			return null;
		}

		/// <summary>
		/// Centres the origin without shifting Y by it, unlike the ring, spike, plug and target
		/// creators. Two single-frame slots.
		/// </summary>
		public static TextureSpriteAnimator CreateWindHoleAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);      //	idle
			anims.setAnimationDetails(1, 1, -1, 0, 0.15f);        // blowing
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// The collision box spans x -25 to 19 and y -33 to 3. The obstacle box is set separately
		/// and spans x -20 to 21 and y -30 to 0. Returns null.
		/// </summary>
		public static TextureSpriteAnimator CreateDungeonBreakableBrickAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-25, -33, 44, 36);
			t.ObstacleCollisionList = new Rectangle[1];
			t.ObstacleCollisionList[0] = new Rectangle(-20, -30, 41, 30);
			return null;
		}

		/// <summary>
		/// Slot 0 is defined with zero frames and zero speed; slot 1 is a looping six-frame slot.
		/// The box spans x -14 to 22 and y -5 to 1.
		/// </summary>
		public static TextureSpriteAnimator CreatePlugAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.Y -= (int)t.origin.Y;
			t.collisionDefinition = new Rectangle(-14, -5, 36, 6);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.setAnimationDetails(0, 0, 0, 0, 0.0f);    //	idle
			anims.setAnimationDetails(1, 6, -1, 0, 0.12f);        // broken
			anims.active = true;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// A one-frame idle slot and a two-frame slot that starts at 1.
		/// </summary>
		public static TextureSpriteAnimator CreateSwitchAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);      //	idle
			anims.setAnimationDetails(1, 2, -1, 1, 0.15f);        // broken
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Gets its handler through sprites.level.sprites rather than using sprites directly. The
		/// slots match the switch's, and the box spans x -20 to 20 and y -23 to -3.
		/// </summary>
		public static TextureSpriteAnimator CreateButtonAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-20, -23, 40, 20);
			Level level = sprites.level;
			TextureSpriteAnimator anims = new TextureSpriteAnimator(level.sprites, 2);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);      //	idle
			anims.setAnimationDetails(1, 2, -1, 1, 0.15f);        // broken
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// After the origin is centred and Y shifted, the box spans y -23 to 23, evenly around y 0.
		/// Four single-frame slots.
		/// </summary>
		public static TextureSpriteAnimator CreateTargetAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.Y -= (int)t.origin.Y;
			t.collisionDefinition = new Rectangle(-20, -23, 40, 46);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 4);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);      //	default
			anims.setAnimationDetails(1, 1, -1, 0, 0.15f);        // first hit
			anims.setAnimationDetails(2, 1, -1, 0, 0.15f);        // second hit
			anims.setAnimationDetails(3, 1, -1, 0, 0.15f);        // done
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Same origin handling and box as the fixed target, with one eight-frame slot at 0.05f.
		/// </summary>
		public static TextureSpriteAnimator CreateTargetFlyingAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.Y -= (int)t.origin.Y;
			t.collisionDefinition = new Rectangle(-20, -23, 40, 46);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 1);
			anims.active = true;
			anims.setAnimationDetails(0, 8, -1, 0, 0.05f);
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Three slots, all with 0 in their third argument: a one-frame off, an eight-frame open
		/// and a one-frame on.
		/// </summary>
		public static TextureSpriteAnimator CreateOneWayDoorAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 3);
			anims.active = true;
			anims.setAnimationDetails(0, 1, 0, 0, 0.1f);            	//	off
			anims.setAnimationDetails(1, 8, 0, 0, 0.1f);        		// open
			anims.setAnimationDetails(2, 1, 0, 0, 0.1f);        		// on
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Sets the box through SetCollisionDefinition with the four values rather than by
		/// assigning a Rectangle. The box spans x -13 to 13 and y -9 to -1.
		/// </summary>
		public static TextureSpriteAnimator CreateJugAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.Y -= (int)t.origin.Y;
			t.SetCollisionDefinition(-13, -9, 26, 8);

			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 6);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);      		//	idle
			anims.setAnimationDetails(5, 12, -1, 0, 0.15f);        		//	angry
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// The box spans x -46 to 13, off-centre to the left, and y -37 to 37. The angry slot
		/// passes 8 as its start.
		/// </summary>
		public static TextureSpriteAnimator CreatePlantAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.Y -= (int)t.origin.Y;
			t.collisionDefinition = new Rectangle(-46, -37, 59, 74);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.active = true;
			anims.setAnimationDetails(0, 8, -1, 0, 0.15f);      		//	idle
			anims.setAnimationDetails(1, 8, 0, 8, 0.15f);        		//	angry
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// A 110 by 243 box that is also the single obstacle entry, stored as a copy. Returns null.
		/// </summary>
		public static TextureSpriteAnimator CreateSpikePillarAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-55, -243, 110, 243);
			t.ObstacleCollisionList = new Rectangle[1];
			t.ObstacleCollisionList[0] = t.collisionDefinition;
			return null;
		}

		/// <summary>
		/// The added shiver_96x96_strip2 sheet matches slot 9, shiver, with two frames.
		/// wieldMandolyn names 7 (playMandolyn) and holsterMandolyn names 0 (idle). t.Animator is
		/// assigned before the aliases sadTalk (slot 3) and talk (slot 2) and the sad freeze frame
		/// (slot 3, frame 3) are added.
		/// </summary>
		public static TextureSpriteAnimator CreateMandolynAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-14, -71, 28, 52);
			t.AddTextures(sprites.level, "Characters\\Mandolyn\\", new string[]{
				"shiver_96x96_strip2"});
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 10);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f, "idle");
			anims.setAnimationDetails(1, 10, -1, 0, 0.12f, "walk");
			anims.setAnimationDetails(2, 12, -1, 0, 0.1f, "talkHappy");
			anims.setAnimationDetails(3, 12, -1, 0, 0.1f, "talkSad");
			anims.setAnimationDetails(4, 1, -1, 0, 0.1f, "lookAway");
			anims.setAnimationDetails(5, 6, -1, 0, 0.1f, "runScared");
			anims.setAnimationDetails(6, 7, 0, 0, 0.12f, 7, "wieldMandolyn");
			anims.setAnimationDetails(7, 10, -1, 0, 0.12f, "playMandolyn");
			anims.setAnimationDetails(8, 2, 0, 0, 0.12f, 0, "holsterMandolyn");
			anims.setAnimationDetails(9, 2, -1, 0, 0.1f, "shiver");
			t.Animator = anims;
			anims.AddAnimationAlias("sadTalk", 3);
			anims.AddAnimationAlias("talk", 2);
			anims.AddNamedFreezeFrame("sad", 3,3);
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Centres the origin, shifts Y by it, and defines four single-frame slots.
		/// </summary>
		public static TextureSpriteAnimator CreateTotemAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.setOriginMiddle();
			t.Y -= (int)t.origin.Y;
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 4);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);        
			anims.setAnimationDetails(1, 1, -1, 0, 0.15f);        
			anims.setAnimationDetails(2, 1, -1, 0, 0.15f);        
			anims.setAnimationDetails(3, 1, -1, 0, 0.15f);        // broken
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// A 20 by 20 box spanning x -10 to 10 and y -20 to 0. The seven-frame open slot sits
		/// between two idle slots.
		/// </summary>
		public static TextureSpriteAnimator CreateGnomeDoorAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-10, -20, 20, 20);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 3);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);      	//	idle
			anims.setAnimationDetails(1, 7, 0, 0, 0.15f);      	//	open
			anims.setAnimationDetails(2, 4, -1, 0, 0.15f);      	//	idleOpen
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Two named single-frame slots, also set as t.Animator.
		/// </summary>
		public static TextureSpriteAnimator CreateRuinAnimation(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f, "untouched");
			anims.setAnimationDetails(1, 1, -1, 0, 0.15f, "ruined");
			t.Animator = anims;
			t.AddAnimator(anims);
			return anims;
		}

		public static TextureSpriteAnimator CreateCrashedPirateShipAnimation(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 1);
			anims.active = true;
			anims.setAnimationDetails(0, 3, -1, 0, 0.15f);	
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Sets the shader through t.Shader rather than through a renderer cast. The 18 added
		/// sheets pair by strip length with slots 11 to 28: idleToBack_strip4 with slot 11,
		/// talkStern2_strip11 with slot 16 and floatingTalk_strip9 with slot 28. backToIdle and
		/// rise name slot 4, idle.
		/// </summary>
		public static TextureSpriteAnimator CreateAlphonseAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.Shader = new FullColorShader(sprites, "solidColor", Color.White);
			t.AddTextures(sprites.level, "Characters\\Alphonse\\", new string[]{
				"idleToBack_strip4",
				"talkBack_strip8",
				"backToIdle_strip3",
				"idleToStern_strip3",
				"talkStern_strip6",
				"talkStern2_strip11",
				"sternToIdle_strip4",
				"pensiveStart_strip5",
				"pensiveTalk_strip13",
				"pensiveEnd_strip5" ,
				"surprised_strip3" ,
				"escape_strip6" ,
				"escapeJump" ,
				"struggle",
				"land_strip3" ,
				"rise_strip4" ,
                "floating_strip3",
                "floatingTalk_strip9"});

			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 29);
			anims.active = true;
			anims.setAnimationDetails(0, 2, 0, 0, 0.15f, "idleToHand");   //	idleToHand
			anims.setAnimationDetails(1, 8, -1, 0, 0.15f, "talkHand");  // talkHand
			anims.setAnimationDetails(2, 8, -1, 0, 0.15f, "talkIdle");   // talkIdle
			anims.setAnimationDetails(3, 2, 0, 0, 0.15f, "handToIdle");		// handToIdle
			anims.setAnimationDetails(4, 11, -1, 0, 0.12f, "idle"); // idle
			anims.setAnimationDetails(5, 6, -1, 0, 0.12f, "run");  // run
			anims.setAnimationDetails(6, 7, 0, 0, 0.1f, "shootUp"); // shootUp
			anims.setAnimationDetails(7, 7, 0, 0, 0.1f, "shootSide"); // shootSide
			anims.setAnimationDetails(8, 7, 0, 0, 0.1f, "shootDown"); // shootDown

			anims.setAnimationDetails(9, 1, -1, 0, 0.15f, "fly");   // fly
			anims.setAnimationDetails(10, 2, -1, 0, 0.15f, "fall");   // fall

			anims.setAnimationDetails(11, 4, 0, 0, 0.15f, "idleToBack");   // idleToBack
			anims.setAnimationDetails(12, 8, -1, 0, 0.15f, "backTalk");   // backTalk
			anims.setAnimationDetails(13, 3, 0, 0, 0.15f, 4, "backToIdle");   // backToIdle
			anims.setAnimationDetails(14, 3, 0, 0, 0.15f, "idleToStern"); 	// idleToStern
			anims.setAnimationDetails(15, 6, -1, 0, 0.15f, "talkStern");   	// talkStern
			anims.setAnimationDetails(16, 11, -1, 0, 0.15f, "talkStern2");  // talkStern2
			anims.setAnimationDetails(17, 4, 0, 0, 0.15f, "sternToIdle"); 	// sternToIdle

			//		frameCount, end,          start,      speed, name);
			anims.setAnimationDetails(18, 5, 0, 0, 0.12f, "pensiveStart");
			anims.setAnimationDetails(19, 13, 0, -1, 0.12f, "pensiveTalk");
			anims.setAnimationDetails(20, 5, 0, 0, 0.12f, "pensiveEnd");        
			anims.setAnimationDetails(21, 4, 0, 0, 0.12f, "scared"); 


			anims.setAnimationDetails(22, 6, -1, 0, 0.12f, "escape"); 
			anims.setAnimationDetails(23, 1, -1, 0, 0.12f, "escapeJump"); 
			anims.setAnimationDetails(24, 1, -1, 0, 0.12f, "struggle"); // struggle
			anims.setAnimationDetails(25, 3, 0, 0, 0.12f, "land");
			anims.setAnimationDetails(26, 4, 0, 0, 0.12f, 4, "rise");
            anims.setAnimationDetails(27, 3, -1, 0, 0.09f, -1, "floating");
            anims.setAnimationDetails(28, 9, -1, 0, 0.11f, -1, "floatingTalk");

			// talkBack is an alias for slot 12, backTalk, and talk for slot 2. The stern, pensive
			// and back freeze frames point at slots 16, 19 and 11.
			anims.AddAnimationAlias("talkBack", 12);
			anims.AddAnimationAlias("talk", 2);
			anims.AddNamedFreezeFrame("stern", 16, 0);
			anims.AddNamedFreezeFrame("pensive", 19, 0);
			anims.AddNamedFreezeFrame("back", 11, 3);
			t.Animator = anims;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Not reached from the switch. The box spans x -10 to 10 and y -74 to -6, and the animator
		/// is bound to MovementCreator.buildingLevel. 42 slots cover 0 to 41. fall, fall2 and dash
		/// are single frames at speed 0, and maskFall names slot 17, noMask.
		/// </summary>
		public static TextureSpriteAnimator CreateRastaPirateAnims(SpriteHandler sprites, TextureSprite t)
		{
			t.collisionDefinition = new Rectangle(-10, -74, 20, 68);
			TextureSpriteAnimator anims = new TextureSpriteAnimator(MovementCreator.buildingLevel, t, 42);
			anims.active = true;
			anims.setAnimationDetails(0, 6, -1, 4, 0.15f, "jumpUp");
			anims.setAnimationDetails(1, 3, -1, 1, 0.15f, "jumpDown");
			anims.setAnimationDetails(2, 4, 0, 0, 0.15f, "land");
			anims.setAnimationDetails(3, 9, -1, 0, 0.15f, "talk");
			anims.setAnimationDetails(4, 10, -1, 1, 0.15f, "talkPoint");
			anims.setAnimationDetails(5, 1, -1, 0, 0.15f, "idle");
			anims.setAnimationDetails(6, 16, 0, 0, 0.12f, "wieldKnives");
			anims.setAnimationDetails(7, 2, -1, 0, 0.06f, "run");
			anims.setAnimationDetails(8, 2, -1, 0, 0.12f, "jumpKnives");
			anims.setAnimationDetails(9, 5, 0, 0, 0.12f, "jumpThrow");
			anims.setAnimationDetails(10, 3, 0, 0, 0.12f, "grabWall");
			anims.setAnimationDetails(11, 3, 0, 0, 0.10f, "throwKnifeWall");
			anims.setAnimationDetails(12, 2, 3, 0, 0.12f, "hurt");
			anims.setAnimationDetails(13, 1, 0, 0, 0f, "fall");
			anims.setAnimationDetails(14, 6, 0, 0, 0.12f, "defeat");
			anims.setAnimationDetails(15, 3, 0, 0, 0.24f, "maskLookUp");
			anims.setAnimationDetails(16, 5, 0, 0, 0.15f, "breakMask");
			anims.setAnimationDetails(17, 4, -1, 0, 0.15f, "noMask");
			anims.setAnimationDetails(18, 4, 0, 0, 0.08f, "throwKnife");
			anims.setAnimationDetails(19, 1, 0, 0, 0.00f, "fall2");
			anims.setAnimationDetails(20, 4, 0, 0, 0.08f, "throw1");
			anims.setAnimationDetails(21, 4, 0, 0, 0.08f, "throw2");
			anims.setAnimationDetails(22, 1, 0, 0, 0f, "dash");
			anims.setAnimationDetails(23, 3, 0, 0, 0.08f, "throwDaggerAir");
			anims.setAnimationDetails(24, 2, 0, 0, 0.12f, "landBattle");
			anims.setAnimationDetails(25, 3, -1, 1, 0.08f, "jumpLoop");
			anims.setAnimationDetails(26, 1, 0, 0, 0.12f, "juggleIdle");
			anims.setAnimationDetails(27, 13, 0, 0, 0.12f, "juggleKnife");
			anims.setAnimationDetails(28, 3, -1, 0, 0.16f, "juggleLaugh");
			anims.setAnimationDetails(29, 8, -1, 0, 0.16f, "juggleTalk");
			anims.setAnimationDetails(30, 7, 0, 0, 0.12f, "juggleThrow");
			anims.setAnimationDetails(31, 7, 0, 0, 0.12f);
			anims.setAnimationDetails(32, 4, 0, 0, 0.12f);
			anims.setAnimationDetails(33, 3, -1, 1, 0.05f, "chargeLoop");
			anims.setAnimationDetails(34, 2, -1, 0, 0.08f, "hitWall");
			anims.setAnimationDetails(35, 12, -1, 0, 0.16f);
			anims.setAnimationDetails(36, 2, -1, 0, 0.03f);
			anims.setAnimationDetails(37, 11, 0, 0, 0.1f);
			anims.setAnimationDetails(38, 9, 0, 0, 0.06f, "hop");
			anims.setAnimationDetails(39, 9, -1, 0, 0.16f, "pantNormal");
			anims.setAnimationDetails(40, 19, 0, 0, 0.16f, 17, "maskFall");
			anims.setAnimationDetails(41, 5, 0, 0, 0.1f, -1, "pullDownKnives");
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// One looping four-frame slot.
		/// </summary>
		public static TextureSpriteAnimator CreateWaterFallPlatformSplashAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 1);
			anims.active = true;
			anims.Loop = true;
			anims.setAnimationDetails(0, 4, -1, 0, 0.15f); //active
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Seven slots: two single frames, then strips of 12, 13, 17, 9 and 14 frames.
		/// </summary>
		public static TextureSpriteAnimator CreatePirateTurretAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 7);
			anims.active = true;
			anims.setAnimationDetails(0, 1, -1, 0, 0.15f);
			anims.setAnimationDetails(1, 1, -1, 0, 0.15f);
			anims.setAnimationDetails(2, 12, -1, 0, 0.08f);
			anims.setAnimationDetails(3, 13, -1, 0, 0.15f);
			anims.setAnimationDetails(4, 17, -1, 0, 0.15f);
			anims.setAnimationDetails(5, 9, 0, 0, 0.15f);
			anims.setAnimationDetails(6, 14, 0, 0, 0.08f);
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Three slots, where open is 21 frames. Loop is set before the animator is attached.
		/// </summary>
		public static TextureSpriteAnimator CreateChestAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 3);
			anims.active = true;

			anims.setAnimationDetails(0, 1, 0, 0, 0.12f);   //	idle
			anims.setAnimationDetails(1, 21, 0, 0, 0.12f);   //	open
			anims.setAnimationDetails(2, 1, 0, 0, 0.12f);

			anims.Loop = true;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Five slots, where idle is one frame at speed 0 and hit runs faster at 0.08f.
		/// </summary>
		public static TextureSpriteAnimator CreateVineAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 5);
			anims.active = true;
			anims.setAnimationDetails(0, 1, 0, 0, 0.0f); //Idle
			anims.setAnimationDetails(1, 12, 0, 0, 0.12f); //Grow
			anims.setAnimationDetails(2, 11, 0, 0, 0.12f); //Drop
			anims.setAnimationDetails(3, 1, 0, 0, 0.12f); //Fall
			anims.setAnimationDetails(4, 10, 0, 0, 0.08f); //Hit
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// A still idle slot at speed 0 and an eleven-frame slot.
		/// </summary>
		public static TextureSpriteAnimator CreateGrassDryAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.active = true;
			anims.setAnimationDetails(0, 1, 0, 0, 0.0f); //Idle
			anims.setAnimationDetails(1, 11, 0, 0, 0.12f); //Seech
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Two single-frame slots, both at speed 0.
		/// </summary>
		public static TextureSpriteAnimator CreateStalagmiteSpikeFallingAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.active = true;
			anims.setAnimationDetails(0, 1, 0, 0, 0.00f); //Idle
			anims.setAnimationDetails(1, 1, 0, 0, 0.00f); //Horror
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// A 14-frame idle and an 8-frame talk, both at 0.1f.
		/// </summary>
		public static TextureSpriteAnimator CreatePenguinShopAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.active = true;
			anims.setAnimationDetails(0, 14, 0, 0, 0.1f); //Idle
			anims.setAnimationDetails(1, 8, 0, 0, 0.1f); //Talk
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Builds the animator from sprites.level and t, and sets it as t.Animator. Only the roar
		/// slots and webbed are named; the other four slots are reached by index.
		/// </summary>
		public static TextureSpriteAnimator CreateGuardian2Anims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites.level, t, 8);
			anims.active = true;
			anims.setAnimationDetails(0, 6, 0, 0, 0.12f, "roarStart"); //RoarStart
			anims.setAnimationDetails(1, 3, 2, 0, 0.12f, "roarLoop"); //RoarLoop
			anims.setAnimationDetails(2, 3, 0, 0, 0.12f, "roarEnd"); //RoarEnd
			anims.setAnimationDetails(3, 10, 0, 0, 0.08f); //RoarAndShake
			anims.setAnimationDetails(4, 6, 0, 0, 0.15f); //Open
			anims.setAnimationDetails(5, 5, 0, 0, 0.15f); //Shake
			anims.setAnimationDetails(6, 11, 0, 0, 0.15f, "webbed"); //Webbed
			anims.setAnimationDetails(7, 10, 0, 0, 0.08f); //ShakeWeb
			t.Animator = anims;
			t.AddAnimator(anims);
			return anims;
		}

		/// <summary>
		/// Unlike the Gawk creator, this checks the as-cast, so a sprite with another renderer type
		/// simply gets no shader. Seven slots follow, where ShootGroundLoop and Inactive are single
		/// frames at speed 0.
		/// </summary>
		public static TextureSpriteAnimator CreateLavaMonkeyAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteRenderer sr = t.SpriteRenderer as TextureSpriteRenderer;
			if(sr != null)
			{
				sr.shader = new FullColorShader(sprites, "solidColor", Color.White);
				sr.shader.LoadEffect();
			}

			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 7);
			anims.active = true;
			anims.setAnimationDetails(0, 8, -1, 0, 0.15f); //idle
			anims.setAnimationDetails(1, 5, 0, 0, 0.05f); //Jump
			anims.setAnimationDetails(2, 2, 3, 0, 0.10f); //ShootGroundStart
			anims.setAnimationDetails(3, 1, 0, 0, 0.0f); //ShootGroundLoop
			anims.setAnimationDetails(4, 3, -1, 2, 0.12f); //ShootGroundEnd
			anims.setAnimationDetails(5, 7, 0, 0, 0.12f); //ShootJump
			anims.setAnimationDetails(6, 1, 0, 0, 0.0f); //Inactive
			t.AddAnimator(anims);
			return anims;
		}

		public static TextureSpriteAnimator CreateEnemyFuseAnims(SpriteHandler sprites, TextureSprite t)
		{
			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 10);
			anims.active = true;
			anims.setAnimationDetails(0, 5, -1, 0, 0.15f); //Idle
			anims.setAnimationDetails(1, 2, 0, 0, 0.3f); //Fall
			anims.setAnimationDetails(2, 1, -1, 0, 0.15f); //Idle2
			anims.setAnimationDetails(3, 2, 1, 0, 0.15f); //Blink
			anims.setAnimationDetails(4, 4, -1, 0, 0.12f); //Walk
			anims.setAnimationDetails(5, 6, 0, 0, 0.15f); //Hop
			anims.setAnimationDetails(6, 1, 0, 0, 0.0f); //Webbed
			anims.setAnimationDetails(7, 5, -1, 0, 0.15f); //InAir
			anims.setAnimationDetails(8, 5, 0, 0, 0.12f); //Fall2
			anims.setAnimationDetails(9, 5, -1, 0, 0.15f); //WalkAir
			t.AddAnimator(anims);
			return anims;
		}

		//ID: sprspore_29x28
		#region Spore
		public static TextureSpriteAnimator CreateSporeAnims(SpriteHandler sprites, TextureSprite t)
		{
			// Applies the same null-checked shader step as the lava monkey, then defines an
			// eight-frame idle slot and a five-frame death slot.
			TextureSpriteRenderer sr = t.SpriteRenderer as TextureSpriteRenderer;
			if(sr != null)
			{
				sr.shader = new FullColorShader(sprites, "solidColor", Color.White);
				sr.shader.LoadEffect();
			}

			TextureSpriteAnimator anims = new TextureSpriteAnimator(sprites, 2);
			anims.setAnimationDetails(0, 8, -1, 0, 0.15f); //Idle
			anims.setAnimationDetails(1, 5, 0, 0, 0.12f); //Death
			anims.active = true;
			t.AddAnimator(anims);
			return anims;
		} 
		#endregion

		#region MiniBossDungeon2
		/// <summary>
		/// Four slots, where Throw passes 4 as its start and Webbed passes 3. Two texture cases in
		/// the switch share this builder.
		/// </summary>
		public static TextureSpriteAnimator CreateMiniBossDungeon2Anims(SpriteHandler sprites, TextureSprite ts)
		{
			TextureSpriteAnimator anim = new TextureSpriteAnimator(sprites, 4);
			anim.setAnimationDetails(0, 7, -1, 4, 0.12f); //Throw
			anim.setAnimationDetails(1, 4, -1, 0, 0.12f); // Idle
			anim.setAnimationDetails(2, 6, -1, 3, 0.12f); // Webbed
			anim.setAnimationDetails(3, 1, 0, 0, 0.12f); // WebbedLoop
			anim.active = true;
			ts.AddAnimator(anim);
			return anim;
		}
		#endregion

		//ID: sprkernelle100x100
		#region Kernelle
		public static TextureSpriteAnimator CreateKernelleAnims(SpriteHandler spriteHandler, TextureSprite ts)
		{
			// The six-slot animator is filled from index 0 upward with single-frame idles and
			// three five-frame slots, all at 0.15f.
			TextureSpriteAnimator anim = new TextureSpriteAnimator(spriteHandler, 6);
			anim.setAnimationDetails(0, 1, -1, 0, 0.15f); //Idle
			anim.setAnimationDetails(1, 1, -1, 0, 0.15f); //Idle2
			anim.setAnimationDetails(2, 5, 0, 0, 0.15f); //Talk
			anim.setAnimationDetails(3, 5, 0, 0, 0.15f); //Succ
			anim.setAnimationDetails(4, 5, 0, 0, 0.15f); //UnSucc
			anim.active = true;
			ts.AddAnimator(anim);
			return anim;
		}
		#endregion

		//ID: planet_821x232_strip4
		#region Planet
		public static TextureSpriteAnimator CreatePlanetAnims(SpriteHandler spriteHandler, TextureSprite ts)
		{
			// One four-frame slot at 0.2f, matching the strip4 in its texture path.
			TextureSpriteAnimator anim = new TextureSpriteAnimator(spriteHandler, 1);
			anim.setAnimationDetails(0, 4, -1, 0, 0.2f); //Idle
			anim.active = true;
			ts.AddAnimator(anim);
			return anim;
		}
		#endregion

		#region Bombo House
		/// <summary>
		/// One twelve-frame slot, matching the strip12 in its texture path.
		/// </summary>
		public static TextureSpriteAnimator CreateBomboDreamCatcherAnims(SpriteHandler spriteHandler, TextureSprite ts)
		{
			TextureSpriteAnimator anim = new TextureSpriteAnimator(spriteHandler, 1);
			anim.setAnimationDetails(0, 12, -1, 0, 0.12f); //Idle
			anim.active = true;
			ts.AddAnimator(anim);
			return anim;
		} // "levels\\bombohouse\\sprdreamcatcher_28x43_strip12"

		/// <summary>
		/// One ten-frame slot, matching strip10.
		/// </summary>
		public static TextureSpriteAnimator CreateBomboKettleAnims(SpriteHandler spriteHandler, TextureSprite ts)
		{
			TextureSpriteAnimator anim = new TextureSpriteAnimator(spriteHandler, 1);
			anim.setAnimationDetails(0, 10, -1, 0, 0.12f); //Idle
			anim.active = true;
			ts.AddAnimator(anim);
			return anim;
		} // "levels\\bombohouse\\sprkettle_78x54_strip10"

		/// <summary>
		/// One four-frame slot, matching strip4.
		/// </summary>
		public static TextureSpriteAnimator CreateBomboFireplaceAnims(SpriteHandler spriteHandler, TextureSprite ts)
		{
			TextureSpriteAnimator anim = new TextureSpriteAnimator(spriteHandler, 1);
			anim.setAnimationDetails(0, 4, -1, 0, 0.12f); //Idle
			anim.active = true;
			ts.AddAnimator(anim);
			return anim;
		} // "levels\\bombohouse\\sprfireplace_74x12_strip4"
		#endregion

        #region Saunaman
		public static TextureSpriteAnimator CreateSaunamanAnims(SpriteHandler spriteHandler, TextureSprite ts)
        {
			// The ten sheet names pair with the ten slots in order, and strip lengths match:
			// sprDrink_strip13 with the 13-frame drink, and sprScaredTurnBack_strip2 with the
			// 2-frame turnBack.
			ts.SetNewTexture("Levels\\Vellie\\Saunaman\\", 72, 68, new string[]{ 
				"spr_Saunaman_72x68",
				"sprDrink_strip13",
				"sprDrinkStop_strip5",
				"sprLaugh_strip3" ,
				"sprSaunaManTalk_strip10" ,
				"sprScared_strip2" ,
				"sprScaredTalk_strip4" ,
				"sprScaredTurn_strip3" ,
				"sprScaredTurned_strip2" ,
				"sprScaredTurnBack_strip2" });

			Level l = spriteHandler.level;
			TextureSpriteAnimator anim = new TextureSpriteAnimator(l.sprites, 10){ active = true };
			anim.setAnimationDetails(0, 1, 0, 0, 0f, "idle");	
			// drink names 2 (stopDrink), and stopDrink and laugh name 0 (idle). scared names 7,
			// turn names 8, turnedLoop names 9 and turnBack names 5, so slots 5, 7, 8 and 9 form a
			// loop back to scared.
			anim.setAnimationDetails(1, 13, 5, 8, 0.12f, 2, "drink");	
			anim.setAnimationDetails(2, 5, 0, 0, 0.12f, 0, "stopDrink");	
			anim.setAnimationDetails(3, 3, 3, 0, 0.12f, 0, "laugh");	
			anim.setAnimationDetails(4, 10, -1, 0, 0.12f, "talk");	
			anim.setAnimationDetails(5, 2, 5, 0, 0.09f, 7, "scared");	
			anim.setAnimationDetails(6, 4, -1, 0, 0.09f, "scaredTalk");	
			anim.setAnimationDetails(7, 3, 0, 0, 0.09f, 8, "turn");	
			anim.setAnimationDetails(8, 2, 5, 0, 0.09f, 9, "turnedLoop");	
			anim.setAnimationDetails(9, 2, 0, 0, 0.09f, 5, "turnBack");	

			// Selects slot 0 before the freeze frames are added. wistful points at drink frame 2,
			// and scaredStill at scared frame 1.
			anim.setAnimation(0);
			anim.AddNamedFreezeFrame("wistful", 1, 2);
			anim.AddNamedFreezeFrame("scaredStill", 5, 1);
			ts.AddAnimator(anim);
			return anim;
		}

		#region Bombo House
		/// <summary>
		/// Adds bomboHouseRoofMissing to the textures, then creates two slots with false as the
		/// third CreateAnimations argument, where the other callers pass true. It defines two
		/// one-frame slots in call order and returns ts.Animator.
		/// </summary>
		public static TextureSpriteAnimator CreateBomboHouseAnim(Level level, TextureSprite ts)
		{
			ts.AddTextures(level, "Levels\\Vellie\\Buildings\\", new string[]{"bomboHouseRoofMissing"});

			ts.CreateAnimations(level, 2, false);
			ts.DefineAnimation(1, -1, 0, 0.12f, -1, "");
			ts.DefineAnimation(1, -1, 0, 0.12f, -1, "");
			return ts.Animator;
		}
		#endregion

        #endregion
    }	
}
