/*
 * Sets up a dungeon level and the area above it as each loads, according to saved flags.
 * LevelManagerDungeon1.LoadAdditionalContent reads level.Flags and then changes sprites: it closes
 * doors, removes waterfall and splash sprites, places Alphonse by progress stage and clears puzzle
 * blocks. It then calls base.LoadAdditionalContent and makes more changes through the Flag,
 * HasFlag and TryDestroy helpers. CreatePlatformBreakEffect and StopPlatformSplashes are public
 * effects for a platform break. LevelManagerAtopDungeon1 sets the day-night cycle and a mourning
 * scene for Toby.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.SavedGames;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerDungeon1 : LevelManager
    {
        public LevelManagerDungeon1(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
			var f = level.Flags;
			
			// Once the gnome intro has run, the room is dimmed and the dark-room door is shut
			// instantly. The hero stays nervous only until gnome_exit is also set.
			if(f.ContainsKey(@"Dungeon1\gnome_intro")) {
				level.npcList["DarknessControl"].TryGetAnimator<DarknessControlMovement>().Value.SetDimValue(7,75);

				var closeDoor = level.npcList["Door-DarkRoom"].TryGetAnimator<DoorDungeonMovement>();
				closeDoor.Value.CloseInstant();

				if(!f.ContainsKey(@"Dungeon1\gnome_exit"))
					level.heroMove.SetMood("Nervous");
			}
			else {
				// Before the intro, the gnome manager is switched off.
				level.npcList["GnomeManager"].TryGetAnimator<GnomeManager>().Value.active = false;
			}

			if(f.ContainsKey(@"Dungeon1\gnome_exit")) {
				level.npcList["DoorDarkRoom1"].TryGetAnimator<DoorDungeonMovement>().Value.CloseInstant();
			}
			// Either waterfall flag removes the second waterfall, its fade sprite and the seven
			// splash sprites that StopPlatformSplashes also removes.
			if(f.ContainsKey(@"Dungeon1\stopWaterfall2") || f.ContainsKey(@"Dungeon1\StopWaterfallBeforePirates")) {
				DestroySprite("WaterfallWhole2");
				DestroySprite("wtrSplP1");
				DestroySprite("wtrSplP2");
				DestroySprite("wtrSplP3");
				DestroySprite("wtrSplP4");
				DestroySprite("wtrSplP5");
				DestroySprite("wtrSplP6");
				DestroySprite("wtrSplP7");
				DestroySprite("waterfallFade4");
			}

			// After the pirate exit is open, alphonseProgressionD1 decides where Alphonse stands
			// and how he behaves. Any value other than 1 to 5 leaves him as placed in the level.
			if (f.ContainsKey("pirate_open_exit"))
			{
				int alphonseProgress = f["alphonseProgressionD1"];
				switch (alphonseProgress)
				{
					case 1:
						{
							Sprite alphonseSprite = level.npcList["Alphonse"];
							alphonseSprite.SetPosition(7856, 2410);
							break;
						}
					case 2:
						{
							Sprite alphonseSprite = level.npcList["Alphonse"];
							alphonseSprite.SetPosition(7086, 2735);
							alphonseSprite.IsFlipped = true;
							// Stage 2 registers the predicament event and makes checking Alphonse
							// run that same event.
							AddEvent(@"Dungeon1\Alphonse\doorBrick2Predicament");
							alphonseSprite.AlterableStrings["eventOnCheck"] = @"Dungeon1\Alphonse\doorBrick2Predicament";
							var anim = alphonseSprite.MustGetAnimator<TextureSpriteAnimator>();
							anim.setAnimation("talkStern2", false, 0);
							anim.FreezeFrame = 0;
							break;
						}
					case 3:
						{
							Sprite alphonseSprite = level.npcList["Alphonse"];
							alphonseSprite.SetPosition(7220, 3211);
							alphonseSprite.IsFlipped = false;
                            var anim = alphonseSprite.MustGetAnimator<TextureSpriteAnimator>();
                            anim.setAnimation("backTalk", false, 0);
                            anim.FreezeFrame = 0;
							break;
						}
					case 4:
					// Stages 4 and 5 share the idle pose and pickup. Only stage 5 also puts him in
					// gunner slot 1, unlocks him and adds his icon.
					case 5: {
						Sprite alphonseSprite = level.npcList["Alphonse"];
						var anim = alphonseSprite.MustGetAnimator<TextureSpriteAnimator>();
						anim.setAnimation("idle", false, 0);
                        var m = alphonseSprite.MustGetAnimator<AlphonseMovement>();
                        m.EnablePickup();
                        if (alphonseProgress == 5)
						{
							level.gunnerList[1] = alphonseSprite;
							level.AddToGunnerUnlockList("Alphonse");
							level.guiUpdater.AddGunnerIcon("Alphonse");
						}
						break;
					}
					default:
						break;
				}
            } else {
                // Until the exit is open, Alphonse is listed among the enemies.
                var alphonse = ((TextureSprite)level.npcList["Alphonse"]);
                level.AddToEnemyList(alphonse);
            }

            // An unlocked Alphonse is made visible with his pickup and gunner movements active.
            // His AlphonseMovement is taken off the sprite's animator list so it no longer runs.
            if (f.ContainsKey("alphonseUnlocked") && f["alphonseUnlocked"] >= 1)
            {
	            Sprite alphonseSprite = level.npcList["Alphonse"];
	            alphonseSprite.Visible = true;
                alphonseSprite.MustGetAnimator<PickUpNPC>().active = true;
                alphonseSprite.MustGetAnimator<GunnerAlphonseMovement>().active = true;
				AlphonseMovement a = alphonseSprite.MustGetAnimator<AlphonseMovement>();
                alphonseSprite.SpriteAnimators.Remove(a);
			}

			// Solving the plant puzzle destroys all eight vblk blocks.
			if(f.ContainsKey(@"Dungeon1\dungeon_puzzle_plant")) {
				level.enemyList["vblk8"].destroy();
				level.enemyList["vblk7"].destroy();
				level.enemyList["vblk5"].destroy();
				level.enemyList["vblk6"].destroy();
				level.enemyList["vblk3"].destroy();
				level.enemyList["vblk4"].destroy();
				level.enemyList["vblk1"].destroy();
				level.enemyList["vblk2"].destroy();
				//disappears at dungeon_puzzle_plant flag.
			}
			
			// The base load runs between the two groups of changes, so the steps below run after
			// it.
			base.LoadAdditionalContent();
			
			if(Flag("Dungeon1\\gnome_intro") > 0)
		    	GetAnimator<DoorDungeonMovement>("DoorBeforeGnome").CloseInstant();

			int alphonseProgressD1 = level.Flags["alphonseProgressionD1"];
			// Progress 3 or higher opens DoorBrick2 instantly.
			if(alphonseProgressD1 >= 3)
				GetAnimator<DoorBrick>("DoorBrick2").OpenInstant();
				
			int stopWaterfall = Flag(@"Dungeon1\StopWaterfallBeforePirates");
			if(stopWaterfall == 1)
				TryDestroy("WaterfallWhole2");
	
			if(Flag(@"Dungeon1\GuardianDefeated") == 1)
				TryDestroy("MoltDoorChecker1");

			DeactivateMapText();

			// Once alphonseProgressionD1 is recorded, the pirate rocks are removed, the hole under
			// the pirate ship is made and the gnome manager is turned off.
			if(HasFlag("alphonseProgressionD1")) {
				TryDestroy("PirateRock1", "PirateRock2", "PirateRock3");
				level.portedLuaFunctions.CreateHoleUnderPirateShip();
				GetAnimator<GnomeManager>("GnomeManager").active = false;
			}

			if(Flag(@"Dungeon1\GuardianDefeated") == 1) {
				// With the guardian defeated, Psplash-1 to 46 and 49 to 54 are destroyed, so
				// Psplash-47 and 48 stay.
				var hidden = names("Psplash-", 1, 46);
				foreach (var h in hidden)
					TryDestroy(h);

				var hidden2 = names("Psplash-", 49, 54);
				foreach (var h in hidden2)
					TryDestroy(h);
				TryDestroy("WaterfallWhole", "WaterfallSynchronizer1", "WaterfallSynchronizer2");
			}

		
		}
		/// <summary>
		/// Builds id plus each number from start to end, both ends included. For example
		/// ("Psplash-", 49, 54) gives Psplash-49 up to Psplash-54, six names. If start is greater
		/// than end, the list is empty.
		/// </summary>
		List<string> names(string id, int start, int end) {
			var names = new List<string>();
			for (int i = start; i <= end; i++)
				names.Add(id + i);

			return names;
		}

		/// <summary>
		/// Flashes the screen white and draws hit lines at the centre of a fixed rectangle. The
		/// centre uses integer halves: x = 9666 + 88/2 = 9710 and y = 1540 + 21/2 = 1550. It then
		/// spawns 30 dust effects and 30 rubble sprites at random points inside the rectangle.
		/// </summary>
		public void CreatePlatformBreakEffect() {
			int foodx1 = 9666;
			int foody1 = 1540;
			int foodx2 = 9754;
			int foody2 = 1561;
			level.MainGameFrame.SetScreenFlashEffect(Color.White, 1, 0.05f);

			var center = new Vector2(foodx1 + (foodx2 - foodx1) / 2, foody1 + (foody2 - foody1) / 2);
			level.effects.CreateHitLines(center.X, center.Y, 3);

			for (int i = 0; i < 30; i++)
			{
				int x = foodx1 + Utility.Randomize(foodx2 - foodx1);
				int y = foody1 + Utility.Randomize(foody2 - foody1);
				level.effects.CreateExplosionDustEffect(x, y, level.spriteLayer);

				x = foodx1 + Utility.Randomize(foodx2 - foodx1);
				y = foody1 + Utility.Randomize(foody2 - foody1);
				int rand = 1 + Utility.Randomize(3);
				// The rubble texture is picked at random by number from the RockRubble folder.
				TextureSprite s = TextureSprite.CreateSprite(level, (@"Effects\RockRubble\" + rand), 9, 8, x, y, self.Layer);
				s.setOriginMiddle();
				s.SetCollisionDefinition(-3, -3, 6, 6);
				s.zOrder = -10000;

				// Each rubble piece is aimed along the direction from the centre to where it
				// spawned, so the pieces fly outward.
				float angle = Geometry.PointDirection(center.X, center.Y, x, y);
				Vector2 speed = Geometry.ToVector(1f + Utility.Randomize(3f), angle);

				var move = ParticleMovement.BouncerWithSpeed(level, s, speed);
				// Gravity pull delay and maximum pull are both set to 0.16.
				move.grav.PullDelay = move.grav.MaxPull = 0.16f;

				s.AddAnimator(move);
				// Each piece bounces under gravity while a second animator fades it out and
				// destroys it.
				s.AddAnimator(new FadeOutAndDestroy(level, s, 0.025f, 60));
			}
		}
		public void StopPlatformSplashes() {
			DestroySprite("wtrSplP1");
			DestroySprite("wtrSplP2");
			DestroySprite("wtrSplP3");
			DestroySprite("wtrSplP4");
			DestroySprite("wtrSplP5");
			DestroySprite("wtrSplP6");
			DestroySprite("wtrSplP7");
		}
	}
    /// <summary>
    /// Manages the area above the dungeon. On load it chooses the day-night mode from the
    /// adventDestroyed and enteringAdvent flags. When VellieProgress is 15 it stages a mourning
    /// scene for Toby; otherwise it removes Toby. It always attaches a FlyChecker.
    /// </summary>
    public class LevelManagerAtopDungeon1 : LevelManager
    {
        public LevelManagerAtopDungeon1(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
        }

        public override void LoadAdditionalContent()
        {
			int destroyed = Flag("adventDestroyed");
			int entering = Flag("Advent\\enteringAdvent");
			var loader = GetSprite("DayNightCycleManager"); //logic: if(destroyed) { global } else { local, pos depends on if player is arriving}
			var dayNightCycle = loader.MustGetAnimator<DayNightCycleManager>();
			// adventDestroyed takes priority and runs the cycle on global time. Entering Advent
			// loads global time but holds the cycle stopped at 1380. Otherwise the cycle uses
			// local time, stopped at 720.
			if(destroyed == 1)
			{
				dayNightCycle.SetLoadGlobalTime(true);
				dayNightCycle.SetActive(true);
			}
			else if(entering == 1)
			{
				dayNightCycle.SetLoadGlobalTime(true);
				dayNightCycle.SetActive(false);
				dayNightCycle.SetTime(1380, true);
			}
			else
			{
				dayNightCycle.SetLoadGlobalTime(false);
				dayNightCycle.SetActive(false);
				dayNightCycle.SetTime(720, true);
			}

			if(Flag("VellieProgress") == 15) {
				// Rooms 1, 2 and 4 get a maximum zoom of 1. Toby mourns, the echo song plays and
				// the ruins music sprite is removed.
				level.cam.roomList[1].maxZoom = 1;
				level.cam.roomList[2].maxZoom = 1;
				level.cam.roomList[4].maxZoom = 1;
				GetAnimator<Saunaman>("Toby").Mourning = true;
				AudioManager.PlaySong(level.sprites.LoadHandle, "ShantyTownEcho1", 1f, true, true);
				TryDestroy("ruinsmusic");
			}
			else
			{
				TryDestroy("Toby", "ShowToby");
			}
			// These steps run whichever branch was taken above.
			SetRelativeCutscenePos("Toby", 50);
			GetAnimator<Saunaman>("Toby").active = false;

			var sprite = GetSprite("Flychecker");
			sprite.AddAnimator(new FlyChecker(level, sprite));

        }
    }
}
