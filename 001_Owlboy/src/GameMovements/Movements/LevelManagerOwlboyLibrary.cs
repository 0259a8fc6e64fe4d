/*
 * Sets up the library room on load from two flags. ReachedSolus decides whether the relic totem
 * rises and its ambience stops, and it is set to 1 at the end of the first visit. OwlboyDefeated
 * chooses the layout. A value of 3 shows the crashed ship, and any value places the party and
 * closes off the room. With no flag, Owlboy starts hexing for the fight. Private helpers switch
 * backdrops and layers for the crashed state, the debris and the machine.
 */
using Owlboy;
using Owlboy.GameMovements.EnemyMovements;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerOwlboyLibrary : LevelManager
	{
		public LevelManagerOwlboyLibrary(Level level, TextureSprite self) : base(level, self)
		{
		}
		
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// On a return visit the socket totem sprite is turned off and the totem rises, and all
			// four relic ambience faders are stopped.
			if(Flag("ReachedSolus") == 1)
			{
				GetSprite("BackgroundSocketTotem").Active = false;
				GetAnimator<BackgroundSocketTotem>("BackgroundSocketTotem").Rise();
				GetAnimator<SoundFader>("RelicAmbience").Stop();
				GetAnimator<SoundFader>("RelicAmbience1").Stop();
				GetAnimator<SoundFader>("RelicAmbience2").Stop();
				GetAnimator<SoundFader>("RelicAmbience3").Stop();
			}
			DeactivateRoomLua(8); // The light behind the relic.
			//MOLSTROM
			GetAnimator<Gravity>("Molstrom").active = false;
			GetSprite("Molstrom").Alpha = 0;
			
			//PARALLAX
			level.SetBackdropVisible("aboveLayer", "weirdRock", false);
			
			level.SetBackdropVisible("parallaxWalls", "brokenFloor-1", false);
			level.SetBackdropVisible("floorPara1", "brokenFloor-2", false);
			level.SetBackdropVisible("floorPara2", "brokenFloor-3", false);
			level.SetBackdropVisible("floorPara3", "brokenFloor-4", false);
			level.SetBackdropVisible("floorPara4", "brokenFloor-5", false);
			
			// Only the value 3 counts as crashed; any other value restores the uncrashed layout,
			// which also removes the ship.
			if(Flag("OwlboyDefeated") == 3)
			{
				setHasCrashed(true);
				activateDebris();
			}
			else
			{
				setHasCrashed(false);
			}
			
			// The flag's presence, whatever its value, selects the aftermath. For example, Owlboy
			// moves to 320 + 3506 = 3826, 508, and the party lines up at y 461 from x 3906 to
			// 4006.
			if(HasFlag("OwlboyDefeated"))
			{
				int x = 3506;
				GetSprite("Molstrom").Alpha = 1;
				MoveTo("Owlboy", 320 + x, 508);
				
				MoveTo("hero", 400 + x, 461);
				MoveTo("Mechanic", 420 + x, 461);
				MoveTo("Alphonse", 460 + x, 461);
				MoveTo("Spiderguy", 500 + x, 461);
				
				closeOffRoom();
				hideHexMachineLayers();
			}
			else
			{
				// Without the flag the fight is prepared: the background totem hexes, and Owlboy
				// joins the enemy list in his Hexing move.
				BackgroundTotem totem = GetAnimator<BackgroundTotem>("backgroundTotem");
				totem.Hexing = true;
				GetAnimator<OwlboyFight>("Owlboy").AddToEnemyList();
				GetAnimator<OwlboyFight>("Owlboy").SetMove("Hexing");
			}
			level.Unlocks.GeddyUnlocked = true;
			level.Unlocks.AlphonseUnlocked = true;
			level.Unlocks.TwigUnlocked = true;
			level.Unlocks.TeleporterEnabled = true;
			
			SetArrowTopOffset("Molstrom", 40);
			GetAnimator<Gravity>("Owlboy").active = false;
			TextureSprite owlboy = GetSprite("Owlboy");
			// This branch matches the one above: idle after the defeat, otherwise a flipped hex
			// loop.
			if(HasFlag("OwlboyDefeated"))
			{
				owlboy.Animator.PlayAnimation("idle");
			}
			else
			{
				owlboy.Animator.PlayAnimation("hexLoop");
				owlboy.IsFlipped = true;
			}
			GetAnimator<TotemPart>("totempart-1").isFinalPart = true;
			GetAnimator<TotemPart>("totempart-3").startCutscene = true;
			GetAnimator<TotemPart>("totempart-2").startCutscene = true;
			
			SoundFader relicAmbience = GetAnimator<SoundFader>("RelicAmbience");

			// The light manager finishes at once only when the flag was already set before this
			// load and the hero starts with a smaller Y than the light manager sprite.
			if(HasFlag("ReachedSolus") && level.hero.Y < GetSprite("LightManager").Y)
			{
				GetAnimator<HMLightManager>("LightManager").Finished();
			}
			
			// This must come after the check above, or a first visit would already count as
			// reached. The star sprite is destroyed only on that first visit.
			if(!HasFlag("ReachedSolus"))
			{
				GetSprite("HelpfulStar").destroy();
				level.Flags["ReachedSolus"] = 1;
			}
		}
		
		/// <summary>
		/// Deactivates room scripts 4 to 6 and adds the collision tiles from the CollisionAdder
		/// animator; it is used only in the aftermath branch.
		/// </summary>
		void closeOffRoom()
		{
			DeactivateRoomLua(4);
			DeactivateRoomLua(5);
			DeactivateRoomLua(6);
			GetAnimator<CollisionTileAdder>("CollisionAdder").AddCollisions();
		}
		
		/// <summary>
		/// Keeps all seven debris sprites updating offscreen; it is called only in the crashed
		/// state.
		/// </summary>
		void activateDebris()
		{
			GetSprite("debris-1").UpdateOffscreen = true;
			GetSprite("debris-2").UpdateOffscreen = true;
			GetSprite("debris-3").UpdateOffscreen = true;
			GetSprite("foregrounddebris-1").UpdateOffscreen = true;
			GetSprite("foregrounddebris-2").UpdateOffscreen = true;
			GetSprite("foregrounddebris-3").UpdateOffscreen = true;
			GetSprite("foregrounddebris-4").UpdateOffscreen = true;
		}
		
		/// <summary>
		/// When crashed, this shows three crash backdrops and the ship layer; otherwise it shows
		/// layers 06 and 08. In both cases brokenrightwall and room script 7 are switched off.
		/// </summary>
		void setHasCrashed(bool crashed)
		{
			visibleIfCrashed("walls","crash-2", crashed);
			visibleIfCrashed("walls","crash-3", crashed);
			visibleIfCrashed("parallaxBackground","crash-4", crashed);
			level.SetBackdropVisible("parallaxWalls", "brokenrightwall", false);
			
			DeactivateRoomLua(7);
			
			level.layerDictionary["shipLayer"].Active = crashed;
			level.layerDictionary["06"].Active = !crashed;
			level.layerDictionary["08"].Active = !crashed;
			
			if(!crashed)
			{
				TryDestroy("ship");
			}
		}
		
		void visibleIfCrashed(string layer, string id, bool crashed)
		{
			level.SetBackdropVisible(layer, id, crashed);
		}
		
		void hiddenIfCrashed(string layer, string id, bool crashed)
		{
			level.SetBackdropVisible(layer, id, !crashed);
		}
		
		/// <summary>
		/// Switches off the lights layer and seven machine layers; it is called only when
		/// OwlboyDefeated is present.
		/// </summary>
		void hideHexMachineLayers()
		{
			level.layerDictionary["Lights"].Active = false;
			level.layerDictionary["machine04"].Active = false;
			level.layerDictionary["machine05"].Active = false;
			level.layerDictionary["machine06"].Active = false;
			level.layerDictionary["machine06over"].Active = false;
			level.layerDictionary["machine08"].Active = false;
			level.layerDictionary["machine12"].Active = false;
			level.layerDictionary["machine14"].Active = false;
		}
	}
}
