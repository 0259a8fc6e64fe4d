/*
 * Sets up the Vellie dungeon. The constructor clears checkForEnterDVellie, and Update sets it to 1
 * and deactivates CheckerEnterCave at tick 10. On load, VellieProgress and the Geddy flags decide
 * the day-night clock, where the Mechanic stands, whether the player light shows, and which walls
 * and collision are removed. After the base loader runs, the button, door and relic states are
 * set. Spike damage to Geddy follows the completedDungeon flag, and a helper scatters dust effects
 * across a rectangle.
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
using Owlboy.SavedGames;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerDungeonVellie : LevelManager
	{
		public LevelManagerDungeonVellie(Level level, TextureSprite self) : base(level, self)
		{
			self.UpdateOffscreen = true;
			level.Flags["checkForEnterDVellie"] = 0;
		}

		public override void LoadAdditionalContent()
		{
			GameFlags flags = level.Flags;
			bool returns = flags.ContainsKey("DungeonVellie\\GeddyReturns");
			bool seperated = flags.ContainsKey("DungeonVellie\\GeddyGetsSeperated");
			bool done = flags.ContainsKey("DungeonVellie/completedDungeon");
			bool passageOpen = flags.ContainsKey("DungeonVellie\\PassageOpened");
			bool secretPassageOpen = flags.ContainsKey("DungeonVellie\\SecretPassageIsOpen");
			var cycleManager = level.npcList["DayNightCycleManager"].MustGetAnimator<DayNightCycleManager>();
			int vellieProgress = level.Flags["VellieProgress"];
			SetSpikesHurtGeddy(done);
			// It is night below progress 7, or at exactly 7 unless Tropos\EnterTropos equals 1.
			// For example, progress 7 with EnterTropos 1 is not night. Night stops the cycle at
			// time 600.
			bool night = (vellieProgress < 7) || (vellieProgress == 7 && level.Flags["Tropos\\EnterTropos"] != 1);
			if (night)
			{
				cycleManager.SetLoadGlobalTime(false);
				cycleManager.SetTime(600, true);
				cycleManager.SetActive(false);
			}
			// Progress 9 or 10 stops the cycle at 1200 with a custom tint, unless
			// EnterTroposAfterAdvent is 2. This cannot overlap with the night case, which needs
			// progress 7 or less.
			bool underworlded = vellieProgress is 9 or 10;
			if(underworlded && level.Flags["EnterTroposAfterAdvent"] != 2)
			{
				cycleManager.SetLoadGlobalTime(false);
				cycleManager.SetTime(1200, true);
				cycleManager.SetCustomTint(220, 140, 140);
				cycleManager.SetActive(false);
			}
			// Below progress 5, the Mechanic stands 32 right of and 16 above the hero, unless
			// Geddy is separated and has not returned. In that case he goes to a fixed spot, the
			// music stops after a 30-step delay, and the alone sound plays. From progress 5 on, he
			// is moved to negative coordinates.
			if (vellieProgress < 5)
			{
				if (!seperated || returns)
				{
					level.npcList["Mechanic"].SetPosition(this.level.hero.X + 32, this.level.hero.Y - 16);
				}
				if (seperated && !returns)
				{
					level.npcList["Mechanic"].SetPosition(1825, 5823);
					Delay(30, AudioManager.StopMusic);
					AudioManager.PlaySound("DungeonVellieAlone", "alone", 3f);
				}
            }
			else
			{
				level.npcList["Mechanic"].SetPosition(-1000, -1000);
			}
			// DarknessControl is visible only while the separated flag exists, even after Geddy
			// returns.
			Sprite lightAtPlayer = level.storedSprites["DarknessControl"];
			if (seperated)
			{
				lightAtPlayer.Visible = true;
			}
			else
			{
				lightAtPlayer.Visible = false;
			}
			int vProgress = level.Flags["DVellieProgress"];
			if(vProgress > 9)
			{
				DestroySprites(new string[]
				{
					"GawkSpike1"
				});
			}
			if (passageOpen)
			{
				DestroySprites(new string[]
				{
					"BlockingBox1",
					"BlockingBox2",
					"BlockingBox3",
					"BlockingBox4",
					"BlockingBox5"
				});
				HideBackdrop("wallLayer", "lolWall1");
				HideBackdrop("wallLayer", "lolWall2");
				// Either passage flag removes the same five blocking boxes but different wall
				// backdrops and collision ranges.
				level.RemoveCollision(533, 336, 540, 336);
			}
			if (secretPassageOpen)
			{
				DestroySprites(new string[]
				{
					"BlockingBox1",
					"BlockingBox2",
					"BlockingBox3",
					"BlockingBox4",
					"BlockingBox5"
				});
				HideBackdrop("wallLayer", "passageWall1");
				HideBackdrop("wallLayer", "passageWall2");
				HideBackdrop("wallLayer", "passageWall3");
				level.RemoveCollision(485, 389, 494, 400);
			}
			base.LoadAdditionalContent();
			if (Flag("DungeonVellieHBtnPressed1") == 1)
			{
				var mov = this.GetAnimator<StoneDoorMovement>("DoorScrew3");
				mov.OpenInsta();
			}
			if (Flag("DungeonVellieHBtnPressed1") == 1)
			{
				var mov = this.GetAnimator<ButtonBig>("ButtonBig2");
				mov.SetPressed();
			}
			if (Flag("DungeonVellie/completedDungeon") == 1)
			{
				TryDestroy("Relic");
			}
			if (Flag("DungeonVellieHBtnPressed1") == 1)
			{
				TryDestroy("ButtonShield1");
			}
			//hide examine relief without destroying it
			GetSprite("ExamineRelieff").Visible = true;
			// Setting canTalk to false also blocks interaction while the sprite stays loaded.
			GetSprite("ExamineRelieff").Alpha = 0;
			GetSprite("ExamineRelieff").canTalk = false;
			var forcer = this.GetAnimator<TooltipForceChecker>("TooltipForcer1");
			forcer.active = false;
		}

		public override void Update(Sprite parent)
		{
			// This fires only on the single frame where ticks equals 10.
			if (this.level.ticks == 10U)
			{
				this.level.Flags["checkForEnterDVellie"] = 1;
				Sprite spriteByName = this.level.npcList["CheckerEnterCave"];
				spriteByName.Active = false;
			}
			base.Update(parent);
		}

		public void SetSpikesHurtGeddy(bool enabled)
		{
			// Sets CanHurtGeddy on every InstaDeathArea interactor.
			var spikes = level.Interactors.Are<InstaDeathArea>();
			foreach (var c in spikes)
			{
				c.CanHurtGeddy = enabled;
			}
		}

		/// <summary>
		/// Each dust point is x plus Randomize(x2 - x) and y plus Randomize(y2 - y), drawn on
		/// frontlayer. An amount of zero or less creates nothing.
		/// </summary>
		public void CreateAreaExplosion(int amount, int x, int y, int x2, int y2)
		{
			SpriteList spriteList = this.level.layerDictionary["frontlayer"];
			for (int i = 0; i < amount; i++)
			{
				int randomX = x + Utility.Randomize(x2 - x);
				int randomY = y + Utility.Randomize(y2 - y);
				this.level.effects.CreateDustEffect(randomX, randomY, 20, spriteList, 0.005f, -1f, -3f, -2f, 2f, 1f, 1f);
			}
		}
	}
}
