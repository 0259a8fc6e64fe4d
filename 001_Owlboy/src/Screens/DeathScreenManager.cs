/*
 * Plays the player's death sequence as an animator attached to a sprite. The constructor builds a
 * separate hero sprite at the hero's position and hides the real one. It locks the camera on that
 * sprite and scatters a burst of pixel particles. Each Update eases the camera zoom back to 1 and
 * counts actionTimer down, then either ends at once or starts the spin (animation 3). The spin
 * speeds up and hands over to animation 4 while a black overlay fades in. A button press after
 * skipDelay, or fadeTimer expiring after animation 4, restarts the level. When dontRestart is set,
 * it sets done instead.
 */
using System;
using System.Collections.Generic;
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
	public class DeathScreenManager : SpriteAnimator
	{
		GameScreen currentScreen;
		TextureSpriteAnimator heroAnims;
		
		Level level;
		TextureSprite sprBackground;
		CameraMovement cam;

		/// <summary>
		/// When true, the sequence sets done instead of restarting the level, and button presses
		/// never skip it.
		/// </summary>
		public bool dontRestart = false;
		/// <summary>
		/// Read only when actionTimer expires: the sequence then ends without the spin, fade or
		/// final animation.
		/// </summary>
		public bool stopBeforeSpin = false;
		/// <summary>
		/// Set once the sequence ends while dontRestart is true; nothing here resets it.
		/// </summary>
		public bool done = false;

		//Timers
		int actionTimer = 120;
		/// <summary>
		/// Frames to wait after animation 4 has finished before restarting or setting done.
		/// </summary>
		int fadeTimer = 90;
		int skipDelay = 30; //30 FRAMES BEFORE BUTTON TO CONTINUE IS OPERATIVE

		public DeathScreenManager(SpriteHandler sprites, Level level, TextureSprite self, GameScreen currentScreen, SpriteList layerBack , CameraMovement cam) : base(sprites, self)
		{
			this.level = level;
			this.cam = cam;
			TextureSprite sprHero = new TextureSprite(sprites);
				sprHero.SetNewTexture("Characters\\Otus\\", 112, 96, new string[] { "sprOtusHurt_112x96", "sprOtusDeathSpin_strip9", "sprOtusDie_112x96_strip12" });
				sprHero.SetPosition(GameInfo.heroPos);
				sprHero.SpriteRenderer.loadTexture();
				sprHero.flipped = level.hero.flipped;
				sprHero.setOriginBottom();
				sprHero.SetOriginX(48);

				// Slots 3 and 4 hold the spin and the final animation that Update switches to;
				// slot 0 plays until actionTimer expires.
				heroAnims = new TextureSpriteAnimator(sprites, 5);
				heroAnims.setAnimationDetails(0, 2, -1, 0, 0.15f, -1, "", 0, null);
				heroAnims.setAnimationDetails(1, 2, -1, 0, 0.15f, -1, "", 0, null);
				heroAnims.setAnimationDetails(2, 2, -1, 0, 0.15f, -1, "", 0, null);
				heroAnims.setAnimationDetails(3, 9, 2, 1, 0.03f, -1, "", 0, null);
				heroAnims.setAnimationDetails(4, 12, 0, 0, 0.12f, -1, "", 0, null);
				heroAnims.active = true;
				heroAnims.Loop = true;
				heroAnims.setAnimation(0, true);

			sprHero.AddAnimator(heroAnims);
			// Keeps the animators running even if the sprite leaves the visible area.
			sprHero.UpdateOffscreen = true;
			self.Layer.AddSprite(sprHero);

			// The camera moves to this layer and is pinned to the hero sprite, so the zoom in
			// Update centres on it.
			cam.setCurrentLayer(self.Layer);
			cam.setTarget(sprHero);
			cam.fixTarget();

			

			// Black overlay covering 1000x800 around the origin of layerBack; it starts
			// transparent and fades in during the spin.
			sprBackground = TextureSprite.CreateSprite(level, "black", 32, 32, -500, -400, layerBack);
			sprBackground.spriteID = "frontBlack";
			sprBackground.SetDestinationRectWidth(1000);
			sprBackground.SetDestinationRectHeight(800);
			sprBackground.Alpha = 0f;

			// Update hides the hero again on every frame as well.
			level.hero.Visible = false;

			this.currentScreen = currentScreen;

			//effect
			this.CreatePixelEffect(sprHero.X, sprHero.Y-32, 64, GamedevUtility.Utility.ToRadians(180), 180, 8);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			level.hero.Visible = false;
			level.heroMove.hat.sprHat.Visible = false;

			// Eases the zoom: step = distance to 1 / 30, clamped to [0.002, 0.5]. For example,
			// scale 0.7 gives a distance of 0.3 and a step of 0.01, so the next scale is 0.71.
			// Near 1 the 0.002 floor keeps it moving, and the result is capped at exactly 1.
			if (cam.LayerScale < 1)
			{
				float divisionAmount = Utility.Abs(cam.LayerScale - 1);

				divisionAmount = divisionAmount / 30;
				divisionAmount = Utility.Clamp(divisionAmount, 0.002f, 0.5f);

				cam.LayerScale += divisionAmount;

				if (cam.LayerScale >= 1)
					cam.LayerScale = 1;
			}

			// After 120 frames the branch below runs exactly once, because actionTimer stops
			// decreasing once it reaches 0.
			if (actionTimer > 0)
			{
				actionTimer -= 1;

				if (actionTimer <= 0)
				{
					if (stopBeforeSpin)
					{
						if (dontRestart)
							done = true;
						else
							this.RestartLevel();
					}
					else
					{
						AudioManager.PlaySound("DeathScreenManagerDeadOtus", "sndOtusDead");

						heroAnims.setAnimation(3, false);
					}
				}
			
			}

			// The spin accelerates by 0.001 per frame up to 0.12. Starting from the 0.03 given to
			// slot 3, that takes about 90 frames.
			if (heroAnims.CurrentAnimation == 3)
			{
				float heroAnimSpeed = heroAnims.GetAnimationSpeed(3);

				if (heroAnimSpeed < 0.12f)
					heroAnims.setAnimationSpeed(3, heroAnimSpeed + 0.001f);
			}
			
			// The overlay gains 0.05 alpha per frame, so it is opaque about 20 frames after the
			// spin starts.
			if (heroAnims.CurrentAnimation == 3 || heroAnims.CurrentAnimation == 4)
			{
				if (sprBackground.Alpha < 1)
				{
					sprBackground.Alpha += 0.05f;

					if (sprBackground.Alpha >= 1)
						sprBackground.Alpha = 1;
				}
			}

			if (heroAnims.AnimationFinished && heroAnims.CurrentAnimation == 3)
			{
				heroAnims.setAnimation(4, false);
			}

			bool pressedButton = false;
			var buttons = Input.State;

			// Any of these six buttons counts as a skip request.
			pressedButton = (buttons.StartPressed || buttons.BackPressed || buttons.APressed || buttons.XPressed || buttons.YPressed || buttons.BPressed);

			// skipDelay keeps counting down every frame, so skipping works from frame 30 onward.
			skipDelay--;

			if (pressedButton && !dontRestart && skipDelay <= 0)
			{
				this.RestartLevel();
			}
			else
			{
				// fadeTimer counts only after animation 4 has finished. From 90 it hits 0 once and
				// drops to -1 on the next frame, so the restart or done happens a single time.
				if (heroAnims.CurrentAnimation == 4 && heroAnims.AnimationFinished && fadeTimer >= 0)
				{
					fadeTimer -= 1;

					if (fadeTimer == 0)
					{
						if (!dontRestart)
							this.RestartLevel();
						else
							done = true;
					}
				}
			}
		}

		/// <summary>
		/// Exits the death screen before asking the hero movement to restart the level.
		/// </summary>
		private void RestartLevel()
		{
			currentScreen.ExitScreen();
			level.heroMove.RestartLevel();
		}

		/// <summary>
		/// Spawns amount 2x2 pixels tinted from three colours. Each is placed offsetCoord away from
		/// (x, y) along angle plus a random spread. angle is in radians but angleOffset is in
		/// degrees. The constructor passes 180° as angle and 180 as the offset, which covers the
		/// whole circle.
		/// </summary>
		private void CreatePixelEffect( int x, int y, int amount, float angle, float angleOffset, int offsetCoord)
		{
			List<Color> colors = new List<Color>();

			colors.Add(new Color(125, 48, 26));
			colors.Add(new Color(69, 41, 43));
			colors.Add(new Color(224, 182, 124 ));

			for (int i = 0; i < amount; i++)
			{
				TextureSprite pixel = new TextureSprite(_spriteHandler, 2, 2, new string[] { "spr_whitePixel_2x2" });
				pixel.SpriteRenderer.loadTexture();
				pixel.setOriginMiddle();
				pixel.SetScale(1);

				// Floors the random value to get an index into colors.
				int colorPos = (int)Math.Floor(Utility.Random(colors.Count));
				pixel.Tint = colors[colorPos];

				// Subtracting a random value of up to twice the offset gives a spread from
				// -angleOffset to +angleOffset, in radians.
				float a1 = Utility.ToRadians(angleOffset) - Utility.Random(Utility.ToRadians(angleOffset) * 2);
				float realAngle = angle + a1;

				pixel.X = (int)(x + offsetCoord * System.Math.Cos((double)realAngle));
				pixel.Y = (int)(y + offsetCoord * System.Math.Sin((double)realAngle));

				// Each pixel fades at 0.025 per step and is destroyed when it has faded out.
				FadeOutAndDestroy fade = new FadeOutAndDestroy(level.sprites, 0.025f, pixel);

				pixel.AddAnimator(fade);
				self.Layer.AddSprite(pixel);
				pixel.zOrder = 200001;

				ParticleMovement movement = new ParticleMovement(_spriteHandler, pixel);

				// Launch speed is 2 plus a random amount up to 4, aimed along the same angle as
				// the placement. Friction then slows the pixel down.
				float speed = 2f + Utility.Random(4f);
				movement.hspeed = speed * (float)Math.Cos(realAngle);
				movement.vspeed = speed * (float)Math.Sin(realAngle);

				movement.frictionX = 0.2f;
				movement.frictionY = 0.2f;
				pixel.AddAnimator(movement);
			}
		}
	}
}
