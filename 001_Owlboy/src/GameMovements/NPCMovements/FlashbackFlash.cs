/*
 * Plays a two-stage screen flash. Flash plays a cannon sound and fills the screen with a fire
 * colour; Update then blends the back buffer to black, waits 60 updates, plays an explosion, fades
 * the screen overlay out and restores a black back buffer. The animator stays inactive until Flash
 * is called and switches itself off at the end.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
	public class FlashbackFlash : SpriteAnimator {
		private enum Mode {
			FlashToBlack,
			FlashToTransparent
		}

		private Mode mode;
		private float fade;
		private int delay;

		private readonly Color fireColor = new Color(237, 224, 118);

		public FlashbackFlash(Level level, TextureSprite self) : base(level, self) {
			active = false;
		}

		public void Flash() {
			AudioManager.PlaySound("FlashbackFlashFlash", "sndCannon");
			active = true;
			fade = 1.0f;
			level.MainGameFrame.BackBufferColor = fireColor;
			level.MainGameFrame.ScreenFade = 255;
			mode = Mode.FlashToBlack;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			if (!active) {
				return;
			}

			if (delay > 0) {
				delay--;
				if (delay == 0) {
					AudioManager.PlaySound("FlashbackFlashExplode", "sndExplodeBig");
				}
				if (delay >= 0) {
					return;
				}
			}

			switch (mode) {
				case Mode.FlashToBlack:
					// Fade drops by 0.02 per update, so the blend from fire to black takes 50
					// updates.
					fade = Utility.StepTowards(fade, 0.02f, 0);
					var scFrameColor = Tween.ByFunction(Color.Black, fireColor, fade, Tween.LinearTween);
					level.MainGameFrame.BackBufferColor = scFrameColor;
					level.MainGameFrame.ScreenFade = 255;
					if (fade <= 0f) {
						fade = 1.0f;
						delay = 60;
						mode = Mode.FlashToTransparent;
					}
					break;

				case Mode.FlashToTransparent:
					fade = Utility.StepTowards(fade, 0.01f, 0);
					level.MainGameFrame.BackBufferColor = fireColor;
					// ScreenFade follows fade down from 255; at 0.01 per update it reaches 0 after
					// about 100 updates.
					level.MainGameFrame.ScreenFade = (int)(255.0f * fade);
					if (level.MainGameFrame.ScreenFade == 0) {
						level.MainGameFrame.BackBufferColor = Color.Black;
						active = false;
					}
					break;
			}
		}
	}
}
