/*
 * Sets up the lava dungeon on load. It puts a heat-wave sway shader on layer p016, then reads
 * saved flags to restore the miniboss, teleporter, enemy, door, pillar, statue and lava-filler
 * states. The guardianStart flag, held in moveMiniboss, is checked throughout and switches
 * pillars, statues and lava lowering to their miniboss-phase versions. After the base loader runs,
 * it sets the miniboss doors and the teleporter from integer flags, fills a chest, and attaches
 * small nested animators to checker sprites. Each frame, those animators test whether the hero
 * overlaps the checker's first defined rectangle, and on contact they change the lava rise speed
 * or a room's sight.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.LightMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Owlboy.LightSystem.LightSources;
using Owlboy.SavedGames;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerDungeon2Lava : LevelManager
	{
		public LevelManagerDungeon2Lava(Level level, TextureSprite self) : base(level, self)
		{
		}

		public override void LoadAdditionalContent()
		{
			// The effect is loaded and attached to the layer with post-shader use turned on before
			// the shader is marked active.
			SwayShader shader = new SwayShader(this._spriteHandler, "heatWave", GameInfo.ScreenManager.GraphicsDevice);
			shader.LoadEffect();
			this.level.layerDictionary["p016"].LayerShader = shader;
			this.level.layerDictionary["p016"].UsePostShader = true;
			shader.Active = true;
			var flags = level.Flags;
			// moveMiniboss is only a presence test. Many branches below read it to choose between
			// the normal state and the miniboss state.
			bool moveMiniboss = flags.ContainsKey("dungeon2/guardianStart");
			if (moveMiniboss)
			{
				var comp = level.npcList["Computer"].MustGetAnimator<MinibossComputer>();
				comp.TurnOn();
			}

			// The teleporter's active field follows startMinibossFight. When that flag is set, the
			// three story NPCs are moved to negative coordinates instead of being destroyed.
			// Otherwise, the blue tint area is turned off.
			var t = level.GetAnimator<OwlTeleporter>("Teleporter");
			if (flags.ContainsKey("Dungeon2\\startMinibossFight"))
			{
				t.active = true;
				level.npcList["RastaPirate"].SetPosition(-1000, -1000);
				level.npcList["Twig"].SetPosition(-1000, -1000);
				level.npcList["BossBody"].SetPosition(-1000, -1000);
			}
			else
			{
				t.active = false;
				var tint = level.npcList["TintAreaBlue1"].MustGetAnimator<TintAreaMovement>();
				tint.active = false;
			}
			// Defeating Aegis1 removes that enemy together with its vent snakes and their checker.
			if (flags.ContainsKey("Dungeon2Lava\\DefeatAegis1"))
			{
				level.enemyList["EnemyAegis1"].destroy();
				DestroySprites(new string[]
				{
					"CheckerVentSnake"
				});
				DestroySprites(new string[]
				{
					"VentSnake1"
				});
				DestroySprites(new string[]
				{
					"VentSnake2"
				});
				DestroySprites(new string[]
				{
					"VentSnake3"
				});
			}
			if (flags.ContainsKey("Dungeon2Lava\\monkeyJump"))
			{
				DestroySprites(new string[]
				{
					"Monkey1"
				});
			}
			if (flags.ContainsKey("Dungeon2Lava\\DefeatAegis2"))
			{
				level.enemyList["EnemyAegis2"].destroy();
			}
			// This uses the indexer instead of ContainsKey, so the stored value must be exactly 1.
			if (level.Flags["Dungeon2/discoverScrewComputer"] == 1)
			{
				var mover = level.npcList["DoorMonkey2"].MustGetAnimator<LavaPillarDoor>();
				mover.OpenDoor();
			}

			// When Monkies1End is set, DoorMonkey4 and pillarHor3 open only outside the miniboss
			// phase. During it, pillarHor3 snaps shut instead. Either way, the pillar checker and
			// pil1 to pil6 are removed, the four target-ring checkers are turned on, and the music
			// stops.
			if (flags.ContainsKey("Dungeon2Lava\\Monkies1End"))
			{
				if (!moveMiniboss)
				{
					var mover = level.npcList["DoorMonkey4"].MustGetAnimator<LavaPillarDoor>();
					mover.OpenDoor();
				}
				if (!moveMiniboss)
				{
					var pil = level.npcList["pillarHor3"].MustGetAnimator<LavaPillarDoor>();
					pil.OpenDoor();
				}
				else
				{
					var pil = level.npcList["pillarHor3"].MustGetAnimator<LavaPillarDoor>();
					pil.CloseDoorInstant();
				}
				DestroySprites(new string[]
				{
					"LavaPillarChecker"
				});
				DestroySprites(new string[]
				{
					"pil1",
					"pil2",
					"pil3",
					"pil4",
					"pil5",
					"pil6"
				});
				Sprite spriteByName = this.level.npcList["CheckerTargetRingA"];
				var spriteModifier = spriteByName.MustGetAnimator<PlayerInRectangleChecker>();
				spriteModifier.active = true;

				spriteByName = this.level.npcList["CheckerTargetRingB"];
				spriteModifier = spriteByName.MustGetAnimator<PlayerInRectangleChecker>();
				spriteModifier.active = true;

				spriteByName = this.level.npcList["CheckerTargetRingC"];
				spriteModifier = spriteByName.MustGetAnimator<PlayerInRectangleChecker>();
				spriteModifier.active = true;

				spriteByName = this.level.npcList["CheckerTargetRingD"];
				spriteModifier = spriteByName.MustGetAnimator<PlayerInRectangleChecker>();
				spriteModifier.active = true;
				AudioManager.StopMusic();
			}
			else{
				// Without Monkies1End, the same four checkers are explicitly turned off.
				Sprite spriteByName = this.level.npcList["CheckerTargetRingA"];
				var spriteModifier = spriteByName.MustGetAnimator<PlayerInRectangleChecker>();
				spriteModifier.active = false;
				
				spriteByName = this.level.npcList["CheckerTargetRingB"];
				spriteModifier = spriteByName.MustGetAnimator<PlayerInRectangleChecker>();
				spriteModifier.active = false;
				
				spriteByName = this.level.npcList["CheckerTargetRingC"];
				spriteModifier = spriteByName.MustGetAnimator<PlayerInRectangleChecker>();
				spriteModifier.active = false;
				
				spriteByName = this.level.npcList["CheckerTargetRingD"];
				spriteModifier = spriteByName.MustGetAnimator<PlayerInRectangleChecker>();
				spriteModifier.active = false;
			}

			bool leftStatue = flags.ContainsKey("Dungeon2Lava\\ActivateLeftStatue");
			bool rightStatue = flags.ContainsKey("Dungeon2Lava\\ActivateRightStatue");
			bool topStatue = flags.ContainsKey("Dungeon2Lava\\StartFlowFlow");
			var lavaStatueLeft = level.npcList["LavaStatueLeft"].MustGetAnimator<TextureSpriteAnimator>();
			var lavaStatueRight = level.npcList["LavaStatueRight"].MustGetAnimator<TextureSpriteAnimator>();
			// The later setAnimation call wins. A left statue outside the miniboss phase ends on
			// animation 3, and one inside it ends on 6. The right statue below follows the same
			// pattern.
			if (leftStatue)
			{
				lavaStatueLeft.setAnimation(3);
				if (moveMiniboss)
				{
					lavaStatueLeft.setAnimation(6);
				}
				var lavaRiser = level.npcList["LavaFiller"].MustGetAnimator<LavaFillerMovement>();
				// Lowering the lava, removing Lava4, resizing the room and closing pillars 2 to 4
				// all happen only outside the miniboss phase.
				if (!moveMiniboss)
				{
					level.npcList["Lava4"].destroy();
					lavaRiser.Lower(3600);
				}
				if (!moveMiniboss)
				{
					// Only the second coordinate differs: 896 when StartFlowFlow is set, 2400
					// otherwise.
					Room room = this.level.cam.roomList[1];
					if (topStatue)
					{
						room.Resize(3216, 896, 3856, 3620);
					}
					else
					{
						room.Resize(3216, 2400, 3856, 3620);
					}
				}
				DestroySprites(new string[]
				{
					"lavafallLeft_1",
					"lavafallLeft_2",
					"lavafallLeft_3",
					"lavafallLeft_4",
					"lavafallLeft_5"
				});
				if (!moveMiniboss)
				{
					var pil = level.npcList["pillar2"].MustGetAnimator<LavaPillarDoor>();
					pil.CloseDoorInstaNoEffect();
					pil = level.npcList["pillar3"].MustGetAnimator<LavaPillarDoor>();
					pil.CloseDoorInstaNoEffect();
					pil = level.npcList["pillar4"].MustGetAnimator<LavaPillarDoor>();
					pil.CloseDoorInstaNoEffect();
				}
				// Opening pillar19 and pillar7 and turning off the mist happen whenever the left
				// statue flag is set, in either phase.
				var pil3 = level.npcList["pillar19"].MustGetAnimator<LavaPillarDoor>();
				pil3.OpenDoor();

				var pil2 = level.npcList["pillar7"].MustGetAnimator<LavaPillarDoor>();
				pil2.OpenDoor();
				
				var mist = level.npcList["MistManager1"].MustGetAnimator<MistManager>();
				mist.active = false;
			}
			if(rightStatue)
			{
				lavaStatueRight.setAnimation(3);
				if(moveMiniboss) 
				{
					lavaStatueRight.setAnimation(6);
				}
			}
			base.LoadAdditionalContent();
			// Examples. With D2TeleporterActive 1 and Strato 1, both miniboss doors close without
			// effect. With Active 1 and Strato 2, door 01 opens and door 02 is left as it is.
			if (Flag("D2TeleporterActiveStrato") >= 2)
			{
				var door = this.GetAnimator<LavaPillarDoor>("LavaPillarDoorMiniboss01");
				door.OpenDoor();
			}
			else if(Flag("D2TeleporterActive") >= 1)
			{
				var door = this.GetAnimator<LavaPillarDoor>("LavaPillarDoorMiniboss01");
				door.CloseDoorInstaNoEffect();
			}
			if (Flag("D2TeleporterActive") >= 1 && Flag("D2TeleporterActiveStrato") <= 1)
			{
				var door = this.GetAnimator<LavaPillarDoor>("LavaPillarDoorMiniboss02");
				door.CloseDoorInstaNoEffect();
			}
			// HasFlag only checks that the key exists. The teleporter activation below needs the
			// value to be exactly 1.
			if(HasFlag("D2TeleporterActive"))
			{
				TryDestroy("MusicStopper");
			}
			if (Flag("D2TeleporterActive") == 1)
			{
				var teleporter = this.GetAnimator<OwlTeleporter>("Teleporter");
				teleporter.SetActivate(true);
			}
			var chestDropper = GetAnimator<PopChest>("LChest1");
			chestDropper.SetCoins(10, 4, 0);
			// Each checker gets its own speed factor, from 0.25 to 2. Nothing in these triggers
			// resets the rise speed, so the factor from the last checker touched stays in effect.
			AddLavaTrigger("CheckerAdjustLavaFlow", 0.25f);
			AddLavaTrigger("CheckerAdjustLavaFlow3", 0.5f);
			AddLavaTrigger("CheckerAdjustLavaFlow1", 0.5f);
			AddLavaTrigger("CheckerAdjustLavaFlow2", 1f);
			AddLavaTrigger("CheckerAdjustLavaFlow4", 2f);
			TextureSprite checker = GetSprite("CheckerAdjustSightY");
			checker.AddAnimator(new SightAdjuster(level, checker));
		}

		private void AddLavaTrigger(string name, float speedFactor)
		{
			// Looks up the checker sprite by name and adds a new LavaTrigger to it.
			TextureSprite checker = GetSprite(name);
			checker.AddAnimator(new LavaTrigger(this.level, checker, speedFactor));
		}

		/// <summary>
		/// Calls SetSight on room 1 on every frame the hero overlaps the checker, and nothing
		/// undoes it when the hero leaves.
		/// </summary>
		private class SightAdjuster : SpriteAnimator
		{
			public SightAdjuster(Level level, TextureSprite self) : base(level, self)
			{
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				// The checker sprite needs at least one defined rectangle.
				if (this.level.hero.Intersects(this.self.definedRectangles[0]))
				{
					this.level.cam.roomList[1].SetSight(0, 400, 0, 0);
				}
			}
		}

		private class LavaTrigger : SpriteAnimator
		{
			public LavaTrigger(Level level, TextureSprite self, float speedFactor) : base(level, self)
			{
				this.speedFactor = speedFactor;
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				if (this.level.hero.Intersects(this.self.definedRectangles[0]))
				{
					// Looks up LavaFiller in storedSprites on every frame of contact instead of
					// keeping a reference.
					LavaFillerMovement lavaFillerMovement = this.level.storedSprites["LavaFiller"].GetAnimator<LavaFillerMovement>();
					lavaFillerMovement.SetRiseSpeedFactor(this.speedFactor);
				}
			}

			private float speedFactor;
		}
	}
}
