/*
 * Sweeps a black death-shroud across the camera view. ShowShroud steps a factor from 0 to 0.5,
 * which slides the shroud from 900 left of the view centre to the centre while it fades in.
 * HideShroud jumps to 0.5 and steps on to 1, which slides the shroud 900 to the right as it fades
 * out and then hides every part. A factor of 1 means idle, and Update skips all work in that
 * state.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
	public class StoryShroudManager : SpriteAnimator {
		private float shroudFactor;
		private TextureSprite sprShroudLeft;
		private TextureSprite sprShroudRight;
		private TextureSprite sprShroudMid;
		private TextureSprite sprShade;
		private bool fadeOut;
		
		public StoryShroudManager(Level level, TextureSprite self) : base(level, self) {
			shroudFactor = 1.0f;
			self.UpdateOffscreen = true;
			var spr = "levels\\Dungeon3\\deathShroud_268x400";
			sprShroudRight = TextureSprite.CreateSprite(level, spr, 268, 400, 0, 0, self.Layer);
			sprShroudRight.Visible = false;
			sprShroudLeft = TextureSprite.CreateSprite(level, spr, 268, 400, 0, 0, self.Layer);
			sprShroudLeft.IsFlipped = true;
			sprShroudLeft.Visible = false;
			// A 32x32 white sprite stretched to 640x400 and tinted black fills the gap between the
			// two shroud edges; it is centred on X and hangs from its top edge.
			sprShroudMid = TextureSprite.CreateSprite(level, "white", 32, 32, 0, 0, self.Layer);
			sprShroudMid.SetDestinationRectWidth(640);
			sprShroudMid.SetDestinationRectHeight(400);
			sprShroudMid.setOriginMiddle();
			sprShroudMid.SetOriginY(0);
			sprShroudMid.Tint = Color.Black;
			sprShroudMid.Visible = false;
			sprShade = TextureSprite.CreateSprite(level, "white", 32, 32, 0, 0, self.Layer);
			// The 650x370 black shade is placed 5 pixels above and to the left of the view.
			sprShade.SetDestinationRectBounds(650, 370);
			sprShade.Tint = Color.Black;
			sprShade.Visible = false;
		}

		public override void Update(Sprite parent) {
			if (shroudFactor < 1.0f) {
				if (fadeOut) {
					// Hiding steps by 0.0015 per update, taking about 333 updates from 0.5 to 1.
					// Showing steps by 0.002 and stops at 0.5 after 250 updates.
					shroudFactor = Utility.StepTowards(shroudFactor, 0.0015f, 1.0f);
				}
				else {
					shroudFactor = Utility.StepTowards(shroudFactor, 0.002f, 0.5f);
				}
				var x = Tween.ByFunction(-900, 900, shroudFactor, Tween.EaseInOutSine);
				sprShroudMid.X = (int)(level.cam.GetCenterOfView().X + x);
				sprShroudLeft.X = sprShroudMid.X - sprShroudMid.DestinationRect.Width / 2;
				// The edge sprites sit at the left and right sides of the middle sprite, 320
				// pixels away on each side.
				sprShroudRight.X = sprShroudMid.X + sprShroudMid.DestinationRect.Width / 2;
				sprShroudMid.Y = level.cam.Top() - 8;
				sprShroudLeft.Y = sprShroudMid.Y;
				sprShroudRight.Y = sprShroudLeft.Y;
				sprShade.SetPosition(level.cam.Left() - 5, level.cam.Top()- 5);
				var alpha = shroudFactor * 2.0f;
				// Alpha peaks at 1 when the factor is 0.5 and is 0 at both ends; for example,
				// factors of 0.25 and 0.75 both give 0.5.
				if (shroudFactor > 0.5) {
					alpha = 2.0f - (shroudFactor * 2.0f);
				}
				sprShade.Alpha = alpha;
				sprShroudMid.Alpha = sprShade.Alpha;
				sprShroudLeft.Alpha = sprShroudMid.Alpha;
				sprShroudRight.Alpha = sprShroudMid.Alpha;
				if (shroudFactor >= 1.0f) {
					sprShade.Visible = false;
					sprShroudMid.Visible = false;
					sprShroudLeft.Visible = false;
					sprShroudRight.Visible = false;
				}
			}
			base.Update(parent);
		}

		public void ShowShroud() {
			fadeOut = false;
			shroudFactor = 0f;
			sprShade.Visible = true;
			sprShroudMid.Visible = true;
			sprShroudLeft.Visible = true;
			sprShroudRight.Visible = true;
		}
		
		public void HideShroud() {
			fadeOut = true;
			shroudFactor = 0.5f;
			sprShade.Visible = true;
			sprShroudMid.Visible = true;
			sprShroudLeft.Visible = true;
			sprShroudRight.Visible = true;
		}
	}
}
