/*
 * Prepares the relic room on load. It first resets all three relics to hidden and all three cages
 * to raised, and darkens Molstrom and DarkFigure to RGB 15, then undoes parts of that state by
 * flag. VellieProgress 9 or more restores full tint and shows relics according to the
 * MolstromRelicsGathered count. defeatedMolstrom 1 or RelicsShown 3 shows all relics, and
 * OwlboyDefeated 1 removes further sprites. Last, it asks the ShipMotionManager animator to play
 * the ship creak.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerRelicRoom : LevelManager
	{
		public LevelManagerRelicRoom(Level level, TextureSprite self) : base(level, self)
		{

		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			
			GetAnimator<InconspicuousOwl>("DarkFigure").Cloaked = true;

			GetSprite("UNIQUE1").zOrder = 2000;

			GetSprite("Relic1").zOrder = -1000;
			GetSprite("Relic2").zOrder = -1000;
			GetSprite("Relic3").zOrder = -1000;

			// The hidden, raised and dark defaults come first, so the flag checks below only ever
			// need to show, lower or brighten.
			hideRelic("Relic1");
			hideRelic("Relic2");
			hideRelic("Relic3");

			raiseCageInstant(1);
			raiseCageInstant(2);
			raiseCageInstant(3);
			setMolstromTint(15, 15, 15);
			setDarkFigureTint(15, 15, 15);

			var vellieProgress = Flag("VellieProgress");
			var molstrom = GetSprite("Molstrom");
			var defeatedMolstrom = Flag("defeatedMolstrom");
			var macGuffins = Flag("MolstromRelicsGathered");
			var relicsShown = Flag("RelicsShown");
			// The same X is assigned here and again inside the VellieProgress block.
			var unToppleX = 7665;
			molstrom.X = unToppleX;

			if (vellieProgress >= 9)
			{
				// The gathered count is offset by one: 2 shows Relic1, 3 shows Relic1 and Relic2,
				// and Relic3 appears only through the later block.
				if (macGuffins > 1)
				{
					showRelic("Relic1");
					lowerCageInstant(1);
				}

				if (macGuffins > 2)
				{
					showRelic("Relic2");
					lowerCageInstant(2);
				}
				
				setMolstromTint(255, 255, 255);
				setDarkFigureTint(255, 255, 255);

				molstrom.X = unToppleX;
			}

			if (defeatedMolstrom == 1 || relicsShown == 3)
			{
				// Rasta's X is read before Rasta is destroyed two lines down; the white tint
				// replaces the dark default.
				GetSprite("DarkFigure").X = GetSprite("Rasta").X;
				GetSprite("DarkFigure").Tint = Color.White;
				TryDestroy("Molstrom", "Rasta");

				showRelic("Relic1");
				showRelic("Relic2");
				showRelic("Relic3");
				
				lowerCageInstant(1);
				lowerCageInstant(2);
				lowerCageInstant(3);
			}

			if (Flag("OwlboyDefeated") == 1)
			{
				TryDestroy("Rasta", "DarkFigure", "ShipMotionManager");
				setMolstromTint(255, 255, 255);
			}

			var creakingManager =
				GetAnimator<ShipMotionManager>(
					"ShipMotionManager");
			creakingManager.PlayShipCreak();
		}

		private void showRelic(string name)
		{
			GetAnimator<FloatingRelic>(name).Show();
		}

		private void hideRelic(string name)
		{
			GetAnimator<FloatingRelic>(name).Hide();
		}

		private void takeRelic(string name)
		{
			GetAnimator<FloatingRelic>(name).Take();
		}

		private void setDarkFigureTint(byte r, byte g, byte b)
		{
			// Alpha is fixed at 255, so the colour is fully opaque; 15,15,15 gives near black and
			// 255,255,255 gives white.
			GetSprite("DarkFigure").Tint = Color.FromNonPremultiplied(r, g, b, 255);
		}

		private void lowerCageInstant(int index)
		{
			// Cage ids are built from the index, so 1 gives "cage1".
			GetAnimator<RelicCage>("cage" + index).SetState("Lowered");
		}

		private void raiseCageInstant(int index)
		{
			GetAnimator<RelicCage>("cage" + index).SetState("Raised");
		}

		private void setMolstromTint(byte r, byte g, byte b)
		{
			GetSprite("Molstrom").Tint = Color.FromNonPremultiplied(r, g, b, 255);
		}
	}
}
