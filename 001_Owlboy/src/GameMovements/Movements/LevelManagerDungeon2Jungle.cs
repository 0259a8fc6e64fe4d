/*
 * Restores the jungle dungeon's scene to match the saved game flags when the level loads, changing
 * sprites, backdrops, doors, lights and collision. Most choices come from the integer flag
 * d2Progress, checked against rising thresholds, so a higher value keeps every earlier change.
 * Separate named flags add the bee, clock and door states. The flag work runs before
 * base.LoadAdditionalContent, and the torch, door, button and clock settings run after it. Two
 * public methods switch every checkpoint in the level's two checkpoint collections on or off
 * together.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.LightMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerDungeon2Jungle : LevelManager
	{
		public LevelManagerDungeon2Jungle(Level level, TextureSprite self) : base(level, self)
		{
		}

		public override void LoadAdditionalContent()
		{
			AudioManager.SetDuckMusicVolume(64f);
			Owlboy.SavedGames.GameFlags flags = level.Flags;
			HideBackdrop("wallLayer", "beewall1");
			HideBackdrop("wallLayer", "beewall2");
			HideBackdrop("wallLayer", "beewall3");
			HideBackdrop("wallLayer", "beewall4");
			if (flags.ContainsKey("Dungeon2\\\\Boulder1Destroyed"))
			{
				level.npcList["BoulderBlock1"].destroy();
				level.npcList["BoulderWebbed2"].destroy();
			}
			// The thresholds add up. For example, progress 5 passes the checks for 2 and 4 but not
			// 7, so it removes the podium sprites and BoulderBlock12 and leaves the whistlers
			// alone.
			int progress = flags["d2Progress"];
			if (progress >= 2)
			{
				DestroySprites(new string[]
				{
					"RelicPodium",
					"PodiumRelic"
				});
			}
			if (progress >= 4)
			{
				DestroySprites(new string[]
				{
					"BoulderBlock12"
				});
			}
			if (progress >= 7)
			{
				// From progress 7 on, both whistler owls get the same animation index.
				Sprite whistler2 = level.npcList["OwlWhistler2"];
				var superL = whistler2.MustGetAnimator<TextureSpriteAnimator>();
				superL.setAnimation(3);
				Sprite whistler1 = level.npcList["OwlWhistler1"];
				var superR = whistler1.MustGetAnimator<TextureSpriteAnimator>();
				superR.setAnimation(3);
			}
			//setting start positions of twig and rasta
			Sprite twig = level.npcList["Twig"];
			Sprite rasta = level.npcList["Rasta"];
			var rasta_m = rasta.MustGetAnimator<RastaPirateDungeon2Jungle>();
			// Twig and Rasta are placed by progress. Values 2 and 3 put Twig in the same spot and
			// differ only in where Rasta goes, 4 to 6 move Twig elsewhere, and 7 and above destroy
			// both. Progress 0 and 1 match no branch, so both keep their level-file positions.
			// Each time, Rasta's animator (SetPos) and its sprite (SetPosition) get the same
			// coordinates, so any change must be made to both.
			if (progress == 2 || progress == 3)
			{
				twig.SetPosition(4610, 4224);
				twig.IsFlipped = false;
				if (progress == 3)
				{
					rasta_m.SetPos(2960, 3784);
					rasta.SetPosition(2960, 3784);
					rasta.IsFlipped = false;
				}
				else
				{
					rasta_m.SetPos(4550, 4250);
					rasta.SetPosition(4550, 4250);
					rasta.IsFlipped = false;
				}
			}
			if (progress > 3 && progress < 7)
			{
				twig.SetPosition(3035, 3850);
				twig.IsFlipped = false;
				if (progress < 5)
				{
					rasta_m.SetPos(2960, 3784);
					rasta.SetPosition(2960, 3784);
					rasta.IsFlipped = false;
				}
				else
				{
					// At progress 5 and 6, Rasta is moved to negative coordinates instead of being
					// destroyed, so the sprite stays in npcList.
					rasta_m.SetPos(-1000, -1000);
					rasta.SetPosition(-1000, -1000);
				}
			}
			if (progress >= 7)
			{
				twig.destroy();
				rasta.destroy();
			}
			// At 8 and above, the final boulders and a collision area are removed. Below 8, the
			// three lava-pass backdrops are hidden instead.
			if (progress >= 8)
			{
				level.npcList["BoulderBlockFinal"].destroy();
				level.npcList["BoulderWebbed1"].destroy();
				level.col.RemoveCollisionArea(158, 281, 163, 281);
			}
			else{
				HideBackdrop("frontLayer", "lavapass1");
				HideBackdrop("frontLayer", "lavapass2");
				HideBackdrop("frontLayer", "lavapass3");
				}
			// Once the bees are defeated, the hive's light cone grows to radius 128, uberwall is
			// shown, and the hive top, enemy, torch and collision are removed. Until then,
			// uberwall stays hidden.
			if (flags.ContainsKey("Dungeon2\\\\DefeatedBees"))
			{
				var pulseLightOfLamp = level.storedSprites["LightConeBeeHive"].GetAnimator<PulseLight>();
				pulseLightOfLamp.SetTargetRadius(128f);
				ShowBackdrop("frontlayer", "uberwall");
				HideBackdrop("wallLayer", "beeTop1");
				HideBackdrop("wallLayer", "beeTop2");
				HideBackdrop("wallLayer", "beeTop3");
				DestroySprite("EnemyBeeHive1");
				DestroySprite("TorchBeehive1");
				level.RemoveCollision(430, 223, 435, 223);
			}
			else
			{
				HideBackdrop("frontlayer", "uberwall");
			}
			int clockRoom1InProgress = flags["Dungeon2Jungle\\\\clock1"];
			int clockRoom2InProgress = flags["Dungeon2Jungle/clock2"];
			// Door5 opens only when clock1 is exactly 1 and clock2 is zero or below. For example,
			// clock1 1 with clock2 1 leaves it alone.
			if (clockRoom1InProgress == 1 && clockRoom2InProgress <= 0)
			{
				var door = level.npcList["Door5"].MustGetAnimator<DoorDungeon2>();
				door.OpenInstant();
			}
			if (flags.ContainsKey("dungeon2/guardianStart"))
			{
				var door = level.npcList["Door3"].MustGetAnimator<DoorDungeon2>();
				door.OpenInstant();
			}
			if (flags.ContainsKey("Dungeon2Jungle/CloseClockRoom"))
			{
				var door = level.npcList["Door4"].MustGetAnimator<DoorDungeon2>();
				door.Close();
			}
			// ContainsKey guards the indexer read, and the block needs the stored value to be
			// exactly 1. Door2 and Door4 here use the animated Open and Close, not the instant
			// versions.
			if (flags.ContainsKey("Dungeon2Jungle/clock1Finished") && flags["Dungeon2Jungle/clock1Finished"] == 1)
			{
				AudioManager.StopAllSounds();
				DestroySprites(new string[]
				{
					"BoulderBlock12",
				});
				DestroySprites(new string[]
				{
					"TorchClock1",
				});
				DestroySprites(new string[]
				{
					"TorchClock2",
				});
				var handlesMover = level.npcList["Owlclock2"].MustGetAnimator<OwlClock>();
				handlesMover.OpenEyeLids();
				handlesMover.clockHandle.SetMinimumHandleLightRadius(96);
				handlesMover.StartEyeGlow();
				var door = level.npcList["Door2"].MustGetAnimator<DoorDungeon2>();
				door.Open();

				var door2 = level.npcList["Door4"].MustGetAnimator<DoorDungeon2>();
				door2.Close();
			}
			// Everything below runs after the base class has loaded its content.
			base.LoadAdditionalContent();
			// Four named torches get their target light radius set to 16.
			var chandelier1Hiding1 = GetSprite("TorchMidpointLol1").GetAnimator<TorchLightable>();
			chandelier1Hiding1.SetTargetRadius(16f);
			var chandelier1Hiding2 = GetSprite("Torchy4").GetAnimator<TorchLightable>();
			chandelier1Hiding2.SetTargetRadius(16f);
			var chandelier1Hiding3 = GetSprite("Torchy5").GetAnimator<TorchLightable>();
			chandelier1Hiding3.SetTargetRadius(16f);
			var chandelier1Hiding4 = GetSprite("Torchy6").GetAnimator<TorchLightable>();
			chandelier1Hiding4.SetTargetRadius(16f);
			// These checks compare the integer values returned by Flag. Door3 is opened by either
			// of two flags.
			if (Flag("BoulderBlock2") == 1)
			{
				var door = this.GetAnimator<DoorDungeon2>("Door1");
				door.CloseInstant();
			}
			if (Flag("OpenTheTimerD2Door") == 1)
			{
				var door = this.GetAnimator<DoorDungeon2>("Door3");
				door.OpenInstant();
			}
			if (Flag("OpenTeleporterPassage") == 1)
			{
				var door = this.GetAnimator<DoorDungeon2>("Door3");
				door.OpenInstant();
			}
			if (Flag("OpenFirstD2Door") < 1)
			{
				var door = this.GetAnimator<DoorDungeon2>("Door6");
				door.CloseInstant();
			}
			if (Flag("dungeon2/guardianStart") == 1)
			{
				var mov = this.GetAnimator<HeavyButton>("HeavyButton1");
				mov.SetPressed();
			}
			// The clock handle stays hidden until clock1Finished reaches 1, the same flag that
			// drives the clock block above.
			if (Flag("Dungeon2Jungle/clock1Finished") < 1)
			{
				var mov = this.GetAnimator<OwlClock>("Owlclock2");
				mov.HideHandle();
			}
		}

		/// <summary>
		/// Sets active to false on every value in checkpointList and every entry in
		/// listOfCheckpoints. ActivateCheckpoints below does the exact opposite. Neither method
		/// keeps each checkpoint's earlier state, so activating afterwards turns on checkpoints
		/// that were off before.
		/// </summary>
		public void DeactivateCheckpoints()
		{
			foreach (var value in this.level.checkpointList.Values)
			{
				value.active = false;
			}
			foreach (var checkpointBase in this.level.listOfCheckpoints)
			{
				checkpointBase.active = false;
			}
		}

		public void ActivateCheckpoints()
		{
			foreach (var value in this.level.checkpointList.Values)
			{
				value.active = true;
			}
			foreach (var checkpointBase in this.level.listOfCheckpoints)
			{
				checkpointBase.active = true;
			}
		}
	}
}
