/*
 * Plays the death sequence for when the hero is eaten. The killer sprite is replaced by a gnome
 * eating sheet at the same position, origin and facing. The hero and the killer are hidden, and
 * the camera locks on the gnome. Each frame zooms toward scale 1. After backgroundTimer runs out,
 * a black overlay fades in. The level restarts when Start or Back is held, or when fadeTimer
 * reaches zero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.Screens
{
	public class GnomeDeathManager : SpriteAnimator
	{
		Level level;
		GameScreen currentScreen;

		TextureSprite sprGnome;
		TextureSprite sprBackground;
		TextureSpriteAnimator gnomeAnims;
		CameraMovement cam;
		PlatformMovement heroMovement;

		/// <summary>
		/// Frames before the overlay starts fading (180) and before the automatic restart (240).
		/// </summary>
		int backgroundTimer;
		int fadeTimer;

		public GnomeDeathManager(SpriteHandler sprites, Level level, TextureSprite self, GameScreen currentScreen, SpriteList layerBack, CameraMovement cam) : base(sprites, self)
		{
			this.cam = cam;
			this.level = level;
			this.currentScreen = currentScreen;
			this.backgroundTimer = 180;
			this.fadeTimer = 240;

			sprGnome = new TextureSprite(sprites, "Enemies\\Gnome\\eatSheet_128x96", 128, 96);
			sprGnome.LoadTexture();

			TextureSprite heroSprite = level.heroMove.sprKiller;
			sprGnome.SetPosition(heroSprite.Pos);
			sprGnome.SetOrigin(heroSprite.origin);
			sprGnome.flipped = heroSprite.flipped;
			heroSprite.Visible = false;

			gnomeAnims = new TextureSpriteAnimator(sprites, 2);
			// Animation 0 plays first; the screen never switches to slot 1 itself.
			gnomeAnims.setAnimationDetails(0, 5, 0, 0, 0.12f, 1, "", 0, null);
			gnomeAnims.setAnimationDetails(1, 5, -1, 0, 0.12f, -1, "", 0, null);
			gnomeAnims.setAnimation(0, true);
			gnomeAnims.active = true;
			sprGnome.AddAnimator(gnomeAnims);
			sprGnome.UpdateOffscreen = true;

			// The gnome and the overlay sit at the two extremes of the layer's z ordering.
			sprGnome.zOrder = int.MinValue;
			self.Layer.AddSprite(sprGnome);

			cam.setCurrentLayer(self.Layer);
			cam.setTarget(sprGnome);
			cam.fixTarget();


			level.hero.Visible = false;

			sprBackground = new TextureSprite(sprites, "black", 32, 32);
			// A 2000x2000 overlay centred on the camera position at construction time.
			sprBackground.SetPosition((int)cam.x - 1000, (int)cam.y - 1000);
			sprBackground.spriteID = "frontBlack";
			sprBackground.SetDestinationRectWidth(2000);
			sprBackground.SetDestinationRectHeight(2000);
			sprBackground.Alpha = 0f;
			sprBackground.zOrder = int.MaxValue;

			self.Layer.AddSprite(sprBackground);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			level.hero.Visible = false;
			level.heroMove.hat.sprHat.Visible = false;

			this.ZoomIn();

			backgroundTimer--;

			// At 0.025 per frame, the overlay turns opaque 40 frames after the 180-frame wait, at
			// frame 220, before the restart at 240.
			if (backgroundTimer <= 0 && sprBackground.Alpha < 1f)
			{
				sprBackground.Alpha += 0.025f;

				if (sprBackground.Alpha >= 1)
					sprBackground.Alpha = 1;
			}

			// Start and Back are read as held rather than newly pressed, and they work from the
			// first frame.
			if (Input.State.Start || Input.State.Back)
			{
				currentScreen.ExitScreen();
				level.heroMove.RestartLevel();
			}
			else
			{
				
				// From 240, fadeTimer reaches 0 once and then drops to -1, which stops the count,
				// so the restart happens a single time.
				if (fadeTimer >= 0)
				{
					fadeTimer--;

					if (fadeTimer <= 0)
					{
						currentScreen.ExitScreen();
						level.heroMove.RestartLevel();
					}
				}
			}
		}

		/// <summary>
		/// Same easing as the main death screen: the step is the distance to 1 divided by 30,
		/// clamped to [0.002, 0.5], and the scale is capped at 1.
		/// </summary>
		private void ZoomIn()
		{
			if (cam.LayerScale < 1)
			{
				float divisionAmount = Utility.Abs(cam.LayerScale - 1);

				divisionAmount = divisionAmount / 30;
				divisionAmount = Utility.Clamp(divisionAmount, 0.002f, 0.5f);

				cam.LayerScale += divisionAmount;

				if (cam.LayerScale >= 1)
					cam.LayerScale = 1;
			}
		}
	}
}
