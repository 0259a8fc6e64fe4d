/*
 * Plays a sequence of alpha bytes, moving one step every delay, either on a chosen flash sprite or
 * as a white full-screen fade.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements {
	public class FlashPattern : SpriteAnimator {
		private Pattern<byte> alphas;
		private float delay;
		/// <summary>
		/// Elapsed-time stamp of the last step; between steps the previous alpha is applied again
		/// every update.
		/// </summary>
		private double lastTime;
		private byte lastAlpha;

		public FlashPattern(Level level, TextureSprite self, Arguments args) : base(level, self) {
			List<int> pattern = args.Get<List<int>>("pattern");
			alphas = new Pattern<byte>(pattern.Select(alpha => (byte) alpha).ToArray());
			delay = args.GetMaybe<float>("delay").OrElse(0.06f);
		}

		public FlashPattern(Level level, TextureSprite self, Pattern<byte> alphas, float delay) : base(level, self) {
			this.delay = delay;
			this.alphas = alphas;
		}

		public Option<TextureSprite> FlashTexture {
			get; set;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);

			if (!active) {
				return;
			}
			
			double elapsed = _spriteHandler.CurrentElapsedTime - lastTime;
			if (elapsed > delay) {
				// When the pattern has no value left, the last alpha stays in place and keeps
				// being applied.
				Option<byte> maybeNextAlpha = alphas.ConsumeIfPresent();
				if (maybeNextAlpha.HasValue) {
					byte nextAlpha = maybeNextAlpha.Value;
					SetFlash(nextAlpha);
					lastAlpha = nextAlpha;
				}
				lastTime = _spriteHandler.CurrentElapsedTime;
			} else {
				SetFlash(lastAlpha);
			}
		}

		void SetFlash(byte val) {
			if (FlashTexture.HasValue) {
				TextureSprite flash = FlashTexture.Value;
				// Maps the byte into 0 to 1; for example 128 gives about 0.5.
				flash.Alpha = val / 255f;
			} else {
				// Without a flash sprite the white back buffer colour is used, so the screen fade
				// brightens to white.
				level.MainGameFrame.BackBufferColor = Color.White;
				level.MainGameFrame.ScreenFade = val;
			}
		}
	}
}
