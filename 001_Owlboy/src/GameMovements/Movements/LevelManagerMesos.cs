/*
 * Sets up the Mesos level on load, based on TwigMesosProgress and other flags. It forces Twig to
 * spawn as a gunner, places Spiderguy by stage and removes sprites that no longer belong. When no
 * stored PirateShip2 sprite exists, it turns on narration mode. In that mode Update plays a random
 * snow step sound each time Alphonse's run animation enters frame 0 or 3. The lastframe field
 * carries the previous frame from one Update to the next.
 */
using System;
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
    public class LevelManagerMesos : LevelManager
    {
		/// <summary>
		/// Holds the animation frame seen on the previous Update. It starts at -1, so frame 0 on
		/// the first update counts as a change.
		/// </summary>
		int lastframe;
		bool doMesosNarrationUpdates;
        public LevelManagerMesos(Level level, TextureSprite self) : base(level, self)
        {
			AudioManager.SetDuckMusicVolume(32);
        }

        public override void LoadAdditionalContent()
		{
			var f = level.Flags;
			// ForceTwigSpawn is set before CreateGunnerTwig is called.
			level.Flags["ForceTwigSpawn"]= 1;

			MovementCreator.CreateGunnerTwig();

			var spiderguy = level.npcList["Spiderguy"];
			var spiderguyAnim = spiderguy.MustGetAnimator<GunnerSpiderguyMovement>();

			var mech = level.npcList["Mechanic"];
			// The Mechanic is parked at (-1000, -1000), the same spot used for Spiderguy at stages
			// 2 and 5.
			mech.SetPosition(-1000, -1000);

			int twigProgress = f["TwigMesosProgress"];
			// Stage 3 and unlisted values leave Spiderguy where the level placed him.
			switch (twigProgress) {
				case 1:
				    spiderguy.SetPosition(3385, 6681);
					spiderguy.IsFlipped = true;
					spiderguyAnim.SetMood("dejected");
					spiderguyAnim.Animator.setAnimation("dejected", false);
					break;
				case 2:
					spiderguy.SetPosition(-1000, -1000);
					spiderguy.IsFlipped = true;
					break;
				case 4:
					spiderguy.SetPosition(8794, 4857);
					spiderguyAnim.Animator.setAnimation("worried", false);
					break;
				case 5:
					spiderguy.SetPosition(-1000, -1000);
					break;
			}

			int twigMesosProgress = Flag("TwigMesosProgress");
			if(twigMesosProgress >= 5)
				ActivateMapText();
			
			TryDestroy("Ferry");
			if(HasFlag("HarrassedByPirates"))
				TryDestroy("RudeGuy", "OldGuy", "SadGuy");

			if(Flag("defeatedMolstrom") != 1)
				TryDestroy("WebbedAlphGeddyOtus");

			// Spiderguy can be picked up from stage 2 on. He carries the twig check event while
			// the stage is 2 or lower.
			GetAnimator<PickUpNPC>("Spiderguy").active = twigMesosProgress >= 2;
			if(twigMesosProgress <= 2 && twigMesosProgress < 5)
				setCheckEvent("Spiderguy", "Mesos/twigCheck");

			int defeatedMolstrom = Flag("defeatedMolstrom");
			if(defeatedMolstrom >=1)
			{
				// Only a value of exactly 2 removes the post-fight cutscene sprites.
				if(defeatedMolstrom == 2)
				{
					TryDestroy("CutsceneSpiderguy");
					TryDestroy("AfterMolstromFightCutscene");
					TryDestroy("WebbedAlphonseGeddyOtus");
				}
			}
			// A stored PirateShip2 sprite selects normal play; without it the level runs as
			// narration.
			if(level.storedSprites.ContainsKey("PirateShip2")) {
				GetAnimator<SearchShipMovement>("PirateShip2").active = false;
				SetArrowTopOffset("OldGuy", -20);
				TryDestroy("PirateMinion3");
				GetSprite("CutsceneSpiderguy").Alpha = 0;

				if(Flag("HarrassedByPirates") == 1)
					TryDestroy("NosyPirate");

				GetAnimator<TooltipForceChecker>("TwigTooltipForcer").active = false;
				if(Flag("BomboKeyUsed") == 1)
				{
					var m = GetAnimator<MoveableWallManager>("MoveWall1");
					m.OpenInsta();
				}
				if(Flag("BomboKeyUsed") == 1) {
					var h = GetAnimator<BackdropHider>("WallHider1");
					h.HideNoExplosion();
				}
			} else {
				self.UpdateOffscreen = true;
				lastframe = -1;
				doMesosNarrationUpdates = true;
			}

		}
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if(doMesosNarrationUpdates) {
				var anim = GetSprite("Alphonse").Animator;
				if(anim.AnimationPlaying == "run") {
					// changedFrame is true only on the update where the frame first becomes the
					// expected one. For example, going from frame 2 to 3 is true, but staying on 3
					// the next update is false, so each step plays once.
					if(changedFrame(0, lastframe, anim) || changedFrame(3, lastframe, anim))
					{
						var soundnames = new string[] {"sndStepSnow01", "sndStepSnow02", "sndStepSnow03" };
						string soundname = soundnames.GetRandomItem();
						AudioManager.PlaySound("MesosNarrationAlphonseSnowStep", soundname);
					}
				}
				// The frame is recorded on every update, even when the run animation is not
				// playing.
				lastframe = anim.CurrentFrame;
			}
		}
		bool changedFrame(int expected, int lastframe, TextureSpriteAnimator anim) {
			return (anim.CurrentFrame != lastframe && anim.CurrentFrame == expected);
		}
    }
}
