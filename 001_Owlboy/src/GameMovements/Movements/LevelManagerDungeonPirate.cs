/*
 * Runs the pirate dungeon level. On load it sets the darkness tint, removes gunner icons and
 * unlock entries, chooses music from the MothershipTakenOff flag and removes cutscene sprites
 * based on flags. ShipTakeoff becomes true either from that flag at load or through Takeoff. After
 * that, each Update sways the camera, fades in the sky layer, and scrolls the para01 tiles
 * downward at a rate that rises with the growing shipSpeed.
 */
using System;
using System.Collections.Generic;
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
	public class LevelManagerDungeonPirate : LevelManager
	{
		public LevelManagerDungeonPirate(Level level, TextureSprite self) : base(level, self)
		{
			// Prepares 50 small explosions and a shared pool of 25 flame bursts in advance.
			self.UpdateOffscreen = true;
			level.effects.PrepareSmallExplosions(50);
			level.sharedPools.Get("flameBurst", 25, level.effects.PremakeFlameBurst);
		}

		public override void LoadAdditionalContent()
		{
			var flags = level.Flags;
			var util = level.npcList["DarknessControl"].GetAnimator<Owlboy.LightMovements.DarknessControlMovement>();
			util.self.Tint = new Color(38, 32, 28);
			level.guiUpdater.RemoveGunnerIcon("Mechanic");
			level.RemoveFromGunnerUnlockList("Mechanic");
			PlayNormalLevelMusic();
			if (flags.ContainsKey("DungeonPirate/PirateIntro/pirateFightOver"))
			{
				DestroySprite("P1");
				DestroySprite("CheckerEscapeFight");
			}
			if (flags.ContainsKey("DungeonPirate/PirateIntro/firstDoor") && !flags.ContainsKey("DungeonPirate\\MeetAlphonse"))
			{
				level.guiUpdater.RemoveGunnerIcon("Alphonse");
				level.RemoveFromGunnerUnlockList("Alphonse");
			}
			if (flags["DungeonPirate\\MolstromScene"] == 1)
			{
				level.npcList["Rasta"].destroy();
				level.npcList["Molstrom"].destroy();
			}
			if(flags["MothershipTakenOff"] == 1)
			{
				ShipTakeoff = true;
				AudioManager.PlaySound("mothershipCreak", "shipCreak");
			}
			level.guiUpdater.RemoveGunnerIcon("Kernelle");
			level.RemoveFromGunnerUnlockList("Kernelle");
			level.activeGunnerName = "Spiderguy";
			// The sky layer starts fully transparent, and Update fades it in.
			skyLayer = level.layerDictionary["para00"];
			skyLayer.LayerTint = new Color?(new Color(255, 255, 255, 0));
			// Update loops over this list while ShipTakeoff is true.
			moveLayers = new List<SpriteList>();
			moveLayers.Add(level.layerDictionary["para01"]);
			base.LoadAdditionalContent();
			var pirateFight1 = this.GetAnimator<FightRoomPirate>("P1");
			pirateFight1.SetCutsceneState("WaitingForCutscene");
			if(this.HasFlag("DungeonPirate/elevatorBreaks"))
            {
				var elev = this.GetAnimator<CollapsingElevator>("Elevator02");
				elev.CrashInstantly();
            }
		}

		public void PlayNormalLevelMusic()
		{
			if(level.Flags["MothershipTakenOff"] == 1)
            {
				AudioManager.PlayMusicGround("musicShipInterior", -16f, -16f, 0.5f, 0.5f, false, true);
            }
			else
            {
				AudioManager.PlayMusicGround("musicProfessorsLabDuringAttack", -16f, -16f, 0.5f, 0.5f, false, true);
			}
			AudioManager.SetDuckMusicVolume(16f);
		}

		public override void Update(Sprite parent)
		{
			if(ShipTakeoff)
            {
				// Random steps make the two sine phases drift apart, so the camera sway is uneven.
				shipRatioX += 0.01f + Utility.Randomize(0.01f);
				shipRatioY += 0.005f + Utility.Randomize(0.005f);
				// The sway scale grows with speed and stays at 1 from shipSpeed 2 upward.
				float speedFactor = shipSpeed / 2f;
				if (speedFactor > 1f) speedFactor = 1f;
				float swayXStep = Geometry.Sin(shipRatioX) * speedFactor * 0.75f;
				float swayYStep = Geometry.Sin(shipRatioY) * speedFactor * 0.5f;
				this.level.cam.UpdateSway(swayXStep, swayYStep);
				// Alpha rises by 0.1 each frame, so going from 0 to 255 takes 2550 frames.
				if (skyAlpha < 255f)
				{
					skyAlpha += 0.1f;
					skyLayer.LayerTint = new Color?(new Color(255, 255, 255, (int)skyAlpha));
				}
				shipSpeed = Utility.StepTowards(shipSpeed, 0.0025f, 5f);
				// For example, shipSpeed 0 gives one move every 30 ticks, 2.5 gives 30 minus 7 =
				// 23, and 5 gives 15.
				int framesBetweenMove = 30 - (int)(shipSpeed * 3f);
				if (this.level.ticks % framesBetweenMove == 0)
				{
					foreach (var layer in moveLayers)
					{
						for (int i = 0; i < layer.tiles.Length; i++)
						{
							// Each move shifts every tile in the moving layers down by one pixel.
							layer.tiles[i].destRect.Y++;
						}
					}
				}
			}
			base.Update(parent);
		}

		public float GetShipSpeed()
        {
			return shipSpeed;
        }

		public void Takeoff() 
		{
			ShipTakeoff = true;
			AudioManager.PlaySound("mothershipCreak", "shipCreak");
		}

        public bool ShipTakeoff { get; private set; }

		private SpriteList skyLayer;

		private List<SpriteList> moveLayers;

		private float skyAlpha;

		private float shipSpeed;

		private float shipRatioX;

		private float shipRatioY;

		private float shipSwayXLast;

		private bool goingRight;
	}
}
